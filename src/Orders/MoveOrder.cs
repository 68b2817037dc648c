/*
 * Describes a movement request for one worker, either to a point or to another fleet, as chosen by
 * the constructor used. The order also carries a repositioning allowance, a source identifier and
 * an optional speed limit. All properties are serialized, and every instance gets its own fresh
 * ObjectId.
 */
using System;
using SeltaVel.Core.Types;
using SeltaVel.Core.Id;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;
namespace SeltaVel.StrategicAi.Orders
{
	public class MoveOrder
	{
		[JsonProperty]
		public ObjectId Id { get; private set; } = new ObjectId(true);

		[JsonProperty]
		public MoveOrderType OrderType { get; private set; }

		[JsonProperty]
		public Worker Worker { get; private set; }

		[JsonProperty]
		public Vector3d Position { get; private set; }

		[JsonProperty]
		public ObjectId TargetFleetId { get; private set; }

		[JsonProperty]
		public double RandomOffset { get; private set; }

		[JsonProperty]
		public long SourceIdentifier { get; private set; }

		[JsonProperty]
		public float MaxSpeed { get; set; }

		/// <summary>
		/// Marking it obsolete with error=true stops normal code from calling it, while
		/// JsonConstructor still lets Newtonsoft.Json use it when deserializing.
		/// </summary>
		[Obsolete("Json only", true)]
		[JsonConstructor]
		public MoveOrder()
		{
		}

		public MoveOrder(Worker worker, Vector3d targetPosition, double allowableReposition, long sourceIdentifier)
		{
			OrderType = MoveOrderType.MoveToPoint;
			Worker = worker;
			Position = targetPosition;
			RandomOffset = allowableReposition;
			SourceIdentifier = sourceIdentifier;
		}

		public MoveOrder(Worker worker, Worker targetFleet, double allowableReposition, long sourceIdentifier)
		{
			OrderType = MoveOrderType.MoveToFleet;
			Worker = worker;
			// The target Worker converts implicitly to an ObjectId. Position keeps its default
			// value for fleet orders.
			TargetFleetId = targetFleet;
			RandomOffset = allowableReposition;
			SourceIdentifier = sourceIdentifier;
		}
	}
}
