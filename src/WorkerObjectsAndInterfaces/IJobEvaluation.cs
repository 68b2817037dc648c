/*
 * Everything the job system reads about a worker when weighing it for a job. It is built from the
 * skill, movement, water-land, combat, validity and move order source contracts. IWorkerSkills and
 * IWorkerMovement hold mostly settable stats such as speed, travel modes, current tile and
 * harvesting. IJobEvaluation adds an id, objective usage, resource amounts, a movement module, and
 * the time the worker was last assigned to a job.
 */
using SeltaVel.Core;
using SeltaVel.Core.Id;
using SeltaVel.StrategicAi.Combat;
using SeltaVel.StrategicAi.Jobs.Utils;
using SeltaVel.StrategicAi.ResourceManagement;
using SeltaVel.StrategicAi.Tiles;

namespace SeltaVel.StrategicAi.WorkerObjectsAndInterfaces
{
    public interface IJobEvaluation : IWorkerSkills, IWorkerMovement, IWaterLandBorne, ICombatWorker, IValid, IMoveOrderSource
    {
        bool IsDeadBlueprint { get; set; }

        ObjectId Id { get; }

        CampaignObjectiveUsage CampaignObjectiveUsage { get; }

        /// <summary>
        /// Resource queries are keyed by ResourceType, while Material and SpareMaterial expose the
        /// material amounts directly as properties.
        /// </summary>
        double GetSpareAmount(ResourceType resourceType);
        double GetCargoCapacity(ResourceType resourceType);

        double Material { get; }
        double SpareMaterial { get; }

        WorkerMovementModule MovementModule { get; }


        float LastTimeAssignedToJob { get; }
        string Name { get; }
    }

    public interface IWorkerMovement : IWaterLandBorne
    {
        WorkerType WorkerType { get; set; }

        float MaxFlightAltitude { get; set; }

        /// <summary>
        /// TravelModes is a flags value, so one worker can hold Water and Land together;
        /// MainTravelMode is read-only.
        /// </summary>
        TravelModes TravelModes { get; set; }
        TravelModes MainTravelMode { get; }

        bool LandLocked { get; }
        bool WaterLocked { get; }

        Tile CurrentTile { get; set; }

        /// <summary>
        /// Written with its full name because this file imports SeltaVel.Core but not
        /// SeltaVel.Core.Types.
        /// </summary>
        SeltaVel.Core.Types.Vector3d Position { get; set; }

        double MaterialCostPerMeterTravelled { get; }
    }

    public interface IWorkerSkills
    {
        float Harvesting { get; set; }

        float VsFastAndHigh { get; set; }

        float VsSlowAndLow { get; set; }

        float FastAndHighDefense { get; set; }

        float SlowAndLowDefense { get; set; }

        float Repairing { get; set; }

        double CargoCapacityMaterial { get; set; }

        /// <summary>
        /// CapturePower is read-only, unlike the other skills here.
        /// </summary>
        float CapturePower { get; }

        float TopSpeed { get; set; }
    }
}
