/*
 * Records a transfer of one resource type between two workers, and its constructor applies the
 * transfer to both workers at once.
 */
using System;
using SeltaVel.StrategicAi.ResourceManagement;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
namespace SeltaVel.StrategicAi.Orders
{
	public struct ResourceTransferOrder
	{
		public Worker From { get; set; }

		public Worker To { get; set; }

		public ResourceType ResourceType { get; set; }

		public double Amount { get; set; }

		public ResourceTransferOrder(Worker from, Worker to, double amount, ResourceType resourceType)
			: this()
		{
			From = from;
			To = to;
			ResourceType = resourceType;
			// Clamps the amount to what the source has spare and to the target's capacity minus
			// its spare amount. Example: a request of 10 with source spare 6 and target capacity 8
			// minus spare 5 gives 3.
			amount = Math.Min(amount, from.GetSpareAmount(ResourceType));
			amount = Math.Min(amount, to.GetCargoCapacity(ResourceType) - to.GetSpareAmount(ResourceType));
			// A target that is already over capacity would produce a negative amount, so the
			// amount is floored at zero.
			amount = Math.Max(amount, 0.0);
			Amount = amount;
			// Building the struct changes both workers' resources, so each constructed instance
			// performs the transfer once.
			from.AddResources(-amount, ResourceType);
			to.AddResources(amount, ResourceType);
		}
	}
}
