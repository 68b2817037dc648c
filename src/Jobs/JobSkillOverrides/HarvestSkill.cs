/*
 * Skill whose level for a worker is its Harvesting value, measured against the level needed that
 * is passed to the constructor.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.JobSkillOverrides
{
    public class HarvestSkill : JobSkill
    {
        public override string Name => "Harvest skill";

        public HarvestSkill(float skillLevelNeeded) : base(skillLevelNeeded)
        {
        }

        public override float Suitability(IJobEvaluation worker)
        {
            return worker.Harvesting;
        }
    }
}
