/*
 * Path target that sends each worker to its own garrison spot on one tile, and serves as its own
 * move order source. The tile is held as a TileLink, which PostLoadInitiate must relink to the
 * world before any position or order is requested. The tile works out positions per worker.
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
    public class GarrisonLocationPathTarget : IPathTarget, IMoveOrderSource
    {
        [JsonProperty]
        public TileLink Tile { get; private set; }

        [JsonIgnore]
        public bool IsValid => true;

        [JsonConstructor]
        private GarrisonLocationPathTarget()
        {
            
        }

        public GarrisonLocationPathTarget( Tile tile )
        {
            Tile = new TileLink( tile );
        }

        public Vector3d GetTargetPositionForWorker( IJobEvaluation worker, IWorkerPath path )
        {
            return Tile.Tile.GetGarrisonLocation( worker );
        }

        public Vector3d? GetSecondTargetPosition( IJobEvaluation worker, IWorkerPath path )
        {
            return null;
        }

        public void PostLoadInitiate( World world, AllWorkerStore workers )
        {
            Tile.PostLoadInitiate( world );
        }

        public IMoveOrderSource GetMoveOrderSource()
        {
            return this;
        }

        public MoveOrder GetMoveOrder( Worker worker, double allowableRepositionRange )
        {
            return new MoveOrder( worker, Tile.Tile.GetGarrisonLocation( worker ), allowableRepositionRange, GetSourceIdentifier() );
        }

        public long GetSourceIdentifier()
        {
            // Packs the tile index into the upper 32 bits, with IndexX low and IndexY shifted 16
            // above it; the int sum is widened and shifted by 32, leaving the low 32 bits zero.
            // For IndexX 3 and IndexY 2, the sum is 3 + 131072 = 131075, giving 131075 << 32.
            return (long)( Tile.Tile.IndexX + ( Tile.Tile.IndexY << 16 ) ) << 32;
        }
    }
}
