/*
 * Supplies a fixed set of target tiles, copied into an array at construction, and returns that
 * same array for every worker, whoever asks.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVel.StrategicAi.AIWorld;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;
using Newtonsoft.Json;

#endregion

namespace SeltaVel.StrategicAi.Jobs.JobRequirementOverrides.Paths
{
    public class ConstantTargetTiles : IWorkerToTargetTiles
    {
        [JsonProperty]
        private TileWithCost[] _targets;

        public ConstantTargetTiles( TileWithCost target )
        {
            _targets = new[] { target };
        }

        public ConstantTargetTiles( IEnumerable<TileWithCost> targets )
        {
            _targets = targets.ToArray();
        }

        public IEnumerable<TileWithCost> GetTargetTiles( IJobEvaluation worker )
        {
            return _targets;
        }

        /// <summary>
        /// Marked obsolete as an error so code cannot call it directly; only the JSON deserializer
        /// reaches it, and it fills _targets from the stored field.
        /// </summary>
        [Obsolete( "Only used by JSON", true )]
        [JsonConstructor]
        public ConstantTargetTiles()
        {
        }

        public void PostLoadInitiate(World world)
        {
            
        }
    }
}
