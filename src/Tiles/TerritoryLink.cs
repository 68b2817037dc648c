/*
 * Refers to one team's territory by tile x, tile y and team id rather than by object reference, so
 * it can be saved as JSON. The Tile and Territory references are excluded from serialization and
 * rebuilt by PostLoadInitiate, which has to run after loading before either is read. An empty link
 * is encoded with -1 coordinates. Equality and hashing use only the stored numbers, so a link
 * compares equal before and after a reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Teams;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Tiles
{
    /// <summary>
    /// A serializable link between an actual tile or territory
    /// </summary>
    public class TerritoryLink : IEquatable<TerritoryLink>
    {
        [JsonProperty]
        private readonly int _x;
        [JsonProperty]
        private readonly int _y;
        [JsonProperty]
        private readonly int _team;

        [JsonIgnore]
        private Territory _territory;

        [JsonIgnore]
        private Tile _tile;

        public TerritoryLink(Territory territory)
        {
            if (territory == null)
            {
                _tile = null;
                _territory = null;
                _team = -1;
                _x = -1;
                _y = -1;
            }
            else
            {
                _tile = territory.Tile;
                _x = _tile.IndexX;
                _y = _tile.IndexY;
                // The team is stored by its numeric id so it can be matched again after loading.
                _team = territory.OurTeam.Id.Id;
                _territory = territory;
            }
        }

        /// <summary>
        /// Leaves the tile and territory references null until PostLoadInitiate resolves them.
        /// </summary>
        [JsonConstructor]
        public TerritoryLink()
        { }

        /// <summary>
        /// Prepares the territory for use. Called after loading
        /// </summary>
        /// <param name="teams">All the teams in the world</param>
        /// <param name="world">The world</param>
        public void PostLoadInitiate(List<Team> teams, World world)
        {
            // Both coordinates at -1 mark a link built from a null territory.
            if (_x == -1 && _y == -1)
            {
                _tile = null;
                _territory = null;
            }
            else
            {
                _tile = world.GetTile(_x, _y);
                // Finds the team whose numeric id matches the one stored when the link was
                // created.
                Team team = teams.FirstOrDefault(t => t.Id.Id == this._team);
                _territory = team.Territories.TileToTerritory(_tile);
            }
        }

        /// <summary>
        /// Prepare a territory link using a predefined team.
        /// </summary>
        /// <param name="team"></param>
        /// <param name="world"></param>
        public void PostLoadInitiate(Team team, World world)
        {
            // Uses the team it is given and ignores the stored team id.
            if (_x == -1 && _y == -1)
            {
                _tile = null;
                _territory = null;
            }
            else
            {
                _tile = world.GetTile(_x, _y);
                _territory = team.Territories.TileToTerritory(_tile);
            }
        }

        [JsonIgnore]
        public Territory Territory => _territory;

        [JsonIgnore]
        public Tile Tile => _tile;

        public static implicit operator Tile(TerritoryLink link) => link.Tile;

        [JsonIgnore]
        public Team OurTeam => Territory?.OurTeam;

        public bool Equals(TerritoryLink other)
        {
            if (ReferenceEquals(other, null))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Compares stored coordinates and team id, not the referenced objects.
            return _x == other._x && _y == other._y && _team == other._team;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((TerritoryLink) obj);
        }

        public override int GetHashCode()
        {
            // Overflow wraps instead of throwing. For example, x=2, y=3, team=1 gives (2*397)^3 =
            // 793, then 793*397 = 314821, ^1 = 314820.
            unchecked
            {
                int hashCode = _x;
                hashCode = (hashCode * 397) ^ _y;
                hashCode = (hashCode * 397) ^ _team;
                return hashCode;
            }
        }

        public static bool operator ==(TerritoryLink left, TerritoryLink right)
        {
            // The static object.Equals treats two nulls as equal and one null as unequal, and
            // otherwise calls the overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(TerritoryLink left, TerritoryLink right)
        {
            return !Equals(left, right);
        }
    }
}
