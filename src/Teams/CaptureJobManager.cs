/*
 * Keeps a team's lists of skirmish and battle capture jobs and opens new ones against enemy or
 * unowned territories that border connected territory. Each UpdateCaptureJobs call prunes invalid
 * jobs and rebuilds the list of attackable territories not yet targeted. It then lets each job
 * kind, in coin-flip order, add at most one job, but only when none of that kind's current jobs
 * still wants workers. A new job goes into both this manager's list and the JobStore, and its
 * target leaves the shared list so the second kind cannot pick it too. Finally every job's
 * importance is reset to 10 times a desire based on personality, aggression and relative combat
 * strength.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVel.Core;
using SeltaVel.Core.CSharp;
using SeltaVel.Core.Help;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Combat;
using SeltaVel.StrategicAi.Jobs;
using SeltaVel.StrategicAi.Jobs.JobOverrides;
using SeltaVel.StrategicAi.Tiles;
using Newtonsoft.Json;
using UnityEngine;

namespace SeltaVel.StrategicAi.Teams
{
    public class CaptureJobManager
    {
        /// <summary>
        /// Base for every capture job's importance; it is also used as each new job's
        /// MaxAgeWithoutSubscribers.
        /// </summary>
        private const float _baseImportanceFactor = 10f;
        /// <summary>
        /// This field is static, so it switches territory choice between weighted-random and
        /// best-score for every manager at once.
        /// </summary>
        [JsonIgnore]
        public static bool Randomized = true;

        /// <summary>
        /// Scratch lists rebuilt each update; _scores stays index-aligned with
        /// _attackableTerritories while a job kind chooses its target.
        /// </summary>
        [JsonIgnore]
        private readonly List<Territory> _attackableTerritories = new List<Territory>();

        [JsonIgnore]
        private readonly List<float> _scores = new List<float>();

        /// <summary>
        /// The two job lists are serialized; _territoriesWithJobs is only a lookup rebuilt from
        /// them.
        /// </summary>
        [JsonProperty]
        private List<CaptureJob> _skirmishJobs = new List<CaptureJob>();

        [JsonProperty]
        private List<CaptureJob> _battleJobs = new List<CaptureJob>();

        private HashSet<Territory> _territoriesWithJobs = new HashSet<Territory>();

        public void UpdateCaptureJobs(Team ourTeam, TerritoriesStore territories, JobStore jobStore,
            World world, CombatSimulation combatSimulation, AiExecutionReturn aiExecutionReturn)
        {
        
            // Pruning comes first so that dropped jobs neither block their territories nor
            // suppress new jobs below.
            ElementRemover.RemoveInvalidElements(_skirmishJobs);
            ElementRemover.RemoveInvalidElements(_battleJobs);

            UpdateAttackableTerritoriesList(_attackableTerritories, ourTeam, territories);

            // A coin flip decides which kind chooses first. Because the first kind's target leaves
            // the shared list, this keeps either kind from always getting first pick.
            if ((Aux.Rnd.Next() & 1) == 0)
            {
                CreateNewJobIfNeeded(world, _attackableTerritories, _skirmishJobs,
                    CalculateSkirmishScore, _scores, world.Pathfinder, combatSimulation, aiExecutionReturn, jobStore);
                CreateNewJobIfNeeded(world, _attackableTerritories, _battleJobs,
                    CalculateBattleScore, _scores, world.Pathfinder, combatSimulation, aiExecutionReturn, jobStore);
            }
            else
            {
                CreateNewJobIfNeeded(world, _attackableTerritories, _battleJobs,
                    CalculateBattleScore, _scores, world.Pathfinder, combatSimulation, aiExecutionReturn, jobStore);
                CreateNewJobIfNeeded(world, _attackableTerritories, _skirmishJobs,
                    CalculateSkirmishScore, _scores, world.Pathfinder, combatSimulation, aiExecutionReturn, jobStore);
            }

            // This runs every update, so importance follows current personality, aggression and
            // combat strength even for old jobs.
            UpdateImportanceFactors(_skirmishJobs, GetSkirmishDesire);
            UpdateImportanceFactors(_battleJobs, GetBattleDesire);
        }

        private static void UpdateImportanceFactors(List<CaptureJob> jobs, System.Func<Territory, float> importanceFunction)
        {
            foreach (var captureJob in jobs)
            {
                // With Attack 1, Battle 2 and an unowned target, battle desire is 2 and the factor
                // becomes 20.
                captureJob.ImportanceFactor = _baseImportanceFactor * importanceFunction(captureJob.TargetTerritory.Territory);
            }
        }

        private static void CreateNewJobIfNeeded(World world, List<Territory> territories,
            List<CaptureJob> currentJobs, System.Func<Territory, float> scoreFunction, List<float> scoreList,
            WorldPathFinder pathfinder, CombatSimulation combatSimulation, AiExecutionReturn aiExecutionReturn, JobStore jobStore)
        {
            // Scores are computed only when a job may be opened, and at most one job is opened per
            // call.
            if (WantsToCreateNewJob(currentJobs))
            {
                UpdateScoreList(territories, scoreList, scoreFunction);

                Territory territory = GerTerritoryFromList(territories, scoreList);
                
                // Null means no territories were attackable or none was picked with a positive
                // weight.
                if(territory == null) return;

                Territory groupingTerritory = CaptureJob.GetGroupingTerritory(territory);
                
                // Without a grouping territory from CaptureJob, no job is created for this target
                // in this update.
                if(groupingTerritory == null) return;
                
                CaptureJob captureJob = new CaptureJob(world, territory, groupingTerritory, pathfinder, combatSimulation, aiExecutionReturn)
                {
                    MaxAgeWithoutSubscribers = _baseImportanceFactor
                }; 
                currentJobs.Add(captureJob);
                jobStore.AddJob(captureJob);
                // Taken out so the other job kind cannot open a second job on it in this update.
                territories.Remove(territory);
            }
        }

        /// <summary>
        /// Returns false while any job still accepts workers and lacks skills. A kind therefore
        /// waits until each of its jobs is full or has all skills achieved; an empty list returns
        /// true.
        /// </summary>
        private static bool WantsToCreateNewJob(List<CaptureJob> currentJobs)
        {
            foreach (var captureJob in currentJobs)
            {
                if (captureJob.WorkersCanBeAdded && !captureJob.AllSkillAchieved())
                {
                    return false;
                }
            }

            return true;
        }

        private void UpdateAttackableTerritoriesList(List<Territory> attackableTerritoriesList, Team ourTeam, TerritoriesStore territories)
        {
            // A faction may only have one raid captureJob per Territory, hence we have find the Territories without captureJobs here
            _territoriesWithJobs.Clear();
            
            foreach (CaptureJob captureJob in _battleJobs)
            {
                _territoriesWithJobs.Add(captureJob.TargetTerritory.Territory);
            }
            
            foreach (CaptureJob captureJob in _skirmishJobs)
            {
                _territoriesWithJobs.Add(captureJob.TargetTerritory.Territory);
            }

            attackableTerritoriesList.Clear();
            foreach (Territory territory in territories.Territories)
            {
                // A candidate must be enemy-owned or unowned and border connected territory. Its
                // tile must not be held by its historic owner, and neither job kind may already
                // target it.
                if (!territory.OwnedByEnemyOrNoOwner) continue;

                if (!territory.BordersConnectedTerritory()) continue;
                if (territory.Tile.OwnedByHistoricOwner) continue;
                if (_territoriesWithJobs.Contains(territory)) continue;

                attackableTerritoriesList.Add(territory);
            }
        }

        private static void UpdateScoreList(List<Territory> territories, List<float> scores, System.Func<Territory, float> scoreFunction)
        {
            scores.Clear();
            foreach (Territory territory in territories)
            {
                scores.Add(scoreFunction(territory));
            }
        }
        
        // A bit arbitrary score used to decide which Territory should be following a raid captureJob
        private static float CalculateSkirmishScore(Territory territory)
        {
            // The score is the inverse of recent enemy combat strength, so lightly defended
            // territories score higher. A total strength of 4 gives 0.25; no recent enemies gives
            // 1/0 = infinity, clamped to 1000. The result is then scaled by skirmish desire.
            return Mathf
                       .Clamp(
                           1f / territory.RecentEnemyWorkers.Sum(w => w.TotalEstimatedCombatStrength),
                           0f, 1000)
                   * GetSkirmishDesire(territory);
        }
        
        // A bit arbitrary score used to decide which Territory should be following a battle captureJob
        private static float CalculateBattleScore(Territory territory)
        {
            // Territory value times battle desire, so valuable targets rank higher.
            return (float)territory.Value * GetBattleDesire(territory);
        }

        private static float GetSkirmishDesire(Territory territory)
        {
            return GetSkirmishDesire(territory.OurTeam, territory.CurrentOwner);
        }

        private static float GetSkirmishDesire(Team ourTeam, Team targetTeam)
        {
            // Personality factors multiply. An unowned target (null owner) skips the aggression
            // and strength terms and keeps a ratio of 1.
            var skirmishDesire = ourTeam.Personality.Skirmish * ourTeam.Personality.Attack;
            float teamCombatStrengthRatio = 1;

            if (targetTeam != null)
            {
                skirmishDesire *= targetTeam.AggressionModifier;

                // The enemy-to-own strength ratio is clamped to 0.25..2. For example, 300 against
                // 100 gives 3, clamped to 2, which doubles skirmish desire. 0/0 gives NaN, which
                // the clamp leaves unchanged, so the next line resets it to 1.
                teamCombatStrengthRatio = Mathf.Clamp(targetTeam.TotalCombatStrength / ourTeam.TotalCombatStrength, 0.25f, 2f);
                if (float.IsNaN(teamCombatStrengthRatio)) teamCombatStrengthRatio = 1f;
            }

            return skirmishDesire * teamCombatStrengthRatio;
        }

        private static float GetBattleDesire(Territory territory)
        {
            return GetBattleDesire(territory.OurTeam, territory.CurrentOwner);
        }

        private static float GetBattleDesire(Team ourTeam, Team targetTeam)
        {
            var battleDesire = ourTeam.Personality.Battle * ourTeam.Personality.Attack;
            float teamCombatStrengthRatio = 1;

            if (targetTeam != null)
            {
                battleDesire *= targetTeam.AggressionModifier;

                teamCombatStrengthRatio =
                    Mathf.Clamp(targetTeam.TotalCombatStrength / ourTeam.TotalCombatStrength, 0.25f, 2f);
                if (float.IsNaN(teamCombatStrengthRatio)) teamCombatStrengthRatio = 1f;
            }

            // Dividing by the same ratio makes battle desire fall as the enemy grows stronger: at
            // ratio 2 it halves, and at 0.25 it quadruples.
            return battleDesire / teamCombatStrengthRatio;
        }

        /// <summary>
        /// Dispatches on the static Randomized flag.
        /// </summary>
        private static Territory GerTerritoryFromList(List<Territory> territories, List<float> weights)
        {
            if (Randomized)
            {
                return GetTerritoryFromListRandomized(territories, weights);
            }

            return GetTerritoryFromListDeterministic(territories, weights);
        }

        private static Territory GetTerritoryFromListRandomized(List<Territory> territories, List<float> weights)
        {
            if (weights.Count == 0) return null;

            int index = Aux.Rnd.RandomFromWeights(weights);
            
            // A drawn index whose weight is not positive yields null, so zero-scored territories
            // are never returned.
            if(weights[index] > 0)
            {
                return territories[index];
            }
            else
            {
                return null;
            }
        }

        private static Territory GetTerritoryFromListDeterministic(List<Territory> territories, List<float> weights)
        {
            if (weights.Count == 0) return null;

            Territory bestTerritory = null;
            // Starting at 0 with a strict comparison means only positive weights qualify and ties
            // keep the earliest territory; if all weights are non-positive, the result is null.
            float bestTerritoryWeight = 0;
            for (int i = 0; i < territories.Count; i++)
            {
                var currentTerritoryWeight = weights[i];
                if (currentTerritoryWeight > bestTerritoryWeight)
                {
                    bestTerritory = territories[i];
                    bestTerritoryWeight = currentTerritoryWeight;
                }
            }

            return bestTerritory;
        }
    }
}
