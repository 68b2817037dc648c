/*
 * Scales a candidate's score by a pairwise factor with each worker already on the job.
 */
using System.Collections.Generic;
using SeltaVel.Core.Help;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs
{
    public abstract class JobParticipantModifier
    {
        public abstract float Modifier(IJobEvaluation newWorker, Worker existingWorker);
        public string Name { get; set; }

        public JobParticipantModifier() : this("Unnamed job participant modifier") { }

        protected JobParticipantModifier(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Each factor is clamped with Clamp01 and multiplied in. The candidate is skipped when it
        /// already appears in the list, and an empty list leaves Fom unchanged.
        /// </summary>
        public float Assess(IJobEvaluation worker, List<Worker> currentWorkers, float Fom)
        {
            foreach (Worker existingWorker in currentWorkers)
            {
                if (existingWorker != worker)
                    Fom *= Modifier(worker, existingWorker).Clamp01();
            }
            return Fom;
        }
    }
}
