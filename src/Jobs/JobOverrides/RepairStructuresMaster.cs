/*
 * Coordinates structure repair in one territory through a group of repair jobs. There is one job
 * without a stockpile plus one per valid stockpile, and all of them share a material skill and a
 * worker-state table. Each Update creates any missing stockpile jobs, then totals the damage of
 * stationary, damaged own workers as the repair cost and sets the shared skill need from it. It
 * then gives every job that total and the shortfall left after subtracting what all jobs have
 * available. Reservation changes rerun only the last two steps. The group stays valid until its
 * no-stockpile job is cancelled or finished.
 */
using System;
using System.Collections.Generic;
using SeltaVel.Core;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Building;
using SeltaVel.StrategicAi.ResourceManagement;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobOverrides
{
	public class RepairStructuresMaster : IValid, IJobGroup
	{
		[JsonProperty]
		private RepairStructuresJob _repairJobWithoutStockpile;

		[JsonProperty]
		private double _repairCost;

		[JsonIgnore]
		private IEnumerable<Stockpile> _stockpiles;

		[JsonIgnore]
		private JobStore _jobStore;

		/// <summary>
		/// Not serialized. PostLoadInitiate rebuilds it from _allRepairJobs, which holds the
		/// no-stockpile job and every stockpile job.
		/// </summary>
		[JsonIgnore]
		private Dictionary<Stockpile, RepairStructuresJob> _repairJobsWithStockpile = new Dictionary<Stockpile, RepairStructuresJob>();

		[JsonProperty]
		private List<RepairStructuresJob> _allRepairJobs = new List<RepairStructuresJob>();

		/// <summary>
		/// Recomputed from the jobs by UpdateTotalAvailable and not marked for serialization.
		/// </summary>
		private double _totalAvailable;

		private double _stillNeeded;

		[JsonProperty]
		private float _baseImportanceFactor;

		[JsonIgnore]
		public IEnumerable<RepairStructuresJob> RepairJobs
		{
			get
			{
				return _allRepairJobs;
			}
		}

		[JsonProperty]
		public TerritoryLink Territory { get; private set; }

		[JsonProperty]
		public JobSkillWithoutSuitability SharedMaterialsSkill { get; set; } = new JobSkillWithoutSuitability();

		public List<Worker> WorkersNeedingRepairs = new List<Worker>();

		public List<Worker> AllSubscribers = new List<Worker>();

		[JsonProperty]
		public JobWorkerStates<RepairStructuresJob.RepairStructuresJobState> WorkerStates { get; private set; } = new JobWorkerStates<RepairStructuresJob.RepairStructuresJobState>(RepairStructuresJob.RepairStructuresJobState.GettingResources);

		[JsonIgnore]
		public bool IsValid
		{
			get
			{
				return !GetCancelledOrFinished();
			}
		}

		public RepairStructuresMaster(Territory territory, IEnumerable<Stockpile> stockpiles, JobStore jobStore, WorldPathFinder pathFinder, AiExecutionReturn aiExecutionReturn)
		{
			Territory = new TerritoryLink(territory);
			_stockpiles = stockpiles;
			_jobStore = jobStore;
			// The no-stockpile job gets a null stockpile and goes into the job store at once.
			// Stockpile jobs are created later, on demand, by GetJob.
			_repairJobWithoutStockpile = new RepairStructuresJob(this, Territory.Territory, null, SharedMaterialsSkill, pathFinder, aiExecutionReturn);
			_repairJobWithoutStockpile.ImportanceFactor = BaseImportanceFactor;
			_jobStore.AddJob(_repairJobWithoutStockpile);
			_allRepairJobs.Add(_repairJobWithoutStockpile);
			// The setter also pushes the factor into every job, so the no-stockpile job ends up
			// with 1.
			BaseImportanceFactor = 1f;
			SetStateDescriptions();
		}

		[JsonConstructor]
		public RepairStructuresMaster()
		{
		}

		private void SetStateDescriptions()
		{
			WorkerStates.SetStateDescription(RepairStructuresJob.RepairStructuresJobState.GettingResources, "Getting material to repair a structure");
			WorkerStates.SetStateDescription(RepairStructuresJob.RepairStructuresJobState.MovingToTerritory, "Moving to a structure to repair it");
			WorkerStates.SetStateDescription(RepairStructuresJob.RepairStructuresJobState.RepairingStructures, "Repairing structures");
		}

		public void PostLoadInitiate(World world, Team team, IEnumerable<Stockpile> stockpiles, JobStore jobs)
		{
			Territory.PostLoadInitiate(team, world);
			_stockpiles = stockpiles;
			_jobStore = jobs;
			// Jobs load without a master, so each is relinked to this instance. Stockpile jobs are
			// also indexed by their stockpile again.
			foreach (RepairStructuresJob repairJob in _allRepairJobs)
			{
				repairJob.ReconfigureMaster(this);
				if (repairJob.Stockpile != null)
				{
					_repairJobsWithStockpile.Add(repairJob.Stockpile, repairJob);
				}
			}
			SetStateDescriptions();
		}

		private RepairStructuresJob GetJob(WorldPathFinder pathfinder, Stockpile stockpile, AiExecutionReturn aiExecutionReturn)
		{
			// Keeps at most one job per stockpile. A new job also goes into the job store, and the
			// importance factors are applied again.
			if (!_repairJobsWithStockpile.TryGetValue(stockpile, out var job))
			{
				job = new RepairStructuresJob(this, Territory.Territory, stockpile, SharedMaterialsSkill, pathfinder, aiExecutionReturn);
				_repairJobsWithStockpile.Add(stockpile, job);
				_allRepairJobs.Add(job);
				_jobStore.AddJob(job);
				SetImportanceFactors();
			}
			return job;
		}

		public void Update(WorldPathFinder pathfinder, AiExecutionReturn aiExecutionReturn)
		{
			foreach (Stockpile stockpile in _stockpiles)
			{
				if (stockpile.Valid)
				{
					GetJob(pathfinder, stockpile, aiExecutionReturn);
				}
			}
			// Order matters here. UpdateRepairCost refills WorkersNeedingRepairs, which the next
			// step reads. The shortfall needs both the cost and the freshly summed availability.
			UpdateRepairCost();
			UpdateRepairingSkill(pathfinder);
			UpdateMaterialSkillLevels();
			UpdateTotalAvailable();
			UpdateStillNeeded();
		}

		private void UpdateTotalAvailable()
		{
			_totalAvailable = 0.0;
			foreach (RepairStructuresJob repairJob in _allRepairJobs)
			{
				_totalAvailable += repairJob.AmountAvailable();
			}
		}

		private void UpdateStillNeeded()
		{
			// Example: a cost of 500 with 300 available leaves 200 still needed for every job.
			// With 600 available it is 0.
			_stillNeeded = Math.Max(0.0, _repairCost - _totalAvailable);
			foreach (RepairStructuresJob repairJob in _allRepairJobs)
			{
				repairJob.SetMaterialsStillNeeded(_stillNeeded);
			}
		}

		private void UpdateRepairCost()
		{
			_repairCost = 0.0;
			WorkersNeedingRepairs.Clear();
			foreach (Worker ownWorker in Territory.Territory.OwnWorkers)
			{
				// Only stationary workers with positive damage count, and each adds its raw damage
				// to the cost.
				if (ownWorker.Damage > 0.0 && ownWorker.IsStationary)
				{
					_repairCost += ownWorker.Damage;
					WorkersNeedingRepairs.Add(ownWorker);
				}
			}
			foreach (RepairStructuresJob repairJob in _allRepairJobs)
			{
				repairJob.SetTotalMaterialsNeeded(_repairCost);
			}
		}

		private void UpdateRepairingSkill(WorldPathFinder pathfinder)
		{
			foreach (Worker damagedWorker in WorkersNeedingRepairs)
			{
				bool reachableFromLand = pathfinder.IsPositionReachableFromLand(damagedWorker);
				bool reachableFromWater = pathfinder.IsPositionReachableFromWater(damagedWorker);
				float repairSkillNeeded = WorkerDamageToNeededRepairSkill(damagedWorker.Damage);
			}
		}

		private void UpdateMaterialSkillLevels()
		{
			SharedMaterialsSkill.ResetSkillNeeded();
			// The needed skill amount is reset and then set to the whole repair cost, so it drops
			// to zero when nothing is damaged.
			SharedMaterialsSkill.AddNeededSkill((float)_repairCost, true, true, true);
		}

		public float WorkerDamageToNeededRepairSkill(double damage)
		{
			// Example: damage of 250000 gives 2.5 + 1 = 3.5, and an undamaged worker gives 1.
			return (float)(damage / 100000.0) + 1f;
		}

		public void ReservationChanged()
		{
			UpdateTotalAvailable();
			UpdateStillNeeded();
		}

		[JsonIgnore]
		public float BaseImportanceFactor
		{
			get
			{
				return _baseImportanceFactor;
			}
			set
			{
				_baseImportanceFactor = value;
				SetImportanceFactors();
			}
		}

		[JsonIgnore]
		public float ImportanceFactor
		{
			get
			{
				return _baseImportanceFactor;
			}
		}

		public void SetImportanceFactors()
		{
			_repairJobWithoutStockpile.ImportanceFactor = _baseImportanceFactor;
			foreach (RepairStructuresJob stockpileJob in _repairJobsWithStockpile.Values)
			{
				// Stockpile jobs rank just below the no-stockpile job: with a base of 1, they get
				// 0.99.
				stockpileJob.ImportanceFactor = _baseImportanceFactor * 0.99f;
			}
		}

		public void MoveWorkerToNoStockpileJob(Worker worker, RepairStructuresJob currentJob, AiExecutionReturn aiExecutionReturn)
		{
			// Moves the worker from its current job into the no-stockpile job.
			currentJob.RemoveWorker(worker);
			_repairJobWithoutStockpile.AddWorker(worker);
		}

		public void OnJobRemoved(RepairStructuresJob job)
		{
			// Only stockpile jobs are in the lookup, but every job is dropped from the full list.
			if (job.Stockpile != null)
			{
				_repairJobsWithStockpile.Remove(job.Stockpile);
			}
			_allRepairJobs.Remove(job);
		}

		public bool IsProperlyConfigured()
		{
			if (Territory.Territory == null)
			{
				return false;
			}
			return true;
		}

		public bool GetCancelledOrFinished()
		{
			JobStatus status = _repairJobWithoutStockpile.GetStatus();
			return status == JobStatus.Cancelled || status == JobStatus.Finished;
		}

		public void AddJobsToList(List<Job> list)
		{
			foreach (RepairStructuresJob repairJob in _allRepairJobs)
			{
				list.Add(repairJob);
			}
		}
	}
}
