/*
 * Scores a worker for a job by its maximum flight altitude, passing the threshold to the base
 * requirement under a fixed name; Suitability returns the raw altitude with no clamping.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using JetBrains.Annotations;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides
{
    public class AltitudeRequirement : JobRequirement
    {
        public AltitudeRequirement( float requirment )
            : base( "Altitude requirement", requirment )
        {
        }

        public override float Suitability( [NotNull] IJobEvaluation worker )
        {
            return worker.MaxFlightAltitude;
        }
    }
}
