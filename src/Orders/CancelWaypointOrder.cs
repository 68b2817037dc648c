/*
 * Carries a request to cancel one waypoint: it pairs the worker that holds the waypoint with the
 * waypoint's id.
 */
using SeltaVel.Core.Id;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Orders
{
    public struct CancelWaypointOrder
    {
        public Worker Worker { get; }
        public ObjectId WaypointId { get; }

        public CancelWaypointOrder(Worker worker, ObjectId waypointId)
        {
            Worker = worker;
            WaypointId = waypointId;
        }
    }
}
