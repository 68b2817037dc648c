/*
 * Chooses and issues at most one build order per DoBuilding call for a team. DoBuilding first
 * refreshes the team's repair costs, stockpile material and achieved skills. TryGetBuildOrder then
 * gathers the distinct job groups of buildable jobs with positive importance, draws one by weight
 * (randomly when the team randomizes building, otherwise by ArgMax), and asks every builder unit
 * for candidate orders on that group's jobs. A group that yields no candidates is dropped and
 * another is drawn, until one yields or none remain. The chosen candidate is either issued with a
 * fresh id or, if its builder cannot afford it, turned into a cooldown with an explanatory worker
 * description.
 */
using System.Collections.Generic;
using SeltaVel.Core.Collections;
using SeltaVel.Core.CSharp;
using SeltaVel.Core.Id;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Building;
using SeltaVel.StrategicAi.Jobs;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.Tiles;
using Newtonsoft.Json;
using SeltaVel.Core.Help;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Teams
{
    public class BlueprintBuildManager
    {
        /// <summary>
        /// The owning team is serialized; the JsonIgnore fields below are scratch collections that
        /// are cleared before each use.
        /// </summary>
        [JsonProperty]
        private Team _team;

        /// <summary>
        /// When true, builders receive _log to record their assessments; otherwise they receive
        /// null.
        /// </summary>
        [JsonIgnore]
        public bool DoLogging = false;
        [JsonIgnore]
        private WorkerAssessmentLog _log = new WorkerAssessmentLog();
        [JsonIgnore]
        private HashSet<IJobGroup> _distinctJobGroups = new HashSet<IJobGroup>();
        [JsonIgnore]
        private List<IJobGroup> _jobGroups = new List<IJobGroup>();
        [JsonIgnore]
        private List<float> _weights = new List<float>();
        [JsonIgnore]
        private List<Job> _jobs = new List<Job>();
        [JsonIgnore]
        private RefList<BuildOrder> _potentialBuildOrders = new RefList<BuildOrder>();

        private List<float> _scores = new List<float>();

        public BlueprintBuildManager(Team team)
        {
            _team = team;
        }

        public void DoBuilding(AiExecutionReturn executionReturn)
        {
            // Team totals are refreshed before any candidate is gathered or priced in this call.
            _team.CalculateUnallocatedRepairCosts();
            _team.CalculateAvailableMaterialInStockpiles();
            _team.Jobs.RecalculateAllSkillsAchieved();

            _potentialBuildOrders.Clear();
            // The issued list only ever holds this call's order, so it is emptied even when
            // nothing gets built.
            _team.BuildOrdersIssued.Clear();

            BuildOrder buildOrder = new BuildOrder();
            if (!TryGetBuildOrder(out buildOrder))
            {
                return;
            }

            // If the chosen order's builder is still cooling down, the call ends without trying
            // other candidates, so no order is issued this call.
            if (buildOrder.BuilderUnit.IsCoolingDown())
            {
                return;
            }

            ItemToBuild itemToBuild = buildOrder.ItemToBuild;
            BuilderUnit builder = buildOrder.BuilderUnit;

            // The Dead flag is passed through to the affordability check. In either branch a
            // shortfall puts the builder into cooldown for this order, and the description lasts
            // for the builder's CooldownDuration.
            if (!builder.HasEnoughResources(itemToBuild, buildOrder.Dead))
            {
                if (buildOrder.Dead)
                    executionReturn.WorkerDescriptions
                        .AddTemporary(builder.Worker, "Wanted to build " + itemToBuild.Name + " as a dead blueprint for " + buildOrder.Job.Name + " but couldn't afford it", builder.CooldownDuration);
                else
                {
                    var resourceCost = itemToBuild.ResourceCostPlusResourceProcurementLevels;
                    executionReturn.WorkerDescriptions.AddTemporary(builder.Worker, $"Wanted to build {itemToBuild.Name} for {buildOrder.Job.Name} but couldn't afford it (cost m: {resourceCost.m}, available: m: {builder.MaterialAvailableForBuilding})", builder.CooldownDuration);
                }

                builder.CoolDown(buildOrder);
            }
            else
            {
                // Each issued order gets a fresh id and is recorded both in the execution result
                // and in the team's issued list.
                buildOrder.Id = new ObjectId(true);
                executionReturn.BuildingOrders.Add(buildOrder);
                _team.BuildOrdersIssued.Add(buildOrder);
                executionReturn.WorkerDescriptions.AddTemporary(builder.Worker, "Build " +  buildOrder.ItemToBuild.Name + " for " + buildOrder.Job.Name, 30);

                ExecutionManager.AddDebugText($"Builder at {builder.Worker.CurrentTile} of {this} issued build order for the job: {buildOrder.Job.GetDescriptionString()}. {(buildOrder.Dead ? " Vehicle will be spawned as a dead blueprint." : "")}");
            }
        }

        private void GetJobGroups(List<IJobGroup> result, List<float> weights)
        {
            // The set collapses duplicates, so each group appears once however many of its jobs
            // qualify. Result and weights stay index-aligned.
            _distinctJobGroups.Clear();
            result.Clear();
            weights.Clear();

            foreach (Job job in _team.Jobs.Jobs)
            {
                if (!job.CanBeBuildFor)
                    continue;

                IJobGroup jobGroup = job.JobGroup;

                // The negated comparison also skips a NaN importance, along with zero and negative
                // values.
                if (!(jobGroup.ImportanceFactor > 0f))
                    continue;

                _distinctJobGroups.Add(job.JobGroup);
            }

            result.Clear();
            weights.Clear();

            foreach (IJobGroup jobGroup in _distinctJobGroups)
            {
                result.Add(jobGroup);
                weights.Add(jobGroup.ImportanceFactor);
            }
        }

        private bool TryGetBuildOrder(out BuildOrder buildOrder)
        {
            GetJobGroups(_jobGroups, _weights);

            // The loop terminates because each failed attempt removes the tried group. With no
            // groups the loop is skipped and a default order is returned with false.
            while (_jobGroups.Count > 0)
            {
                if (TryRandomJobGroup(_jobGroups, _weights, out buildOrder))
                    return true;
            }

            buildOrder = new BuildOrder();
            return false;
        }

        private bool TryRandomJobGroup(List<IJobGroup> jobGroups, List<float> weights, out BuildOrder buildOrder)
        {
            int index;
            
            if(_team.RandomizeBuilding)
            {
                index = Aux.RandomFromWeights(weights);
            }
            else
            {
                index = weights.ArgMax();
            }

            IJobGroup jobGroup = jobGroups[index];

            if (TryJobGroup(jobGroup, out buildOrder))
                return true;

            // Removing the same index from both lists keeps weights aligned with groups for the
            // next draw.
            jobGroups.RemoveAt(index);
            weights.RemoveAt(index);
            
            return false;
        }

        private bool TryJobGroup(IJobGroup jobGroup, out BuildOrder buildOrder)
        {
            _jobs.Clear();
            jobGroup.AddJobsToList(_jobs);
            _potentialBuildOrders.Clear();

            // Every builder appends its candidates for this group's jobs into one shared list.
            foreach (BuilderUnit builder in _team.BuilderUnits)
                builder.AddBuildOrders(_jobs, _potentialBuildOrders, DoLogging ? _log : null);

            if (_potentialBuildOrders.Count > 0)
            {
                _scores.Clear();

                int index;
                for (int i = 0; i < _potentialBuildOrders.Count; ++i)
                {
                   // Candidate scores serve as weights, so in randomized mode higher-scoring
                   // orders are likelier to be picked.
                   _scores.Add(_potentialBuildOrders[i].Score);
                }

                if (_team.RandomizeBuilding)
                {
                    index = Aux.RandomFromWeights(_scores);
                }
                else
                {
                    index = _scores.ArgMax();
                }

                buildOrder = _potentialBuildOrders[index];

                return true;
            }

            buildOrder = new BuildOrder();

            return false;
        }
    }
}
