/*
 * Scores a worker by its Repairing value, measured against the requirement level passed to the
 * constructor.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides
{
    public class RepairCapabilityRequirement : JobRequirement
    {
        public RepairCapabilityRequirement(float requirement) : base("Repair requirement", requirement)
        {
        }

        public override float Suitability(IJobEvaluation worker)
        {
            return worker.Repairing;
        }
    }
}
