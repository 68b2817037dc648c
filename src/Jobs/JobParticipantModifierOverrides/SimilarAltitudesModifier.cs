/*
 * Favours candidates whose maximum flight altitude is close to that of the existing workers.
 */
using System;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.JobParticipantModifierOverrides
{
    public class SimilarAltitudesModifier : JobParticipantModifier
    {
        public SimilarAltitudesModifier() : base("Similar altitude") { }

        public override float Modifier(IJobEvaluation newWorker, Worker existingWorker)
        {
            // Both altitudes are floored at 10. newWorker must implement IWorkerMovement or the
            // cast throws.
            float altitudeRatio = Math.Max(((IWorkerMovement)newWorker).MaxFlightAltitude, 10)/Math.Max(existingWorker.MaxFlightAltitude, 10);
            // Inverting ratios above 1 makes the factor symmetric: altitudes 40 against 10 give 4,
            // then 0.25; altitudes 5 against 20 give 10/20 = 0.5.
            if (altitudeRatio > 1)
            {
                altitudeRatio = 1/altitudeRatio;
            }
            return altitudeRatio;
        }
    }
}
