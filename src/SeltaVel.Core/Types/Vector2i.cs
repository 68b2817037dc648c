/*
 * Holds an immutable integer pair with value equality and hashing, so equal pairs act as the same
 * dictionary key; the pathfinding code indexes its node grid with x and y.
 */
using System;
using Newtonsoft.Json;

namespace SeltaVel.Core.Types
{
    /// <summary>
    /// An integer index pair, such as a tile or a pathfinding section.
    /// </summary>
    public struct Vector2i : IEquatable<Vector2i>
    {
        [JsonProperty] public readonly int x;
        [JsonProperty] public readonly int y;

        [JsonConstructor]
        public Vector2i(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static bool operator ==(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;

        public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);

        /// <summary>
        /// Equals and both operators share one field comparison, so they cannot disagree.
        /// </summary>
        public bool Equals(Vector2i other) => this == other;

        public override bool Equals(object obj) => obj is Vector2i other && this == other;

        public override int GetHashCode() => HashCode.Combine(x, y);

        public override string ToString() => $"({x}, {y})";
    }
}
