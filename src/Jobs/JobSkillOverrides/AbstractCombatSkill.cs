/*
 * Base for combat skills that can raise their needed level from an enemy's matching defensive
 * stat, which each subclass picks in GetRelevantDefensiveStat.
 */
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.JobSkillOverrides
{
    public abstract class AbstractCombatSkill : JobSkill
    {
        protected AbstractCombatSkill(float skillLevelNeeded) : base(skillLevelNeeded)
        {
        }

        public abstract float GetRelevantDefensiveStat(Worker worker);

        /// <summary>
        /// Passes the enemy's stat, the two terrain flags and a final true to the base
        /// AddNeededSkill.
        /// </summary>
        public void AddNeededSkill(Worker enemy, bool canBeWater, bool canBeLand)
        {
            float levelNeeded = GetRelevantDefensiveStat(enemy);
            AddNeededSkill(levelNeeded, canBeWater, canBeLand, true);
        }
    }
}
