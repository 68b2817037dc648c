/*
 * Sends fast combat workers to chase and attack an enemy cluster. On each early update, the battle
 * skill is refreshed against the cluster, the required speed is raised to twice the cluster's
 * average speed, and attacking workers are given targets. In LateUpdate, moving workers switch to
 * Attacking when they meet an enemy, are blockaded or get close to their path's end. While less
 * than half the committed material cost is attacking, their speeds are capped so they arrive
 * together. Each attacker's chosen target is kept in _followTargets and passed to the proximity
 * requirement as a special path target; the job finishes when the cluster is empty.
 */
using System;
using System.Collections.Generic;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Combat;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths;
using SeltaVel.StrategicAi.Jobs.JobSkillOverrides;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobOverrides
{
    public class InterceptJob : Job
    {
        [JsonProperty]
        public ProximityRequirement ProximityRequirement { get; private set; }

        [JsonProperty]
        public SpeedRequirement SpeedRequirement { get; private set; }

        [JsonIgnore]
        private WorldPathFinder _pathfinder;

        /// <summary>
        /// Returns the enemy currently assigned to this worker, or null if it has none.
        /// </summary>
        public Worker GetWorkerTarget(Worker worker)
        {
            Worker result;
            if (_followTargets.TryGetValue((int)worker, out result))
            {
                return result;
            }

            return null;
        }

        [JsonProperty]
        public BattleSkill BattleSkill { get; private set; }

        [JsonProperty]
        public InterceptCluster TargetCluster { get; private set; }

        [JsonProperty]
        public JobWorkerStates<InterceptJobState> WorkerStates { get; private set; } =
            new JobWorkerStates<InterceptJobState>(InterceptJobState.MovingToLocation);

        /// <summary>
        /// Keyed by each worker's int conversion; holds the enemy each attacking worker is chasing.
        /// </summary>
        [JsonProperty]
        private Dictionary<int, Worker> _followTargets = new Dictionary<int, Worker>();

        [JsonConstructor, Obsolete("Json constructor only")]
        public InterceptJob() { }
        
        public InterceptJob(InterceptCluster targetCluster, CombatSimulation combatSimulation, WorldPathFinder pathFinder, Team ourTeam, AiExecutionReturn aiExecutionReturn) : base(aiExecutionReturn)
        {
            Name = "intercept job";
            TargetCluster = targetCluster;
            
            BattleSkill = new BattleSkill(combatSimulation, BattleSkill.BattleType.Attack)
            {
                OurDamageModifier = 1
            };
            Skills.AddSkill(BattleSkill);
            
            // Starts at 0 and is raised on each early update by UpdateSpeedRequirement.
            SpeedRequirement = new SpeedRequirement(0f, true)
            {
                MinimumMultiplier = 0.2f
            };
            Requirements.AddRequirement(SpeedRequirement);
            Requirements.AddRequirement(new NotAnHqRequirement());
            Requirements.AddRequirement(new HasObjectiveFlagRequirement(CampaignObjectiveUsage.Combat));

            AddProximityRequirement(pathFinder, ourTeam);
            SetStateDescriptions();

            this._pathfinder = pathFinder;
        }

        private void AddProximityRequirement(WorldPathFinder pathfinder, Team team)
        {
            ProximityRequirement = new ProximityRequirement(3000f, new ClusterPathTarget(TargetCluster), pathfinder, team.AsPreferAlliedTiles)
            {
                ConsiderRunningCosts = true,
                MinimumMultiplier = 0.1f,
                AllowedRandomOffset = pathfinder.PathSectionSize * 0.5
            };
            Requirements.AddRequirement(ProximityRequirement);
        }

        private void SetStateDescriptions()
        {
            WorkerStates.SetStateDescription(InterceptJobState.MovingToLocation, "Moving to cluster to intercept");
            WorkerStates.SetStateDescription(InterceptJobState.Attacking, "Attacking");
        }



        public override void PostLoadInitiate(Team ourTeam, List<Team> teams, World world, ExecutionManager executionManager, IVersionChangeInspector<Version> versioning)
        {
            // The pathfinder is not serialized, so it is taken from the loaded world.
            this._pathfinder = world.Pathfinder;
            base.PostLoadInitiate(ourTeam, teams, world, executionManager, versioning);
            ProximityRequirement.PostLoadInitiate(world, executionManager.AllWorkers);
            BattleSkill.PostLoadInitiate(executionManager.CombatSimulation);
            SetStateDescriptions();
        }

        protected override void OnSubscriberAddedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
            worker.MovementModule.FollowPath(ProximityRequirement.GetWorkerPath(worker));
            WorkerStates.AddWorker(worker, aiExecutionReturn);
        }

        protected override void OnSubscriberRemovedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
            worker.MovementModule.StopFollowingPath(aiExecutionReturn);
            // Clears any chase target given to the proximity requirement so it does not outlive
            // the subscription.
            ProximityRequirement.RemoveSpecialTarget(worker);
            WorkerStates.RemoveWorker(worker, aiExecutionReturn);
            _followTargets.Remove((int)worker);
        }

        /// <summary>
        /// A target stays valid only while it is valid and still a member of the cluster.
        /// </summary>
        private bool IsValidTarget(Worker target)
        {
            if (!target.IsValid) return false;

            foreach (Worker item in TargetCluster.Items)
            {
                if (item == target) return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first cluster member on the worker's tile that the worker can attack.
        /// </summary>
        private bool IsEnemyInTile(Worker worker, out Worker enemy)
        {
            foreach (Worker w in TargetCluster.Items)
            {
                if (w.CurrentTile == worker.CurrentTile && w.IsAttackableByWorker(worker))
                {
                    enemy = w;
                    return true;
                }
            }

            enemy = null;
            return false;
        }

        protected override void EarlyUpdateInternal(AiExecutionReturn aiExecutionReturn)
        {
            UpdateBattleSkill();
            UpdateSpeedRequirement();
            AssignTargetsToAttackingWorkers(aiExecutionReturn);
        }

        private void UpdateBattleSkill()
        {
            BattleSkill.SetEnemyWorkers(TargetCluster.Items);
            BattleSkill.SetOurWorkers(CurrentSubscribers);
            BattleSkill.Update();
        }

        private void UpdateSpeedRequirement()
        {
            // Interceptors must be at least twice the cluster's average speed; for example, an
            // average of 15 gives 30.
            SpeedRequirement.Requirement = TargetCluster.AverageSpeed * 2f;
        }

        public override void LateUpdate(AiExecutionReturn aiExecutionReturn)
        {
            double allCost = 0d;
            double allAttackingCost = 0d;
            foreach (Worker worker in CurrentSubscribers)
            {
                allCost += worker.MaterialCost;
                if (WorkerStates.GetState(worker) == InterceptJobState.Attacking)
                {
                    allAttackingCost += worker.MaterialCost;
                }
            }

            // Compares material cost, not head count; with no subscribers both totals are 0 and
            // this is true.
            bool halfOrMoreAttacking = allAttackingCost >= allCost / 2d;

            // Stays 0 when half or more are attacking, which makes the speed cap below infinite.
            double maxTimeTo = 0d;
            if (!halfOrMoreAttacking)
            {
                foreach (Worker worker in CurrentSubscribers)
                {
                    if (WorkerStates.GetState(worker) == InterceptJobState.MovingToLocation)
                    {
                        // Time to arrive at top speed; infinite or NaN results, such as from a top
                        // speed of 0, are skipped.
                        double timeToCompletePath = worker.MovementModule.DistanceToCompletePath / worker.TopSpeed;
                        if (!double.IsInfinity(timeToCompletePath) && !double.IsNaN(timeToCompletePath))
                        {
                            maxTimeTo = Math.Max(maxTimeTo, timeToCompletePath);
                        }
                    }
                }
            }

            foreach (Worker worker in CurrentSubscribers)
            {
                if (WorkerStates.GetState(worker) == InterceptJobState.MovingToLocation)
                {
                    // Arrival counts within four times the path's random offset, so workers switch
                    // to attacking before reaching the exact end.
                    if (IsEnemyInTile(worker, out _) || worker.Blockaded || worker.MovementModule.IsPathCompleted(worker.MovementModule.PathBeingFollowed.AllowedRandomOffset * 4))
                    {
                        WorkerStates.SetWorkerState(worker, InterceptJobState.Attacking, aiExecutionReturn);
                    }
                    else
                    {
                        // Slows early arrivers to match the slowest: if A needs 600/10 = 60 and B
                        // has 200 left, B is capped at 200/60 ≈ 3.33.
                        double arrivalSpeed = worker.MovementModule.DistanceToCompletePath / maxTimeTo;
                        
                        if (!double.IsInfinity(arrivalSpeed) && !double.IsNaN(arrivalSpeed))
                        {
                            worker.MovementModule.SetMaxSpeed((float)arrivalSpeed);
                        }
                        else
                        {
                            // Division by a zero maxTimeTo gives infinity, or NaN at zero
                            // distance; either way the speed cap is lifted.
                            worker.MovementModule.SetMaxSpeed(float.PositiveInfinity);
                        }
                    }
                }
            }

            AssignTargetsToAttackingWorkers(aiExecutionReturn);
        }

        private void AssignTargetsToAttackingWorkers(AiExecutionReturn executionReturn)
        {
            foreach (Worker worker in CurrentSubscribers)
            {
                if (WorkerStates.GetState(worker) == InterceptJobState.Attacking)
                {
                    // A new target is chosen only when the worker has none or its current one has
                    // died or left the cluster.
                    if (!_followTargets.TryGetValue((int)worker, out Worker target) || !IsValidTarget(target))
                    {
                        Worker newTarget = TargetCluster.GetBestTargetForWorker(worker);
                        
                        if (newTarget != null)
                        {
                            _followTargets[(int)worker] = newTarget;
                            // Passes the target to the proximity requirement as the worker's
                            // special path target.
                            ProximityRequirement.SetSpecialTarget(worker, newTarget.AsPathTarget);
                        }
                        else
                        {
                            // No target available, so any stale entry is dropped.
                            _followTargets.Remove((int)worker);
                        }
                    }
                }
            }
        }

        protected override JobStatus GetStatusInternal()
        {
            // Invalid cluster cancels the job; an empty but valid cluster means it was destroyed,
            // so the job is finished.
            if (!TargetCluster.IsValid) return JobStatus.Cancelled;

            if (TargetCluster.Size == 0) return JobStatus.Finished;

            return JobStatus.Unfinished;
        }

        public enum InterceptJobState
        {
            MovingToLocation,
            Attacking
        }
    }
}
