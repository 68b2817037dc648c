/*
 * Ways a worker's enrolment in a job can end: at any time, when the job finishes, or when all
 * workers finish.
 */
using System;

namespace SeltaVel.StrategicAi.Jobs
{
    [Serializable]
    public enum JobEnrolement
    {
        QuitWhenever,
        FinishedWhenJobFinished,
        FinishedWhenAllWorkersFinished
    }
}
