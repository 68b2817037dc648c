using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SeltaVel.StrategicAi.Example;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Xunit;

// The AI keeps its running instance, iteration counter and debug text in static members, so games
// must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SeltaVel.StrategicAi.Tests
{
    /// <summary>
    /// The example's run, as the program makes it: its cycles, a save, a load and one more cycle,
    /// with each cycle's orders as the program prints them.
    /// </summary>
    public class ExampleRun
    {
        public ExampleGame Game { get; } = new ExampleGame();

        public List<string[]> Cycles { get; } = new List<string[]>();

        public string Saved { get; }

        public ExampleRun()
        {
            Game.Build();
            for (int i = 0; i < Program.CyclesBeforeSave; i++)
                Cycles.Add(RunCycle(Game));
            Saved = Game.Save();
            Game.Load(Saved);
            Cycles.Add(RunCycle(Game));
        }

        /// <summary>
        /// One cycle of the game's, as the printed lines of its orders.
        /// </summary>
        public static string[] RunCycle(ExampleGame game, bool applyOrders = true)
        {
            var output = new StringWriter();
            Program.Print(output, game, game.RunCycle(applyOrders));
            return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Index of the first cycle with a line that starts with the text, or -1.
        /// </summary>
        public int FirstCycleWith(string start) => Cycles.FindIndex(lines => lines.Any(line => line.StartsWith(start)));

        public bool Has(string text) => Cycles.Any(lines => lines.Any(line => line.Contains(text)));

        public static Worker Worker(ExampleGame game, string name) => game.Ai.AllWorkers.Workers.Single(w => w.Name == name);
    }
}
