/*
 * Checks the helper types the jobs rest on, using small hand-built data and the hand-settable
 * Item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SeltaVel.Core;
using SeltaVel.Core.CSharp;
using SeltaVel.Core.Help;
using SeltaVel.Core.Help.Clusterer;
using SeltaVel.Core.Id;
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces.Data;
using Xunit;

namespace SeltaVel.StrategicAi.Tests
{
    /// <summary>
    /// The rules of the shared types that every job rests on.
    /// </summary>
    public class CoreRulesTests
    {
        /// <summary>
        /// Validity and position are set by hand; the squared cluster distance is fixed at 100, so
        /// items within 10 units join.
        /// </summary>
        private class Item : IValid, IClusterable<Item>
        {
            public string Name;
            public bool IsValid { get; set; } = true;
            public Vector3d ClusteringPosition { get; set; }
            public double GetSquareClusterDistance(Item other) => 10 * 10;
        }

        [Fact]
        public void ObjectIdsCompareByValueAndFreshIdsMeetNoGivenId()
        {
            var byId = new Dictionary<ObjectId, string> { [new ObjectId(7)] = "seven" };
            Assert.Equal("seven", byId[new ObjectId(7)]);
            Assert.True(new ObjectId(7) == new ObjectId(7));
            Assert.True(new ObjectId(7) != null);
            Assert.False(ObjectId.NoLinkage.AppearsValid);

            var given = new ObjectId(5000);
            var fresh = new ObjectId(true);
            // A fresh id is expected to exceed the given id 5000, and two fresh ids to differ; a
            // JSON round trip keeps equality.
            Assert.True(fresh.Id > given.Id);
            Assert.NotEqual(fresh, new ObjectId(true));

            var loaded = JsonConvert.DeserializeObject<ObjectId>(JsonConvert.SerializeObject(fresh));
            Assert.Equal(fresh, loaded);
        }

        [Fact]
        public void InvalidElementsAreRemovedWhileScanningAndInOrder()
        {
            // Keys 0 to 5, only the even ones valid.
            var byKey = Enumerable.Range(0, 6).ToDictionary(i => i, i => new Item { Name = "i" + i, IsValid = i % 2 == 0 });
            // The callback removes from the very dictionary whose Values are being scanned; only
            // the odd keys are expected to go.
            ElementRemoverIValid<Item>.CallOnInvalidElements(byKey.Values, item => byKey.Remove(int.Parse(item.Name.Substring(1))));
            Assert.Equal(new[] { 0, 2, 4 }, byKey.Keys.OrderBy(k => k));

            var list = byKey.Values.Concat(new[] { new Item { Name = "bad", IsValid = false } }).ToList();
            var removed = new List<string>();
            ElementRemover.RemoveInvalidElements(list, item => removed.Add(item.Name));
            Assert.Equal(new[] { "i0", "i2", "i4" }, list.Select(i => i.Name));
            Assert.Equal(new[] { "bad" }, removed);

            var set = new HashSet<Item>(list) { new Item { IsValid = false } };
            // A null callback is accepted, and the invalid item still leaves the set.
            ElementRemoverIValid<Item>.RemoveInvalidElements(set, null);
            Assert.Equal(3, set.Count);
        }

        [Fact]
        public void ChainsOfNearItemsFormOneCluster()
        {
            var items = new List<Item>
            {
                new Item { Name = "a", ClusteringPosition = new Vector3d(0, 0, 0) },
                new Item { Name = "far", ClusteringPosition = new Vector3d(100, 0, 0) },
                new Item { Name = "c", ClusteringPosition = new Vector3d(16, 0, 0) },
                new Item { Name = "b", ClusteringPosition = new Vector3d(8, 0, 0) },
            };
            var clusters = new List<string>();
            // Trace: from a, only b at 8 is within 10; from b, c at 8 further on joins; far is 92
            // from the nearest. Members come out a, b, c, are sorted back to input order a, c, b,
            // and far forms its own cluster.
            Clusterer.ClusterThese(items, cluster => clusters.Add(string.Join(",", cluster.Select(i => i.Name))));
            Assert.Equal(new[] { "a,c,b", "far" }, clusters);
        }

        [Fact]
        public void WeightedPicksFollowTheWeightsAndArgMaxTakesTheLargest()
        {
            var weights = new List<float> { 0f, 3f, 0f, 1f };
            var counts = new int[4];
            for (int i = 0; i < 4000; i++)
                counts[Aux.RandomFromWeights(weights)]++;
            Assert.Equal(0, counts[0] + counts[2]);
            // Index 1 holds 3 of 4 weight units, so about 3000 of 4000 picks, with 10 percent
            // leeway either way.
            Assert.InRange(counts[1], 2700, 3300);

            Assert.Equal(1, weights.ArgMax());
            // On the tie between b and c, ArgMax is expected to return the first.
            Assert.Equal("b", new[] { Tuple.Create("a", 1f), Tuple.Create("b", 5f), Tuple.Create("c", 5f) }.ArgMax(t => t.Item2).Item1);
        }
    }
}
