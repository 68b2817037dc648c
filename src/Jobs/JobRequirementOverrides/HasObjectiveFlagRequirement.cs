/*
 * Gives 1 to a worker whose campaign objective usage includes the configured flag and 0 otherwise,
 * testing the flag with HasAFlagNoGarbage.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides
{
    public class HasObjectiveFlagRequirement : JobRequirement
    {
        public CampaignObjectiveUsage UsageFlag { get; }

        public HasObjectiveFlagRequirement(CampaignObjectiveUsage usageFlag) : base("Campaign objective flag requirement", 1f)
        {
            LowIsGood = false;
            UsageFlag = usageFlag;
        }

        public override float Suitability(IJobEvaluation worker)
        {
            if (worker.CampaignObjectiveUsage.HasAFlagNoGarbage(UsageFlag))
            {
                return 1f;
            }

            return 0f;
        }
    }
}
