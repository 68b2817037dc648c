/*
 * Contract for objects that carry an ObjectId plus Updated and Valid flags that callers can set.
 */
using SeltaVel.Core.Id;

namespace SeltaVel.StrategicAi.AIWorld
{
    public interface IHasId
    {
        ObjectId Id { get; }

        bool Updated { get; set; }

        bool Valid { get; set; }
    }
}
