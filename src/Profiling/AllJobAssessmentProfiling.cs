/*
 * Keeps one shared registry of timing profilers, one per job type, created lazily on first
 * request. Repeated requests for the same type return the same profiler, so its totals keep adding
 * up.
 */
using System;
using System.Collections.Generic;

namespace SeltaVel.StrategicAi.Profiling
{
    public class AllJobAssessmentProfiling
    {
        public static AllJobAssessmentProfiling Instance = new AllJobAssessmentProfiling();

        public bool DoProfiling = false;

        private Dictionary<Type, JobAssessmentProfiler> _profilers = new Dictionary<Type, JobAssessmentProfiler>();

        public JobAssessmentProfiler GetProfiler(Type jobType)
        {
            // On a miss the new profiler is stored before it is returned, so later calls for this
            // type reuse it.
            if (!_profilers.TryGetValue(jobType, out JobAssessmentProfiler profiler))
            {
                profiler = new JobAssessmentProfiler(jobType);
                _profilers.Add(jobType, profiler);
            }

            return profiler;
        }
    }
}
