/*
 * Keeps two key sets for the life of the process, and keys are never removed. An info or warning
 * message is printed only for the first call under its key.
 */
using System.Collections.Generic;

namespace StandverseCards.Core
{
    // Log lines that are written once per key.
    internal static class StandLog
    {
        private static readonly HashSet<string> Seen = new HashSet<string>();
        private static readonly HashSet<string> Warned = new HashSet<string>();

        internal static void Once(string key, string message)
        {
            if (Seen.Add(key))
                Plugin.Log?.LogInfo("[STAND] " + message);
        }

        internal static void Warn(string key, string message)
        {
            if (Warned.Add(key))
                Plugin.Log?.LogWarning("[STAND] " + message + " (further errors of this kind hidden)");
        }
    }
}
