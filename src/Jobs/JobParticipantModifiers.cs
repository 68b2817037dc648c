using System.Collections.Generic;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs
{
    public class JobParticipantModifiers
    {
        public JobParticipantModifier AddNew(JobParticipantModifier newModifier)
        {
            Modifiers.Add(newModifier);
            return newModifier;
        }

        /// <summary>
        /// The modifiers are applied one after another, each taking the previous score. Any
        /// modifier that returns 0 zeroes the whole score.
        /// </summary>
        public float Assess(IJobEvaluation worker, List<Worker> currentWorkers, float fom)
        {
            // note we can count multiple times/the same ones, basically for all current assigned workers, for all jobs the new worker could be added to
            // basically current_assigned_workers^2 * amount_of_subscribed_jobs^2
            foreach (JobParticipantModifier modifier in Modifiers)
            {
                fom = modifier.Assess(worker, currentWorkers, fom);
            }
            return fom;
        }

        [JsonProperty]
        public List<JobParticipantModifier> Modifiers { get; set; } = new List<JobParticipantModifier>();
    }
}
