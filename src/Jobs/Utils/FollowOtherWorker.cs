/*
 * Makes one worker trail another by adding a move order toward the target worker's position. An
 * order is added when none has been issued yet, or when the target has moved more than a set
 * distance from where the last order pointed. Following only happens while the target worker is
 * valid and its current tile passes a pluggable tile selector. The selector can accept every tile,
 * one linked tile, or tiles that are unowned or owned by an ally of a team. After deserialization,
 * PostLoadInitiate must be called so the selector can restore the link or team it depends on.
 */
using SeltaVel.Core;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Jobs.Utils
{
	/// <summary>
	/// Issues move orders so that one worker follows another
	/// </summary>
	public class FollowOtherWorker : IValid
	{
		[JsonProperty]
		private Worker _ourWorker;

		[JsonProperty]
		public Worker TargetWorker { get; private set; }

		[JsonProperty]
		public bool IsValid => TargetWorker.IsValid && _tileSelector.TileSelectorFunction(TargetWorker.CurrentTile);

		[JsonProperty]
		private ITileSelector _tileSelector;

		public void PostLoadInitiate(World world, Team team)
		{
			_tileSelector.PostLoadInitiate(world, team);
		}

		[JsonProperty]
		private Vector3d? _lastOrderPosition;

		[JsonProperty]
		private double _maxDistance = 100;

		[System.Obsolete("Json constructor only", true)]
		[JsonConstructor]
		public FollowOtherWorker()
		{
		}


		public FollowOtherWorker(Worker ourWorker, Worker targetWorker) : this(ourWorker, targetWorker, new AllTiles())
		{
		}

		public FollowOtherWorker(Worker ourWorker, Worker targetWorker, ITileSelector tileSelector)
		{
			_ourWorker = ourWorker;
			TargetWorker = targetWorker;
			_tileSelector = tileSelector;
			_lastOrderPosition = null;
		}

		public void Run(AiExecutionReturn executionReturn)
		{
			if (!IsValid)
				return;
			// Example with the default 100: last order at (0,0,0) and target now at (60,80,0)
			// gives distance exactly 100, which is not greater, so no order is added; at (0,101,0)
			// a new order is added.
			if (!_lastOrderPosition.HasValue || Vector3d.Distance(_lastOrderPosition.Value, TargetWorker.Position) > _maxDistance)
			{
				_lastOrderPosition = TargetWorker.Position;
				executionReturn.MoveOrders.Add(new MoveOrder(_ourWorker, TargetWorker.Position, 200, 0));
			}
		}



		public class AllTiles : ITileSelector
		{
			public bool TileSelectorFunction(Tile tile) => true;

			public void PostLoadInitiate(World world, Team team)
			{
			}
		}

		public class OneTile : ITileSelector
		{
			public OneTile(Tile tile)
			{
				Link = new TileLink(tile);
			}

			[JsonProperty]
			public TileLink Link { get; set; }

			/// <summary>
			/// Accepts only the tile the link resolves to, compared with ==; Link.PostLoadInitiate
			/// must have run after loading for that to hold.
			/// </summary>
			public bool TileSelectorFunction(Tile tile) => tile == Link.Tile;

			public void PostLoadInitiate(World world, Team team)
			{
				Link.PostLoadInitiate(world);
			}
		}

		public class AlliedTiles : ITileSelector
		{
			/// <summary>
			/// Not serialized, so after loading it stays null until PostLoadInitiate supplies the
			/// team.
			/// </summary>
			[JsonIgnore]
			public Team Team { get; private set; }

			[System.Obsolete("Json constructor only", true)]
			[JsonConstructor]
			public AlliedTiles()
			{
			}

			public AlliedTiles(Team team)
			{
				Team = team;
			}

			public bool TileSelectorFunction(Tile tile)
			{
				// Unowned tiles (null owner) are accepted along with tiles whose owner is allied
				// to Team.
				return tile.CurrentOwner == null || tile.CurrentOwner.IsAlliedTo(Team);
			}

			public void PostLoadInitiate(World world, Team team)
			{
				Team = team;
			}
		}

		public interface ITileSelector
		{
			bool TileSelectorFunction(Tile tile);

			void PostLoadInitiate(World world, Team team);
		}
	}
}
