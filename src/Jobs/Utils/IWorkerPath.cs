/*
 * Splits a worker's path into two views. One is for assessment and gives the path's cost and
 * length; the other is for movement and yields move order sources, matching distances, an allowed
 * random offset and a recalculation step. IWorkerPath joins both views and adds the worker the
 * path belongs to. Both views declare PostLoadInitiate with the same signature, so a single public
 * method on a class that implements both covers both.
 */
using System.Collections.Generic;
using SeltaVel.Core;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Jobs.JobRequirementOverrides;
using SeltaVel.StrategicAi.Storage;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.Jobs.Utils
{
	public interface IWorkerPath : IWorkerPathForAssessment, IWorkerPathForMovement, IValid
	{
		IJobEvaluation Worker
		{
			get;
		}
	}

	public interface IWorkerPathForAssessment
	{
		void     PostLoadInitiate(World pathfinder, AllWorkerStore workers);
		double   GetPathCost();
		double   GetPathLength();
	}

	public interface IWorkerPathForMovement : IValid
	{
		void     PostLoadInitiate(World pathfinder, AllWorkerStore workers);
		double   AllowedRandomOffset { get; }
		bool     RecalculatePathIfNeeded();
		/// <summary>
		/// Both list methods fill a list supplied by the caller rather than returning a new one.
		/// </summary>
		void     GetMoveOrderSources(List<IMoveOrderSource> result);
		void     GetPathDistances(List<double> result);
		bool     DoesPathExist();
		IProximityRequirement Origin{get;set;}

		bool     IsSamePath(IWorkerPath path);
	}
}
