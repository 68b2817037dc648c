/*
 * Reports whether a TravelModes value shares any bit with the given flags.
 */
namespace SeltaVel.StrategicAi.WorkerObjectsAndInterfaces {

    public static class TravelModesExtensions
    {
        public static bool HasAFlagNoGarbage(this TravelModes value, TravelModes flags) { return (value & flags) != 0; }
    }
}
