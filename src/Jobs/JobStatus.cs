/*
 * State of a job: still open, finished, or cancelled.
 */
using System;
namespace SeltaVel.StrategicAi.Jobs
{
    [Serializable]
    public enum JobStatus
    {
        Unfinished,
        Finished,
        Cancelled
    }
}
