/*
 * Describes one buildable design: its name, owning corporation id, cost and difficulty figures,
 * plus runtime flags kept out of JSON. Json.NET builds it through the parameterless constructor,
 * and code builds it from a design id.
 */
using System;
using SeltaVel.Core.Id;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.WorkerObjectsAndInterfaces
{
    public class BuildableItemSpec : CommonBaseClass
    {
        public string Name { get; set; } = "Unnamed item";

        public ObjectId CorporationId { get; set; } = ObjectId.NoLinkage;

        public CampaignObjectiveUsage CampaignObjectiveUsage { get; set; } = CampaignObjectiveUsage.All;

        [JsonIgnore]
        public bool JustLoaded { get; set; } = false;

        [JsonIgnore]
        public bool StillNeeded { get; set; } = false;

        [JsonIgnore]
        public bool Deleted { get; set; } = false;

        /// <summary>
        /// error: true makes any direct call a compile error, while Json.NET still reaches this
        /// constructor by reflection.
        /// </summary>
        [Obsolete("Don't use this- for JSON only", true), JsonConstructor, UsedImplicitly]
        public BuildableItemSpec() { }

        public BuildableItemSpec(FactionObjectId designId) => DesignId = designId;

        [JsonProperty]
        public FactionObjectId DesignId { get; private set; }

        public RawAndProcessedResourcePacket ResourceCostPlusResourceProcurementLevels { get; set; }

        public float MaterialCostStructureOnly { get; set; }

        public float DifficultyWeighting { get; set; }

        public bool Buildable { get; set; }

        /// <summary>
        /// MemberwiseClone is shallow, so reference-type property values are shared with the
        /// original.
        /// </summary>
        public BuildableItemSpec Clone() => (BuildableItemSpec) MemberwiseClone();

        public override string ToString() => Name;
    }
}
