using System;
using System.Collections.Generic;
using SeltaVel.Core.Collections;
using SeltaVel.Core.Id;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.Jobs;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Building
{
    /// <summary>
    /// The building ability of one worker of a team. It offers every buildable item of the team
    /// inventory to the jobs it is shown, and pays from the team's stockpiles. Only the worker, the
    /// HQ id and the cooldown are saved; the items are linked again by PostLoadInitiate.
    /// </summary>
    public class BuilderUnit : IBuilder
    {
        [JsonProperty]
        public Worker Worker { get; private set; }

        /// <summary>
        /// The id of the builder's worker, so a builder is found by the id of the worker it sits on.
        /// </summary>
        [JsonIgnore]
        public ObjectId Id => Worker.Id;

        [JsonProperty]
        public ObjectId HqId { get; private set; }

        [JsonIgnore]
        public Vector3d Position => Worker.Position;

        [JsonIgnore]
        public Tile CurrentTile => Worker.CurrentTile;

        /// <summary>
        /// Set to false when the builder or its worker is removed.
        /// </summary>
        [JsonIgnore]
        public bool Valid { get; set; } = true;

        /// <summary>
        /// Mark-and-sweep flag of AllBuildersStore: the game sets it on every builder that still
        /// exists.
        /// </summary>
        [JsonIgnore]
        public bool Updated { get; set; }

        /// <summary>
        /// World time a builder waits after failing to afford an order.
        /// </summary>
        [JsonProperty]
        public float CooldownDuration { get; set; } = 30f;

        [JsonProperty]
        private float _cooldownEndTime = float.NegativeInfinity;

        [JsonIgnore]
        private TeamInventory _inventory;

        [JsonIgnore]
        private List<ItemToBuild> _items = new List<ItemToBuild>();

        [JsonIgnore]
        private List<ItemToBuild> _previousItems = new List<ItemToBuild>();

        /// <summary>
        /// The team's material in stockpiles less its repair costs not yet covered, as the team
        /// last calculated them; BlueprintBuildManager.DoBuilding refreshes both before building.
        /// </summary>
        [JsonIgnore]
        public double MaterialAvailableForBuilding => Worker.Team.AvailableMaterialInStockpiles - Worker.Team.UnallocatedRepairCosts;

        [JsonConstructor]
        private BuilderUnit()
        {
        }

        /// <summary>
        /// For the game: the worker must already have its team. The new builder counts as updated
        /// in the cycle that adds it.
        /// </summary>
        public BuilderUnit(Worker worker, ObjectId hqId)
        {
            Worker = worker;
            HqId = hqId;
            Updated = true;
            _inventory = worker.Team.Inventory;
        }

        public void PostLoadInitiate(TeamInventory inventory, IVersionChangeInspector<Version> versioning)
        {
            _inventory = inventory;
        }

        /// <summary>
        /// Uses the AI's world time, which is saved with the world.
        /// </summary>
        public bool IsCoolingDown()
        {
            return ExecutionManager.CurrentTime < _cooldownEndTime;
        }

        /// <summary>
        /// Starts the cooldown after the order could not be afforded. The whole builder waits, not
        /// only the item of that order.
        /// </summary>
        public void CoolDown(BuildOrder buildOrder)
        {
            _cooldownEndTime = ExecutionManager.CurrentTime + CooldownDuration;
        }

        /// <summary>
        /// A live worker comes out finished and stocked, so its whole cost counts. A dead blueprint
        /// is placed unbuilt and made whole by repairs later, so only its structure has to be
        /// covered.
        /// </summary>
        public bool HasEnoughResources(ItemToBuild itemToBuild, bool dead)
        {
            double cost = dead
                ? itemToBuild.Spec.MaterialCostStructureOnly
                : itemToBuild.ResourceCostPlusResourceProcurementLevels.m;

            return MaterialAvailableForBuilding >= cost;
        }

        /// <summary>
        /// Adds an order for every job and item where the job would take the item, either as a new
        /// worker or else as a dead blueprint, scored by the job's own assessment of the item. Items
        /// the job finds useless (score 0 or less) are left out. The log may be null.
        /// </summary>
        public void AddBuildOrders(List<Job> jobs, RefList<BuildOrder> buildOrders, WorkerAssessmentLog log)
        {
            if (!Valid)
                return;

            LinkItems();

            foreach (Job job in jobs)
            {
                foreach (ItemToBuild item in _items)
                {
                    if (job.CanSpawnNewWorker(item))
                    {
                        AddBuildOrder(job, item, null, buildOrders, log);
                    }
                    else if (job.CanSpawnWorkerAsDeadBlueprint(item, out DeadBlueprintsSpawnInfo spawnInfo))
                    {
                        AddBuildOrder(job, item, spawnInfo, buildOrders, log);
                    }
                }
            }
        }

        private void AddBuildOrder(Job job, ItemToBuild item, DeadBlueprintsSpawnInfo spawnInfo, RefList<BuildOrder> buildOrders, WorkerAssessmentLog log)
        {
            // Requirements that do not apply to dead blueprints are skipped by the assessment
            // while this flag is set.
            item.IsDeadBlueprint = spawnInfo != null;
            float score = job.AssessNewWorker(item, log);

            if (score > 0)
            {
                buildOrders.Add(new BuildOrder(item, this, score, job, spawnInfo));
            }
        }

        /// <summary>
        /// One item per buildable spec of the inventory, in inventory order. Items are kept from
        /// call to call, so jobs that cache data per evaluation (paths, logs) meet the same item
        /// again; specs that left the inventory or stopped being buildable lose theirs.
        /// </summary>
        private void LinkItems()
        {
            List<ItemToBuild> previous = _items;
            _items = _previousItems;
            _previousItems = previous;
            _items.Clear();

            foreach (BuildableItemSpec spec in _inventory.Items)
            {
                if (!spec.Buildable)
                    continue;

                ItemToBuild item = null;
                foreach (ItemToBuild previousItem in _previousItems)
                {
                    if (previousItem.Spec == spec)
                    {
                        item = previousItem;
                        break;
                    }
                }

                _items.Add(item ?? new ItemToBuild(spec, this));
            }
        }
    }
}
