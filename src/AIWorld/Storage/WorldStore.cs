using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using SeltaVel.Core.Id;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.AIWorld.Storage
{
    /// <summary>
    /// Base object for stores
    /// </summary>
    public abstract class WorldStore<T> where T : class, IHasId
    {
        /// <summary>
        /// The list is the saved copy; the dictionary is rebuilt from it on load.
        /// </summary>
        [JsonProperty]
        private List<T> _things = new List<T>();

        /// <summary>
        /// Creates a special dictionary for quick lookups off of the id of a thing
        /// </summary>
        [JsonIgnore]
        private readonly Dictionary<ObjectId, T> _dictionary = new Dictionary<ObjectId, T>();

        [JsonIgnore]
        public ReadOnlyCollection<T> Things => _things.AsReadOnly();

        protected WorldStore(World theWorld)
        {
            TheWorld = theWorld;
        }

        /// <summary>
        /// Marks all things as missing
        /// </summary>
        public void MarkAllAsMissing()
        {
            // Items not passed to Add again before RemoveAllMarkedAsMissing are removed then.
            for (int i = 0; i < _things.Count; i++)
                _things[i].Updated = false;
        }

        /// <summary>
        /// Try to get a ResourceZone, if it exists, use a dictionary with object id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="resourceZone"></param>
        /// <returns></returns>
        public bool GetResourceZone(ObjectId id, out T resourceZone)
        {
            return _dictionary.TryGetValue(id, out resourceZone);
        }

        /// <summary>
        /// Should complete the process of removal of missing objects
        /// </summary>
        public void RemoveAllMarkedAsMissing()
        {
            List<T> toRemove = null;

            // Removal is collected first because Remove changes _things, which cannot be modified
            // while being enumerated.
            foreach (var thing in _things)
                if (!thing.Updated)
                {
                    if (toRemove == null)
                        toRemove = new List<T>();

                    toRemove.Add(thing);
                }

            if (toRemove != null)
                foreach (var thing in toRemove)
                {
                    // This is it, we are removing the objects
                    Remove(thing);
                    // Valid is cleared after removal so stale holders see the item as gone.
                    thing.Valid = false;
                }
        }

        public virtual void PostLoadInitiate(World theWorld, IVersionChangeInspector<Version> versioning)
        {
            // The world reference is not saved, so it must be set before items are placed on
            // tiles.
            TheWorld = theWorld;

            foreach (var thing in _things)
            {
                PostLoadThing(thing, versioning);
            }
        }

        protected abstract void PostLoadThing(T thing, IVersionChangeInspector<Version> versioning);

        protected abstract void UpdateExisting(T existing, T newThing);

        protected abstract void OnNewAdded(T newThing);

        [JsonIgnore]
        public World TheWorld { get; private set; }

        [Obsolete("Don't call this- JSON only", true)]
        [JsonConstructor]
        protected WorldStore()
        {

        }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {           
            foreach (var thing in _things)
                _dictionary.Add(thing.Id, thing);
        }

        protected virtual void Remove(T thing)
        {
            _things.Remove(thing);
            _dictionary.Remove(thing.Id);
        }

        public T Add(T newThing)
        {
            // Adding an id that is already present updates the stored object and returns it, not
            // the passed one.
            if (!_dictionary.TryGetValue(newThing.Id, out T existing))
            {
                // A new thing is being added, not updated
                _things.Add(newThing);
                _dictionary.Add(newThing.Id, newThing);

                OnNewAdded(newThing);
                return newThing;
            }
            else
            {
                // An existing thing is being updated
                UpdateExisting(existing, newThing);
                return existing;
            }
        }

        [JsonIgnore]
        public int Count => _things.Count;
    }
}
