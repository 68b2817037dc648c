/*
 * Reports whether a unit travels on land, on water, or on both.
 */
namespace SeltaVel.StrategicAi.WorkerObjectsAndInterfaces
{
    public interface IWaterLandBorne
    {
        bool Landborne { get; }
        bool Waterborne { get; }

        bool LandAndWaterBorne { get; }
    }
}
