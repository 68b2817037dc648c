/*
 * Holds an optional target position that is saved to JSON. Exists reports whether a target is set,
 * and PostLoadInitiate has nothing to rebind after loading.
 */
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.WorkerObjectsAndInterfaces
{
    public class WorkerMovementTarget
    {
        [JsonProperty]
        public Vector3d? TargetPosition { get; private set; } = null;

        [JsonIgnore]
        public bool Exists { get => TargetPosition.HasValue; }

        public void SetMovementTarget(Vector3d position)
        {
            TargetPosition = position;
        }

        public void RemoveMovementTarget()
        {
            TargetPosition = null;
        }

        public void PostLoadInitiate(World world)
        {
        }
    }
}
