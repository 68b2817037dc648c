using System;
using System.Runtime.Serialization;
using SeltaVel.Core.Help;
using SeltaVel.Core.Types;

namespace SeltaVel.StrategicAi.AIWorld
{
    /// <summary>
    /// Only used as a helper class for serialisation,
    /// serialisation with unity js formatting could be useful for testing their
    /// rendering systems
    /// </summary>
    public class PathfindingConnectionSerializable
    {
        public Vector2i TargetSection;
        public double Distance;
        public Tuple<Vector2i, double>[] BoardSectionsIntersected;

        /// <summary>
        /// Distance is rounded just before writing, so the saved value differs from the in-memory
        /// one.
        /// </summary>
        [OnSerializing]
        public void OnSerializing(StreamingContext context)
        {
            Distance = Rounding.R0(Distance);
        }
    }
}
