/*
 * Holds one force's serialized health, its ratings against and as fast-and-high and slow-and-low
 * targets, and its id, and derives a minimum health of 55% of max and an average strength from
 * them.
 */
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Combat
{
    public class CombatForce : ICombatForce
    {
        [JsonProperty]
        public float Health { get; set; }
        
        [JsonProperty]
        public float MaxHealth { get; set; }
        
        [JsonIgnore]
        public float MinHealth => 0.55f * MaxHealth;
        
        [JsonProperty]
        public float VsFastAndHigh { get; set; }
        
        [JsonProperty]
        public float VsSlowAndLow { get; set; }
        
        [JsonProperty]
        public float IsFastAndHigh { get; set; }
        
        [JsonProperty]
        public float IsSlowAndLow { get; set; }
        
        [JsonProperty]
        public Core.Id.ObjectId Id { get; set; }

        /// <summary>
        /// Example: MaxHealth 100, Health 80, Vs values 4 and 2 give (80 − 55) × 3 = 75; below 55%
        /// health the result turns negative.
        /// </summary>
        [JsonIgnore]
        public float AverageCombatStrength => (Health - MinHealth) * (0.5f * VsFastAndHigh + 0.5f * VsSlowAndLow);
    }
}
