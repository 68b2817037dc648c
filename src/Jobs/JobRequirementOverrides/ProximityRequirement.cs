/*
 * Scores workers on travel time to a target, building and caching one WorkerPath per worker, from
 * the worker's own position to a shared target. A worker can be given a special target that
 * replaces the shared one, both in paths already built and in those built later. Cached paths are
 * not serialized, so after load PostLoadInitiate must restore the pathfinder and relink the
 * targets before GetWorkerPath builds new paths.
 */
#region

using System.Collections.Generic;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths;
using SeltaVel.StrategicAi.Jobs.Utils;
using SeltaVel.StrategicAi.Storage;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

#endregion

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides
{

    public class ProximityRequirement : AbstractProximityRequirement<WorkerPath<IPathTarget>>
    {
        [JsonIgnore] private WorldPathFinder _pathfinder;

        [JsonProperty] private IPathTarget _target;

        /// <summary>
        /// Cache of built paths keyed by the evaluated worker; it starts empty after load and
        /// refills lazily.
        /// </summary>
        [JsonIgnore] private Dictionary<IJobEvaluation, WorkerPath<IPathTarget>> _workerPaths =
            new Dictionary<IJobEvaluation, WorkerPath<IPathTarget>>();

        /// <summary>
        /// Per-worker overrides of _target, keyed by worker id; unlike the path cache, they persist
        /// across save and load.
        /// </summary>
        [JsonProperty] private Dictionary<int, IPathTarget> _specialTargets = new Dictionary<int, IPathTarget>();

        [JsonProperty] public double AllowedRandomOffset = 0;

        [JsonProperty] private ITileCostCalc _tileCost;

        /// <summary>
        /// Used for Json deserialization
        /// </summary>
        [JsonConstructor]
        public ProximityRequirement()
        {
        }

        public ProximityRequirement( float maxTravelTime, Vector3d pathTarget, WorldPathFinder pathfinder,
            ITileCostCalc tileCostFunction = null ) : this( maxTravelTime, new ConstantPathTarget( pathTarget ),
            pathfinder, tileCostFunction )
        {
        }

        public ProximityRequirement( float maxTravelTime, IPathTarget pathTarget, WorldPathFinder pathfinder,
            ITileCostCalc tileCostFunction = null ) : base( "proximity requirement", maxTravelTime )
        {
            LowIsGood = true;
            MinimumMultiplier = 0.1f;
            AppliesToDeadBlueprints = false;
            _target = pathTarget;
            _pathfinder = pathfinder;
            _tileCost = tileCostFunction;
        }

        public override void InformOfWorkerPath( IWorkerPath path )
        {
            // The cast requires the path to be a WorkerPath<IPathTarget>; any existing entry for
            // that worker is replaced.
            _workerPaths[path.Worker] = (WorkerPath<IPathTarget>)path;
        }

        public override WorkerPath<IPathTarget> GetWorkerPath( IJobEvaluation worker )
        {
            if ( !_workerPaths.TryGetValue( worker, out var workerPath ) )
            {
                // The path starts at the worker itself and uses the shared target and cost
                // function; a saved special target for this worker id then overrides the target
                // before the first calculation.
                workerPath = new WorkerPath<IPathTarget>( _pathfinder, worker, _target, new WorkerPathStart( worker ),
                    this, _tileCost );

                if ( _specialTargets.TryGetValue( worker.Id.Id, out var target ) )
                {
                    workerPath.SetTarget( target );
                }

                // The offset is copied only here, so changing AllowedRandomOffset later leaves
                // cached paths unchanged.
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
                path.SetTarget( _target );
            }
        }

        public override void PostLoadInitiate( World world, AllWorkerStore workers )
        {
            // The pathfinder is not serialized and must be taken from the world before any path is
            // built.
            _pathfinder = world.Pathfinder;
            _target?.PostLoadInitiate( world, workers );
            foreach ( var specialTarget in _specialTargets.Values )
            {
                specialTarget.PostLoadInitiate( world, workers );
            }
        }
    }
}
