using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.Tiles;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths
{
    /// <summary>
    /// Represents a Tile and some data about going to it.
    ///
    /// Data may be reevaluated at some freedom by the program
    /// </summary>
    public struct TileWithCost
    {
        [JsonIgnore]
        public Tile Tile => Link.Tile;

        /// <summary>
        /// The link is what gets saved; Tile resolves through it and needs PostLoadInitiate to run
        /// after a load.
        /// </summary>
        [JsonProperty]
        public TileLink Link;

        /// <summary>
        /// The total cost for travelling to the tile is
        /// Tile Movement Calc.getTileCost(that tile) + ExtraCost
        /// Extra Cost defaults to 0
        /// </summary>
        [JsonProperty]
        public double ExtraCost;

        public TileWithCost( Tile tile, double extraCost = 0)
        {
            Link = new TileLink(tile);
            ExtraCost = extraCost;
        }

        /// <summary>
        /// Plain tiles and territories convert with no extra cost, so they can be passed wherever a
        /// TileWithCost is expected.
        /// </summary>
        public static implicit operator TileWithCost(Tile tile)
        {
            return new TileWithCost( tile , 0);
        }
        public static implicit operator TileWithCost(Territory territory)
        {
            return new TileWithCost(territory.Tile, 0);
        }

        /// <summary>
        /// This works in place only on a stored variable; calling it on a copy does not change the
        /// original struct.
        /// </summary>
        public void PostLoadInitiate(World world)
        {
            Link.PostLoadInitiate(world);
        }
    }
}
