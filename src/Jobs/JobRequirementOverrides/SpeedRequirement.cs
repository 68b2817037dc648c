/*
 * Scores moving workers by top speed. A soft requirement returns the raw speed, a hard one returns
 * Requirement when it is met and 0 otherwise, and workers that do not move always get 0.
 */
#region

using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

#endregion

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides
{
    public class SpeedRequirement : JobRequirement
    {
        public SpeedRequirement( float desiredMinimumSpeed, bool softRequirement = false )
            : base( "Speed requirement", desiredMinimumSpeed )
        {
            SoftRequirement = softRequirement;
        }

        public bool SoftRequirement { get; private set; }

        public override float Suitability( IJobEvaluation worker )
        {
            // we cannot use negative priorities as it breaks the system
            // so we return 0 if we cannot move

            if ( worker.WorkerType != WorkerType.Moving )
            {
                return 0f;
            }

            if ( SoftRequirement )
            {
                return worker.TopSpeed;
            }

            // With Requirement 5, a top speed of 7 scores 5 and a top speed of 4 scores 0; as a
            // soft requirement, 4 would score 4.
            return worker.TopSpeed >= Requirement
                ? Requirement
                : 0f;
        }
    }
}
