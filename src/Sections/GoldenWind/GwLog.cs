/*
 * Writes GOLDEN WIND messages to the plugin's BepInEx log at most once per key for the life of the
 * process, tracked in the Seen set; Once logs info, and Warn logs one warning per location.
 */
using System;
using System.Collections.Generic;

namespace StandverseCards.Sections.GoldenWind
{
    // Once-per-session logging for GOLDEN WIND so diagnostics help without spamming.
    internal static class GwLog
    {
        internal static void Once(string key, string message)
        {
            if (Seen.Add(key))
            {
                BepInEx.Logging.ManualLogSource log = Plugin.Log;
                if (log != null) log.LogInfo("[GOLDEN WIND] " + message);
            }
        }

        internal static void Warn(string where, Exception e)
        {
            // The "warn:" prefix keeps Warn keys apart from Once keys in the shared set. e must
            // not be null, because the message reads e.InnerException.
            if (Seen.Add("warn:" + where))
            {
                BepInEx.Logging.ManualLogSource log = Plugin.Log;
                if (log != null) log.LogWarning("[GOLDEN WIND] " + where + ": "
                    + ((e.InnerException ?? e)) + " (further errors here hidden)");
            }
        }

        private static readonly HashSet<string> Seen = new HashSet<string>();
    }
}
