/*
 * Holds a giving worker, a receiving worker and the material and energy amounts between them.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
namespace SeltaVel.StrategicAi.Orders
{
	public class GiveOrder
	{
		public Worker From { get; set; }

		public Worker To { get; set; }

		public double Material { get; set; }

		public double Energy { get; set; }
	}
}
