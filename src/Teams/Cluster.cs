/*
 * Base for a tracked group of items whose contents can be replaced while the object itself is
 * kept. An invalid cluster reports size zero. SetItems refills and revalidates it, while
 * UpdateWithNewCluster copies another cluster's items and flags that cluster as claimed.
 */
using System.Collections.Generic;
using SeltaVel.Core;
using Newtonsoft.Json;

namespace SeltaVel.StrategicAi.Teams
{
    public abstract class Cluster<T> : IValid
    {
        [JsonIgnore]
        public bool AssignedToOldCluster { get; set; }


        [JsonIgnore]
        public int Size => IsValid ? Items.Count : 0;

        public void SetItems(List<T> items)
        {
            Items.Clear();
            Items.AddRange(items);
            AssignedToOldCluster = false;
            IsValid = true;
        }

        public int CalculateOverlap(Cluster<T> other)
        {
            int overlap = 0;
            
            for (int i = 0; i < Items.Count; i++)
            {
                // Each of this cluster's items found in the other counts once, duplicates
                // included.
                if (other.Items.Contains(Items[i])) overlap++;
            }

            return overlap;
        }
        
        public void UpdateWithNewCluster(Cluster<T> newCluster)
        {
            newCluster.AssignedToOldCluster = true;
            Items.Clear();
            Items.AddRange(newCluster.Items);
        }

        [JsonProperty]
        public List<T> Items { get; } = new List<T>();

        [JsonProperty]
        public virtual bool IsValid { get; set; } = true;
    }
}
