/*
 * Stores a team's jobs in a flat list plus an index keyed by exact runtime type. It drives the
 * per-update phases: early updates, subscriber-change processing and late updates. Subscriber
 * processing runs the removed hooks for all jobs, then the added hooks, then the snapshots.
 * Removal tears a job down through the same phases, and the post-load methods pass loading on to
 * each job in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs
{
    [JsonObject]
    public class JobStore : IEnumerable<Job>
    {
        [JsonProperty]
        public List<Job> Jobs { get; private set; } = new List<Job>();
        [JsonProperty]
        private Dictionary<Type, JobsList> _jobsByType = new Dictionary<Type, JobsList>();
        [JsonIgnore]
        public int Count => Jobs.Count;

        public TJob AddJob<TJob >(TJob newJob) where TJob : Job
        {
            // The index casts to JobsList<TJob>, so TJob must be the exact runtime type;
            // AddJob<Job> with a subclass instance throws here.
            if (typeof(TJob) != newJob.GetType()) throw new ArgumentException("AddJob always has to be called with the correct job type as type parameter");
            Jobs.Add(newJob);

            JobsList jobsList;
            if (!_jobsByType.TryGetValue(newJob.GetType(), out jobsList))
            {
                jobsList = new JobsList<TJob>();
                _jobsByType.Add(newJob.GetType(), jobsList);
            }
            var list = (JobsList<TJob>)jobsList;
            list.AddJob(newJob);

            newJob.Valid = true;
            return newJob;
        }

        public bool RemoveJob(Job job, AiExecutionReturn aiExecutionReturn)
        {
            // Cleared even when the job isn't in the store.
            job.Valid = false;
            if (Jobs.Remove(job))
            {
                // Dropping workers first lets the normal processing fire OnSubscriberRemoved for
                // each of them; the added phase then finds nothing.
                job.RemoveAllWorkers();
                job.ProcessSubscribersRemoved(aiExecutionReturn);
                job.ProcessSubscribersAdded(aiExecutionReturn);
                job.FinishSubscriberChanges(aiExecutionReturn);

                if (_jobsByType.TryGetValue(job.GetType(), out var list))
                {
                    list.RemoveJob(job);
                }

                job.OnJobRemoved();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches the exact type only, so asking for a base type does not return subclass jobs.
        /// The list returned is the store's own index list, and an empty one is created and cached
        /// for types not seen before.
        /// </summary>
        public List<TJob> GetJobs<TJob >() where TJob : Job
        {
            JobsList jobsList;
            if (!_jobsByType.TryGetValue(typeof(TJob), out jobsList))
            {
                jobsList = new JobsList<TJob>();
                _jobsByType.Add(typeof(TJob), jobsList);
            }
            var list = (JobsList<TJob>)jobsList;

            return list.List;
        }

        /// <summary>
        /// Three separate passes ensure every job's removals fire before any job's additions, so a
        /// worker moving between jobs leaves one before joining the next.
        /// </summary>
        public void ProcessSubscribersChanges(AiExecutionReturn aiReturn)
        {
            foreach (Job job in Jobs)
                job.ProcessSubscribersRemoved(aiReturn);
            foreach (Job job in Jobs)
                job.ProcessSubscribersAdded(aiReturn);
            foreach (Job job in Jobs)
                job.FinishSubscriberChanges(aiReturn);
        }

        public void RunEarlyJobUpdates(AiExecutionReturn aiReturn)
        {
            foreach (Job job in Jobs)
                job.EarlyUpdate(aiReturn);
        }

        public void RunLateJobUpdates(AiExecutionReturn aiReturn)
        {
            foreach (Job job in Jobs)
                job.LateUpdate(aiReturn);
        }

        public void RecalculateAllSkillsAchieved()
        {
            foreach (Job job in Jobs)
            {
                // Reruns skill registration for every subscriber and then recomputes the totals,
                // for example after worker stats change.
                job.ReAddAllWorkers();
            }
        }

        public IEnumerator<Job> GetEnumerator()
        {
            return Jobs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Jobs.GetEnumerator();
        }

        public void PostLoadInitiate(Team team, List<Team> teams, AIWorld.World world, ExecutionManager executionManager, IVersionChangeInspector<Version> versioning)
        {
            foreach (Job job in Jobs)
            {
                job.PostLoadInitiate(team, teams, world, executionManager, versioning);
            }
        }

        public void FinalPostLoad()
        {
            foreach (Job job in Jobs)
            {
                job.FinalPostLoad();
            }
        }

        public void DoSingleAssignment(Worker worker, Job job, AiExecutionReturn aiExecutionReturn)
        {
            job.AddWorker(worker);
            // Processes subscriber changes for every job in the store, not just the one given.
            ProcessSubscribersChanges(aiExecutionReturn);
        }

        /// <summary>
        /// The non-generic base lets lists for different job types share one dictionary.
        /// </summary>
        private abstract class JobsList
        {
            public abstract void AddJob(Job job);
            public abstract void RemoveJob(Job job);
        }

        private class JobsList<TJob> : JobsList where TJob : Job
        {
            [JsonProperty]
            public List<TJob> List = new List<TJob>();

            public override void AddJob(Job job)
            {
                List.Add((TJob)job);
            }

            public override void RemoveJob(Job job)
            {
                List.Remove((TJob)job);
            }
        }
    }
}
