/*
 * Holds every worker in a saved list plus an id dictionary rebuilt after deserialization, and
 * keeps each worker's team list in step on add and remove. A per-iteration sweep drops stale
 * workers: MarkAllAsInactive clears Updated, and RemoveInactive removes workers that were not
 * marked again or are no longer valid.
 */
using System.Collections.Generic;
using SeltaVel.Core.Id;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace SeltaVel.StrategicAi.Storage
{
    public class AllWorkerStore
    {
        [JsonProperty] private List<Worker> _workers = new List<Worker>();

        [JsonIgnore] private readonly Dictionary<ObjectId, Worker> _dictionary = new Dictionary<ObjectId, Worker>();
        [JsonConstructor]
        public AllWorkerStore()
        {
        }
        [JsonIgnore]
        public IEnumerable<Worker> Workers => _workers;

        [JsonIgnore]
        public int Count => _workers.Count;

        /// <summary>
        ///     Called when a new iteration begins and we're trying to update
        /// </summary>
        public void MarkAllAsInactive()
        {
            foreach (var worker in _workers) worker.Updated = false;
        }

        /// <summary>
        ///     Called when a new iteration is completed.
        ///     Our ai worker may have been destroyed, has to be removed
        /// </summary>
        public void RemoveInactive()
        {
            // Collected first and removed afterwards, since Remove changes _workers, which cannot
            // change while it is being enumerated.
            List<Worker> marked = null;
            foreach (var worker in _workers)
                if (!worker.Updated || !worker.IsValid)
                {
                    if (marked == null) marked = new List<Worker>();

                    marked.Add(worker);
                }

            if (marked != null)
                foreach (var toRemove in marked)
                    Remove(toRemove);
        }

        /// <summary>
        /// Detaches the worker from this store, its team and its current job, then marks it and any
        /// builder unit invalid; the unit is not removed from AllBuildersStore here.
        /// </summary>
        public void Remove(Worker worker)
        {
            _workers.Remove(worker);
            _dictionary.Remove(worker.Id);
            worker.Team.Workers.RemoveWorker(worker);
            worker.CurrentJob?.RemoveWorker(worker);
            worker.IsValid = false;
            if (worker.HasBuilderUnit) worker.BuilderUnit.Valid = false;
        }

        public bool GetWorker(ObjectId id, out Worker worker)
        {
            return _dictionary.TryGetValue(id, out worker);
        }

        /// <summary>
        /// Json.NET calls this after filling _workers; two workers with the same id would make Add
        /// throw.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        public void OnDeserialize(StreamingContext data)
        {
            foreach (var worker in _workers) _dictionary.Add(worker.Id, worker);
        }

        /// <summary>
        /// A worker whose id is already present is ignored and is not added to its team a second
        /// time.
        /// </summary>
        public void Add(Worker worker)
        {
            if (!_dictionary.ContainsKey(worker.Id))
            {
                _dictionary.Add(worker.Id, worker);
                _workers.Add(worker);
                worker.Team.Workers.AddWorker(worker);
            }
        }
    }
}
