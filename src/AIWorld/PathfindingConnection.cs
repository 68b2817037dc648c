/*
 * Link to a pathfinding node, with its distance and each tile the link crosses paired with a
 * distance of its own.
 */
using SeltaVel.StrategicAi.AIWorld.Pathfinding;

namespace SeltaVel.StrategicAi.AIWorld
{
	public struct PathfindingConnection
    {
        public PathFindNode                 Node;
        public double                       Distance;
        public TileDistancePair[]           TilesIntersected;
    }
}
