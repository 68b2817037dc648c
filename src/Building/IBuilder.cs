/*
 * Something that builds: it reports HqId, its position and its current tile.
 */
using SeltaVel.Core.Id;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.Tiles;

namespace SeltaVel.StrategicAi.Building
{
    public interface IBuilder
    {
        ObjectId HqId { get; }
        Vector3d Position { get; }
        Tile CurrentTile { get; }
    }
}
