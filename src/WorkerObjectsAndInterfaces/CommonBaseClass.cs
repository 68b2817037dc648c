using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld.Pathfinding;
using SeltaVel.StrategicAi.Combat;
using SeltaVel.StrategicAi.ResourceManagement;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.WorkerObjectsAndInterfaces
{
    public class CommonBaseClass
    {
        [JsonIgnore]
        public TravelModes MainTravelMode => LandAndWaterBorne ? TravelModes.All : Landborne ? TravelModes.Land : Waterborne ? TravelModes.Water : TravelModes.None;

        [JsonIgnore]
        public bool LandLocked => TravelModes.HasAFlagNoGarbage(TravelModes.Land) &&
                                           !TravelModes.HasAFlagNoGarbage(TravelModes.Water);

        [JsonIgnore]
        public bool WaterLocked => TravelModes.HasAFlagNoGarbage(TravelModes.Water) &&
                                           !TravelModes.HasAFlagNoGarbage(TravelModes.Land);

        [JsonIgnore]
        public bool Waterborne => TravelModes.HasAFlagNoGarbage(TravelModes.Water);

        [JsonIgnore]
        public bool Landborne => TravelModes.HasAFlagNoGarbage(TravelModes.Land);

        [JsonIgnore]
        public bool LandAndWaterBorne => Waterborne && Landborne;

        public TravelModes TravelModes { get; set; }

        // For both workers and enemies, how powerful this object is at gaining control of a section.
        [JsonIgnore]
        public float CapturePower => 1f;

        // For workers, how fast they can harvest a resource.
        public virtual float Harvesting { get; set; } = 0.0f;

        // For workers, how powerful they are against fast and high things (e.g. air units). Assumes a flat weight across all such things.
        public virtual float VsFastAndHigh { get; set; } = 0.0f;

        // For workers, how powerful they are against slow and low things (e.g. boats, artillery units, missile producers).
        public virtual float VsSlowAndLow { get; set; } = 0.0f;

        // For enemies, how well did they can resist attacks applied to fast and high workers (e.g. artillery units, missile producers).
        public virtual float FastAndHighDefense { get; set; } = 0.0f;

        // For enemies, how well did they can resist attacks applied to slow and low workers (e.g. artillery units, missile producers).
        public virtual float SlowAndLowDefense { get; set; } = 0.0f;

        // For workers, how fast they repair things.
        public virtual float Repairing { get; set; } = 0.0f;

        // How much of the resource a worker can carry.
        public virtual double CargoCapacityMaterial { get; set; } = 0.0;

        // How big the procurement rate for a worker is.
        public virtual double MaterialProcurement { get; set; } = 0.0;

        public WorkerType WorkerType { get; set; }

        public virtual float MaxFlightAltitude { get; set; }

        // Estimated cost of travelling speed for one meter. Used for things like resource consumption.
        public virtual double MaterialCostPerMeterTravelled { get; set; }

        // Estimated top speed, used for nothing specific at this time.
        public virtual float TopSpeed { get; set; }

        [JsonProperty]
        public List<ICombatForce> CombatForces { get; set; } = new List<ICombatForce>();

        public double GetCargoCapacity(ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.Material:
                    return CargoCapacityMaterial;
                default:
                    // Only material has a cargo figure. Any other resource type throws.
                    throw new ArgumentException();
            }
        }

        [JsonIgnore]
        public float TotalEstimatedCombatStrength => CombatForces.Sum(force => force.AverageCombatStrength);

        /// <summary>
        /// Returns null for a null section or for a unit with no land or water travel mode.
        /// </summary>
        public Vector3d? GetLocationForUs(IPathfindingSection section)
        {
            if (section == null)
                return null;
            switch (MainTravelMode)
            {
                case TravelModes.All:
                    return section.AirLocation;
                case TravelModes.Land:
                    return section.LandLocation;
                case TravelModes.Water:
                    return section.WaterLocation;
            }
            return null;
        }
    }
}
