/*
 * Combat skill that uses a worker's VsFastAndHigh value as its suitability, and an enemy's
 * FastAndHighDefense as the stat that sets the level needed through AbstractCombatSkill.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.JobSkillOverrides
{
    public class VsFastAndHighSkill : AbstractCombatSkill
    {
        public override string Name => "Vs fast and high skill";
        
        public VsFastAndHighSkill(float skillLevelNeeded = 0f) : base(skillLevelNeeded)
        {
        }

        public override float GetRelevantDefensiveStat(Worker worker)
        {
            return worker.FastAndHighDefense;
        }

        public override float Suitability(IJobEvaluation worker)
        {
            return worker.VsFastAndHigh;
        }
    }
}
