/*
 * Worker that owns a list of combat forces and states whether anything attacking it must be
 * waterborne or landborne.
 */
using System.Collections.Generic;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Combat
{
    public interface ICombatWorker : IWaterLandBorne
    {
        List<ICombatForce> CombatForces { get; }

        bool AttackerMustBeWaterBorne { get; }
        bool AttackerMustBeLandBorne { get; }
    }
}
