using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVel.Core.Id;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.AIWorld.Pathfinding;
using SeltaVel.StrategicAi.Jobs.Utils;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;
using UnityEngine;

namespace SeltaVel.StrategicAi.Tiles
{
    // ==============Tile==============
    /// <summary>
    /// Represents various stats and values about an area of the map.
    /// </summary>
    public class Tile : IEquatable<Tile>, IPathfindingSection, IMoveOrderSource
    {
        #region General properties

        /// <summary>
        /// Number of grid spaces in each muscle of this tile in the X axis.
        /// </summary>
        [JsonProperty]
        public double Width { get; private set; }
        /// <summary>
        /// Number of grid spaces in each muscle of this tile in the Z axis.
        /// </summary>
        [JsonProperty]
        public double Height { get; private set; }

        /// <summary>
        /// The world position of the top-left of this tile.
        /// </summary>
        [JsonProperty]
        public Vector2d TileStart { get; private set; }
        /// <summary>
        /// The world position of the bottom-right of this tile.
        /// </summary>
        [JsonProperty]
        public Vector2d TileEnd { get; private set; }
        /// <summary>
        /// The world position center of this tile. The y value will be 0.
        /// </summary>
        [JsonIgnore]
        public Vector3d Center => new Vector3d((TileStart.x + (Width / 2)), 0, TileStart.y + Height / 2);
        /// <summary>
        /// The location that any <see cref="IAirLocked"/> workers will go to to 'garrison'. Worker's will go to this
        ///  location using e.g. <see cref="Job_MoveToLocation"/> when they don't have anything to do.
        /// </summary>
        [JsonIgnore]
        public Vector2d GarrisonLocationAir2D { get; private set; }
        /// <summary>
        /// The location that any <see cref="IAirLocked"/> workers will go to to 'garrison'. Worker's will go to this
        ///  location using e.g. <see cref="Job_MoveToLocation"/> when they don't have anything to do.
        /// </summary>
        [JsonIgnore]
        public Vector3d GarrisonLocationAir { get; private set; }
        /// <summary>
        /// The location that any <see cref="IWaterLocked"/> workers will go to to 'garrison'. Worker's will go to this
        ///  location using e.g. <see cref="Job_MoveToLocation"/> when they don't have anything to do.
        /// </summary>
        [JsonIgnore]
        public Vector2d? GarrisonLocationWater2D { get; private set; }
        /// <summary>
        /// The location that any <see cref="IWaterLocked"/> workers will go to to 'garrison'. Worker's will go to this
        ///  location using e.g. <see cref="Job_MoveToLocation"/> when they don't have anything to do.
        /// </summary>
        [JsonIgnore]
        public Vector3d? GarrisonLocationWater { get; private set; }

        /// <summary>
        /// The location that any <see cref="ILandLocked"/> workers will go to to 'garrison'. Worker's will go to this
        ///  location using e.g. <see cref="Job_MoveToLocation"/> when they don't have anything to do.
        /// </summary>
        [JsonIgnore]
        public Vector2d? GarrisonLocationLand2D { get; private set; }
        /// <summary>
        /// The location that any <see cref="ILandLocked"/> workers will go to to 'garrison'. Worker's will go to this
        ///  location using e.g. <see cref="Job_MoveToLocation"/> when they don't have anything to do.
        /// </summary>
        [JsonIgnore]
        public Vector3d? GarrisonLocationLand { get; private set; }

        #endregion

        #region Neighbours

        [JsonIgnore]
        public Tile NeighbourUp { get; private set; }
        [JsonIgnore]
        public Tile NeighbourRight { get; private set; }
        [JsonIgnore]
        public Tile NeighbourLeft { get; private set; }
        [JsonIgnore]
        public Tile NeighbourDown { get; private set; }

        [JsonIgnore]
        public IReadOnlyList<Tile> Neighbours { get; private set; }

        #endregion

        #region Owners

        [JsonIgnore]
        public Team CurrentOwner { get; private set; }
        [JsonIgnore]
        public Team HistoricOwner { get; private set; }

        /// <summary>
        /// Returns <see langword="true"/> if the current owner of this tile is the same as the last owner of this tile.
        /// </summary>
        [JsonIgnore]
        public bool OwnedByHistoricOwner => HistoricOwner != null && HistoricOwner == CurrentOwner;

        #endregion

        /// <summary>
        /// Our X index in the tile array
        /// </summary>
        [JsonProperty]
        public int IndexX { get; private set; }
        /// <summary>
        /// Out Y index in the tile array
        /// </summary>
        [JsonProperty]
        public int IndexY { get; private set; }

