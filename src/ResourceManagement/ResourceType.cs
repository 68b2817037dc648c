/*
 * Kinds of resource used in worker resource queries; Material is the only one.
 */
namespace SeltaVel.StrategicAi.ResourceManagement
{
    public enum ResourceType
    {
        Material
    }
}
