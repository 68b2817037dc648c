/*
 * Combat skill that uses a worker's VsSlowAndLow value as its suitability, and an enemy's
 * SlowAndLowDefense as the stat that sets the level needed through AbstractCombatSkill.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.JobSkillOverrides
{
    public class VsLowAndSlowSkill : AbstractCombatSkill
    {
        public override string Name => "Vs low and slow skill";
        
        public VsLowAndSlowSkill(float skillLevelNeeded = 0f) : base(skillLevelNeeded)
        {
        }

        public override float GetRelevantDefensiveStat(Worker worker)
        {
            return worker.SlowAndLowDefense;
        }

        public override float Suitability(IJobEvaluation worker)
        {
            return worker.VsSlowAndLow;
        }
    }
}
