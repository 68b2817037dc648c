using System.Collections.Generic;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs
{
    // The combined potential job's skills
    public class JobSkills
    {
        public TSkill AddSkill<TSkill>(TSkill S) where TSkill : IJobSkill
        {
            Skills.Add(S);
            return S;
        }

        /// <summary>
        /// Skill scores are summed and then added to the score. With no skills, the score stays
        /// unchanged.
        /// </summary>
        public float Assess(IJobEvaluation worker, float assessment, WorkerAssessmentLog log)
        {
            float num = 0; 
            foreach (IJobSkill skill in Skills)
            {
                float newSkill = skill.AssessSkillLevelNew(worker);
                log?.LogSkill(skill, worker, newSkill);
                num += newSkill;
            }

            log?.LogAllSkills(worker, num);

            return assessment + num;
        }

        [JsonProperty]
        public List<IJobSkill> Skills { get; private set; } = new List<IJobSkill>();
    }
}
