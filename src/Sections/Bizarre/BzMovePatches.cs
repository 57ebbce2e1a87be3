using System;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>
    /// PlayerVelocity.FixedUpdate, where the character's own input is turned into its movement.
    /// While BzMove holds a window on the local character, BzMove.Tick adjusts the velocity and may
    /// skip the game's own step.
    /// </summary>
    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class BzVelocityPatch
    {
        private static bool Prefix(ref Vector2 ___velocity, bool ___simulated, bool ___isKinematic, CharacterData ___data)
        {
            // Returning true lets the game's own step run; that is the default for every path that
            // does not take over.
            if (BzMove.Active == 0 || ___data == null) return true;
            try
            {
                // Dead, unsimulated or kinematic bodies are left to the game entirely.
                if ((!___data.isPlaying || !___simulated) | ___isKinematic) return true;
                // Tick returns true when it wants the game's step skipped, so the result is
                // inverted here for Harmony.
                return !BzMove.Tick(___data, ref ___velocity);
            }
            catch (Exception e) { BzLog.Warn("vel", "Movement patch: " + e.Message); return true; }
        }
    }

    /// <summary>
    /// Gravity.FixedUpdate, where the pull toward the ground is added. Skipped while the local
    /// character has any open BzMove window.
    /// </summary>
    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class BzGravityPatch
    {
        private static bool Prefix(CharacterData ___data)
        {
            if (BzMove.Active == 0 || ___data == null) return true;
            // Any exception falls back to true so that gravity is never lost by mistake.
            try { return !BzMove.SkipGravity(___data); }
            catch (Exception e) { BzLog.Warn("grav", "Gravity patch: " + e.Message); return true; }
        }
    }

    /// <summary>
    /// GeneralInput.Update, the start of the chain that turns the character's own controls into a
    /// movement direction, an aim and a key state. While frozen the input is reset here, so aim,
    /// jump and held keys all stop without patching each reader separately.
    /// </summary>
    [HarmonyPatch(typeof(GeneralInput), "Update")]
    internal static class BzInputPatch
    {
        private static bool Prefix(GeneralInput __instance, CharacterData ___data)
        {
            if (BzMove.Active == 0 || ___data == null) return true;
            try
            {
                // Only a freeze locks input; every other window still lets the game read controls.
                if (!BzMove.InputLocked(___data)) return true;
                // Reset before skipping, so keys held as the freeze began are not kept through it.
                __instance.ResetInput();
                return false;
            }
            catch (Exception e) { BzLog.Warn("input", "Freeze input lock: " + e.Message); return true; }
        }
    }
}
