/*
 * Measures what a battle assignment achieves by running a combat simulation of our workers against
 * a set of enemies, rather than summing a stat. SetEnemyWorkers fixes the enemy list and two
 * totals: the effective health that counts (health above each force's minimum) and the part of it
 * that must be removed. SetOurWorkers seeds our side. AddSkillFromWorker, RemoveSkillFromWorker
 * and RecalculateTotalSkillLevelAchieved rerun the simulation and store how much enemy effective
 * health survives, and FractionalAchievementOfSkill and the other derived properties are computed
 * from that value. AssessSkillLevelNew simulates with one candidate added, then takes the
 * candidate back out. The simulation reference is not serialized and must be restored with
 * PostLoadInitiate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVel.StrategicAi.Combat;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobSkillOverrides
{
    public class BattleSkill : IJobSkill
    {
        [JsonProperty]
        private BattleType _battleType;

        [JsonIgnore]
        private CombatSimulation _combatSimulation;
        
        /// <summary>
        /// Serialized multiplier on candidate scores. UpdateAssessmentModifier recomputes it from
        /// enemy strength, and it never drops below 1.
        /// </summary>
        [JsonProperty]
        private float _assessmentModifier;

        [JsonIgnore]
        public float TotalEffectiveHealth { get; private set; }
        
        /// <summary>
        /// The part of enemy effective health that must be destroyed. It equals
        /// TotalEffectiveHealth unless the tuple overload of SetEnemyWorkers scales forces by a
        /// fraction.
        /// </summary>
        [JsonIgnore]
        public float TotalEffectiveHealthToKill { get; private set; }

        [JsonIgnore]
        public float TotalEffectiveHealthNotToKill => TotalEffectiveHealth - TotalEffectiveHealthToKill;

        [JsonIgnore]
        public float EffectiveHealthLeft { get; private set; }

        [JsonIgnore]
        public float EffectiveHealthKilled => TotalEffectiveHealth - EffectiveHealthLeft;

        /// <summary>
        /// Example: total 100, 60 to kill (so 40 not to kill), 70 left after the simulation gives
        /// 70 − 40 = 30 still to kill.
        /// </summary>
        [JsonIgnore]
        public float EffectiveHealthLeftToKill => EffectiveHealthLeft - TotalEffectiveHealthNotToKill;

        [JsonProperty]
        public float BattleTimeLimit { get; set; } = 6000;
        
        [JsonProperty]
        public float OurDamageModifier { get; set; } = 1f;

        [JsonIgnore]
        private List<ICombatWorker> _ourWorkers = new List<ICombatWorker>();

        [JsonIgnore]
        private List<ICombatWorker> _enemyWorkers = new List<ICombatWorker>();

        [JsonIgnore]
        public int EnemyWorkerCount => _enemyWorkers.Count;

        [JsonIgnore]
        public int EnemyCombatantCount => _enemyWorkers.Sum(w => w.CombatForces.Count);
        
        public string Name => "Battle Skill";
        
        public IDoesWorkerContribute DoesWorkerContribute { get; set; } = null;

        /// <summary>
        /// Example: with the figures above, 30 has been killed, so achievement is 30 / 60 = 0.5.
        /// When nothing is required, it reports 1.
        /// </summary>
        public float FractionalAchievementOfSkill => (TotalEffectiveHealthToKill <= 0) ? 1.0f : Math.Min(1.0f, EffectiveHealthKilled / TotalEffectiveHealthToKill);

        /// <summary>
        /// Scales the product of enemy health and attack stats in UpdateAssessmentModifier. A
        /// product below 1e9 leaves the modifier at 1.
        /// </summary>
        private float _strengthModifier = 1e-09f;

        public BattleSkill(CombatSimulation combatSimulation, BattleType battleType)
        {
            _combatSimulation = combatSimulation;
            _battleType = battleType;
        }

        public void PostLoadInitiate(CombatSimulation combatSimulation)
        {
            _combatSimulation = combatSimulation;
        }

        /// <summary>
        /// Resets both totals and the enemy list. Each worker is listed, but forces at or below
        /// their minimum health add nothing to the totals.
        /// </summary>
        public void SetEnemyWorkers(System.Collections.Generic.IEnumerable<Worker> combatWorkers)
        {
            TotalEffectiveHealth = 0.0f;
            TotalEffectiveHealthToKill = 0.0f;

            _enemyWorkers.Clear();
            
            foreach (var worker in combatWorkers)
            {
                _enemyWorkers.Add(worker);
                
                for (var i = 0; i < worker.CombatForces.Count; i++)
                {
                    ICombatForce combatForce = worker.CombatForces[i];

                    float defensiveCapabilityOverMin = combatForce.Health - combatForce.MinHealth;

                    if (defensiveCapabilityOverMin <= 0.0f)
                    {
                        continue;
                    }
                    
                    TotalEffectiveHealth += defensiveCapabilityOverMin;
                    TotalEffectiveHealthToKill += defensiveCapabilityOverMin;
                }
            }
        }

        public void SetEnemyWorkers(System.Collections.Generic.IEnumerable<Tuple<Worker, float>> combatWorkersWithHealthFractions)
        {
            TotalEffectiveHealth = 0.0f;
            TotalEffectiveHealthToKill = 0.0f;

            _enemyWorkers.Clear();

            foreach (var assessedCombatant in combatWorkersWithHealthFractions)
            {
                Worker worker = assessedCombatant.Item1;
                _enemyWorkers.Add(worker);
                    
                for (var i = 0; i < worker.CombatForces.Count; i++)
                {
                    ICombatForce combatForce = worker.CombatForces[i];

                    float defensiveCapabilityOverMin = combatForce.Health - combatForce.MinHealth;

                    if (defensiveCapabilityOverMin <= 0.0f)
                    {
                        continue;
                    }
                        
                    TotalEffectiveHealth += defensiveCapabilityOverMin;
                    // Example: a force with 50 health above its minimum, on a worker given
                    // fraction 0.4, adds 50 to the total but only 20 to the amount to kill.
                    TotalEffectiveHealthToKill += defensiveCapabilityOverMin * assessedCombatant.Item2;
                }
            }
        }

        public void SetOurWorkers(System.Collections.Generic.IEnumerable<ICombatWorker> combatWorkers)
        {
            _ourWorkers.Clear();

            foreach (var worker in combatWorkers)
            {
                _ourWorkers.Add(worker);
            }
        }

        /// <summary>
        /// Refreshes EffectiveHealthLeft first, then the modifier, both from the current worker
        /// lists.
        /// </summary>
        public void Update()
        {
            RecalculateTotalSkillLevelAchieved();
            UpdateAssessmentModifier();
        }

        private void UpdateAssessmentModifier()
        {
            float totalStrength = 0f;
            float totalBasicStrength = 0f;

            for (var i = 0; i < _enemyWorkers.Count; i++)
            {
                ICombatWorker worker = _enemyWorkers[i];
                
                for (var j = 0; j < worker.CombatForces.Count; j++)
                {
                    ICombatForce combatForce = worker.CombatForces[j];

                    // Unlike SetEnemyWorkers, forces below their minimum are not skipped here, so
                    // they lower the strength sum.
                    totalStrength += combatForce.Health - combatForce.MinHealth;
                    totalBasicStrength += combatForce.VsFastAndHigh + combatForce.VsSlowAndLow;
                }
            }

            _assessmentModifier = Math.Max(1f, totalStrength * totalBasicStrength * _strengthModifier);
        }

        public float AssessSkillLevelNew(IJobEvaluation worker)
        {
            // When nothing is left to kill, a candidate adds nothing. EffectiveHealthLeft must
            // already reflect the current workers, or the difference below is measured against a
            // stale value.
            if (EffectiveHealthLeftToKill <= 0)
            {
                return 0f;
            }

            // The candidate is appended and then removed by index, so the list ends as it began.
            // The stored EffectiveHealthLeft is not changed.
            _ourWorkers.Add(worker);
            float effectiveHealthLeftAfterAdd = GetBattleResult();
            _ourWorkers.RemoveAt(_ourWorkers.Count - 1);

            // If adding the candidate leaves more enemy health standing than before, the gain is
            // negative and the score is 0.
            float totalEffectiveHealthKilledAfterAdd = EffectiveHealthLeft - effectiveHealthLeftAfterAdd;

            float result;

            if (EffectiveHealthLeftToKill <= 0)
            {
                result = 1f;
            }
            else if (totalEffectiveHealthKilledAfterAdd < 0)
            {
                result = (0);
            }
            else
            {
                // Example: 30 still to kill, the candidate removes 12 more, modifier 1: 12 / 30 =
                // 0.4. The result is then clamped to the range 0 to 1.
                result = ((totalEffectiveHealthKilledAfterAdd / EffectiveHealthLeftToKill) * _assessmentModifier);
            }

            return UnityEngine.Mathf.Clamp01(result);
        }

        public void AddSkillFromWorker(IJobEvaluation worker)
        {
            _ourWorkers.Add(worker);
            EffectiveHealthLeft = GetBattleResult();
        }

        public void RemoveSkillFromWorker(IJobEvaluation worker)
        {
            _ourWorkers.Remove(worker);
            EffectiveHealthLeft = GetBattleResult();
        }

        public void RecalculateTotalSkillLevelAchieved()
        {
            EffectiveHealthLeft = GetBattleResult();
        }

        private float GetBattleResult()
        {
            // Our workers go in as the first list and enemies as the second, with the attack flag
            // set for Attack battles. Only the defenders' remaining effective health is kept, and
            // that is the value EffectiveHealthLeft stores.
            var battleResult = _combatSimulation.GetBattleResult(_ourWorkers, _enemyWorkers, _battleType == BattleType.Attack, true, BattleTimeLimit, OurDamageModifier);

            return battleResult.DefendersEffectiveHealthLeft;
        }

        public enum BattleType
        {
            Defence = 0,
            Attack = 1,
        }
    }
}
