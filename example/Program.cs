/*
 * Runs the example end to end: it builds the game, runs eight AI cycles and prints each one's
 * orders, saves the AI to JSON, loads it into a new ExecutionManager, then runs and prints one
 * more cycle. RunCycle has already applied the orders when Print reads them.
 */
using System;
using System.IO;
using SeltaVel.StrategicAi.Orders;

namespace SeltaVel.StrategicAi.Example
{
    /// <summary>
    /// Runs a few cycles, saves, loads into a new ExecutionManager and runs one more cycle,
    /// printing every order.
    /// </summary>
    public static class Program
    {
        public const int CyclesBeforeSave = 8;

        public static int Main()
        {
            var game = new ExampleGame();
            game.Build();
            try
            {
                // Each cycle adds 150 to the world time, which starts at 0, so the first printed
                // cycle shows time 150 and the eighth shows 1200.
                for (int i = 0; i < CyclesBeforeSave; i++)
                    Print(Console.Out, game, game.RunCycle());

                string json = game.Save();
                Console.WriteLine($"== Saved: {json.Length} characters; loading into a new ExecutionManager ==");
                // Load swaps in the loaded AI and its teams but keeps the Cycle counter. The next
                // cycle therefore prints as cycle 9, with the time continuing from the saved
                // world.
                game.Load(json);
                Print(Console.Out, game, game.RunCycle());
            }
            catch (InvalidOperationException e) when (e.InnerException != null)
            {
                Console.WriteLine(e.Message + ":");
                Console.WriteLine(e.InnerException.Message);
                return 1;
            }
            return 0;
        }

        public static void Print(TextWriter output, ExampleGame game, AiExecutionReturn orders)
        {
            output.WriteLine($"== Cycle {game.Cycle}, time {game.World.Time} ==");
            foreach (var order in orders.MoveOrders)
            {
                // A MoveToFleet order is printed by its target worker's id, since its position is
                // only taken from that worker when the order is applied.
                string target = order.OrderType == MoveOrderType.MoveToFleet ? $"worker {order.TargetFleetId}" : order.Position.ToString();
                output.WriteLine($"move      {order.Worker} ({order.Worker.CurrentJob?.GetType().Name ?? "no job"}) to {target}");
            }
            for (int i = 0; i < orders.BuildingOrders.Count; i++)
            {
                BuildOrder order = orders.BuildingOrders[i];
                output.WriteLine($"build     {order.ItemToBuild.Name} (id {order.Id}) by {order.BuilderUnit.Worker} for {order.Job.GetType().Name}{(order.Dead ? " as a dead blueprint" : "")}");
            }
            for (int i = 0; i < orders.ResourceTransferOrders.Count; i++)
            {
                ResourceTransferOrder order = orders.ResourceTransferOrders[i];
                output.WriteLine($"transfer  {order.Amount} {order.ResourceType} from {order.From} to {order.To}");
            }
            foreach (var order in orders.SupplyGroupOrders)
                output.WriteLine($"supply    {order.Worker}: {order.SupplyType}");
            for (int i = 0; i < orders.MaxSpeedOrders.Count; i++)
                output.WriteLine($"max speed worker {orders.MaxSpeedOrders[i].Worker}: {orders.MaxSpeedOrders[i].MaxSpeed}");
            for (int i = 0; i < orders.CancelWaypointOrders.Count; i++)
                output.WriteLine($"cancel    {orders.CancelWaypointOrders[i].Worker} waypoint {orders.CancelWaypointOrders[i].WaypointId}");
            for (int i = 0; i < orders.DestroyWorkerOrders.Count; i++)
                output.WriteLine($"destroy   worker {orders.DestroyWorkerOrders[i].Worker}");
            foreach (var order in orders.WorkerDescriptions)
                output.WriteLine($"describe  {order.Worker}: {order.NewDescription.Replace("\n", " | ")}");
            // A null DebugString prints nothing, and empty lines are dropped.
            foreach (var line in (orders.DebugString ?? "").Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries))
                output.WriteLine($"debug     {line}");
        }
    }
}
