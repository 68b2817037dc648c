/*
 * Scores 0 for a Worker whose IsHq is set and 1 for anything else, including evaluations that are
 * not Worker instances.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides
{
    public class NotAnHqRequirement : JobRequirement
    {
        public NotAnHqRequirement() : base("Not an HQ requirement", 1.0f)
        {
            LowIsGood = false;
        }

        public override float Suitability(IJobEvaluation worker)
        {
            if (worker is Worker realWorker && realWorker.IsHq)
            {
                return 0;
            }

            return 1;
        }
    }
}
