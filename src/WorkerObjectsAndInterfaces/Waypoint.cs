using SeltaVel.Core.Id;
using SeltaVel.Core.Types;

namespace SeltaVel.StrategicAi.WorkerObjectsAndInterfaces
{
    /// <summary>
    /// Specifies a place a worker should go to.
    /// </summary>
    public struct Waypoint
    {
        /// <summary>
        /// Null when no distance has been worked out.
        /// </summary>
        public double? Distance { get; set; }

        public ObjectId Id { get; set; }

        public Vector3d Position { get; set; }
    }
}
