/*
 * Stores a tile as its grid indices so it can be saved to JSON, then rebinds to the live Tile in
 * PostLoadInitiate, which must run before Tile is read. Equality and hashing use only the indices.
 * Two links therefore compare equal when they name the same grid cell, even if one has not been
 * rebound yet.
 */
using SeltaVel.StrategicAi.AIWorld;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Tiles
{
    public class TileLink : System.IEquatable<TileLink>
    {
        [JsonProperty]
        int _x;

        [JsonProperty]
        int _y;

        [JsonIgnore]
        Tile _tile;

        public TileLink(Tile tile)
        {
            Link(tile);
        }

        private void Link(Tile tile)
        {
            // A null tile is stored as (-1, -1), the marker PostLoadInitiate checks to restore
            // null.
            if (tile == null)
            {
                _x = -1;
                _y = -1;
                _tile = null;
            }
            else
            {
                _tile = tile;
                _x = _tile.IndexX;
                _y = _tile.IndexY;
            }
        }

        [JsonConstructor]
        public TileLink()
        {
        }

        public void PostLoadInitiate(World world)
        {
            if (_x == -1 && _y == -1)
            {
                _tile = null;
            }
            else
            {
                _tile = world.GetTile(_x, _y);
            }
        }

        [JsonIgnore]
        public Tile Tile
        {
            get => _tile;
        }

        /// <summary>
        /// The link itself must not be null; an unbound link converts to null.
        /// </summary>
        public static implicit operator Tile(TileLink link) => link.Tile;

        public bool Equals(TileLink other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return _x == other._x && _y == other._y;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((TileLink) obj);
        }

        public override int GetHashCode()
        {
             // Multiplication binds tighter than XOR, so (3, 5) hashes to 1191 ^ 5 = 1186.
             return _x * 397 ^ _y;
        }

        public static bool operator ==(TileLink left, TileLink right)
        {
            // The static object.Equals treats two nulls as equal and one null as unequal;
            // otherwise it calls the override above.
            return Equals(left, right);
        }

        public static bool operator !=(TileLink left, TileLink right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Compares with a Tile's indices directly, so it also works before the link is rebound.
        /// </summary>
        public bool Equals(Tile other)
        {
            if (ReferenceEquals(null, other)) return false;
            return _x == other.IndexX && _y == other.IndexY;
        }
    }
}
