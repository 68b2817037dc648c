using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Tiles
{
    /// <summary>
    /// Represents a single world tile for one specific team
    /// </summary>
    public sealed class Territory
    {
        public Team OurTeam;
        
        [JsonIgnore]
        public List<Territory> Neighbours { get; } = new List<Territory>();

        [JsonIgnore]
        public Team CurrentOwner => Tile.CurrentOwner;

        [JsonIgnore]
        public bool OwnedByUs => OurTeam == CurrentOwner;

        [JsonIgnore]
        public bool HistoricallyOwnedByUs => OurTeam == Tile.HistoricOwner;

        [JsonIgnore]
        public bool OwnedByEnemy => OurTeam.IsAtWarWith(CurrentOwner);

        [JsonIgnore]
        public bool OwnedByEnemyOrNoOwner => CurrentOwner == null || OurTeam.IsAtWarWith(CurrentOwner);

        [JsonIgnore]
        public bool OwnedByAlly => OurTeam.IsAlliedTo(CurrentOwner);

        /// <summary>
        /// All enemy workers on the tile
        /// </summary>
        [JsonIgnore]
        public IEnumerable<Worker> EnemyWorkers { get; private set; }

        /// <summary>
        /// The enemy workers that were on the tile recently (workers are stored in the tile for X amount of time before being forgotten)
        /// </summary>
        [JsonIgnore]
        public IEnumerable<Worker> RecentEnemyWorkers { get; private set; }

        /// <summary>
        /// All our workers on the tile
        /// </summary>
        [JsonIgnore]
        public IEnumerable<Worker> OwnWorkers { get; private set; }

        /// <summary>
        /// The tile associated with this territory
        /// </summary>
        [JsonProperty]
        public Tile Tile { get; private set; }


        public static implicit operator Tile(Territory t) => t.Tile;

        /// <summary>
        /// How far is this tile from HQ?
        /// 0 if this is the HQ tile.
        /// -1 if this is not connected to HQ
        /// Otherwise is the distance (assuming each tile is cost 1)
        /// </summary>
        public int TilesDistanceFromHQ { get; private set; }

        /// <summary>
        /// True if connected to HQ, otherwise false. (Is the distance above not -1)
        /// </summary>
        public bool ConnectedToHQ => TilesDistanceFromHQ != -1;

        public bool IsHq { get; private set; }

        /// <summary>
        /// The value of this tile, as seen by us
        /// </summary>
        public double Value { get; private set; }

        /// <summary>
        /// How dangerous is this tile, as seen by us
        /// </summary>
        public double Threat { get; private set; }

        /// <summary>
        /// Share of a neighbour's own score that spills over. Example: a neighbour with own threat
        /// 40 adds 10 here.
        /// </summary>
        private readonly float NeighbourThreatOsmosis = 0.25f;
        private readonly float NeighbourValueOsmosis = 0.5f;

        [JsonProperty]
        private float _lastTimeOwnedByUs = float.NegativeInfinity;

        private double _threatFromNeighbours;
        private double _inherentValue = 1000;

        private double _threatFromOwnTile;

        private double _valueFromOwnTile;
        private double _valueFromNeighbours;

        public Territory(Tile tile, Team ourTeam)
        {
            Tile = tile;
            OurTeam = ourTeam;
            // These are lazy queries, re-evaluated each time they are enumerated, so they always
            // reflect the tile's current worker lists.
            EnemyWorkers = Tile.Workers.Where(worker => OurTeam.IsAtWarWith(worker.Team));
            RecentEnemyWorkers = Tile.RecentWorkers.Where(worker => OurTeam.IsAtWarWith(worker.Team));
            OwnWorkers = Tile.Workers.Where(worker => OurTeam == worker.Team);
        }

        public void SetNeighbours(Func<Tile, Territory> tileToTerritory)
        {
            Neighbours.Clear();

            foreach (Tile neighbour in Tile.Neighbours)
            {
                Neighbours.Add(tileToTerritory.Invoke(neighbour));
            }
            
        }

        /// <summary>
        /// Own threat is the threat from the tile's owner plus the threat from enemy workers seen
        /// there recently. Neighbour threat is added later from these own values.
        /// </summary>
        public void CalculateOwnThreat()
        {
            double value = 0;

            value += OurTeam.TileThreatFromTeam(CurrentOwner);

            value += OurTeam.TileThreatFromEnemyWorkers(RecentEnemyWorkers);

            _threatFromOwnTile = value;
        }

        /// <summary>
        /// Uses only the neighbours' own threat, not their totals, so threat spreads exactly one
        /// tile.
        /// </summary>
        public void CalculateThreatFromNeighbours()
        {
            double value = 0;

            foreach (Territory neighbour in Neighbours)
            {
                value += neighbour._threatFromOwnTile * NeighbourThreatOsmosis;
            }

            _threatFromNeighbours = value;
        }

        public void CalculateTotalThreat()
        {
            Threat = _threatFromNeighbours + _threatFromOwnTile;
        }

        /// <summary>
        /// Every tile starts at 1000, then adds resource worth and the material cost of recent
        /// enemy workers. Example: an empty tile with four empty neighbours totals 1000 + 4 × 1000
        /// × 0.5 = 3000.
        /// </summary>
        public void CalculateOwnValue()
        {
            double value = _inherentValue;
            foreach (ResourceZone zone in Tile.ResourceZones)
            {
                value += OurTeam.TileValueFromResourceZone(zone);
            }

            foreach (Worker enemyWorker in RecentEnemyWorkers)
            {
                value += enemyWorker.MaterialCost;
            }

            _valueFromOwnTile = value;
        }

        public void CalculateValueFromNeighbours()
        {
            double value = 0;

            foreach (Territory neighbour in Neighbours)
            {
                value += neighbour._valueFromOwnTile * NeighbourValueOsmosis;
            }

            _valueFromNeighbours = value;
        }

        public void CalculateTotalValue()
        {
            Value = _valueFromOwnTile + _valueFromNeighbours;
        }

        /// <summary>
        /// The HQ tile keeps distance 0 so it can seed the search; all others become unconnected.
        /// </summary>
        public void ClearConnectedness()
        {
            if (IsHq)
            {
                TilesDistanceFromHQ = 0;
            }
            else
            {
                TilesDistanceFromHQ = -1;
            }
        }

        public void SetHq(bool isHq)
        {
            IsHq = isHq;
        }

        /// <summary>
        /// Sets the distance from hq if this is an owned territory, and if the distance is closer than the current tile distance from HQ, or the tile is not connected.
        /// Returns true if we are able to set the distance, meaning we are owned by us.
        /// </summary>
        public bool TrySetDistanceFromHq(int distance)
        {
            if (CurrentOwner != OurTeam)
                return false;

            if (TilesDistanceFromHQ == -1 || TilesDistanceFromHQ > distance)
            {
                TilesDistanceFromHQ = distance;
                return true;
            }
            return false;
        }

        public bool BordersConnectedTerritory()
        {
            // Counts as bordering when any neighbour is connected, or when this tile is an HQ we
            // no longer own.
            return Neighbours.Any(t => t.ConnectedToHQ) || (!OwnedByUs && IsHq);
        }

        public override string ToString()
        {
            return $"({Tile.IndexX}, {Tile.IndexY}) - {OurTeam}";
        }

        public bool HasDamagedStructures()
        {
            foreach (Worker worker in OwnWorkers)
            {
                if (worker.Damage > 0 && worker.IsStationary)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the current workers, not the recent ones, and appends without clearing, so the
        /// caller owns clearing the list.
        /// </summary>
        public void AddEnemyWorkersToList(List<Worker> result)
        {
            foreach (Worker worker in Tile.Workers)
            {
                if (OurTeam.IsAtWarWith(worker.Team))
                {
                    result.Add(worker);
                }
            }
        }

        /// <summary>
        /// Stamps the current time each update while owned. WasRecentlyOwnedByUs relies on this
        /// stamp.
        /// </summary>
        public void Update()
        {
            if (OwnedByUs)
            {
                _lastTimeOwnedByUs = ExecutionManager.CurrentTime;
            }
        }

        public bool WasRecentlyOwnedByUs(float maxTime)
        {
            if (OwnedByUs)
            {
                return true;
            }

            // A tile never owned keeps negative infinity, so this is false for any finite maxTime.
            return _lastTimeOwnedByUs + maxTime >= ExecutionManager.CurrentTime;
        }
    }
}
