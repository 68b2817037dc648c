/*
 * Holds an immutable world position or offset in doubles with component-wise arithmetic, distances
 * and exact equality. The node graph copies x and z of a section's position into a Vector2d,
 * dropping height.
 */
using System;
using Newtonsoft.Json;

namespace SeltaVel.Core.Types
{
    /// <summary>
    /// A double-precision world position or offset. y is height; x and z are the ground plane.
    /// </summary>
    public struct Vector3d : IEquatable<Vector3d>
    {
        [JsonProperty] public readonly double x;
        [JsonProperty] public readonly double y;
        [JsonProperty] public readonly double z;

        public static readonly Vector3d Zero = new Vector3d(0, 0, 0);

        [JsonConstructor]
        public Vector3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// Skips the square root, so checks against a squared threshold such as
        /// GetSquareClusterDistance need no Sqrt. For (1, 2, 2) and the origin it gives 9, where
        /// Distance gives 3.
        /// </summary>
        public static double DistanceSquared(Vector3d a, Vector3d b)
        {
            double dx = a.x - b.x;
            double dy = a.y - b.y;
            double dz = a.z - b.z;
            return dx * dx + dy * dy + dz * dz;
        }

        public static double Distance(Vector3d a, Vector3d b) => Math.Sqrt(DistanceSquared(a, b));

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3d operator *(Vector3d a, double d) => new Vector3d(a.x * d, a.y * d, a.z * d);

        /// <summary>
        /// Dividing by zero yields infinities or NaN under IEEE rules rather than an exception,
        /// since these are doubles.
        /// </summary>
        public static Vector3d operator /(Vector3d a, double d) => new Vector3d(a.x / d, a.y / d, a.z / d);

        public bool Equals(Vector3d other) => x == other.x && y == other.y && z == other.z;

        public override bool Equals(object obj) => obj is Vector3d other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(x, y, z);

        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }
}
