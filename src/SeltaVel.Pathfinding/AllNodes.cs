using System;
using System.Collections.Generic;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.Pathfinding
{
    /// <summary>
    /// All node graphs the game has registered, one per travel mode and altitude.
    /// </summary>
    public class AllNodes
    {
        private readonly IWorldForPathfinder _world;
        /// <summary>
        /// Graphs per travel mode, sorted by altitude
        /// </summary>
        private readonly Dictionary<TravelModes, SortedList<double, AllNodesForAltitude>> _nodes = new Dictionary<TravelModes, SortedList<double, AllNodesForAltitude>>();

        /// <param name="world">The world whose pathfinding sections the nodes stand for</param>
        public AllNodes(IWorldForPathfinder world)
        {
            _world = world;
        }

        /// <summary>
        /// Builds the node graph for a travel mode and altitude from the game's connection grid,
        /// replacing any graph registered before for the same pair.
        /// </summary>
        /// <param name="connections">Per section [ix, iy], its connections to other sections</param>
        /// <param name="travelMode">Travel mode the grid is for</param>
        /// <param name="altitude">Altitude the grid is for</param>
        public void AddNodes(PathfindingConnectionSerializable[,][] connections, TravelModes travelMode, double altitude)
        {
            if (!_nodes.TryGetValue(travelMode, out SortedList<double, AllNodesForAltitude> byAltitude))
            {
                byAltitude = new SortedList<double, AllNodesForAltitude>();
                _nodes.Add(travelMode, byAltitude);
            }
            byAltitude[altitude] = new AllNodesForAltitude(_world, connections, travelMode);
        }

        /// <summary>
        /// Forgets every registered graph
        /// </summary>
        public void ClearAllNodes()
        {
            _nodes.Clear();
        }

        /// <summary>
        /// Returns the graph for a travel mode at the highest registered altitude not above the
        /// one asked for; if every registered altitude is higher, the lowest one is used.
        /// </summary>
        /// <param name="travelMode">Travel mode</param>
        /// <param name="altitude">Highest altitude the mover can use</param>
        public AllNodesForAltitude GetNodes(TravelModes travelMode, double altitude)
        {
            if (!_nodes.TryGetValue(travelMode, out SortedList<double, AllNodesForAltitude> byAltitude) || byAltitude.Count == 0)
                throw new InvalidOperationException($"No pathfinding nodes were added for travel mode {travelMode}");

            AllNodesForAltitude result = byAltitude.Values[0];
            for (int i = 1; i < byAltitude.Count && byAltitude.Keys[i] <= altitude; i++)
                result = byAltitude.Values[i];
            return result;
        }
    }
}
