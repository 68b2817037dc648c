/*
 * Models one AI-controlled unit: identity, position, material stock, job, team links and combat
 * reachability. Plain state goes to JSON, while links to team, job, stockpile and builder are
 * skipped. OnDeserialized marks each loaded worker invalid until PostLoadInitiate sets the team,
 * finds the stockpile and rebinds the movement module and path target. The id/team constructor
 * creates those two helpers, each bound to this worker. The worker can also be a move-order target
 * and a clustering element whose reach comes from blockading ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SeltaVel.Core;
using SeltaVel.Core.Help.Clusterer;
using SeltaVel.Core.Id;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.AIWorld.Pathfinding;
using SeltaVel.StrategicAi.Building;
using SeltaVel.StrategicAi.Combat;
using SeltaVel.StrategicAi.Jobs;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths;
using SeltaVel.StrategicAi.Jobs.Utils;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.ResourceManagement;
using SeltaVel.StrategicAi.Storage;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.Tiles;
using Newtonsoft.Json;
using UnityEngine;

namespace SeltaVel.StrategicAi.WorkerObjectsAndInterfaces
{
    public class Worker : CommonBaseClass, IJobEvaluation, IWorkerSkills, IWorkerMovement, IWaterLandBorne, ICombatWorker, IValid, IMoveOrderSource, IClusterable<Worker>
    {
        public virtual ObjectId Id { get; set; }

        [JsonIgnore]
        public Tile CurrentTile { get; set; }

        /// <summary>
        /// Entries from minTime onward count as valid and are kept. For example, time 50 with
        /// maxAge 20 keeps entries stamped 30 or later. The current tile is then restamped in place
        /// if present, or appended, so it is not listed twice. CurrentTile must be set, since it is
        /// not restored from JSON.
        /// </summary>
        public void UpdateRecentTiles(float currentTime, float maxAge)
        {
            float minTime = currentTime - maxAge;
            ElementRemover.RemoveInvalidElements(t => t.Time >= minTime, RecentTiles);

            var currentIndex = CurrentTile.Index;
            var tileWithTime = new TileWithTime { Tile = currentIndex, Time = currentTime };

            for (int i = 0; i < RecentTiles.Count; ++i)
            {
                if (RecentTiles[i].Tile == currentIndex)
                {
                    RecentTiles[i] = tileWithTime;
                    return;
                }
            }

            RecentTiles.Add(tileWithTime);
        }

        public static implicit operator ObjectId(Worker worker)
            => worker.Id;

        /// <summary>
        /// Gives the raw integer inside the worker's ObjectId.
        /// </summary>
        public static implicit operator int(Worker worker)
            => worker.Id.Id;

        public static implicit operator TravelModes(Worker worker)
            => worker.MainTravelMode;

        public Vector3d Position { get; set; }

        [JsonProperty] public WorkerMovementModule MovementModule { get; private set; }

        /// <summary>
        /// Only ResourceType.Material is supported; any other type throws ArgumentException, as in
        /// AddResources.
        /// </summary>
        public double GetSpareAmount(ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.Material:
                    return SpareMaterial;
            }

            throw new ArgumentException();
        }

        public void AddResources(double amount, ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.Material:
                    Material += amount;
                    return;
            }

            throw new ArgumentException();
        }

        public double Material { get; set; }

        /// <summary>
        /// Material minus what is reserved for procurement, e.g. 10 - 4 = 6. The result is negative
        /// when more is reserved than held.
        /// </summary>
        public double SpareMaterial => Material - MaterialProcurement;

        public string Name { get; set; } = "Unnamed worker";

        public bool CanBeReassigned { get; set; } = true;

        public bool IsValid { get; set; } = true;

        [JsonIgnore] public Job CurrentJob { get; set; }

        /// <summary>
        /// We're calling this from the render thread- that's why we need HasValidJob
        /// </summary>
        [JsonIgnore]
        public bool HasJob => CurrentJob != null;

        /// <summary>
        /// Also requires the job's own Valid flag, not just a set job.
        /// </summary>
        [JsonIgnore] public bool HasValidJob => HasJob && CurrentJob.Valid;

        public double MaterialCost { get; set; }

        public virtual double Damage { get; set; }

        public bool Updated { get; set; }

        /// <summary>
        /// The initializer also runs for the JSON constructor, but a saved value replaces it during
        /// load.
        /// </summary>
        [JsonProperty] public float LastTimeAssignedToJob { get; set; } = ExecutionManager.CurrentTime;

        [JsonIgnore] public Team Team { get; set; }

        [JsonIgnore] private float _unreachableCacheTime = 600f;

        [JsonProperty] private float _lastTimeUnreachableFromLand = float.NegativeInfinity;
        [JsonProperty] private float _lastTimeUnreachableFromWater = float.NegativeInfinity;

        public bool OnWater { get; set; }

        public bool OnLand => !OnWater;

        public bool IsHq { get; set; }

        [JsonIgnore] public Stockpile Stockpile { get; set; }

        [JsonIgnore] public bool HasStockpile => Stockpile != null && Stockpile.Valid;

        [JsonIgnore] public BuilderUnit BuilderUnit { get; set; }

        [JsonIgnore] public bool HasBuilderUnit => BuilderUnit != null && BuilderUnit.Valid;

        [JsonProperty] public bool Blockaded { get; set; }

        /// <summary>
        /// True for stationary worker types, or when the current job says this worker stays in
        /// place.
        /// </summary>
        [JsonIgnore]
        public bool IsStationary => (WorkerType == WorkerType.Stationary || HasJob && CurrentJob.IsWorkerStationary(this));

        [JsonProperty]
        public double BlockadingRange { get; set; }

        [JsonProperty]
        public List<TileWithTime> RecentTiles = new List<TileWithTime>();

        public override string ToString()
            => Name;

        /// <summary>
        /// Every loaded worker stays invalid until PostLoadInitiate sets IsValid back to true.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
            => IsValid = false;

        public bool IsDeadBlueprint { get; set; } = false;

        public void PostLoadInitiate(Team team, World world, AllWorkerStore workers)
        {
            IsValid = true;

            Team = team;
            // Matches the team stockpile owned by this worker's id; it is null when none matches.
            Stockpile = team.Stockpiles.FirstOrDefault(t => t.Worker.Id == Id);
            MovementModule.PostLoadInitiate(world, workers);
            AsPathTarget.PostLoadInitiate(world, workers);
        }

        public void UpdateAttackableState(float time, bool reachableFromWater, bool reachableFromLand)
        {
            if (!reachableFromWater) _lastTimeUnreachableFromWater = time;
            if (!reachableFromLand) _lastTimeUnreachableFromLand = time;

            // A worker needs a water-borne attacker while it was unreachable from land at some
            // point in the last 600 s, e.g. last unreachable at 100 means the flag holds until
            // time 700.
            AttackerMustBeWaterBorne = _lastTimeUnreachableFromLand + _unreachableCacheTime > time;
            // Same rule mirrored: being unreachable from water within the window means an attacker
            // must travel on land.
            AttackerMustBeLandBorne = _lastTimeUnreachableFromWater + _unreachableCacheTime > time;
        }

        public bool AttackerMustBeLandBorne { get; private set; }

        public bool AttackerMustBeWaterBorne { get; private set; }

        /// <summary>
        /// The attacker must meet each active requirement. If AttackerMustBeWaterBorne is set, an
        /// attacker that is not Waterborne is rejected, whatever its land ability.
        /// </summary>
        public bool IsAttackableByWorker(Worker attacker)
        {
            return ((attacker.Landborne || !AttackerMustBeLandBorne)    &&
                    (attacker.Waterborne || !AttackerMustBeWaterBorne));
        }

        public CampaignObjectiveUsage CampaignObjectiveUsage { get; set; } = CampaignObjectiveUsage.All;
        [JsonIgnore] public Dictionary<object, string> Descriptions { get; } = new Dictionary<object, string>();
        [JsonIgnore] public Dictionary<string, float> TemporaryDescriptions { get; } = new Dictionary<string, float>();

        // Clustering

        public Vector3d ClusteringPosition => Position;

        /// <summary>
        /// The cluster reach is the sum of both blockading ranges, returned squared, e.g. ranges 30
        /// and 20 give 2500.
        /// </summary>
        public double GetSquareClusterDistance(Worker other)
        {
            double clusterDistance = BlockadingRange + other.BlockadingRange;
            return clusterDistance * clusterDistance;
        }

        /// <summary>
        /// Returns false when the section gives no location for this worker. The test is strict, so
        /// a point exactly range away is not close.
        /// </summary>
        public bool IsCloseToLocation(IPathfindingSection section, double range = 100)
        {
            Vector3d? loc = GetLocationForUs(section);

            if (loc != null)
            {
                return Vector3d.DistanceSquared(loc.Value, Position) < range * range;
            }

            return false;
        }

        public bool IsCloseToLocation(Vector3d location, double range = 100)
            => (Vector3d.DistanceSquared(location, Position) < range * range);
        
        public MoveOrder GetMoveOrder(Worker worker, double allowableRepositionRange)
        {
            return new MoveOrder(worker, this, allowableRepositionRange, GetSourceIdentifier());
        }

        public long GetSourceIdentifier()
        {
            // Puts the id in the upper 32 bits and adds 4, e.g. id 7 gives 30064771076.
            return ((long)Id.Id << 32) + 4L;
        }

        [JsonProperty]
        public WorkerPathTarget AsPathTarget { get; private set; }

        /// <summary>
        /// Leaves MovementModule and AsPathTarget null until the serializer fills them from JSON.
        /// </summary>
        [JsonConstructor]
        [Obsolete("Don't use this constructor- it's JSONs", false)]
        public Worker() { }

        public Worker(ObjectId id, Team team)
        {
            Id = id;
            Team = team;
            MovementModule = new WorkerMovementModule(this);

            AsPathTarget = new WorkerPathTarget(this);
        }
    }
}
