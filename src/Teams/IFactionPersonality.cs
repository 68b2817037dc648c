/*
 * Faction tendencies, as floats, toward attacking, skirmishing and fighting battles.
 */
namespace SeltaVel.StrategicAi.Teams
{

    public interface IFactionPersonality
    {
        float Attack { get; }
        float Skirmish { get; }
        float Battle { get; }
    }
}
