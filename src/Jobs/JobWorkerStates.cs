/*
 * Holds a per-worker state value of an arbitrary enum-like type for one job, together with
 * optional description text for each state. When a worker's state changes, the matching text is
 * pushed into the execution return's WorkerDescriptions, and this object serves as the key. New
 * workers start in the default state given to the constructor.
 */
using System.Collections.Generic;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;
namespace SeltaVel.StrategicAi.Jobs
{
	public class JobWorkerStates<TEnum>
	{
		[JsonProperty]
		private TEnum _defaultState;

		[JsonProperty]
		private Dictionary<int, TEnum> _workerStates = new Dictionary<int, TEnum>();

		[JsonIgnore]
		private Dictionary<TEnum, string> _descriptionStrings = new Dictionary<TEnum, string>();

		/// <summary>
		/// The generic TEnum cannot be compared with ==, so equality goes through the default
		/// comparer.
		/// </summary>
		[JsonIgnore]
		private EqualityComparer<TEnum> _comparer = EqualityComparer<TEnum>.Default;

		public JobWorkerStates(TEnum defaultState)
		{
			_defaultState = defaultState;
		}

		public void SetStateDescription(TEnum state, string description)
		{
			_descriptionStrings[state] = description;
		}

		public void AddWorker(Worker worker, AiExecutionReturn executionReturn)
		{
			SetWorkerState(worker, _defaultState, executionReturn);
		}

		public void RemoveWorker(Worker worker, AiExecutionReturn executionReturn)
		{
			// The dictionary is keyed by int, so the Worker converts implicitly to its id here and
			// in the other lookups.
			_workerStates.Remove(worker);
			executionReturn.WorkerDescriptions.Remove(worker, this);
		}

		/// <summary>
		/// Returns true and updates the description only when the worker is new or its state
		/// actually changes. An explicit description takes precedence over the one registered for
		/// the state, and when neither exists the worker's existing text is left alone.
		/// </summary>
		public bool SetWorkerState(Worker worker, TEnum newState, AiExecutionReturn executionReturn, string description = null)
		{
			if (!_workerStates.TryGetValue(worker, out var currentState) || !_comparer.Equals(newState, currentState))
			{
				_workerStates[worker] = newState;
				if (description != null || _descriptionStrings.TryGetValue(newState, out description))
				{
					SetDescription(worker, executionReturn, description);
				}
				return true;
			}
			return false;
		}

		public void SetDescription(Worker worker, AiExecutionReturn executionReturn, string description)
		{
			executionReturn.WorkerDescriptions.Add(worker, this, description);
		}

		/// <summary>
		/// Throws if the worker has no recorded state; use TryGetState when the worker may be
		/// absent.
		/// </summary>
		public TEnum GetState(Worker worker)
		{
			return _workerStates[worker];
		}

		public bool TryGetState(Worker worker, out TEnum state)
		{
			return _workerStates.TryGetValue(worker, out state);
		}
	}
}
