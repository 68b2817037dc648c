/*
 * Sends existing workers along a path to a stockpile and, once they arrive, transfers material to
 * them from the stockpile's store. A proximity requirement supplies each worker's path and path
 * length, and a refuel requirement built on it is added next to it. A tentatively added worker
 * already gets a reservation in the store for the material it lacks for the trip. Subscribers then
 * have their reservations refreshed on every early update. LateUpdate switches each subscriber
 * between following the path and taking resources.
 */
using System;
using System.Collections.Generic;
using SeltaVel.Core;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Building;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.ResourceManagement;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobOverrides
{
	public class RefuelAtStockpileJob : Job
	{
		public enum RefuelJobState
		{
			FollowingPath,
			TakingResources
		}

		[JsonProperty]
		public ProximityRequirement _proximityRequirement;

		[JsonProperty]
		public CanRefuelRequirement _canRefuelRequirement;

		[JsonProperty]
		public Stockpile Stockpile { get; private set; }

		[JsonProperty]
		public JobWorkerStates<RefuelJobState> WorkerStates { get; private set; } = new JobWorkerStates<RefuelJobState>(RefuelJobState.FollowingPath);

		/// <summary>
		/// The job is never offered as a build target. Together with CanSpawnNewWorker returning
		/// false, only workers that already exist can take it.
		/// </summary>
		[JsonIgnore]
		public override bool CanBeBuildFor
		{
			get
			{
				return false;
			}
		}

		[JsonConstructor, Obsolete("Json constructor only", false)]
		public RefuelAtStockpileJob()
		{
		}

		public RefuelAtStockpileJob(Stockpile stockpile, WorldPathFinder pathfinder, Team ourTeam, AiExecutionReturn aiExecutionReturn)
			: base(aiExecutionReturn)
		{
			Stockpile = stockpile;
			AddProximityRequirement(pathfinder, ourTeam);
			// Must run after AddProximityRequirement, because the refuel requirement is given that
			// proximity requirement instance.
			_canRefuelRequirement = new CanRefuelRequirement(Stockpile, _proximityRequirement);
			base.Requirements.AddRequirement(_canRefuelRequirement);
			base.BaseAssessment = 1f;
			SetStateDescriptions();
		}

		private void AddProximityRequirement(WorldPathFinder pathfinder, Team team)
		{
			_proximityRequirement = new ProximityRequirement(3000f, Stockpile.Worker.AsPathTarget, pathfinder, team.AsPreferAlliedTiles);
			// Sets a 0.1 floor on the multiplier and leaves running costs out. It also lets the
			// path target shift randomly by up to half a path section.
			_proximityRequirement.MinimumMultiplier = 0.1f;
			_proximityRequirement.ConsiderRunningCosts = false;
			_proximityRequirement.AllowedRandomOffset = pathfinder.PathSectionSize * 0.5;
			base.Requirements.AddRequirement(_proximityRequirement);
		}

		private void SetStateDescriptions()
		{
			WorkerStates.SetStateDescription(RefuelJobState.FollowingPath, "Moving to stockpile to refuel");
			WorkerStates.SetStateDescription(RefuelJobState.TakingResources, "Refueling");
		}

		public override void PostLoadInitiate(Team ourTeam, List<Team> teams, World world, ExecutionManager executionManager, IVersionChangeInspector<Version> versioning)
		{
			base.PostLoadInitiate(ourTeam, teams, world, executionManager, versioning);
			_proximityRequirement.PostLoadInitiate(world, executionManager.AllWorkers);
			// The two requirements are serialized separately. The refuel requirement is therefore
			// pointed back at the loaded proximity requirement, so both use one instance. State
			// descriptions are set again, as in the constructor.
			_canRefuelRequirement.ProximityRequirement = _proximityRequirement;
			SetStateDescriptions();
		}

		private void UpdateReservations(Worker worker)
		{
			// An infinite length means there is no path. In that case the worker's earlier
			// reservation is left unchanged.
			double pathLength = _proximityRequirement.GetPathLength(worker);
			if (!double.IsInfinity(pathLength))
			{
				double tripCost = pathLength * worker.MaterialCostPerMeterTravelled * 1.1;
				// Reserves the trip cost minus the worker's spare material, never below zero.
				// Example: a 200 m path at 0.5 per meter gives 200*0.5*1.1 = 110. With 40 spare
				// the reservation is 70; with 150 spare it is 0.
				double resourceAmount = Math.Max(0.0, 0.0 - worker.SpareMaterial + tripCost);
				Stockpile.MaterialStore.MakeOrUpdateReservation(worker, resourceAmount);
			}
		}

		private void RemoveReservations(Worker worker)
		{
			Stockpile.MaterialStore.RemoveReservation(worker);
		}

		protected override void OnSubscriberAddedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
		{
			// Starts the worker on the path the proximity requirement computed. It also issues an
			// order that switches the worker's supply type off.
			worker.MovementModule.FollowPath(_proximityRequirement.GetWorkerPath(worker));
			WorkerStates.AddWorker(worker, aiExecutionReturn);
			aiExecutionReturn.SupplyGroupOrders.Add(new SupplyTypeOrder
			{
				Worker = worker,
				SupplyType = SupplyType.Off
			});
		}

		protected override void OnSubscriberRemovedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
		{
			worker.MovementModule.StopFollowingPath(aiExecutionReturn);
			WorkerStates.RemoveWorker(worker, aiExecutionReturn);
			aiExecutionReturn.WorkerDescriptions.Remove(worker, this);
		}

		protected override void OnSubscriberAddedTemporary(Worker worker)
		{
			UpdateReservations(worker);
		}

		protected override void OnSubscriberRemovedTemporary(Worker worker)
		{
			RemoveReservations(worker);
			Stockpile.MaterialStore.RemoveReservation(worker);
		}

		public override bool CanSpawnNewWorker(ItemToBuild itemToBuild)
		{
			return false;
		}

		public override bool CanSpawnWorkerAsDeadBlueprint(ItemToBuild itemToBuild, out DeadBlueprintsSpawnInfo spawnInfo)
		{
			spawnInfo = null;
			return false;
		}

		protected override void EarlyUpdateInternal(AiExecutionReturn aiExecutionReturn)
		{
			// Path length and spare material change as workers move, so reservations are
			// recomputed on every update.
			foreach (Worker currentSubscriber in base.CurrentSubscribers)
			{
				UpdateReservations(currentSubscriber);
			}
		}

		protected override JobStatus GetStatusInternal()
		{
			// The job is cancelled once the stockpile is invalid. It never reports Finished.
			if (Stockpile.Valid)
			{
				return JobStatus.Unfinished;
			}
			return JobStatus.Cancelled;
		}

		public override void LateUpdate(AiExecutionReturn aiExecutionReturn)
		{
			foreach (Worker currentSubscriber in base.CurrentSubscribers)
			{
				// A worker has arrived when its path is completed within its blockading range. The
				// transfer then repeats on every late update for as long as the worker stays
				// subscribed.
				if (currentSubscriber.MovementModule.IsPathCompleted(currentSubscriber.BlockadingRange))
				{
					WorkerStates.SetWorkerState(currentSubscriber, RefuelJobState.TakingResources, aiExecutionReturn);
					Stockpile.MaterialStore.DoResourceTransfer(currentSubscriber, aiExecutionReturn);
				}
				else
				{
					WorkerStates.SetWorkerState(currentSubscriber, RefuelJobState.FollowingPath, aiExecutionReturn);
				}
			}
		}
	}
}
