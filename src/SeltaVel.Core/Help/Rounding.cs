using System;

namespace SeltaVel.Core.Help
{
    /// <summary>
    /// Rounding used before values are saved.
    /// </summary>
    public static class Rounding
    {
        public static double R0(double value) => Math.Round(value, 0);
    }
}
