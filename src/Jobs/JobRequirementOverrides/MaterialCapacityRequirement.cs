/*
 * Scores a worker by its material cargo capacity, narrowed from double to float, against the
 * required capacity given at construction.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides
{
    public class MaterialCapacityRequirement : JobRequirement
    {
        public MaterialCapacityRequirement(float requirment) : base("Material capacity requirement", requirment)
        {
        }

        public override float Suitability(IJobEvaluation worker)
        {
            return (float)worker.CargoCapacityMaterial;
        }
    }
}
