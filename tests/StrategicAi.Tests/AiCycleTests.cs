/*
 * Runs the example game through whole AI cycles and checks what the game would see: orders,
 * printed lines, jobs, battle results and the state after a save and load. Each test builds its
 * own world through NewGame, so changes to workers, tiles or relations stay within that test. The
 * profiling switch is static, so that test puts it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SeltaVel.Core.Constants;
using SeltaVel.Core.Id;
using SeltaVel.StrategicAi.Combat;
using SeltaVel.StrategicAi.Example;
using SeltaVel.StrategicAi.Jobs.JobOverrides;
using SeltaVel.StrategicAi.Jobs.JobSkillOverrides;
using SeltaVel.StrategicAi.Orders;
using SeltaVel.StrategicAi.Profiling;
using SeltaVel.StrategicAi.Teams;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Xunit;

namespace SeltaVel.StrategicAi.Tests
{
    /// <summary>
    /// The cycle as the game drives it: loading, running, move orders, building, relations,
    /// combat, saving and profiling, each on a fresh example world.
    /// </summary>
    public class AiCycleTests
    {
        private static ExampleGame NewGame()
        {
            var game = new ExampleGame();
            game.Build();
            return game;
        }

        [Fact]
        public void LoadingRefusesATeamWorkerThatIsNotAmongAllWorkers()
        {
            ExampleGame game = NewGame();
            // The stray worker is on Red's team list only, so the save and load round trip has to
            // reject it. Assert.Throws matches the exact type, so a subclass of SystemException
            // would fail here.
            game.Red.Workers.AddWorker(new Worker(new ObjectId(99), game.Red) { Name = "Stray" });
            Exception error = Assert.Throws<SystemException>(() => game.Load(game.Save()));
            Assert.Contains("not in the list of all workers", error.Message);
        }

        [Fact]
        public void ACycleReturnsItsOrdersOrTheExceptionThatStoppedIt()
        {
            ExampleGame game = NewGame();
            game.Ai.StartExecuting();
            // IsFinished is polled before the result is read, so the test holds whether or not the
            // cycle runs on another thread.
            SpinWait.SpinUntil(() => game.Ai.IsFinished);
            // TryGetExecutionReturn hands out the orders through its out parameter and returns the
            // exception that stopped the cycle, null on success.
            Assert.Null(game.Ai.TryGetExecutionReturn(out AiExecutionReturn orders));
            Assert.NotEmpty(orders.WorkerDescriptions);

            // With no relations the next cycle is expected to fail: no orders, and an error
            // message naming NullReferenceException.
            game.Ai.Teams.SetTeamRelationships(null);
            game.Ai.StartExecuting();
            SpinWait.SpinUntil(() => game.Ai.IsFinished);
            Exception error = game.Ai.TryGetExecutionReturn(out orders);
            Assert.Null(orders);
            Assert.Contains(nameof(NullReferenceException), error.Message);
        }

        [Fact]
        public void MoveOrdersAreNotRepeatedWhileTheyStandAsWaypoints()
        {
            ExampleGame game = NewGame();
            Worker harvester = ExampleRun.Worker(game, "Harvester");
            // With applyOrders false the orders are returned but not carried out, so the harvester
            // stays put and every cycle here plans from the same spot.
            List<MoveOrder> first = game.RunCycle(false).MoveOrders.Where(o => o.Worker == harvester).ToList();
            Assert.NotEmpty(first);
            foreach (MoveOrder order in first)
                harvester.MovementModule.CurrentWaypoints.Add(new Waypoint { Id = order.Id, Position = order.Position });

            // Only the path's next stretch is ordered, never again what stands as a waypoint.
            Assert.DoesNotContain(game.RunCycle(false).MoveOrders, o => o.Worker == harvester && first.Any(f => f.Position.Equals(o.Position)));

            // With the waypoints gone and nothing moved, the first ordered position is expected
            // again.
            harvester.MovementModule.CurrentWaypoints.Clear();
            Assert.Equal(first[0].Position, game.RunCycle(false).MoveOrders.First(o => o.Worker == harvester).Position);
            Assert.NotEqual(game.World.GetTile(1, 0).GetSourceIdentifier(), game.World.GetTile(0, 1).GetSourceIdentifier());
        }

        [Fact]
        public void ABuilderThatCannotAffordTheItemCoolsDownInstead()
        {
            ExampleGame game = NewGame();
            // 50 material is below the cost of 200 that the expected describe line reports.
            ExampleRun.Worker(game, "Red HQ").Material = 50;
            string[] lines = ExampleRun.RunCycle(game);
            Assert.DoesNotContain(lines, line => line.StartsWith("build "));
            Assert.Contains(lines, line => line.StartsWith("describe  Red HQ: Wanted to build Light tank") && line.Contains("couldn't afford it (cost m: 200, available: m: 0)"));
            Assert.True(game.Red.BuilderUnits.Single().IsCoolingDown());
        }

        [Fact]
        public void TeamsFightOnlyThoseTheyAreAtWarWith()
        {
            ExampleGame game = NewGame();
            // Setting Allied one way is enough, because GetRelation gives one shared object for
            // either order of ids, as the next assertion shows.
            var relations = new AllTeamRelations();
            relations.GetRelation(ExampleGame.BlueId, ExampleGame.RedId).Allied = true;
            game.Ai.Teams.SetTeamRelationships(relations);
            Assert.Same(relations.GetRelation(ExampleGame.RedId, ExampleGame.BlueId), relations.GetRelation(ExampleGame.BlueId, ExampleGame.RedId));
            Assert.True(game.Red.IsAlliedTo(game.Red) && game.Red.IsAlliedTo(game.Blue) && !game.Red.IsAtWarWith(game.Blue));

            string[] lines = ExampleRun.RunCycle(game);
            // Without an enemy no intercept or defend job is handed out, while harvesting goes on.
            Assert.DoesNotContain(lines, line => line.Contains("(InterceptJob)") || line.Contains("(DefendLocationJob)"));
            Assert.Contains(lines, line => line.Contains("(HarvestJob)"));
        }

        [Fact]
        public void TheStrongerSideWinsTheSimulatedBattle()
        {
            ExampleGame game = NewGame();
            // Red's side is its workers named Tank; Blue's side is every Blue worker with at least
            // one combat force.
            List<ICombatWorker> redTanks = game.Red.Workers.Where(w => w.Name.StartsWith("Tank")).Cast<ICombatWorker>().ToList();
            List<ICombatWorker> blueTanks = game.Blue.Workers.Where(w => w.CombatForces.Count > 0).Cast<ICombatWorker>().ToList();

            CombatSimulation.BattleResult strong = game.Ai.CombatSimulation.GetBattleResult(redTanks, blueTanks);
            Assert.Equal(0, strong.DefendersHealthLeft);
            // The full Red force wipes out the defenders but takes losses, keeping between 1 and
            // 299 health.
            Assert.InRange(strong.AttackersHealthLeft, 1, 299);

            CombatSimulation.BattleResult weak = game.Ai.CombatSimulation.GetBattleResult(redTanks.Take(1).ToList(), blueTanks);
            Assert.Equal(0, weak.AttackersHealthLeft);
            Assert.True(weak.DefendersHealthLeft > 0);

            // Force ids 1013 + 1014 add up to this one's id, and the cache must still tell them apart.
            var heavy = new Worker(new ObjectId(40), game.Red) { TravelModes = TravelModes.Land, CombatForces = { new CombatForce { Id = new ObjectId(2027), Health = 1000, MaxHealth = 1000, VsSlowAndLow = 2, IsSlowAndLow = 1 } } };
            // The two-tank battle is asked for first, so its result is already cached when the
            // heavy worker's battle is looked up.
            game.Ai.CombatSimulation.GetBattleResult(redTanks.Take(2).ToList(), blueTanks);
            Assert.True(game.Ai.CombatSimulation.GetBattleResult(new List<ICombatWorker> { heavy }, blueTanks).AttackersHealthLeft > 600);

            // Even with OurDamageModifier at 10, Tank 1 alone against all of Blue is expected to
            // end with no effective health.
            var skill = new BattleSkill(game.Ai.CombatSimulation, BattleSkill.BattleType.Attack) { OurDamageModifier = 10 };
            skill.SetEnemyWorkers(blueTanks.Cast<Worker>());
            skill.AddSkillFromWorker(ExampleRun.Worker(game, "Tank 1"));
            Assert.Equal(0, skill.EffectiveHealthLeft);
        }

        [Fact]
        public void ATargetNeedsAnAttackerThatTravelsTheWayItCanBeReached()
        {
            ExampleGame game = NewGame();
            Worker raider = ExampleRun.Worker(game, "Blue raider");
            Worker tank = ExampleRun.Worker(game, "Tank 1");
            raider.UpdateAttackableState(100, true, true);
            Assert.True(raider.IsAttackableByWorker(tank));

            raider.UpdateAttackableState(200, true, false);
            Assert.False(raider.IsAttackableByWorker(tank));
            // Both flags back on at 700 is not yet enough; the raider is expected to be attackable
            // again only at 800.
            raider.UpdateAttackableState(700, true, true);
            Assert.False(raider.IsAttackableByWorker(tank));
            raider.UpdateAttackableState(800, true, true);
            Assert.True(raider.IsAttackableByWorker(tank));
        }

        [Fact]
        public void ATerritoryGetsOneCaptureJobAtATime()
        {
            ExampleGame game = NewGame();
            game.World.GetTile(1, 1).SetOwner(game.Red);
            game.World.GetTile(2, 1).SetOwner(game.Red);
            ExampleRun.RunCycle(game);
            // Two more Red tiles still yield only one capture job after a cycle.
            Assert.Single(game.Red.Jobs.GetJobs<CaptureJob>());
        }

        [Fact]
        public void ASavedAiLoadsBackAndGoesOn()
        {
            ExampleGame game = NewGame();
            ExampleRun.RunCycle(game);
            ExampleRun.RunCycle(game);
            // Each worker id maps to its position and current job type, the snapshot compared
            // after the load.
            Dictionary<int, string> before = game.Ai.AllWorkers.Workers.ToDictionary(w => w.Id.Id, w => $"{w.Position} {w.CurrentJob?.GetType().Name}");

            game.Load(game.Save());

            // The loaded AI reports the running game's version as the one the save was made with.
            Assert.Equal(Get.Game.GetAsVersionObject(), game.Ai.SavedVersion);
            Assert.Equal(before, game.Ai.AllWorkers.Workers.ToDictionary(w => w.Id.Id, w => $"{w.Position} {w.CurrentJob?.GetType().Name}"));
            Assert.True(game.Ai.AllBuilders.GetBuilder(new ObjectId(10), out _));
            Assert.True(game.Red.IsAtWarWith(game.Blue) && game.Red.IsAlliedTo(game.Red));
            ExampleRun.RunCycle(game);
            Assert.IsType<HarvestJob>(ExampleRun.Worker(game, "Harvester").CurrentJob);
        }

        [Fact]
        public void JobAssessmentsAreProfiledOnlyWhenSwitchedOn()
        {
            ExampleGame game = NewGame();
            JobAssessmentProfiler profiler = AllJobAssessmentProfiling.Instance.GetProfiler(typeof(HarvestJob));
            // The profiler is reached through a shared instance and its counters add up across
            // tests, so the check compares with this starting count, not with zero.
            long before = profiler.SkillIterations + profiler.RequirementsIterations;
            ExampleRun.RunCycle(game);
            Assert.Equal(before, profiler.SkillIterations + profiler.RequirementsIterations);

            AllJobAssessmentProfiling.Instance.DoProfiling = true;
            try
            {
                ExampleRun.RunCycle(game);
            }
            finally
            {
                // Switched off in finally, so a failing cycle cannot leave profiling on for later
                // tests.
                AllJobAssessmentProfiling.Instance.DoProfiling = false;
            }
            Assert.True(profiler.SkillIterations > 0 && profiler.RequirementsIterations > 0);
            Assert.True(profiler.TotalTicks > 0);
        }
    }
}
