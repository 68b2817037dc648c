/*
 * Carries a worker together with the full combined description text to show for it.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
namespace SeltaVel.StrategicAi.Orders
{
	public class DescriptionStringOrder
	{
		public Worker Worker { get; }

		public string NewDescription { get; }

		public DescriptionStringOrder(Worker worker, string newDescriptionString)
		{
			Worker = worker;
			NewDescription = newDescriptionString;
		}
	}
}
