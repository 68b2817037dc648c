using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.Tiles;
using Newtonsoft.Json;
using System;

namespace SeltaVel.StrategicAi.AIWorld
{
    /// <summary>
    /// This is a base class for things that can specify tile costs
    /// </summary>
    public abstract class TileCost : ITileCostCalc
    {
        /// <summary>
        /// the World
        /// </summary>
        [JsonProperty]
        protected World World;
        /// <summary>
        /// Returns the cost for the given tile
        /// </summary>
        /// <param name="tile">tile to check</param>
        /// <returns>the cost</returns>
        protected abstract double GetCost(Tile tile);
        /// <summary>
        /// Should return true if the costs need to be recalculated
        /// </summary>
        protected abstract bool NeedsUpdate();
        /// <summary>
        /// Memory to store the tile costs
        /// </summary>
        [JsonIgnore]
        protected double[,] Costs = null;
        /// <summary>
        /// Json only
        /// </summary>
        [Obsolete("json only")]
        [JsonConstructor]
        protected TileCost()
        {

        }
        /// <param name="world">World object to get tile costs from</param>
        protected TileCost(World world)
        {
            World = world;
        }
        /// <summary>
        /// Gets the costs of the tiles
        /// </summary>
        /// <returns>map of tile asset and their costs</returns>
        public virtual double[,] GetTileCosts()
        {
            //If update is needed re-calculate
            if(Costs == null || NeedsUpdate())
            {
                // Costs is indexed [row, column] as World.Tiles is, taking dimension 0 as height
                // and dimension 1 as width; a caller indexing by [x, y] must use the same order.
                Tile[,] tiles = World.Tiles;
                int height = tiles.GetLength(0);
                int width = tiles.GetLength(1);
                // A fresh array is made on every refresh, so an array returned earlier keeps the
                // old values and is not refreshed in place.
                Costs = new double[height, width];
                for(int i = 0; i < height; i++)
                {
                    for(int j = 0; j < width; j++)
                    {
                        // Only the cost of each tile is computed here; the tile itself is not
                        // kept, so a change of owner shows only after the next refresh.
                        Costs[i, j] = GetCost (tiles[i, j]);
                    }
                }
            }
            // The same array is shared with every caller until the next refresh, so a caller that
            // writes into it changes the costs for everyone.
            return Costs;
        }
    }
    /// <summary>
    /// Gives higher preference to tile owned by allied teams
    /// </summary>
    public class PreferAlliedTiles : TileCost
    {
        /// <summary>
        /// Cost
        /// </summary>
        [JsonProperty]
        protected double _cost;
        /// <summary>
        /// the Team
        /// </summary>
        [JsonProperty]
        protected int _team;
        /// <summary>
        /// Starts at long.MinValue so the first NeedsUpdate call differs from any real iteration
        /// count and always refreshes.
        /// </summary>
        private long _lastUpdateIteration = long.MinValue;
        /// <param name="world">THe world</param>
        /// <param name="team">The team</param>
        /// <param name="cost">The cost</param>
        public PreferAlliedTiles(World world, int team, double cost = 10.0) : base(world)
        {
            _team = team;
            _cost = cost;
        }

        protected override double GetCost(Tile tile)
        {
            // Unowned tiles cost the same as neutral ones, so the search treats them as non-allied
            // ground.
            if (tile.CurrentOwner == null)
                return _cost;
            else
            {
                // Allied tiles cost nothing extra, so a route bends toward them whenever the
                // detour in plain distance is smaller than the cost saved.
                if (tile.CurrentOwner.IsAlliedTo(_team))
                    return 0;
                return _cost;
            }
        }
        /// <summary>
        /// Updates once per iteration
        /// </summary>
        protected override bool NeedsUpdate()
        {
            // Records the iteration so the cost map is rebuilt at most once per iteration, however
            // many searches ask for it.
            if (_lastUpdateIteration != ExecutionManager.IterationCounter)
            {
                _lastUpdateIteration = ExecutionManager.IterationCounter;
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Position a cost of 0 if team owns and infinity if an enemy own
    /// </summary>
    public class NoEnemyTilesPreferOwnTiles : TileCost
    {
        /// <summary>
        /// Cost
        /// </summary>
        [JsonProperty]
        protected double _cost;
        /// <summary>
        /// Team
        /// </summary>
        [JsonProperty]
        protected int _team;
        private long _lastUpdateIteration = long.MinValue;
        /// <summary>
        /// Json only
        /// </summary>
        [Obsolete("json only", true)]
        [JsonConstructor]
        public NoEnemyTilesPreferOwnTiles()
        {
        }
        /// <param name="world">World</param>
        /// <param name="team">Team</param>
        /// <param name="cost">Cost of non-owned tiles</param>
        public NoEnemyTilesPreferOwnTiles(World world, int team, double cost = 10.0) : base(world)
        {
            _team = team;
            _cost = cost;
        }

        /// <summary>
        /// Order matters: the war check comes before the alliance check, so a team that is both at
        /// war and allied is treated as impassable.
        /// </summary>
        protected override double GetCost(Tile tile)
        {
            // Unowned tiles take the normal cost and stay passable.
            if (tile.CurrentOwner == null)
                return _cost;
            else if (tile.CurrentOwner.IsAtWarWith(_team))
                return double.PositiveInfinity;
            else if (tile.CurrentOwner.IsAlliedTo(_team))
                return 0;
            else return _cost;
        }
        /// <summary>
        /// Updates once per iteration
        /// </summary>
        protected override bool NeedsUpdate()
        {
            if (_lastUpdateIteration != ExecutionManager.IterationCounter)
            {
                _lastUpdateIteration = ExecutionManager.IterationCounter;
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Move only between two tiles
    /// </summary>
    public class TwoTiles : TileCost
    {
        /// <summary>
        /// Cost
        /// </summary>
        [JsonProperty]
        private double _cost;
        /// <summary>
        /// Tile 1
        /// </summary>
        [JsonProperty]
        private Vector2i _tile1;
        /// <summary>
        /// Tile 2
        /// </summary>
        [JsonProperty]
        private Vector2i _tile2;
        /// <summary>
        /// Json only
        /// </summary>
        [Obsolete("Json only", true)]
        [JsonConstructor]
        public TwoTiles()
        {

        }
        /// <param name="world">World</param>
        /// <param name="tile1">Tile 1 to move between</param>
        /// <param name="tile2">Tile 2 to move between</param>
        /// <param name="cost">Cost of movement</param>
        public TwoTiles(World world, Tile tile1, Tile tile2, double cost = 10.0) : base(world)
        {
            // Only the tile indices are kept, so this serializes as two small vectors and not as
            // whole tiles.
            _tile1 = tile1.Index;
            _tile2 = tile2.Index;
            _cost = cost;
        }

        protected override double GetCost(Tile tile)
        {
            // Every other tile is infinite, so any connection crossing a third tile is skipped by
            // the search; _cost is stored but not used here.
            if (tile.Index == _tile1 || tile.Index == _tile2)
                return 0;
            else
                return double.PositiveInfinity;
        }
        /// <summary>
        /// Never needs an update
        /// </summary>
        protected override bool NeedsUpdate()
        {
            // The two allowed tiles never change, so the map is built once on first use and then
            // reused.
            return false;
        }
    }
}
