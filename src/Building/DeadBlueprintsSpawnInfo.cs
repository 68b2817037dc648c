/*
 * Holds a JSON-serialized spawn request: a position, optional demands that the spot be on water or
 * on land (both off by default), and how far the position may be moved, defaulting to 100.
 */
using Newtonsoft.Json;
using SeltaVel.Core.Types;

namespace SeltaVel.StrategicAi.Building
{
    public class DeadBlueprintsSpawnInfo
    {
        [JsonProperty]
        public Vector3d Position { get; set; }
        
        [JsonProperty]
        public bool MustBeWaterBorne { get; set; } = false;
        
        [JsonProperty]
        public bool MustBeLandBorne { get; set; } = false;
        
        [JsonProperty]
        public float MaxPositionAdjustment { get; set; } = 100.0f;

        public DeadBlueprintsSpawnInfo(Vector3d position)
        {
            Position = position;
        }
    }
}
