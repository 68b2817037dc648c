/*
 * Sums every skill's contribution for a candidate and adds the total to the running score.
 */
using System.Collections.Generic;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs
{
    // The combined potential job's skills
    public class JobSkills
    {
        public TSkill AddSkill<TSkill>(TSkill skill) where TSkill : IJobSkill
        {
            Skills.Add(skill);
            return skill;
        }

        /// <summary>
        /// Unlike requirements, skills combine additively. With no skills the score passes through
        /// unchanged.
        /// </summary>
        public float Assess(IJobEvaluation worker, float assessment, WorkerAssessmentLog log)
        {
            float skillsTotal = 0; 
            foreach (IJobSkill skill in Skills)
            {
                float newSkill = skill.AssessSkillLevelNew(worker);
                log?.LogSkill(skill, worker, newSkill);
                skillsTotal += newSkill;
            }

            log?.LogAllSkills(worker, skillsTotal);

            return assessment + skillsTotal;
        }

        [JsonProperty]
        public List<IJobSkill> Skills { get; private set; } = new List<IJobSkill>();
    }
}
