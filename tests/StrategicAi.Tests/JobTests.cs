/*
 * Reads one shared example run and looks for the printed lines each job gives: the kinds of order,
 * job names in move lines, and which line comes in an earlier cycle than another. The fixture
 * builds the run once for the whole class, so these tests only read it.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SeltaVel.StrategicAi.Tests
{
    /// <summary>
    /// Each job as the example's run shows it in the orders the game receives.
    /// </summary>
    public class JobTests : IClassFixture<ExampleRun>
    {
        private readonly ExampleRun _run;

        public JobTests(ExampleRun run)
        {
            _run = run;
        }

        [Fact]
        public void TheExampleGivesEveryKindOfOrderAndEveryJobMovesWorkers()
        {
            // FirstCycleWith returns -1 when no cycle has a line starting with the kind, which
            // fails the check.
            foreach (string kind in new[] { "move ", "build ", "transfer ", "supply ", "max speed ", "cancel ", "destroy ", "describe ", "debug " })
                Assert.True(_run.FirstCycleWith(kind) >= 0, kind);
            foreach (string job in new[] { "HarvestJob", "TransportJob", "CaptureJob", "DefendLocationJob", "InterceptJob", "RepairStructuresJob", "RefuelAtStockpileJob", "GetSalvagedJob" })
                Assert.True(_run.Has($"({job}) to "), job);
        }

        [Fact]
        public void TheHarvesterHarvestsTheResourceZone()
        {
            Assert.True(_run.Has("move      Harvester (HarvestJob) to (1200, 0, 100)"));
            Assert.True(_run.Has("describe  Harvester: Harvesting resources"));
        }

        [Fact]
        public void TheTransporterCarriesTheHarvestToTheHq()
        {
            int pickUp = _run.FirstCycleWith("transfer  400 Material from Harvester to Transporter");
            int dropOff = _run.FirstCycleWith("transfer  400 Material from Transporter to Red HQ");
            // The range 0 to dropOff - 1 fails if the pick-up is missing at -1, if the drop-off is
            // missing, or if the pick-up comes no earlier.
            Assert.InRange(pickUp, 0, dropOff - 1);
        }

        [Fact]
        public void NewTanksCaptureTheTileTheEnemyTook()
        {
            Assert.True(_run.Has(": Grouping to capture (2, 0)"));
            Assert.True(_run.Has(": Moving in to capture (2, 0)"));
        }

        [Fact]
        public void TanksDefendTheThreatenedResourceZone()
        {
            Assert.True(_run.Has("(DefendLocationJob) to (1200, 0, 100)"));
            Assert.True(_run.Has(": Defending"));
        }

        [Fact]
        public void TheNearestTankInterceptsTheRaider()
        {
            // The intercept is expected as an exact line in the very first cycle.
            Assert.Contains("move      Tank 1 (InterceptJob) to worker 31", _run.Cycles[0]);
        }

        [Fact]
        public void TheRepairTruckGoesToTheDamagedBunker()
        {
            Assert.True(_run.Has("move      Repair truck (RepairStructuresJob) to worker 17"));
            Assert.True(_run.Has("describe  Repair truck: Repairing structures"));
        }

        [Fact]
        public void TheDryScoutIsToppedUpAtTheHq()
        {
            Assert.Contains("move      Dry scout (RefuelAtStockpileJob) to worker 10", _run.Cycles[0]);
            Assert.Contains("transfer  100 Material from Red HQ to Dry scout", _run.Cycles[0]);
        }

        [Fact]
        public void TheLongIdleScoutIsSalvagedAtTheHq()
        {
            int sent = _run.FirstCycleWith("move      Idle scout (GetSalvagedJob) to worker 10");
            Assert.InRange(sent, 0, _run.FirstCycleWith("destroy   worker 19") - 1);
            // The move comes before the destroy line, and by the end worker 19 is gone from the
            // AI's workers.
            Assert.DoesNotContain(_run.Game.Ai.AllWorkers.Workers, w => w.Id.Id == 19);
        }

        [Fact]
        public void ABuiltWorkerGoesToTheJobItWasBuiltFor()
        {
            string build = _run.Cycles[0].Single(line => line.StartsWith("build "));
            // The first cycle has exactly one build line; the regex takes the new tank's id from
            // it.
            Match match = Regex.Match(build, @"^build     Light tank \(id (\d+)\) by Red HQ for CaptureJob$");
            Assert.True(match.Success, build);
            // In the next cycle that tank, named with its id, moves under the CaptureJob it was
            // built for.
            Assert.Contains(_run.Cycles[1], line => line.StartsWith($"move      Light tank {match.Groups[1].Value} (CaptureJob) to "));
        }
    }
}
