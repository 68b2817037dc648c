/*
 * Caches one pathfinding result from a start target to a goal target for a worker, and reuses it
 * until it goes stale. Cost, length and existence queries first call RecalculatePathIfNeeded. That
 * check recalculates when the start, the optional second start or the end has moved into a
 * different pathfinder section. Otherwise it keeps the cached path for five iterations after an
 * update, and after that only while the tile cost along it has not risen. A recalculation searches
 * from the main start and, if the start offers a second position in another section, also from
 * there, keeping whichever is cheaper after a distance penalty. The pathfinder is not serialized,
 * so PostLoadInitiate must run before any query after loading.
 */
using System;
using System.Collections.Generic;
using SeltaVel.Core;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.AIWorld.Pathfinding;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths;
using SeltaVel.StrategicAi.Storage;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.Utils
{
	/// <summary>
	/// Provides a finder by which we can use to pathfind to a location
	/// </summary>
	/// <typeparam name="TTarget">The type of the target for this link</typeparam>
	public class WorkerPath<TTarget> : IWorkerPath, IWorkerPathForAssessment, IWorkerPathForMovement, IValid
		where TTarget : class, IPathTarget
	{
		[JsonIgnore]
		private WorldPathFinder _pathfinder = null;

		[JsonProperty]
		private Vector2i _lastEndSection;

		[JsonProperty]
		private Vector2i _lastStartSection;

		[JsonProperty]
		private Vector2i? _lastAlternateStartSection;

		[JsonProperty]
		private ITileCostCalc _tileCost;

		[JsonProperty]
		private bool _usesAlternateStart;

		[JsonProperty]
		private double _pathCost;

		[JsonProperty]
		private double _lastPathCostFromTiles;

		[JsonProperty]
		public TTarget Target { get; protected set; }

		[JsonProperty]
		public IPathTarget Start { get; private set; }


		[JsonProperty]
		public double AllowedRandomOffset { get; set; }

		[JsonProperty]
		public IProximityRequirement Origin { get; set; }

		[JsonIgnore]
		public bool IsValid => Start != null && Start.IsValid && Target != null && Target.IsValid;

		public void GetPathDistances(List<double> result)
		{
			if (IsValid && DoesPathExist())
			{
				for (int i = 0; i < PathFindReturn.Steps; i++)
					result.Add(PathFindReturn.Distances[i]);
			}
		}

		public void GetMoveOrderSources(List<IMoveOrderSource> result)
		{
			if (IsValid && DoesPathExist())
			{
				// Every step except the last contributes its section. The final leg is replaced by
				// the target's own move order source.
				for (int i = 0; i < PathFindReturn.Steps - 1; i++)
					result.Add(PathFindReturn.Sections[i]);

				result.Add(Target.GetMoveOrderSource());
			}
		}

		public void PostLoadInitiate(AIWorld.World world, AllWorkerStore workers)
		{
			_pathfinder = world.Pathfinder;
			Start?.PostLoadInitiate(world, workers);
			Target?.PostLoadInitiate(world, workers);
			Origin?.InformOfWorkerPath(this);
			PathFindReturn.PostLoadInitiate(world);
		}

		[JsonProperty]
		public IJobEvaluation Worker { get; private set; }

		[JsonProperty]
		public WorldPathFinder.PathFindReturn PathFindReturn { get; private set; } = new WorldPathFinder.PathFindReturn();

		/// <summary>
		/// Starting at long.MinValue makes the five-iteration grace check fail until a
		/// recalculation through RecalculatePathIfNeeded. SetStart and SetTarget recalculate
		/// without updating this value.
		/// </summary>
		[JsonProperty]
		private long _lastUpdateIteration = long.MinValue;

		//For checking if a second path is shorter
		private WorldPathFinder.PathFindReturn _secondPathFindReturn = new WorldPathFinder.PathFindReturn();

		public WorkerPath(WorldPathFinder pathFinder, IJobEvaluation worker, TTarget targetPosition,
			IPathTarget startingPosition, IProximityRequirement origin, ITileCostCalc tileCostFunction = null)
		{
			_pathfinder = pathFinder;
			Target = targetPosition;
			_tileCost = tileCostFunction;
			Start = startingPosition;
			Worker = worker;
			Origin = origin;
		}

		/// <summary>
		/// A different start triggers an immediate recalculation; passing the same reference does
		/// nothing.
		/// </summary>
		public void SetStart(IPathTarget newStart)
		{
			if (Start != newStart)
			{
				Start = newStart;
				RecalculatePath();
			}
		}

		public void SetTarget(TTarget newTarget)
		{
			if (Target != newTarget)
			{
				Target = newTarget;
				RecalculatePath();
			}
		}

		[JsonConstructor]
		private WorkerPath()
		{
		}

		private double CalculateCostFromTiles()
		{
			if (!PathFindReturn.IsValid || !PathFindReturn.Success)
				return 0;

			// With no cost function this returns 0, so the tile cost comparison in
			// IsPathStillValid (0 <= 0) keeps the path.
			if (_tileCost == null)
			{
				return 0;
			}

			double costFromTiles = 0;
			var tileCosts = _tileCost.GetTileCosts();
			// Each crossed tile's cost is weighted by the distance travelled through it. For
			// example, tiles costing 2 and 0.5 crossed for 10 and 4 units give 2*10 + 0.5*4 = 22.
			for (int i = 0; i < PathFindReturn.IntersectedTiles.Count; i++)
			{
				var tileIndex = PathFindReturn.IntersectedTiles[i].Tile;
				costFromTiles += tileCosts[tileIndex.x, tileIndex.y] * PathFindReturn.IntersectedTiles[i].Distance;
			}

			return costFromTiles;
		}

		public double GetPathCost()
		{
			RecalculatePathIfNeeded();

			if (PathFindReturn.IsValid)
			{
				return _pathCost;
			}

			return double.PositiveInfinity;
		}

		public double GetPathLength()
		{
			RecalculatePathIfNeeded();

			if (PathFindReturn.IsValid)
			{
				return PathFindReturn.TotalLength;
			}

			return double.PositiveInfinity;
		}

		public bool DoesPathExist()
		{
			RecalculatePathIfNeeded();

			if (PathFindReturn.IsValid)
			{
				return PathFindReturn.IsValid && PathFindReturn.Success;
			}

			return false;
		}

		private IPathfindingSection GetPathStart(bool useAlternate)
		{
			Vector3d startPos;
			if (useAlternate)
			{
				var pos = Start.GetSecondTargetPosition(Worker, this);

				if (pos.HasValue)
				{
					startPos = pos.Value;
				}
				else
				{
					// No second position gives null, and callers read ?.Index, so a start without
					// one compares as a null section.
					return null;
				}
			}
			else
			{
				startPos = Start.GetTargetPositionForWorker(Worker, this);
			}
			return _pathfinder.GetSection(startPos);
		}

		private IPathfindingSection GetPathEnd()
		{
			var targetPos = Target.GetTargetPositionForWorker(Worker, this);
			return _pathfinder.GetSection(targetPos);
		}

		public bool RecalculatePathIfNeeded()
		{
			if (!IsPathStillValid())
			{
				RecalculatePath();
				_lastUpdateIteration = ExecutionManager.IterationCounter;
				return true;
			}

			return false;
		}

		private bool IsPathStillValid()
		{
			if (!IsValid)
			{
				return false;
			}

			if (!PathFindReturn.IsValid)
			{
				return false;
			}

			// These three checks force a recalculation whenever an endpoint enters another
			// section. The nullable comparison also catches a start gaining or losing its second
			// position.
			if (_lastStartSection != GetPathStart(false).Index)
			{
				return false;
			}

			if (_lastAlternateStartSection != GetPathStart(true)?.Index)
			{
				return false;
			}

			if (_lastEndSection != GetPathEnd().Index)
			{
				return false;
			}

			// Example: after an update at iteration 10, iterations 10 to 15 keep the path
			// unchecked. From 16 on, the path is kept only if it succeeded and its freshly fetched
			// tile cost is not above the cost recorded at calculation.
			if (_lastUpdateIteration + 5 >= ExecutionManager.IterationCounter)
			{
				return true;
			}

			if (!PathFindReturn.Success)
				return false;
			if (CalculateCostFromTiles() <= _lastPathCostFromTiles)
				return true;

			return false;
		}

		private void RecalculatePath()
		{
			if (!IsValid)
			{
				// An invalid result makes GetPathCost and GetPathLength return positive infinity
				// and DoesPathExist return false.
				PathFindReturn.IsValid = false;
				return;
			}

			_usesAlternateStart = false;
			var targetPos = Target.GetTargetPositionForWorker(Worker, this);

			var startPos = Start.GetTargetPositionForWorker(Worker, this);
			var alternateStartPos = Start.GetSecondTargetPosition(Worker, this);
			_lastStartSection = _pathfinder.GetSection(startPos).Index;
			if (alternateStartPos.HasValue)
			{
				_lastAlternateStartSection = _pathfinder.GetSection(alternateStartPos.Value).Index;

				if (_lastStartSection == _lastAlternateStartSection)
				{
					// A second start in the same section as the main one is skipped for searching,
					// but its section stays recorded for the staleness check.
					alternateStartPos = null;
				}
			}
			else
			{
				_lastAlternateStartSection = null;
			}

			_pathfinder.SetupPathFinder(startPos, targetPos, Worker, _tileCost);
			_pathfinder.Run(PathFindReturn);

			_pathCost = PathFindReturn.Success ? PathFindReturn.TotalCost : double.PositiveInfinity;
			_lastPathCostFromTiles = CalculateCostFromTiles();

			_lastStartSection = _pathfinder.GetSection(startPos).Index;
			_lastEndSection = _pathfinder.GetSection(targetPos).Index;

			if (alternateStartPos != null)
			{
				_pathfinder.SetupPathFinder(alternateStartPos.Value, targetPos, Worker, _tileCost);
				_pathfinder.Run(_secondPathFindReturn);

				// The penalty distance is 80% of the straight distance between the two start
				// points. For example, points 10 apart give 8; with a start tile cost of 0.5 the
				// alternate's total cost grows by (1 + 0.5) * 8 = 12.
				double distTravelled = 0.8 * (Vector3d.Distance(startPos, alternateStartPos.Value));

				double startTileCost = 0;
				if (_tileCost != null)
				{
					var tileCosts = _tileCost.GetTileCosts();
					Tile startTile = _pathfinder.GetTile(startPos);
					startTileCost = tileCosts[startTile.IndexX, startTile.IndexY];
				}

				//Lower costs are better, ensure that we are more likely to pick the closer start section
				_secondPathFindReturn.TotalCost += (1 + startTileCost) * distTravelled;

				// The alternate is used only if it succeeded and the main search failed or costs
				// strictly more, so ties keep the main start. Its length and first step distance
				// then include the penalty distance before it is copied over PathFindReturn.
				if (_secondPathFindReturn.Success && (!PathFindReturn.Success || PathFindReturn.TotalCost > _secondPathFindReturn.TotalCost))
				{
					_secondPathFindReturn.TotalLength += distTravelled;
					_secondPathFindReturn.Distances[0] += distTravelled;

					_secondPathFindReturn.CopyTo(PathFindReturn);
					_usesAlternateStart = true;
					_pathCost = PathFindReturn.TotalCost;
					_lastPathCostFromTiles = CalculateCostFromTiles();
					_lastEndSection = _pathfinder.GetSection(targetPos).Index;
				}
			}
		}

		/// <summary>
		/// Two paths match only if both have a pathfinder and their target, start and tile cost
		/// function are equal by object.Equals; cached results are not compared.
		/// </summary>
		public static bool Check<T>(WorkerPath<T> a, WorkerPath<T> b)
			where T : class, IPathTarget
		{
			if (a._pathfinder == null)
			{
				return false;
			}

			if (b._pathfinder == null)
			{
				return false;
			}

			if (!Equals(a.Target, b.Target))
			{
				return false;
			}

			if (!Equals(a.Start, b.Start))
			{
				return false;
			}

			if (!Equals(a._tileCost, b._tileCost))
			{
				return false;
			}

			return true;
		}

		public bool IsSamePath(IWorkerPath path)
		{
			// Reference identity only; an equal but separate path returns false.
			return path == this;
		}
	}
}
