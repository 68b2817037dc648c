/*
 * Holds a position, a source worker and amounts of material, ammo, fuel and energy.
 */
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;
namespace SeltaVel.StrategicAi.Orders
{
	public class ResourceDumpOrder
	{
		public Vector3d Position { get; }

		public Worker Source { get; }

		public double Material { get; set; }

		public double Ammo { get; set; }

		public double Fuel { get; set; }

		public double Energy { get; set; }
	}
}
