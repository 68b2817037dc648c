namespace SeltaVel.Core.Help
{
    /// <summary>
    /// Float helpers.
    /// </summary>
    public static class FloatExtensions
    {
        /// <summary>
        /// The value limited to the range 0 to 1.
        /// </summary>
        public static float Clamp01(this float value)
        {
            if (value < 0f)
                return 0f;
            if (value > 1f)
                return 1f;
            return value;
        }
    }
}
