/*
 * Keeps a lazily filled table of relations between pairs of teams, serialized to JSON, with one
 * stored entry per unordered pair. GetRelation orders the two ids, GetRelations finds or creates
 * the outer entry for the smaller id, and the inner TeamRelations finds or creates the entry for
 * the larger one. Callers get the stored objects back, so changing a returned relation changes the
 * table.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Teams
{
    public class AllTeamRelations : ITeamRelations
    {
        private class TeamRelations
        {
            [JsonProperty]
            private Dictionary<int, TeamRelation> _relations = new Dictionary<int, TeamRelation>();

            public TeamRelation GetRelation(int teamIdInt)
            {
                TeamRelation teamRelation;
                if (!_relations.TryGetValue(teamIdInt, out teamRelation))
                {
                    teamRelation = new TeamRelation();
                    _relations.Add(teamIdInt, teamRelation);
                }

                return teamRelation;
            }
        }

        [JsonProperty]
        private Dictionary<int, TeamRelations> _relations = new Dictionary<int, TeamRelations>();

        public AllTeamRelations()
        { }

        private TeamRelations GetRelations(int teamIdInt)
        {
            TeamRelations teamRelations;
            if (!_relations.TryGetValue(teamIdInt, out teamRelations))
            {
                teamRelations = new TeamRelations();
                // A team's relation to itself is seeded as allied, not at war, at 100 when its
                // outer entry is first made, so (4,4) reads allied before anything writes it.
                var originalRelation = teamRelations.GetRelation(teamIdInt);
                originalRelation.Allied = true;
                originalRelation.AtWar = false;
                originalRelation.Relation = 100;
                _relations.Add(teamIdInt, teamRelations);
            }
            return teamRelations;
        }

        /// <summary>
        /// Ordering the ids shares one entry per pair: (5,2) recurses as (2,5), and both return the
        /// object stored under outer key 2 and inner key 5.
        /// </summary>
        public TeamRelation GetRelation(int team1, int team2)
        {
            if(team1 > team2)
                return GetRelation(team2, team1);
            else
                return GetRelations(team1).GetRelation(team2);
        }
    }
}
