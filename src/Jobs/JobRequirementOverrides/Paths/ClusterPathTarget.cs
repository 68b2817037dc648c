/*
 * Path target that chases an intercept cluster. The target position and the move order source both
 * come from the cluster's main enemy, read on each call so they follow where it is now. It is
 * always valid, offers no second target, and needs no relinking after load because only the
 * cluster itself is serialized.
 */
using SeltaVel.Core;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Jobs.Utils;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.Storage;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths
{
    public class ClusterPathTarget : IPathTarget
    {
        [JsonProperty]
        public InterceptCluster Cluster { get; private set; }

        [JsonIgnore]
        public bool IsValid => true;

        [JsonConstructor]
        private ClusterPathTarget()
        {
            
        }

        public ClusterPathTarget( InterceptCluster cluster )
        {
            Cluster = cluster;
        }

        public Vector3d GetTargetPositionForWorker( IJobEvaluation worker, IWorkerPath path )
        {
            return Cluster.MainEnemy.Position;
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
            // Hands back the enemy object itself, so move orders built from it follow that enemy.
            return Cluster.MainEnemy;
        }
    }
}
