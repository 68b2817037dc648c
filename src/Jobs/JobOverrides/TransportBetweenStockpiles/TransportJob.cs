/*
 * Moves material from a pickup stockpile to a drop-off stockpile in worker cargo. Each job is one
 * of several grouped under a TransportMaster, which owns the shared worker states, the subscriber
 * list and the cargo skill. A worker that subscribes follows a waypoint path and gets a
 * reservation at the pickup store and a promise at the drop-off store; these are recomputed for
 * every subscriber on each early update. LateUpdate moves workers between states as they finish
 * their path. Drop-off-first workers unload and are handed to the matching job without drop-off;
 * other workers load, travel, unload and are released when Done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Building;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths;
using SeltaVel.StrategicAi.Jobs.JobSkillOverrides;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.ResourceManagement;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobOverrides.TransportBetweenStockpiles
{
    public class TransportJob : JobWithMaster<TransportMaster>, IDoesWorkerContribute
    {
        /// <summary>
        /// DroppingOffFirst is 0 and is also the master's default state. Only drop-off-first jobs
        /// leave workers in it, because other jobs set MovingToPickup when a worker subscribes.
        /// </summary>
        public enum TransportJobState
        {
            DroppingOffFirst = 0,
            MovingToPickup = 1,
            MovingToDropOff = 2,
            Done = 3,
        }

        public bool Updated;

        [JsonProperty]
        public Stockpile DropOffStockpile { get; private set; }

        [JsonProperty]
        public Stockpile PickupStockpile { get; private set; }

        /// <summary>
        /// When true, the worker first empties its current cargo at the drop-off stockpile and is
        /// then moved to the sibling job for the same drop-off that starts at pickup.
        /// </summary>
        [JsonProperty]
        public bool DropOffFirst { get; private set; }

        [JsonProperty]
        private ProximityWithWaypointsRequirement _proximityRequirement;

        [JsonIgnore]
        public Team OurTeam { get; private set; }

        [JsonProperty]
        private CanPickupResourcesSkill _canPickupMaterialSkill;

        [JsonProperty]
        private ResourceNotSpendTravellingRequirement _resourceSpendingRequirement;

        [JsonProperty]
        private double _totalMaterialPickupNeeded;

        public override string GetDescriptionString()
        {
            return $"Transport job by {OurTeam} from the stockpile at {PickupStockpile.Worker.CurrentTile} to {DropOffStockpile.Worker.CurrentTile} {(DropOffFirst ? "with dropoff first" : "")}.";
        }

        /// <summary>
        /// Used for deserialization. OurTeam is not serialized and the requirement links are
        /// restored later in PostLoadInitiate.
        /// </summary>
        [JsonConstructor]
        public TransportJob()
        {
        }

        public TransportJob(TransportMaster master, Stockpile pickupStockpile, Stockpile dropOffStockpile, bool dropOffFirst, JobSkillWithoutSuitability pickupMaterialSkill, WorldPathFinder pathFinder, AiExecutionReturn aiExecutionReturn) : base(master, aiExecutionReturn)
        {
            Name = "transport job";
            PickupStockpile = pickupStockpile;
            DropOffStockpile = dropOffStockpile;
            DropOffFirst = dropOffFirst;
            OurTeam = master.OurTeam;
            // Allows half the room above the pickup store's desired level, capped at 10000.
            // Example: capacity 5000 and desired 1000 give (5000 - 1000) * 0.5 = 2000; capacity
            // 30000 and desired 0 give 15000, which is capped to 10000.
            var maxRecommendedCargo = Math.Min((PickupStockpile.MaterialStore.Capacity - PickupStockpile.MaterialStore.DesiredResourceLevel) * 0.5, 10000);
            _canPickupMaterialSkill = new CanPickupResourcesSkill(pickupMaterialSkill, PickupStockpile, DropOffStockpile, ResourceType.Material, DropOffFirst, maxRecommendedCargo);
            // Lets the skill ask this job, through IDoesWorkerContribute, whether a given worker
            // still counts toward the cargo need.
            _canPickupMaterialSkill.DoesWorkerContribute = this;
            Skills.AddSkill(_canPickupMaterialSkill);


            Requirements.AddRequirement(new NotAStockpileRequirement());
            // Must run before the next line, because the resource spending requirement is built
            // around _proximityRequirement.
            GenWaypointsRequirement(pathFinder);
            _resourceSpendingRequirement = new ResourceNotSpendTravellingRequirement(_proximityRequirement, new CanPickupResourcesSkill[] { _canPickupMaterialSkill }, 0.5, OurTeam);
            Requirements.AddRequirement(_resourceSpendingRequirement);
        }

        /// <summary>
        /// Points the job's skill at the master's shared cargo skill, so all jobs of one master
        /// work against a single cargo need.
        /// </summary>
        protected override void RelinkSharedJobs(TransportMaster master)
        {
            _canPickupMaterialSkill.SharedSkill = master.SharedMaterialCargoSkill;
        }

        private void GenWaypointsRequirement(WorldPathFinder pathFinder)
        {
            Worker[] stockpiles;
            if (DropOffFirst)
            {
                // With drop-off first the path visits drop-off, pickup and drop-off again.
                // Otherwise it is pickup then drop-off, so index 1 is the drop-off leg that
                // LateUpdate switches to after loading.
                stockpiles = new Worker[] { DropOffStockpile.Worker, PickupStockpile.Worker, DropOffStockpile.Worker };
            }
            else
            {
                stockpiles = new Worker[] { PickupStockpile.Worker, DropOffStockpile.Worker };
            }

            _proximityRequirement = new ProximityWithWaypointsRequirement(4000, stockpiles.Select(worker => worker.AsPathTarget).ToArray(), pathFinder, OurTeam.AsNoEnemyTilesPreferOwnTiles);
            _proximityRequirement.MinimumMultiplier = 0.1f;
            _proximityRequirement.AllowedRandomOffset = pathFinder.PathSectionSize * 0.5;

            Requirements.AddRequirement(_proximityRequirement);
        }

        /// <summary>
        /// Restores state that the serializer does not fill: the team reference, the proximity
        /// requirement's world links and the skill's contribution callback. The proximity
        /// requirement is re-initialised first because the spending requirement is relinked to it.
        /// </summary>
        public override void PostLoadInitiate(Team ourTeam, List<Team> teams, World world, ExecutionManager executionManager, IVersionChangeInspector<Version> versioning)
        {
            base.PostLoadInitiate(ourTeam, teams, world, executionManager, versioning);
            OurTeam = ourTeam;
            _proximityRequirement.PostLoadInitiate(world, executionManager.AllWorkers);
            _canPickupMaterialSkill.DoesWorkerContribute = this;
            _resourceSpendingRequirement.PostLoadInitiate(_proximityRequirement, new CanPickupResourcesSkill[] { _canPickupMaterialSkill }, ourTeam);
        }

        /// <summary>
        /// Sums the pickup-store reservations of all current subscribers. Workers that no longer
        /// contribute add 0.
        /// </summary>
        public double ResourceBeingPickedUp(ResourceType resourceType)
        {
            var total = 0.0;
            foreach (var worker in CurrentSubscribers)
                total += ResourceBeingPickedUp(worker, resourceType);
            return total;
        }

        /// <summary>
        /// Workers heading to drop-off or Done report 0, because their cargo has already been
        /// transferred and no longer sits as a reservation at pickup.
        /// </summary>
        public double ResourceBeingPickedUp(Worker worker, ResourceType resourceType)
        {
            if (DoesWorkerContribute(worker))
            {
                return PickupStockpile.GetResourceStore(resourceType).GetAmountReservedByWorker(worker);
            }
            else
            {
                return 0;
            }
        }

        public void SetTotalPickupNeeded(double totalMaterialPickupNeeded)
        {
            _totalMaterialPickupNeeded = totalMaterialPickupNeeded;
        }

        /// <summary>
        /// A temporary subscription reserves material at once, and the master recomputes its
        /// totals. The removal below clears both the reservation and the promise.
        /// </summary>
        protected override void OnSubscriberAddedTemporary(Worker worker)
        {
            UpdateReservation(worker);
            Master.ReservationChanged();
        }

        protected override void OnSubscriberRemovedTemporary(Worker worker)
        {
            PickupStockpile.MaterialStore.RemoveReservation(worker);
            DropOffStockpile.MaterialStore.RemovePromise(worker);
            Master.ReservationChanged();
        }

        /// <summary>
        /// Starts the worker on its waypoint path and registers it in the master's state tracker
        /// with the default state. Non-drop-off-first jobs then move it straight to MovingToPickup.
        /// The supply order turns the worker's group supply off.
        /// </summary>
        protected override void OnSubscriberAddedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
            worker.MovementModule.FollowPath(_proximityRequirement.GetWorkerPath(worker));
            Master.WorkerStates.AddWorker(worker, aiExecutionReturn);
            if (!DropOffFirst)
                Master.WorkerStates.SetWorkerState(worker, TransportJobState.MovingToPickup, aiExecutionReturn);
            Master.AllSubscribers.Add(worker);

            //The overriders get first dibs
            aiExecutionReturn.SupplyGroupOrders.Add(new SupplyTypeOrder(){Worker = worker, SupplyType = SupplyType.Off});
        }

        protected override void OnSubscriberRemovedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
            // Resets this worker's path to its first waypoint, so a later subscription does not
            // start on the drop-off leg.
            _proximityRequirement.GetWorkerPath(worker).SetPathStartIndex(0);
            worker.MovementModule.StopFollowingPath(aiExecutionReturn);
            Master.WorkerStates.RemoveWorker(worker, aiExecutionReturn);
            Master.AllSubscribers.Remove(worker);
        }

        /// <summary>
        /// Clears the old reservation and promise, then rebuilds them. Example with capacity 100
        /// and 30 aboard: drop-off first promises the 30, and if all 30 are accepted, room is 100 -
        /// 0; otherwise room is 100 - 30 = 70. Room is then limited by what pickup can give (say
        /// 80) and what drop-off wants (say 50), so 50 is reserved and added to the promise. A
        /// negative spare amount is treated as 0.
        /// </summary>
        private void UpdateReservation(Worker worker, ResourceType resourceType)
        {
            //Little nicer to read
            var dropOffResourceStore = DropOffStockpile.GetResourceStore(resourceType);
            var pickupResourceStore = PickupStockpile.GetResourceStore(resourceType);

            //Always clear reservation - we don't know how much we will reserve yet
            dropOffResourceStore.RemovePromise(worker);
            pickupResourceStore.RemoveReservation(worker);

            //At this point, we're empty OR we have to drop off first. In which case, if we can fill it, we should.
            double spareAmount = Math.Max(0, worker.GetSpareAmount(resourceType));
            var capacity = worker.GetCargoCapacity(resourceType);
            var amountLeftAboard = spareAmount;
            //Put up a default promise
            if (DropOffFirst)
            {
                var promise = dropOffResourceStore.MakeNewPromise(worker, spareAmount);
                amountLeftAboard -= promise.Amount;
            }

            //Try to get some fodder
            var spareSpace = Math.Min(capacity - amountLeftAboard, pickupResourceStore.AmountAvailableForOtherStockpiles);
            spareSpace = Math.Min(spareSpace, dropOffResourceStore.AmountDesiredFromOtherStockpiles);
            pickupResourceStore.MakeNewReservation(worker, spareSpace);
            dropOffResourceStore.AddToPromise(worker, spareSpace);
        }

        /// <summary>
        /// Used once cargo is loaded: the full spare amount aboard is promised to the drop-off
        /// store, creating the promise or updating it.
        /// </summary>
        private void PromiseEvertying(Worker worker, ResourceType resourceType)
        {
            var dropOffResourceStore = DropOffStockpile.GetResourceStore(resourceType);
            dropOffResourceStore.MakeOrUpdatePromise(worker, worker.GetSpareAmount(resourceType));
        }

        private void UpdateReservation(Worker worker)
        {
            //Update the reservations for this worker
            if (!Master.WorkerStates.TryGetState(worker, out TransportJobState state))
                state = TransportJobState.DroppingOffFirst;
            if (state == TransportJobState.DroppingOffFirst || state == TransportJobState.MovingToPickup)
            {
                UpdateReservation(worker, ResourceType.Material);
            }
            else if (state == TransportJobState.MovingToDropOff)
            {
                PromiseEvertying(worker, ResourceType.Material);
            }
        }

        /// <summary>
        /// Updates every subscriber first and notifies the master only once at the end, so totals
        /// are recomputed a single time.
        /// </summary>
        private void UpdateReservations()
        {
            foreach(var worker in CurrentSubscribers)
            {
                UpdateReservation(worker);
            }
            Master.ReservationChanged();
        }

        protected override void EarlyUpdateInternal(AiExecutionReturn executionReturn)
        {
            UpdateReservations();
        }

        /// <summary>
        /// A missing drop-off cancels only this job. Otherwise the status is the master's, which is
        /// shared by all sibling jobs.
        /// </summary>
        protected override JobStatus GetStatusInternal()
        {
            if (!DropOffStockpile.Valid)
                return JobStatus.Cancelled;
            return Master.GetStatus();
        }

        /// <summary>
        /// Allows a new worker only when the item's material cargo is more than 20% of the master's
        /// total needed cargo skill. Example: with 1000 needed, the item's cargo must be above 200.
        /// </summary>
        public override bool CanSpawnNewWorker(ItemToBuild itemToBuild)
        {
            if (!base.CanSpawnNewWorker(itemToBuild))
                return false;

            if (itemToBuild.CargoCapacityMaterial > 0.2f * _canPickupMaterialSkill.SharedSkill.SkillLevelNeededTotal)
            {
                return true; //We want more cargo AND we've got a worker to give it, get it done!
            }
            return false;
        }

        public override void LateUpdate(AiExecutionReturn aiExecutionReturn)
        {
            // Iterates backwards because workers can leave CurrentSubscribers during the loop,
            // through RemoveWorker or the move to the sibling job.
            for (int i = CurrentSubscribers.Count - 1; i >= 0; i--)
            {
                var worker = CurrentSubscribers[i];
                if (DropOffFirst)
                {
                    if (Master.WorkerStates.GetState(worker) == TransportJobState.DroppingOffFirst)
                    {
                        if (worker.MovementModule.IsPathCompleted(worker.BlockadingRange))
                        {
                            // After unloading at drop-off, the worker is handed to the job for the
                            // same drop-off that starts at pickup.
                            Master.WorkerStates.SetWorkerState(worker, TransportJobState.MovingToPickup, aiExecutionReturn);
                            DropOffStockpile.MaterialStore.DoResourceTransfer(worker, aiExecutionReturn);
                            Master.MoveWorkerToNoDropoffJob(worker, this, aiExecutionReturn);
                        }
                    }
                }
                else
                {
                    if (Master.WorkerStates.GetState(worker) == TransportJobState.MovingToPickup)
                    {
                        if (worker.MovementModule.IsPathCompleted(worker.BlockadingRange))
                        {
                            Master.WorkerStates.SetWorkerState(worker, TransportJobState.MovingToDropOff, aiExecutionReturn);
                            // Skips the pickup waypoint, so the worker now follows the drop-off
                            // leg.
                            _proximityRequirement.GetWorkerPath(worker).SetPathStartIndex(1);
                            PickupStockpile.MaterialStore.DoResourceTransfer(worker, aiExecutionReturn);
                            // A loaded worker may not be reassigned until it reaches Done, where
                            // the flag is set back.
                            worker.CanBeReassigned = false;
                            Master.ReservationChanged();
                            RemoveAndReAddWorker(worker);
                        }
                    }
                    else if (Master.WorkerStates.GetState(worker) == TransportJobState.MovingToDropOff)
                    {
                        // If there is no path to follow, the worker goes straight to Done without
                        // unloading.
                        if (worker.MovementModule.PathBeingFollowed?.DoesPathExist() ?? false)
                        {
                            if (worker.MovementModule.IsPathCompleted(worker.BlockadingRange))
                            {
                                Master.WorkerStates.SetWorkerState(worker, TransportJobState.Done, aiExecutionReturn);
                                DropOffStockpile.MaterialStore.DoResourceTransfer(worker, aiExecutionReturn);
                            }
                        }
                        else
                            Master.WorkerStates.SetWorkerState(worker, TransportJobState.Done, aiExecutionReturn);
                    }

                    // Checked in the same pass, so a worker that unloaded just now is released in
                    // this update.
                    if (Master.WorkerStates.GetState(worker) == TransportJobState.Done)
                    {
                        worker.CanBeReassigned = true;
                        RemoveWorker(worker);
                    }
                }
            }
        }

        /// <summary>
        /// Anything that is not a Worker, and any worker without a tracked state, counts as
        /// contributing. Only workers in MovingToDropOff or Done do not.
        /// </summary>
        public bool DoesWorkerContribute(IJobEvaluation worker)
        {
            if (worker is Worker fellow && Master.WorkerStates.TryGetState(fellow, out TransportJobState state))
            {//I do not contribute anything to you, I do not buid things to sell to you guys.
                if (state == TransportJobState.MovingToDropOff || state == TransportJobState.Done)
                    return false;
            }

            return true;
        }


        public override void OnJobRemoved()
        {
            Master.OnJobRemoved(this);
        }

        /// <summary>
        /// Besides the base checks, requires a master and requires that the pickup skill and
        /// proximity requirement are still registered in this job's lists.
        /// </summary>
        public override bool IsProperlyConfigured()
        {
            if (!base.IsProperlyConfigured())
            {
                return false;
            }

            if (Master == null)
            {
                return false;
            }

            //Check the skills
            if (_canPickupMaterialSkill == null || !Skills.Skills.Any(t => t == _canPickupMaterialSkill))
            {
                return false;
            }

            if (_proximityRequirement == null || !Requirements.Requirements.Any(t => t == _proximityRequirement))
            {
                return false;
            }

            return true;
        }

        [JsonIgnore]
        public override IJobGroup JobGroup => Master;
    }
}
