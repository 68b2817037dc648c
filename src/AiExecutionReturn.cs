/*
 * Collects the orders, worker descriptions and debug text that one AI iteration produces, so the
 * caller can read them once the iteration ends. One instance is reused across iterations: Clear
 * empties every collection and records the time step before the next iteration fills it again.
 */
using System.Collections.Generic;
using SeltaVel.Core.Collections;
using SeltaVel.StrategicAi.Orders;

namespace SeltaVel.StrategicAi
{

    public class AiExecutionReturn
    {
        public List<MoveOrder> MoveOrders { get; } = new List<MoveOrder>();
        public RefList<BuildOrder> BuildingOrders { get; } = new RefList<BuildOrder>();
        public RefList<ResourceTransferOrder> ResourceTransferOrders { get; } = new RefList<ResourceTransferOrder>();
        public RefList<CancelWaypointOrder> CancelWaypointOrders { get; } = new RefList<CancelWaypointOrder>();
        public List<SupplyTypeOrder> SupplyGroupOrders { get; } = new List<SupplyTypeOrder>();
        public WorkerDescriptionManager WorkerDescriptions { get; } = new WorkerDescriptionManager();
        public RefList<SetMaxSpeedOrder> MaxSpeedOrders { get; } = new RefList<SetMaxSpeedOrder>();
        public RefList<DestroyWorkerOrder> DestroyWorkerOrders { get; } = new RefList<DestroyWorkerOrder>();
        public float TimeBetweenIterations { get; private set; }
        public string DebugString;

        /// <summary>
        /// The collection instances themselves are kept and only emptied, so a reference a caller
        /// held to one of them now sees it empty; DebugString stays null until Run assigns it.
        /// </summary>
        public void Clear(float timeBetweenIterations)
        {
            TimeBetweenIterations = timeBetweenIterations;
            DebugString = null;
            MoveOrders.Clear();
            BuildingOrders.Clear();
            ResourceTransferOrders.Clear();
            SupplyGroupOrders.Clear();
            WorkerDescriptions.Clear();
            CancelWaypointOrders.Clear();
            MaxSpeedOrders.Clear();
            DestroyWorkerOrders.Clear();
        }
    }

}
