/*
 * Defines the kinds of worker and the TravelModes flags. All combines Water (1) and Land (2) into
 * 3; an enum member may refer to members declared after it.
 */
using System;

namespace SeltaVel.StrategicAi.WorkerObjectsAndInterfaces
{
    [Serializable]
    public enum WorkerType
    {
        Unknown,
        Stationary,
        Moving
    }

    [Flags]
    public enum TravelModes
    {
        None = 0,
        All = Water | Land,
        Water = 1,
        Land = 2
    }
}
