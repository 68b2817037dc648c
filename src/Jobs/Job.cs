/*
 * Scores how well a candidate worker fits a job and tracks which workers are subscribed to it. A
 * candidate's score starts at BaseAssessment. Skill contributions are added to it, and the sum is
 * then multiplied by the requirement factors and the participant modifiers. Subscription changes
 * happen in two phases. AddWorker and RemoveWorker change CurrentSubscribers at once and fire only
 * the "Temporary" hooks. Later, ProcessSubscribersRemoved and ProcessSubscribersAdded compare the
 * list against the _lastSubscribers snapshot to fire the real hooks, and FinishSubscriberChanges
 * then refreshes that snapshot. GetStatus cancels a job that has had no worker for longer than
 * MaxAgeWithoutSubscribers, measured with ExecutionManager.CurrentTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVel.Core;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Building;
using SeltaVel.StrategicAi.Profiling;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs
{
    public class Job : IValid, IJobGroup
    {
        [JsonProperty]
        public JobSkills Skills = new JobSkills();
        [JsonProperty]
        public JobRequirements Requirements = new JobRequirements();
        [JsonProperty]
        public JobParticipantModifiers ParticipantModifiers = new JobParticipantModifiers();

        [JsonProperty]
        public float BaseAssessment { get; set; } = 0;
        [JsonProperty]
        public float ImportanceFactor { get; set; } = 1;
        [JsonProperty]
        public string Name { get; set; } = "Unnamed Job";

        [JsonProperty]
        public List<Worker> CurrentSubscribers { get; private set; } = new List<Worker>();
        [JsonProperty]
        public List<Worker> ForcedAssignments { get; private set; } = new List<Worker>();
        /// <summary>
        /// Set only at construction and in OnSubscriberAdded, so it marks the last time a worker
        /// newly joined, not the last time any worker was present.
        /// </summary>
        [JsonProperty]
        public float LastTimeNewWorkerAssigned { get; private set; } = float.NegativeInfinity;
        /// <summary>
        /// Refreshed in EarlyUpdate and FinishSubscriberChanges whenever the job has subscribers;
        /// GetStatus measures idle time from it.
        /// </summary>
        [JsonProperty]
        public float LastTimeWorkerAssigned { get; private set; } = float.NegativeInfinity;
        /// <summary>
        /// Positive infinity switches off the idle cancellation in GetStatus.
        /// </summary>
        [JsonProperty]
        public float MaxAgeWithoutSubscribers { get; set; } = float.PositiveInfinity;

        /// <summary>
        /// Updated only in EarlyUpdate, so between updates TimeCreated + Age is the time of the
        /// last early update.
        /// </summary>
        [JsonProperty]
        public float Age { get; private set; } = 0;

        [JsonIgnore]
        private JobAssessmentProfiler _profiler = null;

        /// <summary>
        /// Subscriber list as of the last FinishSubscriberChanges; the Process methods compare
        /// against it to find who joined or left. It is serialized, so a pending difference
        /// survives a save.
        /// </summary>
        [JsonProperty]
        private List<Worker> _lastSubscribers = new List<Worker>();

        /// <summary>
        /// Json constructor, for internal use only
        /// </summary>
        [JsonConstructor, Obsolete("Json constructor only")]
        public Job() { }

        /// <summary>
        /// Starts both assignment timestamps at the creation time, so the idle timer for
        /// MaxAgeWithoutSubscribers counts from creation.
        /// </summary>
        public Job(AiExecutionReturn aiExecutionReturn)
        {
            TimeCreated = ExecutionManager.CurrentTime;
            LastTimeNewWorkerAssigned = LastTimeWorkerAssigned = TimeCreated;
        }

        public JobStatus GetStatus()
        {
            // Example: created at 100 with Age 50 gives 150; if the last worker left at 120 and
            // the maximum is 20, then 30 > 20 and the job is cancelled. This check takes
            // precedence over whatever GetStatusInternal would return.
            if (!float.IsPositiveInfinity(MaxAgeWithoutSubscribers) && TimeCreated + Age - LastTimeWorkerAssigned > MaxAgeWithoutSubscribers)
            {
                return JobStatus.Cancelled;
            }

            return GetStatusInternal();
        }

        protected virtual JobStatus GetStatusInternal() { return JobStatus.Unfinished; }

        /// <summary>
        /// Unlike the stored Valid flag, this recomputes the status on every read, including any
        /// subclass status logic.
        /// </summary>
        [JsonIgnore]
        public virtual bool IsValid => GetStatus() == JobStatus.Unfinished;
        [JsonIgnore]
        public virtual bool WorkersCanBeRemoved => true;
        [JsonIgnore]
        public virtual bool WorkersCanBeAdded => true;

        /// <summary>
        /// Set to true when this job is added to its store and to false when it is removed
        /// </summary>
        [JsonProperty]
        public bool Valid { get; set; }
        [JsonProperty]
        public float TimeCreated { get; private set; }
        [JsonIgnore]
        public virtual bool IsRealJob => true;

        [JsonIgnore]
        public JobAssessmentProfiler Profiler
        {
            get
            {
                // Returns null while profiling is off, which is why every use in this class goes
                // through ?. calls; the profiler is fetched per runtime type and cached on first
                // use.
                if (AllJobAssessmentProfiling.Instance.DoProfiling)
                {
                    if (_profiler == null)
                    {
                        _profiler = AllJobAssessmentProfiling.Instance.GetProfiler(this.GetType());
                    }

                    return _profiler;
                }

                return null;
            }
        }

        [JsonIgnore]
        public virtual bool CanBeBuildFor => true;

        public virtual bool CanSpawnWorkerAsDeadBlueprint(ItemToBuild itemToBuild, out DeadBlueprintsSpawnInfo spawnInfo) { spawnInfo = null; return false; }
        public virtual bool CanSpawnNewWorker(ItemToBuild itemToBuild)
        {
            return WorkersCanBeAdded;
        }
        public virtual void OnWorkerCreatedForUs(Worker worker, AiExecutionReturn aiExecutionReturn) { }

        /// <summary>
        /// Points each subscriber's CurrentJob back at this instance after loading; an override
        /// that skips the base call leaves subscribers without that link.
        /// </summary>
        public virtual void PostLoadInitiate(Team ourTeam, List<Team> teams, World world, ExecutionManager executionManager, IVersionChangeInspector<Version> versioning)
        {
            foreach (Worker worker in CurrentSubscribers)
            {
                worker.CurrentJob = this;
            }
        }

        /// <summary>
        /// How good of an addition this worker would be
        /// </summary>
        public float AssessNewWorker(IJobEvaluation worker, WorkerAssessmentLog log = null)
        {
            // Log
            log?.StartLoggingForJob(this);

            // Returns 0 before any other logging; only StartLoggingForJob has run at this point.
            if (!WorkersCanBeAdded)
                return 0;

            // Assessment base
            float assessment = BaseAssessment;

            // Skills
            Profiler?.StartSkills();

            assessment = Skills.Assess(worker, assessment, log);

            Profiler?.StopSkills();

            // Useless for this job
            if (assessment <= 0 && log == null)
            {
                return 0;
            }

            // Requirements
            Profiler?.StartRequirements();

            assessment = Requirements.Assess(worker, assessment, log);

            Profiler?.StopRequirements();

            // Other modifiers
            assessment = ParticipantModifiers.Assess(worker, CurrentSubscribers, assessment);

            // Log
            log?.LogJob(assessment);
            log?.LogWorker(worker, assessment);
            log?.LogWorkerJob(worker, assessment);

            return assessment;
        }

        /// <summary>
        /// Requires a worker with no job. The subscriber list and the skills update at once, but
        /// OnSubscriberAdded and the timestamps wait for the next subscriber-change processing.
        /// </summary>
        public void AddWorker(Worker worker)
        {
            // Check whether this worker already exists && add it to list
            if (worker.CurrentJob != null)
                throw new InvalidOperationException("Tried to add a worker that already has a job to another job");
            if (CurrentSubscribers.Contains(worker))
                throw new InvalidOperationException("Tried to add a worker to a job it was already added to");
            CurrentSubscribers.Add(worker);
            worker.CurrentJob = this;

            // Assign skill
            foreach (IJobSkill skill in Skills.Skills)
                skill.AddSkillFromWorker(worker);

            // Other subscriber changes
            OnSubscriberAddedTemporary(worker);
        }

        public void RemoveWorker(Worker worker)
        {
            // Set before the checks below run.
            worker.CanBeReassigned = true;

            // Check whether the worker is indeed subscribed to this job
            if (worker.CurrentJob != this)
                throw new InvalidOperationException("Tried to remove jobless worker from job");
            if (!CurrentSubscribers.Contains(worker))
                throw new InvalidOperationException("Tried to remove worker from job that it wasn't assigned to");
            CurrentSubscribers.Remove(worker);
            worker.CurrentJob = null;

            // Remove skill
            foreach (IJobSkill skill in Skills.Skills)
                skill.RemoveSkillFromWorker(worker);

            // Other subscriber changes
            OnSubscriberRemovedTemporary(worker);
        }

        public void RemoveAllWorkers()
        {
            // Iterates backwards because RemoveWorker removes the entry from CurrentSubscribers.
            for (int i = CurrentSubscribers.Count - 1; i >= 0; i--)
            {
                Worker worker = CurrentSubscribers[i];
                RemoveWorker(worker);
            }
        }

        /// <summary>
        /// Leaves the worker in CurrentSubscribers, so the snapshot comparison sees no change and
        /// no Added or Removed hooks fire. Only skills and Temporary hooks are redone against the
        /// worker's current state. CurrentJob is cleared in between so the hooks see the same state
        /// as a real removal and re-add.
        /// </summary>
        public void RemoveAndReAddWorker(Worker worker)
        {
            if (worker.CurrentJob != this)
                throw new InvalidOperationException("Trying to remove and re add a worker that's not assigned to this job");

            // Skills removal
            foreach (IJobSkill skill in Skills.Skills)
                skill.RemoveSkillFromWorker(worker);
            // Other subscriber changes
            OnSubscriberRemovedTemporary(worker);
            // Remove
            worker.CurrentJob = null;

            // Skills addition
            foreach (IJobSkill skill in Skills.Skills)
                skill.AddSkillFromWorker(worker);
            // Other subscriber changes
            OnSubscriberAddedTemporary(worker);
            // Add
            worker.CurrentJob = this;
        }

        public void ProcessSubscribersRemoved(AiExecutionReturn aiReturn)
        {
            // Removed
            foreach (Worker subscriber in _lastSubscribers.Except(CurrentSubscribers))
                OnSubscriberRemoved(subscriber, aiReturn);
        }

        public void ProcessSubscribersAdded(AiExecutionReturn aiReturn)
        {
            // Added
            foreach (Worker subscriber in CurrentSubscribers.Except(_lastSubscribers))
                OnSubscriberAdded(subscriber, aiReturn);
        }

        public void FinishSubscriberChanges(AiExecutionReturn aiReturn)
        {
            // Must run after both Process methods. Otherwise the next comparison would no longer
            // see this round's joins and departures.
            _lastSubscribers.Clear();
            _lastSubscribers.AddRange(CurrentSubscribers);

            if (CurrentSubscribers.Count > 0)
            {
                LastTimeWorkerAssigned = ExecutionManager.CurrentTime;

                // Jobs that report IsRealJob false still refresh their own timestamp, but they
                // don't stamp their workers.
                if (IsRealJob)
                {
                    foreach (Worker worker in CurrentSubscribers)
                    {
                        worker.LastTimeAssignedToJob = ExecutionManager.CurrentTime;
                    }
                }
            }
        }

        protected virtual void OnSubscriberAddedTemporary(Worker worker)
        {
        }

        protected virtual void OnSubscriberRemovedTemporary(Worker worker)
        {
        }

        public void OnSubscriberAdded(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
            LastTimeNewWorkerAssigned = ExecutionManager.CurrentTime;
            OnSubscriberAddedInternal(worker, aiExecutionReturn);
        }

        protected virtual void OnSubscriberAddedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
        }

        public void OnSubscriberRemoved(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
            OnSubscriberRemovedInternal(worker, aiExecutionReturn);
        }

        protected virtual void OnSubscriberRemovedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
        }

        public virtual string GetDescriptionString()
        {
            return "";
        }

        /// <summary>
        /// Called before all worker provided commands are issued. Is used to update jobs based off the last instances of the workers on them.
        /// </summary>
        public void EarlyUpdate(AiExecutionReturn aiExecutionReturn)
        {
            // Only here do Age and, through it, the idle check in GetStatus move forward.
            Age = ExecutionManager.CurrentTime - TimeCreated;
            if (CurrentSubscribers.Count > 0)
            {
                LastTimeWorkerAssigned = ExecutionManager.CurrentTime;
            }

            // Update whatever stuff it's doing outside of the state regarding assignment of workers
            EarlyUpdateInternal(aiExecutionReturn);
        }

        protected virtual void EarlyUpdateInternal(AiExecutionReturn aiExecutionReturn)
        {
        }

        /// <summary>
        /// Called after all worker provided orders have been given. Is used to update the job in its terminating state.
        /// </summary>
        public virtual void LateUpdate(AiExecutionReturn aiExecutionReturn)
        {
        }

        /// <summary>
        /// Basically what allows for the skilllevel's of the individual skills to mean something
        /// </summary>
        public bool AllSkillAchieved()
        {
            // A skill counts as achieved when its fraction is not below 1; with no skills the
            // result is true.
            return Skills.Skills.All(iJobSkill => !(iJobSkill.FractionalAchievementOfSkill < 1));
        }

        /// <summary>
        /// Used to determine whether a worker is stationary
        /// </summary>
        public virtual bool IsWorkerStationary(Worker worker)
        {
            return false;
        }

        public virtual void OnJobRemoved()
        {

        }

        public void ReAddAllWorkers()
        {
            // RemoveAndReAddWorker leaves the list untouched, so enumerating it directly while
            // re-adding works.
            foreach (Worker worker in CurrentSubscribers)
            {
                RemoveAndReAddWorker(worker);
            }
            RecalculateSkillLevelsAchieved();
        }

        public void RecalculateSkillLevelsAchieved()
        {
            foreach (IJobSkill skill in Skills.Skills)
            {
                skill.RecalculateTotalSkillLevelAchieved();
            }
        }

        /// <summary>
        /// The three component fields are public and settable, so deserialized or edited jobs may
        /// hold null.
        /// </summary>
        public virtual bool IsProperlyConfigured()
        {
            if (Skills == null)
                return false;
            if (Requirements == null)
                return false;
            if (ParticipantModifiers == null)
                return false;
            return true;
        }

        /// <summary>
        /// Called after all postloadinitiates have been called and when all jobs are setup properly
        /// </summary>
        public virtual void FinalPostLoad()
        {
        }

        /// <summary>
        /// A plain job is its own group and contributes only itself to the list.
        /// </summary>
        public virtual IJobGroup JobGroup => this;
        public virtual void AddJobsToList(List<Job> list)
        {
            list.Add(this);
        }
    }
}
