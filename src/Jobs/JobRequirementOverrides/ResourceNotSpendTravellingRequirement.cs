/*
 * Scores whether the material a worker spends travelling to a job stays within a set fraction of
 * the resources it could pick up there. The path length comes from a proximity requirement. The
 * team converts both the trip cost and each pickup skill's suitability into one common cost unit
 * before they are compared. The proximity requirement, the pickup skills and the team are not
 * serialized, and PostLoadInitiate restores them after loading.
 */
using SeltaVel.StrategicAi.ResourceManagement;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using SeltaVel.StrategicAi.Teams;
using Newtonsoft.Json;
using SeltaVel.StrategicAi.Jobs.JobSkillOverrides;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides
{
    public class ResourceNotSpendTravellingRequirement : JobRequirement
    {
        [JsonProperty]
        public double MaxFractionSpend { get; private set; }

        [JsonIgnore]
        public IProximityRequirement ProximityRequirement { get; set; }

        [JsonIgnore]
        public CanPickupResourcesSkill[] PickupResourcesSkills { get; private set; }

        [JsonIgnore]
        private Team _ourTeam;

        public ResourceNotSpendTravellingRequirement(IProximityRequirement proximityRequirement, CanPickupResourcesSkill[] pickupResourcesSkills, double maxFractionSpend, Team ourTeam) : base("Doesn't spend all resources requirement", 1)
        {
            ProximityRequirement = proximityRequirement;
            PickupResourcesSkills = pickupResourcesSkills;
            MaxFractionSpend = maxFractionSpend;
            LowIsGood = false;
            _ourTeam = ourTeam;
        }

        public override float Suitability(IJobEvaluation worker)
        {
            double pathLength = ProximityRequirement.GetPathLength(worker);

            // An unreachable target scores 0. A trip that costs nothing scores 1 just below.
            if (double.IsPositiveInfinity(pathLength))
            {
                return 0;
            }

            double pathCost = pathLength * _ourTeam.ConvertToSingleCost(worker.MaterialCostPerMeterTravelled) * 1.1;

            if (pathCost == 0)
            {
                return 1.0f;
            }

            double replenishableResources = 0;

            foreach (CanPickupResourcesSkill pickupGivingSkill in PickupResourcesSkills)
            {
                replenishableResources += _ourTeam.ConvertToSingleCost(pickupGivingSkill.Suitability(worker), pickupGivingSkill.ResourceType);
            }

            // With nothing to pick up, any trip that costs something scores 0. This also stops the
            // division below from dividing by zero.
            if (replenishableResources == 0)
            {
                return 0f;
            }

            // Example: trip cost 30, replenishable 200, MaxFractionSpend 0.5 gives 30 / 200 / 0.5
            // = 0.3 and a score of 0.7. Nothing is clamped, so a costlier trip scores below 0.
            double percentage = pathCost / replenishableResources / MaxFractionSpend;

            return 1f - (float)percentage;
        }

        public void PostLoadInitiate(IProximityRequirement proximityRequirement, CanPickupResourcesSkill[] pickupResourcesSkills, Team ourTeam)
        {
            ProximityRequirement = proximityRequirement;
            PickupResourcesSkills = pickupResourcesSkills;
            _ourTeam = ourTeam;
        }
    }
}
