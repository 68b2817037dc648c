/*
 * Reasons a job exists; gathering a resource is the only value defined.
 */
using System;
namespace SeltaVel.StrategicAi.Jobs
{
    [Serializable]
    public enum JobPurpose
    {
        GatherResource
    }
}
