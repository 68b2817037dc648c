/*
 * Pairs a tile's grid coordinates with a distance, as stored in
 * PathfindingConnection.TilesIntersected.
 */
using SeltaVel.Core.Types;

namespace SeltaVel.StrategicAi.AIWorld.Pathfinding
{
	public struct TileDistancePair
    {
        public Vector2i                     Tile;
        public double                       Distance;
    }
}
