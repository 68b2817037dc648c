/*
 * Estimates how much of one resource a worker could bring to a job. It takes what the worker
 * already has spare, plus a top-up from the store if one is set, caps the total at cargo capacity,
 * and subtracts the material the trip costs. Amounts under MinimumAmount become 0. The level is
 * shared with other skills through the JobSkillsWithSharedSkillLevels base.
 */
using System;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides;
using SeltaVel.StrategicAi.ResourceManagement;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobSkillOverrides
{
    public class AccessToResourceSkill : JobSkillsWithSharedSkillLevels
    {
        [JsonProperty]
        private ResourceStore _resourceStore;

        [JsonProperty]
        private ResourceType _resourceType;

        [JsonProperty]
        public double MinimumAmount { get; set; }

        public override string Name => "Accessible resource skill";

        [JsonIgnore]
        public IProximityRequirement ProximityRequirement { get; set; }

        public AccessToResourceSkill(JobSkillWithoutSuitability sharedSkill, ResourceStore resourceStore, ResourceType resourceType, double minimumAmount, IProximityRequirement proximityRequirement)
            : base(sharedSkill)
        {
            _resourceStore = resourceStore;
            _resourceType = resourceType;
            MinimumAmount = minimumAmount;
            ProximityRequirement = proximityRequirement;
        }

        public override float Suitability(IJobEvaluation worker)
        {
            double pathLength = ProximityRequirement.GetPathLength(worker);
            // Travel only costs something when the tracked resource is material. For other types
            // the cost stays 0 even if the path is unreachable.
            double pathCost = 0.0;

            if (_resourceType == ResourceType.Material)
            {
                // 10% buffer
                pathCost = pathLength * worker.MaterialCostPerMeterTravelled * 1.1;
            }

            // An infinite material path makes the cost infinite, and a zero rate times infinity
            // gives NaN. Both cases score 0.
            if (double.IsInfinity(pathCost) || double.IsNaN(pathCost))
            {
                return 0;
            }

            double giverSkill = worker.GetSpareAmount(_resourceType);
            double cargoCapacity = worker.GetCargoCapacity(_resourceType);
            double amount = giverSkill;

            if (_resourceStore != null)
            {
                double amountStoreCanSupply = _resourceStore.GetAmountReservedByWorker(worker) + _resourceStore.Available;

                // The store only fills free cargo space, and its top-up is dropped entirely if it
                // is below MinimumAmount.
                amountStoreCanSupply = Math.Min(amountStoreCanSupply, cargoCapacity - giverSkill);

                if (amountStoreCanSupply >= MinimumAmount)
                {
                    amount += amountStoreCanSupply;
                }
            }

            amount = Math.Min(amount, cargoCapacity);
            // Example: spare 20, capacity 100, store offers 50 against a minimum of 10, trip cost
            // 5: min(70, 100) − 5 = 65.
            amount = Math.Max(amount - pathCost, 0);

            if (amount < MinimumAmount)
            {
                amount = 0;
            }
            
            // Sanity check.

            if (double.IsNaN(amount))
            {
                throw new Exception();
            }

            return (float) amount;
        }
    }
}
