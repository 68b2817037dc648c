/*
 * Stores resource dumps by id and keeps each tile's dump list in step with the store. The tile
 * comes from the dump's position through PositionToTileClamped, so a position off the grid goes to
 * an edge tile.
 */
using System;
using System.Collections.Generic;
using SeltaVel.Core.Id;

namespace SeltaVel.StrategicAi.AIWorld.Storage
{
    public class ResourceDumpStore : WorldStore<ResourceDump>
    {
        public ResourceDumpStore(World theWorld) : base(theWorld)
        {
        }

        protected override void UpdateExisting(ResourceDump existing, ResourceDump newThing)
        {
            // Removal must use the old position before UpdateTo moves the dump, or the dump stays
            // listed on its previous tile.
            TheWorld.PositionToTileClamped(existing.Position).RemoveResourceDump(existing);
            existing.UpdateTo(newThing);
            TheWorld.PositionToTileClamped(existing.Position).AddResourceDump(existing);
        }

        protected override void OnNewAdded(ResourceDump newThing)
        {
            TheWorld.PositionToTileClamped(newThing.Position).AddResourceDump(newThing);
        }

        protected override void Remove(ResourceDump thing)
        {
            base.Remove(thing);
            TheWorld.PositionToTileClamped(thing.Position).RemoveResourceDump(thing);
        }

        protected override void PostLoadThing(ResourceDump thing, IVersionChangeInspector<Version> versioning)
        {
            TheWorld.PositionToTileClamped(thing.Position).AddResourceDump(thing);
        }
    }
}
