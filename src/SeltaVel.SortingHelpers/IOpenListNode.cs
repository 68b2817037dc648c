namespace SeltaVel.SortingHelpers
{
    /// <summary>
    /// What <see cref="OpenNodeList{TNode, TCost}"/> needs from a node: the cost it is ordered by,
    /// and a slot where the list keeps the node's heap position.
    /// </summary>
    /// <typeparam name="TCost">Cost type</typeparam>
    public interface IOpenListNode<TCost>
    {
        /// <summary>
        /// The node with the lowest value is popped first
        /// </summary>
        TCost TotalEstimateToComplete { get; }
        /// <summary>
        /// Owned by the open list: the node's slot in its heap, -1 when not in the list
        /// </summary>
        int OpenListIndex { get; set; }
    }
}
