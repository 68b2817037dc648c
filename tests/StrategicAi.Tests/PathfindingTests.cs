/*
 * Runs path searches on the example world with the harvester as traveller and checks the result's
 * length, cost, steps, sections and crossed tiles. Every search reuses the world's one path
 * finder, set up anew each time; some tests first hand tiles to Blue or Red so tile costs and
 * blocked ground come into play.
 */
using System;
using System.Linq;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Example;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Xunit;

namespace SeltaVel.StrategicAi.Tests
{
    /// <summary>
    /// Path searches over the example's land grid of 500 m sections, as jobs run them for a worker.
    /// </summary>
    public class PathfindingTests
    {
        /// <summary>
        /// One diagonal step between 500 m sections, about 707.1.
        /// </summary>
        private static readonly double Diagonal = Math.Sqrt(2) * 500;

        private readonly ExampleGame _game = new ExampleGame();

        /// <summary>
        /// xUnit makes a new instance per test, so tile changes do not carry over between tests.
        /// </summary>
        public PathfindingTests()
        {
            _game.Build();
        }

        /// <summary>
        /// SetupPathFinder must come before Run; with a null tileCost the tests expect cost to
        /// equal length.
        /// </summary>
        private WorldPathFinder.PathFindReturn FindPath(Vector3d start, Vector3d end, ITileCostCalc tileCost = null)
        {
            var result = new WorldPathFinder.PathFindReturn();
            _game.World.Pathfinder.SetupPathFinder(start, end, ExampleRun.Worker(_game, "Harvester"), tileCost);
            _game.World.Pathfinder.Run(result);
            return result;
        }

        /// <summary>
        /// Gives the middle column of tiles, (1, 0) and, when asked, (1, 1), to Blue, and (2, 0) to
        /// Red.
        /// </summary>
        private void WallOffWithBlueTiles(bool wholeColumn)
        {
            _game.World.GetTile(1, 0).SetOwner(_game.Blue);
            if (wholeColumn)
                _game.World.GetTile(1, 1).SetOwner(_game.Blue);
            _game.World.GetTile(2, 0).SetOwner(_game.Red);
        }

        [Fact]
        public void TheShortestRouteIsFoundWithItsLegsAndTiles()
        {
            // From section (1, 0) to (4, 2) is 3 along x and 2 along y: two diagonal steps and one
            // straight, 2 × 707.1 + 500 ≈ 1914.2.
            WorldPathFinder.PathFindReturn path = FindPath(new Vector3d(250, 0, -250), new Vector3d(1750, 0, 750));

            Assert.True(path.IsValid && path.Success);
            Assert.Equal(4, path.Steps);
            Assert.Equal(new Vector2i(1, 0), path.Sections[0].Index);
            Assert.Equal(new Vector2i(4, 2), path.Sections[3].Index);
            for (int i = 1; i < path.Steps; i++)
                Assert.Equal(1, Math.Max(Math.Abs(path.Sections[i].IndexX - path.Sections[i - 1].IndexX), Math.Abs(path.Sections[i].IndexY - path.Sections[i - 1].IndexY)));
            Assert.Equal(2 * Diagonal + 500, path.TotalLength, 6);
            Assert.Equal(path.TotalLength, path.TotalCost, 6);
            Assert.Equal(path.TotalLength, path.Distances.Sum(), 6);
            Assert.Equal(new Vector2i(0, 0), path.IntersectedTiles[0].Tile);
            Assert.Equal(path.TotalLength, path.IntersectedTiles.Sum(t => t.Distance), 6);
        }

        [Fact]
        public void TileCostsTurnTheRouteAwayFromEnemyGround()
        {
            WallOffWithBlueTiles(false);
            Vector3d start = new Vector3d(250, 0, 250), end = new Vector3d(1750, 0, 250);
            // Without costs the route is the straight 1500 m line.
            Assert.Equal(1500, FindPath(start, end).TotalLength, 6);

            // Red's no-enemy costs keep the route off Blue's tile (1, 0), so it is longer than
            // 1500.
            WorldPathFinder.PathFindReturn detour = FindPath(start, end, _game.Red.AsNoEnemyTilesPreferOwnTiles);
            Assert.True(detour.Success);
            Assert.DoesNotContain(detour.Sections, s => s.Tile.Index == new Vector2i(1, 0));
            Assert.True(detour.TotalLength > 1500);

            WorldPathFinder.PathFindReturn costly = FindPath(start, end, _game.Red.AsPreferAlliedTiles);
            Assert.True(costly.TotalCost > costly.TotalLength + 1000);

            // A search without costs after one with them charges no tile, the goal's included.
            WorldPathFinder.PathFindReturn free = FindPath(start, new Vector3d(1250, 0, 300));
            Assert.Equal(free.TotalLength, free.TotalCost, 6);
        }

        [Fact]
        public void ATargetBehindEnemyGroundCannotBeReached()
        {
            WallOffWithBlueTiles(true);
            WorldPathFinder.PathFindReturn path = FindPath(new Vector3d(250, 0, 250), new Vector3d(1750, 0, 250), _game.Red.AsNoEnemyTilesPreferOwnTiles);
            // With the whole column Blue the search completes, so IsValid holds, yet finds no
            // route.
            Assert.True(path.IsValid);
            Assert.False(path.Success);
        }
    }
}
