/*
 * Carries a request to destroy a worker, stored only as the worker's id so that it serializes to
 * JSON as a plain id value.
 */
using SeltaVel.Core.Id;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Orders
{
    public struct DestroyWorkerOrder
    {

        [JsonProperty]
        public ObjectId Worker { get; private set; }

        public DestroyWorkerOrder(Worker worker)
        {
            Worker = worker.Id;
        }

        public DestroyWorkerOrder(ObjectId worker)
        {
            Worker = worker;
        }
    }
}
