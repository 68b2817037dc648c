using SeltaVel.Core.Help;
using SeltaVel.Core.Id;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.AIWorld
{
    /// <summary>
    /// Only members marked JsonProperty are saved, so Updated resets to true on load.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    /// <summary>
    /// Something which can allow us to make resources, such as an oil field, or a spot where a mine can be made.
    /// 
    /// Note that this is one block of resources with one point (when used) and one radius.
    /// 
    /// Each zone belongs to a tile. If the radius is greater than the tile size this could overlap over multiple tiles, which may need to be corrected.
    /// </summary>
    public class ResourceZone : IHasId
    {
        [JsonProperty]
        public double GrowthRate { get; set; } = 0.0;
        [JsonProperty]
        public double CurrentMaterials { get; set; } = 0.0;
        [JsonProperty]
        public double LifeTimeMaterialsLeft { get; set; } = 0.0;
        [JsonProperty]
        public Vector3d Position { get; set; } = default(Vector3d);
        [JsonProperty]
        public double Radius { get; set; } = 0.0;
        [JsonProperty]
        public double ReplenishmentRate { get; set; } = 0.0;

        [JsonProperty]
        public bool OnWater { get; set; } = false;

        [JsonIgnore]
        public bool OnLand => !OnWater;
        
        /// <summary>
        /// Id- will never change
        /// </summary>
        [JsonProperty]
        public ObjectId Id { get; private set; }

        /// <summary>
        /// State management only
        /// </summary>
        [JsonProperty]
        public bool Valid { get; set; } = true;
        /// <summary>
        /// Optimisation property. Used to know if it should be updated or added, set it's valid property...
        /// </summary>
        [JsonIgnore]
        public bool Updated { get; set; } = true;

        /// <summary>
        /// Create a new resource zone, with the id given
        /// </summary>
        /// <param name="id"></param>
        /// <param name="position"></param>
        public ResourceZone(ObjectId id, Vector3d position)
        {
            Id = id;
            Position = position;
        }
        
        /// <summary>
        /// Create a new resource zone, with the id given
        /// </summary>
        /// <param name="id"></param>
        /// <param name="position"></param>
        /// <param name="growth"></param>
        /// <param name="radius"></param>
        public ResourceZone(ObjectId id, Vector3d position, double growth, double radius) : this(id, position)
        {
            GrowthRate = growth;
            Radius = radius;
        }

        [System.Obsolete("Used for JSON only", true)]
        [JsonConstructor]
        public ResourceZone()
        {
            
        }

        /// <summary>
        /// Is a worker in the range of this resource zone?
        /// No worker radius. One Unity unit is equal to a tile by default.
        /// </summary>
        /// <param name="worker"></param>
        /// <returns></returns>
        public bool IsWorkerInRange(Worker worker)
        {
            // Distance is measured on the x–z plane only; height is ignored.
            Vector2d diff = new Vector2d( worker.Position.x - Position.x, worker.Position.z - Position.z);

            // Squared lengths are compared to avoid a square root; a zero radius only matches a
            // worker exactly on the position.
            return diff.sqrMagnitude <= Radius * Radius;
        }

        /// <summary>
        /// Materials, replenishment and lifetime values are kept; only placement, radius, growth
        /// and water flag are copied.
        /// </summary>
        public void UpdateTo(ResourceZone resourceZone)
        {
            Position = resourceZone.Position;
            Radius = resourceZone.Radius;
            GrowthRate = resourceZone.GrowthRate;
            OnWater = resourceZone.OnWater;
        }
    }
}
