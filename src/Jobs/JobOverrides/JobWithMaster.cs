/*
 * Base class for jobs that belong to a master object. The master is set in the constructor and is
 * left out of JSON, so after loading it is restored through ReconfigureMaster.
 */
using System;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.JobOverrides
{
	public abstract class JobWithMaster<TMaster> : Job
	{
		[JsonIgnore]
		public TMaster Master { get; private set; }

		protected JobWithMaster(TMaster master, AiExecutionReturn aiExecutionReturn)
			: base(aiExecutionReturn)
		{
			this.Master = master;
		}

		[JsonConstructor, Obsolete("Json constructor only", false)]
		protected JobWithMaster()
		{
		}

		/// <summary>
		/// Used after deserialization, when Master is still null. After setting it, this lets
		/// subclasses relink any objects they share with the master.
		/// </summary>
		public void ReconfigureMaster(TMaster master)
		{
			this.Master = master;
			this.RelinkSharedJobs(master);
		}

		protected abstract void RelinkSharedJobs(TMaster master);
	}
}
