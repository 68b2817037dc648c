using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using SeltaVel.Core.Help;
using SeltaVel.Core.Id;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld.Pathfinding;
using SeltaVel.StrategicAi.AIWorld.Storage;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;
using UnityEngine;

namespace SeltaVel.StrategicAi.AIWorld
{
    /// <summary>
    /// Contains the world state, map things happen here.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class World
    {
        /// <summary>
        /// Saved with the world, but tiles are passed in again by PostLoadInitiate after loading.
        /// </summary>
        [JsonProperty]
        private WorldTiles _tiles = null;
        
        [JsonProperty(IsReference = false)]
        public ResourceZoneStore ResourceZones;
        
        [JsonProperty(IsReference = false)]
        public ResourceDumpStore ResourceDumps;
        
        [JsonProperty]
        public float Time { get; private set; }
        [JsonProperty]
        public double BlockadingRange { get; set; } = 0.0;

        #region Tile Functions
        [JsonIgnore]
        public Tile[,] Tiles => _tiles.Tiles;
        [JsonIgnore]
        public Tile[] TilesArray => _tiles.TilesArray;
        [JsonIgnore]
        public ReadOnlyCollection<IPathfindingSection> PathfindingSections => _tiles.PathfindingSections;
        
        public World(int width, int height, double tileWidth, double tileHeight, Vector2i tileOffset, int pathfindingSectionsPerTile) : this(new WorldTiles(width, height, tileWidth, tileHeight, tileOffset, pathfindingSectionsPerTile))
        {
            
        }
        
        public World(WorldTiles tiles)
        {
            _tiles = tiles;
            ResourceZones = new ResourceZoneStore(this);
            ResourceDumps = new ResourceDumpStore(this);
        }


        [JsonConstructor]
        public World()
        {
            
        }


        [OnDeserialized]
        public void OnDeserialize(StreamingContext context)
        {
        }

        /// <summary>
        /// Tiles are replaced first because the stores re-register their items on tiles found
        /// through this world.
        /// </summary>
        public void PostLoadInitiate(WorldTiles tiles, IVersionChangeInspector<Version> versioning)
        {
            _tiles = tiles;

            // A save without a store gets a fresh empty one instead of a null reference.
            if (ResourceZones == null)
            {
                ResourceZones = new ResourceZoneStore(this);
            }
            else
            {
                ResourceZones.PostLoadInitiate(this, versioning);
            }
            
            if (ResourceDumps == null)
            {
                ResourceDumps = new ResourceDumpStore(this);
            }
            else
            {
                ResourceDumps.PostLoadInitiate(this, versioning);
            }
        }

        [JsonIgnore]
        public WorldPathFinder Pathfinder => _tiles.Pathfinder;

        public void InitializePathfinder(Func<Vector3d, bool> isReachableFromWaterFunc,
            Func<Vector3d, bool> isReachableFromLandFunc)
        {
            _tiles.InitializePathfinder(isReachableFromWaterFunc,
                isReachableFromLandFunc);
        }

        [JsonIgnore]
        public int HorizontalTiles => _tiles.HorizontalTiles;

        [JsonIgnore]
        public int VerticalTiles => _tiles.VerticalTiles;

        [JsonIgnore]
        public int HorizontalPathfindingSections => _tiles.HorizontalPathfindingSections;

        [JsonIgnore]
        public int VerticalPathfindingSections => _tiles.VerticalPathfindingSections;

        /// <summary>
        /// Called once per frame, to update workers, transported resources, and tiles.
        /// </summary>
        /// <param name="workers"></param>
        public void UpdateWorkers(IEnumerable<Worker> workers)
        {
            // Tiles are cleared before re-adding so a worker is never counted on a tile it left.
            _tiles.ClearWorkersFromTiles();
            AddWorkersToTiles(workers);

            // Needs InitializePathfinder to have run, since Pathfinder is otherwise null.
            foreach (var w in workers)
                w.UpdateAttackableState(Time, Pathfinder.IsPositionReachableFromWater(w), Pathfinder.IsPositionReachableFromLand(w));
        }

        /// <summary>
        /// Adds the workers to the tiles
        /// </summary>
        /// <param name="workers"></param>
        private void AddWorkersToTiles(IEnumerable<Worker> workers)
        {
            foreach (var w in workers)
            {
                // Clamped so a worker standing off the map is still placed on an edge tile.
                var tile = PositionToTileClamped(w.Position);

                tile.AddWorker(w);

                w.CurrentTile = tile;

                // Recent tiles are refreshed over a 1800 time-unit window before being registered.
                w.UpdateRecentTiles(Time, 1800.0f);

                foreach (var rt in w.RecentTiles)
                {
                    // GetTile is unclamped, so recent tiles must hold indices inside the grid.
                    GetTile(rt.Tile).AddRecentWorker(w);
                }
            }
        }
        
        /// <summary>
        /// Given a position, find the closest tile
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Tile PositionToTileClamped(Vector3d position)
        {
            return _tiles.PositionToTileClamped(position);
        }

        /// <summary>
        /// Marked obsolete as an error, so any call fails to compile.
        /// </summary>
        [Obsolete("Is not clamped- use PositionToTileClamped", true)]
        public Tile PositionToTile(Vector3d position)
        {
            return _tiles.PositionToTile(position);
        }

        /// <summary>
        /// Converts the world position to an index, keeping in bounds with clamping. Integer division!
        /// </summary>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public Vector2i PositionToTileIndexClamped(double x, double z)
        {
            return _tiles.PositionToTileIndexClamped(x, z);
        }

        /// <summary>
        /// Converts the world position to an index, keeping in bounds with clamping. Integer division!
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Vector2i PositionToTileIndexClamped(Vector3d position)
        {
            return _tiles.PositionToTileIndexClamped(position);
        }

        /// <summary>
        /// Converts the world position to an index, maybe outside the array . Integer division!
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Vector2i PositionToTileIndex(Vector3d position)
        {
            return _tiles.PositionToTileIndex(position);
        }

        public Tile GetTile(Vector2i i)
        {
            return _tiles.GetTile(i.x, i.y);
        }

        public Tile GetTile(int ix, int iy)
        {
            return _tiles.GetTile(ix, iy);
        }

        /// <summary>
        /// Get a tile using a position. This will find the closest tile
        /// There is no sanity checking, there will be an index out of range exception if the values aren't nice.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Tile GetTile(Vector3d position)
        {
            return _tiles.GetTile(position);
        }

        /// <summary>
        /// Gets a pathfinding section, given it's index (0,0) being the top left hand tile.
        /// Returns null if the index is out of range.
        /// </summary>
        /// <param name="ix"></param>
        /// <param name="iy"></param>
        /// <returns></returns>
        public IPathfindingSection GetPathfindingSection(int ix, int iy)
        {
            return _tiles.GetPathfindingSection(ix, iy);
        }

        /// <summary>
        /// Get a pathfinding section using a position. This will find the closest section,
        /// with the index clamped to the pathfinding sections.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public IPathfindingSection GetPathfindingSection(Vector3d position)
        {
            return _tiles.GetPathfindingSection(position);
        }


        /// <summary>
        /// Set tile owner- not potential energy!
        /// </summary>
        /// <param name="tile"></param>
        /// <param name="newOwner"></param>
        public void SetTileOwner(Tile tile, Team newOwner)
        {
            tile.SetOwner(newOwner);
        }

        public void SetHistoricTileOwner(Tile tile, Team newOwner)
        {
            tile.SetHistoricOwner(newOwner);
        }

        /// <summary>
        /// Checks to see if this index is in bounds for the tile array
        /// </summary>
        /// <param name="ix"></param>
        /// <param name="iy"></param>
        /// <returns></returns>
        public bool CheckIndexInBounds(int ix, int iy)
        {
            return _tiles.CheckIndexInBounds(ix, iy);
        }
#endregion

        public void SetTime(float newTime)
        {
            Time = newTime;
        }

        // We get this because we need it sometimes
        public WorldTiles GetInternalTilesObject()
        {
            return _tiles;
        }
    }
}
