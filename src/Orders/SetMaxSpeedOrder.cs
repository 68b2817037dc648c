/*
 * Order that pairs a worker id with the top speed to set for it.
 */
using System;
using SeltaVel.Core.Id;

namespace SeltaVel.StrategicAi.Orders
{
	[Serializable]
    public struct SetMaxSpeedOrder
    {
        public ObjectId         Worker;
        public float            MaxSpeed;
    }
}
