/*
 * Groups all transport jobs leaving one pickup stockpile. For each other valid stockpile it keeps
 * one job with drop-off first and one without, keyed by drop-off stockpile in two dictionaries,
 * plus a serialized list of all jobs. It owns the state those jobs share: worker states, the
 * subscriber list, reserved amounts per drop-off, and a cargo skill whose needed level is the
 * material still to move. Jobs call ReservationChanged when reservations change. Importance comes
 * from how much the pickup wants to shed and how much each drop-off wants. PostLoadInitiate
 * rebuilds the dictionaries and the unserialized references after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVel.Core;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Building;
using SeltaVel.StrategicAi.ResourceManagement;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobOverrides.TransportBetweenStockpiles
{
    public class TransportMaster : IValid, IJobGroup
    {
        [JsonPropertyAttribute]
        public Stockpile PickupStockpile;
        [JsonIgnore] 
        private WorldPathFinder _pathFinder;
        [JsonIgnore]
        private IEnumerable<Stockpile> _allStockpiles;
        [JsonProperty]
        private double _totalMaterialPickupNeeded;
        [JsonProperty]
        private double _totalMaterialCargoAvailable;
        [JsonIgnore]
        public IEnumerable<TransportJob> TransportJobs => _allTransportJobs;
        [JsonIgnore]
        private JobStore _jobStore;
        [JsonIgnore]
        public Team OurTeam { get; private set; }
        [JsonProperty]
        public float BaseImportance { get; set; }
        /// <summary>
        /// True when the pickup is gone, or when it no longer wants to shed material and no worker
        /// is still subscribed.
        /// </summary>
        public bool GetCancelledOrFinished()
        {
            if (!PickupStockpile.Valid)
                return true;

            if (!PickupStockpile.WantsToGetRidOfResources(out _)) //Not getting rid of materials
                return AllSubscribers.Count == 0; //no workers collecting materials
            return false;
        }

        [JsonIgnore]
        public bool IsValid => !GetCancelledOrFinished();

        /// <summary>
        /// Not serialized; PostLoadInitiate rebuilds both dictionaries from _allTransportJobs.
        /// </summary>
        [JsonIgnore]
        private Dictionary<Stockpile, TransportJob> _transportJobsWithDropoff = new Dictionary<Stockpile, TransportJob>();
        [JsonIgnore]
        private Dictionary<Stockpile, TransportJob> _transportJobsWithoutDropoff = new Dictionary<Stockpile, TransportJob>();
        [JsonProperty]
        private List<TransportJob> _allTransportJobs = new List<TransportJob>();
        /// <summary>
        /// Keyed by a drop-off stockpile's Id.Id. Holds the material reserved at pickup by workers
        /// bound for that stockpile.
        /// </summary>
        [JsonProperty]
        public Dictionary<int, double> AmountReservedByWorkers = new Dictionary<int, double>();
        [JsonProperty]
        public JobSkillWithoutSuitability SharedMaterialCargoSkill = new JobSkillWithoutSuitability();
        [JsonProperty]
        public List<Worker> AllSubscribers = new List<Worker>();
        [JsonProperty]
        public JobWorkerStates<TransportJob.TransportJobState> WorkerStates = new JobWorkerStates<TransportJob.TransportJobState>(TransportJob.TransportJobState.DroppingOffFirst);

        public TransportMaster(Stockpile stockpileToPickupFrom, IEnumerable<Stockpile> allStockpiles, JobStore jobStore, WorldPathFinder pathFinder)
        {
            PickupStockpile = stockpileToPickupFrom;
            OurTeam = PickupStockpile.Worker.Team;
            _allStockpiles = allStockpiles;
            _jobStore = jobStore;
            _pathFinder = pathFinder;
            // Must come after PickupStockpile is set, because one description names the pickup
            // worker.
            SetStateDescriptions();
        }

        [JsonConstructor]
        public TransportMaster()
        {
        }

        private void SetStateDescriptions()
        {
            WorkerStates.SetStateDescription(TransportJob.TransportJobState.DroppingOffFirst, "Going to drop off materials to make room");
            WorkerStates.SetStateDescription(TransportJob.TransportJobState.MovingToPickup, $"Going to pick up materials at {PickupStockpile.Worker}");

            WorkerStates.SetStateDescription(TransportJob.TransportJobState.MovingToDropOff, "Going to drop off materials");
        }


        /// <summary>
        /// Creates the job only the first time this drop-off is seen, registers it in the job store
        /// and recomputes importance. Later calls return the existing job.
        /// </summary>
        private TransportJob GetJobWithDropOffFirst(Stockpile dropOffStockpile, WorldPathFinder pathfinder, AiExecutionReturn aiExecutionReturn)
        {
            if (!_transportJobsWithDropoff.TryGetValue(dropOffStockpile, out TransportJob job))
            {
                job = new TransportJob(this, PickupStockpile, dropOffStockpile, true, SharedMaterialCargoSkill, pathfinder, aiExecutionReturn);
                _transportJobsWithDropoff.Add(dropOffStockpile, job);
                _allTransportJobs.Add(job);
                _jobStore.AddJob(job);
                SetImportanceFactors();
            }

            return job;
        }

        private TransportJob GetJobWithoutDropOffFirst(Stockpile dropOffStockpile, WorldPathFinder pathfinder, AiExecutionReturn aiExecutionReturn)
        {
            if (!_transportJobsWithoutDropoff.TryGetValue(dropOffStockpile, out TransportJob job))
            {
                job = new TransportJob(this, PickupStockpile, dropOffStockpile, false, SharedMaterialCargoSkill, pathfinder, aiExecutionReturn);
                _transportJobsWithoutDropoff.Add(dropOffStockpile, job);
                _allTransportJobs.Add(job);
                _jobStore.AddJob(job);
                SetImportanceFactors();
            }

            return job;
        }

        /// <summary>
        /// Makes sure both job kinds exist for every valid stockpile other than the pickup. Jobs
        /// whose drop-off became invalid are not removed here; they report Cancelled through their
        /// own status.
        /// </summary>
        public void Update(WorldPathFinder pathfinder, AiExecutionReturn aiExecutionReturn)
        {
            foreach(var stockpile in _allStockpiles)
            {
                if (!stockpile.Valid)
                    continue;
                if (stockpile == PickupStockpile)
                    continue;

                GetJobWithDropOffFirst(stockpile, pathfinder, aiExecutionReturn);
                GetJobWithoutDropOffFirst(stockpile, pathfinder, aiExecutionReturn);
            }
            ReservationChanged();
            SetImportanceFactors();
        }

        private void UpdateTotalAvailable()
        {
            // Zeroes every known stockpile's entry so the additions below start from 0 and the
            // keys exist.
            foreach (var dropOffStockpile in _allStockpiles) //Clearing out our old value
                AmountReservedByWorkers[dropOffStockpile.Id.Id] = 0;

            _totalMaterialCargoAvailable = 0;
            foreach (var transportJob in _allTransportJobs)
            {
                //Get total amount available from stockpile
                double amountOfMaterialAvailable = transportJob.ResourceBeingPickedUp(ResourceType.Material);
                _totalMaterialCargoAvailable += amountOfMaterialAvailable;
                AmountReservedByWorkers[transportJob.DropOffStockpile.Id.Id] += amountOfMaterialAvailable;
            }
        }

        private void UpdateTotalPickupNeeded()
        {
            _totalMaterialPickupNeeded = 0;
            // Total need is what pickup still offers to other stockpiles plus what workers have
            // already reserved. Example: 300 available and 200 reserved give 500.
            _totalMaterialPickupNeeded = PickupStockpile.MaterialStore.AmountAvailableForOtherStockpiles + _totalMaterialCargoAvailable;
            foreach(var job in _allTransportJobs)
                job.SetTotalPickupNeeded(_totalMaterialPickupNeeded);
        }

        private void UpdateResourceSkillLevels()
        {
            SharedMaterialCargoSkill.ResetSkillNeeded();
            SharedMaterialCargoSkill.AddNeededSkill((float) _totalMaterialPickupNeeded, true, true, true);
        }

        /// <summary>
        /// Order matters: the pickup need uses the cargo total from UpdateTotalAvailable, and the
        /// skill level uses the pickup need.
        /// </summary>
        public void ReservationChanged()
        {
            UpdateTotalAvailable();
            UpdateTotalPickupNeeded();
            UpdateResourceSkillLevels();
        }

        /// <summary>
        /// Example with BaseImportance 10, pickup modifier 0.5 and drop-off modifier 0.8: the
        /// drop-off-first job gets 10 * (0.4 / 1.06 + 0.0001) ≈ 3.775, and the other gets 10 * (0.4
        /// + 0.0001) = 4.001. The added 0.0001 keeps the factor above zero when a modifier is zero.
        /// </summary>
        public void SetImportanceFactors()
        {
            PickupStockpile.WantsToGetRidOfResources(out double fromMaterialAvailableModifier, AllSubscribers);
            ImportanceFactor = BaseImportance * (float)fromMaterialAvailableModifier;
            foreach (var job in _transportJobsWithDropoff.Values)
            {
                job.DropOffStockpile.WantsResources(out var toResourcesModifier, AllSubscribers);
                job.ImportanceFactor = (float)(BaseImportance * ((fromMaterialAvailableModifier * toResourcesModifier / 1.06) + 0.0001));
            }
            foreach (var job in _transportJobsWithoutDropoff.Values)
            {
                job.DropOffStockpile.WantsResources(out var toResourcesModifier, AllSubscribers);
                job.ImportanceFactor = (float)(BaseImportance * ((fromMaterialAvailableModifier * toResourcesModifier) + 0.0001));
            }
        }

        /// <summary>
        /// Removes the worker from its current job and adds it to the job without drop-off for the
        /// same stockpile, creating that job if needed. The team then processes the subscriber
        /// changes.
        /// </summary>
        public void MoveWorkerToNoDropoffJob(Worker worker, TransportJob currentJob, AiExecutionReturn aiExecutionReturn)
        {
            currentJob.RemoveWorker(worker);
            GetJobWithoutDropOffFirst(currentJob.DropOffStockpile, _pathFinder, aiExecutionReturn).AddWorker(worker);
            OurTeam.ProcessSubscribersChanges(aiExecutionReturn);
        }

        /// <summary>
        /// Removes the job from the dictionary matching its DropOffFirst flag and from the full
        /// list.
        /// </summary>
        public void OnJobRemoved(TransportJob job)
        {
            if (job.DropOffFirst)
                _transportJobsWithDropoff.Remove(job.DropOffStockpile);
            else
                _transportJobsWithoutDropoff.Remove(job.DropOffStockpile);

            _allTransportJobs.Remove(job); 
        }

        public void RemoveAllJobs(AiExecutionReturn aiExecutionReturn)
        {
            // Iterates from the end, so the loop stays valid if removing a job also removes it
            // from _allTransportJobs through OnJobRemoved.
            for(int i = _allTransportJobs.Count-1; i >= 0; i--)
            {
                _jobStore.RemoveJob(_allTransportJobs[i], aiExecutionReturn);
            }
        }

        /// <summary>
        /// Uses the same conditions as GetCancelledOrFinished, but tells a cancelled group (pickup
        /// gone) apart from a finished one.
        /// </summary>
        public JobStatus GetStatus()
        {
            if (!PickupStockpile.Valid)
                return JobStatus.Cancelled;
            if (!PickupStockpile.WantsToGetRidOfResources(out _)) //Not getting rid of materials
            {
                if (AllSubscribers.Count == 0)
                {
                    return JobStatus.Finished;
                }
            }

            return JobStatus.Unfinished;
        }

        public void PostLoadInitiate(Team theTeam, JobStore jobs, WorldPathFinder pathfinder, IEnumerable<Stockpile> allStockpiles, IVersionChangeInspector<Version> versioning)
        {
            OurTeam = theTeam;
            _jobStore = jobs;
            _pathFinder = pathfinder;
            _allStockpiles = allStockpiles;
            // Relinks each job to this master and files it by drop-off. Two jobs with the same
            // flag and drop-off would make Dictionary.Add throw.
            foreach (var job in _allTransportJobs)
            {
                job.ReconfigureMaster(this);
                if (job.DropOffFirst)
                {
                    _transportJobsWithDropoff.Add(job.DropOffStockpile, job);
                }
                else
                {
                    _transportJobsWithoutDropoff.Add(job.DropOffStockpile, job);
                }
            }
            SetStateDescriptions();
        }

        public bool IsProperlyConfigured()
        {
            if (OurTeam == null)
            {
                return false;
            }

            // Catches any job in the list that is missing from both dictionaries.
            if (_transportJobsWithDropoff.Count + _transportJobsWithoutDropoff.Count != _allTransportJobs.Count)
            {
                return false;
            }

            if (_pathFinder == null)
            {
                return false;
            }

            if (_allStockpiles.Count() == 0)
            {
                return false;
            }

            return true;
        }

        public float ImportanceFactor { get; private set; }

        /// <summary>
        /// Adds every job of this group to the list.
        /// </summary>
        public void AddJobsToList(List<Job> list)
        {
            foreach (var job in _allTransportJobs)
            {
                list.Add(job);
            }
        }
    }
}
