/*
 * Keeps one refuel job per valid stockpile of a team. New jobs are added to the job store, and
 * invalid ones are dropped. A set of stockpiles that already have a job prevents duplicates. This
 * set is not serialized and is rebuilt from the job list after deserialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SeltaVel.Core;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.ResourceManagement;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobOverrides
{
	public class TeamRefulJobs
	{
		[JsonIgnore]
		private HashSet<Stockpile> _stockpilesWithJobs = new HashSet<Stockpile>();

		[JsonProperty]
		private List<RefuelAtStockpileJob> _refuelJobs = new List<RefuelAtStockpileJob>();

		[OnDeserialized]
		public void OnDeserialized(StreamingContext context)
		{
			foreach (RefuelAtStockpileJob refuelJob in _refuelJobs)
			{
				_stockpilesWithJobs.Add(refuelJob.Stockpile);
			}
		}

		public void CreateAndUpdateJobs(JobStore jobs, List<Stockpile> stockpiles, World world, AiExecutionReturn aiExecutionReturn)
		{
			ElementRemover.RemoveInvalidElements(_refuelJobs, delegate(RefuelAtStockpileJob job)
			{
				// Freeing the stockpile lets the loop below create a new job for it if the
				// stockpile is still valid.
				_stockpilesWithJobs.Remove(job.Stockpile);
			});
			foreach (Stockpile stockpile in stockpiles)
			{
				if (stockpile.Valid && !_stockpilesWithJobs.Contains(stockpile))
				{
					RefuelAtStockpileJob refuelAtStockpileJob = new RefuelAtStockpileJob(stockpile, world.Pathfinder, stockpile.Worker.Team, aiExecutionReturn);
					ExecutionManager.AddDebugText($"Created refuel job for stockpile at {stockpile.Worker.CurrentTile}");
					// Gives the job a very low importance factor before it enters the job store.
					refuelAtStockpileJob.ImportanceFactor = 1E-05f;
					_refuelJobs.Add(refuelAtStockpileJob);
					_stockpilesWithJobs.Add(refuelAtStockpileJob.Stockpile);
					jobs.AddJob(refuelAtStockpileJob);
				}
			}
		}
	}
}
