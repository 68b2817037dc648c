/*
 * Read-only view of the world for pathfinding code. It holds a tile grid sized by HorizontalTiles
 * and VerticalTiles, with a coarser grid of pathfinding sections laid over it, whose counts are
 * given separately and whose edge length is PathSectionSize. Tiles and sections can be looked up
 * either by integer grid index or by world position.
 */
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld.Pathfinding;
using SeltaVel.StrategicAi.Tiles;

namespace SeltaVel.StrategicAi.AIWorld
{
    public interface IWorldForPathfinder
    {
        int HorizontalTiles { get; }

        int VerticalTiles { get; }

        int HorizontalPathfindingSections { get; }

        int VerticalPathfindingSections { get; }

        Tile GetTile(int ix, int iy);

        Tile GetTile(Vector2i xy);

        Tile GetTile(Vector3d position);

        IPathfindingSection GetPathfindingSection(Vector3d position);

        IPathfindingSection GetPathfindingSection(int ix, int iy);

        /// <summary>
        /// Returns the section's grid coordinates rather than the section object, for callers that
        /// only need the index.
        /// </summary>
        Vector2i GetPathfindingSectionIndex(Vector3d position);

        double PathSectionSize { get; }

        Tile[, ]     Tiles { get; }
    }
}
