/*
 * Holds one build decision: what to build, which builder does it, its score and its owning job.
 * Only Id and Job are serialized; the other values exist only in memory.
 */
using SeltaVel.StrategicAi.Building;
using SeltaVel.StrategicAi.Jobs;
using Newtonsoft.Json;
namespace SeltaVel.StrategicAi.Orders
{
	public struct BuildOrder
	{
		[JsonIgnore]
		public ItemToBuild ItemToBuild { get; }

		[JsonIgnore]
		public BuilderUnit BuilderUnit { get; }

		[JsonIgnore]
		public float Score { get; }

		[JsonProperty]
		public Core.Id.ObjectId Id { get; set; }

		[JsonIgnore]
		public DeadBlueprintsSpawnInfo DeadBlueprintsSpawnInfo { get; }

		/// <summary>
		/// An order counts as dead exactly when spawn info for dead blueprints was supplied.
		/// </summary>
		[JsonIgnore]
		public bool Dead => DeadBlueprintsSpawnInfo != null;

		[JsonProperty]
		public Job Job { get; private set; }

		public BuildOrder(ItemToBuild item, BuilderUnit builder, float score, Job job, DeadBlueprintsSpawnInfo deadBlueprintsSpawnInfo = null)
		{
			ItemToBuild = item;
			BuilderUnit = builder;
			Score = score;
			Job = job;
			// The id starts null and has to be assigned separately through the setter.
			Id = null;
			DeadBlueprintsSpawnInfo = deadBlueprintsSpawnInfo;
		}
	}
}
