/*
 * Pathfinding section that uses one location for air, water and land travel alike, so GetPosition
 * returns the same point for every travel mode. It turns itself into move orders for workers and
 * tags each order with a source identifier. That identifier packs the section's grid index
 * together with the PathfindingSection kind, so orders from different sections can be told apart.
 */
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.Jobs.Utils;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.AIWorld.Pathfinding
{
	public class TerrainSection : IPathfindingSection
    {
        public TerrainSection(Vector3d location, Tile tile, int indexX, int indexY)
        {
            this.AirLocation = location;
            this.Tile        = tile;
            this.IndexX      = indexX;
            this.IndexY      = indexY;
        }


        public Vector3d   AirLocation  {get;}
        /// <summary>
        /// Both nullable positions mirror AirLocation, so they are never null for this type.
        /// </summary>
        public Vector3d?  WaterLocation => AirLocation;
        public Vector3d?  LandLocation => AirLocation;

        public Tile       Tile         {get;}
        public int        IndexX       {get;}
        public int        IndexY       {get;}
        public Vector2i   Index        => new Vector2i(IndexX, IndexY);

        public Vector3d GetPosition(TravelModes travelMode)
        {
            switch (travelMode)
            {
                case TravelModes.Land:
                    return LandLocation ?? AirLocation;

                case TravelModes.Water:
                    return WaterLocation ?? AirLocation;

                default:
                    return AirLocation;
            }
        }

        public MoveOrder GetMoveOrder(Worker worker, double allowableRepositionRange)
        {
            // The caller's reposition range is passed through unchanged, and the order is tagged
            // with this section's identifier.
            return new MoveOrder(worker, GetPosition(worker), allowableRepositionRange, GetSourceIdentifier());
        }

        public long GetSourceIdentifier()
        {
            // The grid index is packed into the high 32 bits and the source kind into the low
            // bits. For index (3, 2): 3 + (2 << 16) = 131075, shifted left by 32, plus 1. Sections
            // get distinct values while IndexX stays within 0 to 65535.
            return (((long)(this.IndexX + (this.IndexY << 16))) << 32) + (long)OrderSourceIdentifierConstants.PathfindingSection;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", IndexX, IndexY);
        }
    }
}
