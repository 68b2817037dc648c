using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.Tiles;
using Newtonsoft.Json;
using SeltaVel.Core;

namespace SeltaVel.StrategicAi.AIWorld
{
    /// <summary>
    /// This is the Strategic location object that represents a resource zone
    /// </summary>
    public class ResourceZoneStrategicLocation : IStrategicLocation, IValid
    {
        /// <summary>
        /// The resource zone for this location
        /// </summary>
        [JsonProperty]
        public ResourceZone ResourceZone { get; private set; }
        /// <summary>
        /// the territory- jit loaded
        /// </summary>
        [JsonProperty]
        private TerritoryLink _territory;
        /// <param name="resourceZone">The source of resources</param>
        /// <param name="territory">The territory</param>
        public ResourceZoneStrategicLocation(ResourceZone resourceZone, Territory territory)
        {
            ResourceZone = resourceZone;
            // Only a link is stored, so the territory can be restored after loading through
            // PostLoadInitiate.
            _territory = new TerritoryLink(territory);
        }
        /// <inheritdoc />
        public void PostLoadInitiate(Team team, World world)
        {
            // Must be called after loading before CurrentTile, IsValid or Description are used,
            // since they read the link.
            _territory.PostLoadInitiate(team, world);
        }
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        [JsonIgnore]
        public Vector3d Position => ResourceZone.Position;
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        [JsonIgnore]
        public Tile CurrentTile => (Tile)_territory;
        /// <summary>
        /// True if can exist on water
        /// </summary>
        [JsonIgnore]
        public bool CanBeOnWater => ResourceZone.OnWater;
        /// <summary>
        /// True if can exist on land
        /// </summary>
        [JsonIgnore]
        public bool CanBeOnLand => ResourceZone.OnLand;
        /// <summary>
        /// True if the territory is still owned by this team
        /// </summary>
        [JsonIgnore]
        public bool IsValid => _territory.Territory.OwnedByUs;
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        [JsonIgnore]
        public string Description => string.Format("the resource zone at {0}", _territory.Tile);
    }
}
