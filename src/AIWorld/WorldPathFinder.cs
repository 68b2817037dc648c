using SeltaVel.Core;
using SeltaVel.Core.Types;
using SeltaVel.Pathfinding;
using SeltaVel.Pathfinding.Internal;
using SeltaVel.SortingHelpers;
using SeltaVel.StrategicAi.AIWorld.Pathfinding;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SeltaVel.StrategicAi.AIWorld
{
    /// <summary>
    /// This is the Object that handles pre and post processing of unit movement
    /// </summary>
    public class WorldPathFinder
    {
        //References
        private IWorldForPathfinder _world;
        /// <summary>
        /// Search state is one node and one status per pathfinding section, not per tile.
        /// </summary>
        private NodesAndStatusArray<PathFindNode> _status;
        private OpenNodeList<PathFindNode, double> _open;
        private AllNodes _allNodes;

        private Func<Vector3d, bool> _isReachableFromWaterFunc;
        private Func<Vector3d, bool> _isReachableFromLandFunc;
        private IWorkerMovement _worker;

        private PathFindNode _goal;
        private Vector2d _goalPosition;
        /// <summary>
        /// Map of the tile costs
        /// </summary>
        private ITileCostCalc _tileCost;
        private Tile _startTile;

        private double _startDistance;
        private double _startCost;

        private double _endDistance;
        private double _endCost;

        /// <summary>
        /// Fallback map of all-zero costs, used when no cost object is given; it is indexed [x, y]
        /// by tile index.
        /// </summary>
        private double[,] _tileCostArray;

        private Stopwatch _sw = new Stopwatch();

        /// <summary>
        /// The path section size
        /// </summary>
        public double PathSectionSize { get; private set; }
        /// <summary>
        /// Creates the path finder
        /// </summary>
        /// <param name="world">the world</param>
        public WorldPathFinder(IWorldForPathfinder world, Func<Vector3d, bool> isReachableFromWaterFunc, Func<Vector3d, bool> isReachableFromLandFunc)
        {
            _world = world;
            _status = new NodesAndStatusArray<PathFindNode>(world.HorizontalPathfindingSections, world.VerticalPathfindingSections);
            _open = new OpenNodeList<PathFindNode, double>();
            _allNodes = new AllNodes(world);
            
            _isReachableFromWaterFunc = isReachableFromWaterFunc;
            _isReachableFromLandFunc = isReachableFromLandFunc;
            PathSectionSize = world.PathSectionSize;

            // Sized as HorizontalTiles by VerticalTiles, so it is indexed [x, y]; a cost object
            // must return an array of the same shape.
            _tileCostArray = new double[_world.HorizontalTiles, _world.VerticalTiles];
        }

        /// <summary>
        /// Registers a pathfindingConnections array
        /// </summary>
        /// <param name="connections">Pathfinding connections</param>
        /// <param name="travelMode">Type of traval mode</param>
        /// <param name="altitude">Altitude</param>
        public void AddNodesForAltitude(PathfindingConnectionSerializable[,][] connections, TravelModes travelMode, double altitude)
        {
            _allNodes.AddNodes(connections, travelMode, altitude);
        }
        /// <summary>
        /// Clears all nodes
        /// </summary>
        public void ClearAllNodes()
        {
            _allNodes.ClearAllNodes();
        }
        /// <summary>
        /// Returns true if position is reachable from water
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool IsPositionReachableFromWater(Vector3d position)
        {
            return _isReachableFromWaterFunc(position);
        }
        /// <summary>
        /// Returns true if position is reachable from water
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool IsPositionReachableFromWater(IWorkerMovement target)
        {
            return IsPositionReachableFromWater(target.Position);
        }
        /// <summary>
        /// Returns true if position is reachable from land
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool IsPositionReachableFromLand(Vector3d position)
        {
            return _isReachableFromLandFunc(position);
        }
        /// <summary>
        /// Returns true if position is reachable from land
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool IsPositionReachableFromLand(IWorkerMovement target)
        {
            return IsPositionReachableFromLand(target.Position);
        }
        /// <summary>
        /// Returns true if position is reachable by worker
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool IsPositionReachable(IWorkerMovement worker, Vector3d position)
        {
            // A worker is blocked only when it is not amphibious and neither its water nor its
            // land ability reaches the position; any single working mode makes it reachable.
            return !(!worker.LandAndWaterBorne && (!worker.Waterborne || !IsPositionReachableFromWater(position)) && (!worker.Landborne || !IsPositionReachableFromLand(position)));
        }
        /// <summary>
        /// Returns true if position is reachable by worker
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool IsPositionReachable(IWorkerMovement worker, IWorkerMovement target)
        {
            return IsPositionReachable(worker, target.Position);
        }
        /// <summary>
        /// Check if this worker can connect between tile1 and tile 2
        /// </summary>
        /// <param name="worker">Worker to check</param>
        /// <param name="tile1">Tile 1</param>
        /// <param name="tile2">Tile 2</param>
        /// <param name="distance">The distance between the tiles</param>
        /// <returns></returns>
        public bool AreTilesConnected(IWorkerMovement worker, Tile tile1, Tile tile2, out double distance)
        {
            // Altitude matters only for TravelModes.All, which uses the worker's flight ceiling;
            // other modes look up ground level, 0.
            return AreTilesConnected(worker.MainTravelMode, worker.MainTravelMode == TravelModes.All ? worker.MaxFlightAltitude : 0.0f, tile1, tile2, out distance);
        }
        /// <summary>
        /// Check if this traval mode can connect between tile1 and tile 2
        /// </summary>
        /// <param name="travelMode">Travel mode to check</param>
        /// <param name="altitude"></param>
        /// <param name="tile1">Tile 1</param>
        /// <param name="tile2">Tile 2</param>
        /// <param name="distance">The distance between the tiles</param>
        /// <returns></returns>
        public bool AreTilesConnected(TravelModes travelMode, double altitude, Tile tile1, Tile tile2, out double distance)
        {
            // The same tile counts as connected with distance 0 without looking at the node graph.
            if (tile1 == tile2)
            {
                distance = 0.0;
                return true;
            }
            AllNodesForAltitude nodes = _allNodes.GetNodes(travelMode, altitude);
            PathFindNode source = nodes.GetNodeForTile(tile1);
            // Only direct neighbours are checked, so tiles two sections apart return false with
            // infinite distance.
            foreach (PathfindingConnection connection in source.Connections)
            {
                if (connection.Node.Tile == tile2)
                {
                    distance = connection.Distance;
                    return true;
                }
            }
            distance = double.PositiveInfinity;
            return false;
        }
        /// <summary>
        /// Converts a position to a pathfinding section and returns it
        /// </summary>
        /// <param name="position">the position</param>
        /// <returns>the section</returns>
        public IPathfindingSection GetSection(Vector3d position)
        {
            return _world.GetPathfindingSection(position);
        }
        /// <summary>
        /// Gets a tile from a position and returns it
        /// </summary>
        /// <param name="position">the position</param>
        /// <returns>the tile</returns>
        public Tile GetTile(Vector3d position)
        {
            return _world.GetTile(position);
        }
        /// <summary>
        /// Gets the pathfinder ready to run from start to end 
        /// </summary>
        /// <param name="start">the starting tile</param>
        /// <param name="end">the ending tile</param>
        /// <param name="worker">the worker</param>
        /// <param name="tileCost">the tile cost object</param>
        public void SetupPathFinder(Tile start, Tile end, IWorkerMovement worker, ITileCostCalc tileCost = null)
        {
            SetupPathFinder(start.GetGarrisonLocation(worker), end.GetGarrisonLocation(worker), worker, tileCost);
        }
        /// <summary>
        /// Gets the pathfinder ready to run from start to end 
        /// </summary>
        /// <param name="start">the starting position</param>
        /// <param name="end">the ending position</param>
        /// <param name="worker">the worker</param>
        /// <param name="tileCost">the tile cost object</param>
        public void SetupPathFinder(Vector3d start, Vector3d end, IWorkerMovement worker, ITileCostCalc tileCost = null)
        {
            _worker = worker;
            SetupPathFinder(start, end, worker.MainTravelMode, worker.MainTravelMode == TravelModes.All ? worker.MaxFlightAltitude : 0.0f, tileCost);
        }
        private void SetupPathFinder(Vector3d start, Vector3d end, TravelModes travelMode, double altitude, ITileCostCalc tileCost = null)
        {
            AllNodesForAltitude nodes = _allNodes.GetNodes(travelMode, altitude);
            // Start and goal positions snap to their nearest nodes; the snapping distances are
            // added back as start and end costs.
            PathFindNode startNode = nodes.GetNodeForPosition(start, travelMode, out _startDistance);
            _goal = nodes.GetNodeForPosition(end, travelMode, out _endDistance);
            _goalPosition = _goal.Position;
            // An infinite goal cost marks the goal as not yet reached; Run uses this to report
            // success.
            _goal.TotalCostSoFar = double.PositiveInfinity;
            _goal.TotalLengthSoFar = double.PositiveInfinity;
            _goal.TotalEstimateToComplete = _goal.TotalCostSoFar;
            _tileCost = tileCost;
            if (_tileCost != null)
            {
                // With no cost object the previous array is kept, but Iterate adds no tile costs
                // since _tileCost is null.
                _tileCostArray = _tileCost.GetTileCosts();
            }
            _startTile = startNode.Tile;
            // With no cost object the goal tile costs nothing, as the tiles along the way do.
            double goalTileCost = _tileCost != null ? _tileCostArray[_goal.Tile.IndexX, _goal.Tile.IndexY] : 0.0;
            _startCost = _startDistance;
            // Scales the last stretch by the goal tile's cost, e.g. an end distance of 3 on a tile
            // costing 10 gives 3 * 11 = 33.
            _endCost = _endDistance * (1 + goalTileCost);
            _open.Reset();
            // Advancing the status generation makes every section look unvisited without clearing
            // the whole array.
            _status.Next();
            AddAllStarts(startNode.Section.IndexX, startNode.Section.IndexY, nodes);
        }
        /// <summary>
        /// Runs the path finder
        /// </summary>
        /// <param name="result">The <see cref="PathFindReturn" /> that will be filled out</param>
        public void Run(PathFindReturn result)
        {
            ExecutionManager.RunningInstance.PathfindingIterations++;
            _sw.Reset();
            _sw.Start();
            // A goal with no connections cannot be reached, so the search is skipped and the
            // result fails.
            if (_goal.Connections.Length != 0)
            {
                while (Iterate())
                {
                }
            }
            bool success = !double.IsPositiveInfinity(_goal.TotalCostSoFar);
            _sw.Stop();
            ExecutionManager.RunningInstance.PathfindingIterateTicks += _sw.ElapsedTicks;
            ExecutionManager.RunningInstance.PathfindingIterateTime += _sw.ElapsedMilliseconds;
            _sw.Reset();
            _sw.Start();
            Finish(success, result);
            _sw.Stop();
            ExecutionManager.RunningInstance.PathfindingFinishTime += _sw.ElapsedMilliseconds;
        }
        /// <summary>
        /// Expands the best open node
        /// </summary>
        /// <returns>False when done</returns>
        private bool Iterate()
        {
            PathFindNode parent;
            if (_open.PopBest(out parent))
            {
                // Stops once the goal's cost is no greater than the best open node's, since no
                // open node can give a cheaper route.
                if (CheckDone(parent))
                    return false;
                foreach (PathfindingConnection connection in parent.Connections)
                {
                    IPathfindingSection pathfindingSection = connection.Node.Section;
                    int indexX = pathfindingSection.IndexX;
                    int indexY = pathfindingSection.IndexY;
                    NodeStatus status = _status.GetStatus(indexX, indexY);
                    if (status != NodeStatus.Closed)
                    {
                        double cost = connection.Distance;
                        if (_tileCost != null)
                        {
                            foreach (TileDistancePair tileDistancePair in connection.TilesIntersected)
                            {
                                Vector2i tile = tileDistancePair.Tile;
                                // Tile cost is not charged on the start tile, so leaving friendly
                                // or enemy ground at the start adds nothing.
                                if (tile != (Vector2i)_startTile)
                                {
                                    // Tile cost is weighted by the length crossed, e.g. 2.5 units
                                    // across a tile costing 10 add 25.
                                    cost += _tileCostArray[tile.x, tile.y] * tileDistancePair.Distance;
                                }
                            }
                        }

                        // Infinite tiles, or infinity multiplied by a zero length giving NaN, drop
                        // this connection entirely.
                        if (double.IsPositiveInfinity(cost) || double.IsNaN(cost))
                            continue;

                        if (status == NodeStatus.Open)
                        {
                            PathFindNode node = _status.GetNode(indexX, indexY);
                            // An open node is re-queued only for a strictly cheaper route; ties
                            // keep the first parent.
                            if (node.TotalCostSoFar > parent.TotalCostSoFar + cost)
                                AddOpen(connection.Node, indexX, indexY, cost, connection.Distance, parent, connection);
                        }
                        else
                            AddOpen(connection.Node, indexX, indexY, cost, connection.Distance, parent, connection);
                    }
                }
                AddClosed(parent);
            }
            if (_open.Count == 0)
                return false;

            return true;
        }
        private void AddOpen(PathFindNode node, int ix, int iy, double cost, double distance, PathFindNode parent, PathfindingConnection connection)
        {
            if (_status.GetStatus(ix, iy) == NodeStatus.Open)
            {
                // The old queue entry is removed first, so a section never has two entries in the
                // open list.
                _open.RemoveNode(_status.GetNode(ix, iy));
            }
            node.TotalCostSoFar = cost + parent.TotalCostSoFar;
            node.TotalLengthSoFar = distance + parent.TotalLengthSoFar;
            node.Heuristic = CalculateHeuristic(node);
            node.TotalEstimateToComplete = node.TotalCostSoFar + node.Heuristic;
            node.StepsInChain = (parent.StepsInChain + 1);
            _open.AddNewOpenNode(node);
            _status.SetOpen(ix, iy, node);
            node.Parent = parent;
            node.ConnectionUsed = connection;
        }

        private void AddAllStarts(int ix, int iy, AllNodesForAltitude allNodes)
        {
            AddStart(allNodes.GetNodeForSection(ix, iy), ix, iy);
            // The start's eight neighbouring sections are seeded too, at a large fixed penalty, so
            // a start cut off from its own node can still leave.
            for (int neighbourX = ix - 1; neighbourX <= ix + 1; ++neighbourX)
            {
                for (int neighbourY = iy - 1; neighbourY <= iy + 1; ++neighbourY)
                {
                    PathFindNode node;
                    if ((neighbourX != ix || neighbourY != iy) && allNodes.TryGetNodeForSection(neighbourX, neighbourY, out node))
                        AddStartNeighbour(node, neighbourX, neighbourY);
                }
            }
        }

        private void AddStartNeighbour(PathFindNode node, int ix, int iy)
        {
            // The penalty is ten section lengths on both cost and length, e.g. a section size of 4
            // adds 40.
            node.TotalCostSoFar = (PathSectionSize * 10.0) + _startCost;
            node.TotalLengthSoFar = (PathSectionSize * 10.0) + _startDistance;
            node.Heuristic = CalculateHeuristic(node);
            node.TotalEstimateToComplete = (node.TotalCostSoFar + node.Heuristic);
            node.StepsInChain = 0;
            _open.AddNewOpenNode(node);
            _status.SetOpen(ix, iy, node);
            node.Parent = null;
            CheckDone(node);
        }

        private void AddStart(PathFindNode node, int ix, int iy)
        {
            node.TotalCostSoFar = _startCost;
            node.TotalLengthSoFar= _startDistance;
            node.Heuristic = CalculateHeuristic(node);
            node.TotalEstimateToComplete = (node.TotalCostSoFar + node.Heuristic);
            node.StepsInChain = 0;
            _open.AddNewOpenNode(node);
            _status.SetOpen(ix, iy, node);
            node.Parent = null;
            CheckDone(node);
        }

        private void AddClosed(PathFindNode node) => _status.SetClosed(node.Section.IndexX, node.Section.IndexY);

        private double CalculateHeuristic(PathFindNode node) => Vector2d.Distance(_goalPosition, node.Position);

        /// <summary>
        /// Finished when the goal's best cost is at most this node's cost.
        /// </summary>
        private bool CheckDone(PathFindNode node) => _goal.TotalCostSoFar <= node.TotalCostSoFar;

        private void Finish(bool success, PathFindReturn result)
        {
            result.IsValid = true;
            result.Success = success;
            if (!success)
               return;
            // The end snap cost is added only here, after the search, so it never changes which
            // route is found.
            _goal.TotalCostSoFar += _endCost;
            _goal.TotalLengthSoFar += _endDistance;
            // Steps counts nodes including the start, one more than the links followed.
            int stepsInChain = _goal.StepsInChain + 1;
            result.TotalCost = _goal.TotalCostSoFar;
            result.TotalLength = _goal.TotalLengthSoFar;
            result.Steps = stepsInChain;
            result.Sections.Clear();
            result.Distances.Clear();
            for (int index = 0; index < stepsInChain; ++index)
            {
                result.Sections.Add(null);
                result.Distances.Add(0.0);
            }
            PathFindNode sectionNode = _goal;
            double totalLength = result.TotalLength;
            for (int index = 0; index < stepsInChain; ++index)
            {
                // Sections are filled backward from the goal so that index 0 ends up as the start.
                result.Sections[stepsInChain - index - 1] = sectionNode.Section;
                sectionNode = sectionNode.Parent;
                if (index < stepsInChain - 1)
                {
                    // Each distance is the length of one leg, the difference between running
                    // totals, e.g. 12 - 7 = 5.
                    result.Distances[stepsInChain - index - 1] = totalLength - sectionNode.TotalLengthSoFar;
                    totalLength = sectionNode.TotalLengthSoFar;
                }
                else
                {
                    // The first section always has distance 0.
                    result.Distances[stepsInChain - index - 1] = 0.0;
                }                
            }

            PathFindNode tileNode = _goal;
            result.IntersectedTiles.Clear();
            // The first entry is the start tile with its snapping distance; the connection tiles
            // follow from goal back to start, so only this first entry is in path order.
            result.IntersectedTiles.Add( new TileDistancePair
            {
                Tile = (Vector2i)result.Sections[0].Tile,
                Distance = _startDistance
            });

            for (int index = 0; index < stepsInChain - 1; ++index)
            {
                result.IntersectedTiles.AddRange(tileNode.ConnectionUsed.TilesIntersected);
                tileNode = tileNode.Parent;
            }
        }

        /// <summary>
        /// A class to hold the result of the pathfinding
        /// </summary>
        public class PathFindReturn : IValid
        {
            /// <summary>
            /// Are we valid?
            /// </summary>
            [JsonProperty]
            public bool IsValid { get; set; }
            /// <summary>
            /// Was it a success?
            /// </summary>
            [JsonProperty]
            public bool Success { get; set; } = false;
            /// <summary>
            /// How many steps to get there
            /// </summary>
            [JsonProperty]
            public int Steps { get; set; } = 0;
            /// <summary>
            /// The sections that make up the path
            /// </summary>
            [JsonIgnore]
            public List<IPathfindingSection> Sections { get; set; } = new List<IPathfindingSection>();
            /// <summary>
            /// The partial distances along the path
            /// </summary>
            [JsonProperty]
            public List<double> Distances { get; set; } = new List<double>();
            /// <summary>
            /// The total cost
            /// </summary>
            [JsonProperty]
            public double TotalCost { get; set; } = double.PositiveInfinity;
            /// <summary>
            /// The distance along the path
            /// </summary>
            [JsonProperty]
            public double TotalLength { get; set; } = double.PositiveInfinity;
            /// <summary>
            /// the tile intersected by the path
            /// </summary>
            [JsonProperty]
            public List<TileDistancePair> IntersectedTiles { get; } = new List<TileDistancePair>();
            /// <summary>
            /// Sections are saved as indices, since the section objects are not serialized;
            /// PostLoadInitiate rebuilds them from the indices.
            /// </summary>
            [JsonProperty]
            private List<Vector2i> _sectionIndices;
            /// <summary>
            /// Converts the sections to indices for serialization
            /// </summary>
            /// <param name="context"></param>
            [OnSerializing]
            private void OnSerializing(StreamingContext context)
            {
                _sectionIndices = new List<Vector2i>();
                // Holds one index per section, in the same order as Sections.
                _sectionIndices.Clear();
                foreach(IPathfindingSection section in Sections)
                    _sectionIndices.Add(section.Index);
            }
            /// <summary>
            /// Copies the contents of this to other
            /// </summary>
            public void CopyTo(PathFindReturn other)
            {
                // IntersectedTiles has only a getter, so it is copied into the other list's own
                // entries.
                other.Success = Success;
                other.Steps = Steps;
                other.Sections.Clear();
                foreach (IPathfindingSection section in Sections)
                    other.Sections.Add(section);
                other.Distances.Clear();
                foreach (double distance in Distances)
                    other.Distances.Add(distance);
                other.TotalCost = TotalCost;
                other.TotalLength = TotalLength;
                other.IntersectedTiles.Clear();
                foreach (TileDistancePair intersectedTile in IntersectedTiles)
                    other.IntersectedTiles.Add(intersectedTile);
                other.IsValid = IsValid;
            }
            /// <summary>
            /// Queries the world for the sections using the saved indicies
            /// </summary>
            /// <param name="world"></param>
            public void PostLoadInitiate(World world)
            {
                Sections.Clear();
                // Must be called only after loading a saved result; _sectionIndices is null on an
                // object that was never serialized.
                foreach(Vector2i index in _sectionIndices)
                {
                    Sections.Add(world.GetPathfindingSection(index.x, index.y));
                }
            }
        }
    }
}
