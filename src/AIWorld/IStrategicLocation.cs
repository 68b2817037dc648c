/*
 * Describes a place the strategic AI can reason about: its 3D position, its tile, whether land or
 * water units may stand there, and a text description.
 */
using SeltaVel.Core;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.Tiles;

namespace SeltaVel.StrategicAi.AIWorld
{
    public interface IStrategicLocation : IValid
    {
        Vector3d Position { get; }
        Tile CurrentTile { get; }

        bool CanBeOnWater { get; }

        bool CanBeOnLand { get; }

        string Description { get; }
    }
}