        [JsonIgnore]
        public List<ResourceZone> ResourceZones { get; } = new List<ResourceZone>();

        [JsonIgnore]
        public List<ResourceDump> ResourceDump { get; } = new List<ResourceDump>();

        // not saved
        [JsonIgnore]
        public List<Worker> Workers { get; } = new List<Worker>();

        [JsonIgnore]
        public List<Worker> RecentWorkers { get; } = new List<Worker>();

        public Tile(int ix, int iy, double width, double height, double x, double y)
        {
            IndexX = ix;
            IndexY = iy;
            Width = width;
            Height = height;

            TileStart = new Vector2d(x, y);
            TileEnd = new Vector2d(x + width, y + height);
        }

        [JsonIgnore]
        public Vector2i Index => new Vector2i(IndexX, IndexY);

        public static implicit operator Vector2i(Tile t)
        {
#pragma warning disable RefactoringEssentials // Convert to 'Index'
            return t.Index;
#pragma warning restore RefactoringEssentials // Convert to 'Index'
        }

        // ==========Logic/moving objects around==========

        /// <summary>
        /// Returns <see langword="true"/> if the position given is within the bounds of this tile.
        /// </summary>
        /// <param name="p">Position to check.</param>
        public bool IsPositionOnTile(Vector3d p)
        {
            // Both bounds are inclusive, so a point exactly on a shared edge counts as on this
            // tile and on its neighbour.
            return !(p.x < TileStart.x || p.z < TileStart.y) && !(p.x > TileEnd.x || p.z > TileEnd.y);
        }

        /// <summary>
        /// Sets our neighbours.
        /// </summary>
        /// <param name="tiles">The 2 dimensional tile array to find our neighbours from.</param>
        public void SetNeighbours(Tile[,] tiles)
        {
            // Edge tiles get fewer than four entries. The list is always ordered left, down,
            // right, up, skipping any side that falls outside the array.
            var neighbours = new List<Tile>();
            if (IndexX - 1 >= 0)
            {
                NeighbourLeft = tiles[IndexX - 1, IndexY];
                neighbours.Add(NeighbourLeft);
            }

            if (IndexY - 1 >= 0)
            {
                // "Down" is the lower Y index, and TileStart is documented as the top-left. That
                // ties the Y index to the Z axis and not to screen direction.
                NeighbourDown = tiles[IndexX, IndexY - 1];
                neighbours.Add(NeighbourDown);
            }

            // GetLength(0) is the X extent and GetLength(1) the Y extent, so the array must be
            // indexed [x, y].
            if (IndexX + 1 < tiles.GetLength(0))
            {
                NeighbourRight = tiles[IndexX + 1, IndexY];
                neighbours.Add(NeighbourRight);
            }

            if (IndexY + 1 < tiles.GetLength(1))
            {
                NeighbourUp = tiles[IndexX, IndexY + 1];
                neighbours.Add(NeighbourUp);
            }

            // Neighbours stays null until this is called, so callers must run SetNeighbours over
            // the whole grid before reading it.
            Neighbours = neighbours.AsReadOnly();
        }

        /// <summary>
        /// Returns <see langword="true"/> if the given tile is a neighbour of this one.
        /// </summary>
        /// <param name="other">Tile to check.</param>
        public bool IsNeighbour(Tile other)
        {
            // The == operator on Tile compares indices, not references. A tile from another grid
            // with the same indices also matches.
            if (other == null)
                return false;
            // Only the four orthogonal tiles count. Diagonals are never neighbours.
            return other == NeighbourLeft || other == NeighbourDown || other == NeighbourRight || other == NeighbourUp;
        }
        /// <summary>
        /// Determines if the given <see cref="Team"/> <see cref="ObjectId"/> own's this tile or not.
        /// </summary>
        public bool IsOwnedBy(ObjectId team)
        {
            // A null team, or an unowned tile, always gives false, even though both are "nothing".
            return team != null && CurrentOwner != null && team == CurrentOwner.Id;
        }

        /// <summary>
        /// Determines if the given <see cref="Team"/> owns this tile or not.
        /// </summary>
        public bool IsOwnedBy(Team team)
        {
            // Goes through the overloaded ==, so a different Team instance only matches if Team's
            // own equality says so.
            return team != null && team == CurrentOwner;
        }

        /// <summary>
        /// Returns <see langword="true"/> if no one owns this tile.
        /// </summary>
        [JsonIgnore]
        public bool IsFree => CurrentOwner == null;

        /// <summary>
        /// Clears all workers, setting the list to zero.
        /// </summary>
        public void ClearWorkers()
        {
            Workers.Clear();
        }

