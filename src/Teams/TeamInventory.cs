/*
 * Tracks the buildable item designs a team knows, in a serialized list plus two unsaved indexes:
 * one by design id and one grouped by corporation. Add and Remove keep all three in step. After
 * JSON loading, OnDeserialized refills the id index and PostLoadInitiate rebuilds both indexes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SeltaVel.Core.Id;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Teams
{
    public class TeamInventory
    {
        [JsonIgnore]
        public IEnumerable<BuildableItemSpec> Items => _itemSpecifications;
        /// <summary>
        /// GetCorporationList adds an empty list on a miss, so this count also includes
        /// corporations that were only looked up.
        /// </summary>
        public int CorporationListCount => _allTimeBuildableItemsByCorporation.Count;

        [JsonProperty]
        private List<BuildableItemSpec> _itemSpecifications = new List<BuildableItemSpec>();

        [JsonIgnore]
        private Dictionary<ObjectId, BuildableItemSpec> _dictionary = new Dictionary<ObjectId, BuildableItemSpec>();

        [JsonIgnore]
        private Dictionary<ObjectId, List<BuildableItemSpec>> _allTimeBuildableItemsByCorporation = new Dictionary<ObjectId, List<BuildableItemSpec>>();

        public List<BuildableItemSpec> GetCorporationList(ObjectId corporationId)
        {
            if (!_allTimeBuildableItemsByCorporation.TryGetValue(corporationId, out List<BuildableItemSpec> buildableItemSpecs))
            {
                buildableItemSpecs = new List<BuildableItemSpec>();
                _allTimeBuildableItemsByCorporation.Add(corporationId, buildableItemSpecs);
            }
            return buildableItemSpecs;
        }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            foreach (BuildableItemSpec bis in _itemSpecifications)
            {
                // Dictionary.Add throws on a repeated key, so the saved list must hold each design
                // id once.
                _dictionary.Add(bis.DesignId.ObjectId, bis);
                bis.JustLoaded = true;
            }
        }

        public void PostLoadInitiate()
        {
            foreach (BuildableItemSpec bis in _itemSpecifications)
            {
                // The indexer overwrites entries that OnDeserialized already added, so repeating
                // the id index fill does not throw.
                _dictionary[bis.DesignId.ObjectId] = bis;
                if (bis.CorporationId.AppearsValid)
                {
                    GetCorporationList(bis.CorporationId).Add(bis);
                }
            }
        }

        public bool GetItem(ObjectId id, out BuildableItemSpec spec)
        {
            return _dictionary.TryGetValue(id, out spec);
        }

        /// <summary>
        /// Returns the stored item, or null when the design id is already known. In that case
        /// nothing changes.
        /// </summary>
        public BuildableItemSpec Add(BuildableItemSpec itemToBuild)
        {
            if (!_dictionary.ContainsKey(itemToBuild.DesignId.ObjectId))
            {
                _dictionary.Add(itemToBuild.DesignId.ObjectId, itemToBuild);
                _itemSpecifications.Add(itemToBuild);
                if (itemToBuild.CorporationId.AppearsValid)
                {
                    GetCorporationList(itemToBuild.CorporationId).Add(itemToBuild);
                }
                return itemToBuild;
            }
            return null;
        }
        
        public void Remove(BuildableItemSpec item)
        {
            // The item is flagged as deleted before it leaves the indexes, so holders of the same
            // reference can see that it was removed.
            item.Deleted = true;
            _dictionary.Remove(item.DesignId.ObjectId);
            _itemSpecifications.Remove(item);
            if (item.CorporationId.AppearsValid)
            {
                GetCorporationList(item.CorporationId).Remove(item);
            }
        }
    }
}
