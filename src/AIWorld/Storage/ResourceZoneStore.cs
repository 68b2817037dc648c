/*
 * Stores resource zones by id and mirrors each one onto the tile holding its position, clamped to
 * the grid. The base Add, the removal of missing zones, and PostLoadInitiate (which runs
 * PostLoadThing on every loaded zone) all pass through these overrides. This keeps the tile lists
 * matching the store.
 */
using System;
using SeltaVel.Core.Id;
using SeltaVel.Core.Types;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.AIWorld.Storage
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ResourceZoneStore : WorldStore<ResourceZone>
    {
        [Obsolete("Just for Json, hands off!", true)]
        [JsonConstructor]
        public ResourceZoneStore()
        {
        }

        public ResourceZoneStore(World theWorld) : base(theWorld)
        {
        }

        protected override void PostLoadThing(ResourceZone thing, IVersionChangeInspector<Version> versioning)
        {
            TheWorld.PositionToTileClamped(thing.Position).AddResourceZone(thing);
        }

        protected override void Remove(ResourceZone rz)
        {
            base.Remove(rz);
            TheWorld.PositionToTileClamped(rz.Position).RemoveResourceZone(rz);
        }

        protected override void UpdateExisting(ResourceZone existing, ResourceZone newThing)
        {
            // Position can change in UpdateTo, so the zone is first taken off the tile found from
            // its old position.
            TheWorld.PositionToTileClamped(existing.Position).RemoveResourceZone(existing);
            existing.UpdateTo(newThing);
            TheWorld.PositionToTileClamped(existing.Position).AddResourceZone(existing);
        }

        protected override void OnNewAdded(ResourceZone newThing)
        {
            TheWorld.PositionToTileClamped(newThing.Position).AddResourceZone(newThing);
        }
    }
}
