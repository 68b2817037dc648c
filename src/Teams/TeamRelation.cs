/*
 * Mutable pair relation; defaults to neutral: no war, no alliance, 0.
 */
namespace SeltaVel.StrategicAi.Teams
{
    public class TeamRelation
    {
        public bool AtWar = false;
        public bool Allied = false;
        public float Relation = 0;
    }
}
