using System;

namespace SeltaVel.Core.Constants
{
    /// <summary>
    /// Facts about the running game.
    /// </summary>
    public static class Get
    {
        public static GameInfo Game { get; } = new GameInfo();
    }

    /// <summary>
    /// The running game's identity, stamped into saves.
    /// </summary>
    public class GameInfo
    {
        /// <summary>
        /// The version of the running build: the one the game passes to PostLoadInitiate, so a
        /// save made and loaded by the same build shows no change.
        /// </summary>
        public Version GetAsVersionObject() => typeof(GameInfo).Assembly.GetName().Version;
    }
}
