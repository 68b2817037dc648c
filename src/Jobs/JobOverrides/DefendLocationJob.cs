/*
 * Assigns combat workers to guard a strategic location and weights each nearby threat by how soon
 * it can arrive. The constructor sets up a defensive battle skill, the worker requirements and the
 * spawn info for stationary defences, and PostLoadInitiate rebuilds the links that are not
 * serialized. On each early update, UpdateBattleSkill turns enemy travel times into kill fractions
 * for the battle skill. On each late update, every subscriber is marked Defending once its path is
 * complete, otherwise MovingToLocation. Slow or stationary items are not spawned as normal
 * workers; they become dead blueprints at the location and are locked to this job once built.
 */
using System;
using System.Collections.Generic;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Building;
using SeltaVel.StrategicAi.Combat;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths;
using SeltaVel.StrategicAi.Jobs.JobSkillOverrides;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobOverrides
{
    public class DefendLocationJob : Job
    {
        [JsonProperty]
        public IStrategicLocation StrategicLocation { get; private set; }

        [JsonIgnore]
        private Team _ourTeam;

        /// <summary>
        /// Enemies whose travel time is at or above this value get a kill fraction of 0.
        /// </summary>
        [JsonProperty]
        public float MaxEnemyTravelTime { get; set; } = 1800f;

        /// <summary>
        /// Kill fraction given to enemies at or within MinTravelTime; enemies between MinTravelTime
        /// and MaxEnemyTravelTime scale linearly down to 0.
        /// </summary>
        [JsonProperty]
        public float FractionToKill { get; set; } = 0.5f;

        [JsonProperty]
        public float MinTravelTime { get; set; } = 300f;

        [JsonProperty]
        private BattleSkill _battleSkill;

        [JsonProperty]
        public JobWorkerStates<DefendLocationJobState> WorkerState { get; private set; } =
            new JobWorkerStates<DefendLocationJobState>(DefendLocationJobState.MovingToLocation);

        [JsonProperty]
        private ProximityRequirement _proximityRequirement;

        [JsonProperty]
        private DeadBlueprintsSpawnInfo _deadBlueprintsSpawnInfo;

        /// <summary>
        /// Only read by the constructor, which copies it into _deadBlueprintsSpawnInfo, and that
        /// field is serialized.
        /// </summary>
        [JsonIgnore]
        private float _maxPositionAdjustment = 200f;

        /// <summary>
        /// Reused scratch list: Item2 holds an enemy's travel time after the query, then
        /// UpdateBattleSkill overwrites it with that enemy's kill fraction.
        /// </summary>
        [JsonIgnore]
        private readonly List<Tuple<Worker, float>> _enemies = new List<Tuple<Worker, float>>();

        [JsonConstructor, Obsolete("Json constructor only")]
        public DefendLocationJob() { }
        
        public DefendLocationJob(IStrategicLocation strategicLocation, Team ourTeam, CombatSimulation combatSimulation, WorldPathFinder pathfinder, AiExecutionReturn aiExecutionReturn) : base(aiExecutionReturn)
        {
            Name = "Defending job";
            StrategicLocation = strategicLocation;
            _ourTeam = ourTeam;

            _battleSkill = new BattleSkill(combatSimulation, BattleSkill.BattleType.Defence);
            Skills.AddSkill(_battleSkill);

            Requirements.AddRequirement(new HasObjectiveFlagRequirement(CampaignObjectiveUsage.Combat));
            Requirements.AddRequirement(new TravelModesRequirement(StrategicLocation.CanBeOnWater, StrategicLocation.CanBeOnLand));
            Requirements.AddRequirement(new NotAnHqRequirement());

            AddProximityRequirement(pathfinder, ourTeam);

            _deadBlueprintsSpawnInfo = new DeadBlueprintsSpawnInfo(StrategicLocation.Position)
            {
                MustBeWaterBorne = StrategicLocation.CanBeOnWater,
                MustBeLandBorne = StrategicLocation.CanBeOnLand,
                MaxPositionAdjustment = _maxPositionAdjustment
            };

            SetStateDescriptions();
        }

        private void AddProximityRequirement(WorldPathFinder pathfinder, Team team)
        {
            // Candidates are scored on pathing distance to the location within 3000, including
            // running costs, and their path end is randomly offset by up to half a path section.
            _proximityRequirement = new ProximityRequirement(3000f, new LocationPathTarget(StrategicLocation), pathfinder, team.AsPreferAlliedTiles)
            {
                ConsiderRunningCosts = true,
                MinimumMultiplier = 0.1f,
                AllowedRandomOffset = pathfinder.PathSectionSize * 0.5
            };
            Requirements.AddRequirement(_proximityRequirement);
        }

        private void SetStateDescriptions()
        {
            WorkerState.SetStateDescription(DefendLocationJobState.MovingToLocation, "Moving to location to defend");
            WorkerState.SetStateDescription(DefendLocationJobState.Defending, "Defending");
        }

        private void UpdateBattleSkill()
        {
            // The search radius here is fixed at 1800, separate from MaxEnemyTravelTime.
            _ourTeam.GetThreateningWorkersWithinTravelingTime(StrategicLocation.Position, 1800d, _enemies);

            for (int i = 0; i < _enemies.Count; i++)
            {
                Tuple<Worker, float> tuple = _enemies[i];
                float time = tuple.Item2;
                float percentToKill;

                if (time >= MaxEnemyTravelTime)
                {
                    percentToKill = 0f;
                }
                else if (time <= MinTravelTime)
                {
                    percentToKill = FractionToKill;
                }
                else
                {
                    // Linear interpolation, reached only when MinTravelTime < time <
                    // MaxEnemyTravelTime, so the divisor is nonzero; with defaults and time 1050:
                    // (1050-1800)/(300-1800)*0.5 = 0.25.
                    percentToKill = (time - MaxEnemyTravelTime) / (MinTravelTime - MaxEnemyTravelTime) * FractionToKill;
                }

                // Tuple is immutable, so the entry is replaced to carry the kill fraction in place
                // of the travel time.
                _enemies[i] = new Tuple<Worker, float>(tuple.Item1, percentToKill);
            }

            _battleSkill.SetEnemyWorkers(_enemies);
            _battleSkill.SetOurWorkers(CurrentSubscribers);
            _battleSkill.Update();
        }

        public override void PostLoadInitiate(Team ourTeam, List<Team> teams, World world, ExecutionManager executionManager, IVersionChangeInspector<Version> versioning)
        {
            base.PostLoadInitiate(ourTeam, teams, world, executionManager, versioning);
            _proximityRequirement.PostLoadInitiate(world, executionManager.AllWorkers);
            // _ourTeam is not serialized and must be restored here before UpdateBattleSkill runs.
            _ourTeam = ourTeam;
            _battleSkill.PostLoadInitiate(executionManager.CombatSimulation);
            SetStateDescriptions();
        }

        protected override void EarlyUpdateInternal(AiExecutionReturn aiExecutionReturn)
        {
            UpdateBattleSkill();
        }

        public override void LateUpdate(AiExecutionReturn aiExecutionReturn)
        {
            foreach (Worker worker in CurrentSubscribers)
            {
                // State follows path progress each pass, so a worker whose path is reset drops
                // back to MovingToLocation.
                if (worker.MovementModule.IsPathCompleted())
                {
                    WorkerState.SetWorkerState(worker, DefendLocationJobState.Defending, aiExecutionReturn);
                }
                else
                {
                    WorkerState.SetWorkerState(worker, DefendLocationJobState.MovingToLocation, aiExecutionReturn);
                }
            }
        }

        protected override void OnSubscriberAddedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
            worker.MovementModule.FollowPath(_proximityRequirement.GetWorkerPath(worker));
            WorkerState.AddWorker(worker, aiExecutionReturn);
        }

        protected override void OnSubscriberRemovedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
            worker.MovementModule.StopFollowingPath(aiExecutionReturn);
            WorkerState.RemoveWorker(worker, aiExecutionReturn);
        }

        public override bool CanSpawnNewWorker(ItemToBuild itemToBuild)
        {
            // Stationary or very slow items are refused as normal spawns and go through
            // CanSpawnWorkerAsDeadBlueprint instead.
            return !ConsiderItemAsStructure(itemToBuild);
        }

        public override bool CanSpawnWorkerAsDeadBlueprint(ItemToBuild itemToBuild, out DeadBlueprintsSpawnInfo spawnInfo)
        {
            // Returns true exactly for the items CanSpawnNewWorker refuses, placing them with the
            // stored spawn info at the location.
            if (!CanSpawnNewWorker(itemToBuild))
            {
                spawnInfo = _deadBlueprintsSpawnInfo;
                return true;
            }

            spawnInfo = null;
            return false;
        }

        protected override JobStatus GetStatusInternal()
        {
            if (StrategicLocation.IsValid)
            {
                return JobStatus.Unfinished;
            }

            return JobStatus.Cancelled;
        }

        public override void OnWorkerCreatedForUs(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
            // Built structures are forced onto this job and cannot be reassigned, so they stay as
            // fixed defences.
            if (ConsiderItemAsStructure(worker))
            {
                ForcedAssignments.Add(worker);
                worker.CanBeReassigned = false;
            }
        }

        private bool ConsiderItemAsStructure(IJobEvaluation worker)
        {
            // A worker counts as a structure if it is Stationary or its top speed is 3 or less.
            return worker.WorkerType == WorkerType.Stationary || worker.TopSpeed <= 3f;
        }

        public override bool IsWorkerStationary(Worker worker)
        {
            DefendLocationJobState defendLocationJobState;
            // Only workers that have reached the location count as stationary; unknown workers
            // return false.
            return WorkerState.TryGetState(worker, out defendLocationJobState) && defendLocationJobState == DefendLocationJobState.Defending;
        }

        public override string GetDescriptionString()
        {
            return "Job for defending " + StrategicLocation.Description;
        }

        public enum DefendLocationJobState
        {
            MovingToLocation,
            Defending
        }
    }
}
