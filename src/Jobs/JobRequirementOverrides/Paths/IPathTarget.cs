/*
 * Destination for a worker path. It gives a target position for a worker on a given path, an
 * optional second target, and a move order source to send workers there. PostLoadInitiate hands it
 * the world and the store of all workers.
 */
using SeltaVel.Core;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Jobs.Utils;
using SeltaVel.StrategicAi.Storage;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths
{
	public interface IPathTarget : IValid
    {
        Vector3d GetTargetPositionForWorker(IJobEvaluation worker, IWorkerPath path);
        Vector3d? GetSecondTargetPosition(IJobEvaluation worker, IWorkerPath path);

        void PostLoadInitiate(World world, AllWorkerStore workers);

        IMoveOrderSource GetMoveOrderSource();
    }
}
