/*
 * Chains WorkerPath legs so a worker passes through a list of waypoints, the first of which is a
 * start tied to the worker. Leg i runs from waypoint i to waypoint i+1 and may use its own tile
 * cost function. PathStartIndex marks the current leg, whose start is swapped to the worker-linked
 * start. Validity, existence, length and recalculation skip earlier legs, and movement and
 * distance queries use only the current leg. GetPathCost still sums every leg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVel.Core;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths;
using SeltaVel.StrategicAi.Storage;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.Utils
{
	/// <summary>
	/// Provides a finder by which we can use to pathfind to a location
	/// </summary>
	public class WorkerPathWithWaypoints : IWorkerPath, IWorkerPathForAssessment, IWorkerPathForMovement, IValid
	{
		[JsonProperty]
		private IPathTarget _pathStart;

		[JsonProperty]
		private List<WorkerPath<IPathTarget>> _paths = new List<WorkerPath<IPathTarget>>();

		[JsonProperty]
		private List<IPathTarget> _waypoints = new List<IPathTarget>();

		[JsonIgnore]
		private WorldPathFinder _pathfinder = null;

		[JsonProperty]
		public double AllowedRandomOffset { get; set; }

		[JsonProperty]
		public int PathStartIndex { get; private set; }

		[JsonProperty]
		public IJobEvaluation Worker { get; private set; }

		[JsonProperty] 
		private ITileCostCalc[] _tileCostFunctions;

		[JsonIgnore]
		public bool IsValid
		{
			get
			{
				for (int i = PathStartIndex; i < _paths.Count; i++)
				{
					if (!_paths[i].IsValid)
						return false;
				}

				return true;
			}
		}

		[JsonProperty]
		public IProximityRequirement Origin { get; set; }

		public WorkerPathWithWaypoints(WorldPathFinder pathFinder, IJobEvaluation worker, IProximityRequirement origin, IPathTarget[] waypoints = null,
			ITileCostCalc[] tileCostFunctions = null)
		{
			Origin = origin;
			_pathfinder = pathFinder;
			Worker = worker;

			// Entry i serves the leg from waypoint i to waypoint i+1. For example, three passed
			// waypoints give four waypoints and three legs using entries 0 to 2, so a supplied
			// array needs at least one entry per leg.
			_tileCostFunctions = tileCostFunctions != null ? tileCostFunctions.ToArray() : null;

			_pathStart = new WorkerPathStart(worker);
			_waypoints.Add(_pathStart);
			if (waypoints != null)
			{
				foreach (var waypoint in waypoints)
				{
					AddWaypoint(waypoint);
				}
			}

			PathStartIndex = 0;
		}

		[JsonConstructor]
		private WorkerPathWithWaypoints()
		{
		}

		private void AddWaypoint(IPathTarget waypoint)
		{
			_waypoints.Add(waypoint);
			// The new leg runs from the previous waypoint to the one just added. Its origin is
			// null, so only the whole path reports itself to Origin.
			var path = new WorkerPath<IPathTarget>(_pathfinder, Worker, _waypoints[_waypoints.Count - 1], _waypoints[_waypoints.Count - 2], null,
				_tileCostFunctions?[_waypoints.Count - 2]);
			// The offset is copied when the leg is created; during construction the property still
			// holds its default.
			path.AllowedRandomOffset = AllowedRandomOffset;
			_paths.Add(path);
		}

		public void SetPathStartIndex(int index)
		{
			// Valid range is 0 to leg count minus one.
			if (index < 0 || index >= _paths.Count)
				throw new IndexOutOfRangeException();
			if (PathStartIndex == index)
				return;

			// The old leg's start is restored to its own waypoint before the worker-linked start
			// moves to the new leg, so at most one leg starts at the worker. For example, moving
			// to index 2 makes leg 2 start at _pathStart instead of waypoint 2.
			_paths[PathStartIndex].SetStart(_waypoints[PathStartIndex]);
			PathStartIndex = index;

			_paths[PathStartIndex].SetStart(_pathStart);
		}

		public void PostLoadInitiate(AIWorld.World world, AllWorkerStore workers)
		{
			_pathfinder = world.Pathfinder;
			_pathStart.PostLoadInitiate(world, workers);
			foreach (var path in _paths)
			{
				path.PostLoadInitiate(world, workers);
			}

			foreach (var waypoint in _waypoints)
			{
				waypoint.PostLoadInitiate(world, workers);
			}

			Origin?.InformOfWorkerPath(this);
		}

		public void GetPathDistances(List<double> result)
		{
			if (IsValid && DoesPathExist())
			{
				_paths[PathStartIndex].GetPathDistances(result);
			}
		}

		public void GetMoveOrderSources(List<IMoveOrderSource> result)
		{
			if (IsValid && DoesPathExist())
			{
				_paths[PathStartIndex].GetMoveOrderSources(result);
			}
		}

		public double GetPathCost()
		{
			// Sums from leg 0, not from PathStartIndex. A leg whose result is invalid contributes
			// positive infinity.
			return _paths.Sum(path => path.GetPathCost());
		}

		public bool DoesPathExist()
		{
			bool allPathsExist = true;
			RecalculatePathIfNeeded();
			for (int i = PathStartIndex; i < _paths.Count; i++)
			{
				allPathsExist &= _paths[i].DoesPathExist();
			}

			return allPathsExist;
		}

		public bool RecalculatePathIfNeeded()
		{
			var recalculated = false;
			for (int i = PathStartIndex; i < _paths.Count; i++)
			{
				// The non-short-circuit |= keeps checking every remaining leg after one has
				// recalculated.
				recalculated |= _paths[i].RecalculatePathIfNeeded();
			}

			return recalculated;
		}

		public double GetPathLength()
		{
			var length = 0.0;
			for (int i = PathStartIndex; i < _paths.Count; i++)
				length += _paths[i].GetPathLength();

			return length;
		}

		public void SetTarget(IPathTarget target)
		{
			// Only the final waypoint and the final leg's target change; earlier legs are
			// untouched.
			_waypoints[_waypoints.Count - 1] = target;
			_paths[_paths.Count - 1].SetTarget(target);
		}

		public bool IsSamePath(IWorkerPath path)
		{
			if (path == this)
				return true;

			// Matches any leg by reference, including legs before PathStartIndex.
			foreach (var leg in _paths)
			{
				if (path == leg)
					return true;
			}

			return false;
		}
	}
}
