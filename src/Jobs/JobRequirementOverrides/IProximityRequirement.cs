/*
 * Gives the path length a worker would need to meet a job's proximity need, can include running
 * costs when the flag is set, and is told of a worker path through InformOfWorkerPath.
 */
using SeltaVel.StrategicAi.Jobs.Utils;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides
{
    public interface IProximityRequirement
    {
        double GetPathLength(IJobEvaluation worker);

        bool ConsiderRunningCosts { get; set; }

        void InformOfWorkerPath(IWorkerPath path);
    }
}
