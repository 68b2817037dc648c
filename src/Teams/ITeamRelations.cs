/*
 * Looks up the relation between two teams given by their integer team numbers.
 */
namespace SeltaVel.StrategicAi.Teams
{
    public interface ITeamRelations
    {
        TeamRelation GetRelation(int team1, int team2);
    }
}
