using SeltaVel.Core.Types;
using SeltaVel.SortingHelpers;
using SeltaVel.StrategicAi.Tiles;

namespace SeltaVel.StrategicAi.AIWorld.Pathfinding
{
    /// <summary>
    /// A* node for one pathfinding section in one travel mode and altitude. The node objects are
    /// made once when the connection grid is registered and reused by every search; the search
    /// fields are overwritten whenever a search opens the node.
    /// </summary>
    public class PathFindNode : IOpenListNode<double>
    {
        /// <summary>
        /// The pathfinding section this node stands for
        /// </summary>
        public IPathfindingSection Section { get; }
        /// <summary>
        /// The tile that owns the section
        /// </summary>
        public Tile Tile { get; }
        /// <summary>
        /// Ground-plane position of the section for the node's travel mode (x, and world z in y)
        /// </summary>
        public Vector2d Position { get; }
        /// <summary>
        /// Links to the neighbouring nodes; empty when the section cannot be used in this travel mode
        /// </summary>
        public PathfindingConnection[] Connections { get; set; }

        // Search state, valid only for the search that last opened this node

        /// <summary>
        /// Cost from the start, distance plus tile costs
        /// </summary>
        public double TotalCostSoFar { get; set; }
        /// <summary>
        /// Plain distance from the start
        /// </summary>
        public double TotalLengthSoFar { get; set; }
        /// <summary>
        /// Estimated cost from here to the goal
        /// </summary>
        public double Heuristic { get; set; }
        /// <summary>
        /// TotalCostSoFar plus Heuristic; the open list pops the lowest
        /// </summary>
        public double TotalEstimateToComplete { get; set; }
        /// <summary>
        /// Links followed from the start node
        /// </summary>
        public int StepsInChain { get; set; }
        /// <summary>
        /// The node this one was reached from, null for a start node
        /// </summary>
        public PathFindNode Parent { get; set; }
        /// <summary>
        /// The connection from Parent to this node
        /// </summary>
        public PathfindingConnection ConnectionUsed { get; set; }
        /// <summary>
        /// Slot in the open list's heap, -1 when not in it
        /// </summary>
        public int OpenListIndex { get; set; } = -1;

        /// <param name="section">The pathfinding section</param>
        /// <param name="position">Ground-plane position of the section for the travel mode</param>
        public PathFindNode(IPathfindingSection section, Vector2d position)
        {
            Section = section;
            Tile = section.Tile;
            Position = position;
            Connections = new PathfindingConnection[0];
        }

        public override string ToString()
        {
            return $"Node {Section}";
        }
    }
}
