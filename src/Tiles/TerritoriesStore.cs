/*
 * Builds one team's view of the map: a grid of Territory objects, one per world tile and indexed
 * by tile x and y, plus a flat array copy and a list of the territories the team currently owns.
 * UpdateData runs a fixed refresh. It measures how far owned tiles are from HQ by breadth-first
 * search, recounts ownership, and spreads threat and value in two passes. It then empties the
 * enemy-range cache and lets each territory record its ownership time. Until SetHQPosition has
 * named an HQ, every connectedness distance stays -1. Enemy-proximity queries are memoized per
 * position and range until the cache is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Tiles
{
    /// <summary>
    /// This stores the tile versions of each thing for one specific team.
    /// </summary>
    public class TerritoriesStore 
    {
        public Team OurTeam;

        [JsonIgnore]
        public Territory[] Territories => _territoriesArray;

        /// <summary>
        /// Indexed as [IndexX, IndexY] and sized HorizontalTiles by VerticalTiles, so it mirrors
        /// the world's tile grid one to one.
        /// </summary>
        private Territory[,] _territories;

        /// <summary>
        /// Holds the same Territory objects as the grid, flattened in row-major order, so territory
        /// (x, y) sits at x * VerticalTiles + y.
        /// </summary>
        private Territory[] _territoriesArray;

        /// <summary>
        /// Rebuilt from scratch on every UpdateData, so it only reflects ownership as of the last
        /// refresh.
        /// </summary>
        [JsonProperty]
        private List<Territory> _ourTerritories = new List<Territory>();

        private World _world;
        public Territory HqTerritory { get; private set; }

        [JsonIgnore]
        public IEnumerable<Territory> OurTerritories => _ourTerritories;

        /// <summary>
        /// The key is the query's x and z, with the range stored in the y slot, so the position's
        /// height does not affect the lookup.
        /// </summary>
        [JsonIgnore]
        private Dictionary<Vector3d, bool> _cachedEnemyWorkerInRange = new Dictionary<Vector3d, bool>();

        /// <summary>
        /// A scratch list reused by every proximity query, so no new list is allocated for each
        /// tile scanned.
        /// </summary>
        [JsonIgnore]
        private List<Worker> _buffer = new List<Worker>();

        public TerritoriesStore(World world, Team ourTeam)
        {
            this.OurTeam = ourTeam;
            _world = world;
            _territories = new Territory[world.HorizontalTiles, world.VerticalTiles];
            
            foreach (Tile t in world.TilesArray)
            {
                Territory territory = new Territory(t, OurTeam);
                _territories[t.IndexX, t.IndexY] = territory;
            }

            // Neighbours are linked only after every territory exists, because TileToTerritory
            // looks them up in the finished grid.
            foreach (Territory t in _territories)
                t.SetNeighbours(TileToTerritory);

            _territoriesArray = _territories.Cast<Territory>().ToArray();
        }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
        }

        /// <summary>
        /// The connectedness pass runs first because it resets every distance. Threat and value
        /// each need all own-tile figures computed before any neighbour sums. Clearing the cache
        /// stops proximity answers from the previous refresh being reused.
        /// </summary>
        public void UpdateData()
        {
            RecalculateConnectedTerritories();
            RecalculateOurTerritories();
            CalculateTerritoryThreats();
            CalculateTerritoryValues();
            ClearEnemyInRangeCache();
            UpdateTerritories();
        }

        private void UpdateTerritories()
        {
            foreach (var territory in Territories)
            {
                territory.Update();
            }
        }

        public void ClearEnemyInRangeCache()
        {
            _cachedEnemyWorkerInRange.Clear();
        }

        public void SetHQPosition(Vector3d position)
        {
            Territory territory = PositionToTerritory(position);

            // When the HQ moves, every territory's flag is cleared before the new one is set, so
            // at most one territory is marked HQ. Its distance of 0 only appears at the next
            // RecalculateConnectedTerritories, through ClearConnectedness.
            if (HqTerritory != territory)
            {
                if (HqTerritory != null)
                {
                    foreach (Territory t in _territories)
                        t.SetHq(false);
                }

                this.HqTerritory = territory;
                HqTerritory.SetHq(true);
            }
        }

        public Territory TileToTerritory(Tile tile) => IndexToTerritory(tile.Index);

        public Territory IndexToTerritory(Vector2i index) =>_territories[index.x, index.y];

        public Territory IndexToTerritory(int indexX, int indexY) =>_territories[indexX, indexY];

        /// <summary>
        /// A territory index equals the world's tile index, because the grid was built from the
        /// tiles' own indices.
        /// </summary>
        public Vector2i PositionToTerritoryIndex(Vector3d position) => _world.PositionToTileIndex(position);

        public Territory PositionToTerritory(Vector3d position)=> IndexToTerritory(PositionToTerritoryIndex(position));

        /// <summary>
        /// Does a recount of territories owned by us. 
        /// </summary>
        private void RecalculateOurTerritories()
        {
            _ourTerritories.Clear();

            foreach (var t in Territories)
            {
                if (t.OwnedByUs)
                    _ourTerritories.Add(t);
            }
        }

        /// <summary>
        /// Recalculates how far from HQ every owned territory is. Assumed non-owned territories are not connected to HQ
        /// </summary>
        public void RecalculateConnectedTerritories()
        {
            foreach (Territory t in _territories)
                t.ClearConnectedness();

            if (HqTerritory == null)
                return;
                // Iterate through all owned territories connected to HQ
                Queue<Territory> search = new Queue<Territory>(_territories.Length);
                search.Enqueue(HqTerritory);

                while (search.Count > 0)
                {
                    Territory next = search.Dequeue();

                    foreach (Territory neighbour in next.Neighbours)
                    {
                        if (neighbour.TrySetDistanceFromHq(next.TilesDistanceFromHQ + 1))
                        {
                            search.Enqueue(neighbour);
                        }
                    }
                }

        }


        private void CalculateTerritoryValues()
        {
            foreach (Territory t in _territories)
                t.CalculateOwnValue();

            // This second loop runs only after every own value exists, so each neighbour sum is
            // complete. A territory with four neighbours, each of own value 1000 at the 0.5
            // factor, totals 1000 + 4 × 500 = 3000.
            foreach (Territory t in _territories)
            {
                t.CalculateValueFromNeighbours();
                t.CalculateTotalValue();
            }
        }

        private void CalculateTerritoryThreats()
        {
            foreach (Territory t in _territories)
                t.CalculateOwnThreat();

            // Threat spreads the same way at a 0.25 factor. Four neighbours with own threat 100
            // each add 4 × 25 = 100 to this tile's own threat.
            foreach (Territory t in _territories)
            {
                t.CalculateThreatFromNeighbours();
                t.CalculateTotalThreat();
            }
        }

        public List<Territory> FindBestTerritories(Func<Territory,double> fnScore,Func<Territory, bool> requirement)
        {
            // Filters first, then sorts so the highest score comes first. The sort is stable, so
            // ties keep grid order. The result is empty if nothing passes.
            return _territoriesArray.Where(requirement).OrderByDescending(fnScore).ToList();
        }

        public Territory GetTerritory(Vector3d position)
        {
            var index = _world.PositionToTileIndex(position);
            return GetTerritory(index.x, index.y);
        }

        public Territory GetTerritory(int ix, int iy)
        {
            return _territories[ix, iy];
        }

        /// <summary>
        /// Checks if any enemy worker is within the specified range
        /// </summary>
        /// <remarks> This functionality is cached until ClearEnemyInRangeCache is called</remarks>
        /// <param name="position">The world position</param>
        /// <param name="range">The distance to check in</param>
        /// <returns>True if an enemy worker if found within range, false otherwise</returns>
        public bool AnyEnemyWorkersInRange(Vector3d position, double range)
        {
            Vector3d cacheKey = new Vector3d(position.x, range, position.z);
            bool inRange;

            if (!_cachedEnemyWorkerInRange.TryGetValue(cacheKey, out inRange))
            {
                // The clamped tile box covers the square around the position. Workers inside it
                // are then checked by true distance, so the result matches a circle.
                Vector2i bottomLeft = _world.PositionToTileIndexClamped(position.x - range, position.z - range);
                Vector2i topRight = _world.PositionToTileIndexClamped(position.x + range, position.z + range);

                // The !inRange conditions end both loops as soon as one tile produces a hit.
                for (int ix = bottomLeft.x; ix <= topRight.x && !inRange; ++ix)
                {
                    for (int iy = bottomLeft.y; iy <= topRight.y && !inRange; ++iy)
                    {
                        _buffer.Clear();

                        // Reads the tile's current workers, not its recently seen ones.
                        GetTerritory(ix, iy).AddEnemyWorkersToList(_buffer);

                        foreach (var worker in _buffer)
                        {
                            if (Vector3d.Distance(worker.Position, position) <= range)
                            {
                                inRange = true;
                            }
                        }
                    }
                }

                // Negative results are cached as well, so a repeated miss costs only a dictionary
                // lookup.
                _cachedEnemyWorkerInRange[cacheKey] = inRange;
            }

            return inRange;
        }

        /// <summary>
        /// Checks to see if enemy workers are too close to build now
        /// </summary>
        /// <param name="buildLocation">The world position of the new structure</param>
        /// <returns>True if enemy workers are too close, false otherwise</returns>
        public bool EnemyWorkersTooCloseToBuild(Vector3d buildLocation)
        {
            // The build check uses a radius five times the world's blockading range.
            return AnyEnemyWorkersInRange(buildLocation, _world.BlockadingRange * 5d);
        }
    }
}
