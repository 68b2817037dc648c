using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.WorkerObjectsAndInterfaces
{
    /// <summary>
    /// An amount of resources, counting raw and processed stock together. Material is the only
    /// resource the AI handles, so m is the only entry. A class, so a shallow copy of a
    /// BuildableItemSpec shares its packet with the original.
    /// </summary>
    public class RawAndProcessedResourcePacket
    {
        /// <summary>
        /// Amount of material.
        /// </summary>
        [JsonProperty]
        public double m;
    }
}
