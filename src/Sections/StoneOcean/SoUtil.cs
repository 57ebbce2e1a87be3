/*
 * Shared helpers: SoOwn moves a bullet's hit, spawner, trail and entry ownership to a new player,
 * SoLog writes each info or warning key only once, SoColors holds the section's palette with an
 * alpha helper, and SoFmt turns numbers into UI strings.
 */
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;
using Bullets = StandverseCards.Core.Bullets;

namespace StandverseCards.Sections.StoneOcean
{
    /// <summary>Re-owns a bullet so it counts as the owner's and spares the owner.</summary>
    internal static class SoOwn
    {
        /// <summary>
        /// Reflection handle to RayCastTrail's timeAtSpawn; it may be null, which Take checks
        /// before use.
        /// </summary>
        static readonly System.Reflection.FieldInfo TrailSpawn = AccessTools.Field(typeof(RayCastTrail), "timeAtSpawn");

        internal static void Take(Bullets.Entry e, Player owner)
        {
            if (e == null || e.Go == null || owner == null || owner.data == null) return;
            try
            {
                var hit = e.Hit;
                if (hit != null)
                {
                    // The old owner is removed from the hit list before the new owner is set.
                    hit.RemoveOwnPlayerFromPlayersHit();
                    hit.ownPlayer = owner;
                    Gun gun = owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null;
                    if (gun != null) hit.ownWeapon = gun.gameObject;
                    if (owner.data.healthHandler != null) hit.AddPlayerToHeld(owner.data.healthHandler);
                }
                var attack = e.Go.GetComponent<SpawnedAttack>();
                if (attack != null) attack.spawner = owner;
                if (e.Trail != null)
                {
                    // The trail's teamID is set to the new owner's playerID.
                    e.Trail.teamID = owner.playerID;
                    // Resets the trail's spawn time to now.
                    if (TrailSpawn != null) TrailSpawn.SetValue(e.Trail, Time.time);
                }
                var shot = e.Go.GetComponent<Core.StandShot>();
                if (shot != null) shot.Kind = -1;
                // Any failure is logged once under a single key and leaves the later steps undone.
                e.Owner = owner;
            }
            catch (System.Exception ex) { SoLog.Warn("Bullet re-own", ex); }
        }
    }


    // --- the shared look and feel -----------------------------------------

    internal static class SoLog
    {
        /// <summary>
        /// Info and warning keys are tracked apart, so a key used for one never hides the other.
        /// </summary>
        static readonly HashSet<string> Seen = new HashSet<string>(), Warned = new HashSet<string>();
        internal static void Once(string key, string message)
        {
            // The key is marked seen even when Plugin.Log is null, so that message is never
            // written later.
            if (Seen.Add(key)) Plugin.Log?.LogInfo("[STONE OCEAN] " + message);
        }
        internal static void Warn(string key, object error)
        {
            if (Warned.Add(key)) Plugin.Log?.LogWarning("[STONE OCEAN] " + key + ": " + error + " (further errors of this kind hidden)");
        }
    }

    internal static class SoColors
    {
        internal static readonly Color
            String = new Color(0.45f, 0.8f, 1f), StringHot = new Color(0.85f, 0.96f, 1f),
            Storm = new Color(0.82f, 0.9f, 1f), Bolt = new Color(0.7f, 0.85f, 1f),
            Disc = new Color(0.92f, 0.88f, 1f), Snake = new Color(0.78f, 0.7f, 0.98f),
            Moon = new Color(0.45f, 1f, 0.6f), Plankton = new Color(0.35f, 1f, 0.7f),
            Diver = new Color(0.72f, 0.45f, 1f), Bars = new Color(0.62f, 0.72f, 0.7f),
            Frog = new Color(0.2f, 0.55f, 1f), Poison = new Color(1f, 0.85f, 0.15f),
            Space = new Color(0.55f, 0.6f, 1f), Kiss = new Color(1f, 0.42f, 0.66f),
            Relay = new Color(0.45f, 0.82f, 0.86f), Lock = new Color(0.9f, 0.72f, 0.36f),
            Fog = new Color(0.78f, 0.7f, 0.92f), Wind = new Color(0.82f, 0.9f, 0.98f);

        /// <summary>
        /// Returns the colour with only its alpha replaced.
        /// </summary>
        internal static Color A(Color c, float a) => new Color(c.r, c.g, c.b, a);
    }

    // --- words for numbers (UI only) ---------------------------------------

    internal static class SoFmt
    {
        /// <summary>
        /// Under 10 seconds one optional decimal is kept: 2.5 gives "2.5s" and 3 gives "3s", while
        /// 12.4 gives "12s".
        /// </summary>
        internal static string Secs(float v) => v.ToString(v < 10f ? "0.#" : "0") + "s";
        internal static string Num(float v) => v.ToString("0");
        /// <summary>
        /// Example: 0.25 gives "+25%".
        /// </summary>
        internal static string Pct(float share) => "+" + Mathf.RoundToInt(share * 100f) + "%";
        /// <summary>
        /// Shows the distance from 1: 1.2 gives "+20%" and 0.75 gives "-25%".
        /// </summary>
        internal static string Mult(float m) => (m >= 1f ? "+" : "-") + Mathf.RoundToInt(Mathf.Abs(m - 1f) * 100f) + "%";
        /// <summary>
        /// 11 to 13 in the last two digits take "th": 22 gives "22nd", 113 gives "113th".
        /// </summary>
        internal static string Ord(int n) => n + (n % 100 >= 11 && n % 100 <= 13 ? "th" : n % 10 == 1 ? "st" : n % 10 == 2 ? "nd" : n % 10 == 3 ? "rd" : "th");
    }
}
