using Newtonsoft.Json;

namespace SeltaVel.Core.Id
{
    /// <summary>
    /// The id of a design within a faction.
    /// </summary>
    public class FactionObjectId
    {
        [JsonProperty]
        public ObjectId ObjectId { get; private set; }

        [JsonConstructor]
        public FactionObjectId(ObjectId objectId)
        {
            ObjectId = objectId;
        }

        public override string ToString() => ObjectId?.ToString();
    }
}
