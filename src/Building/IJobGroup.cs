/*
 * Group of jobs weighted by ImportanceFactor that appends its jobs to a list supplied by the
 * caller instead of returning a new one.
 */
using System.Collections.Generic;
using SeltaVel.StrategicAi.Jobs;

namespace SeltaVel.StrategicAi.Building
{
    public interface IJobGroup
    {
        float ImportanceFactor { get; }
        void AddJobsToList(List<Job> list);
    }
}
