using System;
using System.Collections.Generic;

namespace SeltaVel.Core.CSharp
{
    /// <summary>
    /// Picks from lists: the largest, or a random one by weight.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Index of the largest value, the first of equals; -1 for an empty list.
        /// </summary>
        public static int ArgMax(this List<float> values)
        {
            int best = -1;
            for (int i = 0; i < values.Count; i++)
            {
                if (best < 0 || values[i] > values[best])
                    best = i;
            }
            return best;
        }

        /// <summary>
        /// The element with the largest key, the first of equals; default for an empty sequence.
        /// </summary>
        public static T ArgMax<T>(this IEnumerable<T> items, Func<T, float> key)
        {
            T best = default(T);
            float bestKey = float.NegativeInfinity;
            bool any = false;
            foreach (T item in items)
            {
                float k = key(item);
                if (!any || k > bestKey)
                {
                    best = item;
                    bestKey = k;
                    any = true;
                }
            }
            return best;
        }

        /// <summary>
        /// Index of a random pick, each index as likely as its share of the total weight; weights
        /// of zero or less are never picked. When no weight is positive the pick is uniform, and
        /// an empty list gives -1.
        /// </summary>
        public static int RandomFromWeights(this Random random, List<float> weights)
        {
            if (weights.Count == 0)
                return -1;

            double total = 0;
            foreach (float weight in weights)
            {
                if (weight > 0)
                    total += weight;
            }

            if (total <= 0)
                return random.Next(weights.Count);

            double pick = random.NextDouble() * total;
            int last = 0;
            for (int i = 0; i < weights.Count; i++)
            {
                if (weights[i] <= 0)
                    continue;
                last = i;
                pick -= weights[i];
                if (pick < 0)
                    return i;
            }
            return last;
        }
    }
}
