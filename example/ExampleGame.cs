using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using SeltaVel.Core.Constants;
using SeltaVel.Core.Id;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Building;
using SeltaVel.StrategicAi.Combat;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Example
{
    /// <summary>
    /// The game's part: builds a small map with two teams at war, runs AI cycles and applies their
    /// orders, and saves and loads the AI.
    ///
    /// Map: 3 x 2 tiles of 1000 m, 2 x 2 pathfinding sections per tile, tile (x, y) centred on
    /// (1000x, 0, 1000y). Red (AI) owns (0,0), (1,0) and (0,1); Blue (the player) holds (2,0),
    /// taken from Red, and (2,1), its home; (1,1) is free. The resource zone lies on (1,0).
    /// </summary>
    public class ExampleGame
    {
        public const int TilesX = 3;
        public const int TilesY = 2;
        public const int SectionsPerTile = 2;
        public const double TileSize = 1000;
        public const float TimeStep = 150;

        public const int RedId = 1;
        public const int BlueId = 2;

        /// <summary>
        /// Interfaces and abstract classes are saved with their type names; shared objects such as
        /// workers are saved once and referred to by id, which is what IsReference = false opts
        /// some stores out of.
        /// </summary>
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
        };

        public ExecutionManager Ai { get; private set; }
        public World World => Ai.GetWorld();
        public Team Red { get; private set; }
        public Team Blue { get; private set; }
        public int Cycle { get; private set; }

        private readonly Dictionary<int, float> _maxSpeeds = new Dictionary<int, float>();

        /// <summary>
        /// Sets up the map, the teams and their workers.
        /// </summary>
        public void Build()
        {
            WorldTiles tiles = CreateTiles();
            var world = new World(tiles);
            world.SetTime(0);
            world.BlockadingRange = 100;

            Ai = new ExecutionManager();
            Ai.SetWorld(world);

            Red = Ai.Teams.Add(new Team(world, new ObjectId(RedId), "Red"));
            Blue = Ai.Teams.Add(new Team(world, new ObjectId(BlueId), "Blue", false));
            SetRelations(Ai);
            SetOwners(tiles, Red, Blue);

            world.ResourceZones.Add(new ResourceZone(new ObjectId(100), new Vector3d(1200, 0, 100), 1, 150)
            {
                CurrentMaterials = 500,
                LifeTimeMaterialsLeft = 5000,
            });

            // Red: HQ (with the builder), harvester, transporter, three tanks, repairer, a damaged
            // structure, a scout that is out of material and one that nothing needs.
            Worker hq = AddWorker(Red, 10, "Red HQ", 0, 0, WorkerType.Stationary, 0);
            hq.IsHq = true;
            hq.Material = 1000;
            hq.CargoCapacityMaterial = 2000;

            Worker harvester = AddWorker(Red, 11, "Harvester", 300, -200, WorkerType.Moving, 5);
            harvester.Harvesting = 1;
            harvester.CargoCapacityMaterial = 600;
            harvester.Material = 400;
            harvester.CampaignObjectiveUsage = CampaignObjectiveUsage.Supply;

            Worker transporter = AddWorker(Red, 12, "Transporter", -200, 200, WorkerType.Moving, 8);
            transporter.CargoCapacityMaterial = 500;
            transporter.CampaignObjectiveUsage = CampaignObjectiveUsage.Supply;

            AddTank(Red, 13, "Tank 1", 200, 200);
            AddTank(Red, 14, "Tank 2", -200, -200);
            AddTank(Red, 15, "Tank 3", 0, 300);

            Worker repairer = AddWorker(Red, 16, "Repair truck", -300, 0, WorkerType.Moving, 6);
            repairer.Repairing = 1;
            repairer.CargoCapacityMaterial = 300;
            repairer.Material = 300;
            repairer.CampaignObjectiveUsage = CampaignObjectiveUsage.Repair;

            Worker bunker = AddWorker(Red, 17, "Damaged bunker", 800, -300, WorkerType.Stationary, 0);
            bunker.Damage = 100;

            Worker dryScout = AddWorker(Red, 18, "Dry scout", 300, 300, WorkerType.Moving, 8);
            dryScout.MaterialProcurement = 100;
            dryScout.CampaignObjectiveUsage = CampaignObjectiveUsage.None;

            Worker idleScout = AddWorker(Red, 19, "Idle scout", -400, -400, WorkerType.Moving, 8);
            idleScout.CampaignObjectiveUsage = CampaignObjectiveUsage.None;

            // Blue: its HQ, a raider inside Red's tile (1,0) and a tank on the tile it took.
            Worker blueHq = AddWorker(Blue, 30, "Blue HQ", 2000, 1000, WorkerType.Stationary, 0);
            blueHq.IsHq = true;
            AddTank(Blue, 31, "Blue raider", 900, 300);
            AddTank(Blue, 32, "Blue tank", 2100, 0);

            Red.Inventory.Add(new BuildableItemSpec(new FactionObjectId(new ObjectId(200)))
            {
                Name = "Light tank",
                WorkerType = WorkerType.Moving,
                TravelModes = TravelModes.Land,
                TopSpeed = 6,
                MaterialCostStructureOnly = 200,
                ResourceCostPlusResourceProcurementLevels = new RawAndProcessedResourcePacket { m = 200 },
                Buildable = true,
                CombatForces = { new CombatForce { Id = new ObjectId(201), Health = 100, MaxHealth = 100, VsSlowAndLow = 2, VsFastAndHigh = 1, IsSlowAndLow = 1 } },
            });

            Ai.PostLoadInitiate(tiles, Get.Game.GetAsVersionObject());
            SetHqPositions();
            // Added after PostLoadInitiate: that call registers the builders of a loaded store.
            Ai.AllBuilders.AddBuilder(new BuilderUnit(hq, hq.Id));
            Ai.FinalPostLoad();
        }

        /// <summary>
        /// One game cycle: advance the time, run the AI, take its orders and, unless told not to,
        /// apply them.
        /// </summary>
        public AiExecutionReturn RunCycle(bool applyOrders = true)
        {
            Cycle++;
            World.SetTime(World.Time + TimeStep);

            Ai.StartExecuting();
            SpinWait.SpinUntil(() => Ai.IsFinished);
            Exception error = Ai.TryGetExecutionReturn(out AiExecutionReturn orders);
            if (error != null)
                throw new InvalidOperationException($"AI cycle {Cycle} failed", error);

            Ai.GenerateMoveOrders();
            if (applyOrders)
                ApplyOrders(orders);
            return orders;
        }

        public string Save()
        {
            Ai.PreSave();
            return JsonConvert.SerializeObject(Ai, JsonSettings);
        }

        /// <summary>
        /// Loads a save into a new ExecutionManager with fresh tiles, then repeats the load steps.
        /// </summary>
        public void Load(string json)
        {
            Ai = JsonConvert.DeserializeObject<ExecutionManager>(json, JsonSettings);
            Ai.Teams.GetTeam(new ObjectId(RedId), out Team red);
            Ai.Teams.GetTeam(new ObjectId(BlueId), out Team blue);
            Red = red;
            Blue = blue;
            _maxSpeeds.Clear();

            WorldTiles tiles = CreateTiles();
            SetOwners(tiles, Red, Blue);
            Ai.PostLoadInitiate(tiles, Get.Game.GetAsVersionObject());
            SetHqPositions();
            Ai.FinalPostLoad();
        }

        /// <summary>
        /// Tiles, garrison points at the tile centres, the pathfinder (all land, no water) and the
        /// land node grid linking each section to its eight neighbours.
        /// </summary>
        private static WorldTiles CreateTiles()
        {
            var tiles = new WorldTiles(TilesX, TilesY, TileSize, TileSize, new Vector2i(0, 0), SectionsPerTile);
            foreach (var tile in tiles.TilesArray)
                tile.SetGarrisonLocations(tile.Center, tile.Center);

            tiles.InitializePathfinder(position => false, position => true);

            int w = tiles.HorizontalPathfindingSections;
            int h = tiles.VerticalPathfindingSections;
            var grid = new PathfindingConnectionSerializable[w, h][];
            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < h; y++)
                {
                    var from = tiles.GetPathfindingSection(x, y);
                    var links = new List<PathfindingConnectionSerializable>();
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        for (int dy = -1; dy <= 1; dy++)
                        {
                            var to = tiles.GetPathfindingSection(x + dx, y + dy);
                            if (to == null || to == from)
                                continue;
                            double distance = Vector3d.Distance(from.AirLocation, to.AirLocation);
                            // Half the way lies in each section's tile.
                            links.Add(new PathfindingConnectionSerializable
                            {
                                TargetSection = to.Index,
                                Distance = distance,
                                BoardSectionsIntersected = from.Tile == to.Tile
                                    ? new[] { Tuple.Create(from.Tile.Index, distance) }
                                    : new[] { Tuple.Create(from.Tile.Index, distance / 2), Tuple.Create(to.Tile.Index, distance / 2) },
                            });
                        }
                    }
                    grid[x, y] = links.ToArray();
                }
            }
            tiles.Pathfinder.AddNodesForAltitude(grid, TravelModes.Land, 0);
            return tiles;
        }

        private static void SetOwners(WorldTiles tiles, Team red, Team blue)
        {
            tiles.GetTile(0, 0).SetOwner(red);
            tiles.GetTile(1, 0).SetOwner(red);
            tiles.GetTile(0, 1).SetOwner(red);
            tiles.GetTile(2, 0).SetOwner(blue);
            tiles.GetTile(2, 1).SetOwner(blue);
            tiles.GetTile(0, 0).SetHistoricOwner(red);
            tiles.GetTile(1, 0).SetHistoricOwner(red);
            tiles.GetTile(0, 1).SetHistoricOwner(red);
            tiles.GetTile(2, 0).SetHistoricOwner(red);
            tiles.GetTile(2, 1).SetHistoricOwner(blue);
        }

        /// <summary>
        /// Red and Blue at war.
        /// </summary>
        private static void SetRelations(ExecutionManager ai)
        {
            var relations = new AllTeamRelations();
            relations.GetRelation(RedId, BlueId).AtWar = true;
            ai.Teams.SetTeamRelationships(relations);
        }

        private void SetHqPositions()
        {
            foreach (var team in Ai.Teams.Teams)
            {
                foreach (var worker in team.Workers)
                {
                    if (worker.IsHq)
                        team.Territories.SetHQPosition(worker.Position);
                }
            }
        }

        private Worker AddWorker(Team team, int id, string name, double x, double z, WorkerType type, float topSpeed)
        {
            var worker = new Worker(new ObjectId(id), team)
            {
                Name = name,
                Position = new Vector3d(x, 0, z),
                WorkerType = type,
                TravelModes = TravelModes.Land,
                TopSpeed = topSpeed,
                BlockadingRange = 100,
            };
            Ai.AllWorkers.Add(worker);
            return worker;
        }

        private void AddTank(Team team, int id, string name, double x, double z)
        {
            Worker tank = AddWorker(team, id, name, x, z, WorkerType.Moving, 6);
            tank.MaterialCost = 200;
            tank.CombatForces.Add(new CombatForce { Id = new ObjectId(1000 + id), Health = 100, MaxHealth = 100, VsSlowAndLow = 2, VsFastAndHigh = 1, IsSlowAndLow = 1 });
        }

        /// <summary>
        /// Applies the orders just enough for the next cycle to see them. Resource transfers need
        /// nothing more: making the order already moved the amounts between the workers.
        /// </summary>
        private void ApplyOrders(AiExecutionReturn orders)
        {
            for (int i = 0; i < orders.MaxSpeedOrders.Count; i++)
                _maxSpeeds[orders.MaxSpeedOrders[i].Worker.Id] = orders.MaxSpeedOrders[i].MaxSpeed;

            foreach (var order in orders.MoveOrders)
            {
                var position = order.Position;
                if (order.OrderType == MoveOrderType.MoveToFleet && Ai.AllWorkers.GetWorker(order.TargetFleetId, out Worker target))
                    position = target.Position;
                order.Worker.MovementModule.CurrentWaypoints.Add(new Waypoint { Id = order.Id, Position = position });
            }

            for (int i = 0; i < orders.BuildingOrders.Count; i++)
                Spawn(orders.BuildingOrders[i]);

            for (int i = 0; i < orders.DestroyWorkerOrders.Count; i++)
            {
                if (Ai.AllWorkers.GetWorker(orders.DestroyWorkerOrders[i].Worker, out Worker worker))
                    Ai.AllWorkers.Remove(worker);
            }

            foreach (var worker in new List<Worker>(Ai.AllWorkers.Workers))
                Move(worker);
        }

        /// <summary>
        /// Moves the worker along its waypoints for one time step; reached waypoints are done.
        /// </summary>
        private void Move(Worker worker)
        {
            float speed = worker.TopSpeed;
            if (_maxSpeeds.TryGetValue(worker.Id.Id, out float maxSpeed))
                speed = Math.Min(speed, maxSpeed);
            double left = speed * TimeStep;
            var waypoints = worker.MovementModule.CurrentWaypoints;
            while (waypoints.Count > 0 && left > 0)
            {
                Vector3d target = waypoints[0].Position;
                double distance = Vector3d.Distance(worker.Position, target);
                if (distance <= left)
                {
                    worker.Position = target;
                    left -= distance;
                    waypoints.RemoveRange(0, 1);
                }
                else
                {
                    worker.Position += (target - worker.Position) * (left / distance);
                    left = 0;
                }
            }
        }

        /// <summary>
        /// Spawns the ordered item as a new worker under the order's id, paid from the builder.
        /// </summary>
        private void Spawn(BuildOrder order)
        {
            BuildableItemSpec spec = order.ItemToBuild.Spec;
            Worker builder = order.BuilderUnit.Worker;
            var worker = new Worker(order.Id, builder.Team)
            {
                Name = $"{spec.Name} {order.Id}",
                Position = order.Dead ? order.DeadBlueprintsSpawnInfo.Position : builder.Position,
                WorkerType = spec.WorkerType,
                TravelModes = spec.TravelModes,
                TopSpeed = spec.TopSpeed,
                Harvesting = spec.Harvesting,
                Repairing = spec.Repairing,
                CargoCapacityMaterial = spec.CargoCapacityMaterial,
                MaterialProcurement = spec.MaterialProcurement,
                Material = spec.MaterialProcurement,
                MaterialCost = spec.MaterialCostStructureOnly,
                CampaignObjectiveUsage = spec.CampaignObjectiveUsage,
                BlockadingRange = 100,
                IsDeadBlueprint = order.Dead,
            };
            foreach (var force in spec.CombatForces)
                worker.CombatForces.Add(new CombatForce { Id = new ObjectId(true), Health = force.Health, MaxHealth = force.MaxHealth, VsSlowAndLow = force.VsSlowAndLow, VsFastAndHigh = force.VsFastAndHigh, IsSlowAndLow = force.IsSlowAndLow, IsFastAndHigh = force.IsFastAndHigh });
            builder.Material -= order.Dead ? spec.MaterialCostStructureOnly : spec.ResourceCostPlusResourceProcurementLevels.m;
            Ai.AllWorkers.Add(worker);
        }
    }
}
