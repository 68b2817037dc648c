/*
 * Predicate that decides whether a given worker counts toward a job skill, as used by IJobSkill.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.JobSkillOverrides
{
	public interface IDoesWorkerContribute
	{
		bool DoesWorkerContribute(IJobEvaluation worker);
	}
}
