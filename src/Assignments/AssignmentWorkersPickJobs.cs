/*
 * Assigns workers to jobs by scoring each pairing as Job.AssessNewWorker times the job's
 * ImportanceFactor, and raises the score of a worker's current or previous job by
 * ExtraJobStickiness. RunManyTimes runs the phases in order: one-off forced placements, then a
 * mutual-best matching that detaches movable workers and places them one pair at a time, then a
 * pairwise swap pass, then repeated greedy re-picks. _oldJobs carries each detached worker's
 * previous job from DoPerfectAssignments into DoOnePerfectAssignment, so the latter works only
 * after the former has filled it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVel.Core.Constants;
using SeltaVel.Core.CSharp;
using SeltaVel.StrategicAi.Jobs;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using SeltaVel.StrategicAi.Workers;
using JetBrains.Annotations;
using UnityEngine;

namespace SeltaVel.StrategicAi.Assignments
{
	public class AssignmentWorkersPickJobs : IAssignment
	{
		public bool DoLogging { get; set; } = false;

	    private WorkerAssessmentLog _log;
        /// <summary>
        /// Created lazily on first read while DoLogging is true. While DoLogging is false this
        /// returns null, and that null is what every assessment receives.
        /// </summary>
        public WorkerAssessmentLog Log => DoLogging ? _log ?? (_log = new WorkerAssessmentLog()) : null;

        /// <summary>
        /// A current job scoring 1.0 counts as 1.05, so another job must score above 1.05 to take
        /// the worker.
        /// </summary>
        private const float ExtraJobStickiness = 1.05f;

        /// <summary>
        /// Scratch list that each DoOnePerfectAssignment call reuses for the (worker, job, score)
        /// of every mutual match in that round.
        /// </summary>
        private List<Tuple<Worker, Job, float>> perfectAssignments = new List<Tuple<Worker, Job, float>>();
        /// <summary>
        /// Previous job of each worker detached by DoPerfectAssignments, possibly null. Later
        /// lookups expect an entry for every reassignable worker that is still without a job.
        /// </summary>
        private Dictionary<Worker, Job> _oldJobs = new Dictionary<Worker, Job>();

		public void RunManyTimes(WorkerStore workerStore, JobStore jobStore, int n)
		{
            RunForcedAssignments(jobStore);
		    DoPerfectAssignments(workerStore, jobStore);
		    TryWorkerSwaps(workerStore.Workers, jobStore);
		    // Greedy passes repeat until one moves no worker, at most n times. With n = 0, only
		    // the first three phases run.
		    for (int index = 0; index < n; ++index)
		    {
		        if (RunAssignment(workerStore, jobStore) == 0)
		        {
		            return;
		        }
		    }
		}

        public int RunAssignment(WorkerStore workerStore, JobStore jobStore)
        {
            // Workers that are not both land- and water-borne pick first, so amphibious workers
            // choose among jobs already filled by that group. The result sums the changes from
            // both groups.
            return
                RunAssignment(workerStore.Workers.Where(worker => !worker.LandAndWaterBorne), jobStore) +
                     RunAssignment(workerStore.Workers.Where(worker => worker.LandAndWaterBorne), jobStore);
        }

	    public void RunForcedAssignments(IEnumerable<Job> jobs)
	    {
	        foreach (Job job in jobs)
	        {
	            foreach (Worker worker in job.ForcedAssignments)
	            {
	                if (worker.IsValid)
	                {
	                    if (!worker.HasValidJob || worker.CurrentJob != job)
	                    {
	                        worker.CurrentJob?.RemoveWorker(worker);
	                        job.AddWorker(worker);
	                    }
	                }
	            }
                // Cleared after each job, including entries skipped as invalid, so a forced
                // assignment applies only once.
                job.ForcedAssignments.Clear();
	        }
	    }

	    public void DoPerfectAssignments(IEnumerable<Worker> workers, JobStore jobStore)
        {
            _oldJobs.Clear();
            foreach (Worker worker in workers)
            {
                if (!worker.CanBeReassigned)
                    continue;
                // Workers in a job that forbids removal keep that job and get no _oldJobs entry.
                if (worker.HasValidJob && !worker.CurrentJob.WorkersCanBeRemoved)
                    continue;
                _oldJobs[worker] = worker.CurrentJob;
                worker.CurrentJob?.RemoveWorker(worker);
            }
		    while (DoOnePerfectAssignment(workers, jobStore));
            foreach (Worker worker in workers)
            {
                if (!worker.CanBeReassigned)
                    continue;
                if (worker.HasValidJob && !worker.CurrentJob.WorkersCanBeRemoved)
                    continue;
                // Workers the matching left without a job go back to their previous job if it
                // still rates them above zero. That job's WorkersCanBeAdded is not checked here.
                if (!worker.HasValidJob)
                {
                    var oldJob = _oldJobs[worker];
                    if (oldJob != null)
                        if (oldJob.AssessNewWorker(worker, Log) > 0)
                        {
                            _oldJobs[worker].AddWorker(worker);
                        }
                }
            }
        }

	    private bool DoOnePerfectAssignment(IEnumerable<Worker> workers, JobStore jobStore)
        {
            perfectAssignments.Clear();
            foreach (Worker worker in workers)
            {
                if (!worker.CanBeReassigned)
                    continue;
                if (worker.HasValidJob)
                    continue;
                Job oldJob = _oldJobs[worker];
                float bestFom;
                Job bestJobForWorker = GetBestJobForWorker(worker, jobStore, oldJob, out bestFom);
                if (bestJobForWorker != null)
                {
                    // A pair counts only when the worker's best job also ranks this same worker
                    // first among unassigned workers.
                    Worker bestWorkerForJob = GetBestWorkerForJob(workers, bestJobForWorker, worker);
                    if (bestWorkerForJob == worker)
                        perfectAssignments.Add(new Tuple<Worker, Job, float>(worker, bestJobForWorker, bestFom));
                }
            }
            if (perfectAssignments.Count == 0)
                return false;
            // Only the highest-scoring mutual match is applied. For example, with matches scoring
            // 0.8 and 1.2, only the 1.2 pair is placed, and the next round re-evaluates the rest.
            Tuple<Worker, Job, float> bestAssignment = perfectAssignments.ArgMax(t => t.Item3);
            bestAssignment.Item2.AddWorker(bestAssignment.Item1);
            return true;
        }

        public Job GetBestJobForWorker(Worker worker, JobStore jobStore, Job currentJob, out float bestFom)
        {
            Job bestJob = null;
            bestFom = 0.0f;

            foreach (Job candidateJob in jobStore.Jobs)
            {
                // Skips jobs with zero or negative importance, and skips jobs closed to new
                // workers unless the job is the given current job.
                if (candidateJob.ImportanceFactor <= 0.0 || candidateJob != currentJob && !candidateJob.WorkersCanBeAdded)
                    continue;

                float score = candidateJob.AssessNewWorker(worker, Log) * candidateJob.ImportanceFactor;
                if (candidateJob == currentJob)
                    score *= ExtraJobStickiness;
                
                // The comparison is strict, so only positive scores win and the first of equal
                // scores is kept. When nothing rates above zero, the method returns null with
                // bestFom 0.
                if (score > bestFom)
                {
                    bestFom = score;
                    bestJob = candidateJob;
                }
            }
            return bestJob;
        }

	    public Worker GetBestWorkerForJob(IEnumerable<Worker> workers, Job job, Worker currentWorker)
        {
            Worker bestWorker = null;
            float bestScore = 0.0f;
            foreach (Worker candidateWorker in workers)
            {
                // Importance is left out because every candidate is scored for the same job. The
                // asking worker gets the stickiness bonus, so a rival must score more than 5%
                // higher to beat it.
                if (candidateWorker.HasValidJob || !candidateWorker.CanBeReassigned)
                    continue;
                float score = job.AssessNewWorker(candidateWorker, Log);
                if (candidateWorker == currentWorker)
                    score *= ExtraJobStickiness;
                if (score > bestScore)
                {
                    bestScore = score;
                    bestWorker = candidateWorker;
                }
            }
            return bestWorker;
        }

	    public void TryWorkerSwaps(IEnumerable<Worker> workers, JobStore jobStore)
        {
            foreach (Worker worker in workers)
            {
                if (!worker.CanBeReassigned)
                    continue;
                // Workers move only out of jobs that allow both removal and addition. Workers
                // without a valid job can always take part.
                if (worker.HasValidJob && (!worker.CurrentJob.WorkersCanBeRemoved || !worker.CurrentJob.WorkersCanBeAdded))
                    continue;

                var a = worker.CurrentJob;
                a?.RemoveWorker(worker);
                float workerScoreInA = 0.0f;
                if (a != null)
                {
                    workerScoreInA = a.AssessNewWorker(worker, Log) * a.ImportanceFactor * ExtraJobStickiness;
                }
                foreach (Worker worker2 in workers)
                {
                    if (worker == worker2)
                        continue;
                    if (!worker2.CanBeReassigned)
                        continue;
                    if (worker2.HasValidJob &&
                        (!worker2.CurrentJob.WorkersCanBeRemoved || !worker2.CurrentJob.WorkersCanBeAdded))
                        continue;

                    var b = worker2.CurrentJob;

                    if (a == null && b == null)
                        continue;
                    if (a == b)
                        continue;
                    // worker2 is detached and re-scored with the bonus, which sets the bar worker
                    // must reach to take its place.
                    b?.RemoveWorker(worker2);
                    float worker2ScoreInB = 0.0f;
                    if (b != null)
                    {
                        worker2ScoreInB = b.AssessNewWorker(worker2, Log) * b.ImportanceFactor * ExtraJobStickiness;
                    }
                    float workerScoreInB = 0.0f;
                    if (b != null)
                    {
                        // worker is scored for b before being placed there. It stays in b while
                        // worker2 is scored for a, and is then removed again.
                        workerScoreInB = b.AssessNewWorker(worker, Log) * b.ImportanceFactor;
                        b.AddWorker(worker);
                    }
                    float worker2ScoreInA = 0.0f;
                    if (a != null)
                    {
                        worker2ScoreInA = a.AssessNewWorker(worker2, Log) * a.ImportanceFactor;
                    }
                    b?.RemoveWorker(worker);
                    // Swaps when at least one move rates above zero and each worker scores at
                    // least the other's sticky score. For example, worker 0.525 in A and worker2
                    // 0.42 in B, with worker scoring 0.6 in B and worker2 0.55 in A, leads to a
                    // swap. When a is null, worker2 is simply displaced.
                    if ((workerScoreInB != 0.0 || worker2ScoreInA != 0.0) && workerScoreInB >= worker2ScoreInB && worker2ScoreInA >= workerScoreInA)
                    {
                        a?.AddWorker(worker2);
                        // worker now holds b only tentatively, without being added. a tracks its
                        // tentative job and the bar for the remaining partners.
                        a = b;
                        workerScoreInA = 0.0f;
                        if (a != null)
                        {
                            workerScoreInA = a.AssessNewWorker(worker, Log) * a.ImportanceFactor * ExtraJobStickiness;
                        }
                    }
                    else
                    {
                        b?.AddWorker(worker2);
                    }
                }
                // The tentative job is taken only at the end, and only if the worker still has no
                // valid job.
                if (!worker.HasValidJob)
                {
                    if (a == null)
                        continue;
                    a.AddWorker(worker);
                }
            }
        }

	    public int RunAssignment(IEnumerable<Worker> workers, JobStore jobStore)
		{
		    int result = 0;

			foreach (Worker worker in workers)
			{
                // A locked worker is skipped unless it holds a job with no importance. In that
                // case it is unlocked for good.
                if (!worker.CanBeReassigned)
                    if (worker.HasJob)
                    {
                        if (worker.CurrentJob.ImportanceFactor <= 0.0)
                            worker.CanBeReassigned = true;
                        else
                            continue;
                    }
                    else
                        continue;
			    if (worker.HasValidJob && !worker.CurrentJob.WorkersCanBeRemoved)
					continue;
                
				Job bestJob = null;
                float bestScore = 0.0f;
			    Job currentJob = worker.CurrentJob;

                // The worker is removed before scoring, so an invalid current job is dropped and
                // the worker may end up with no job.
                currentJob?.RemoveWorker(worker);

			    if (currentJob != null && currentJob.Valid)
				{
				    float score = currentJob.AssessNewWorker(worker, Log) * currentJob.ImportanceFactor * ExtraJobStickiness;

                    if (score > bestScore)
                    {
                        bestScore = score;
                        bestJob = currentJob;
                    }
				}
				foreach (Job candidateJob in jobStore.Jobs)
				{
                    if (candidateJob == currentJob)
						continue;
                    if (candidateJob.ImportanceFactor <= 0.0 || currentJob != candidateJob && !candidateJob.WorkersCanBeAdded)
						continue;

				    float score = candidateJob.AssessNewWorker(worker, Log) * candidateJob.ImportanceFactor;

				    if (score > bestScore)
                    {
                        bestScore = score;
                        bestJob = candidateJob;
                    }
				}
                
				if (bestJob != null)
					bestJob.AddWorker(worker);
				// A worker left jobless counts as a change. Staying in the same job, or staying
				// jobless, does not count, so a total of 0 stops RunManyTimes.
				if (bestJob != currentJob)
					++result;
			}
		    return result;
		}
	}
}
