/*
 * A job skill whose contribution comes from a per-worker Suitability. DoesWorkerContribute filters
 * which workers count, and a null filter lets every worker count.
 */
using SeltaVel.StrategicAi.Jobs.JobSkillOverrides;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs
{
    public abstract class JobSkill : JobSkillWithoutSuitability, IJobSkill
    {
        public abstract float Suitability(IJobEvaluation worker);
        public IDoesWorkerContribute DoesWorkerContribute { get; set; }// do workers want to have something assigned for them

        // How much should be added to the skill level for this assignee resulting from this worker
        public void AddSkillFromWorker(IJobEvaluation worker)
        {
            // Non-contributing workers are still passed on, with potential 0, so every add has a
            // matching removal.
            if (DoesWorkerContribute == null || DoesWorkerContribute.DoesWorkerContribute(worker))
            {
                var potential = Suitability(worker);
                AddSkillFromWorker(worker, potential);
            }
            else
            {
                AddSkillFromWorker(worker, 0);
            }
        }

        protected JobSkill(float skillLevelNeeded = 0)
        {
            SkillLevelNeededAny = skillLevelNeeded;
        }

        /// <summary>
        /// Non-contributors score 0 without Suitability or the base overload being called.
        /// </summary>
        public float AssessSkillLevelNew(IJobEvaluation worker)
        {
            if (DoesWorkerContribute == null || DoesWorkerContribute.DoesWorkerContribute(worker))
            {
                var potential = Suitability(worker);
                return AssessSkillLevelNew(worker, potential);
            }
            else
            {
                return 0;
            }

        }

    }
}
