/*
 * Anything a worker can be sent to. It builds a MoveOrder for that worker and gives a long that
 * identifies the source.
 */
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.Utils
{
	public interface IMoveOrderSource
    {
        MoveOrder GetMoveOrder(Worker worker, double allowableRepositionRange);
        /// <summary>
        /// TerrainSection puts its OrderSourceIdentifierConstants kind in the low bits of this
        /// value.
        /// </summary>
        long GetSourceIdentifier();
	}
}
