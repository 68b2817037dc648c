/*
 * Skill whose level for a worker is its CapturePower, measured against the level needed that is
 * passed to the constructor.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.JobSkillOverrides
{
    public class CaptureSkill : JobSkill
    {
        public override string Name => "Capture skill";

        public CaptureSkill(float skillLevelNeeded) : base(skillLevelNeeded)
        {
        }

        public override float Suitability(IJobEvaluation worker)
        {
            return worker.CapturePower;
        }
    }
}
