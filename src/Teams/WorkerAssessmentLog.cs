/*
 * Records float assessment scores into two mirrored trees: one keyed by job type and then by
 * worker, the other by worker and then by job type. Both trees end in per-worker-per-job records,
 * each holding a skills summary and a requirements summary with entries for each skill and
 * requirement type. Every level keeps a running Min and Max and the full list of values, and
 * computes Average when read. Entries are created on first lookup and stored both in a dictionary
 * and in a public list kept in first-seen order. StartLoggingForJob must run before any method
 * that uses the current job type, because a null dictionary key throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVel.StrategicAi.Jobs;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Teams
{
    public class WorkerAssessmentLog
    {
        /// <summary>
        /// Root of the job-first tree, with one JobLog per job type.
        /// </summary>
        public class AllJobsLog
        {
            public List<JobLog> JobsList = new List<JobLog>();
            private Dictionary<Type, JobLog> _jobs = new Dictionary<Type, JobLog>();

            /// <summary>
            /// Looks up the log for a type or creates and registers one. Repeated calls with the
            /// same type return the same instance, so JobsList never holds duplicates.
            /// </summary>
            public JobLog GetJobLog(Type jobType)
            {
                if (!_jobs.TryGetValue(jobType, out var jobLog))
                {
                    jobLog = new JobLog(jobType);
                    _jobs.Add(jobType, jobLog);
                    JobsList.Add(jobLog);
                }
                return jobLog;
            }
        }

        /// <summary>
        /// Root of the worker-first tree. Keys are compared by the worker object's own equality and
        /// hash code.
        /// </summary>
        public class AllWorkersLog
        {
            public List<WorkerLog> WorkersList = new List<WorkerLog>();
            private Dictionary<IJobEvaluation, WorkerLog> _workers = new Dictionary<IJobEvaluation, WorkerLog>();

            public WorkerLog GetWorkerLog(IJobEvaluation worker)
            {
                if (!_workers.TryGetValue(worker, out var workerLog))
                {
                    workerLog = new WorkerLog(worker);
                    _workers.Add(worker, workerLog);
                    WorkersList.Add(workerLog);
                }
                return workerLog;
            }
        }

        public class JobLog
        {
            public Type JobType;
            /// <summary>
            /// Enumerable.Average throws InvalidOperationException on an empty list, so read this
            /// only after at least one Log call. For example, Log(3) then Log(-1) gives Min -1, Max
            /// 3 and Average 1.
            /// </summary>
            public float Average => All.Average();
            /// <summary>
            /// Min and Max start at opposite infinities, so the first logged value replaces both. A
            /// log with no entries reports +inf and -inf.
            /// </summary>
            public float Min = float.PositiveInfinity;
            public float Max = float.NegativeInfinity;
            public List<float> All = new List<float>();
            public List<WorkerJobLog> WorkersList = new List<WorkerJobLog>();
            /// <summary>
            /// One WorkerJobLog per worker that has been scored for this job type.
            /// </summary>
            private Dictionary<IJobEvaluation, WorkerJobLog> _workers = new Dictionary<IJobEvaluation, WorkerJobLog>();

            public JobLog(Type jobType)
            {
                JobType = jobType;
            }

            public override string ToString()
            {
                return JobType.Name;
            }

            public WorkerJobLog GetWorkerLog(IJobEvaluation worker)
            {
                if (!_workers.TryGetValue(worker, out var workerJobLog))
                {
                    // The new record is tagged with this log's job type, so the worker-first tree
                    // and the job-first tree describe the same pair.
                    workerJobLog = new WorkerJobLog(worker, JobType);
                    _workers.Add(worker, workerJobLog);
                    WorkersList.Add(workerJobLog);
                }
                return workerJobLog;
            }

            public void Log(float assessment)
            {
                // Math.Min and Math.Max return NaN when either input is NaN, so a single NaN
                // assessment leaves Min and Max at NaN for good. All still keeps the other values.
                Min = Math.Min(Min, assessment);
                Max = Math.Max(Max, assessment);
                All.Add(assessment);
            }
        }

        /// <summary>
        /// Holds every assessment logged for one worker across all jobs, plus that worker's records
        /// for each job.
        /// </summary>
        public class WorkerLog
        {
            public IJobEvaluation Worker;
            public float Average => All.Average();
            public float Min = float.PositiveInfinity;
            public float Max = float.NegativeInfinity;
            public List<float> All = new List<float>();
            public List<WorkerJobLog> JobsList = new List<WorkerJobLog>();
            private Dictionary<Type, WorkerJobLog> _jobs = new Dictionary<Type, WorkerJobLog>();

            public WorkerLog(IJobEvaluation worker)
            {
                Worker = worker;
            }

            public override string ToString()
            {
                return Worker.Name;
            }
            public WorkerJobLog GetJobLog(Type jobType)
            {
                if (!_jobs.TryGetValue(jobType, out var jobLog))
                {
                    // This object is separate from the WorkerJobLog that JobLog.GetWorkerLog
                    // creates for the same worker and job. The paired Log methods below keep the
                    // two in step by writing to both.
                    jobLog = new WorkerJobLog(Worker, jobType);
                    _jobs.Add(jobType, jobLog);
                    JobsList.Add(jobLog);
                }
                return jobLog;
            }

            public void Log(float assessment)
            {
                Min = Math.Min(Min, assessment);
                Max = Math.Max(Max, assessment);
                All.Add(assessment);
            }
        }

        /// <summary>
        /// Scores for one worker on one job type, with separate skill and requirement breakdowns.
        /// </summary>
        public class WorkerJobLog
        {
            public Type JobType;
            public IJobEvaluation Worker;
            public float Average => All.Average();
            public float Min = float.PositiveInfinity;
            public float Max = float.NegativeInfinity;
            public List<float> All = new List<float>();
            public WorkerJobAllSkillsLog AllSkills;
            public WorkerJobAllRequirementsLog AllRequirements;

            public WorkerJobLog(IJobEvaluation worker, Type jobType)
            {
                Worker = worker;
                JobType = jobType;
                // Both summaries are built in the constructor, so AllSkills and AllRequirements
                // are never null after construction.
                AllSkills = new WorkerJobAllSkillsLog(worker, jobType);
                AllRequirements = new WorkerJobAllRequirementsLog(worker, jobType);
            }

            public void Log(float assessment)
            {
                Min = Math.Min(Min, assessment);
                Max = Math.Max(Max, assessment);
                All.Add(assessment);
            }

            public override string ToString()
            {
                return Worker.Name;
            }
        }

        /// <summary>
        /// Overall requirement scores for one worker and job, with one child log per requirement
        /// type.
        /// </summary>
        public class WorkerJobAllRequirementsLog
        {
            public IJobEvaluation Worker;
            public Type JobType;
            public float Average => All.Average();
            public float Min = float.PositiveInfinity;
            public float Max = float.NegativeInfinity;
            public List<float> All = new List<float>();
            public List<WorkerJobRequirementLog> RequirementsList = new List<WorkerJobRequirementLog>();
            private Dictionary<Type, WorkerJobRequirementLog> _requirements = new Dictionary<Type, WorkerJobRequirementLog>();

            public WorkerJobAllRequirementsLog(IJobEvaluation worker, Type jobType)
            {
                Worker = worker;
                JobType = jobType;
            }

            /// <summary>
            /// Keyed by the requirement's runtime type, so two requirement instances of the same
            /// class share one log.
            /// </summary>
            public WorkerJobRequirementLog GetRequirementLog(Type requirementType)
            {
                if (!_requirements.TryGetValue(requirementType, out var log))
                {
                    log = new WorkerJobRequirementLog(Worker, JobType, requirementType);
                    _requirements.Add(requirementType, log);
                    RequirementsList.Add(log);
                }
                return log;
            }

            public void Log(float assessment)
            {
                Min = Math.Min(Min, assessment);
                Max = Math.Max(Max, assessment);
                All.Add(assessment);
            }
        }

        /// <summary>
        /// Overall skill scores for one worker and job, with one child log per skill type.
        /// </summary>
        public class WorkerJobAllSkillsLog
        {
            public IJobEvaluation Worker;
            public Type JobType;
            public float Average => All.Average();
            public float Min = float.PositiveInfinity;
            public float Max = float.NegativeInfinity;
            public List<float> All = new List<float>();
            public List<WorkerJobSkillLog> SkillsList = new List<WorkerJobSkillLog>();
            private Dictionary<Type, WorkerJobSkillLog> _skills = new Dictionary<Type, WorkerJobSkillLog>();

            public WorkerJobAllSkillsLog(IJobEvaluation worker, Type jobType)
            {
                Worker = worker;
                JobType = jobType;
            }

            /// <summary>
            /// Same lookup-or-create pattern as the other logs. Each child carries this summary's
            /// worker and job type.
            /// </summary>
            public WorkerJobSkillLog GetSkillLog(Type skillType)
            {
                if (!_skills.TryGetValue(skillType, out var skillLog))
                {
                    skillLog = new WorkerJobSkillLog(Worker, JobType, skillType);
                    _skills.Add(skillType, skillLog);
                    SkillsList.Add(skillLog);
                }
                return skillLog;
            }

            public void Log(float assessment)
            {
                Min = Math.Min(Min, assessment);
                Max = Math.Max(Max, assessment);
                All.Add(assessment);
            }
        }

        /// <summary>
        /// Leaf record for one skill of one worker on one job type.
        /// </summary>
        public class WorkerJobSkillLog
        {
            public IJobEvaluation Worker;
            public Type JobType;
            public Type SkillType;
            public float Average => All.Average();
            public float Min = float.PositiveInfinity;
            public float Max = float.NegativeInfinity;
            public List<float> All = new List<float>();

            public WorkerJobSkillLog(IJobEvaluation worker, Type jobType, Type skillType)
            {
                Worker = worker;
                JobType = jobType;
                SkillType = skillType;
            }

            public void Log(float assessment)
            {
                Min = Math.Min(Min, assessment);
                Max = Math.Max(Max, assessment);
                All.Add(assessment);
            }

            public override string ToString()
            {
                return SkillType.Name;
            }
        }

        /// <summary>
        /// Leaf record for one requirement of one worker on one job type.
        /// </summary>
        public class WorkerJobRequirementLog
        {
            public IJobEvaluation Worker;
            public Type JobType;
            public Type RequirementType;
            public float Average => All.Average();
            public float Min = float.PositiveInfinity;
            public float Max = float.NegativeInfinity;
            public List<float> All = new List<float>();

            public WorkerJobRequirementLog(IJobEvaluation worker, Type jobType, Type requirementType)
            {
                Worker = worker;
                JobType = jobType;
                RequirementType = requirementType;
            }

            public void Log(float assessment)
            {
                Min = Math.Min(Min, assessment);
                Max = Math.Max(Max, assessment);
                All.Add(assessment);
            }

            public override string ToString()
            {
                return RequirementType.Name;
            }
        }

        public AllJobsLog AllJobs = new AllJobsLog();

        public AllWorkersLog AllWorkers = new AllWorkersLog();

        /// <summary>
        /// The current job type. Every method except LogWorker reads it, and it stays set until the
        /// next StartLoggingForJob call.
        /// </summary>
        private Type _jobBeingLogged;

        public void StartLoggingForJob(Job job)
        {
            // Stores the runtime type rather than the instance, so all jobs of the same class pool
            // their scores.
            _jobBeingLogged = job.GetType();
        }

        public void LogJob(float assessment)
        {
            // Writes only to the job-first tree. The worker-first tree has no counterpart at the
            // job level.
            AllJobs.GetJobLog(_jobBeingLogged).Log(assessment);
        }

        public void LogWorker(IJobEvaluation worker, float assessment)
        {
            // Writes to the worker's overall log, not tied to any job, and does not read
            // _jobBeingLogged.
            AllWorkers.GetWorkerLog(worker).Log(assessment);
        }

        public void LogWorkerJob(IJobEvaluation worker, float assessment)
        {
            // Each value is written twice, once down each tree, so both WorkerJobLog objects for
            // this pair see the same sequence.
            AllJobs.GetJobLog(_jobBeingLogged).GetWorkerLog(worker).Log(assessment);
            AllWorkers.GetWorkerLog(worker).GetJobLog(_jobBeingLogged).Log(assessment);
        }

        public void LogAllSkills(IJobEvaluation worker, float assessment)
        {
            // Records only into the summary, not into any per-skill entry. LogSkill records the
            // individual values separately.
            AllJobs.GetJobLog(_jobBeingLogged).GetWorkerLog(worker).AllSkills.Log(assessment);
            AllWorkers.GetWorkerLog(worker).GetJobLog(_jobBeingLogged).AllSkills.Log(assessment);
        }

        public void LogSkill(IJobSkill skill, IJobEvaluation worker, float assessment)
        {
            // The skill entry is chosen by the skill's runtime class, so values from different
            // instances of one class are combined.
            AllJobs.GetJobLog(_jobBeingLogged).GetWorkerLog(worker).AllSkills.GetSkillLog(skill.GetType()).Log(assessment);
            AllWorkers.GetWorkerLog(worker).GetJobLog(_jobBeingLogged).AllSkills.GetSkillLog(skill.GetType()).Log(assessment);
        }

        public void LogAllRequirements(IJobEvaluation worker, float assessment)
        {
            // Like LogAllSkills, this touches the summary level only, in both trees.
            AllJobs.GetJobLog(_jobBeingLogged).GetWorkerLog(worker).AllRequirements.Log(assessment);
            AllWorkers.GetWorkerLog(worker).GetJobLog(_jobBeingLogged).AllRequirements.Log(assessment);
        }

        public void LogRequirement(JobRequirement requirement, IJobEvaluation worker, float assessment)
        {
            // The entry is keyed by requirement.GetType(), so the requirement must be non-null.
            AllJobs.GetJobLog(_jobBeingLogged).GetWorkerLog(worker).AllRequirements.GetRequirementLog(requirement.GetType()).Log(assessment);
            AllWorkers.GetWorkerLog(worker).GetJobLog(_jobBeingLogged).AllRequirements.GetRequirementLog(requirement.GetType()).Log(assessment);
        }
    }
}
