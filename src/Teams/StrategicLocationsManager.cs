/*
 * Keeps a defend job for each resource zone that lies in territory the team owns. Each update
 * first removes tracked locations that are no longer valid, along with their job entries. It then
 * walks every resource zone in the world and, where the zone's territory is owned by us, finds or
 * creates the zone's strategic location and its DefendLocationJob and sets the job's importance.
 * Locations and jobs are both keyed by the zone's integer id and both maps are serialized, so
 * PostLoadInitiate must run after loading to re-link the locations to the team and world.
 */
using System.Collections.Generic;
using SeltaVel.Core;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Combat;
using SeltaVel.StrategicAi.Jobs;
using SeltaVel.StrategicAi.Jobs.JobOverrides;
using SeltaVel.StrategicAi.Tiles;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Teams
{
    public class StrategicLocationsManager
    {
        [JsonProperty]
        private Dictionary<int, DefendLocationJob> _resourceZoneJobs = new Dictionary<int, DefendLocationJob>();

        [JsonProperty]
        private Dictionary<int, ResourceZoneStrategicLocation> _resourceZoneLocations = new Dictionary<int, ResourceZoneStrategicLocation>();

        public void PostLoadInitiate(Team team, World world)
        {
            foreach (var location in _resourceZoneLocations.Values)
                location.PostLoadInitiate(team, world);
        }

        public void Update(World world, TerritoriesStore territories, JobStore jobs, Team ourTeam, CombatSimulation combatSimulation, AiExecutionReturn aiExecutionReturn)
        {
            UpdateResourceZones(world, territories, jobs, ourTeam, combatSimulation, aiExecutionReturn);
        }

        private void UpdateResourceZones(World world, TerritoriesStore territories, JobStore jobs, Team ourTeam, CombatSimulation combatSimulation, AiExecutionReturn aiExecutionReturn)
        {
            // 1st remove invalid zones
            ElementRemoverIValid<ResourceZoneStrategicLocation>.CallOnInvalidElements(_resourceZoneLocations.Values, RemoveInvalidResourceZones);

            // 2nd add & update valid zones
            foreach (var resourceZone in world.ResourceZones.Things)
            {
                // A zone whose territory is not ours is skipped, not removed; its location and job
                // stay tracked unless the location reports itself invalid.
                var territory = territories.GetTerritory(resourceZone.Position);
                if (territory.OwnedByUs)
                {
                    // The territory is used only when the location is first created; later updates
                    // reuse the stored location as is.
                    var location = GetResourceZoneLocation(resourceZone, territory);
                    var job = GetDefendLocationJob(location, ourTeam, combatSimulation, world, jobs, aiExecutionReturn);
                    UpdateDefendLocationJob(job, location);
                }
            }
        }

        private void UpdateDefendLocationJob(DefendLocationJob job, ResourceZoneStrategicLocation location)
        {
            // Every tracked defend job gets the same fixed importance of 100 on each update.
            job.ImportanceFactor = 100;
        }

        private void RemoveInvalidResourceZones(ResourceZoneStrategicLocation resourceZoneLocation)
        {
            int idInt = resourceZoneLocation.ResourceZone.Id.Id;
            _resourceZoneLocations.Remove(idInt);
            _resourceZoneJobs.Remove(idInt);
        }

        private ResourceZoneStrategicLocation GetResourceZoneLocation(ResourceZone resourceZone, Territory territory)
        {
            int idInt = resourceZone.Id.Id;
            ResourceZoneStrategicLocation resourceZoneLocation;
            if (!_resourceZoneLocations.TryGetValue(idInt, out resourceZoneLocation))
            {
                resourceZoneLocation = new ResourceZoneStrategicLocation(resourceZone, territory);
                _resourceZoneLocations.Add(idInt, resourceZoneLocation);
            }
            return resourceZoneLocation;
        }

        private DefendLocationJob GetDefendLocationJob(ResourceZoneStrategicLocation resourceZoneLocation, Team ourTeam, CombatSimulation combatSimulation, World world, JobStore jobs, AiExecutionReturn aiExecutionReturn)
        {
            int idInt = resourceZoneLocation.ResourceZone.Id.Id;
            DefendLocationJob defendLocationJob;
            if (!_resourceZoneJobs.TryGetValue(idInt, out defendLocationJob))
            {
                defendLocationJob = new DefendLocationJob(resourceZoneLocation, ourTeam, combatSimulation, world.Pathfinder, aiExecutionReturn);
                _resourceZoneJobs.Add(idInt, defendLocationJob);
                // The job is added to the JobStore only when it is first created, so a zone keeps
                // a single defend job across updates.
                jobs.AddJob(defendLocationJob);
            }
            return defendLocationJob;
        }
    }
}
