using SeltaVel.Core.Types;

namespace SeltaVel.Core.Help.Clusterer
{
    /// <summary>
    /// Something that can be grouped with others of its kind by position.
    /// </summary>
    public interface IClusterable<in T>
    {
        Vector3d ClusteringPosition { get; }

        /// <summary>
        /// The squared distance within which this and other belong to one cluster.
        /// </summary>
        double GetSquareClusterDistance(T other);
    }
}
