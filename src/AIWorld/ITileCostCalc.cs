/*
 * Supplies a two-dimensional grid of per-tile costs as doubles.
 */
namespace SeltaVel.StrategicAi.AIWorld
{
	public interface ITileCostCalc
	{
        double[,] GetTileCosts();
	}
}
