/*
 * Estimates a fight between two groups of workers by flattening each worker's combat forces into
 * combatant structs, precomputing a pairwise base-DPS table per side, then stepping time forward
 * until nobody takes damage, the step limit is hit or the time limit runs out. Each combatant
 * sticks to one target, chosen as the enemy it hurts most, and damage rates stay fixed between
 * kills, being recomputed only after someone drops to its minimum health. GetBattleResult wraps
 * the simulation in a cache keyed by force ids and options, whose entries expire by
 * ExecutionManager.IterationCounter age. All buffers are instance fields reused across calls, so
 * each simulation overwrites the state of the last.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SeltaVel.StrategicAi.Combat
{
    public class CombatSimulation
    {
        /// <summary>
        /// A step never lasts less than this, so a combatant close to its minimum health does not
        /// force many tiny steps.
        /// </summary>
        private float _minimumTimePerIteration = 1.0f;
        /// <summary>
        /// A kill is spread over about this many steps; the same value also scales the step limit
        /// in Run.
        /// </summary>
        private float _maxIterationsPerKill = 5.0f;

        /// <summary>
        /// Counts for the current battle; the arrays below may be longer and hold stale entries
        /// past these counts.
        /// </summary>
        private int _attackerCount = 0;
        private int _defenderCount = 0;
        /// <summary>
        /// Start at 16 and are replaced by arrays of double the needed size when a battle is
        /// larger; every used slot is rewritten each simulation.
        /// </summary>
        private Combatant[] _attackers = new Combatant[16];
        private Combatant[] _defenders = new Combatant[16];

        /// <summary>
        /// Flattened attacker-by-defender tables, starting at 16 × 16 to match the combatant
        /// arrays; see CreateDpsTables for the layout.
        /// </summary>
        private float[] _attackersDpsTable = new float[256];
        private float[] _defendersDpsTable = new float[256];

        /// <summary>
        /// Scratch lists that GetBattleResult hands to SimulateBattle; its summed result reads the
        /// combatant arrays, not these lists.
        /// </summary>
        private List<float> _attackersResult = new List<float>();
        private List<float> _defendersResult = new List<float>();

        /// <summary>
        /// Counted in ExecutionManager iterations; see IsUpToDate.
        /// </summary>
        public long MaxCachedResultAge = 24;
        private Dictionary<Key, BattleResult> _cachedResults = new Dictionary<Key, BattleResult>();
        /// <summary>
        /// Reused by ClearOutdatedCache to hold the keys to drop.
        /// </summary>
        private List<Key> _outdatedKeys = new List<Key>();

        /// <summary>
        /// Returns total and effective (above-minimum) health left for each side. With
        /// useCachedValues false the cache is neither read nor written. Dead combatants carry
        /// Health 0, so they add nothing to either sum.
        /// </summary>
        public BattleResult GetBattleResult(List<ICombatWorker> attackers, List<ICombatWorker> defenders, bool useMovementRestrictions = true, bool useCachedValues = true, float timeLimit = Single.PositiveInfinity, float attackerDamageMultiplier = 1.0f)
        {
            BattleResult battleResult;

            // The key is built from force ids, not force state, so a hit can return a result
            // computed before health changed within the age limit.
            if (!useCachedValues || !TryGetCachedBattleResult(attackers, defenders, useMovementRestrictions, timeLimit, attackerDamageMultiplier, out battleResult))
            {
                SimulateBattle(attackers, defenders, _attackersResult, _defendersResult, useMovementRestrictions, timeLimit, attackerDamageMultiplier);

                // Stamped with the current iteration so IsUpToDate can age the entry.
                battleResult = new BattleResult()
                {
                    Iteration = ExecutionManager.IterationCounter
                };

                for (int i = 0; i < _attackerCount; i++)
                {
                    ref Combatant combatant = ref _attackers[i];
                    // Example: Health 80 with MinHealth 55 adds 80 to the total and 25 to the
                    // effective sum.
                    battleResult.AttackersHealthLeft += combatant.Health;
                    if (combatant.Health > combatant.MinHealth)
                        battleResult.AttackersEffectiveHealthLeft += combatant.Health - combatant.MinHealth;
                    
                }
                for (int i = 0; i < _defenderCount; i++)
                {
                    ref Combatant combatant = ref _defenders[i];
                    battleResult.DefendersHealthLeft += combatant.Health;
                    if (combatant.Health > combatant.MinHealth)
                        battleResult.DefendersEffectiveHealthLeft += combatant.Health - combatant.MinHealth;
                }

                if (useCachedValues)
                    CacheResult(attackers, defenders, useMovementRestrictions, timeLimit, attackerDamageMultiplier, battleResult);
            }
            
            return battleResult;
        }
    
        /// <summary>
        /// Order matters: building participants sets the counts and stats that the DPS tables read,
        /// and Run needs both. Each combatant's final health lands in the two lists, in the order
        /// forces appear across the worker lists.
        /// </summary>
        public void SimulateBattle(List<ICombatWorker> attackers, List<ICombatWorker> defenders, List<float> attackerResults, List<float> defenderResults, bool useMovementRestrictions = true, float timeLimit = Single.PositiveInfinity, float attackerDamageMultiplier = 1.0f)
        {
            CreateBattleParticipants(attackers, defenders, useMovementRestrictions);
            CreateDpsTables(attackerDamageMultiplier);
            Run(timeLimit);
            SetResults(attackerResults, defenderResults);
        }

        private void SetResults(List<float> attackerResults, List<float> defenderResults)
        {
            attackerResults.Clear();
            defenderResults.Clear();

            // Grows to double the need, so a later, slightly larger battle does not grow it again.
            if (attackerResults.Capacity < _attackerCount)
                attackerResults.Capacity = 2 * _attackerCount;
            
            if (defenderResults.Capacity < _defenderCount)
                defenderResults.Capacity = 2 * _defenderCount;

            for (int i = 0; i < _attackerCount; i++)
            {
                attackerResults.Add(_attackers[i].Health);
            }

            for (int i = 0; i < _defenderCount; i++)
            {
                defenderResults.Add(_defenders[i].Health);
            }
        }
        
        /// <summary>
        /// Each outer pass re-targets and recomputes incoming DPS; the inner loop then applies
        /// those fixed rates step by step until a combatant dies or time runs out.
        /// </summary>
        private void Run(float timeLimit)
        {
            float elapsedTime = 0;
            int iterations = 0;
            // Example: 3 attackers and 2 defenders give (3 + 2) × 5 × 2 = 50 steps.
            int iterationLimit = (int) ((_attackerCount + _defenderCount) * _maxIterationsPerKill * 2f);
            
            while (iterations <= iterationLimit)
            {
                SetAllTargets();
                SetReceivedDps();
                
                float minimumTimeToKill = GetMinimumTimeToKill();
                
                // Infinite means no living combatant takes damage, for instance when one side is
                // wiped out or no one can hit anyone, so the fight is over.
                if (Single.IsInfinity(minimumTimeToKill))
                {
                    return;
                }

                // Example: a fastest kill of 20 s gives 20 / 5 = 4 s steps; a fastest kill of 3 s
                // gives 0.6 s, raised to 1 s.
                var iterationTime = Math.Max(_minimumTimePerIteration, minimumTimeToKill / _maxIterationsPerKill);
                iterations++;

                while (iterations <= iterationLimit)
                {
                    // A step that would reach or pass the time limit is cut short to the remaining
                    // time and ends the fight.
                    if (elapsedTime + iterationTime < timeLimit)
                    {
                        elapsedTime += iterationTime;
                        // A kill changes targets and health-scaled DPS, so control goes back to
                        // the outer loop to recompute them.
                        if (DealDamage(iterationTime))
                        {
                            break;
                        }
                    }
                    else
                    {
                        DealDamage(timeLimit - elapsedTime);
                        elapsedTime = timeLimit;
                        return;
                    }
                    
                    iterations++;
                }
            }
            
            // Reached only when the step count passes the limit without a stalemate or a time-out.
            throw new Exception($"We should have been finished with the fight after {(_attackerCount + _defenderCount) * _maxIterationsPerKill} iterations");
        }
        
        /// <summary>
        /// Targets are sticky: a living combatant keeps its target until that target dies. Target
        /// -1 means none chosen yet or no enemy left alive.
        /// </summary>
        private void SetAllTargets()
        {
            for (int i = 0; i < _attackerCount; i++)
            {
                ref Combatant combatant = ref _attackers[i];
                if (combatant.Alive && (combatant.Target == -1 || !_defenders[combatant.Target].Alive))
                    ChooseAttackerTarget(i);
            }

            for (int i = 0; i < _defenderCount; i++)
            {
                ref Combatant combatant = ref _defenders[i];
                if (combatant.Alive && (combatant.Target == -1 || !_attackers[combatant.Target].Alive))
                    ChooseDefenderTarget(i);
            }
        }
        
        /// <summary>
        /// Picks the living defender this attacker deals the most base DPS to; on equal DPS the
        /// higher Id wins. The int.MaxValue start is replaced at the first living defender, since
        /// any DPS beats negative infinity. A zero-DPS target can still be chosen when nothing
        /// better exists; with no living defender the target becomes -1.
        /// </summary>
        private void ChooseAttackerTarget(int ourCombatant)
        {
            var chosenTarget = -1;
            float maximumDps = float.NegativeInfinity;
            int highestId = int.MaxValue;
            
            for (int i = 0; i < _defenderCount; i++)
            {
                ref Combatant combatant = ref _defenders[i];
                if (!combatant.Alive)
                    continue;
                
                float dps = GetAttackerBaseDps(ourCombatant, i);

                if (dps > maximumDps || (dps == maximumDps && combatant.Id > highestId))
                {
                    maximumDps = dps;
                    chosenTarget = i;
                    highestId = combatant.Id;
                }
            }

            _attackers[ourCombatant].Target = chosenTarget;
        }

        /// <summary>
        /// Same rule as ChooseAttackerTarget, run over the attackers with the defenders' table.
        /// </summary>
        private void ChooseDefenderTarget(int ourCombatant)
        {
            var chosenTarget = -1;
            float maximumDps = float.NegativeInfinity;
            int highestId = int.MaxValue;
            
            for (int i = 0; i < _attackerCount; i++)
            {
                ref Combatant combatant = ref _attackers[i];
                if (!combatant.Alive)
                    continue;
                
                float dps = GetDefenderBaseDps(ourCombatant, i);

                if (dps > maximumDps || (dps == maximumDps && combatant.Id > highestId))
                {
                    maximumDps = dps;
                    chosenTarget = i;
                    highestId = combatant.Id;
                }
            }

            _defenders[ourCombatant].Target = chosenTarget;
        }

        /// <summary>
        /// Zeroes, then rebuilds incoming DPS, so several shooters on one target add up.
        /// </summary>
        private void SetReceivedDps()
        {
            for (int i = 0; i < _attackerCount; i++)
            {
                _attackers[i].DpsReceived = 0;
            }
            
            for (int i = 0; i < _defenderCount; i++)
            {
                _defenders[i].DpsReceived = 0;
            }

            for (int i = 0; i < _attackerCount; i++)
            {
                ref Combatant combatant = ref _attackers[i];
                if (combatant.Alive && combatant.Target != -1)
                    _defenders[combatant.Target].DpsReceived += GetAttackerTeamDps(i, combatant.Target);
            }
            
            for (int i = 0; i < _defenderCount; i++)
            {
                ref Combatant combatant = ref _defenders[i];
                if (combatant.Alive && combatant.Target != -1)
                    _attackers[combatant.Target].DpsReceived += GetDefenderTeamDps(i, combatant.Target);
            }
        }

        /// <summary>
        /// Time until the first living, damaged combatant falls to its minimum health at current
        /// rates. Example: Health 80, MinHealth 55 and 5 DPS received give 5 s. A combatant already
        /// at its minimum gives 0, which Run raises to one minimum step.
        /// </summary>
        private float GetMinimumTimeToKill()
        {
            float minimumTimeToKill = float.PositiveInfinity;
            
            for (int i = 0; i < _attackerCount; i++)
            {
                ref Combatant combatant = ref _attackers[i];
                
                if (!(combatant.Alive && combatant.DpsReceived > 0))
                    continue;
                
                minimumTimeToKill = Math.Min(minimumTimeToKill, (combatant.Health - combatant.MinHealth) / combatant.DpsReceived);
            }

            for (int i = 0; i < _defenderCount; i++)
            {
                ref Combatant combatant = ref _defenders[i];
                
                if (!(combatant.Alive && combatant.DpsReceived > 0))
                    continue;
                
                minimumTimeToKill = Math.Min(minimumTimeToKill, (combatant.Health - combatant.MinHealth) / combatant.DpsReceived);
            }

            return minimumTimeToKill;
        }
        
        /// <summary>
        /// Applies one step to both sides before any retargeting, so two combatants can kill each
        /// other in the same step. Returns true if anyone died.
        /// </summary>
        private bool DealDamage(float time)
        {
            bool killed = false;

            for (int i = 0; i < _attackerCount; i++)
            {
                DealDamage(time, ref _attackers[i], ref killed);
            }

            for (int i = 0; i < _defenderCount; i++)
            {
                DealDamage(time, ref _defenders[i], ref killed);
            }
            
            return killed;
        }

        private void DealDamage(float time, ref Combatant combatant, ref bool killed)
        {
            if (!combatant.Alive)
                return;

            combatant.Health -= time * combatant.DpsReceived;
            // Reaching MinHealth counts as a kill; health is then set to 0 rather than left at the
            // threshold.
            if (combatant.Health <= combatant.MinHealth)
            {
                combatant.Alive = false;
                combatant.Health = 0;
                killed = true;
            }
        }
        
        /// <summary>
        /// Flattens every worker's forces into one combatant each, in list order. Only defenders
        /// get movement restrictions; attackers are built with none, so defenders may fire back at
        /// them regardless of movement.
        /// </summary>
        private void CreateBattleParticipants(List<ICombatWorker> attackers, List<ICombatWorker> defenders, bool useMovementRestrictions)
        {
            _attackerCount = 0;
            _defenderCount = 0;

            for (int i = 0; i < attackers.Count; i++)
            {
                _attackerCount += attackers[i].CombatForces.Count;
            }
            for (int i = 0; i < defenders.Count; i++)
            {
                _defenderCount += defenders[i].CombatForces.Count;
            }

            // The new array drops old contents, which the loops below rewrite for every used slot
            // anyway.
            if (_attackerCount > _attackers.Length)
            {
                _attackers = new Combatant[_attackerCount * 2];
            }
        
            if (_defenderCount > _defenders.Length)
            {
                _defenders = new Combatant[_defenderCount * 2];
            }
        
            // i counts across all workers, while k counts within one worker's forces.
            for (int i = 0, j = 0; j < attackers.Count; j++)
            {
                ICombatWorker worker = attackers[j];
                List<ICombatForce> forces = worker.CombatForces;
                for (int k = 0; k < forces.Count; k++, i++)
                {
                    _attackers[i].Initialize(worker, forces[k], false);
                }
            }
            for (int i = 0, j = 0; j < defenders.Count; j++)
            {
                ICombatWorker worker = defenders[j];
                List<ICombatForce> forces = worker.CombatForces;
                for (int k = 0; k < forces.Count; k++, i++)
                {
                    _defenders[i].Initialize(worker, forces[k], useMovementRestrictions);
                }
            }
        }

        /// <summary>
        /// Fills base DPS for every attacker-defender pair in both directions; the multiplier
        /// scales attacker damage only.
        /// </summary>
        private void CreateDpsTables(float attackerDamageMultiplier)
        {
            // Both tables are always created together with the same length, so checking one is
            // enough.
            if (_attackersDpsTable.Length < _attackerCount * _defenderCount)
            {
                _attackersDpsTable = new float[_attackerCount * _defenderCount * 2];
                _defendersDpsTable = new float[_defenderCount * _attackerCount * 2];
            }

            for (int i = 0; i < _attackerCount; i++)
            {
                for (int j = 0; j < _defenderCount; j++)
                {
                    // Attacker i against defender j sits at i + j × attackerCount. Example: with 3
                    // attackers and 2 defenders, attacker 1 against defender 1 is at index 4.
                    _attackersDpsTable[i + j * _attackerCount] =
                        Combatant.GetBaseDPSAgainstCombatant(ref _attackers[i].OffensiveStats, ref _defenders[j].DefensiveStats) * attackerDamageMultiplier;
                    // Defender j against attacker i sits at j + i × defenderCount.
                    _defendersDpsTable[j + i * _defenderCount] =
                        Combatant.GetBaseDPSAgainstCombatant(ref _defenders[j].OffensiveStats, ref _attackers[i].DefensiveStats);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private float GetAttackerBaseDps(int from, int against)
        {
            return _attackersDpsTable[from + against * _attackerCount];
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private float GetDefenderBaseDps(int from, int against)
        {
            return _defendersDpsTable[from + against * _defenderCount];
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private float GetAttackerTeamDps(int from, int against)
        {
            ref Combatant attacker = ref _attackers[from];
            return _attackersDpsTable[from + against * _attackerCount] * attacker.Health / attacker.MaxHealth;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private float GetDefenderTeamDps(int from, int against)
        {
            ref Combatant defender = ref _defenders[from];
            return _defendersDpsTable[from + against * _defenderCount] * defender.Health / defender.MaxHealth;
        }
        
        /// <summary>
        /// A stale hit is removed before returning false, so the caller simulates again and
        /// recaches.
        /// </summary>
        private bool TryGetCachedBattleResult(List<ICombatWorker> attackers, List<ICombatWorker> defenders, bool useMovementRestrictions, float timeLimit, float attackerDamageMultiplier, out BattleResult result)
        {
            var key = GetKey(attackers, defenders, useMovementRestrictions, timeLimit, attackerDamageMultiplier);
            
            if (_cachedResults.TryGetValue(key, out result))
            {
                if (IsUpToDate(result))
                {
                    return true;
                }
                else
                {
                    _cachedResults.Remove(key);
                }
            }

            return false;
        }

        private void CacheResult(List<ICombatWorker> attackers, List<ICombatWorker> defenders, bool useMovementRestrictions, float timeLimit, float attackerDamageMultiplier, BattleResult result)
        {
            var key = GetKey(attackers, defenders, useMovementRestrictions, timeLimit, attackerDamageMultiplier);
            _cachedResults[key] = result;
        }

        private Key GetKey(List<ICombatWorker> attackers, List<ICombatWorker> defenders, bool useMovementRestrictions, float timeLimit, float attackerDamageMultiplier)
        {
            // The restriction flag keeps keys with and without movement restrictions apart for
            // the same forces.
            return new Key()
            {
                AttackersHash = HashCombatWorkers(attackers),
                DefendersHash = HashCombatWorkers(defenders), 
                UseMovementRestrictions = useMovementRestrictions,
                TimeLimit = timeLimit,
                AttackerDamageMultiplier = attackerDamageMultiplier,
            };
        }

        /// <summary>
        /// Gathers force ids across all workers, so how forces are split among workers does not
        /// change the key.
        /// </summary>
        private string HashCombatWorkers(List<ICombatWorker> workers)
        {
            var ids = new List<int>();
            for (int i = 0; i < workers.Count; i++)
            {
                List<ICombatForce> forces = workers[i].CombatForces;
                for (int j = 0; j < forces.Count; j++)
                {
                    ids.Add(forces[j].Id.Id);
                }
            }

            // Sorted, so order does not matter, and listed in full, so different groups never
            // share a key.
            ids.Sort();
            return string.Join(",", ids);
        }
        
        public void ClearCache()
        {
            _cachedResults.Clear();
        }

        /// <summary>
        /// Example: a result from iteration 100 with age 24 stays valid through iteration 124.
        /// </summary>
        public bool IsUpToDate(BattleResult result)
        {
            return result.Iteration + MaxCachedResultAge >= ExecutionManager.IterationCounter;
        }

        /// <summary>
        /// Keys are gathered first and removed afterwards, so the dictionary is not changed while
        /// it is being enumerated.
        /// </summary>
        public void ClearOutdatedCache()
        {
            _outdatedKeys.Clear();

            foreach (var pair in _cachedResults)
                if (!IsUpToDate(pair.Value))
                    _outdatedKeys.Add(pair.Key);

            for (var i = 0; i < _outdatedKeys.Count; i++)
            {
                _cachedResults.Remove(_outdatedKeys[i]);
            }

            _outdatedKeys.Clear();
        }
        
        /// <summary>
        /// Per-force simulation state; Target indexes into the opposing array.
        /// </summary>
        struct Combatant
        {
            public int Id;
            public float MinHealth;
            public float Health;
            public float MaxHealth;
            public OffensiveStats OffensiveStats;
            public DefensiveStats DefensiveStats;
            public bool Alive;
            public float DpsReceived;
            public int Target;

            /// <summary>
            /// A force below its minimum health starts dead with Health 0; one exactly at its
            /// minimum starts alive and dies in the first step in which it takes damage.
            /// </summary>
            public void Initialize(ICombatWorker worker, ICombatForce force, bool useMovementRestrictions)
            {
                Id = force.Id.Id;
                Health = force.Health;
                MaxHealth = force.MaxHealth;
                MinHealth = force.MinHealth;
                
                if (Health < MinHealth)
                {
                    Health = 0;
                    Alive = false;
                }
                else
                {
                    Alive = true;
                }

                OffensiveStats.Initialize(worker, force);
                DefensiveStats.Initialize(worker, force, useMovementRestrictions);

                Target = -1;
            }
           
            /// <summary>
            /// Zero if the defender demands a landborne or waterborne attacker and this one is not;
            /// otherwise the offence ratings weighted by the defender's profile. Example: Vs 2 and
            /// 1 against Is 0.5 and 1 gives 2 × 0.5 + 1 × 1 = 2.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static float GetBaseDPSAgainstCombatant(ref OffensiveStats attacker, ref DefensiveStats defender)
            {
                if (!(attacker.Landborne || !defender.AttackerMustBeLandBorne) || !(attacker.Waterborne || !defender.AttackerMustBeWaterBorne))
                    return 0.0f;
                return attacker.VsFastAndHigh * defender.IsFastAndHigh + attacker.VsSlowAndLow * defender.IsSlowAndLow;
            }
        }

        /// <summary>
        /// Movement comes from the worker, weapon ratings from the force.
        /// </summary>
        private struct OffensiveStats
        {
            public float VsFastAndHigh;
            public float VsSlowAndLow;
            public bool Waterborne;
            public bool Landborne;

            public void Initialize(ICombatWorker worker, ICombatForce force)
            {
                Waterborne = worker.Waterborne;
                Landborne = worker.Landborne;
                VsFastAndHigh = force.VsFastAndHigh;
                VsSlowAndLow = force.VsSlowAndLow;
            }
        }
        
        /// <summary>
        /// With restrictions off, both demands are cleared so any attacker can hit.
        /// </summary>
        private struct DefensiveStats
        {
            public float IsFastAndHigh;
            public float IsSlowAndLow;
            public bool AttackerMustBeWaterBorne;
            public bool AttackerMustBeLandBorne;

            public void Initialize(ICombatWorker worker, ICombatForce force, bool useMovementRestrictions)
            {
                if (useMovementRestrictions)
                {
                    AttackerMustBeWaterBorne = worker.AttackerMustBeWaterBorne;
                    AttackerMustBeLandBorne = worker.AttackerMustBeLandBorne;
                }
                else
                {
                    AttackerMustBeWaterBorne = false;
                    AttackerMustBeLandBorne = false;
                }
                
                IsFastAndHigh = force.IsFastAndHigh;
                IsSlowAndLow = force.IsSlowAndLow;
            }
        }

        /// <summary>
        /// Iteration records when the result was computed, for cache ageing.
        /// </summary>
        public struct BattleResult
        {
            public float AttackersHealthLeft;
            public float AttackersEffectiveHealthLeft;
            public float DefendersHealthLeft;
            public float DefendersEffectiveHealthLeft;
            public long Iteration;
        }

        /// <summary>
        /// Used as a dictionary key; with no Equals or GetHashCode override, equality falls back to
        /// the default field-by-field struct comparison.
        /// </summary>
        struct Key
        {
            public string AttackersHash;
            public string DefendersHash;
            public bool UseMovementRestrictions;
            public float TimeLimit;
            public float AttackerDamageMultiplier;
        }
    }
}
