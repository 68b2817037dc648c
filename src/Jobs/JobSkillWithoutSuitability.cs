/*
 * Tracks how much skill a job needs and how much its assigned workers supply, split into four
 * movement modes (any, water, land, water-and-land). Each worker's contribution is kept per worker
 * id so that it can be removed or replayed later. After any change to needed or achieved skill,
 * SetUsefulSkillLevelAchieved recomputes how much of the achieved skill actually fills a need.
 * AssessSkillLevelNew uses this by adding a worker, reading the gain, then removing the worker
 * again, so it leaves the totals as they were.
 */
using System;
using System.Collections.Generic;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;
namespace SeltaVel.StrategicAi.Jobs
{
	public class JobSkillWithoutSuitability
	{
		/// <summary>
		/// One worker's contribution and its mode flags, kept so that removal subtracts exactly
		/// what was added.
		/// </summary>
		private struct SkillWithMode
		{
			public float Amount;

			public bool Land;

			public bool Water;
		}

		/// <summary>
		/// Keyed by the worker's numeric id, which is why the same worker cannot be added twice
		/// before it is removed.
		/// </summary>
		[JsonProperty]
		private Dictionary<int, SkillWithMode> _skillAddedByWorkers = new Dictionary<int, SkillWithMode>();

		public virtual string Name => "";

		[JsonProperty]
		public float SkillLevelNeededAny { get; set; }

		[JsonProperty]
		public float SkillLevelNeededWater { get; set; }

		[JsonProperty]
		public float SkillLevelNeededLand { get; set; }

		[JsonProperty]
		public float SkillLevelNeededWaterAndLand { get; set; }

		[JsonIgnore]
		public float SkillLevelNeededTotal => SkillLevelNeededAny + SkillLevelNeededWater + SkillLevelNeededLand + SkillLevelNeededWaterAndLand;

		[JsonProperty]
		public float SkillLevelAchievedAny { get; set; }

		[JsonProperty]
		public float SkillLevelAchievedWater { get; set; }

		[JsonProperty]
		public float SkillLevelAchievedLand { get; set; }

		[JsonProperty]
		public float SkillLevelAchievedWaterAndLand { get; set; }

		[JsonProperty]
		public float UsefulSkillLevelAchievedTotal { get; private set; }

		[JsonIgnore]
		public float SkillLevelStillRequiredTotal => SkillLevelNeededTotal - UsefulSkillLevelAchievedTotal;

		[JsonIgnore]
		public float FractionalAchievementOfSkill
		{
			get
			{
				// With nothing needed the job counts as fully achieved, which also avoids dividing
				// by zero.
				if (SkillLevelNeededTotal <= 0f)
				{
					return 1f;
				}
				return UsefulSkillLevelAchievedTotal / SkillLevelNeededTotal;
			}
		}

		/// <summary>
		/// Matches achieved skill to needs greedily and keeps only the matched part. Each mode
		/// first fills its own need, and any leftover fills the 'any' need. Water-and-land skill
		/// then fills its own need, leftover water, leftover land and finally leftover any need.
		/// Example: needed Any=5 and Land=2, achieved Any=1 and Land=4: any matches 1 (need 4
		/// left); land matches 2 and its remaining 2 fill any, so the total is 5.
		/// </summary>
		public void SetUsefulSkillLevelAchieved()
		{
			float total = 0f;
			float neededAny = SkillLevelNeededAny;
			float anyMatch = Math.Min(neededAny, SkillLevelAchievedAny);
			total += anyMatch;
			neededAny -= anyMatch;
			float neededLand = SkillLevelNeededLand;
			float achievedLand = SkillLevelAchievedLand;
			float landMatch = Math.Min(neededLand, achievedLand);
			total += landMatch;
			neededLand -= landMatch;
			achievedLand -= landMatch;
			landMatch = Math.Min(neededAny, achievedLand);
			total += landMatch;
			neededAny -= landMatch;
			achievedLand -= landMatch;
			float neededWater = SkillLevelNeededWater;
			float achievedWater = SkillLevelAchievedWater;
			float waterMatch = Math.Min(neededWater, achievedWater);
			total += waterMatch;
			neededWater -= waterMatch;
			achievedWater -= waterMatch;
			waterMatch = Math.Min(neededAny, achievedWater);
			total += waterMatch;
			neededAny -= waterMatch;
			achievedWater -= waterMatch;
			// This step runs last, so dual-mode skill only covers needs that single-mode skill has
			// left open.
			float neededWaterAndLand = SkillLevelNeededWaterAndLand;
			float achievedWaterAndLand = SkillLevelAchievedWaterAndLand;
			float waterAndLandMatch = Math.Min(neededWaterAndLand, achievedWaterAndLand);
			total += waterAndLandMatch;
			achievedWaterAndLand -= waterAndLandMatch;
			waterAndLandMatch = Math.Min(neededWater, achievedWaterAndLand);
			total += waterAndLandMatch;
			achievedWaterAndLand -= waterAndLandMatch;
			waterAndLandMatch = Math.Min(neededLand, achievedWaterAndLand);
			total += waterAndLandMatch;
			achievedWaterAndLand -= waterAndLandMatch;
			waterAndLandMatch = Math.Min(neededAny, achievedWaterAndLand);
			total += waterAndLandMatch;
			achievedWaterAndLand -= waterAndLandMatch;
			UsefulSkillLevelAchievedTotal = total;
		}