        public void ClearRecentWorkers()
        {
            RecentWorkers.Clear();
        }

        /// <summary>
        /// Adds a <see cref="Worker"/> to the list of that tile.
        /// </summary>
        /// <param name="worker">Worker to add.</param>
        /// <returns>The worker added (the same one you input).</returns>
        public Worker AddWorker(Worker worker)
        {
            Workers.Add(worker);
            return worker;
        }

        /// <summary>
        /// Adds the given worker to this tiles recent workers count.
        /// </summary>
        /// <param name="worker">Worker to add.</param>
        /// <returns>The worker added, for chaining purposes.</returns>
        public Worker AddRecentWorker(Worker worker)
        {
            RecentWorkers.Add(worker);
            return worker;
        }
        /// <summary>
        /// Adds a <see cref="ResourceZone"/> to the current tile.
        /// </summary>
        /// <param name="rz">ResourceZone to add.</param>
        /// <returns>The ResourceZone added, for chaining purposes.</returns>
        public ResourceZone AddResourceZone(ResourceZone rz)
        {
            if (!ResourceZones.Contains(rz))
            {
                ResourceZones.Add(rz);
            }
            return rz;
        }

        public void RemoveResourceZone(ResourceZone rz)
        {
            ResourceZones.Remove(rz);
        }
        /// <summary>
        /// Adds a <see cref="ResourceDump"/> to the given tile.
        /// </summary>
        /// <param name="rd">Resource dump to add.</param>
        /// <returns>The resource dump added, for chaining purposes.</returns>
        public ResourceDump AddResourceDump(ResourceDump rd)
        {
            ResourceDump.Add(rd);
            return rd;
        }

        public void RemoveResourceDump(ResourceDump rd)
        {
            ResourceDump.Remove(rd);
        }

        /// <summary>
        /// Sets the team that owns this tile.
        /// </summary>
        /// <param name="newOwner">Team to set as the new owner.</param>
        public void SetOwner(Team newOwner)
        {
            this.CurrentOwner = newOwner;
        }

        /// <summary>
        /// Sets the historic owner of this tile.
        /// </summary>
        /// <param name="historicOwner">Team to set as the old historic owner.</param>
        public void SetHistoricOwner(Team historicOwner)
        {
            HistoricOwner = historicOwner;
        }

        /// <summary>
        /// Sets the rally 'points' for this tile.
        /// </summary>
        /// <param name="location">Location of any <see cref="IAirLocked"/> workers that enter here (basically all
        ///  workers).</param>
        public void SetGarrisonLocations(Vector3d location, Vector3d? landLocation)
        {
            GarrisonLocationAir = location;
            GarrisonLocationAir2D = new Vector2d(location.x, location.z);
            // Water is only set when the air point sits at height 0. Otherwise any earlier water
            // location is left as it was, not cleared.
            if (location.y == 0)
            {
                GarrisonLocationWater = GarrisonLocationAir;
                GarrisonLocationWater2D = GarrisonLocationAir2D;
            }
            // A null land location likewise keeps the previous land value instead of wiping it.
            if (landLocation != null)
            {
                GarrisonLocationLand = landLocation;
                // Y is dropped. The 2D forms hold world X and Z, matching TileStart's use of y for
                // Z.
                GarrisonLocationLand2D = new Vector2d(landLocation.Value.x, landLocation.Value.z); ;
            }
        }

        public override string ToString()
        {
            return $"({IndexX}, {IndexY})";
        }

        public Vector3d GetPosition(TravelModes travelMode)
        {
            switch (travelMode)
            {
                case TravelModes.Land:
                    // When there is no land or water rally point, this falls back to the air
                    // point, so it never returns null.
                    return GarrisonLocationLand ?? GarrisonLocationAir;
                case TravelModes.Water:
                    return GarrisonLocationWater ?? GarrisonLocationAir;
                default:
                    return GarrisonLocationAir;
            }
        }


        /// <summary>
        /// A (hopefully) better name for the location of where to garrison a <see cref="worker"/>.
        /// <para>This returns the correct value based off of the two tile pathing calculations done.</para>
        /// </summary>
        /// <param name="worker">Worker to get the garrison location for.</param>
        /// <returns>A vector to the tiles garrison location.</returns>
        public Vector3d GetGarrisonLocation(IWorkerMovement worker)
        {
            // Land-locked is checked first, so a worker flagged as both land- and water-locked
            // uses the land point.
            if (worker.LandLocked)
                return GarrisonLocationLand ?? GarrisonLocationAir;
            if (worker.WaterLocked)
                return GarrisonLocationWater ?? GarrisonLocationAir;
            return GarrisonLocationAir;
        }

