using System;
using System.Collections.Generic;

namespace SeltaVel.SortingHelpers
{
    /// <summary>
    /// The open list of an A* search: a binary min-heap on TotalEstimateToComplete. Each node
    /// remembers its heap slot, so a node can be taken out of the middle when a cheaper route to
    /// it is found (remove, then add again with the new cost).
    /// </summary>
    /// <typeparam name="TNode">Node type</typeparam>
    /// <typeparam name="TCost">Cost type</typeparam>
    public class OpenNodeList<TNode, TCost>
        where TNode : class, IOpenListNode<TCost>
        where TCost : IComparable<TCost>
    {
        private readonly List<TNode> _heap = new List<TNode>();

        /// <summary>
        /// Number of nodes in the list
        /// </summary>
        public int Count => _heap.Count;

        /// <summary>
        /// Empties the list for a new search
        /// </summary>
        public void Reset()
        {
            foreach (TNode node in _heap)
                node.OpenListIndex = -1;
            _heap.Clear();
        }

        /// <summary>
        /// Adds a node, ordered by its current TotalEstimateToComplete. The node must not be in
        /// the list already.
        /// </summary>
        /// <param name="node">Node to add</param>
        public void AddNewOpenNode(TNode node)
        {
            _heap.Add(node);
            node.OpenListIndex = _heap.Count - 1;
            SiftUp(_heap.Count - 1);
        }

        /// <summary>
        /// Takes the node with the lowest TotalEstimateToComplete out of the list
        /// </summary>
        /// <param name="node">The node, or null if the list is empty</param>
        /// <returns>False if the list was empty</returns>
        public bool PopBest(out TNode node)
        {
            if (_heap.Count == 0)
            {
                node = null;
                return false;
            }
            node = _heap[0];
            RemoveAt(0);
            return true;
        }

        /// <summary>
        /// Takes a node out of the list; does nothing if the node is not in it
        /// </summary>
        /// <param name="node">Node to remove</param>
        public void RemoveNode(TNode node)
        {
            int index = node.OpenListIndex;
            if (index < 0 || index >= _heap.Count || !ReferenceEquals(_heap[index], node))
                return;
            RemoveAt(index);
        }

        private void RemoveAt(int index)
        {
            TNode removed = _heap[index];
            int last = _heap.Count - 1;
            if (index != last)
            {
                // The last node fills the hole and then moves up or down to where it belongs.
                Place(_heap[last], index);
                _heap.RemoveAt(last);
                if (!SiftUp(index))
                    SiftDown(index);
            }
            else
            {
                _heap.RemoveAt(last);
            }
            removed.OpenListIndex = -1;
        }

        /// <returns>True if the node moved</returns>
        private bool SiftUp(int index)
        {
            TNode node = _heap[index];
            int start = index;
            while (index > 0)
            {
                int parent = (index - 1) / 2;
                // Only a strictly lower cost moves up, so equal costs do not swap.
                if (node.TotalEstimateToComplete.CompareTo(_heap[parent].TotalEstimateToComplete) >= 0)
                    break;
                Place(_heap[parent], index);
                index = parent;
            }
            Place(node, index);
            return index != start;
        }

        private void SiftDown(int index)
        {
            TNode node = _heap[index];
            int count = _heap.Count;
            while (true)
            {
                int child = index * 2 + 1;
                if (child >= count)
                    break;
                if (child + 1 < count && _heap[child + 1].TotalEstimateToComplete.CompareTo(_heap[child].TotalEstimateToComplete) < 0)
                    child++;
                if (_heap[child].TotalEstimateToComplete.CompareTo(node.TotalEstimateToComplete) >= 0)
                    break;
                Place(_heap[child], index);
                index = child;
            }
            Place(node, index);
        }

        private void Place(TNode node, int index)
        {
            _heap[index] = node;
            node.OpenListIndex = index;
        }
    }
}