		/// <summary>
		/// The flags map to buckets as follows: both true goes to Any, water only to Water, land
		/// only to Land, and both false to WaterAndLand. Pass recalculateUsefulSkill false when
		/// adding several needs in a row, then recalculate once.
		/// </summary>
		public void AddNeededSkill(float amount, bool canBeWater, bool canBeLand, bool recalculateUsefulSkill = true)
		{
			if (canBeWater)
			{
				if (canBeLand)
				{
					SkillLevelNeededAny += amount;
				}
				else
				{
					SkillLevelNeededWater += amount;
				}
			}
			else if (canBeLand)
			{
				SkillLevelNeededLand += amount;
			}
			else
			{
				SkillLevelNeededWaterAndLand += amount;
			}
			if (recalculateUsefulSkill)
			{
				SetUsefulSkillLevelAchieved();
			}
		}

		public void ResetSkillNeeded()
		{
			SkillLevelNeededAny = 0f;
			SkillLevelNeededWater = 0f;
			SkillLevelNeededLand = 0f;
			SkillLevelNeededWaterAndLand = 0f;
			SetUsefulSkillLevelAchieved();
		}

		public void AddSkillFromWorker(IJobEvaluation worker, float suitability)
		{
			SkillWithMode skillWithMode = new SkillWithMode
			{
				Amount = suitability,
				Land = worker.Landborne,
				Water = worker.Waterborne
			};
			// Dictionary.Add throws if this worker id is already recorded.
			_skillAddedByWorkers.Add(worker.Id.Id, skillWithMode);
			AddSkillFromWorker(skillWithMode, setUsefulSkill: true);
		}

		private void AddSkillFromWorker(SkillWithMode skillWithMode, bool setUsefulSkill)
		{
			if (skillWithMode.Land && skillWithMode.Water)
			{
				SkillLevelAchievedWaterAndLand += skillWithMode.Amount;
			}
			else if (skillWithMode.Land)
			{
				SkillLevelAchievedLand += skillWithMode.Amount;
			}
			else if (skillWithMode.Water)
			{
				SkillLevelAchievedWater += skillWithMode.Amount;
			}
			else
			{
				SkillLevelAchievedAny += skillWithMode.Amount;
			}
			if (setUsefulSkill)
			{
				SetUsefulSkillLevelAchieved();
			}
		}

		public void RemoveSkillFromWorker(IJobEvaluation worker)
		{
			// Throws KeyNotFoundException if the worker was never added.
			SkillWithMode skillWithMode = _skillAddedByWorkers[worker.Id.Id];
			_skillAddedByWorkers.Remove(worker.Id.Id);
			if (skillWithMode.Land && skillWithMode.Water)
			{
				SkillLevelAchievedWaterAndLand -= skillWithMode.Amount;
			}
			else if (skillWithMode.Land)
			{
				SkillLevelAchievedLand -= skillWithMode.Amount;
			}
			else if (skillWithMode.Water)
			{
				SkillLevelAchievedWater -= skillWithMode.Amount;
			}
			else
			{
				SkillLevelAchievedAny -= skillWithMode.Amount;
			}
			SetUsefulSkillLevelAchieved();
		}

		/// <summary>
		/// Returns the worker's marginal useful skill relative to the skill still required once the
		/// worker has been removed again. AddSkillFromWorker throws if the worker is already
		/// assigned.
		/// </summary>
		public float AssessSkillLevelNew(IJobEvaluation worker, float suitability)
		{
			float skillBefore = UsefulSkillLevelAchievedTotal;
			AddSkillFromWorker(worker, suitability);
			float skillAfter = UsefulSkillLevelAchievedTotal;
			RemoveSkillFromWorker(worker);
			float n = skillAfter - skillBefore;
			return NoverD(n, SkillLevelStillRequiredTotal);
		}

		/// <summary>
		/// Returns 0 when nothing is required. A ratio above 1 is folded to its inverse, so
		/// overshooting is penalised as much as falling short. Example: n=6 and d=3 give 2, which
		/// is returned as 0.5; n=3 and d=6 give 0.5 directly.
		/// </summary>
		protected float NoverD(float n, float d)
		{
			if (d <= 0f)
			{
				return 0f;
			}
			float ratio = n / d;
			if (ratio > 1f)
			{
				ratio = 1f / ratio;
			}
			return ratio;
		}

		/// <summary>
		/// Rebuilds the four achieved totals from the stored per-worker records, skipping the
		/// per-worker recalculation and doing it only once at the end.
		/// </summary>
		public void RecalculateTotalSkillLevelAchieved()
		{
			SkillLevelAchievedAny = 0f;
			SkillLevelAchievedWater = 0f;
			SkillLevelAchievedLand = 0f;
			SkillLevelAchievedWaterAndLand = 0f;
			foreach (SkillWithMode skillWithMode in _skillAddedByWorkers.Values)
			{
				AddSkillFromWorker(skillWithMode, setUsefulSkill: false);
			}
			SetUsefulSkillLevelAchieved();
		}
	}
}
