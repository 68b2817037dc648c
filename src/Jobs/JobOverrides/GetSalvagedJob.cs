/*
 * Collects moving, non-HQ workers that have gone without a job for TimeJoblessBeforeSalvaged,
 * sends them to a stockpile's worker and destroys them when they arrive. Each subscriber follows
 * the path produced by the proximity requirement; LateUpdate queues a DestroyWorkerOrder once that
 * path is complete. The job is marked as not a real job and as not buildable for, and it is
 * cancelled when the stockpile becomes invalid.
 */
using System.Collections.Generic;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.ResourceManagement;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobOverrides
{
    public class GetSalvagedJob : Job
    {
        [JsonProperty]
        public Stockpile SalvageLocation { get; private set; }

        [JsonProperty]
        private ProximityRequirement _proximityRequirement;

        /// <summary>
        /// Jobless time a worker must reach before JoblessRequirement lets it join.
        /// </summary>
        public const float TimeJoblessBeforeSalvaged = 1200f;

        [JsonIgnore]
        public override bool IsRealJob
        {
            get
            {
                return false;
            }
        }

        [JsonConstructor, System.Obsolete("json only", true)]
        public GetSalvagedJob()
        {
        }

        public GetSalvagedJob(Stockpile salvageLocation, WorldPathFinder pathFinder, Team team, AiExecutionReturn executionReturn) : base(executionReturn)
        {
            SalvageLocation = salvageLocation;
            BaseAssessment = 1f;

            Requirements.AddRequirement(new NotAnHqRequirement());
            Requirements.AddRequirement(new JoblessRequirement(TimeJoblessBeforeSalvaged));
            Requirements.AddRequirement(new WorkerTypeRequirement(WorkerType.Moving));

            AddProximityRequirement(pathFinder, team);
        }

        private void AddProximityRequirement(WorldPathFinder pathFinder, Team team)
        {
            // Paths lead toward the stockpile's worker, with the end randomly offset by up to half
            // its blockading range.
            _proximityRequirement = new ProximityRequirement(5000f, new WorkerPathTarget(SalvageLocation.Worker), pathFinder, team.AsPreferAlliedTiles)
            {
                MinimumMultiplier = 0.1f,
                AllowedRandomOffset = SalvageLocation.Worker.BlockadingRange / 2.0
            };
        }

        public override void PostLoadInitiate(Team ourTeam, List<Team> teams, World world, ExecutionManager executionManager, IVersionChangeInspector<System.Version> versioning)
        {
            base.PostLoadInitiate(ourTeam, teams, world, executionManager, versioning);
            // Reconnects the deserialized proximity requirement to the world and worker list so
            // GetWorkerPath works after a load.
            _proximityRequirement.PostLoadInitiate(world, executionManager.AllWorkers);
        }

        protected override void OnSubscriberAddedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
            worker.MovementModule.FollowPath(_proximityRequirement.GetWorkerPath(worker));
        }

        protected override void OnSubscriberRemovedInternal(Worker worker, AiExecutionReturn aiExecutionReturn)
        {
            worker.MovementModule.StopFollowingPath(aiExecutionReturn);
        }

        public override void LateUpdate(AiExecutionReturn aiExecutionReturn)
        {
            foreach (Worker s in CurrentSubscribers)
            {
                // Arrival at the stockpile is the salvage point: the worker is queued for
                // destruction rather than kept.
                if (s.MovementModule.IsPathCompleted())
                {
                    aiExecutionReturn.DestroyWorkerOrders.Add(new DestroyWorkerOrder(s));
                }
            }
        }

        protected override JobStatus GetStatusInternal()
        {
            if (SalvageLocation.IsValid)
            {
                return JobStatus.Unfinished;
            }

            return JobStatus.Cancelled;
        }

        [JsonIgnore]
        public override bool CanBeBuildFor
        {
            get
            {
                return false;
            }
        }
    }
}
