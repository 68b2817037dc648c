/*
 * Turns one measured worker property into a multiplier between MinimumMultiplier and 1. It
 * supports both "higher is better" and "lower is better" properties, as well as a hard threshold.
 */
using SeltaVel.Core.Help;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs
{
    public abstract class JobRequirement
    {
        public abstract float Suitability(IJobEvaluation worker);
        public string Name { get; set; }
        public float Requirement { get; set; }
        public bool LowIsGood { get; set; }
        public float MinimumMultiplier { get; set; }
        public bool AllOrNothing { get; set; } = false;
        public bool AppliesToDeadBlueprints { get; set; } = true;
        protected JobRequirement(string name, float requirement)
        {
            Name = name;
            Requirement = requirement;
        }

        /// <summary>
        /// For json constructor
        /// </summary>
        [JsonConstructor]
        protected JobRequirement() { }

        /// <summary>
        /// Example, higher is better: Requirement 60, suitability 30, MinimumMultiplier 0.2 gives
        /// 0.5 × 0.8 + 0.2 = 0.6. Lower is better: Requirement 50, suitability 100 gives the same
        /// ratio of 0.5.
        /// </summary>
        public float AssessWorker(IJobEvaluation worker)
        {
            if (LowIsGood)
            {
                float suitability = Suitability(worker);
                // A non-positive value counts as fully meeting a lower-is-better requirement, and
                // an infinite one scores 0, below even MinimumMultiplier.
                if (suitability <= 0) return 1;
                if (float.IsPositiveInfinity(suitability)) return 0;
                if (AllOrNothing)
                {
                    if (suitability <= Requirement)
                    {
                        return 1;
                    }

                    return MinimumMultiplier;
                }

                return (Requirement/suitability).Clamp01()*(1 - MinimumMultiplier) + MinimumMultiplier;
            }
            else
            {
                // A zero requirement passes without calling Suitability at all.
                if (Requirement == 0) return 1;

                float suitability = Suitability(worker);
                if (suitability >= Requirement) return 1;
                if (float.IsNegativeInfinity(suitability)) return 0;

                // Values at or above Requirement have already returned 1, so AllOrNothing returns
                // MinimumMultiplier here.
                if (AllOrNothing)
                {
                    if (suitability >= Requirement)
                    {
                        return 1;
                    }

                    return MinimumMultiplier;
                }

                return (suitability/Requirement).Clamp01()*(1 - MinimumMultiplier) + MinimumMultiplier;
            }

        }
    }
}
