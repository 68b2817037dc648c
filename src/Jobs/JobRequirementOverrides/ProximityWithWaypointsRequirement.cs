/*
 * Scores workers on travel time along a fixed chain of waypoints, caching one
 * WorkerPathWithWaypoints per worker. The last waypoint is kept as the original final target, so a
 * per-worker special target can replace the end of the chain and later be undone. Path caches are
 * not saved, so after load PostLoadInitiate restores the pathfinder and relinks every target
 * before new paths are built.
 */
#region

using System.Collections.Generic;
using System.Linq;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths;
using SeltaVel.StrategicAi.Jobs.Utils;
using SeltaVel.StrategicAi.Storage;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

#endregion

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides
{
    public class ProximityWithWaypointsRequirement : AbstractProximityRequirement<WorkerPathWithWaypoints>
    {
        [JsonIgnore] private WorldPathFinder _pathfinder;

        [JsonProperty] private IPathTarget[] _waypoints;
        [JsonProperty] private IPathTarget _originalFinalTarget;

        /// <summary>
        /// Optional cost function per waypoint, passed to each path as is; null when none was
        /// given.
        /// </summary>
        [JsonProperty] private ITileCostCalc[] _tileCosts;

        [JsonIgnore] private Dictionary<IJobEvaluation, WorkerPathWithWaypoints> _workerPaths =
            new Dictionary<IJobEvaluation, WorkerPathWithWaypoints>();

        [JsonProperty] private Dictionary<int, IPathTarget> _specialTargets = new Dictionary<int, IPathTarget>();
        [JsonProperty] public double AllowedRandomOffset { get; set; }

        /// <summary>
        /// Used for Json deserialization
        /// </summary>
        [JsonConstructor]
        public ProximityWithWaypointsRequirement()
        {
        }

        /// <summary>
        /// Overload that fills one cost-function slot per waypoint with the same function, or
        /// leaves the array null when none is given. For three waypoints and function f, the array
        /// becomes {f, f, f}.
        /// </summary>
        public ProximityWithWaypointsRequirement( float maxTravelTime, IEnumerable<IPathTarget> waypoints,
            WorldPathFinder pathfinder,
            ITileCostCalc tileCostFunction ) : this( maxTravelTime, waypoints, pathfinder, (ITileCostCalc[])null )
        {
            if ( tileCostFunction != null )
            {
                _tileCosts = new ITileCostCalc[_waypoints.Length];
                for ( var i = 0; i < _waypoints.Length; i++ )
                {
                    _tileCosts[i] = tileCostFunction;
                }
            }
            else
            {
                _tileCosts = null;
            }
        }

        /// <summary>
        /// The waypoints must not be empty: with none, reading the last element uses index -1 and
        /// throws.
        /// </summary>
        public ProximityWithWaypointsRequirement( float maxTravelTime, IEnumerable<IPathTarget> waypoints,
            WorldPathFinder pathfinder,
            ITileCostCalc[] tileCostFunction = null ) : base( "proximity waypoints requirement", maxTravelTime )
        {
            LowIsGood = true;
            // Unlike ProximityRequirement, this requirement also applies to dead blueprints.
            AppliesToDeadBlueprints = true;
            _waypoints = waypoints.ToArray();
            _pathfinder = pathfinder;

            _tileCosts = tileCostFunction;
            _originalFinalTarget = _waypoints[_waypoints.Length - 1];
        }

        public override WorkerPathWithWaypoints GetWorkerPath( IJobEvaluation worker )
        {
            if ( !_workerPaths.TryGetValue( worker, out var workerPath ) )
            {
                // The path gets all waypoints and cost functions; a saved special target for this
                // worker id then replaces its end before the first calculation.
                workerPath = new WorkerPathWithWaypoints( _pathfinder, worker, this, _waypoints, _tileCosts );
                if ( _specialTargets.TryGetValue( worker.Id.Id, out var target ) )
                {
                    workerPath.SetTarget( target );
                }

                // The offset is copied once per path, so later changes to AllowedRandomOffset
                // reach only paths built afterwards.
                workerPath.AllowedRandomOffset = AllowedRandomOffset;
                _workerPaths.Add( worker, workerPath );
                workerPath.RecalculatePathIfNeeded();
            }

            return workerPath;
        }

        public override void SetSpecialTarget( Worker worker, IPathTarget specialTarget )
        {
            _specialTargets[worker] = specialTarget;
            if ( _workerPaths.TryGetValue( worker, out var path ) )
            {
                path.SetTarget( specialTarget );
            }
        }

        public override void RemoveSpecialTarget( Worker worker )
        {
            _specialTargets.Remove( worker );
            if ( _workerPaths.TryGetValue( worker, out var path ) )
            {
                // Restores the end of the chain to the last waypoint given at construction.
                path.SetTarget( _originalFinalTarget );
            }
        }


        public override void PostLoadInitiate( World world, AllWorkerStore workers )
        {
            _pathfinder = world.Pathfinder;
            // The original final target is serialized as its own field, so it is relinked
            // separately from the waypoint array.
            _originalFinalTarget.PostLoadInitiate( world, workers );
            
            foreach ( var waypoint in _waypoints )
            {
                waypoint.PostLoadInitiate( world, workers );
            }

            foreach ( var specialTarget in _specialTargets.Values )
            {
                specialTarget.PostLoadInitiate( world, workers );
            }
        }

        public override void InformOfWorkerPath( IWorkerPath path )
        {
            // Throws if the path is not a WorkerPathWithWaypoints; otherwise it replaces any
            // cached path for that worker.
            _workerPaths[path.Worker] = (WorkerPathWithWaypoints)path;
        }
    }
}
