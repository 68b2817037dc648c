/*
 * Combines all requirements of a job into one multiplier on the running score.
 */
using System.Collections.Generic;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs
{

    public class JobRequirements
    {
        public TRequirement AddRequirement<TRequirement >(TRequirement requirement) where TRequirement : JobRequirement
        {
            Requirements.Add(requirement);
            return requirement;
        }

        /// <summary>
        /// Multiplies the factors together, so any factor of 0 zeroes the score. With no
        /// requirements the multiplier stays 1 and the score is unchanged.
        /// </summary>
        public float Assess(IJobEvaluation worker, float assessment, WorkerAssessmentLog log)
        {
            float multiplier = 1;
            foreach (JobRequirement requirement in Requirements)
            {
                // Dead blueprints are judged only by requirements that opt into
                // AppliesToDeadBlueprints.
                if (worker.IsDeadBlueprint && !requirement.AppliesToDeadBlueprints)
                    continue;
                float requirementAssessment = requirement.AssessWorker(worker);
                log?.LogRequirement(requirement, worker, requirementAssessment);
                multiplier *= requirementAssessment;
            }
            log?.LogAllRequirements(worker, multiplier);
            return assessment * multiplier;
        }

        [JsonProperty]
        public List<JobRequirement> Requirements { get; private set; } = new List<JobRequirement>();
    }
}
