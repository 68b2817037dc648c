using System;
using System.Collections.Generic;
using SeltaVel.Core.Id;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.Combat;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.ResourceManagement;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Building
{
    /// <summary>
    /// An item of the team inventory seen as the worker it would become, standing at the builder
    /// that would make it, so that jobs can assess it like a worker before it exists. The stats are
    /// read from the spec on every call, so a change the game makes to the spec shows at once.
    /// Not saved: builders link their items again from the inventory.
    /// </summary>
    public class ItemToBuild : IJobEvaluation
    {
        private readonly BuilderUnit _builder;

        public ItemToBuild(BuildableItemSpec spec, BuilderUnit builder)
        {
            Spec = spec;
            _builder = builder;
        }

        /// <summary>
        /// The inventory entry this item is made from; its DesignId tells the game what to build.
        /// </summary>
        public BuildableItemSpec Spec { get; }

        /// <summary>
        /// A fresh id of its own, so that it never matches a real worker in jobs that key by id.
        /// </summary>
        public ObjectId Id { get; } = new ObjectId(true);

        public string Name => Spec.Name;

        /// <summary>
        /// Stops counting once the builder is gone or the spec has been removed from the inventory.
        /// </summary>
        public bool IsValid => _builder.Valid && !Spec.Deleted;

        public bool IsDeadBlueprint { get; set; } = false;

        public CampaignObjectiveUsage CampaignObjectiveUsage => Spec.CampaignObjectiveUsage;

        public RawAndProcessedResourcePacket ResourceCostPlusResourceProcurementLevels => Spec.ResourceCostPlusResourceProcurementLevels;

        // Resources

        /// <summary>
        /// A live worker comes out stocked to its procurement level, which its cost pays for; a dead
        /// blueprint comes out empty.
        /// </summary>
        public double Material => IsDeadBlueprint ? 0.0 : Spec.MaterialProcurement;

        public double SpareMaterial => Material - Spec.MaterialProcurement;

        public double GetSpareAmount(ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.Material:
                    return SpareMaterial;
            }

            // Only Material is supported; any other resource type throws.
            throw new ArgumentException();
        }

        public double GetCargoCapacity(ResourceType resourceType) => Spec.GetCargoCapacity(resourceType);

        /// <summary>
        /// A new worker is stamped with the time it appears, so it has not been idle at all.
        /// </summary>
        public float LastTimeAssignedToJob => ExecutionManager.CurrentTime;

        // Placement: at the builder

        public Vector3d Position => _builder.Position;

        public Tile CurrentTile => _builder.CurrentTile;

        Vector3d IWorkerMovement.Position
        {
            get => Position;
            set => throw new InvalidOperationException("An item to build always stands at its builder");
        }

        Tile IWorkerMovement.CurrentTile
        {
            get => CurrentTile;
            set => throw new InvalidOperationException("An item to build always stands at its builder");
        }

        /// <summary>
        /// Null: the item has no movement of its own until it is built.
        /// </summary>
        public WorkerMovementModule MovementModule => null;

        /// <summary>
        /// Moving to the item means moving to the builder that would make it.
        /// </summary>
        public MoveOrder GetMoveOrder(Worker worker, double allowableRepositionRange)
            => _builder.Worker.GetMoveOrder(worker, allowableRepositionRange);

        public long GetSourceIdentifier() => _builder.Worker.GetSourceIdentifier();

        // Movement, from the spec

        public WorkerType WorkerType
        {
            get => Spec.WorkerType;
            set => Spec.WorkerType = value;
        }

        public float MaxFlightAltitude
        {
            get => Spec.MaxFlightAltitude;
            set => Spec.MaxFlightAltitude = value;
        }

        public TravelModes TravelModes
        {
            get => Spec.TravelModes;
            set => Spec.TravelModes = value;
        }

        public TravelModes MainTravelMode => Spec.MainTravelMode;

        public bool LandLocked => Spec.LandLocked;

        public bool WaterLocked => Spec.WaterLocked;

        public bool Landborne => Spec.Landborne;

        public bool Waterborne => Spec.Waterborne;

        public bool LandAndWaterBorne => Spec.LandAndWaterBorne;

        public double MaterialCostPerMeterTravelled => Spec.MaterialCostPerMeterTravelled;

        // Skills, from the spec

        public float Harvesting
        {
            get => Spec.Harvesting;
            set => Spec.Harvesting = value;
        }

        public float VsFastAndHigh
        {
            get => Spec.VsFastAndHigh;
            set => Spec.VsFastAndHigh = value;
        }

        public float VsSlowAndLow
        {
            get => Spec.VsSlowAndLow;
            set => Spec.VsSlowAndLow = value;
        }

        public float FastAndHighDefense
        {
            get => Spec.FastAndHighDefense;
            set => Spec.FastAndHighDefense = value;
        }

        public float SlowAndLowDefense
        {
            get => Spec.SlowAndLowDefense;
            set => Spec.SlowAndLowDefense = value;
        }

        public float Repairing
        {
            get => Spec.Repairing;
            set => Spec.Repairing = value;
        }

        public double CargoCapacityMaterial
        {
            get => Spec.CargoCapacityMaterial;
            set => Spec.CargoCapacityMaterial = value;
        }

        public float CapturePower => Spec.CapturePower;

        public float TopSpeed
        {
            get => Spec.TopSpeed;
            set => Spec.TopSpeed = value;
        }

        // Combat

        public List<ICombatForce> CombatForces => Spec.CombatForces;

        /// <summary>
        /// Standing at the builder, the item can be reached exactly as the builder can.
        /// </summary>
        public bool AttackerMustBeWaterBorne => _builder.Worker.AttackerMustBeWaterBorne;

        public bool AttackerMustBeLandBorne => _builder.Worker.AttackerMustBeLandBorne;

        public override string ToString() => Name;
    }
}
