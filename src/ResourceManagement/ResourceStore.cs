/*
 * Tracks one resource type held by a stockpile, splitting its level into amounts reserved by
 * workers who will take resources out and amounts promised by workers who will bring resources in.
 * Each worker has at most one valid reservation and one valid promise, held both in a dictionary
 * for lookup and in a list that is serialized. PostLoadInitiate rebuilds the dictionaries from the
 * lists after loading. Every change recomputes the Reserved or Promised total from its list.
 * Update re-reads capacity and level and trims entries that no longer fit, and DoResourceTransfer
 * turns a worker's reservation or promise into a transfer order.
 */
using System;
using System.Collections.Generic;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.ResourceManagement
{
	public class ResourceStore
	{
		/// <summary>
		/// Capacity is still 0 here, so DesiredResourceLevel starts at 0 until Update supplies a
		/// real capacity.
		/// </summary>
		public ResourceStore(Stockpile stockpile, ResourceType resourceType)
		{
		    this.Stockpile = stockpile;
			this.ResourceType = resourceType;
			this.SetDesiredFraction(1);
		}

		// Needed to allow us to return the container to a functional state after save and load
		public void PostLoadInitiate(Stockpile stockpile)
		{
			this.Stockpile = stockpile;

			// The dictionaries are JsonIgnore, so after loading they are refilled from the saved
			// lists and each entry gets its back-reference to this store; Dictionary.Add throws on
			// a duplicate owner, so this must run once per load.
			foreach (var prom in this._promisesList)
			{
				prom.PostLoadInitiate(this);
				this._promises.Add(prom.Owner, prom);
			}
			
			foreach (var reservation in this._reservationsList)
			{
				reservation.PostLoadInitiate(this);
				this._reservations.Add(reservation.Owner, reservation);
			}
		}

		public void SetDesiredFraction(double newDesiredFraction)
		{
			this._desiredFraction = newDesiredFraction;
			// DesiredResourceLevel follows at once from the current Capacity, e.g. fraction 0.5
			// with capacity 200 gives 100; Update recomputes it whenever capacity changes.
			this.DesiredResourceLevel = this.Capacity * this._desiredFraction;
		}

		/// <summary>
		/// Moves an existing reservation to the target by adding or removing the difference, e.g.
		/// current 10 and amount 4 removes 6. Increases are capped by Available, and a target of
		/// zero or less removes the reservation, yet the now-invalidated object is still returned.
		/// </summary>
		public Reservation MakeOrUpdateReservation(IJobEvaluation worker, double amount)
		{
			if (this.GetReservation(worker, out var reservation))
			{
				if (amount > reservation.Amount)
				{
					this.AddToReservation(reservation, amount - reservation.Amount);
				}
				else if (amount < reservation.Amount)
				{
					this.RemoveFromReservation(reservation, reservation.Amount - amount);
				}

				return reservation;
			}

			return this.MakeNewReservation(worker, amount);
		}

		/// <summary>
		/// Same as MakeOrUpdateReservation, but increases are capped by
		/// AmountDesiredFromOtherStockpiles.
		/// </summary>
		public Promise MakeOrUpdatePromise(IJobEvaluation worker, double amount)
		{
			if (this.GetPromise(worker, out var promise))
			{
				if (amount > promise.Amount)
				{
					this.AddToPromise(promise, amount - promise.Amount);
				}
				else if (amount < promise.Amount)
				{
					this.RemoveFromPromise(promise, promise.Amount - amount);
				}

				return promise;
			}

			return this.MakeNewPromise(worker, amount);
		}

		/// <summary>
		/// Throws if the worker already holds a valid reservation. The amount is clipped to
		/// Available, and when nothing remains no entry is stored and the shared InvalidReservation
		/// is returned.
		/// </summary>
		public Reservation MakeNewReservation(IJobEvaluation worker, double amount)
		{
			if (this.GetReservation(worker, out _)) throw new InvalidOperationException();

			amount = Math.Min(amount, this.Available);

			if (amount > 0)
			{
				var newReservation = new Reservation(this, worker, amount);
				this._reservations.Add(newReservation.Owner, newReservation);
				this._reservationsList.Add(newReservation);
				this.CalculateReservedAmount();
				return newReservation;
			}

			return Reservation.InvalidReservation;
		}

		/// <summary>
		/// The cap is the store's shortfall, e.g. desired 100, level 70, promised 20 allows at most
		/// 10; with no shortfall nothing is stored and Promise.InvalidReservation is returned.
		/// </summary>
		public Promise MakeNewPromise(IJobEvaluation worker, double amount)
		{
			if (this.GetPromise(worker, out _)) throw new InvalidOperationException();

			amount = Math.Min(amount, this.AmountDesiredFromOtherStockpiles);

			if (amount > 0)
			{
				var newPromise = new Promise(this, worker, amount);
				this._promises.Add(newPromise.Owner, newPromise);
				this._promisesList.Add(newPromise);
				this.CalculatePromisedAmount();
				return newPromise;
			}

			return Promise.InvalidReservation;
		}

		/// <summary>
		/// Only a valid reservation of this store is accepted, otherwise InvalidOperationException.
		/// It leaves both collections and is invalidated, so anyone still holding it sees Valid as
		/// false.
		/// </summary>
		public void RemoveReservation(Reservation reservation)
		{
			if (reservation.OurStore != this) throw new InvalidOperationException();
			if (!reservation.Valid) throw new InvalidOperationException();

			this._reservations.Remove(reservation.Owner);
			this._reservationsList.Remove(reservation);
			reservation.Invalidate();
			this.CalculateReservedAmount();
		}

		public void RemovePromise(Promise promise)
		{
			if (promise.OurStore != this) throw new InvalidOperationException();
			if (!promise.Valid) throw new InvalidOperationException();

			this._promises.Remove(promise.Owner);
			this._promisesList.Remove(promise);
			promise.Invalidate();
			this.CalculatePromisedAmount();
		}

		/// <summary>
		/// Does nothing if the worker has no valid reservation.
		/// </summary>
		public void RemoveReservation(IJobEvaluation worker)
		{
			if (this.GetReservation(worker, out var reservation)) this.RemoveReservation(reservation);
		}

		public void RemovePromise(IJobEvaluation worker)
		{
			if (this.GetPromise(worker, out var promise)) this.RemovePromise(promise);
		}

		// This one fails silently and just applies max amount of resources
		public void AddToReservation(Reservation reservation, double amount)
		{
			// When nothing is Available the reservation stays unchanged.
			amount = Math.Min(amount, this.Available);
			if (amount <= 0) return;
			reservation.UpdateAmount(reservation.Amount + amount);
			this.CalculateReservedAmount();
		}

		public void AddToPromise(Promise promise, double amount)
		{
			amount = Math.Min(amount, this.AmountDesiredFromOtherStockpiles);
			if (amount <= 0) return;
			promise.UpdateAmount(promise.Amount + amount);
			this.CalculatePromisedAmount();
		}

		// Makes a reservation if the worker has none yet
		public void AddToReservation(IJobEvaluation worker, double amount)
		{
			// The new total goes through MakeOrUpdateReservation, so its cap by Available applies;
			// non-positive amounts are ignored.
			if (amount > 0)
				this.MakeOrUpdateReservation(worker, this.GetAmountReservedByWorker(worker) + amount);
		}

		public void AddToPromise(IJobEvaluation worker, double amount)
		{
			if (amount > 0)
				this.MakeOrUpdatePromise(worker, this.GetAmountPromisedByWorker(worker) + amount);
		}

		// This one fails silently and will just take as much as it can
		public void RemoveFromReservation(Reservation reservation, double amount)
		{
			// Removing at least the whole amount deletes the reservation instead of keeping a zero
			// entry.
			if (amount <= 0) return;

			if (amount >= reservation.Amount)
			{
				this.RemoveReservation(reservation);
			}
			else
			{
				reservation.UpdateAmount(reservation.Amount - amount);
				this.CalculateReservedAmount();
			}
		}

		public void RemoveFromPromise(Promise promise, double amount)
		{
			if (amount <= 0) return;

			if (amount >= promise.Amount)
			{
				this.RemovePromise(promise);
			}
			else
			{
				promise.UpdateAmount(promise.Amount - amount);
				this.CalculatePromisedAmount();
			}
		}

		public void RemoveFromReservation(IJobEvaluation worker, double amount)
		{
			// A total of zero or below removes the reservation; for a worker with none,
			// MakeNewReservation receives a negative amount and stores nothing.
			if (amount > 0)
				this.MakeOrUpdateReservation(worker, this.GetAmountReservedByWorker(worker) - amount);
		}

		public void RemoveFromPromise(IJobEvaluation worker, double amount)
		{
			if (amount > 0)
				this.MakeOrUpdatePromise(worker, this.GetAmountPromisedByWorker(worker) - amount);
		}

		public bool GetReservation(IJobEvaluation worker, out Reservation reservation)
		{
			// An entry that is stored but invalidated counts as absent.
			return this._reservations.TryGetValue(worker, out reservation) && reservation.Valid;
		}

		public bool GetPromise(IJobEvaluation worker, out Promise promise)
		{
			return this._promises.TryGetValue(worker, out promise) && promise.Valid;
		}

		public double GetAmountReservedByWorker(IJobEvaluation worker)
		{
			if (this.GetReservation(worker, out var reservation)) return reservation.Amount;

			return 0;
		}

		public double GetAmountPromisedByWorker(IJobEvaluation worker)
		{
			if (this.GetPromise(worker, out var promise)) return promise.Amount;

			return 0;
		}

		private void CalculateReservedAmount()
		{
			// Summed from the list on every change, so Reserved always matches the list.
			this.Reserved = 0;

			foreach (var reservation in this._reservationsList) this.Reserved += reservation.Amount;
		}

		private void CalculatePromisedAmount()
		{
			this.Promised = 0;

			foreach (var promise in this._promisesList) this.Promised += promise.Amount;
		}

		/// <summary>
		/// capacity and spareAmount come from the owning stockpile's worker. Both loops walk
		/// backwards because removals shrink the list while it is iterated.
		/// </summary>
		public void Update(double capacity, double spareAmount)
		{
			// Update our values from the stockpile
			this.ResourceLevel = spareAmount;
			this.Capacity = capacity;

			// Convert our desired fraction to desired amount
			this.DesiredResourceLevel = this.Capacity * this._desiredFraction;

			// Update reservations
			for (var i = this._reservationsList.Count - 1; i >= 0; i--)
			{
				var reservation = this._reservationsList[i];

				// Reservations whose owner is no longer valid are dropped.
				if (!reservation.Owner.IsValid)
				{
					this.RemoveReservation(reservation);
				}
				else if (reservation.Owner.GetSpareAmount(this.ResourceType) + reservation.Amount >
				         reservation.Owner.GetCargoCapacity(this.ResourceType))
				{
					// If the owner's spare amount plus this reservation exceeds its cargo
					// capacity, the excess is cut, e.g. spare 30, reserved 50, capacity 60 cuts
					// 20.
					this.RemoveFromReservation(reservation,
						reservation.Owner.GetSpareAmount(this.ResourceType) + reservation.Amount -
						reservation.Owner.GetCargoCapacity(this.ResourceType));
				}
			}

			// Update promises
			for (var i = this._promisesList.Count - 1; i >= 0; i--)
			{
				var promise = this._promisesList[i];

				if (!promise.Owner.IsValid)
				{
					this.RemovePromise(promise);
				}
				else if (promise.Amount > promise.Owner.GetCargoCapacity(this.ResourceType))
				{
					this.RemoveFromPromise(promise,
						promise.Amount - promise.Owner.GetCargoCapacity(this.ResourceType));
				}
			}

			// Trims the newest reservation by the shortfall, deleting it when the shortfall covers
			// it, e.g. level 10 and reserved 25 give Available -15, so the last reservation
			// shrinks by 15.
			while (this.Available < Math.Min(0, this.ResourceLevel))
			{
				var reservation = this._reservationsList[this._reservationsList.Count - 1];
				this.RemoveFromReservation(reservation, -this.Available);
			}

			// Trims the newest promise while level plus promised overshoots the desired level,
			// e.g. desired 100, level 80, promised 40 trims 20.
			while (this.ResourceLevel + this.Promised > this.DesiredResourceLevel && this.Promised > 0)
			{
				var promise = this._promisesList[this._promisesList.Count - 1];
				this.RemoveFromPromise(promise,
					Math.Min(this.ResourceLevel + this.Promised - this.DesiredResourceLevel, this.Promised));
			}
		}

		/// <summary>
		/// A reservation is handled first and yields an order from the stockpile's worker to this
		/// worker, a promise yields an order the other way, and the entry is cleared before
		/// Stockpile.Update re-reads levels. With neither, a zero-amount order is returned without
		/// being added to aiExecutionReturn.
		/// </summary>
		public ResourceTransferOrder DoResourceTransfer(Worker worker, AiExecutionReturn aiExecutionReturn)
		{
			if (this.GetReservation(worker, out var reservation))
			{
				var order = new ResourceTransferOrder(this.Stockpile.Worker, worker, reservation.Amount,
					this.ResourceType);
				this.RemoveFromReservation(reservation, order.Amount);
				this.Stockpile.Update();
				aiExecutionReturn.ResourceTransferOrders.Add(order);

				if (order.Amount > 0)
					ExecutionManager.AddDebugText(
						$"Transferred {order.Amount} resources from {order.From.Id} to {order.To.Id} with target capacity {order.To.GetCargoCapacity(this.ResourceType)} at {order.From.CurrentTile}");

				return order;
			}

			if (this.GetPromise(worker, out var promise))
			{
				var order = new ResourceTransferOrder(worker, this.Stockpile.Worker, promise.Amount,
					this.ResourceType);
				this.RemoveFromPromise(promise, order.Amount);
				this.Stockpile.Update();
				aiExecutionReturn.ResourceTransferOrders.Add(order);

				if (order.Amount > 0)
					ExecutionManager.AddDebugText(
						$"Transferred {order.Amount} resources from {order.From.Id} to {order.To.Id} with target capacity {order.To.GetCargoCapacity(this.ResourceType)} at {order.From.CurrentTile}");

				return order;
			}

			return new ResourceTransferOrder(this.Stockpile.Worker, worker, 0, this.ResourceType);
		}

		/// <summary>
		/// Not saved; PostLoadInitiate sets it again after loading.
		/// </summary>
		[JsonIgnore] public Stockpile Stockpile { get; private set; }
		[JsonProperty] public double Capacity { get; private set; } = 0;

		[JsonProperty] public double ResourceLevel { get; private set; } = 0;

		[JsonProperty]
		public double DesiredResourceLevel { get; private set; } = 0;

		[JsonProperty] public double Reserved { get; private set; } = 0;

		[JsonProperty] public double Promised { get; private set; } = 0;

		/// <summary>
		/// Can go negative when reservations exceed the level; Update trims reservations to bring
		/// it back.
		/// </summary>
		[JsonIgnore]
		public double Available => this.ResourceLevel - this.Reserved;

		/// <summary>
		/// Never negative, e.g. desired 100, level 60, promised 25 gives 15.
		/// </summary>
		[JsonIgnore]
		public double AmountDesiredFromOtherStockpiles => Math.Max(0, this.DesiredResourceLevel - this.ResourceLevel - this.Promised);

		/// <summary>
		/// Never negative, e.g. level 90, reserved 10, desired 50 gives 30.
		/// </summary>
		[JsonIgnore]
		public double AmountAvailableForOtherStockpiles => Math.Max(0, this.ResourceLevel - this.Reserved - this.DesiredResourceLevel);


		public ResourceType ResourceType { get; }

		// Fraction of total storage capacity we would like to have
		[JsonProperty] private double _desiredFraction;
		
		// Reservation for another stockpile to get resources
		[JsonIgnore] private Dictionary<IJobEvaluation, Reservation> _reservations = new Dictionary<IJobEvaluation, Reservation>();

		/// <summary>
		/// Saved form of the reservations, and the order Update uses to trim the newest first.
		/// </summary>
		[JsonProperty] private List<Reservation> _reservationsList = new List<Reservation>();

		// Promise to get resources from another stockpile
		[JsonIgnore]	private Dictionary<IJobEvaluation, Promise> _promises = new Dictionary<IJobEvaluation, Promise>();

		/// <summary>
		/// Saved form of the promises; its dictionary is rebuilt from it by PostLoadInitiate.
		/// </summary>
		[JsonProperty]	private List<Promise> _promisesList = new List<Promise>();
	}
}
