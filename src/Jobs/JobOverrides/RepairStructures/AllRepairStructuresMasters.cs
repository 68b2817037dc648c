/*
 * Keeps at most one repair master per territory of ours that has damaged structures, creating
 * masters as needed and updating all of them on each call. The serialized master list is the
 * stored state; the territory set is rebuilt from it by PostLoadInitiate, which must run after
 * loading and before the next update, or territories that already have a master would get a second
 * one.
 */
using System.Collections.Generic;
using SeltaVel.Core;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.ResourceManagement;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.Tiles;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobOverrides.RepairStructures
{
    public class AllRepairStructuresMasters
    {
        [JsonIgnore]
        public IEnumerable<RepairStructuresMaster> RepairStructuresMasters => _masters;

        [JsonIgnore]
        private readonly HashSet<Territory> _territoriesWithAMaster = new HashSet<Territory>();
        
        [JsonProperty]
        private List<RepairStructuresMaster> _masters = new List<RepairStructuresMaster>();

        public void CreateAndUpdateRepairStructuresMasters(World world, TerritoriesStore territories,
            List<Stockpile> stockpiles, JobStore jobs,
            AiExecutionReturn aiExecutionReturn)
        {
            // Runs before the loop, so a territory freed through the Remove callback can get a new
            // master in this same call.
            ElementRemover.RemoveInvalidElements( _masters, Remove);

            foreach (var territory in territories.OurTerritories)
            {
                if (_territoriesWithAMaster.Contains(territory))
                    continue;

                if (!territory.HasDamagedStructures())
                    continue;

                var repairMaster = new RepairStructuresMaster(territory, stockpiles, jobs,
                    world.Pathfinder, aiExecutionReturn)
                {
                    BaseImportanceFactor = 100.0f
                };
                
                Add(repairMaster);
            }

            foreach (var master in _masters)
                master.Update(world.Pathfinder, aiExecutionReturn);
        }
        
        private void Add(RepairStructuresMaster master)
        {
            // HashSet.Add returns false for a territory that already has a master, so a duplicate
            // master is never listed.
            if (_territoriesWithAMaster.Add(master.Territory.Territory))
            {
                _masters.Add(master);
            }
        }

        private void Remove(RepairStructuresMaster master)
        {
            // Zeroes the master's importance and frees its territory for a new master.
            master.BaseImportanceFactor = 0.0f;
            _territoriesWithAMaster.Remove(master.Territory.Territory);
        }

        public void PostLoadInitiate(World world, Team team, IEnumerable<Stockpile> stockpiles, JobStore jobs)
        {
            foreach (var master in _masters)
            {
                master.PostLoadInitiate(world, team, stockpiles, jobs);
                _territoriesWithAMaster.Add(master.Territory.Territory);
            }
        }
        
        /// <summary>
        /// False when the set and list sizes differ, such as after loading a non-empty list without
        /// PostLoadInitiate, or when any master reports itself misconfigured.
        /// </summary>
        public bool IsProperlyConfigured()
        {
            if (_territoriesWithAMaster.Count != _masters.Count)
                return false;

            foreach (var master in _masters)
            {
                if (!master.IsProperlyConfigured())
                    return false;
            }

            return true;
        }
    }
}
