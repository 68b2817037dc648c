/*
 * Diplomatic state between two teams: war, peace or alliance.
 */
using System;

namespace SeltaVel.StrategicAi.Teams
{
    [Serializable]
    public enum RelationshipState
    {
        War,
        Peace,
        Allied
    }
}
