/*
 * Skill whose level for a worker is its material cargo capacity, narrowed from double to float,
 * measured against the level needed given at construction.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.JobSkillOverrides
{
    public class MaterialCapacitySkill : JobSkill
    {
        public override string Name => "Material capacity skill";

        public MaterialCapacitySkill(float skillLevelNeeded) : base(skillLevelNeeded)
        {
        }

        public override float Suitability(IJobEvaluation worker)
        {
            return (float)worker.CargoCapacityMaterial;
        }
    }
}
