/*
 * Names a giving worker and a receiving worker by themselves, with no amounts.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
namespace SeltaVel.StrategicAi.Orders
{
	public class RemoveGiveOrder
	{
		public Worker From { get; set; }

		public Worker To { get; set; }
	}
}
