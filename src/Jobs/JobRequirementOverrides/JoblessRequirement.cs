/*
 * Scores a worker by the time elapsed since it was last assigned to a job, measured against the
 * time passed to the constructor.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides
{
    public class JoblessRequirement : JobRequirement
    {
        public JoblessRequirement(float timeWithoutJob) : base("Jobless requirement", timeWithoutJob)
        {
            LowIsGood = false;
            AllOrNothing = true;
        }

        public override float Suitability(IJobEvaluation worker)
        {
            return ExecutionManager.CurrentTime - worker.LastTimeAssignedToJob;
        }
    }
}
