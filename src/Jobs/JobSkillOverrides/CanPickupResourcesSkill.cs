/*
 * Computes how much of one resource a worker could usefully carry from a pickup store to a
 * drop-off store. The amount is limited by free cargo space, by what the pickup store offers to
 * other stockpiles, and by what the drop-off store still wants. With DropOffFirst set, cargo
 * already carried first counts toward that demand and frees its space. Amounts below
 * MinimumPickupAmount become 0. ResourceNotSpendTravellingRequirement sums these results as
 * replenishable resources.
 */
using SeltaVel.StrategicAi.ResourceManagement;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;
using System;

namespace SeltaVel.StrategicAi.Jobs.JobSkillOverrides
{
    public class CanPickupResourcesSkill : JobSkillsWithSharedSkillLevels
    {
        public override string Name => "Accessible resource skill";

        [JsonProperty]
        public ResourceStore PickupStore { get; private set; }

        [JsonProperty]
        public ResourceStore DropOffStore { get; private set; }

        [JsonProperty]
        public ResourceType ResourceType { get; private set; }

        [JsonProperty]
        public double MinimumPickupAmount { get; private set; }

        [JsonProperty]
        public bool DropOffFirst { get; private set; }

        /// <summary>
        /// Keeps only the resource stores of the given type, taken from each stockpile at
        /// construction.
        /// </summary>
        public CanPickupResourcesSkill(JobSkillWithoutSuitability sharedSkill, Stockpile pickupStockpile, Stockpile dropOffStockpile, ResourceType resourceType, bool dropOffFirst, double minimumPickupAmount) : base(sharedSkill)
        {
            ResourceType = resourceType;
            DropOffFirst = dropOffFirst;
            PickupStore = pickupStockpile.GetResourceStore(ResourceType);
            DropOffStore = dropOffStockpile.GetResourceStore(ResourceType);
            MinimumPickupAmount = minimumPickupAmount;
        }

        /// <summary>
        /// Used for deserialization. The shared skill is not serialized and is not set here.
        /// </summary>
        [JsonConstructor]
        public CanPickupResourcesSkill()
        {
        }

        public override float Suitability(IJobEvaluation worker)
        {
            // A negative spare amount is treated as carrying nothing.
            double carriedResources = Math.Max(0, worker.GetSpareAmount(ResourceType));
            double cargoCapacity = worker.GetCargoCapacity(ResourceType);

            // Demand counts both what this worker has promised to the drop-off store and what that
            // store wants from other stockpiles.
            double amountNeeded = DropOffStore.GetAmountPromisedByWorker(worker) + DropOffStore.AmountDesiredFromOtherStockpiles;

            double amountToDropOff = 0.0f;

            if (DropOffFirst)
            {
                amountToDropOff = Math.Min(carriedResources, amountNeeded);
            }

            // Amount left for pickup is the amount we can carry except what we are aready carrying and not dropping off
            double amountForPickup = carriedResources - amountToDropOff;

            // Available amount is no greater than the empty capacity + what we are dropping off for the pickup
            double amountAvailableForPickup = Math.Min(cargoCapacity - amountForPickup, PickupStore.AmountAvailableForOtherStockpiles);

            // No pickup necessary if it won't be delivered elsewhere
            amountAvailableForPickup = Math.Min(amountAvailableForPickup, amountNeeded - amountToDropOff);

            // Example: carrying 30, capacity 100, demand 50, pickup offers 80, DropOffFirst: drop
            // off 30, keep 0, min(100, 80) = 80, then min(80, 50 − 30) = 20.
            if (amountAvailableForPickup < MinimumPickupAmount)
            {
                amountAvailableForPickup = 0f;
            }

            return (float)amountAvailableForPickup;
        }
    }
}
