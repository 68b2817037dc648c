/*
 * Combat figures for one force: current, maximum and minimum health, strength against
 * fast-and-high and slow-and-low targets, how far it counts as each of those itself, and an
 * average strength.
 */
using SeltaVel.Core.Id;

namespace SeltaVel.StrategicAi.Combat
{
    public interface ICombatForce
    {
        ObjectId Id { get; }

        float Health { get; }
        float MaxHealth { get; }
        float MinHealth { get; }

        float VsFastAndHigh { get; }
        float VsSlowAndLow { get; }

        float IsFastAndHigh { get; }
        float IsSlowAndLow { get; }

        float AverageCombatStrength { get; }
    }
}
