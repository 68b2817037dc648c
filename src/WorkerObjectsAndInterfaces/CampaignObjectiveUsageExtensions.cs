/*
 * Reports whether a CampaignObjectiveUsage value shares any bit with the given flags.
 */
namespace SeltaVel.StrategicAi.WorkerObjectsAndInterfaces {

    public static class CampaignObjectiveUsageExtensions
    {
        public static bool HasAFlagNoGarbage(this CampaignObjectiveUsage value, CampaignObjectiveUsage flags) { return (value & flags) != 0; }
    }
}