        /// <summary>
        /// Returns <see langword="true"/> if the given worker is within range of the garrison location.
        /// </summary>
        /// <param name="worker">Worker to check.</param>
        /// <param name="range">Euclidian XZ range from the workers location.</param>
        public bool IsWorkerCloseToGarrisonLocation(Worker worker, double range = 1500)
        {
            // Only X and Z are compared, so height differences are ignored.
            var diff = GetGarrisonLocation(worker) - worker.Position;
            // The squared distance is compared with range squared to avoid a square root. With the
            // default of 1500 the limit is 2,250,000. The comparison is strict, so exactly 1500
            // away does not count as close.
            return diff.x * diff.x + diff.z * diff.z < range * range;
        }

        /// <summary>
        /// Return's <see langword="true"/> if the <paramref name="other"/> <see cref="Tile"/> is tthe same as
        ///  this one.
        /// </summary>
        /// <param name="other">Tile to determine the equality of.</param>
        public bool Equals(Tile other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Equality is by grid index only. Width, height and position are not compared, so
            // tiles from different grids with the same indices are equal.
            return IndexX == other.IndexX && IndexY == other.IndexY;
        }

        /// <summary>
        /// Determines if the <paramref name="obj"/> object is the same as this one.
        /// </summary>
        /// <param name="obj">Object to check.</param>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Exact type match is required, so an instance of a derived type never equals a base
            // Tile.
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((Tile) obj);
        }

        /// <summary>
        /// Returns hash code of this tile.
        /// </summary>
        public override int GetHashCode()
        {
            // Stays consistent with Equals because both use only IndexX and IndexY. For example,
            // (1, 2) gives 397 ^ 2 = 399.
            return IndexX * 397 ^ IndexY;
        }

        /// <summary>
        /// Returns result of <see cref="Equals(object,object)"/> on left and right tile (so, true if they're the
        ///  same). 
        /// </summary>
        public static bool operator ==(Tile left, Tile right)
        {
            // Uses object.Equals, which handles nulls first and then calls the override, so
            // comparing with null is safe here and does not recurse.
            return Equals(left, right);
        }

        /// <summary>
        /// Returns the inverse of the result of <see cref="Equals(object,object)"/> on left and right tile.
        /// </summary>
        public static bool operator !=(Tile left, Tile right)
        {
            return !Equals(left, right);
        }




        #region Saving and loading

        public void SetNewReferences(IEnumerable<Team> teams)
        {
            if (CurrentOwner != null)
            {
                // Rebinds the owner to the matching instance by Id. If no team matches, the owner
                // becomes null and the tile reads as free. HistoricOwner is not rebound here.
                CurrentOwner = teams.FirstOrDefault(t => t.Id == CurrentOwner.Id);
            }
        }

        #endregion
        #region Wiping

        /// <summary>
        /// Clears lists that aren't worth saving (resource zones and resource dumps).
        /// </summary>
        public void WipeAnythingWeDontWant()
        {
            // Workers and RecentWorkers are left untouched by this wipe.
            ResourceZones.Clear();
            ResourceDump.Clear();
        }

        #endregion

        

        #region Implemented interface

        // IPathfindingSection
        Vector3d IPathfindingSection.AirLocation => GarrisonLocationAir;
        Vector3d? IPathfindingSection.WaterLocation => GarrisonLocationWater;
        Vector3d? IPathfindingSection.LandLocation => GarrisonLocationLand;
        // IPathfindingSection
        Tile IPathfindingSection.Tile => this;


        public MoveOrder GetMoveOrder(Worker worker, double allowableRepositionRange)
        {
            // The worker is passed as the travel-mode argument of GetPosition, relying on whatever
            // conversion that argument type provides.
            return new MoveOrder(worker, GetPosition(worker), allowableRepositionRange, GetSourceIdentifier());
        }
        
        public long GetSourceIdentifier()
        {
            // IndexX sits in the low 16 bits and IndexY above them, in the upper 32 bits. For
            // example, (1, 2) gives (1 + (2 << 16)) << 32, plus 2.
            return ((long) (IndexX + (IndexY << 16)) << 32) + (long)OrderSourceIdentifierConstants.Tile;
        }

        private TileLink _link = null;
        public TileLink GetLink()
        {
            // Created lazily on first request and reused afterwards, so every caller gets the same
            // TileLink for this tile.
            if(_link == null) _link = new TileLink(this);
            return _link;
        }
        #endregion
    }
}
