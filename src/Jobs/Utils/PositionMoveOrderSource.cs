/*
 * Gives move orders toward a fixed position, tagged with an identifier built from that position.
 */
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.Jobs;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.Utils
{
    public class PositionMoveOrderSource : IMoveOrderSource
    {
        public Vector3d Position { get; set; }

        public PositionMoveOrderSource(Vector3d position)
        {
            Position = position;
        }

        public MoveOrder GetMoveOrder(Worker worker, double allowableRepositionRange)
        {
            return new MoveOrder(worker, Position, allowableRepositionRange, GetSourceIdentifier());
        }

        public long GetSourceIdentifier()
        {
            // Multiplication binds before XOR, so the hash is x ^ (31*y) ^ (97*z) on truncated
            // integer coordinates; (1, 2, 3) gives 1 ^ 62 ^ 291 = 284. It is then shifted into the
            // upper 32 bits, with the Position constant added below, and positions within the same
            // unit cell share it.
            return ((long)((int)Position.x ^ 31 * (int)Position.y ^ 97 * (int)Position.z) << 32) + (long)OrderSourceIdentifierConstants.Position;
        }
    }
}
