/*
 * One skill a job needs. It rates a worker's level, adds or removes a worker's contribution, can
 * recalculate the total achieved, and reports the achieved fraction. DoesWorkerContribute can be
 * replaced to change which workers count toward the skill.
 */
using SeltaVel.StrategicAi.Jobs.JobSkillOverrides;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs
{
    public interface IJobSkill
    {
        string Name { get; }

        float AssessSkillLevelNew(IJobEvaluation worker);

        void AddSkillFromWorker(IJobEvaluation worker);
        void RemoveSkillFromWorker(IJobEvaluation worker);
        void RecalculateTotalSkillLevelAchieved();

        float FractionalAchievementOfSkill { get; }

        IDoesWorkerContribute DoesWorkerContribute { get; set; }
    }
}
