/*
 * Stateless relations: a team is allied with itself at 100, and two different teams get a new
 * default relation.
 */
namespace SeltaVel.StrategicAi.Teams
{
    public class DefaultTeamRelations : ITeamRelations
    {
        public TeamRelation GetRelation(int team1, int team2)
        {
            if (team1 == team2)
                return new TeamRelation { Allied = true, Relation = 100 };
            else
                return new TeamRelation();
        }
    }
}
