using System;
using System.Collections.Generic;
using SeltaVel.Core.CSharp;

namespace SeltaVel.Core.Help
{
    /// <summary>
    /// Shared helpers: the random source and weighted picks.
    /// </summary>
    public static class Aux
    {
        public static readonly Random Rnd = new Random();

        /// <summary>
        /// Index of a pick from Rnd, each index as likely as its share of the total weight.
        /// </summary>
        public static int RandomFromWeights(List<float> weights) => Rnd.RandomFromWeights(weights);
    }
}
