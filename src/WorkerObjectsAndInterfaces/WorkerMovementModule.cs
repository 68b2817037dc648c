/*
 * Turns the path a worker follows into a rolling window of move orders, kept paired index by index
 * with CurrentWaypoints. Each update rebuilds the order sources, segment distances and source ids
 * from PathBeingFollowed. It then drops orders whose source is gone, cancels waypoints left
 * without orders, drops orders without waypoints, and aligns both lists. UpdateAndGenerateOrders
 * then orders further sources until the orders cover about 2.5 iterations of travel at top speed,
 * and sends a speed order when the limit changed. Orders and cancellations leave through
 * AiExecutionReturn; this class only removes waypoints, never adds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVel.Core;
using SeltaVel.Core.Collections;
using SeltaVel.Core.Id;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths;
using SeltaVel.StrategicAi.Jobs.Utils;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.Storage;
using SeltaVel.StrategicAi.Tiles;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.WorkerObjectsAndInterfaces
{
    public class WorkerMovementModule
    {
        [JsonProperty]
        Worker _worker;

        [JsonProperty]
        public IWorkerPathForMovement PathBeingFollowed { get; private set; } = null;

        /// <summary>
        /// Not saved to JSON, so it starts empty after loading.
        /// </summary>
        [JsonIgnore]
        public RefList<Waypoint> CurrentWaypoints = new RefList<Waypoint>();

        [JsonProperty]
        public List<MoveOrder> IssuedMoveOrders = new List<MoveOrder>();

        /// <summary>
        /// Source id of the last source ordered as the path's final stop; it lets
        /// DoesSourceNeedNewOrder avoid reissuing that order.
        /// </summary>
        [JsonProperty]
        private long? _finalMoveOrderSourceId = null;

        [JsonProperty]
        public double DistanceToCompletePath { get; private set; } = 0.0;

        [JsonIgnore]
        private List<IMoveOrderSource> _orderSources = new List<IMoveOrderSource>();

        [JsonIgnore]
        private List<double> _pathDistances = new List<double>();

        [JsonIgnore]
        private List<long> _sourceIdentifiers = new List<long>();

        [JsonProperty]
        bool _needsMaxSpeedOrder = true; // Set dirty by setting the max speed order

        [JsonProperty]
        float _maxSpeed = float.PositiveInfinity;

        public WorkerMovementModule(Worker worker)
            => _worker = worker;

        /// <summary>
        /// Workers that are not Moving ignore the call. The total distance is the sum of segment
        /// lengths, e.g. 10 + 20 + 5 = 35. An invalid path keeps the previous
        /// DistanceToCompletePath.
        /// </summary>
        public void FollowPath(IWorkerPathForMovement path)
        {
            if (_worker.WorkerType != WorkerType.Moving)
                return;

            PathBeingFollowed = path;
            _finalMoveOrderSourceId = null;

            if (path.IsValid)
            {
                _pathDistances.Clear();
                path.GetPathDistances(_pathDistances);

                DistanceToCompletePath = 0;
                for (int i = 0; i < _pathDistances.Count; ++i)
                {
                    DistanceToCompletePath += _pathDistances[i];
                }
            }
        }

        /// <summary>
        /// Cancels every waypoint from index 0. Resetting to an unlimited speed queues a speed
        /// order for the next UpdateAndGenerateOrders if the limit had changed.
        /// </summary>
        public void StopFollowingPath(AiExecutionReturn executionReturn)
        {
            CancelWaypoints(0, executionReturn);
            _finalMoveOrderSourceId = null;

            PathBeingFollowed = null;
            DistanceToCompletePath = 0.0;
            SetMaxSpeed(float.PositiveInfinity);
        }

        public void Update(AiExecutionReturn executionReturn)
        {
            UpdateLists(executionReturn);
            UpdateDistanceToComplete();
        }

        public void UpdateAndGenerateOrders(AiExecutionReturn executionReturn)
        {
            UpdateLists(executionReturn);

            // The lookahead distance, e.g. 0.5 s between iterations at top speed 4 needs 0.5 * 2.5
            // * 4 = 5.
            double movementDistanceNeeded = executionReturn.TimeBetweenIterations * 2.5 *
                                            _worker.TopSpeed;

            GenerateMoveOrders(movementDistanceNeeded, executionReturn);
            GenerateMaxSpeedOrders(executionReturn);
        }

        void UpdateLists(AiExecutionReturn executionReturn)
        {
            // The three lists are rebuilt on every call and stay empty when no path is followed.
            _orderSources.Clear();
            PathBeingFollowed?.GetMoveOrderSources(_orderSources);

            _pathDistances.Clear();
            PathBeingFollowed?.GetPathDistances(_pathDistances);

            _sourceIdentifiers.Clear();
            if (_orderSources != null)
            {
                for (int i = 0; i < _orderSources.Count; ++i)
                {
                    _sourceIdentifiers.Add(_orderSources[i].GetSourceIdentifier());
                }
            }

            // Order matters: orders are pruned first, so waypoints whose order vanished get
            // cancelled. Orders left without waypoints go next, then FinalOrderCleanup pairs what
            // remains.
            RemoveOrdersWithoutSources();
            RemoveWaypointsWithoutOrders(executionReturn);
            RemoveOrdersWithoutWaypoints();

            FinalOrderCleanup(executionReturn);
        }

        public void SetMaxSpeed(float maxSpeed)
        {
            if (_maxSpeed != maxSpeed)
            {
                _maxSpeed = maxSpeed;
                _needsMaxSpeedOrder = true;
            }
        }

        public Vector3d? NextWaypointPosition()
        {
            if (CurrentWaypoints.Count > 0)
                return CurrentWaypoints[0].Position;

            return null;
        }

        /// <summary>
        /// The source search moves forward only, so orders must appear in their sources' order.
        /// With sources [A, B, C] and orders [B, A], B matches index 1, A is searched from index 2,
        /// and A is removed.
        /// </summary>
        void RemoveOrdersWithoutSources()
        {
            int currentOrderSourceIndex = 0;
            for (int i = 0; i < IssuedMoveOrders.Count; ++i)
            {
                if (!OrderHasSource(IssuedMoveOrders[i], ref currentOrderSourceIndex))
                {
                    IssuedMoveOrders.RemoveAt(i);
                    --i;
                }
            }
        }

        bool OrderHasSource(MoveOrder order, ref int startIndex)
        {
            for (int i = startIndex; i < _sourceIdentifiers.Count; ++i)
            {
                if (order.SourceIdentifier == _sourceIdentifiers[i])
                {
                    startIndex = i + 1;
                    return true;
                }
            }

            return false;
        }

        void RemoveOrdersWithoutWaypoints()
        {
            for (int i = IssuedMoveOrders.Count - 1; i >= 0; --i)
            {
                if (!OrderhasWaypoint(IssuedMoveOrders[i]))
                    IssuedMoveOrders.RemoveAt(i);
            }
        }

        bool OrderhasWaypoint(MoveOrder order)
        {
            for (int j = 0; j < CurrentWaypoints.Count; ++j)
            {
                if (order.Id == CurrentWaypoints[j].Id)
                    return true;
            }

            return false;
        }

        void RemoveWaypointsWithoutOrders(AiExecutionReturn executionReturn)
        {
            for (int i = 0; i < CurrentWaypoints.Count; ++i)
            {
                // CancelWaypoints removes from this index to the end, so every later waypoint goes
                // too, and the loop stops.
                if (!WaypointHasOrder(ref CurrentWaypoints[i]))
                {
                    CancelWaypoints(i, executionReturn);
                    break;
                }
            }
        }

        bool WaypointHasOrder(ref Waypoint waypoint)
        {
            for (int j = 0; j < IssuedMoveOrders.Count; ++j)
            {
                if (waypoint.Id == IssuedMoveOrders[j].Id)
                    return true;
            }

            return false;
        }

        void FinalOrderCleanup(AiExecutionReturn executionReturn)
        {
            // Trims the longer list to the shorter, then cuts both at the first id mismatch. For
            // example, orders [1, 2, 3] and waypoints [1, 5, 3] are both cut to length 1 at j = 1.
            if (IssuedMoveOrders.Count < CurrentWaypoints.Count)
                CancelWaypoints(IssuedMoveOrders.Count, executionReturn);

            if (CurrentWaypoints.Count < IssuedMoveOrders.Count)
                IssuedMoveOrders.RemoveRange(CurrentWaypoints.Count, IssuedMoveOrders.Count - CurrentWaypoints.Count);

            for (int j = 0; j < IssuedMoveOrders.Count; j++)
            {
                if (IssuedMoveOrders[j].Id != CurrentWaypoints[j].Id)
                {
                    IssuedMoveOrders.RemoveRange(j, IssuedMoveOrders.Count - j);
                    CancelWaypoints(j, executionReturn);
                }
            }

            // Any remaining mismatch in counts throws rather than continuing with unpaired lists.
            if (IssuedMoveOrders.Count != CurrentWaypoints.Count)
                throw new InvalidOperationException(
                    $"We got an invalid state with {IssuedMoveOrders.Count} move orders and {CurrentWaypoints.Count} waypoints");
        }

        void UpdateDistanceToComplete()
        {
            // The remaining distance is what current waypoints cover plus every segment whose
            // source has no order yet.
            DistanceToCompletePath = DistanceCoveredByOrders(out int firstSourceWithoutOrder);
            for (int i = firstSourceWithoutOrder; i < _pathDistances.Count; ++i)
                DistanceToCompletePath += _pathDistances[i];
        }

        void GenerateMoveOrders(double movementDistanceNeeded, AiExecutionReturn executionReturn)
        {
            double distanceCoveredByOrders = DistanceCoveredByOrders(out int firstSourceWithoutOrder);

            DistanceToCompletePath = distanceCoveredByOrders;
            for (int i = firstSourceWithoutOrder; i < _pathDistances.Count; ++i)
                DistanceToCompletePath += _pathDistances[i];

            while (distanceCoveredByOrders < movementDistanceNeeded)
            {
                // Stops once every source has an order, even if the lookahead is not yet covered.
                if (firstSourceWithoutOrder >= _orderSources.Count)
                    break;

                // With no waypoint yet and at least two sources, source 0 gets no order; its
                // distance counts as covered and ordering starts at source 1.
                if (firstSourceWithoutOrder == 0 && _orderSources.Count >= 2)
                {
                    distanceCoveredByOrders += _pathDistances[0];
                    firstSourceWithoutOrder++;
                }

                if (DoesSourceNeedNewOrder(firstSourceWithoutOrder, out bool isFinalOrder))
                {
                    // After this step, firstSourceWithoutOrder is still inside _orderSources,
                    // because the check above only lets index 0 move to 1 when there are two or
                    // more sources.
                    MoveOrder newOrder = _orderSources[firstSourceWithoutOrder].GetMoveOrder(_worker,
                        PathBeingFollowed.AllowedRandomOffset);

                    newOrder.MaxSpeed = _maxSpeed;

                    executionReturn.MoveOrders.Add(newOrder);
                    IssuedMoveOrders.Add(newOrder);
                }

                // Remembers whether the last handled source is the path's final one, so the next
                // pass can tell if it was already ordered.
                if (isFinalOrder)
                    _finalMoveOrderSourceId = _sourceIdentifiers[firstSourceWithoutOrder];
                else
                    _finalMoveOrderSourceId = null;

                distanceCoveredByOrders += _pathDistances[firstSourceWithoutOrder];
                firstSourceWithoutOrder++;
            }
        }

        /// <summary>
        /// Every source except the last always gets an order. The last one is reordered only if it
        /// was not ordered as final, or its id changed, or more than AllowedRandomOffset of the
        /// path remains.
        /// </summary>
        bool DoesSourceNeedNewOrder(int sourceIndex, out bool isFinalOrder)
        {
            if (sourceIndex != _orderSources.Count - 1)
            {
                isFinalOrder = false;
                return true;
            }

            isFinalOrder = true;

            if (_finalMoveOrderSourceId == null)
                return true;

            if (_finalMoveOrderSourceId.Value != _sourceIdentifiers[sourceIndex])
                return true;

            if (DistanceToCompletePath > PathBeingFollowed.AllowedRandomOffset)
                return true;

            return false;
        }

        /// <summary>
        /// Walks each waypoint with the order at the same index, searching that order's source
        /// after the previous match. Known waypoint distances are summed as given; otherwise the
        /// segments from the previous source up to this one are added. For segments [10, 20, 30]
        /// and one waypoint ordered from source 1 with no distance, the result is 10 + 20 = 30 and
        /// firstSourceWithoutOrder is 2.
        /// </summary>
        double DistanceCoveredByOrders(out int firstSourceWithoutOrder)
        {
            double distanceCoveredByOrders = 0;
            int orderSourceIndex = -1;
            for (int orderIndex = 0; orderIndex < CurrentWaypoints.Count; ++orderIndex)
            {
                int currentOrderSourceIndex = GetSourceIndex(orderIndex, orderSourceIndex + 1);
                ref Waypoint waypoint = ref CurrentWaypoints[orderIndex];

                if (waypoint.Distance != null)
                {
                    distanceCoveredByOrders += waypoint.Distance.Value;
                }
                else
                {
                    for (int i = orderSourceIndex + 1; i <= currentOrderSourceIndex; ++i)
                        distanceCoveredByOrders += _pathDistances[i];
                }

                orderSourceIndex = currentOrderSourceIndex;
            }

            firstSourceWithoutOrder = orderSourceIndex + 1;
            return distanceCoveredByOrders;
        }

        int GetSourceIndex(int orderIndex, int startIndex)
        {
            long sourceId = IssuedMoveOrders[orderIndex].SourceIdentifier;
            for (int i = startIndex; i < _sourceIdentifiers.Count; ++i)
            {
                if (_sourceIdentifiers[i] == sourceId)
                    return i;
            }

            // Reached when an order's source is not found after the previous waypoint's source.
            throw new Exception(
                $"We didn't find the order source. We had {CurrentWaypoints.Count} waypoints, {IssuedMoveOrders.Count} move orders and {_orderSources.Count} order sources.");
        }

        /// <summary>
        /// Queues a cancel order for each waypoint from startCancelIndex on, then removes them all
        /// from the list.
        /// </summary>
        void CancelWaypoints(int startCancelIndex, AiExecutionReturn executionReturn)
        {
            for (int i = startCancelIndex; i < CurrentWaypoints.Count; ++i)
            {
                executionReturn.CancelWaypointOrders.Add(
                    new CancelWaypointOrder(_worker, CurrentWaypoints[i].Id));
            }

            CurrentWaypoints.RemoveRange(startCancelIndex, CurrentWaypoints.Count - startCancelIndex);
        }

        public void PostLoadInitiate(World world, AllWorkerStore workers)
        {
            PathBeingFollowed?.PostLoadInitiate(world, workers);
        }

        public bool IsPathCompleted()
        {
            if (PathBeingFollowed == null) return true;
            // The default completion range is twice the path's random offset, e.g. offset 3
            // completes within 6.
            return IsPathCompleted(PathBeingFollowed.AllowedRandomOffset * 2);
        }

        public bool IsPathCompleted(double completionRange)
        {
            if (PathBeingFollowed == null) return true;
            // With no path the move counts as done; otherwise the stored remaining distance
            // decides.
            return DistanceToCompletePath <= completionRange;
        }
        
        void GenerateMaxSpeedOrders(AiExecutionReturn executionReturn)
        {
            // Sends at most one speed order per change of the limit, then clears the flag.
            if (_needsMaxSpeedOrder)
            {
                executionReturn.MaxSpeedOrders.Add(new SetMaxSpeedOrder { Worker = _worker, MaxSpeed = _maxSpeed });
                _needsMaxSpeedOrder = false;
            }
        }
    }
}
