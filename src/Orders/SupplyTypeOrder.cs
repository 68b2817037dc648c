/*
 * Pairs a worker with a supply type.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
namespace SeltaVel.StrategicAi.Orders
{
	public class SupplyTypeOrder
	{
		public Worker Worker { get; set; }

		public SupplyType SupplyType { get; set; }
	}
}
