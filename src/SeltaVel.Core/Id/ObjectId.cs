using System;
using System.Threading;
using Newtonsoft.Json;

namespace SeltaVel.Core.Id
{
    /// <summary>
    /// Identifies a game object. Two ids are equal when their numbers are, so an id rebuilt from a
    /// saved number finds what the original was the key of.
    /// </summary>
    public class ObjectId : IEquatable<ObjectId>
    {
        private const int NoLinkageValue = -1;

        /// <summary>
        /// The highest number any id of this run has held; fresh ids are taken above it.
        /// </summary>
        private static int _highestId = NoLinkageValue;

        /// <summary>
        /// Stands for "no object"; it never appears valid.
        /// </summary>
        public static ObjectId NoLinkage => new ObjectId(NoLinkageValue);

        [JsonProperty]
        public int Id { get; private set; }

        [JsonIgnore]
        public bool AppearsValid => Id >= 0;

        [JsonConstructor]
        public ObjectId(int id)
        {
            Id = id;
            int highest;
            while (id > (highest = Volatile.Read(ref _highestId))
                   && Interlocked.CompareExchange(ref _highestId, id, highest) != highest)
            {
            }
        }

        /// <summary>
        /// With true, takes a number above every id made so far in this run, whether given by the
        /// game, loaded or fresh. With false, the id is NoLinkage.
        /// </summary>
        public ObjectId(bool fresh)
        {
            Id = fresh ? Interlocked.Increment(ref _highestId) : NoLinkageValue;
        }

        public ObjectId Copy() => new ObjectId(Id);

        public bool Equals(ObjectId other) => !(other is null) && Id == other.Id;

        public override bool Equals(object obj) => Equals(obj as ObjectId);

        public override int GetHashCode() => Id;

        public static bool operator ==(ObjectId a, ObjectId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ObjectId a, ObjectId b) => !(a == b);

        public override string ToString() => Id.ToString();
    }
}
