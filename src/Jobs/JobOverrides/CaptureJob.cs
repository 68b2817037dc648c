/*
 * Runs one attempt to take an enemy-held or unowned territory: subscribed workers first gather on
 * a neighbouring territory we own, then move on the target together once they are judged strong
 * enough. The constructor sets up a battle skill, a capture skill and a waypoint proximity
 * requirement; that requirement supplies each worker's path, from the grouping territory to the
 * target. LateUpdate moves the job through the stages in CaptureJobStage, and workers can join or
 * leave only during the two waiting stages. Once attacking, a worker that reaches the target tile
 * is set to chase the nearest enemy it can reach. After deserialization, PostLoadInitiate must run
 * before use, because the path finder is not saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVel.Core.Help;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Combat;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths;
using SeltaVel.StrategicAi.Jobs.JobSkillOverrides;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobOverrides
{
    public class CaptureJob : Job
    {
        /// <summary>
        /// Attack-type battle skill; UpdateBattleSkill refreshes its sides before each tick, and
        /// LateUpdate checks its achievement fraction.
        /// </summary>
        [JsonProperty] private BattleSkill _battleSkill;

        /// <summary>
        /// Builds each worker's path through the grouping and target territories, and holds a
        /// per-worker special target while the worker chases an enemy.
        /// </summary>
        [JsonProperty] private JobRequirementOverrides.ProximityWithWaypointsRequirement _proximityRequirement;

        /// <summary>
        /// Not serialized; PostLoadInitiate restores it from world.Pathfinder, and
        /// IsProperlyConfigured fails while it is null.
        /// </summary>
        [JsonIgnore] private WorldPathFinder _pathFinder;

        [JsonProperty]
        public TerritoryLink TargetTerritory { get; private set; }

        [JsonProperty]
        public TerritoryLink GroupingTerritory { get; private set; }

        [JsonProperty]
        public CaptureSkill CaptureSkill { get; private set; }

        /// <summary>
        /// Adding and removing workers is allowed only before the attack starts, so the group that
        /// moves in stays fixed.
        /// </summary>
        [JsonIgnore] public override bool WorkersCanBeRemoved => Stage == CaptureJobStage.WaitingOnWorkers || Stage == CaptureJobStage.NotStrongEnough;

        [JsonIgnore] public override bool WorkersCanBeAdded => WorkersCanBeRemoved;

        [JsonProperty]
        public CaptureJobStage Stage { get; private set; } = CaptureJobStage.WaitingOnWorkers;

        /// <summary>
        /// Maps a worker id to the enemy that worker is chasing. A null value means a search was
        /// made and found nothing, which stops the "Moving to capture location" description being
        /// added again.
        /// </summary>
        [JsonProperty]
        private Dictionary<int, Worker> _followTargets = new Dictionary<int, Worker>();

        /// <summary>
        /// Scratch list, cleared and refilled from the target territory on each attacking tick, and
        /// read by GetTarget.
        /// </summary>
        [JsonIgnore]
        private List<Worker> _enemyWorkers = new List<Worker>();

        /// <summary>
        /// Jsonconstructor
        /// </summary>
        [JsonConstructor, Obsolete("Json constructor only")]
        public CaptureJob()
        {
        }

        /// <summary>
        /// Sets up skills and requirements for a single target and grouping pair. Only workers that
        /// pass the speed, not-an-HQ and combat-objective requirements qualify.
        /// </summary>
        public CaptureJob(World world, Territory targetTerritory, Territory groupingTerritory, WorldPathFinder pathfinder, CombatSimulation combatSimulation, AiExecutionReturn aiExecutionReturn) : base(aiExecutionReturn)
        {
            Name = "capture job";

            TargetTerritory = new TerritoryLink(targetTerritory);
            GroupingTerritory = new TerritoryLink(groupingTerritory);
            Team ourTeam = targetTerritory.OurTeam;

            _pathFinder = pathfinder;

            _battleSkill = new BattleSkill(combatSimulation, BattleSkill.BattleType.Attack);
            Skills.AddSkill(_battleSkill);
            // Runs before any worker has subscribed, so the skill starts out knowing the target's
            // recent enemies.
            UpdateBattleSkill();

            CaptureSkill = Skills.AddSkill(new CaptureSkill(1));

            Requirements.AddRequirement(new JobRequirementOverrides.SpeedRequirement(5));
            Requirements.AddRequirement(new JobRequirementOverrides.NotAnHqRequirement());
            Requirements.AddRequirement(new JobRequirementOverrides.HasObjectiveFlagRequirement(CampaignObjectiveUsage.Combat));

            // Route costs combine the team's preference for tiles without enemies and for its own
            // tiles with a calculation over the target and grouping tiles.
            ITileCostCalc[] NormalTiles = { ourTeam.AsNoEnemyTilesPreferOwnTiles, new TwoTiles(world, TargetTerritory.Tile, GroupingTerritory.Tile, 10) };

            // Order matters: grouping first, then target. LateUpdate later advances each path
            // start to index 1 when the attack begins.
            IPathTarget[] WaypointPaths =
            {
                new JobRequirementOverrides.Paths.GarrisonLocationPathTarget(GroupingTerritory),
                new JobRequirementOverrides.Paths.GarrisonLocationPathTarget(TargetTerritory)
            };

            _proximityRequirement = new JobRequirementOverrides.ProximityWithWaypointsRequirement(3000, WaypointPaths, _pathFinder, NormalTiles);
            _proximityRequirement.MinimumMultiplier = 0.1f;
            // Lets each worker's endpoint vary by up to half a path section, so the workers do not
            // all stack on one point.
            _proximityRequirement.AllowedRandomOffset = pathfinder.PathSectionSize * 0.5;
            Requirements.AddRequirement(_proximityRequirement);
        }

        /// <summary>
        /// Picks a uniformly random neighbour of the target that we own and that is connected to
        /// the HQ, or returns null if there is none. Example: with qualifying neighbours A, B and
        /// C, a draw of 1 returns B.
        /// </summary>
        public static Territory GetGroupingTerritory(Territory targetTerritory)
        {
            int candidateCount = 0;

            foreach (Territory territory in targetTerritory.Neighbours)
            {
                if (territory.OwnedByUs && territory.ConnectedToHQ)
                {
                    candidateCount++;
                }
            }

            // The second loop must filter and order the neighbours exactly as the first loop did,
            // so that the drawn index lands on the same candidate.
            int chosenIndex = Aux.Rnd.Next(candidateCount);
            int counter = 0;

            foreach (Territory territory in targetTerritory.Neighbours)
            {
                if (territory.OwnedByUs && territory.ConnectedToHQ)
                {
                    if (counter == chosenIndex)
                    {
                        return territory;
                    }

                    counter++;
                }
            }

            // Reached when no neighbour qualifies, because the matching branch is never entered.
            return null;
        }
            
        /// <summary>
        /// Relinks the saved territory links, path finder, battle simulation and requirement to the
        /// live world; the job must not run until this has been done.
        /// </summary>
        public override void PostLoadInitiate(Team ourTeam, List<Team> teams, World world, ExecutionManager executionManager, IVersionChangeInspector<Version> versioning)
        {
            base.PostLoadInitiate(ourTeam, teams, world, executionManager, versioning);
            TargetTerritory.PostLoadInitiate(teams, world);
            GroupingTerritory.PostLoadInitiate(teams, world);
            _pathFinder = world.Pathfinder;

            _battleSkill.PostLoadInitiate(executionManager.CombatSimulation);
            _proximityRequirement.PostLoadInitiate(world, executionManager.AllWorkers);
        }

        public override bool IsProperlyConfigured()
        {
            if (!base.IsProperlyConfigured())
            {
                return false;
            }

            if (_pathFinder == null)
            {
                return false;
            }

            if (TargetTerritory.Territory == null)
            {
                return false;
            }

            if (_proximityRequirement == null || !Requirements.Requirements.Contains(_proximityRequirement))
            {
                return false;
            }

            if (_battleSkill == null || !Skills.Skills.Any(t => t == _battleSkill))
            {
                return false;
            }

            if (CaptureSkill == null || !Skills.Skills.Any(t => t == CaptureSkill))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The order of checks matters. A grouping territory that is gone cancels the job first,
        /// and ownership is checked before the enemy-or-no-owner test so that a captured target
        /// reports Finished rather than Cancelled.
        /// </summary>
        protected override JobStatus GetStatusInternal()
        {
            if (GroupingTerritory?.Territory == null) return JobStatus.Cancelled;

            if (TargetTerritory.Territory.OwnedByUs)
            {
                return JobStatus.Finished;
            }

            // Cancels if another team that is not an enemy now holds the target, or if the target
            // no longer borders territory connected to us.
            if (!TargetTerritory.Territory.OwnedByEnemyOrNoOwner || !TargetTerritory.Territory.BordersConnectedTerritory())
            {
                return JobStatus.Cancelled;
            }

            // An attack whose workers have all been removed, for example for lacking a path,
            // cannot be restarted, because no workers can join in this stage.
            if (Stage == CaptureJobStage.AttackingForces && CurrentSubscribers.Count == 0)
            {
                return JobStatus.Cancelled;
            }

            return JobStatus.Unfinished;
        }

        /// <summary>
        /// Starts the worker on its requirement path and gives it the description that matches the
        /// current stage.
        /// </summary>
        protected override void OnSubscriberAddedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
            worker.MovementModule.FollowPath(_proximityRequirement.GetWorkerPath(worker));
            ExecutionManager.AddDebugText($"Worker {worker.Id} at {worker.CurrentTile} added to capture {TargetTerritory}");

            switch (Stage)
            {
                case CaptureJobStage.WaitingOnWorkers:
                    aiExecutionReturn.WorkerDescriptions.Add(worker, this, $"Grouping to capture {TargetTerritory.Territory.Tile}");
                    break;
                case CaptureJobStage.NotStrongEnough:
                    aiExecutionReturn.WorkerDescriptions.Add(worker, this, $"Waiting on more fleets to capture {TargetTerritory.Territory.Tile}");
                    break;
                case CaptureJobStage.AttackingForces:
                    aiExecutionReturn.WorkerDescriptions.Add(worker, this, $"Moving in to capture {TargetTerritory.Territory.Tile}");
                    break;
            }

            // Switches the worker's supply to User while it is in this job;
            // OnSubscriberRemovedInternal sets it back to Off.
            aiExecutionReturn.SupplyGroupOrders.Add(new SupplyTypeOrder {Worker = worker, SupplyType = SupplyType.User});
        }

        /// <summary>
        /// Undoes everything set up for the worker: path following, any chase target, its follow
        /// entry, its description and its supply mode.
        /// </summary>
        protected override void OnSubscriberRemovedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
            worker.MovementModule.StopFollowingPath(aiExecutionReturn);
            _proximityRequirement.RemoveSpecialTarget(worker);
            _followTargets.Remove(worker);
            aiExecutionReturn.WorkerDescriptions.Remove(worker, this);
            aiExecutionReturn.SupplyGroupOrders.Add(new SupplyTypeOrder {Worker = worker, SupplyType = SupplyType.Off});
        }

        public override string GetDescriptionString()
        {
            return $"Capture job by {TargetTerritory.Territory.OurTeam.Name} to capture {TargetTerritory.Territory.Tile.IndexX}, {TargetTerritory.Territory.Tile.IndexY} from {TargetTerritory.Territory.CurrentOwner?.Name ?? "[no one]"}";
        }

        /// <summary>
        /// Feeds the target's recent enemy workers and our current subscribers into the battle
        /// skill before it re-evaluates.
        /// </summary>
        private void UpdateBattleSkill()
        {
            _battleSkill.SetEnemyWorkers(TargetTerritory.Territory.RecentEnemyWorkers);
            _battleSkill.SetOurWorkers(CurrentSubscribers);
            _battleSkill.Update();
        }

        protected override void EarlyUpdateInternal(AiExecutionReturn aiExecutionReturn)
        {
            UpdateBattleSkill();
        }

        public override void LateUpdate(AiExecutionReturn aiExecutionReturn)
        {
            // Group speed is the slowest subscriber's top speed, floored at 5. Example: top speeds
            // 12, 8 and 20 give 8, while a lone worker at 3 gives 5. With no subscribers it stays
            // infinite.
            float speed = float.PositiveInfinity;

            if (CurrentSubscribers.Count > 0)
            {
                foreach (var worker in this.CurrentSubscribers)
                {
                    speed = Math.Min(speed, worker.TopSpeed);
                }
            }

            speed = Math.Max(speed, 5);
            base.LateUpdate(aiExecutionReturn);

            if (Stage == CaptureJobStage.WaitingOnWorkers || Stage == CaptureJobStage.NotStrongEnough)
            {
                // Grouping is complete only when every subscriber has finished its path and stands
                // on the grouping tile; with no subscribers it stays true.
                bool groupingComplete = true;

                foreach (var subscriber in this.CurrentSubscribers)
                {
                    groupingComplete &= subscriber.MovementModule.IsPathCompleted() && subscriber.CurrentTile == GroupingTerritory.Tile;
                }

                // Both the capture skill and the battle skill must be at least half achieved.
                // Strength is tested before grouping below, so a weak group reads NotStrongEnough
                // even while it is still gathering.
                bool strongEnough = CaptureSkill.FractionalAchievementOfSkill >= 0.5f && _battleSkill.FractionalAchievementOfSkill >= 0.5f;

                if (groupingComplete && strongEnough)
                {
                    Stage = CaptureJobStage.AttackingForces;
                    ExecutionManager.AddDebugText($"Capture job for {TargetTerritory} moved to 'MovingIn' stage");

                    foreach (var worker in this.CurrentSubscribers)
                    {
                        aiExecutionReturn.WorkerDescriptions.Add(worker, this, $"Moving in to capture {TargetTerritory.Territory.Tile}");
                        // Moves each path start to index 1, past the grouping waypoint, so workers
                        // head for the target.
                        _proximityRequirement.GetWorkerPath(worker).SetPathStartIndex(1);
                    }
                }
                else if (!strongEnough)
                {
                    // Descriptions are rewritten only when the stage actually changes, not on
                    // every tick.
                    if (Stage != CaptureJobStage.NotStrongEnough)
                    {
                        Stage = CaptureJobStage.NotStrongEnough;

                        foreach (var worker in this.CurrentSubscribers)
                            aiExecutionReturn.WorkerDescriptions.Add(worker, this, $"Waiting on more fleets to capture {TargetTerritory.Territory.Tile}");
                    }
                }
                else if (!groupingComplete)
                {
                    if (Stage != CaptureJobStage.WaitingOnWorkers)
                    {
                        Stage = CaptureJobStage.WaitingOnWorkers;

                        foreach (var worker in CurrentSubscribers)
                            aiExecutionReturn.WorkerDescriptions.Add(worker, this, $"Grouping to capture {TargetTerritory.Territory.Tile}");
                    }
                }
            }

            // Attack phase: refresh the enemy list, let workers on the target chase enemies, and
            // keep the others moving at group speed.
            if (Stage == CaptureJobStage.AttackingForces)
            {
                _enemyWorkers.Clear();
                TargetTerritory.Territory.AddEnemyWorkersToList(_enemyWorkers);

                // Uses an index rather than foreach because RemoveWorker can shrink
                // CurrentSubscribers; stepping i back keeps the next worker from being skipped.
                for (int i = 0; i < this.CurrentSubscribers.Count; i++)
                {
                    Worker worker = CurrentSubscribers[i];

                    if (worker.CurrentTile == TargetTerritory.Territory.Tile)
                    {
                        // Workers already on the target tile drop the group speed limit so they
                        // can keep up with whatever they chase.
                        worker.MovementModule.SetMaxSpeed(float.PositiveInfinity);

                        // A new search is made when there is no entry or the entry is null, so
                        // workers that found nothing retry on every tick.
                        if (!_followTargets.TryGetValue(worker.Id.Id, out Worker followTarget) || followTarget == null)
                        {
                            followTarget = GetTarget(worker);

                            if (followTarget != null)
                            {
                                _proximityRequirement.SetSpecialTarget(worker, followTarget.AsPathTarget);
                                _followTargets[worker.Id.Id] = followTarget;
                            }
                            else
                            {
                                // The first failed search stores null, clears any special target
                                // so the worker keeps its capture-location path, and sets the
                                // description once.
                                if (!_followTargets.ContainsKey(worker.Id.Id))
                                {
                                    _followTargets.Add(worker.Id.Id, null);
                                    _proximityRequirement.RemoveSpecialTarget(worker);
                                    aiExecutionReturn.WorkerDescriptions.Add(worker, this, "Moving to capture location");
                                }
                            }
                        }

                        if (followTarget != null)
                        {
                            // An invalid target is removed from the map, so the next tick searches
                            // again.
                            if (!followTarget.IsValid)
                            {
                                aiExecutionReturn.WorkerDescriptions.Add(worker, this, "Target lost");
                                _followTargets.Remove(worker.Id.Id);
                            }
                        }
                    }
                    else
                    {
                        // Off-target workers are held to the slowest subscriber's speed so the
                        // group arrives together.
                        worker.MovementModule.SetMaxSpeed(speed);
                    }

                    // A worker whose followed path is null or no longer exists is dropped from the
                    // job.
                    if (!(worker.MovementModule.PathBeingFollowed?.DoesPathExist() ?? false))
                    {
                        RemoveWorker(worker);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the enemy closest in straight-line distance that the worker can reach, or null
        /// if there is none. Workers that can use both land and water consider every enemy; others
        /// keep only enemies reachable from their own medium.
        /// </summary>
        private Worker GetTarget(Worker worker)
        {
            Worker target = null;
            double distance = double.PositiveInfinity;

            foreach (var enemy in this._enemyWorkers)
            {
                if (worker.LandAndWaterBorne || worker.Waterborne && _pathFinder.IsPositionReachableFromWater(enemy) || worker.Landborne && _pathFinder.IsPositionReachableFromLand(enemy))
                {
                    double tempDistance = Vector3d.Distance(worker.Position, enemy.Position);

                    if (tempDistance < distance)
                    {
                        target = enemy;
                        distance = tempDistance;
                    }
                }
            }

            return target;
        }

        /// <summary>
        /// Stages run in order. The first two can swap back and forth in LateUpdate, and
        /// AttackingForces is never left.
        /// </summary>
        public enum CaptureJobStage
        {
            WaitingOnWorkers,
            NotStrongEnough,
            AttackingForces
        }
    }
}
