using System;

namespace SeltaVel.Pathfinding.Internal
{
    /// <summary>
    /// Search state per section: its status and the node that opened it. Each entry carries the
    /// generation in which it was written, and <see cref="Next"/> starts a new generation, so an
    /// entry from an earlier search reads as <see cref="NodeStatus.Unvisited"/> without the arrays
    /// being cleared.
    /// </summary>
    /// <typeparam name="T">Node type</typeparam>
    public class NodesAndStatusArray<T>
    {
        private readonly T[,] _nodes;
        private readonly NodeStatus[,] _statuses;
        private readonly int[,] _generations;
        /// <summary>
        /// Starts at 1 so the zeroed arrays read as unvisited
        /// </summary>
        private int _generation = 1;

        /// <param name="width">Number of sections along x</param>
        /// <param name="height">Number of sections along y</param>
        public NodesAndStatusArray(int width, int height)
        {
            _nodes = new T[width, height];
            _statuses = new NodeStatus[width, height];
            _generations = new int[width, height];
        }

        /// <summary>
        /// Starts a new search: every section reads as unvisited again
        /// </summary>
        public void Next()
        {
            if (_generation == int.MaxValue)
            {
                // Once in 2^31 searches the stamps are wiped, so an old stamp can never match a
                // reused generation number.
                Array.Clear(_generations, 0, _generations.Length);
                Array.Clear(_nodes, 0, _nodes.Length);
                _generation = 0;
            }
            _generation++;
        }

        /// <summary>
        /// Status of a section in the current search
        /// </summary>
        public NodeStatus GetStatus(int ix, int iy)
        {
            if (_generations[ix, iy] != _generation)
                return NodeStatus.Unvisited;
            return _statuses[ix, iy];
        }

        /// <summary>
        /// The node stored for a section; meaningful only while its status is not unvisited
        /// </summary>
        public T GetNode(int ix, int iy)
        {
            return _nodes[ix, iy];
        }

        /// <summary>
        /// Marks a section open in the current search and stores its node
        /// </summary>
        public void SetOpen(int ix, int iy, T node)
        {
            _nodes[ix, iy] = node;
            _statuses[ix, iy] = NodeStatus.Open;
            _generations[ix, iy] = _generation;
        }

        /// <summary>
        /// Marks a section closed in the current search; its stored node is kept
        /// </summary>
        public void SetClosed(int ix, int iy)
        {
            _statuses[ix, iy] = NodeStatus.Closed;
            _generations[ix, iy] = _generation;
        }
    }
}
