/*
 * Holds enemy workers grouped into one cluster, together with summary values derived from them.
 * Update does nothing for an invalid cluster. Otherwise it recomputes, in order, the total clamped
 * material cost, a cost-weighted centre, a cost-weighted average speed, the highest team
 * aggression among members and the strongest member. TotalCost must come first because the centre
 * and speed divide by it. GetBestTargetForWorker separately picks the nearest member a given
 * worker can attack.
 */
using System;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Teams
{
    public class InterceptCluster : Cluster<Worker>
    {
        public Worker GetBestTargetForWorker(Worker worker)
        {
            // Starting at infinity means the first attackable member is always taken. Squared
            // distances keep the same order as distances, and the result is null if no member is
            // attackable or the cluster is empty.
            double closestSquaredDistance = Double.PositiveInfinity;
            Worker closestWorker = null;

            foreach (Worker item in Items)
            {
                if (!item.IsAttackableByWorker(worker))
                    continue;

                double squaredDistance = Vector3d.DistanceSquared(worker.Position, item.Position);
                if (squaredDistance < closestSquaredDistance)
                {
                    closestWorker = item;
                    closestSquaredDistance = squaredDistance;
                }
            }

            return closestWorker;
        }
        
        [JsonIgnore]
        public Tile CenterTile { get; private set; }
        
        [JsonIgnore]
        public Vector3d CenterPosition { get; private set; }
        
        [JsonIgnore]
        public float AverageSpeed { get; private set; }
        
        [JsonIgnore]
        public double TotalCost { get; private set; }
        
        [JsonIgnore]
        public float AggressionModifier { get; private set; }
        
        /// <summary>
        /// Of the derived values, only MainEnemy is serialized; the others are recomputed by
        /// Update.
        /// </summary>
        [JsonProperty]
        public Worker MainEnemy { get; private set; }

        public void Update()
        {
            if (!IsValid)
            {
                return;
            }

            UpdateTotalCost();
            UpdatePosition();
            UpdateAverageSpeed();
            UpdateAggressionModifier();
            UpdateMainEnemy();
        }

        private void UpdateTotalCost()
        {
            TotalCost = 0;

            foreach (Worker worker in Items)
            {
                TotalCost += ClampedMaterialCost(worker);
            }
        }
        
        private static double ClampedMaterialCost(Worker worker)
        {
            // Costs below 1 count as 1, so every member has weight and TotalCost is at least the
            // member count.
            return Math.Max(1, worker.MaterialCost);
        }

        private void UpdatePosition()
        {
            Vector3d weightedSumPosition = Vector3d.Zero;

            foreach (Worker worker in Items)
            {
                // For example, a cost-1 worker at x = 0 and a cost-3 worker at x = 4 give a centre
                // at x = 3.
                weightedSumPosition += worker.Position * ClampedMaterialCost(worker);
            }

            Vector3d weightedAveragePosition = weightedSumPosition / TotalCost;
            foreach (Worker worker in Items)
            {
                // The centroid is used only if it lies on some member's current tile; members
                // without a tile are skipped.
                if (worker.CurrentTile?.IsPositionOnTile(weightedAveragePosition) ?? false)
                {
                    CenterPosition = weightedAveragePosition;
                    CenterTile = worker.CurrentTile;
                    return;
                }
            }

            // Otherwise the costliest member's position and tile are used, with the first such
            // member winning ties.
            double highestCost = Double.NegativeInfinity;
            Worker highestCostWorker = null;
            foreach (Worker worker in Items)
            {
                if (ClampedMaterialCost(worker) > highestCost)
                {
                    highestCost = ClampedMaterialCost(worker);
                    highestCostWorker = worker;
                }
            }

            if (highestCostWorker != null)
            {
                CenterPosition = highestCostWorker.Position;
                CenterTile = highestCostWorker.CurrentTile;
            }
        }
        
        private void UpdateAverageSpeed()
        {
            float sum = 0;
            foreach (Worker worker in Items)
            {
                // A cost-weighted mean of top speeds: costs 1 and 3 with speeds 10 and 2 give (10
                // + 6) / 4 = 4.
                sum += (float)ClampedMaterialCost(worker) * worker.TopSpeed;
            }

            AverageSpeed = sum / (float)TotalCost;
        }
        
        private void UpdateAggressionModifier()
        {
            // Starting at 0 means negative team modifiers are floored at 0.
            AggressionModifier = 0;
            
            foreach(Worker worker in Items)
            {
                AggressionModifier = Math.Max(AggressionModifier, worker.Team.AggressionModifier);
            }
        }

        private void UpdateMainEnemy()
        {
            MainEnemy = null;
            // The highest estimated combat strength wins, with the first member winning ties; the
            // result is null for an empty cluster.
            float mostCombatStrengthFound = float.NegativeInfinity;

            foreach (Worker worker in Items)
            {
                if(worker.TotalEstimatedCombatStrength > mostCombatStrengthFound)
                {
                    MainEnemy = worker;
                    mostCombatStrengthFound = worker.TotalEstimatedCombatStrength;
                }
            }
        }
    }
}
