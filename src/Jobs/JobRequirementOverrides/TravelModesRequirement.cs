/*
 * Scores 1 when a worker meets every travel mode the job demands and 0 otherwise. A flag set to
 * false places no demand, so with both flags false every worker passes.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides
{
    public class TravelModesRequirement : JobRequirement
    {
        [JsonProperty]
        private bool _mustBeWaterBorne;

        [JsonProperty]
        private bool _mustBeLandBorne;

        public TravelModesRequirement(bool mustBeWaterBorne, bool mustBeLandBorne)
        {
            _mustBeWaterBorne = mustBeWaterBorne;
            _mustBeLandBorne = mustBeLandBorne;
            LowIsGood = false;
            Requirement = 1;
        }

        public override float Suitability(IJobEvaluation worker)
        {
            if ((!_mustBeWaterBorne || worker.Waterborne) &&
                (!_mustBeLandBorne || worker.Landborne))
            {
                return 1f;
            }

            return 0f;
        }
    }
}
