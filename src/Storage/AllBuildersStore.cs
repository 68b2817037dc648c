/*
 * Keeps every builder unit in a saved list and in a by-id dictionary rebuilt on load, and keeps
 * each unit linked to its worker and to that worker's team. AddBuilder and RemoveBuilder update
 * the list, the dictionary and the team's BuilderUnits together. A mark-and-sweep cycle drops
 * stale units: MarkAllAsUnused clears every Updated flag, callers set it again on units still
 * present, and RemoveUnused removes the rest.
 */
using System;
using System.Collections.Generic;
using SeltaVel.Core.Id;
using SeltaVel.StrategicAi.Building;
using SeltaVel.StrategicAi.Teams;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Storage
{
    public class AllBuildersStore
    {
        [JsonIgnore] public IEnumerable<BuilderUnit> Builders => _allBuilders;

        [JsonProperty] private List<BuilderUnit> _allBuilders = new List<BuilderUnit>();

        [JsonIgnore] private readonly Dictionary<ObjectId, BuilderUnit> _dictionary =
            new Dictionary<ObjectId, BuilderUnit>();

        [JsonConstructor]
        public AllBuildersStore()
        {
        }

        [JsonIgnore] public int Count => _allBuilders.Count;

        /// <summary>
        /// Must run once after deserialization: it fills the dictionary with Add, so a second call
        /// or a duplicate id throws. It restores the worker back-link and team membership before
        /// the unit's own post-load step.
        /// </summary>
        public void PostLoadInitiate(TeamStore teams, IVersionChangeInspector<Version> versioning)
        {
            foreach (var bUnit in _allBuilders)
            {
                bUnit.Worker.BuilderUnit = bUnit;
                var team = bUnit.Worker.Team;
                team.BuilderUnits.Add(bUnit);
                _dictionary.Add(bUnit.Id, bUnit);

                bUnit.PostLoadInitiate(team.Inventory, versioning);
            }
        }

        public bool GetBuilder(ObjectId workerId, out BuilderUnit builder)
        {
            return _dictionary.TryGetValue(workerId, out builder);
        }

        /// <summary>
        /// When the id is already known, the passed unit is ignored and the stored one returned, so
        /// callers should use the returned unit.
        /// </summary>
        public BuilderUnit AddBuilder(BuilderUnit builderUnit)
        {
            if (!_dictionary.TryGetValue(builderUnit.Id, out var _))
            {
                _dictionary.Add(builderUnit.Id, builderUnit);
                _allBuilders.Add(builderUnit);
                builderUnit.Worker.BuilderUnit = builderUnit;
                builderUnit.Worker.Team.BuilderUnits.Add(builderUnit);
                return builderUnit;
            }

            return _dictionary[builderUnit.Id];
        }

        /// <summary>
        /// Sets Valid to false so anything still holding the unit can tell it is gone; the worker's
        /// BuilderUnit link is left unchanged.
        /// </summary>
        public void RemoveBuilder(BuilderUnit builderUnit)
        {
            builderUnit.Worker.Team.BuilderUnits.Remove(builderUnit);
            builderUnit.Valid = false;
            _allBuilders.Remove(builderUnit);
            _dictionary.Remove(builderUnit.Id);
        }

        public void MarkAllAsUnused()
        {
            foreach (var bUnit in _allBuilders) bUnit.Updated = false;
        }

        public void RemoveUnused()
        {
            // Removal waits for a second pass because removing from _allBuilders while enumerating
            // it would throw; the list is only allocated when a stale unit is found.
            List<BuilderUnit> marked = null;

            foreach (var bUnit in _allBuilders)
                if (!bUnit.Updated)
                {
                    if (marked == null)
                        marked = new List<BuilderUnit>();

                    marked.Add(bUnit);
                }

            if (marked != null)
                foreach (var bUnit in marked)
                    RemoveBuilder(bUnit);
        }
    }
}
