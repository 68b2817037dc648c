/*
 * Skill whose level for a worker is its Repairing value. With no argument, the level needed
 * defaults to 0.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.JobSkillOverrides
{
    public class RepairingSkill : JobSkill
    {
        public override string Name => "Repairing skill";
        
        public RepairingSkill(float skillLevelNeeded = 0f) : base(skillLevelNeeded)
        {
        }

        public override float Suitability(IJobEvaluation worker)
        {
            return worker.Repairing;
        }
    }
}
