/*
 * Path target that follows a strategic location, reading its Position on every call so a moving
 * location is tracked. It has no second target and nothing to relink after load. It builds one
 * move order source lazily, then reuses it and refreshes it with the current position.
 */
using SeltaVel.Core;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Jobs.Utils;
using SeltaVel.StrategicAi.Storage;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths
{
    public class LocationPathTarget : IPathTarget
    {
        [JsonProperty]
        public IStrategicLocation Target { get; private set; }

        [JsonConstructor]
        private LocationPathTarget()
        {
            
        }

        public LocationPathTarget( IStrategicLocation target )
        {
            Target = target;
        }

        public Vector3d GetTargetPositionForWorker( IJobEvaluation worker, IWorkerPath path )
        {
            return Target.Position;
        }

        public Vector3d? GetSecondTargetPosition( IJobEvaluation worker, IWorkerPath path )
        {
            return null;
        }

        public void PostLoadInitiate( World world, AllWorkerStore workers )
        {
            
        }

        [JsonIgnore]
        private PositionMoveOrderSource _moveOrderSource = null;

        public IMoveOrderSource GetMoveOrderSource()
        {
            // The source is not serialized, so the first call after construction or load builds
            // it; later calls reuse that one instance and overwrite its Position.
            if ( _moveOrderSource == null )
                _moveOrderSource = new PositionMoveOrderSource( Target.Position );
            _moveOrderSource.Position = Target.Position;

            return _moveOrderSource;
        }

        [JsonIgnore]
        public bool IsValid => true; // Assumes an invalid Location is a programmer error
    }
}
