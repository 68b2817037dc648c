/*
 * Marks the start of a path at a worker's current position, and the worker itself is the move
 * order source. Only the worker's numeric id is saved. PostLoadInitiate looks that id up in the
 * worker store and leaves Target null when the worker is gone, which makes IsValid false.
 */
using SeltaVel.Core;
using SeltaVel.Core.Id;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Jobs.Utils;
using SeltaVel.StrategicAi.Storage;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths
{
    public class WorkerPathStart : IPathTarget
    {
        [JsonProperty]
        private int _targetId;

        [JsonIgnore]
        public IJobEvaluation Target { get; private set; }

        [JsonIgnore]
        public bool IsValid => Target?.IsValid ?? false;

        [JsonConstructor]
        private WorkerPathStart()
        {
            
        }

        public WorkerPathStart( IJobEvaluation target )
        {
            Target = target;
            _targetId = target.Id.Id;
        }

        public Vector3d GetTargetPositionForWorker( IJobEvaluation worker, IWorkerPath path )
        {
            return Target.Position;
        }

        public Vector3d? GetSecondTargetPosition( IJobEvaluation worker, IWorkerPath path )
        {
            // A second point is offered only when the worker is already following this very path:
            // its next waypoint is returned. Any other path, or a missing movement module or path,
            // gives null.
            if ( worker.MovementModule?.PathBeingFollowed?.IsSamePath( path ) == true )
            {
                return worker.MovementModule.NextWaypointPosition();
            }

            return null;
        }

        public void PostLoadInitiate( World world, AllWorkerStore workers )
        {
            if ( workers.GetWorker( new ObjectId( _targetId ), out var worker ) )
            {
                Target = worker;
            }
            else
            {
                Target = null;
            }
        }

        public IMoveOrderSource GetMoveOrderSource()
        {
            return Target;
        }
    }
}
