/*
 * Holds a resource zone link that can be saved to JSON. Only the integer id is written, so
 * PostLoadInitiate must run after loading to find the zone in the world again.
 */
using SeltaVel.Core.Id;
using SeltaVel.StrategicAi.AIWorld;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Tiles
{
    public class ResourceZoneLink
    {
        [JsonIgnore]
        ResourceZone _zone;

        
        [JsonProperty]
        int _id;

        public ResourceZoneLink(ResourceZone zone)
        {
            _zone = zone;
            _id = zone.Id.Id;
        }

        [JsonConstructor]
        public ResourceZoneLink()
        {
        }
        

        public void PostLoadInitiate(World world)
        {
            // If no zone has this id, _zone keeps its previous value, which is null after a JSON
            // load, so Zone returns null.
            if(world.ResourceZones.GetResourceZone(new ObjectId(_id), out var resourceZone))
            {
                _zone = resourceZone;
            }
        }

        [JsonIgnore]
        public ResourceZone Zone { get => _zone; }   
    }
}
