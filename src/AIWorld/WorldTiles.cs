using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVel.Core.Help;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld.Pathfinding;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;


namespace SeltaVel.StrategicAi.AIWorld
{
    /// <summary>
    /// Only fields marked JsonProperty are saved; the tile and section arrays are rebuilt rather
    /// than stored.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    /// <summary>
    /// Storage unit for tiles
    /// </summary>
    public class WorldTiles : IWorldForPathfinder
    {
        // Not serialised
        [JsonIgnore]
        private IPathfindingSection[,] _pathfindingSections;

        [JsonProperty]
        private double _tileWidth;
        [JsonProperty]
        private double _tileHeight;
        [JsonProperty]
        private double _pathfindingSectionWidth;
        [JsonProperty]
        private double _pathfindingSectionHeight;
        [JsonProperty]
        private Vector2d _firstTilePosition;
        
        [JsonIgnore]
        public Tile[,] Tiles { get; private set; } = null;

        /// <summary>
        /// The size of the pathfinding section
        /// </summary>
        [JsonIgnore]
        public double PathSectionSize => Math.Min(_pathfindingSectionWidth, _pathfindingSectionHeight);

        /// <summary>
        /// How many horizontal tiles there are
        /// </summary>
        [JsonProperty]
        public int HorizontalTiles { get; private set; }
        /// <summary>
        /// How many vertical tiles there are
        /// </summary>
        [JsonProperty]
        public int VerticalTiles { get; private set; }
        /// <summary>
        /// How many horizontal pathfinding sections there are
        /// </summary>
        [JsonProperty]
        public int HorizontalPathfindingSections { get; private set; }
        /// <summary>
        /// How many vertical pathfinding sections there are
        /// </summary>
        [JsonProperty]
        public int VerticalPathfindingSections { get; private set; }

        /// <summary>
        /// All the tiles in a single array
        /// </summary>
        [JsonIgnore]
        public Tile[] TilesArray { get; private set; } = null;
        /// <summary>
        /// All the pathfinding sections- there are more of these than there are tiles
        /// </summary>
        [JsonIgnore]
        public ReadOnlyCollection<IPathfindingSection> PathfindingSections { get; private set; }= null;
        /// <summary>
        /// The object which figures out how to get from A to B- this is expensive to generate
        /// </summary>
        [JsonIgnore]
        public WorldPathFinder Pathfinder { get; private set; }


        [Obsolete("Json constructor only", true)]
        [JsonConstructor]
        public WorldTiles()
        {
            
        }
        
        /// <summary>
        /// Creates a new WorldTiles, which is used to contain all the tiles and pathfinding sections, and also for storing the width and height, which
        /// is important for certain conversions
        /// </summary>
        /// <param name="width">How many tiles from left to right</param>
        /// <param name="height">How many tiles from top to bottom</param>
        /// <param name="tileWidth">Tiles width in m</param>
        /// <param name="tileHeight">Tiles height in metres</param>
        /// <param name="tileOffset">The number of tiles we offset from 0</param>
        /// <param name="pathfindingSectionsPerTile">The number of pathfinding sections in each tile</param>
        public WorldTiles(int width, int height, double tileWidth, double tileHeight, Vector2i tileOffset, int pathfindingSectionsPerTile)
        {
            HorizontalTiles = width;
            VerticalTiles = height;

            // Each tile is split into pathfindingSectionsPerTile sections along each axis, so 4
            // tiles wide with 3 per tile gives 12 sections across.
            HorizontalPathfindingSections = HorizontalTiles * pathfindingSectionsPerTile;
            VerticalPathfindingSections = VerticalTiles * pathfindingSectionsPerTile;
            
            _tileWidth = tileWidth;
            _tileHeight = tileHeight;

            // Integer division is avoided because the widths are doubles; 10 m tiles with 3
            // sections per tile give sections about 3.33 m wide.
            _pathfindingSectionWidth = _tileWidth / pathfindingSectionsPerTile;
            _pathfindingSectionHeight = _tileHeight / pathfindingSectionsPerTile;

            // The grid origin sits half a tile before the offset tile, so with tileOffset (2,3)
            // and 10 m tiles the first tile starts at (-25,-35) and tile (2,3) is centred on the
            // origin.
            _firstTilePosition = new Vector2d(_tileWidth * -(tileOffset.x + 0.5), _tileHeight * -(tileOffset.y + 0.5));
            
            
            // Tiles must exist before sections, because each section looks up its owning tile from
            // Tiles.
            CreateTiles();
            
            CreatePathfindingSections();
        }

