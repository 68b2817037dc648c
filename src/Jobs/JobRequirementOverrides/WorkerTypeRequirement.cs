/*
 * Scores 1 when a worker's WorkerType equals the type given at construction and 0 otherwise. The
 * required type is serialized as a private field.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides
{
    public class WorkerTypeRequirement : JobRequirement
    {
        [JsonProperty]
        private WorkerType _requiredWorkerType;

        public WorkerTypeRequirement(WorkerType workerType) : base("Not an HQ requirement", 1f)
        {
            LowIsGood = false;
            _requiredWorkerType = workerType;
        }

        public override float Suitability(IJobEvaluation worker)
        {
            if (worker.WorkerType == _requiredWorkerType)
            {
                return 1f;
            }

            return 0f;
        }
    }
}
