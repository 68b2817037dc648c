/*
 * Holds an immutable ground-plane point in doubles, with distance, addition and exact value
 * equality; Json.NET writes and reads its two fields directly.
 */
using System;
using Newtonsoft.Json;

namespace SeltaVel.Core.Types
{
    /// <summary>
    /// A point on the ground plane; y holds the world z.
    /// </summary>
    public struct Vector2d : IEquatable<Vector2d>
    {
        [JsonProperty] public readonly double x;
        [JsonProperty] public readonly double y;

        [JsonConstructor]
        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        [JsonIgnore]
        public double sqrMagnitude => x * x + y * y;

        /// <summary>
        /// Takes a square root; when only the order of distances matters, comparing squared
        /// differences gives the same order more cheaply.
        /// </summary>
        public static double Distance(Vector2d a, Vector2d b)
        {
            double dx = a.x - b.x;
            double dy = a.y - b.y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.x + b.x, a.y + b.y);

        public bool Equals(Vector2d other) => x == other.x && y == other.y;

        public override bool Equals(object obj) => obj is Vector2d other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(x, y);

        /// <summary>
        /// Shows at most two decimals, so the text is for display and does not round-trip.
        /// </summary>
        public override string ToString() => $"({x:0.##}, {y:0.##})";
    }
}
