/*
 * Supply settings: Off, Creator, Cargo and User.
 */
using System;

namespace SeltaVel.StrategicAi.Orders
{
	[Serializable]
	public enum SupplyType
	{
        Off,
        Creator,
        Cargo,
        User
	}
}
