/*
 * Runs one territory's repair job under a shared master. The job reserves stockpile material for
 * its workers and moves each one through a per-worker state of fetching material, travelling to
 * the territory and repairing. The master holds state shared across its jobs: worker states, the
 * subscriber set, the list of workers needing repairs and reservation notifications. When there is
 * a stockpile, a worker whose fetch path is complete gets its material and is handed back to the
 * master for a job without a stockpile. After deserialization, PostLoadInitiate must run to
 * restore the path finder and team, which are not serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths;
using SeltaVel.StrategicAi.Jobs.JobSkillOverrides;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.ResourceManagement;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.Building;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobOverrides
{
	public class RepairStructuresJob : JobWithMaster<RepairStructuresMaster>
	{
		/// <summary>
		/// The master itself serves as the job group, so every job under one master is grouped
		/// together.
		/// </summary>
		[JsonIgnore]
		public override IJobGroup JobGroup
		{
			get
			{
				return base.Master;
			}
		}

		public override string GetDescriptionString()
		{
			return string.Format("Repair job by {0} for tile {1}", this._ourTeam, this.Territory.Tile);
		}

		/// <summary>
		/// Order matters: the team comes from the territory link, GenWaypointsRequirement needs the
		/// path finder, team and stockpile already set, and the material skill is built last
		/// because it takes the proximity requirement it creates.
		/// </summary>
		public RepairStructuresJob(RepairStructuresMaster master, Territory territory, Stockpile stockpile, JobSkillWithoutSuitability materialSkillLevel, WorldPathFinder pathFinder, AiExecutionReturn aiExecutionReturn) : base(master, aiExecutionReturn)
		{
			this.Name = "repair structures job";
			this.Territory = new TerritoryLink(territory);
			this._pathFinder = pathFinder;
			this._ourTeam = this.Territory.OurTeam;
			this.Stockpile = stockpile;
			double minimumAmount = Math.Min(10000.0, this._totalMaterialsNeeded * 0.9);
			// All-or-nothing: a worker either meets the full repair capability or does not count
			// toward it.
			this.Requirements.AddRequirement<RepairCapabilityRequirement>(new RepairCapabilityRequirement(1f)
			{
				AllOrNothing = true
			});
			this.GenWaypointsRequirement();
			this._accessToMaterialSkill = new AccessToResourceSkill(materialSkillLevel, (stockpile != null) ? stockpile.MaterialStore : null, ResourceType.Material, minimumAmount, this._proximityRequirement);
			this.Skills.AddSkill<AccessToResourceSkill>(this._accessToMaterialSkill);
		}

		protected override void RelinkSharedJobs(RepairStructuresMaster master)
		{
			// Points this job's material skill at the master's shared skill, so material access is
			// counted across all of the master's jobs.
			this._accessToMaterialSkill.SharedSkill = master.SharedMaterialsSkill;
		}

		[JsonConstructor]
		public RepairStructuresJob()
		{
		}

		/// <summary>
		/// Restores the fields marked JsonIgnore, then re-initialises the proximity requirement
		/// before handing it back to the material skill.
		/// </summary>
		public override void PostLoadInitiate(Team ourTeam, List<Team> teams, World world, ExecutionManager executionManager, IVersionChangeInspector<Version> versioning)
		{
			base.PostLoadInitiate(ourTeam, teams, world, executionManager, versioning);
			this._pathFinder = world.Pathfinder;
			this._ourTeam = ourTeam;
			this.Territory.PostLoadInitiate(teams, world);
			this._proximityRequirement.PostLoadInitiate(world, executionManager.AllWorkers);
			this._accessToMaterialSkill.ProximityRequirement = this._proximityRequirement;
		}

		private void GenWaypointsRequirement()
		{
			IPathTarget[] waypoints;
			// With a stockpile, the worker goes to the stockpile first and then to the territory's
			// garrison location; without one, it goes straight to the garrison location.
			if (this.Stockpile != null)
			{
				waypoints = new IPathTarget[]
				{
					this.Stockpile.Worker.AsPathTarget,
					new GarrisonLocationPathTarget(this.Territory.Territory)
				};
			}
			else
			{
				waypoints = new IPathTarget[]
				{
					new GarrisonLocationPathTarget(this.Territory.Territory)
				};
			}
			// Proximity range is 3000, and routing avoids enemy tiles and prefers our own.
			this._proximityRequirement = new ProximityWithWaypointsRequirement(3000f, waypoints, this._pathFinder, this._ourTeam.AsNoEnemyTilesPreferOwnTiles);
			this._proximityRequirement.MinimumMultiplier = 0.1f;
			// Lets waypoint positions vary by up to half a path section, so workers do not all
			// converge on one point.
			this._proximityRequirement.AllowedRandomOffset = this._pathFinder.PathSectionSize * 0.5;
			this.Requirements.AddRequirement<ProximityWithWaypointsRequirement>(this._proximityRequirement);
		}

		public override bool IsProperlyConfigured()
		{
			if (!base.IsProperlyConfigured())
			{
				return false;
			}
			if (base.Master == null)
			{
				return false;
			}
			if (this._pathFinder == null)
			{
				return false;
			}
			if (this._ourTeam == null)
			{
				return false;
			}
			// Reference comparisons confirm that the skill and requirement held in fields are the
			// same instances registered with the job.
			if (this._accessToMaterialSkill == null || !this.Skills.Skills.Any((IJobSkill t) => t == this._accessToMaterialSkill))
			{
				return false;
			}
			if (this._proximityRequirement == null || !this.Requirements.Requirements.Any((JobRequirement t) => t == this._proximityRequirement))
			{
				return false;
			}
			return true;
		}

		public void SetTotalMaterialsNeeded(double totalMaterialsNeeded)
		{
			this._totalMaterialsNeeded = totalMaterialsNeeded;
			// Caps the minimum at 90% of the total but no more than 10000: a total of 5000 gives
			// 4500, and a total of 20000 gives 10000.
			this._accessToMaterialSkill.MinimumAmount = Math.Min(10000.0, this._totalMaterialsNeeded * 0.9);
		}

		public void SetMaterialsStillNeeded(double materialsStillNeeded)
		{
			this._materialsStillNeeded = materialsStillNeeded;
		}

		protected override void OnSubscriberAddedTemporary(Worker worker)
		{
			if (this.Stockpile != null)
			{
				// Reservation is limited by free cargo space. With 2000 still needed, 500 spare
				// and a capacity of 8000: min(12500, 7500) gives 7500.
				double amount = Math.Min(this._materialsStillNeeded + worker.SpareMaterial + 10000.0, worker.CargoCapacityMaterial - worker.SpareMaterial);
				this.Stockpile.MaterialStore.MakeNewReservation(worker, amount);
				base.Master.ReservationChanged();
			}
		}

		protected override void OnSubscriberRemovedTemporary(Worker worker)
		{
			if (this.Stockpile != null)
			{
				this.Stockpile.MaterialStore.RemoveReservation(worker);
				base.Master.ReservationChanged();
			}
		}

		/// <summary>
		/// Without a stockpile there is nothing to fetch, so the worker goes straight to
		/// MovingToTerritory.
		/// </summary>
		protected override void OnSubscriberAddedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
		{
			worker.MovementModule.FollowPath(this._proximityRequirement.GetWorkerPath(worker));
			base.Master.WorkerStates.AddWorker(worker, aiExecutionReturn);
			if (this.Stockpile == null)
			{
				base.Master.WorkerStates.SetWorkerState(worker, RepairStructuresJob.RepairStructuresJobState.MovingToTerritory, aiExecutionReturn, null);
			}
			base.Master.AllSubscribers.Add(worker);
			aiExecutionReturn.SupplyGroupOrders.Add(new SupplyTypeOrder
			{
				Worker = worker,
				SupplyType = SupplyType.Off
			});
		}

		protected override void OnSubscriberRemovedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
		{
			// Undoes the subscription: clears the path override, stops movement and forgets the
			// repair target, state and subscriber entry.
			this._proximityRequirement.RemoveSpecialTarget(worker);
			worker.MovementModule.StopFollowingPath(aiExecutionReturn);
			this._repairTargets.Remove(worker.Id.Id);
			base.Master.WorkerStates.RemoveWorker(worker, aiExecutionReturn);
			base.Master.AllSubscribers.Remove(worker);
		}

		public override void LateUpdate(AiExecutionReturn aiExecutionReturn)
		{
			// Iterates backwards so that removing the current worker from the list, as moving it
			// to another job may do, does not skip later entries.
			for (int i = base.CurrentSubscribers.Count - 1; i >= 0; i--)
			{
				Worker worker = base.CurrentSubscribers[i];
				if (base.Master.WorkerStates.GetState(worker) == RepairStructuresJob.RepairStructuresJobState.GettingResources && worker.MovementModule.IsPathCompleted(worker.BlockadingRange))
				{
					base.Master.WorkerStates.SetWorkerState(worker, RepairStructuresJob.RepairStructuresJobState.MovingToTerritory, aiExecutionReturn, null);
					// Transfers the reserved material, then hands the worker off; continue skips
					// the remaining checks for it.
					this.Stockpile.MaterialStore.DoResourceTransfer(worker, aiExecutionReturn);
					base.Master.MoveWorkerToNoStockpileJob(worker, this, aiExecutionReturn);
					continue;
				}
				// Arrival switches the worker to repairing in the same pass, so the next check
				// picks a target straight away.
				if (base.Master.WorkerStates.GetState(worker) == RepairStructuresJob.RepairStructuresJobState.MovingToTerritory && worker.MovementModule.IsPathCompleted(worker.BlockadingRange))
				{
					base.Master.WorkerStates.SetWorkerState(worker, RepairStructuresJob.RepairStructuresJobState.RepairingStructures, aiExecutionReturn, null);
				}
				if (base.Master.WorkerStates.GetState(worker) == RepairStructuresJob.RepairStructuresJobState.RepairingStructures)
				{
					Worker repairTarget;
					// A new target is chosen when none is recorded or the current one no longer
					// has positive damage.
					if (!this._repairTargets.TryGetValue(worker, out repairTarget) || repairTarget.Damage <= 0.0)
					{
						repairTarget = this.GetBestRepairTarget(worker);
						if (repairTarget != null)
						{
							this._repairTargets[worker] = repairTarget;
							// The special target redirects the worker's path toward the unit being
							// repaired.
							this._proximityRequirement.SetSpecialTarget(worker, repairTarget.AsPathTarget);
						}
						else
						{
							this._repairTargets.Remove(worker);
						}
					}
				}
			}
		}

		/// <summary>
		/// Picks the reachable candidate closest in straight-line distance, not path length. Ties
		/// keep the first candidate found, and the result is null when the list is empty or nothing
		/// is reachable.
		/// </summary>
		private Worker GetBestRepairTarget(Worker worker)
		{
			Worker bestTarget = null;
			double bestDistance = double.PositiveInfinity;
			foreach (Worker candidate in base.Master.WorkersNeedingRepairs)
			{
				if (this._pathFinder.IsPositionReachable(worker, candidate))
				{
					double distance = Vector3d.Distance(worker.Position, candidate.Position);
					if (distance < bestDistance)
					{
						bestTarget = candidate;
						bestDistance = distance;
					}
				}
			}
			return bestTarget;
		}

		private void UpdateReservations(Worker worker)
		{
			if (this.Stockpile != null)
			{
				double amountReservedByWorker = this.Stockpile.MaterialStore.GetAmountReservedByWorker(worker);
				// Tops up the reservation to fill free cargo. With 3000 still needed, capacity
				// 8000, spare 1000 and 5000 reserved: min(3000, 2000) gives 2000, so the
				// reservation becomes 7000.
				double amount = Math.Min(this._materialsStillNeeded, worker.CargoCapacityMaterial - worker.SpareMaterial - amountReservedByWorker);
				if (amount > 0.0 && this.Stockpile.MaterialStore.Available > 0.0)
				{
					this.Stockpile.MaterialStore.MakeOrUpdateReservation(worker, amountReservedByWorker + amount);
				}
			}
			// Removing and re-adding the skill refreshes its view of the worker's material.
			this._accessToMaterialSkill.RemoveSkillFromWorker(worker);
			this._accessToMaterialSkill.AddSkillFromWorker(worker);
			base.Master.ReservationChanged();
		}

		/// <summary>
		/// Sums, over all subscribers, the material carried plus the amount reserved for each at
		/// the stockpile.
		/// </summary>
		public double AmountAvailable()
		{
			double total = 0.0;
			foreach (Worker worker in base.CurrentSubscribers)
			{
				total += this.AmountAvailable(worker);
			}
			return total;
		}

		private double AmountAvailable(Worker worker)
		{
			if (this.Stockpile == null)
			{
				return worker.SpareMaterial;
			}
			return worker.SpareMaterial + this.Stockpile.MaterialStore.GetAmountReservedByWorker(worker);
		}

		/// <summary>
		/// Runs before LateUpdate, so reservations match current cargo before states advance.
		/// </summary>
		protected override void EarlyUpdateInternal(AiExecutionReturn executionReturn)
		{
			foreach (Worker worker in base.CurrentSubscribers)
			{
				this.UpdateReservations(worker);
			}
		}

		protected override JobStatus GetStatusInternal()
		{
			// Cancellation takes precedence: a lost territory or an invalid stockpile cancels even
			// a job that would count as finished.
			if (this.Territory.Territory == null || !this.Territory.Territory.OwnedByUs || (this.Stockpile != null && !this.Stockpile.Valid))
			{
				return JobStatus.Cancelled;
			}
			// The job finishes only once the total needed has been set to exactly zero.
			if (this._totalMaterialsNeeded == 0.0)
			{
				return JobStatus.Finished;
			}
			return JobStatus.Unfinished;
		}

		public override void OnJobRemoved()
		{
			base.Master.OnJobRemoved(this);
		}

		[JsonProperty]
		public TerritoryLink Territory { get; private set; }

		[JsonProperty]
		public Stockpile Stockpile { get; private set; }

		public bool Updated { get; set; } = true;

		/// <summary>
		/// Current repair target for each worker, keyed by worker id.
		/// </summary>
		[JsonProperty]
		private Dictionary<int, Worker> _repairTargets = new Dictionary<int, Worker>();

		[JsonProperty]
		private ProximityWithWaypointsRequirement _proximityRequirement;

		[JsonProperty]
		private double _totalMaterialsNeeded;

		[JsonProperty]
		private double _materialsStillNeeded;

		/// <summary>
		/// Not serialized; PostLoadInitiate restores it from the world.
		/// </summary>
		[JsonIgnore]
		private WorldPathFinder _pathFinder;

		[JsonIgnore]
		private Team _ourTeam;

		[JsonProperty]
		private AccessToResourceSkill _accessToMaterialSkill;

		public enum RepairStructuresJobState
		{
			GettingResources,
			MovingToTerritory,
			RepairingStructures,
			Done
		}
	}
}
