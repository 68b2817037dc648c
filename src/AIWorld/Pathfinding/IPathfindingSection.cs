/*
 * A cell of the pathfinding grid that workers can be ordered to move to. It gives an air position
 * and nullable water and land positions, plus its tile and its grid index both as a vector and as
 * separate X and Y values.
 */
using SeltaVel.Core.Types;
using SeltaVel.StrategicAi.Jobs.Utils;
using SeltaVel.StrategicAi.Tiles;
using SeltaVel.StrategicAi.WorkerObjectsAndInterfaces;

namespace SeltaVel.StrategicAi.AIWorld.Pathfinding
{
	public interface IPathfindingSection : IMoveOrderSource
    {
        Vector3d AirLocation { get; }

        Vector3d? WaterLocation { get; }

        Vector3d? LandLocation { get; }

        Tile Tile { get; }

        Vector2i Index { get; }

        int IndexX { get; }
        int IndexY { get; }

        Vector3d GetPosition(TravelModes travelMode);
    }
}
