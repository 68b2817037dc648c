/*
 * Scores how much of a worker's material shortfall one stockpile can cover, as a fraction of that
 * shortfall, after subtracting the material the trip there costs.
 */
using System;
using SeltaVel.StrategicAi.ResourceManagement;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides
{
    public class CanRefuelRequirement : JobRequirement
    {
        [JsonProperty]
        public Stockpile Stockpile { get; private set; }

        /// <summary>
        /// Not serialized, so it has to be assigned again after loading.
        /// </summary>
        [JsonIgnore]
        public IProximityRequirement ProximityRequirement { get; set; }

        public CanRefuelRequirement(Stockpile stockpile, IProximityRequirement proximityRequirement) : base("Can refuel requirement", 1f)
        {
            Stockpile = stockpile;
            ProximityRequirement = proximityRequirement;
        }

        public override float Suitability(IJobEvaluation worker)
        {
            // The shortfall is the negative part of SpareMaterial. A worker missing nothing scores
            // 0, and so does one with no path.
            double amountNeeded = Math.Max(0, -worker.SpareMaterial);

            if (amountNeeded == 0)
            {
                return 0f;
            }

            double pathLength = ProximityRequirement.GetPathLength(worker);

            if (double.IsInfinity(pathLength))
            {
                return 0f;
            }

            double pathCost = pathLength * worker.MaterialCostPerMeterTravelled * 1.1; //10% buffer
            // Example: shortfall 50, trip cost 20, store holds 5 reserved for this worker plus 40
            // available: 5 + 40 − 20 = 25, min(25, 50) = 25, score 25 / 50 = 0.5.
            pathCost = Math.Min(pathCost, worker.Material);

            double amountStoreCanSupply = Stockpile.MaterialStore.GetAmountReservedByWorker(worker) + Stockpile.MaterialStore.Available - pathCost;

            amountStoreCanSupply = Math.Min(amountStoreCanSupply, amountNeeded);

            return (float)(amountStoreCanSupply / amountNeeded);
        }
    }
}
