/*
 * Keeps each worker's keyed permanent descriptions and its timed temporary descriptions up to
 * date. Whenever a worker's visible text changes, it queues a DescriptionStringOrder holding the
 * full combined text. Clear should run at the start of each cycle: it empties the queue and takes
 * the time that AddTemporary and RemoveExpiredDescriptions measure against. Callers read the
 * queued orders by enumerating the manager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
namespace SeltaVel.StrategicAi.Orders
{
	public class WorkerDescriptionManager : IEnumerable<DescriptionStringOrder>, IEnumerable
	{
		public List<DescriptionStringOrder> DescriptionStringOrders { get; } = new List<DescriptionStringOrder>();

		private StringBuilder _stringBuilder = new StringBuilder();

		/// <summary>
		/// Snapshot taken at Clear, so every expiry in one cycle uses the same clock.
		/// </summary>
		private float _currentTime;

		public void Clear()
		{
			_currentTime = ExecutionManager.CurrentTime;
			DescriptionStringOrders.Clear();
		}

		public void Add(Worker worker, object key, string newDescription)
		{
			// Null or empty text removes the entry for this key rather than storing a blank line.
			if (newDescription == null || newDescription.Length == 0)
			{
				Remove(worker, key);
				return;
			}
			// Queues an order only when the text for this key is new or different, so repeating
			// the same text creates no order.
			if (!worker.Descriptions.TryGetValue(key, out var currentDescription) || currentDescription != newDescription)
			{
				worker.Descriptions[key] = newDescription;
				CreateDescriptionOrder(worker);
			}
		}

		public void Remove(Worker worker, object key)
		{
			if (worker.Descriptions.ContainsKey(key))
			{
				worker.Descriptions.Remove(key);
				CreateDescriptionOrder(worker);
			}
		}

		/// <summary>
		/// Expiry times can only be extended, never shortened. Extending the time of an existing
		/// text queues no order because the visible text does not change.
		/// </summary>
		public void AddTemporary(Worker worker, string newDescription, float duration)
		{
			if (newDescription != null && newDescription.Length != 0)
			{
				float expiryTime = _currentTime + duration;
				if (worker.TemporaryDescriptions.TryGetValue(newDescription, out var currentExpiryTime))
				{
					if (currentExpiryTime < expiryTime)
					{
						worker.TemporaryDescriptions[newDescription] = expiryTime;
					}
				}
				else
				{
					worker.TemporaryDescriptions[newDescription] = expiryTime;
					CreateDescriptionOrder(worker);
				}
			}
		}

		/// <summary>
		/// Joins all permanent descriptions and then all temporary ones with newlines, using a
		/// single reused StringBuilder. Several changes to one worker in the same cycle queue
		/// several orders, and the last one holds the current text.
		/// </summary>
		private void CreateDescriptionOrder(Worker worker)
		{
			_stringBuilder.Clear();
			foreach (string value in worker.Descriptions.Values)
			{
				if (_stringBuilder.Length == 0)
				{
					_stringBuilder.Append(value);
					continue;
				}
				_stringBuilder.Append('\n');
				_stringBuilder.Append(value);
			}
			foreach (string key in worker.TemporaryDescriptions.Keys)
			{
				if (_stringBuilder.Length == 0)
				{
					_stringBuilder.Append(key);
					continue;
				}
				_stringBuilder.Append('\n');
				_stringBuilder.Append(key);
			}
			DescriptionStringOrders.Add(new DescriptionStringOrder(worker, _stringBuilder.ToString()));
		}

		public IEnumerator<DescriptionStringOrder> GetEnumerator()
		{
			return DescriptionStringOrders.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return DescriptionStringOrders.GetEnumerator();
		}

		public void RemoveExpiredDescriptions(IEnumerable<Worker> workers)
		{
			foreach (Worker worker in workers)
			{
				RemoveExpiredDescriptions(worker);
			}
		}

		/// <summary>
		/// Expired keys are collected first because removing entries while enumerating the
		/// dictionary would throw. An entry stays while its expiry equals the current time, and an
		/// order is queued only when something was removed.
		/// </summary>
		public void RemoveExpiredDescriptions(Worker worker)
		{
			List<string> expiredKeys = null;
			foreach (KeyValuePair<string, float> temporaryDescription in worker.TemporaryDescriptions)
			{
				if (temporaryDescription.Value < _currentTime)
				{
					if (expiredKeys == null)
					{
						expiredKeys = new List<string>();
					}
					expiredKeys.Add(temporaryDescription.Key);
				}
			}
			if (expiredKeys != null)
			{
				foreach (string expiredKey in expiredKeys)
				{
					worker.TemporaryDescriptions.Remove(expiredKey);
				}
				CreateDescriptionOrder(worker);
			}
		}
	}
}
