/*
 * Holds one resource dump's position, material, energy, id and owner id, and only JsonProperty
 * members are serialised. WorldStore.Add keeps a new dump or calls UpdateTo on the one already
 * held under its id. MarkAllAsMissing clears Updated, and RemoveAllMarkedAsMissing removes dumps
 * still false and sets Valid to false.
 */
using SeltaVel.Core.Help;
using SeltaVel.Core.Id;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.AIWorld
{
    [JsonObject(MemberSerialization.OptIn)]
    /// <summary>
    /// Just something to test resourcing and management
    /// </summary>
    public class ResourceDump : IHasId
    {
        [JsonProperty]
        public Vector3d Position { get; private set; }
        [JsonProperty]
        public double Material { get; set; }
        [JsonProperty]
        public double Energy { get; set; }
        [JsonProperty]
        public ObjectId Id { get; private set; }
        [JsonProperty]
        public ObjectId OwnerId { get; private set; }
        
        /// <summary>
        /// Optimisation property. Used to know if it should be updated or added, set it's valid property...
        /// </summary>
        [JsonIgnore]
        public bool Updated { get; set; } = true;

        /// <summary>
        /// Not a JsonProperty, so under opt-in serialisation it is not saved, and a loaded dump
        /// starts at true.
        /// </summary>
        public bool Valid { get; set; } = true;

        public ResourceDump(Vector3d position, ObjectId id, ObjectId ownerId)
        {
            Position = position;
            Id = id;
            OwnerId = ownerId;
        }

        [System.Obsolete("Just for JSON- get your own constructor!", true)]
        [JsonConstructor]
        public ResourceDump()
        {
            
        }

        /// <summary>
        /// Copies only Position and OwnerId, so Material and Energy keep their current values.
        /// </summary>
        public void UpdateTo(ResourceDump newThing)
        {
            Position = newThing.Position;
            OwnerId = newThing.OwnerId;
        }
    }
}
