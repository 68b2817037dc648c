/*
 * Kinds of move order source, with long as the base type so they can be added directly into long
 * source identifiers.
 */
namespace SeltaVel.StrategicAi.Jobs.Utils
{
	public enum OrderSourceIdentifierConstants : long
	{
		GarrisonLocation = 0,
		PathfindingSection = 1,
		Tile = 2,
		Position = 3,
		Fleet = 4
	}
}
