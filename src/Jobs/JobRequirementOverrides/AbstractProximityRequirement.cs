/*
 * Scores a moving worker by the cost of its path to the job's target, using a path object that
 * each subclass supplies per worker through GetWorkerPath. Suitability and GetPathLength both ask
 * the path to recalculate if needed before reading it, so callers need no separate refresh. A
 * worker that cannot move or has no path gets positive infinity. When ConsiderRunningCosts is on,
 * a worker that lacks the material for the trip also gets positive infinity. Otherwise the score
 * is the path cost, floored at zero.
 */
using System;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths;
using SeltaVel.StrategicAi.Jobs.Utils;
using SeltaVel.StrategicAi.Storage;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides
{
    public abstract class AbstractProximityRequirement<TWorkerPath> : JobRequirement, IProximityRequirement where TWorkerPath : IWorkerPath
    {
        /// <summary>
        /// Serialized. When false, CanAffordJourney skips the material check and always passes.
        /// </summary>
        [JsonProperty]
        public bool ConsiderRunningCosts { get; set; } = true;

        protected AbstractProximityRequirement()
        {
        }

        protected AbstractProximityRequirement(string name, float maxTravelTime) : base(name, maxTravelTime)
        {
        }

        public double GetPathLength(IJobEvaluation worker)
        {
            TWorkerPath path = GetWorkerPath(worker);
            path.RecalculatePathIfNeeded();

            return path.GetPathLength();
        }

        public override float Suitability(IJobEvaluation worker)
        {
            // Non-moving workers, and workers with zero or negative top speed, are ruled out
            // before any path work is done.
            if (worker.TopSpeed <= 0 || worker.WorkerType != WorkerType.Moving)
            {
                return float.PositiveInfinity;
            }

            TWorkerPath path = GetWorkerPath(worker);
            path.RecalculatePathIfNeeded();

            if (path.DoesPathExist())
            {
                if (CanAffordJourney(worker))
                {
                    return (float)Math.Max(path.GetPathCost(), 0);
                }

                return float.PositiveInfinity;
            }

            return float.PositiveInfinity;
        }

        protected bool CanAffordJourney(IJobEvaluation worker)
        {
            if (!ConsiderRunningCosts)
            {
                return true;
            }

            // Example: a 200 m path at 0.5 material per metre needs 200 × 0.5 × 1.1 = 110
            // material, so a worker holding 100 fails.
            double pathLength = GetPathLength(worker);
            // 10% buffer
            double pathCost = pathLength * worker.MaterialCostPerMeterTravelled * 1.1;

            return worker.Material >= pathCost;
        }

        public abstract void InformOfWorkerPath(IWorkerPath path);
        public abstract TWorkerPath GetWorkerPath(IJobEvaluation worker);
        public abstract void SetSpecialTarget(Worker worker, IPathTarget specialTarget);
        public abstract void RemoveSpecialTarget(Worker worker);

        public abstract void PostLoadInitiate(World world, AllWorkerStore workers);
    }
}
