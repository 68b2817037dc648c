/*
 * Stores the teams in a saved list with an id dictionary rebuilt after deserialization, and shares
 * one ITeamRelations object with every team. Add and deserialization both hand the current
 * relations to each team, and SetTeamRelationships swaps the object for all of them. Post-load,
 * update and final post-load calls go to every team, with the full team list passed in so each
 * team can see the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVel.Core.Id;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Teams;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace SeltaVel.StrategicAi.Storage
{
    public class TeamStore
    {
        public void SetTeamRelationships(ITeamRelations relationships)
        {
            TeamRelationships = relationships;
            foreach (var team in _teams) team.SetTeamRelations(relationships);
        }

        [JsonProperty] private List<Team> _teams = new List<Team>();

        [JsonIgnore]
        public IEnumerable<Team> Teams => _teams;

        [JsonIgnore] private Dictionary<ObjectId, Team> _dictionary = new Dictionary<ObjectId, Team>();

        [JsonProperty] public ITeamRelations TeamRelationships { get; private set; } = new AllTeamRelations();

        /// <summary>
        /// Relations are set even on a team that turns out to be a duplicate. For a known id, Name
        /// and UnderAiControl are copied onto the stored team, which is returned; the passed object
        /// is not kept.
        /// </summary>
        public Team Add(Team team)
        {
            team.SetTeamRelations(TeamRelationships);

            if (!_dictionary.TryGetValue(team.Id, out var theTeam))
            {
                _dictionary.Add(team.Id, team);
                _teams.Add(team);
                return team;
            }
            
            theTeam.Name = team.Name;
            theTeam.UnderAiControl = team.UnderAiControl;
            return theTeam;
        }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            foreach (var team in _teams)
            {
                _dictionary.Add(team.Id, team);
                team.SetTeamRelations(TeamRelationships);
            }
        }

        public void PostLoadInitiate(World world, ExecutionManager executionManager, IVersionChangeInspector<Version> versioning)
        {
            foreach (var team in _teams)
                team.PostLoadInitiate(_teams, world, executionManager, versioning);
        }

        public void UpdateData(ExecutionManager executionManager, AiExecutionReturn executionReturn)
        {
            foreach (var team in _teams)
                team.UpdateData(_teams, executionManager, executionReturn);
        }

        /// <summary>
        /// The first team in insertion order, or null when there are none.
        /// </summary>
        [JsonIgnore]
        public Team TeamOne => _teams.FirstOrDefault();

        [JsonIgnore]
        public int Count => _teams.Count;

        public bool GetTeam(ObjectId id, out Team theTeam)
        {
            return _dictionary.TryGetValue(id, out theTeam);
        }

        public void FinalPostLoad()
        {
            foreach (var team in Teams)
            {
                team.FinalPostLoad();
            }
        }
    }
}
