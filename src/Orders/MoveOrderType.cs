/*
 * Whether a move order heads for a fixed point or for a fleet.
 */
using System;
namespace SeltaVel.StrategicAi.Orders
{
    [Serializable]
    public enum MoveOrderType
    {
        MoveToPoint,
        MoveToFleet
    }
}
