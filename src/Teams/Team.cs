/*
 * Holds one faction's strategic AI state, including its workers, stockpiles, jobs, job managers,
 * inventory and relations, and runs its per-step phases. UpdateData refreshes territories,
 * stockpiles, the cached enemy-worker list, combat strength and aggression. UpdateAndCreateJobs
 * drops invalid jobs, lets each job manager create or update its jobs, and then drops invalid jobs
 * again. Assignment, building and movement then run through their own methods. After loading from
 * JSON, PostLoadInitiate must rebuild the parts that are not serialized, and SetTeamRelations must
 * be called before any war, alliance or relation query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVel.Core;
using SeltaVel.Core.Id;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Assignments;
using SeltaVel.StrategicAi.Building;
using SeltaVel.StrategicAi.Combat;
using SeltaVel.StrategicAi.Jobs;
using SeltaVel.StrategicAi.Jobs.JobOverrides;
using SeltaVel.StrategicAi.Jobs.JobOverrides.RepairStructures;
using SeltaVel.StrategicAi.Jobs.JobOverrides.TransportBetweenStockpiles;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.Profiling;
using SeltaVel.StrategicAi.ResourceManagement;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.Workers;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;
using UnityEngine;

namespace SeltaVel.StrategicAi.Teams
{
    public class Team
    {
        /// <summary>
        /// Obsolete with error set to true makes any direct call a compile error, while
        /// JsonConstructor still lets Newtonsoft use this constructor. Objects built this way have
        /// no Territories and no relations until PostLoadInitiate and SetTeamRelations run.
        /// </summary>
        [Obsolete("For JSON only", true)]
        [JsonConstructor]
        public Team()
        {
        }

        public Team(World world, ObjectId id, string name, bool underAiControl = true)
        {
            Name = name;
            UnderAiControl = underAiControl;
            Territories = new TerritoriesStore(world, this);
            // The id is copied, so later changes to the caller's ObjectId do not reach this team.
            Id = id.Copy();
            BlueprintBuildManager = new BlueprintBuildManager(this);
            // Both tile-preference objects are keyed by this team's integer id, not by the Team
            // object.
            AsPreferAlliedTiles = new PreferAlliedTiles(world, Id.Id, 10.0);
            AsNoEnemyTilesPreferOwnTiles = new NoEnemyTilesPreferOwnTiles(world, Id.Id, 10.0);
        }

        [JsonProperty]
        public string Name;

        [JsonProperty]
        public bool UnderAiControl;

        [JsonIgnore]
        public TerritoriesStore Territories { get; private set; }

        [JsonProperty]
        public ObjectId Id { get; private set; }

        /// <summary>
        /// These conversions let a Team be passed directly wherever an ObjectId or an int team id
        /// is expected.
        /// </summary>
        public static implicit operator ObjectId(Team t) => t.Id;
        public static implicit operator int(Team t) => t.Id.Id;

        [JsonProperty]
        public IFactionPersonality Personality { get; private set; } = new DefaultPersonality();

        [JsonProperty]
        public BlueprintBuildManager BlueprintBuildManager;

        [JsonProperty]
        public double MaterialCostPerFuel { get; set; }

        [JsonProperty]
        public double MaterialCostPerAmmo { get; set; }

        /// <summary>
        /// Neither value is saved. Both are recomputed on every UpdateData call.
        /// </summary>
        [JsonIgnore] public float AggressionModifier { get; private set; } = 1f;
        [JsonIgnore] public float TotalCombatStrength { get; private set; }

        public TeamInventory Inventory = new TeamInventory();

        [JsonProperty]
        public WorkerStore Workers = new WorkerStore();

        [JsonProperty]
        public List<Stockpile> Stockpiles = new List<Stockpile>();

        [JsonProperty]
        public JobStore Jobs = new JobStore();

        [JsonIgnore]
        public List<BuilderUnit> BuilderUnits = new List<BuilderUnit>();

        [JsonProperty]
        public AllTransportMasters TransportMasterManager = new AllTransportMasters();

        [JsonProperty]
        public AllRepairStructuresMasters RepairStructureMasterManager = new AllRepairStructuresMasters();

        [JsonProperty]
        public TeamRefulJobs RefuelJobs = new TeamRefulJobs();

        [JsonProperty]
        public StrategicLocationsManager StrategicLocationsManager = new StrategicLocationsManager();

        [JsonProperty]
        public InterceptJobManager InterceptJobManager = new InterceptJobManager();

        [JsonProperty]
        public CaptureJobManager CaptureJobManager = new CaptureJobManager();

        [JsonProperty]
        public SalvageJobManager SalvageJobManager = new SalvageJobManager();

        [JsonIgnore] public bool RandomizeBuilding { get; set; } = true;

        [JsonProperty]
        public List<BuildOrder> BuildOrdersIssued = new List<BuildOrder>();

        private AssignmentWorkersPickJobs _assignment = new AssignmentWorkersPickJobs();

        [JsonIgnore]
        private List<BuildOrder> _potentialBuildOrders = new List<BuildOrder>();

        /// <summary>
        /// The list is rebuilt from scratch in UpdateData and read by
        /// GetThreateningWorkersWithinTravelingTime.
        /// </summary>
        [JsonIgnore] private List<Worker> _enemyWorkers = new List<Worker>();

        [JsonProperty] public bool JobCreationEnabled { get; set; } = true;

        [JsonProperty] public PreferAlliedTiles AsPreferAlliedTiles { get; private set; }
        [JsonProperty] public NoEnemyTilesPreferOwnTiles AsNoEnemyTilesPreferOwnTiles { get; private set; }

        public void PostLoadInitiate(List<Team> teams, World world, ExecutionManager executionManager, IVersionChangeInspector<Version> versioning)
        {
            // Territories is marked JsonIgnore, so it is recreated here before the stores that
            // follow are initialised.
            Territories = new TerritoriesStore(world, this);
            Workers.PostLoadInitiate(this, world, versioning, executionManager.AllWorkers);
            Jobs.PostLoadInitiate(this, teams, world, executionManager, versioning);
            TransportMasterManager.PostLoadInitiate(this, Jobs, world.Pathfinder, Stockpiles, versioning);
            RepairStructureMasterManager.PostLoadInitiate(world, this, Stockpiles, Jobs);
            StrategicLocationsManager.PostLoadInitiate(this, world);
            Inventory.PostLoadInitiate();
            SalvageJobManager.PostLoadInitiate(Jobs);
        }

        public void UpdateAndCreateJobs(World world, CombatSimulation combatSimulation,
            AiExecutionReturn aiExecutionReturn)
        {
            // Invalid jobs are removed first, so the managers below never see jobs that went
            // invalid in an earlier step.
            ElementRemoverIValid<Job>.CallOnInvalidElements(Jobs.Jobs, job => Jobs.RemoveJob(job, aiExecutionReturn));
            if (!JobCreationEnabled)
            {
                // Even with job creation turned off, stale jobs are still removed and subscriber
                // changes are still processed.
                ProcessSubscribersChanges(aiExecutionReturn);
                return;
            }
            InterceptJobManager.UpdateClusters(Territories, Jobs, world, combatSimulation, aiExecutionReturn);
            CaptureJobManager.UpdateCaptureJobs(this, Territories, Jobs, world, combatSimulation, aiExecutionReturn);
            UpdateHarvestJobs(world, Jobs.GetJobs<HarvestJob>(), aiExecutionReturn);
            RepairStructureMasterManager.CreateAndUpdateRepairStructuresMasters(world, Territories, Stockpiles, Jobs, aiExecutionReturn);
            TransportMasterManager.CreateAndUpdateTransportMasters(Jobs, Stockpiles, world, aiExecutionReturn);
            RefuelJobs.CreateAndUpdateJobs(Jobs, Stockpiles, world, aiExecutionReturn);
            StrategicLocationsManager.Update(world, Territories, Jobs, this, combatSimulation,
                aiExecutionReturn);
            SalvageJobManager.Update(this, world, aiExecutionReturn);
            // A second pass removes jobs that the managers above made invalid, before subscriber
            // changes are processed.
            ElementRemoverIValid<Job>.CallOnInvalidElements(Jobs.Jobs, job => Jobs.RemoveJob(job, aiExecutionReturn));
            ProcessSubscribersChanges(aiExecutionReturn);
        }

        public void UpdateData(IEnumerable<Team> allTeams, ExecutionManager executionManager, AiExecutionReturn executionReturn)
        {
            Territories.UpdateData();
            UpdateStockpiles();
            UpdateEnemyWorkersList(allTeams);
            CalculateTotalCombatStrength();
            UpdateAggressionModifier(executionManager.DifficultySetting);
        }

        /// <summary>
        /// Teams under AI control always get 1. Other teams scale with difficulty: for example, a
        /// difficulty of 0.5 gives 1 + 0.5 × 3 = 2.5.
        /// </summary>
        private void UpdateAggressionModifier(float difficultySetting)
        {
            if (UnderAiControl)
            {
                AggressionModifier = 1f;
                return;
            }
            // The player is dictating how aggressive the AIs will be.
            AggressionModifier = 1f + difficultySetting * 3;
        }

        /// <summary>
        /// HQ workers without a stockpile get one first. Invalid stockpiles are then removed, and
        /// only the remaining ones are updated.
        /// </summary>
        public void UpdateStockpiles()
        {
            foreach (var worker in Workers)
            {
                if (worker.IsHq && !worker.HasStockpile)
                {
                    // Add a new stockpile, this team has a new HQ.
                    CreateNewStockpileForWorker(worker);
                }
            }

            // RemoveStockpile clears the worker's back-reference, so a worker that is still an HQ
            // gets a new stockpile on the next call.
            ElementRemoverIValid<Stockpile>.CallOnInvalidElements(Stockpiles, RemoveStockpile);
            foreach (var stockpile in Stockpiles)
            {
                stockpile.Update();
            }
        }

        /// <summary>
        /// The stockpile is marked invalid before it is detached, so anything still holding a
        /// reference to it can see that it was removed.
        /// </summary>
        public void RemoveStockpile(Stockpile stockpile)
        {
            stockpile.Valid = false;
            if (stockpile.Worker != null)
                stockpile.Worker.Stockpile = null;
            Stockpiles.Remove(stockpile);
        }

        public Stockpile CreateNewStockpileForWorker(Worker worker)
        {
            var stockpile = new Stockpile(worker);
            Stockpiles.Add(stockpile);
            return stockpile;
        }

        public void AssignWorkers()
        {
            // Skill totals are refreshed before assignment, so the assignment passes work from
            // current values.
            Jobs.RecalculateAllSkillsAchieved();
            _assignment.RunManyTimes(Workers, Jobs, 100);
        }


        public void ProcessSubscribersChanges(AiExecutionReturn aiReturn)
        {
            Jobs.ProcessSubscribersChanges(aiReturn);
        }

        public void RunEarlyJobUpdates(AiExecutionReturn aiReturn)
        {
            Jobs.RunEarlyJobUpdates(aiReturn);
        }

        public void RunLateJobUpdates(AiExecutionReturn aiReturn)
        {
            Jobs.RunLateJobUpdates(aiReturn);
        }

        public float TileThreatFromTeam(Team owningTeam)
        {
            if (owningTeam == null)
            {
                return 0f;
            }
            if (this == owningTeam)
            {
                return 0f;
            }
            return 0f;
        }

        /// <summary>
        /// Adds up the estimated combat strength of the given workers. An empty sequence gives 0.
        /// </summary>
        public float TileThreatFromEnemyWorkers(IEnumerable<Worker> forces)
        {
            var threat = 0f;
            foreach (var worker in forces)
            {
                threat += worker.TotalEstimatedCombatStrength;
            }
            return threat;
        }

        /// <summary>
        /// Values a zone as its current stock plus what can be harvested within
        /// relevantMaterialGrowthTime. The harvest is capped by growth rate and by remaining
        /// material plus replenishment. For example, with a growth rate of 2, a replenishment rate
        /// of 0.5, 1000 material left and 300 current: min(7200, 1000 + 1800) = 2800, so the result
        /// is 3100.
        /// </summary>
        public double TileValueFromResourceZone(ResourceZone rz)
        {
            var maxMaterialsYouCanGetInRelevantPeriod = relevantMaterialGrowthTime * rz.GrowthRate;
            var materialsYouCanGetInRelevantPeriodFromReplenishment = relevantMaterialGrowthTime * rz.ReplenishmentRate;
            var materialsInZonePlusWhatWillBeReplenished = rz.LifeTimeMaterialsLeft + materialsYouCanGetInRelevantPeriodFromReplenishment;
            var materialsYouCanGetInRelevantPeriod = Math.Min(maxMaterialsYouCanGetInRelevantPeriod,
                materialsInZonePlusWhatWillBeReplenished);

            return rz.CurrentMaterials + materialsYouCanGetInRelevantPeriod;
        }

        private void UpdateHarvestJobs(World world, List<HarvestJob> jobs, AiExecutionReturn aiExecutionReturn)
        {
            // New harvest jobs are sought only when there are fewer jobs than zones. Each valid
            // zone that has no job yet gets one for the territory under its tile.
            if (jobs.Count < world.ResourceZones.Count)
            {
                foreach (var rz in world.ResourceZones.Things)
                {
                    if (!rz.Valid)
                    {
                        continue;
                    }
                    if (jobs.Any(j => j.ResourceZone.Zone == rz))
                    {
                        continue;
                    }
                    var terr = Territories.TileToTerritory(world.GetTile(rz.Position));
                    Jobs.AddJob(new HarvestJob(terr, rz, world.Pathfinder, aiExecutionReturn));
                }
            }
            // Harvest jobs in territory this team owns are weighted at 500. All others are
            // weighted at 0, and their importance factor is reset on every call.
            foreach (var job in jobs)
            {
                if (job.Territory.Territory.OwnedByUs)
                    job.ImportanceFactor = 500f;
                else
                    job.ImportanceFactor = 0;
            }
        }

        /// <summary>
        /// Must be called before IsAtWarWith, IsAlliedTo or GetRelationWith, because each of them
        /// reads this provider.
        /// </summary>
        public void SetTeamRelations(ITeamRelations relations)
        {
            _getRelationWith = relations;
        }

        /// <summary>
        /// A null team counts as not at war. Otherwise the check goes to the integer overload with
        /// that team's id.
        /// </summary>
        public bool IsAtWarWith(Team team)
        {
            if (team == null)
            {
                return false;
            }
            return IsAtWarWith(team.Id.Id);
        }

        /// <summary>
        /// Asks the relations provider for the pair (this team, the other team) and returns its
        /// AtWar flag.
        /// </summary>
        public bool IsAtWarWith(int team)
        {
            return _getRelationWith.GetRelation(Id.Id, team).AtWar;
        }

        public bool IsAlliedTo(Team team)
        {
            if (team == null)
            {
                return false;
            }
            return IsAlliedTo(team.Id.Id);
        }

        public bool IsAlliedTo(int team)
        {
            return _getRelationWith.GetRelation(Id.Id, team).Allied;
        }

        /// <summary>
        /// A null team yields a relation of 0. Otherwise the value comes from the provider, the
        /// same way as for war and alliance.
        /// </summary>
        public float GetRelationWith(Team team)
        {
            if (team == null)
            {
                return 0f;
            }
            return _getRelationWith.GetRelation(Id.Id, team.Id.Id).Relation;
        }

        public override string ToString()
        {
            return Name;
        }

        [JsonIgnore]
        public double UnallocatedRepairCosts { get; private set; }

        /// <summary>
        /// Sums the material still required across all repair masters. The total is reset to zero
        /// first, so each call recomputes it fully.
        /// </summary>
        public void CalculateUnallocatedRepairCosts()
        {
            UnallocatedRepairCosts = 0f;
            foreach (RepairStructuresMaster ms in RepairStructureMasterManager.RepairStructuresMasters)
            {
                UnallocatedRepairCosts += ms.SharedMaterialsSkill.SkillLevelStillRequiredTotal;
            }
        }
        [JsonIgnore]
        public double AvailableMaterialInStockpiles { get; private set; }

        /// <summary>
        /// Sums the available material in every stockpile, starting from zero each time.
        /// </summary>
        public void CalculateAvailableMaterialInStockpiles()
        {
            AvailableMaterialInStockpiles = 0f;
            foreach (Stockpile stockpile in Stockpiles)
            {
                AvailableMaterialInStockpiles += stockpile.MaterialStore.Available;
            }
        }

        public void DoBuilding(AiExecutionReturn executionReturn)
        {
            BlueprintBuildManager.DoBuilding(executionReturn);
        }

        /// <summary>
        /// For each issued build order whose id now matches a worker in this team, the order's job
        /// is told that the worker was created.
        /// </summary>
        public void ProcessNewlyBuildWorkers(AiExecutionReturn aiExecutionReturn)
        {
            foreach (var buildOrder in BuildOrdersIssued)
            {
                if (Workers.TryGetWorker(buildOrder.Id, out var newVehicle))
                {
                    buildOrder.Job.OnWorkerCreatedForUs(newVehicle, aiExecutionReturn);
                }
            }
        }

        /// <summary>
        /// Finds the first stockpile whose worker id equals the given id, and reports whether one
        /// was found.
        /// </summary>
        public bool GetStockpile(ObjectId workerId, out Stockpile stockpile)
        {
            stockpile = Stockpiles.FirstOrDefault(t => t.Worker.Id == workerId);
            return stockpile != null;
        }

        public void FinalPostLoad()
        {
            Jobs.FinalPostLoad();
        }

        public double ConvertToSingleCost(double material) => material;
        public double ConvertToSingleCost(double amount, ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.Material:
                    return ConvertToSingleCost(amount);

            }
            return 0;
        }

        public bool AnyEnemyWorkersInRange(Vector3d position, double range)
        {
            return Territories.AnyEnemyWorkersInRange(position, range);
        }

        public bool EnemyWorkersTooCloseToBuild(Vector3d buildLocation)
        {
            return Territories.EnemyWorkersTooCloseToBuild(buildLocation);
        }

        /// <summary>
        /// The result list is cleared first, so it holds only this call's matches. Only workers
        /// that count as a threat, can move and have a positive top speed are considered.
        /// </summary>
        public void GetThreateningWorkersWithinTravelingTime(Vector3d position, double maxTravelTime, List<Tuple<Worker, float>> result)
        {
            result.Clear();
            var l = _enemyWorkers.Count;
            for (var i = 0; i < l; i++)
            {
                var ew = _enemyWorkers[i];
                if (!IsEnemyWorkerAThreat(ew))
                {
                    continue;
                }
                if (ew.WorkerType != WorkerType.Moving)
                {
                    continue;
                }
                if (ew.TopSpeed <= 0)
                {
                    continue;
                }
                var d = Vector3d.Distance(position, ew.Position);
                // Travel time is straight-line distance divided by top speed. For example, 500 /
                // 25 = 20, which is included when maxTravelTime is at least 20.
                var timeForMove = d / ew.TopSpeed;
                if (timeForMove <= maxTravelTime)
                {
                    result.Add(new Tuple<Worker, float>(ew, (float) timeForMove));
                }
            }
        }

        /// <summary>
        /// Every worker of a team not under AI control counts as a threat. An AI worker counts only
        /// while its current job is a capture aimed at a tile this team owns.
        /// </summary>
        private bool IsEnemyWorkerAThreat(Worker worker)
        {
            if (!worker.Team.UnderAiControl)
            {
                return true;
            }
            if (worker.HasValidJob && worker.CurrentJob is CaptureJob cj)
            {
                if (cj.TargetTerritory.Tile.CurrentOwner == this)
                {
                    return true;
                }
            }
            return false;
        }

        private void UpdateEnemyWorkersList(IEnumerable<Team> allTeams)
        {
            _enemyWorkers.Clear();
            // Only teams this team is at war with contribute workers, so relations must already be
            // set.
            foreach (var team in allTeams.Where(IsAtWarWith))
            {
                _enemyWorkers.AddRange(team.Workers.Workers);
            }
        }

        /// <summary>
        /// Recomputed from zero as the sum over this team's own workers.
        /// </summary>
        private void CalculateTotalCombatStrength()
        {
            TotalCombatStrength = 0f;
            foreach (var worker in Workers.Workers)
            {
                TotalCombatStrength += worker.TotalEstimatedCombatStrength;
            }
        }

        /// <summary>
        /// Each worker's movement module updates and adds its orders to the shared execution
        /// return.
        /// </summary>
        public void GenerateMovementOrders(AiExecutionReturn executionReturn)
        {
            foreach (var wrk in Workers.Workers)
            {
                wrk.MovementModule.UpdateAndGenerateOrders(executionReturn);
            }
        }

        public void UpdateMovementModules(AiExecutionReturn executionReturn)
        {
            foreach (var wrk in Workers.Workers)
            {
                wrk.MovementModule.Update(executionReturn);
            }
        }

        /// <summary>
        /// Not serialized, so it is null after construction or loading until SetTeamRelations
        /// supplies it.
        /// </summary>
        [JsonIgnore]
        private ITeamRelations _getRelationWith;
        /// <summary>
        /// The horizon over which TileValueFromResourceZone counts zone growth and replenishment.
        /// </summary>
        private const double relevantMaterialGrowthTime = 3600.0;
    }
}
