/*
 * Base for job descriptions: by default a worker may quit whenever, the job reports Finished, and
 * Identifier matches nothing until a subclass overrides them.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs
{
    public abstract class JobDescription
    {
        public JobEnrolement Enrolement { get; set; }

        public JobDescription()
        {
            Enrolement = JobEnrolement.QuitWhenever;
        }

        public virtual JobStatus RequirementAndCompletion(Worker worker)
        {
            return JobStatus.Finished;
        }

        public virtual bool Identifier(object obj, JobPurpose purpose)
        {
            return false;
        }
    }
}
