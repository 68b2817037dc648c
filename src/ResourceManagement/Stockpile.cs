/*
 * Wraps one worker as a resource holder with a single material ResourceStore and reports whether
 * it wants to shed or receive resources, with a priority. The constructor links the worker back to
 * this stockpile, and after JSON loading OnDeserialized rebuilds the store array and reconnects
 * the store. Update feeds the worker's cargo capacity and spare material into the store, and the
 * store's levels stay at their old values until it runs.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using SeltaVel.Core;
using SeltaVel.Core.Id;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.ResourceManagement
{
	public class Stockpile : IValid
	{
		/// <summary>
		/// Id mirrors the worker's Id, and Worker.Stockpile points back here.
		/// </summary>
		public Stockpile(Worker worker)
		{
			this.Worker = worker;
			this.Id = this.Worker.Id;
			this.Worker.Stockpile = this;
			this.MaterialStore = new ResourceStore(this, ResourceType.Material);
			this._allResourceStores = new[] {this.MaterialStore};
			this.Valid = true;
		}

		/// <summary>
		/// Only for deserialization; the obsolete-as-error attribute stops code from calling it,
		/// and the fields are filled by JSON and OnDeserialized.
		/// </summary>
		[System.Obsolete("This is JSON's, find your own!", true)]
		[JsonConstructor]
		public Stockpile()
		{
		}

		[OnDeserialized]
		public void OnDeserialized(StreamingContext context)
		{
			// _allResourceStores is not saved, so it must be rebuilt before any Wants method runs.
			this._allResourceStores = new[] {this.MaterialStore};
			this.MaterialStore.PostLoadInitiate(this);
		}

		public void Update()
		{
			this.MaterialStore.Update(this.Worker.CargoCapacityMaterial, this.Worker.SpareMaterial);

		}

		[JsonProperty]
		public Worker Worker { get; set; }

		[JsonProperty]
		public bool Valid { get; set; }

		[JsonProperty]
		public bool IsValid => this.Valid && this.Worker != null && this.Worker.IsValid;

		[JsonProperty]
		public ResourceStore MaterialStore { get; set; }

		/// <summary>
		/// Returns null for any type other than Material.
		/// </summary>
		public ResourceStore GetResourceStore(ResourceType resourceType)
		{
			switch (resourceType)
			{
				case ResourceType.Material:
					return this.MaterialStore;
			}

			return null;
		}
		
		/// <summary>
		/// Priority is the surplus as a fraction of the room above the desired level, e.g. capacity
		/// 100, desired 60, surplus 10 gives 0.25; stores with no such room are skipped to avoid
		/// dividing by zero, and the highest store value wins.
		/// </summary>
		public bool WantsToGetRidOfResources(out double priority)
		{
			priority = 0;

			foreach (var store in this._allResourceStores)
			{
				if (store.Capacity - store.DesiredResourceLevel == 0) continue;

				if (store.AmountAvailableForOtherStockpiles > 0)
				{
					priority = System.Math.Max(priority,
						store.AmountAvailableForOtherStockpiles / (store.Capacity - store.DesiredResourceLevel));
				}
			}

			return priority > 0;
		}

		public bool WantsToGetRidOfResources(out double priority, IEnumerable<Worker> excludingTheseWorkers)
		{
			priority = 0;

			foreach (var store in this._allResourceStores)
			{
				if (store.Capacity - store.DesiredResourceLevel == 0) continue;
				// Reservations held by the listed workers are treated as not made, e.g. level 90,
				// reserved 30 of which 20 are excluded, desired 50 gives 30.
				var availableForOtherStockpiles = store.Reserved;

				foreach (var worker in excludingTheseWorkers)
				{
					availableForOtherStockpiles -= store.GetAmountReservedByWorker(worker);
				}

				availableForOtherStockpiles = store.ResourceLevel - availableForOtherStockpiles -
				                              store.DesiredResourceLevel;

				if (availableForOtherStockpiles > 0)
				{
					priority = System.Math.Max(priority, availableForOtherStockpiles / (store.Capacity - store.DesiredResourceLevel));
				}

			}

			return priority > 0;		}

		/// <summary>
		/// Priority is the shortfall as a fraction of the desired level, e.g. desired 80, level 40,
		/// promised 20 gives 0.25; stores desiring nothing are skipped.
		/// </summary>
		public bool WantsResources(out double priority)
		{
			priority = 0;
			
			foreach (var store in this._allResourceStores)
			{
				if (store.DesiredResourceLevel == 0) continue;

				if (store.AmountDesiredFromOtherStockpiles > 0)
				{
					priority = System.Math.Max(priority, store.AmountDesiredFromOtherStockpiles / store.DesiredResourceLevel);
				}
			}
			

			return priority > 0;
		}

		public bool WantsResources(out double priority, IEnumerable<Worker> excludingTheseWorkers)
		{
			priority = 0;

			foreach (var store in this._allResourceStores)
			{

				if (store.DesiredResourceLevel == 0) continue;

				// Promises made by the listed workers are left out of the shortfall, so it grows
				// by their amounts.
				var desiredFromOtherStockpiles = store.Promised;

				foreach (var worker in excludingTheseWorkers)
				{
					desiredFromOtherStockpiles -= store.GetAmountPromisedByWorker(worker);
				}

				desiredFromOtherStockpiles = store.DesiredResourceLevel - store.ResourceLevel - desiredFromOtherStockpiles;

				if (desiredFromOtherStockpiles > 0)
				{
					priority = System.Math.Max(priority, desiredFromOtherStockpiles / store.DesiredResourceLevel);
				}
			}
			
			return priority > 0;
		}

		[JsonProperty] public ObjectId Id { get; set; }

		[JsonIgnore] private ResourceStore[] _allResourceStores;
	}
}