        /// <summary>
        /// Builds the tile grid column by column; tile (ix,iy) starts at the first tile position
        /// plus ix widths and iy heights.
        /// </summary>
        private void CreateTiles()
        {
            Tiles = new Tile[HorizontalTiles,VerticalTiles];

            for ( int ix = 0; ix < HorizontalTiles; ix++)
            {
                double xStart = _firstTilePosition.x + ix * _tileWidth;

                for (int iy = 0; iy < VerticalTiles; iy++ )
                {
                    double yStart = _firstTilePosition.y + iy * _tileHeight;

                    Tiles[ix, iy] = new Tile(ix, iy,
                            _tileWidth, _tileHeight,
                            xStart, yStart);
                }
            }

            // Can be useful for quick sweeping and tweaking of tile values

            TilesArray = Tiles.Cast<Tile>().ToArray();

            // Here we describe all the tiles
            foreach (var tile in Tiles)
                tile.SetNeighbours(Tiles);
        }

        /// <summary>
        /// Each section is positioned at its own centre and owned by whichever tile that centre
        /// falls in.
        /// </summary>
        private void CreatePathfindingSections()
        {
            _pathfindingSections = new IPathfindingSection[HorizontalPathfindingSections,VerticalPathfindingSections];
            // Half a section in from the first tile's start, so section (0,0) is centred inside
            // tile (0,0).
            Vector2d firstPathSection = Tiles[0,0].TileStart + new Vector2d(_pathfindingSectionWidth / 2.0, _pathfindingSectionHeight / 2.0);
            
            for (int ix = 0; ix < HorizontalPathfindingSections; ix++)
            {
                for (int iy = 0; iy < VerticalPathfindingSections; iy++)
                {
                    // The map's second axis is stored in z, with y kept at 0, matching how
                    // positions are converted back to indices.
                    Vector3d pathSectionPosition = new Vector3d(firstPathSection.x + ix * _pathfindingSectionWidth, 0, firstPathSection.y + iy * _pathfindingSectionHeight);

                    // Section centres always lie inside the grid, so this unclamped lookup stays
                    // in range.
                    Tile tileOwner = GetTile(pathSectionPosition);
                    
                    _pathfindingSections[ix, iy] = new TerrainSection(pathSectionPosition, tileOwner, ix, iy);                    
                }
            }

            PathfindingSections = Array.AsReadOnly(_pathfindingSections.Cast<IPathfindingSection>().ToArray());
        }

        /// <summary>
        /// Clear workers from the tiles.
        /// Note we use this, rather than new Tile objects, so that properties like ownership are retained.
        /// </summary>
        public void ClearWorkersFromTiles()
        {
            // Both current and recent worker lists are cleared so a frame starts from empty before
            // workers are re-added.
            foreach (var tile in Tiles)
            {
                tile.ClearWorkers();
                tile.ClearRecentWorkers();
            }
        }

        /// <summary>
        /// Given a position, find the closest tile
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Tile PositionToTile(Vector3d position)
        {
            Vector2i i = PositionToTileIndex(position);
            return Tiles[i.x, i.y];
        }
        
        /// <summary>
        /// Like PositionToTile, but a position off the map maps to the nearest edge tile instead of
        /// throwing.
        /// </summary>
        public Tile PositionToTileClamped(Vector3d position)
        {
            Vector2i i = PositionToTileIndexClamped(position);
            return Tiles[i.x, i.y];
        }

        /// <summary>
        /// Given a position, find the coordinates of the closest tile (no sanity checks)
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Vector2i PositionToTileIndex(Vector3d position)
        {
            return PositionToTileIndex(position.x, position.z);
        }

        /// <summary>
        /// Converts the world position to an index. Integer division!
        /// Sanity checks should be applied otherwise
        /// </summary>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public Vector2i PositionToTileIndex(double x, double z)
        {
            // Casting to int truncates toward zero, so a position up to one tile before the grid
            // still gives index 0, and further out gives negatives that index out of range.
            int ix = (int) ((x - _firstTilePosition.x) / _tileWidth);
            int iy = (int) ((z - _firstTilePosition.y) / _tileHeight);

            return new Vector2i(ix, iy);
        }
        
        /// <summary>
        /// Given a position, find the coordinates of the closest tile, clamped to the tile array
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Vector2i PositionToTileIndexClamped(Vector3d position)
        {
            return PositionToTileIndexClamped(position.x, position.z);
        }

