/*
 * Path target fixed at one world position, given at construction and serialized as Target. Every
 * worker gets the same position, there is no second target and nothing to relink after load. The
 * move order source is created lazily and then reused.
 */
using SeltaVel.Core;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Jobs.Utils;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.Storage;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths
{
    public class ConstantPathTarget : IPathTarget
    {
        [JsonProperty]
        public Vector3d Target { get; private set; }

        [JsonIgnore]
        public bool IsValid => true;

        [JsonIgnore]
        private PositionMoveOrderSource _moveOrderSource = null;

        [JsonConstructor]
        private ConstantPathTarget()
        {
            
        }

        public ConstantPathTarget( Vector3d target )
        {
            Target = target;
        }

        public Vector3d GetTargetPositionForWorker( IJobEvaluation worker, IWorkerPath path )
        {
            return Target;
        }

        public Vector3d? GetSecondTargetPosition( IJobEvaluation worker, IWorkerPath path )
        {
            return null;
        }

        public void PostLoadInitiate( World world, AllWorkerStore workers )
        {
            
        }

        public IMoveOrderSource GetMoveOrderSource()
        {
            // The source is not serialized, so a new or loaded instance builds it on first use;
            // every later call returns that same shared object.
            if ( _moveOrderSource == null )
                _moveOrderSource = new PositionMoveOrderSource( Target );
            // Position is rewritten on each call to keep the shared source in line with Target.
            _moveOrderSource.Position = Target;

            return _moveOrderSource;
        }
    }
}
