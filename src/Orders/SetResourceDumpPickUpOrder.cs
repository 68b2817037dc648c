/*
 * Pairs a worker with a flag for picking up resource dumps.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
namespace SeltaVel.StrategicAi.Orders
{
	public class SetResourceDumpPickupOrder
	{
		public Worker Worker { get; }

		public bool ShoulPickUpDumps { get; }
	}
}
