namespace SeltaVel.Pathfinding.Internal
{
    /// <summary>
    /// Where a section stands in the current search
    /// </summary>
    public enum NodeStatus
    {
        /// <summary>
        /// Not reached yet by this search
        /// </summary>
        Unvisited = 0,
        /// <summary>
        /// Reached and waiting in the open list
        /// </summary>
        Open,
        /// <summary>
        /// Expanded; its best route is known
        /// </summary>
        Closed
    }
}
