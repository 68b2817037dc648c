/*
 * Keeps one GetSalvagedJob queued for each of a team's stockpiles. Update first drops invalid
 * stockpiles from the tracked set, then creates and adds a job for every stockpile the set does
 * not yet hold. The set is not serialized, so after loading, PostLoadInitiate has to rebuild it
 * from the jobs already in the JobStore before Update runs, or each stockpile would get a second
 * job.
 */
using System.Collections.Generic;
using SeltaVel.Core;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Jobs;
using SeltaVel.StrategicAi.Jobs.JobOverrides;
using SeltaVel.StrategicAi.ResourceManagement;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Teams
{
    public class SalvageJobManager
    {
        [JsonIgnore]
        private HashSet<Stockpile> _stockpilesWithJobs = new HashSet<Stockpile>();

        public void Update(Team team, World world, AiExecutionReturn executionReturn)
        {
            ElementRemoverIValid<Stockpile>.RemoveInvalidElements(_stockpilesWithJobs, null);
            foreach (var stockpile in team.Stockpiles)
            {
                if (!_stockpilesWithJobs.Contains(stockpile))
                {
                    var job = new GetSalvagedJob(stockpile, world.Pathfinder, team, executionReturn);
                    team.Jobs.AddJob(job);
                    _stockpilesWithJobs.Add(stockpile);
                }
            }
        }

        public void PostLoadInitiate(JobStore jobs)
        {
            List<GetSalvagedJob> salvageJobs = jobs.GetJobs<GetSalvagedJob>();
            foreach (var job in salvageJobs)
                _stockpilesWithJobs.Add(job.SalvageLocation);
        }
    }
}
