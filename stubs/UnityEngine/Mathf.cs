// Stand-in for the game engine (Unity), which hosts the strategic AI and is not part of this project.
// It holds only the maths the library calls.
namespace UnityEngine
{
    /// <summary>
    /// Float maths helpers of the engine.
    /// </summary>
    public static class Mathf
    {
        /// <summary>
        /// The larger of two values.
        /// </summary>
        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }

        /// <summary>
        /// Value limited to the range min to max.
        /// </summary>
        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        /// <summary>
        /// Value limited to the range 0 to 1.
        /// </summary>
        public static float Clamp01(float value)
        {
            return Clamp(value, 0f, 1f);
        }
    }
}
