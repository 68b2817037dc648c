/*
 * Returns one fixed relationship state, set in the constructor and serialized, for every pair of
 * different teams, while a team is always allied with itself.
 */
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Teams
{
    public class FakeTeamRelations : ITeamRelations
    {
        [JsonProperty]
        private RelationshipState _stateToReturn;

        public FakeTeamRelations(RelationshipState stateToReturn)
        {
            _stateToReturn = stateToReturn;
        }

        public TeamRelation GetRelation(int team1, int team2)
        {
            if (team1 == team2)
                return new TeamRelation{ Allied = true };
            else
                return new TeamRelation { Allied = _stateToReturn == RelationshipState.Allied, AtWar = _stateToReturn == RelationshipState.War };
        }
    }
}
