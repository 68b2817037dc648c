/*
 * Keeps one team's workers in a saved list and lets callers enumerate them. Unlike AllWorkerStore
 * it has no dictionary: TryGetWorker scans the list and AddWorker does not check for duplicates.
 * PostLoadInitiate relinks each worker to its team, the world and the global store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SeltaVel.Core.Id;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Storage;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using SeltaVel.StrategicAi.Workers;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Workers
{
    [JsonObject]
    public class WorkerStore : IEnumerable<Worker>
    {
        [JsonProperty]
        public List<Worker> Workers { get; private set; } = new List<Worker>();

        [JsonIgnore]
        public int Count => Workers.Count;

        public Worker AddWorker(Worker newWorker)
        {
            Workers.Add(newWorker);
            return newWorker;
        }

        public void RemoveWorker(Worker worker)
        {
            Workers.Remove(worker);
        }

        /// <summary>
        /// Linear search by id; returns false with a null worker when none matches.
        /// </summary>
        public bool TryGetWorker(ObjectId id, out Worker worker)
        {
            foreach (var w in Workers)
                if (w.Id == id)
                {
                    worker = w;
                    return true;
                }

            worker = null;
            return false;
        }

        /// <summary>
        /// Enumerates the live list, so adding or removing workers during a loop over it throws.
        /// </summary>
        public IEnumerator<Worker> GetEnumerator()
        {
            return Workers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Workers.GetEnumerator();
        }

        public void PostLoadInitiate(Team team, World world, IVersionChangeInspector<Version> versioning, AllWorkerStore workers)
        {
            foreach (var worker in Workers)
                worker.PostLoadInitiate(team, world, workers);
        }
    }
}
