using System;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.AIWorld.Pathfinding;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.Pathfinding
{
    /// <summary>
    /// The node graph for one travel mode and altitude: one <see cref="PathFindNode"/> per
    /// pathfinding section of the world, indexed like the sections, linked as the game's
    /// connection grid says. A section the grid gives no connections is still a node, but one
    /// with no links.
    /// </summary>
    public class AllNodesForAltitude
    {
        private readonly IWorldForPathfinder _world;
        private readonly PathFindNode[,] _nodes;
        private readonly int _width;
        private readonly int _height;

        /// <param name="world">The world whose sections the nodes stand for</param>
        /// <param name="connections">Per section [ix, iy], its connections; null or empty for none</param>
        /// <param name="travelMode">Travel mode, which picks each section's position</param>
        public AllNodesForAltitude(IWorldForPathfinder world, PathfindingConnectionSerializable[,][] connections, TravelModes travelMode)
        {
            _world = world;
            _width = world.HorizontalPathfindingSections;
            _height = world.VerticalPathfindingSections;
            if (connections.GetLength(0) != _width || connections.GetLength(1) != _height)
                throw new ArgumentException($"Connection grid is {connections.GetLength(0)} x {connections.GetLength(1)}, but the world has {_width} x {_height} pathfinding sections", nameof(connections));

            // All nodes first, since connections point at other nodes.
            _nodes = new PathFindNode[_width, _height];
            for (int ix = 0; ix < _width; ix++)
            {
                for (int iy = 0; iy < _height; iy++)
                {
                    IPathfindingSection section = world.GetPathfindingSection(ix, iy);
                    Vector3d position = section.GetPosition(travelMode);
                    _nodes[ix, iy] = new PathFindNode(section, new Vector2d(position.x, position.z));
                }
            }

            for (int ix = 0; ix < _width; ix++)
            {
                for (int iy = 0; iy < _height; iy++)
                {
                    PathfindingConnectionSerializable[] sectionConnections = connections[ix, iy];
                    if (sectionConnections == null)
                        continue;
                    PathfindingConnection[] links = new PathfindingConnection[sectionConnections.Length];
                    for (int i = 0; i < sectionConnections.Length; i++)
                    {
                        PathfindingConnectionSerializable connection = sectionConnections[i];
                        links[i] = new PathfindingConnection
                        {
                            Node = _nodes[connection.TargetSection.x, connection.TargetSection.y],
                            Distance = connection.Distance,
                            TilesIntersected = ToTileDistancePairs(connection.BoardSectionsIntersected)
                        };
                    }
                    _nodes[ix, iy].Connections = links;
                }
            }
        }

        /// <summary>
        /// The crossed board sections are tile indices with the length travelled in each.
        /// </summary>
        private static TileDistancePair[] ToTileDistancePairs(Tuple<Vector2i, double>[] boardSections)
        {
            if (boardSections == null)
                return new TileDistancePair[0];
            TileDistancePair[] pairs = new TileDistancePair[boardSections.Length];
            for (int i = 0; i < boardSections.Length; i++)
            {
                pairs[i] = new TileDistancePair
                {
                    Tile = boardSections[i].Item1,
                    Distance = boardSections[i].Item2
                };
            }
            return pairs;
        }

        /// <summary>
        /// The node of the section that holds the tile's centre; that section always belongs to
        /// the tile.
        /// </summary>
        public PathFindNode GetNodeForTile(Tile tile)
        {
            Vector2i index = _world.GetPathfindingSectionIndex(tile.Center);
            return _nodes[index.x, index.y];
        }

        /// <summary>
        /// The node of a section; throws if the index is outside the section grid
        /// </summary>
        public PathFindNode GetNodeForSection(int ix, int iy)
        {
            return _nodes[ix, iy];
        }

        /// <summary>
        /// The node of a section, if the index is inside the grid and the section has
        /// connections in this graph
        /// </summary>
        public bool TryGetNodeForSection(int ix, int iy, out PathFindNode node)
        {
            if (ix < 0 || iy < 0 || ix >= _width || iy >= _height || _nodes[ix, iy].Connections.Length == 0)
            {
                node = null;
                return false;
            }
            node = _nodes[ix, iy];
            return true;
        }

        /// <summary>
        /// Snaps a world position to the nearest node (ground-plane distance) that has connections
        /// and a position for the travel mode, searching outward ring by ring from the section
        /// holding the position. If no node qualifies, the section holding the position is
        /// returned, and a search to or from it fails.
        /// </summary>
        /// <param name="position">World position</param>
        /// <param name="travelMode">Travel mode of the mover</param>
        /// <param name="snapDistance">Ground-plane distance from the position to the node</param>
        public PathFindNode GetNodeForPosition(Vector3d position, TravelModes travelMode, out double snapDistance)
        {
            Vector2i centre = _world.GetPathfindingSectionIndex(position);
            Vector2d groundPosition = new Vector2d(position.x, position.z);
            double sectionSize = _world.PathSectionSize;

            PathFindNode best = null;
            double bestDistance = double.PositiveInfinity;
            int maxRing = Math.Max(_width, _height);
            for (int ring = 0; ring <= maxRing; ring++)
            {
                // A node in ring r lies in a section r sections away along some axis, so at least
                // (r - 1) section sizes from the position; past that, no closer node can follow.
                if (best != null && (ring - 1) * sectionSize > bestDistance)
                    break;
                for (int dx = -ring; dx <= ring; dx++)
                {
                    // Only the ring's border: full rows at dy = -ring and +ring, the two side
                    // columns in between.
                    int step = (dx == -ring || dx == ring) ? 1 : Math.Max(1, 2 * ring);
                    for (int dy = -ring; dy <= ring; dy += step)
                    {
                        int ix = centre.x + dx;
                        int iy = centre.y + dy;
                        if (ix < 0 || iy < 0 || ix >= _width || iy >= _height)
                            continue;
                        PathFindNode node = _nodes[ix, iy];
                        if (node.Connections.Length == 0 || !HasPositionFor(node.Section, travelMode))
                            continue;
                        double distance = Vector2d.Distance(groundPosition, node.Position);
                        if (distance < bestDistance)
                        {
                            best = node;
                            bestDistance = distance;
                        }
                    }
                }
            }

            if (best == null)
            {
                best = _nodes[centre.x, centre.y];
                bestDistance = Vector2d.Distance(groundPosition, best.Position);
            }
            snapDistance = bestDistance;
            return best;
        }

        /// <summary>
        /// Land and water need the section's own land or water location; other modes use the air
        /// location, which every section has.
        /// </summary>
        private static bool HasPositionFor(IPathfindingSection section, TravelModes travelMode)
        {
            switch (travelMode)
            {
                case TravelModes.Land:
                    return section.LandLocation.HasValue;
                case TravelModes.Water:
                    return section.WaterLocation.HasValue;
                default:
                    return true;
            }
        }
    }
}
