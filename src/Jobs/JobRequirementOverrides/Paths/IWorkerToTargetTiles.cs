/*
 * Produces the tiles a worker may head for, each paired with a cost; PostLoadInitiate hands it the
 * world.
 */
using System.Collections.Generic;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths
{
	public interface IWorkerToTargetTiles
    {
        IEnumerable<TileWithCost> GetTargetTiles(IJobEvaluation worker);

        void PostLoadInitiate(World world);
    }
}
