using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.OverHeaven
{
    /* Silver Chariot Requiem's mirror: while a player is mirrored, their horizontal input
       is flipped. */
    internal static class OhMirror
    {
        // Per player: when their mirrored input ends.
        private static readonly Dictionary<int, float> Until = new Dictionary<int, float>();

        /// <summary>
        /// Lets per-frame callers skip all work when no one is mirrored.
        /// </summary>
        internal static bool Any => Until.Count > 0;

        internal static void Set(Player p, float seconds)
        {
            if (p == null || seconds <= 0f) return;
            // A shorter new window never cuts an existing longer one; the later end wins.
            Until[p.playerID] = Mathf.Max(Cine.Now + seconds, Until.TryGetValue(p.playerID, out float u) ? u : 0f);
        }

        // When the window has run, the entry drops.
        internal static bool Active(Player p)
        {
            float u;
            if (p == null || Until.Count == 0 || !Until.TryGetValue(p.playerID, out u)) return false;
            if (Cine.Now < u) return true;
            // Reading removes an expired entry, so Any turns false once every window has run.
            Until.Remove(p.playerID);
            return false;
        }

        // Point boundary.
        internal static void ClearAll() => Until.Clear();
    }

    /* The mirror: after the input is read, a mirrored local player's movement and aim are
       flipped horizontally. A negate is exact, so an idle stick (zero) is unchanged. */
    [HarmonyPatch(typeof(GeneralInput), "Update")]
    internal static class OhMirrorInputPatch
    {
        private static void Postfix(GeneralInput __instance, CharacterData ___data)
        {
            // Checked before the try so the patch costs almost nothing on every input update when
            // no one is mirrored.
            if (!OhMirror.Any || ___data == null || ___data.player == null) return;
            try
            {
                if (!Players.IsLocal(___data) || !OhMirror.Active(___data.player)) return;
                // Only the local client flips its own input; the flipped movement then reaches
                // others through normal sync.
                __instance.direction.x = -__instance.direction.x;
                __instance.aimDirection.x = -__instance.aimDirection.x;
                // The last aim is flipped too, so aim stays mirrored when the stick is released.
                __instance.lastAimDirection.x = -__instance.lastAimDirection.x;
                OhLog.Once("scr_mirror", "Silver Chariot Requiem mirrored a swapped soul's input for the first time.");
            }
            catch (System.Exception ex) { OhLog.Warn("scr_mirror", "Swapped soul: " + ex); }
        }
    }

    internal static class OhSilence
    {
        // Every frame: a silenced local Stand user's armed gun is disarmed.
        internal static void Tick()
        {
            // Runs only while someone is silenced and some gun is armed.
            if (!StandCounters.AnySilenced || !StandGun.AnyArmed) return;
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return;
            foreach (Player p in pm.players)
                if (p != null && p.data != null && Players.IsLocal(p.data) && StandCounters.IsStandSilenced(p) && StandGun.IsArmed(p, -1))
                    StandGun.Disarm(p, -1);
        }
    }

    /* Return to Zero silences the attacker's Stand: every block that player presses is
       refused until the window runs out. */
    [HarmonyPatch(typeof(Block), "TryBlock")]
    internal static class OhSilenceBlockPatch
    {
        /// <summary>
        /// Returning false skips the game's TryBlock, so the block never happens.
        /// </summary>
        private static bool Prefix(CharacterData ___data)
        {
            if (!StandCounters.AnySilenced || ___data == null || ___data.player == null) return true;
            try
            {
                if (!Players.IsLocal(___data) || !StandCounters.IsStandSilenced(___data.player)) return true;
                OhLog.Once("ger_silence_block", "A silenced Stand user's block did nothing (Return to Zero).");
                return false;
            }
            catch (System.Exception ex) { OhLog.Warn("silence_block", "Stand silence: " + ex); return true; }
        }
    }

    /* Made in Heaven: enemy bullets close to an accelerated player move slower. */
    internal static class OhSlow
    {
        internal static readonly HashSet<MoveTransform> Slowed = new HashSet<MoveTransform>();
        private static readonly List<Player> Owners = new List<Player>();
        internal static float Factor = 1f;

        // Every frame: gathers the enemy bullets within range of any accelerated player.
        internal static void Tick()
        {
            // Cleared first every frame, so bullets are slowed only while they stay in range.
            Slowed.Clear();
            if (!OhMihEffect.AnyAccelerated) return;
            Owners.Clear();
            OhMihEffect.Accelerated(Owners);
            if (Owners.Count == 0) return;
            float range = Mathf.Max(0f, OhCfg.MhSlowRange.Value);
            Factor = Mathf.Clamp(OhCfg.MhSlow.Value, 0.1f, 1f);
            // A range of 0 or a factor of 1 would slow nothing, so the scan is skipped.
            if (range <= 0f || Factor >= 1f) return;
            float rangeSq = range * range;
            List<Bullets.Entry> bullets = Bullets.AllNoCopy();
            for (int i = 0; i < bullets.Count; i++)
            {
                Bullets.Entry e = bullets[i];
                if (e.Go == null || e.Move == null || !e.Go.activeInHierarchy) continue;
                foreach (Player owner in Owners)
                {
                    // Own and same-team bullets are never slowed.
                    if (e.Owner == null || e.Owner == owner || e.Owner.teamID == owner.teamID) continue;
                    if (((Vector2)e.Go.transform.position - (Vector2)owner.transform.position).sqrMagnitude > rangeSq) continue;
                    Slowed.Add(e.Move);
                    // One accelerated player in range is enough; the bullet is added once.
                    break;
                }
            }
            if (Slowed.Count > 0)
                OhLog.Once("mih_slow", $"Made in Heaven slowed enemy bullets for the first time ({Slowed.Count}).");
        }
    }

    /* A slowed bullet runs its update at a reduced simulation speed. */
    [HarmonyPatch(typeof(MoveTransform), "Update")]
    internal static class OhSlowBulletPatch
    {
        private static void Prefix(MoveTransform __instance, ref float ___simulationSpeed, out float __state)
        {
            __state = -1f;
            if (OhSlow.Slowed.Count == 0 || !OhSlow.Slowed.Contains(__instance)) return;
            // __state keeps the original speed; -1 marks bullets this patch left alone.
            __state = ___simulationSpeed;
            ___simulationSpeed *= OhSlow.Factor;
        }

        // The speed is restored unless something else changed it during the update.
        private static void Postfix(ref float ___simulationSpeed, float __state)
        {
            if (__state < 0f) return;
            // Worked case: speed 1 with factor 0.5 becomes 0.5; if it is still 0.5 afterwards, 1
            // is put back. Any other value means something changed it, and that value is kept.
            if (Mathf.Approximately(___simulationSpeed, __state * OhSlow.Factor)) ___simulationSpeed = __state;
        }
    }
}
