/*
 * Times the skills and requirements phases of assessing one job type and keeps running sums of
 * elapsed stopwatch ticks and of call counts. Both phases share one stopwatch, so each Start call
 * must be followed by its matching Stop before the other phase starts.
 */
using System;
using System.Diagnostics;

namespace SeltaVel.StrategicAi.Profiling
{
    public class JobAssessmentProfiler
    {
        private Stopwatch _stopwatch = new Stopwatch();

        public long SkillsTicks = 0;
        public long RequirementsTicks = 0;

        public long SkillIterations = 0;
        public long RequirementsIterations = 0;


        public long TotalTicks => SkillsTicks + RequirementsTicks;
        /// <summary>
        /// Ticks become milliseconds by integer division, which rounds down. For example,
        /// 25,000,000 ticks at a frequency of 10,000,000 gives 2500.
        /// </summary>
        public long TotalMs => TotalTicks * 1000L / Stopwatch.Frequency;
        public long SkillsMs => SkillsTicks * 1000L / Stopwatch.Frequency;
        public long RequirementsMs => RequirementsTicks * 1000L / Stopwatch.Frequency;

        public long AverageSkillTicks => SkillsTicks / SkillIterations;
        public long AverageRequirementsTicks => RequirementsTicks / RequirementsIterations;

        public JobAssessmentProfiler(Type jobType)
        {
            
        }

        public void StartSkills()
        {
            // Restart clears any earlier reading, so each Stop adds only the time since the
            // matching Start.
            _stopwatch.Restart();
        }

        public void StopSkills()
        {
            _stopwatch.Stop();
            SkillIterations++;
            // Elapsed ticks are added to the running total, not assigned to it.
            SkillsTicks += _stopwatch.ElapsedTicks;
        }

        public void StartRequirements()
        {
            _stopwatch.Restart();
        }

        public void StopRequirements()
        {
            _stopwatch.Stop();
            RequirementsIterations++;
            RequirementsTicks += _stopwatch.ElapsedTicks;
        }
    }
}