        /// <summary>
        /// Converts the world position to an index. Integer division!
        /// Sanity checks are applied
        /// </summary>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public Vector2i PositionToTileIndexClamped(double x, double z)
        {
            int ix = (int)((x - _firstTilePosition.x) / _tileWidth);
            int iy = (int)((z - _firstTilePosition.y) / _tileHeight);

            // Clamping makes any off-map position resolve to the nearest border tile.
            if (ix < 0)
                ix = 0;
            else if (ix >= HorizontalTiles)
                ix = HorizontalTiles - 1;

            if (iy < 0)
                iy = 0;
            else if (iy >= VerticalTiles)
                iy = VerticalTiles - 1;

            return new Vector2i(ix, iy);
        }

        /// <summary>
        /// Given a position determine the x,y position in the pathfinding tile system
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Vector2i GetPathfindingSectionIndex(Vector3d position)
        {
            return GetPathfindingSectionIndex(position.x, position.z);
        }

        /// <summary>
        /// Given a position determine the x,z position in the pathfinding tile system
        /// </summary>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public Vector2i GetPathfindingSectionIndex(double x, double z)
        {
            // Section indices use the same origin as tiles but the narrower section size, and are
            // clamped to the section grid.
            int ix = (int)((x - _firstTilePosition.x) / _pathfindingSectionWidth);
            int iy = (int)((z - _firstTilePosition.y) / _pathfindingSectionHeight);

            if (ix < 0)
                ix = 0;
            else if (ix >= HorizontalPathfindingSections)
                ix = HorizontalPathfindingSections - 1;

            if (iy < 0)
                iy = 0;
            else if (iy >= VerticalPathfindingSections)
                iy = VerticalPathfindingSections - 1;

            return new Vector2i(ix, iy);
        }

        /// <summary>
        /// Gets a tile, given it's index (0,0) being the top left hand tile.
        /// There is no sanity checking, there will be an index out of range exception if the values aren't nice.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public Tile GetTile(Vector2i i)
        {
            return GetTile(i.x, i.y);
        }

        /// <summary>
        /// Gets a tile, given it's index (0,0) being the top left hand tile.
        /// There is no sanity checking, there will be an index out of range exception if the values aren't nice.
        /// </summary>
        /// <param name="ix"></param>
        /// <param name="iy"></param>
        /// <returns></returns>
        public Tile GetTile(int ix, int iy)
        {
            return Tiles[ix, iy];
        }
        
        /// <summary>
        /// Get a tile using a position. This will find the closest tile
        /// There is no sanity checking, there will be an index out of range exception if the values aren't nice.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Tile GetTile(Vector3d position)
        {
            var i = PositionToTileIndex(position);
            return Tiles[i.x, i.y];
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
            // Out-of-range indices return null rather than throwing, so callers probing neighbours
            // must check for null.
            if ( (ix >= 0 && ix < HorizontalPathfindingSections) && ( iy >= 0 && iy < VerticalPathfindingSections))
                return _pathfindingSections[ix, iy];
            
            return null;
        }

        /// <summary>
        /// Get a pathfinding section using a position. This will find the closest section,
        /// with the index clamped to the pathfinding sections.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public IPathfindingSection GetPathfindingSection(Vector3d position)
        {
            // The index is already clamped, so this call never returns null for a position.
            var i = GetPathfindingSectionIndex(position.x, position.z);
            return GetPathfindingSection(i.x, i.y);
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

        /// <summary>
        /// Checks to see if this index is in bounds for the tile array
        /// </summary>
        /// <param name="ix"></param>
        /// <param name="iy"></param>
        /// <returns></returns>
        public bool CheckIndexInBounds(int ix, int iy)
        {
            return ix >= 0 && iy >= 0 && ix < HorizontalTiles && iy < VerticalTiles;
        }
        

        public void SetNewReferences(IEnumerable<Team> teams)
        {
            foreach (var tile in TilesArray)
                tile.SetNewReferences(teams);
        }

        public void WipAnythingWeDontWant()
        {
            foreach (var tile in TilesArray)
                tile.WipeAnythingWeDontWant();
        }
        
        /// <summary>
        /// Building the pathfinder is expensive; Pathfinder stays null until this is called.
        /// </summary>
        public void InitializePathfinder(Func<Vector3d, bool> isReachableFromWaterFunc, Func<Vector3d, bool> isReachableFromLandFunc)
        {
            Pathfinder = new WorldPathFinder(this, isReachableFromWaterFunc, isReachableFromLandFunc);               
        }
    }
}
