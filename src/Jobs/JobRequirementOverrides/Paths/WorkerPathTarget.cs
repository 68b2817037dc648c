/*
 * Path target that is another worker: positions are read from it live, and it acts as its own move
 * order source. Only its id is serialized. PostLoadInitiate swaps that id back for the worker, or
 * for null when the store no longer holds it, in which case IsValid is false.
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
    public class WorkerPathTarget : IPathTarget
    {
        [JsonProperty]
        private int _targetId;

        [JsonIgnore]
        public IJobEvaluation Target { get; private set; }

        [JsonIgnore]
        public bool IsValid => Target?.IsValid ?? false;

        [JsonConstructor]
        private WorkerPathTarget()
        {
            
        }

        public WorkerPathTarget( IJobEvaluation target )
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
