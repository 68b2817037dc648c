/*
 * Lets several skills feed one shared skill object. Each subclass supplies a per-worker
 * Suitability, and adding, removing, assessing and recalculating are all forwarded to SharedSkill,
 * which holds the running totals and the achievement fraction. SharedSkill is not serialized and
 * must be set before any of these members is used.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobSkillOverrides
{
    public abstract class JobSkillsWithSharedSkillLevels : IJobSkill
    {
        public abstract string Name { get; }

        public abstract float Suitability(IJobEvaluation worker);

        [JsonIgnore]
        public JobSkillWithoutSuitability SharedSkill { get; set; }
    
        protected JobSkillsWithSharedSkillLevels(JobSkillWithoutSuitability sharedSkill)
        {
            SharedSkill = sharedSkill;
        }
    
        [JsonConstructor]
        protected JobSkillsWithSharedSkillLevels()
        {
        }

        public float FractionalAchievementOfSkill => SharedSkill.FractionalAchievementOfSkill;

        [JsonIgnore]
        public IDoesWorkerContribute DoesWorkerContribute { get; set; }

        public void AddSkillFromWorker(IJobEvaluation worker)
        {
            // A worker that fails the DoesWorkerContribute check is still registered with the
            // shared skill, but with a contribution of 0. With no check set, every worker
            // contributes its suitability.
            if (DoesWorkerContribute == null || DoesWorkerContribute.DoesWorkerContribute(worker))
            {
                SharedSkill.AddSkillFromWorker(worker, Suitability(worker));
            }
            else
            {
                SharedSkill.AddSkillFromWorker(worker, 0f);
            }
        }

        public void RemoveSkillFromWorker(IJobEvaluation worker)
        {
            SharedSkill.RemoveSkillFromWorker(worker);
        }

        public float AssessSkillLevelNew(IJobEvaluation worker)
        {
            return SharedSkill.AssessSkillLevelNew(worker, Suitability(worker));
        }

        public void RecalculateTotalSkillLevelAchieved()
        {
            SharedSkill.RecalculateTotalSkillLevelAchieved();
        }
    }
}
