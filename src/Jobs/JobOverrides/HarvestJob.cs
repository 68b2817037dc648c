/*
 * Sends workers to a resource zone and keeps them there harvesting. The constructor sizes a
 * harvest skill from the zone's growth rate and whether it is on water or land, aims a proximity
 * requirement at the zone centre, and locks into the job any stationary harvesting workers already
 * in range. Each LateUpdate marks every subscriber as Harvesting or FollowingPath depending on
 * whether it is within the zone's range, and on entering Harvesting it sets up the worker's
 * stockpile. Builds that cannot be spawned as normal workers are offered as dead blueprints placed
 * inside the zone. The job is cancelled only when the zone becomes invalid.
 */
using System;
using System.Linq;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Building;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths;
using SeltaVel.StrategicAi.Jobs.JobSkillOverrides;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobOverrides
{
    public class HarvestJob : Job
    {
        /// <summary>
        /// Gives each worker its path to the zone centre; it is also the object that
        /// IsProperlyConfigured looks for in Requirements.
        /// </summary>
        [JsonProperty] private ProximityRequirement _proximityRequirement;

        [JsonProperty(IsReference = false)]
        public ResourceZoneLink ResourceZone { get; private set; }

        [JsonProperty(IsReference = false)]
        public TerritoryLink Territory { get; private set; }

        /// <summary>
        /// Each worker's state defaults to FollowingPath when it is added.
        /// </summary>
        [JsonProperty]
        public JobWorkerStates<HarvestWorkerState> WorkerStates { get; private set; } = new JobWorkerStates<HarvestWorkerState>(HarvestWorkerState.FollowingPath);

        /// <summary>
        /// Placement data for dead-blueprint spawns, set up once in the constructor and saved with
        /// the job.
        /// </summary>
        [JsonProperty]
        private DeadBlueprintsSpawnInfo _deadBlueprintsSpawnInfo;

        /// <summary>
        /// ResourceZone must be set before AddProximityRequirement runs, because that method reads
        /// the zone's position and radius.
        /// </summary>
        public HarvestJob(Territory territory, ResourceZone resourceZone, WorldPathFinder pathFinder, AiExecutionReturn aiExecutionReturn) : base(aiExecutionReturn)
        {
            Name = "harvest job";

            Territory = new TerritoryLink(territory);
            ResourceZone = new ResourceZoneLink(resourceZone);

            HarvestSkill harvestSkill = new HarvestSkill(0);
            // The amount of harvest skill needed comes from the zone's growth rate, together with
            // whether the zone is on water or on land.
            harvestSkill.AddNeededSkill((float)resourceZone.GrowthRate, resourceZone.OnWater, resourceZone.OnLand);
            Skills.AddSkill(harvestSkill);

            AddProximityRequirement(pathFinder);

            // Dead blueprints must match the zone's water and land flags and are placed within 90%
            // of the zone radius of its centre.
            _deadBlueprintsSpawnInfo = new DeadBlueprintsSpawnInfo(ResourceZone.Zone.Position)
            {
                MustBeWaterBorne = ResourceZone.Zone.OnWater,
                MustBeLandBorne = ResourceZone.Zone.OnLand,
                MaxPositionAdjustment = (float)ResourceZone.Zone.Radius * 0.9f
            };

            // Stationary workers in our territory that are already harvesting within range are
            // forced into this job and marked as not reassignable.
            foreach (Worker worker in Territory.Territory.OwnWorkers)
            {
                if (worker.WorkerType == WorkerType.Stationary && resourceZone.IsWorkerInRange(worker) && worker.Harvesting > 0)
                {
                    ForcedAssignments.Add(worker);
                    worker.CanBeReassigned = false;
                }
            }

            SetStateDescriptions();
        }

        /// <summary>
        /// Jsonconstructor
        /// </summary>
        [JsonConstructor, Obsolete("Json constructor only")]
        public HarvestJob()
        {
        }

        /// <summary>
        /// Called both from the constructor and after loading, so the descriptions are in place
        /// either way.
        /// </summary>
        private void SetStateDescriptions()
        {
            WorkerStates.SetStateDescription(HarvestWorkerState.Harvesting, "Harvesting resources");
            WorkerStates.SetStateDescription(HarvestWorkerState.FollowingPath, "Moving to resource zone to harvest resources");
        }

        /// <summary>
        /// Relinks the territory, the zone and the requirement to the live world, then reapplies
        /// the state descriptions.
        /// </summary>
        public override void PostLoadInitiate(Team ourTeam, System.Collections.Generic.List<Team> teams, World world, ExecutionManager executionManager, IVersionChangeInspector<Version> versioning)
        {
            base.PostLoadInitiate(ourTeam, teams, world, executionManager, versioning);
            Territory.PostLoadInitiate(teams, world);
            ResourceZone.PostLoadInitiate(world);
            _proximityRequirement.PostLoadInitiate(world, executionManager.AllWorkers);
            SetStateDescriptions();
        }

        /// <summary>
        /// Paths avoid enemy tiles and prefer our own. Each endpoint is offset at random within 90%
        /// of the zone radius, which keeps workers inside the zone without stacking them.
        /// </summary>
        private void AddProximityRequirement(WorldPathFinder pathfinder)
        {
            _proximityRequirement = Requirements.AddRequirement(
                new ProximityRequirement(3000, new ConstantPathTarget(ResourceZone.Zone.Position), pathfinder, Territory.OurTeam.AsNoEnemyTilesPreferOwnTiles));

            _proximityRequirement.AllowedRandomOffset = ResourceZone.Zone.Radius * 0.9;
        }

        public override bool IsProperlyConfigured()
        {
            if (!base.IsProperlyConfigured())
            {
                return false;
            }

            if (_proximityRequirement == null)
            {
                return false;
            }

            if (Territory.Territory == null)
            {
                return false;
            }

            if (ResourceZone.Zone == null)
            {
                return false;
            }

            if (_deadBlueprintsSpawnInfo == null)
            {
                return false;
            }

            // Also requires that the proximity requirement is still registered with this job's
            // Requirements.
            if (_proximityRequirement == null || !Requirements.Requirements.Any(t => t == _proximityRequirement))
            {
                return false;
            }

            return true;
        }

        protected override JobStatus GetStatusInternal()
        {
            // The job never finishes on its own; it ends only when the zone stops being valid.
            if (!ResourceZone.Zone.Valid) return JobStatus.Cancelled;
            return JobStatus.Unfinished;
        }

        protected override void OnSubscriberAddedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
            worker.MovementModule.FollowPath(_proximityRequirement.GetWorkerPath(worker));
            WorkerStates.AddWorker(worker, aiExecutionReturn);
            // Harvesters have their supply mode set to Off.
            aiExecutionReturn.SupplyGroupOrders.Add(new SupplyTypeOrder {Worker = worker, SupplyType = SupplyType.Off});
        }

        protected override void OnSubscriberRemovedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
            worker.MovementModule.StopFollowingPath(aiExecutionReturn);
            WorkerStates.RemoveWorker(worker, aiExecutionReturn);
        }

        public override string GetDescriptionString()
        {
            return $"Job for harvesting resource from the resource zone at {Territory.Tile}";
        }

        /// <summary>
        /// Re-evaluated on every tick, so a worker that drifts out of range returns to
        /// FollowingPath and is sent to the zone again.
        /// </summary>
        public override void LateUpdate(AiExecutionReturn aiExecutionReturn)
        {
            foreach (Worker worker in CurrentSubscribers)
            {
                if (ResourceZone.Zone.IsWorkerInRange(worker))
                {
                    // The stockpile setup runs only when SetWorkerState returns true for the
                    // Harvesting state.
                    if (WorkerStates.SetWorkerState(worker, HarvestWorkerState.Harvesting, aiExecutionReturn))
                    {
                        if (!worker.HasStockpile)
                        {
                            worker.Team.CreateNewStockpileForWorker(worker);
                        }

                        // Without a builder unit, the stockpile's desired material fraction is set
                        // to zero.
                        if (!worker.HasBuilderUnit)
                        {
                            worker.Stockpile.MaterialStore.SetDesiredFraction(0);
                        }
                    }
                }
                else
                {
                    WorkerStates.SetWorkerState(worker, HarvestWorkerState.FollowingPath, aiExecutionReturn);
                }
            }
        }

        /// <summary>
        /// Returns the opposite of CanSpawnNewWorker: builds refused as normal workers, for example
        /// stationary ones, are allowed as dead blueprints using the zone's spawn info.
        /// </summary>
        public override bool CanSpawnWorkerAsDeadBlueprint(ItemToBuild itemToBuild, out DeadBlueprintsSpawnInfo spawnInfo)
        {
            if (!CanSpawnNewWorker(itemToBuild))
            {
                spawnInfo = _deadBlueprintsSpawnInfo;
                return true;
            }
            else
            {
                spawnInfo = null;
                return false;
            }
        }

        public override bool CanSpawnNewWorker(ItemToBuild itemToBuild)
        {
            if (!base.CanSpawnNewWorker(itemToBuild))
            {
                return false;
            }

            // Stationary builds and builds with a top speed under 10 are refused; for example, 9.5
            // is refused and 10 is accepted.
            if (itemToBuild.WorkerType == WorkerType.Stationary || itemToBuild.TopSpeed < 10)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A newly created worker with Damage above zero is assigned straight to this job and
        /// locked there.
        /// </summary>
        public override void OnWorkerCreatedForUs(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
            if (worker.Damage > 0)
            {
                worker.Team.Jobs.DoSingleAssignment(worker, this, aiExecutionReturn);
                ForcedAssignments.Add(worker);
                worker.CanBeReassigned = false;
            }
        }

        /// <summary>
        /// Workers not tracked by WorkerStates count as not stationary; tracked ones count as
        /// stationary while harvesting or while in range.
        /// </summary>
        public override bool IsWorkerStationary(Worker worker)
        {
            if (WorkerStates.TryGetState(worker, out var state))
                return state == HarvestWorkerState.Harvesting || ResourceZone.Zone.IsWorkerInRange(worker);

            return false;
        }

        public enum HarvestWorkerState
        {
            FollowingPath,
            Harvesting
        }
    }
}
