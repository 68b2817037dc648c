using System.Linq;
using UnityEngine;

namespace SeltaVel.StrategicAi
{
    /// <summary>
    /// There's no reason to have a class for this, but I just like the idea of a trivial method you can call to debug
    /// pdb things.
    /// </summary>
    public static class Hook
    {
        /// <summary>
        /// Just a method so that I can put a debug pause when I attach the debugger. Basically it prevents the game
        /// from starting up too quickly to attach the debugger.
        /// </summary>
        public static string MethodToTryAndGetDebugSymbolsLoaded()
        {
            return "Hello Symbols";
        }
    }
}
