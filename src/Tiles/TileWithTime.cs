/*
 * Pairs a tile's grid coordinates with a float time value.
 */
using SeltaVel.Core.Types;

namespace SeltaVel.StrategicAi.Tiles
{
    public struct TileWithTime
    {
        public Vector2i Tile;
        public float    Time;
    }
}
