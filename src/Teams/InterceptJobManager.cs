/*
 * Tracks clusters of enemy workers inside territories the team owns or recently owned, and keeps
 * an intercept job for each cluster. UpdateClusters gathers those workers, groups them with
 * Clusterer into pooled cluster objects, then matches each existing cluster to the unclaimed new
 * cluster it overlaps most, copying that cluster's members into the old object. Old clusters with
 * no match, and clusters left empty, are invalidated, returned to the pool and dropped. Unmatched
 * new clusters are kept and each gets a new InterceptJob. Last, every InterceptJob in the store
 * refreshes its cluster and sets its importance from the cluster's aggression.
 */
using System.Collections.Generic;
using SeltaVel.Core.Help;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Combat;
using SeltaVel.StrategicAi.Jobs;
using SeltaVel.StrategicAi.Jobs.JobOverrides;
using SeltaVel.StrategicAi.Tiles;
using Newtonsoft.Json;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces.Data;

namespace SeltaVel.StrategicAi.Teams
{
    public class InterceptJobManager
    {
        /// <summary>
        /// Passed to WasRecentlyOwnedByUs; territories lost within this span still count as
        /// relevant.
        /// </summary>
        public const float LostTerritoryStillUsedTime = 1200;
        
        [JsonProperty]
        public List<InterceptCluster> CurrentClusters { get; private set; } = new List<InterceptCluster>();

        /// <summary>
        /// Released clusters are reused by GetCluster instead of being allocated anew.
        /// </summary>
        [JsonIgnore]
        private Stack<InterceptCluster> _clusterPool = new Stack<InterceptCluster>();
        [JsonIgnore]
        private List<InterceptCluster> _newClusters = new List<InterceptCluster>();
        [JsonIgnore]
        private List<Worker> _enemyWorkers = new List<Worker>();
        [JsonIgnore]
        private List<Territory> _relevantTerritories = new List<Territory>();

        public void UpdateClusters(TerritoriesStore territories, JobStore jobStore, World world,
            CombatSimulation combatSimulation, AiExecutionReturn executionReturn)
        {
            List<Territory> relevantTerritories = GetRelevantTerritories(territories);
            List<Worker> enemyWorkers = GetEnemyWorkers(relevantTerritories);
            _newClusters.Clear();
            
            // Identify Clusters
            Clusterer.ClusterThese(enemyWorkers, workersInCluster =>
            {
                _newClusters.Add(GetCluster(workersInCluster));
            });
            
            // Try to match new clusters with old ones (to fix old objects instead of instantiating and destroying)
            CurrentClusters.Sort((cluster1, cluster2) => cluster1.Size - cluster2.Size);
            for (int i = CurrentClusters.Count - 1; i >= 0; i--)
            {
                InterceptCluster oldCluster = CurrentClusters[i];
                
                int overlap = 0;
                InterceptCluster bestCluster = null;
                foreach (InterceptCluster newCluster in _newClusters)
                {
                    // A new cluster can be claimed by at most one old cluster.
                    if (newCluster.AssignedToOldCluster) continue;
                    
                    int newOverlap = oldCluster.CalculateOverlap(newCluster);
                    // Because the comparison is strict and starts from 0, an old cluster sharing
                    // no worker gets no match, and ties keep the earlier new cluster. For example,
                    // old {a, b, c} against new {a, b} and {c, d} takes {a, b} with overlap 2.
                    if (newOverlap > overlap)
                    {
                        overlap = newOverlap;
                        bestCluster = newCluster;
                    }
                }

                if (bestCluster != null)
                {
                    // The old object continues with the new members, and the claimed new object is
                    // skipped when new clusters are added below.
                    oldCluster.UpdateWithNewCluster(bestCluster);
                }
                else
                {
                    // Once invalidated, the cluster reports Size 0 to anything still holding it.
                    oldCluster.IsValid = false;
                    ReleaseCluster(oldCluster);
                    CurrentClusters.RemoveAt(i);
                }
            }
            
            // Create non-overlapping new clusters
            foreach (InterceptCluster newCluster in _newClusters)
            {
                if (newCluster.AssignedToOldCluster) continue;
                
                // Each unclaimed new cluster becomes current and gets its own InterceptJob.
                CurrentClusters.Add(newCluster);
                jobStore.AddJob(new InterceptJob(newCluster, combatSimulation, world.Pathfinder, territories.OurTeam, executionReturn));
            }

            for (int i = CurrentClusters.Count - 1; i >= 0; --i)
            {
                InterceptCluster cluster = CurrentClusters[i];
                
                // Catches clusters whose contents became empty; invalid clusters also report size
                // 0.
                if (cluster.Size == 0)
                {
                    cluster.IsValid = false;
                    ReleaseCluster(cluster);
                    CurrentClusters.RemoveAt(i);
                }
            }

            foreach (InterceptJob interceptJob in jobStore.GetJobs<InterceptJob>())
            {
                interceptJob.TargetCluster.Update();
                // Importance is 200 scaled by the cluster's aggression, so 1.5 gives 300. An
                // invalid cluster skips Update and keeps its last aggression value.
                interceptJob.ImportanceFactor = 200;
                interceptJob.ImportanceFactor *= interceptJob.TargetCluster.AggressionModifier;
            }
        }

        private void ReleaseCluster(InterceptCluster cluster)
        {
            _clusterPool.Push(cluster);
        }

        private InterceptCluster GetCluster(List<Worker> workersInCluster)
        {
            InterceptCluster cluster;
            if (_clusterPool.Count > 0)
            {
                cluster = _clusterPool.Pop();
            }
            else
            {
                cluster = new InterceptCluster();
            }
            
            cluster.SetItems(workersInCluster);

            return cluster;
        }

        /// <summary>
        /// Returns the shared scratch list, which the next call clears and refills.
        /// </summary>
        private List<Worker> GetEnemyWorkers(List<Territory> territories)
        {
            _enemyWorkers.Clear();

            foreach (Territory territory in territories)
            {
                territory.AddEnemyWorkersToList(_enemyWorkers);
            }
            
            return _enemyWorkers;
        }

        private List<Territory> GetRelevantTerritories(TerritoriesStore territories)
        {
            _relevantTerritories.Clear();
            foreach (Territory territory in territories.Territories)
            {
                // Only territories recently owned by us are scanned for enemy workers.
                if (territory.WasRecentlyOwnedByUs(LostTerritoryStillUsedTime))
                {
                    _relevantTerritories.Add(territory);
                }
            }

            return _relevantTerritories;
        }
    }
}
