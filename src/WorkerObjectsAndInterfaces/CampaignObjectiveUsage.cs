/*
 * Bit flags for the campaign objectives a worker serves. Combat, Supply and Repair have names, six
 * more bits carry only numeric names, and All sets every one of them.
 */
using System;
namespace SeltaVel.StrategicAi.WorkerObjectsAndInterfaces
{
    [Flags]
    public enum CampaignObjectiveUsage
    {
        None = 0,
        Combat = 1,
        Supply = 1 << 1,
        Repair = 1 << 2,
        Eight = 1 << 3,
        Sixteen = 1 << 4,
        ThirtyTwo = 1 << 5,
        SixtyFour = 1 << 6,
        OneTwoEight = 1 << 7,
        TwoFiveSix = 1 << 8,
        /// <summary>
        /// -1 &lt;&lt; 9 clears the low nine bits, so its complement sets exactly bits 0 to 8,
        /// which is 511.
        /// </summary>
        All = ~ (-1 << 9),
    }
}
