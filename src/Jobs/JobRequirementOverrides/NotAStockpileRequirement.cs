/*
 * Scores workers 1 unless they are a concrete Worker holding a stockpile, which scores 0. Higher
 * is better, so stockpile holders fall short of the requirement of 1, and any other IJobEvaluation
 * implementation always gets 1.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides
{
    public class NotAStockpileRequirement : JobRequirement
    {
        public NotAStockpileRequirement()
            : base( "Not a stockpile requirement", 1f )
        {
            LowIsGood = false;
        }

        public override float Suitability( IJobEvaluation worker )
        {
            if ( worker is Worker w && w.HasStockpile )
            {
                return 0f;
            }

            return 1f;
        }
    }
}
