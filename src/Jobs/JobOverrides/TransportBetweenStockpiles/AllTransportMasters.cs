/*
 * Keeps at most one TransportMaster for each stockpile that wants to get rid of resources, with a
 * set of claimed pickup stockpiles to block duplicates. The set is not serialized, so
 * OnDeserialized rebuilds it from the saved masters. On each update, invalid masters are removed
 * and their stockpiles released, new masters are created for unclaimed valid stockpiles, and then
 * every master is updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SeltaVel.Core;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.ResourceManagement;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobOverrides.TransportBetweenStockpiles
{
    public class AllTransportMasters
    {
        [JsonIgnore]
        public IEnumerable<TransportMaster> TransportJobMasters => _masters;

        /// <summary>
        /// Rebuilds the claimed-stockpile set, which is not saved, from the pickup stockpiles of
        /// the loaded masters.
        /// </summary>
        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            foreach (TransportMaster master in _masters)
            {
                _stockpilesAlreadyAccountedFor.Add(master.PickupStockpile);
            }
        }

        public void PostLoadInitiate(Team team, JobStore jobs, WorldPathFinder pathfinder, IEnumerable<Stockpile> allStockpiles, IVersionChangeInspector<Version> versioning)
        {
            foreach (var transportJobMaster in _masters)
            {
                transportJobMaster.PostLoadInitiate(team, jobs, pathfinder, allStockpiles, versioning);
            }
        }

        public void CreateAndUpdateTransportMasters(JobStore jobs, List<Stockpile> stockpiles, World world, AiExecutionReturn aiExecutionReturn)
        {
            // Masters dropped as invalid are handed to Remove, which clears their jobs and frees
            // their stockpile before new masters are considered.
            ElementRemover.RemoveInvalidElements(_masters, master => Remove(master, aiExecutionReturn));

            foreach (Stockpile stockpile in stockpiles)
            {
                if (!stockpile.Valid)
                {
                    continue;
                }

                // Only valid stockpiles that no master has claimed and that report wanting to get
                // rid of resources get a new master.
                if (!_stockpilesAlreadyAccountedFor.Contains(stockpile) && stockpile.WantsToGetRidOfResources(out double priority))
                {
                    TransportMaster transportMaster = new TransportMaster(stockpile, stockpiles, jobs, world.Pathfinder);
                    ExecutionManager.AddDebugText($"Created transport master for stockpile at {stockpile.Worker.CurrentTile} with priority {priority}.");
                    transportMaster.BaseImportance = 500;
                    AddNew(transportMaster);
                }
            }

            foreach (TransportMaster master in _masters)
                master.Update(world.Pathfinder, aiExecutionReturn);
        }

        private void AddNew(TransportMaster master)
        {
            // HashSet.Add returns false for a stockpile that is already claimed, so a second
            // master for it is discarded.
            if (_stockpilesAlreadyAccountedFor.Add(master.PickupStockpile))
            {
                _masters.Add(master);
            }
        }

        /// <summary>
        /// Zeroes the master's importance, removes all its jobs and releases its stockpile so a new
        /// master can claim it later.
        /// </summary>
        private void Remove(TransportMaster master, AiExecutionReturn aiExecutionReturn)
        {
            master.BaseImportance = 0;
            master.RemoveAllJobs(aiExecutionReturn);
            _stockpilesAlreadyAccountedFor.Remove(master.PickupStockpile);
        }

        public bool IsProperlyConfigured()
        {
            // The counts match only if every master has a distinct pickup stockpile recorded in
            // the set.
            if (_stockpilesAlreadyAccountedFor.Count != _masters.Count)
            {
                return false;
            }

            foreach (TransportMaster master in _masters)
            {
                if (!master.IsProperlyConfigured())
                {
                    return false;
                }
            }

            return true;
        }

        [JsonIgnore]
        private HashSet<Stockpile> _stockpilesAlreadyAccountedFor = new HashSet<Stockpile>();

        [JsonProperty]
        public List<TransportMaster> _masters = new List<TransportMaster>();
    }
}
