using System;
using System.Collections.Generic;
using SeltaVel.Core.Help.Clusterer;
using SeltaVel.Core.Types;

namespace SeltaVel.StrategicAi.WorkerObjectsAndInterfaces.Data
{
    /// <summary>
    /// Groups items by position: two items are in one cluster when their squared distance is
    /// within their squared cluster distance, and chains of such pairs join into one cluster.
    /// </summary>
    public static class Clusterer
    {
        /// <summary>
        /// Calls onCluster once for each cluster with a new list of its items, in the order the
        /// items came.
        /// </summary>
        public static void ClusterThese<T>(List<T> items, Action<List<T>> onCluster) where T : IClusterable<T>
        {
            bool[] assigned = new bool[items.Count];
            for (int start = 0; start < items.Count; start++)
            {
                if (assigned[start])
                    continue;

                List<int> members = new List<int> { start };
                assigned[start] = true;
                for (int m = 0; m < members.Count; m++)
                {
                    T member = items[members[m]];
                    for (int j = 0; j < items.Count; j++)
                    {
                        if (assigned[j])
                            continue;
                        double squareDistance = Vector3d.DistanceSquared(member.ClusteringPosition, items[j].ClusteringPosition);
                        if (squareDistance <= member.GetSquareClusterDistance(items[j]))
                        {
                            assigned[j] = true;
                            members.Add(j);
                        }
                    }
                }

                members.Sort();
                List<T> cluster = new List<T>(members.Count);
                foreach (int index in members)
                    cluster.Add(items[index]);
                onCluster(cluster);
            }
        }
    }
}
