/*
 * Personality with Attack, Skirmish and Battle factors all defaulting to 1.
 */
namespace SeltaVel.StrategicAi.Teams
{
    public class DefaultPersonality : IFactionPersonality
    {
        public float Attack { get; set; } = 1;
        public float Skirmish { get; set; } = 1;
        public float Battle { get; set; } = 1;
    }
}
