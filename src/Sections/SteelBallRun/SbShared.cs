/*
 * Shared helpers for the Steel Ball Run cards: logging that repeats nothing, a fixed colour
 * palette with an alpha override, and player queries used for aiming and effects. SbLog keeps two
 * private key sets for as long as the process runs. SbAim builds its targeting on IsEnemy: Nearest
 * scans PlayerManager's players through it, Clear asks Technique.CastTerrain for line of sight,
 * and the remaining members read scale, gun, damage scale and block timing off a player, falling
 * back when references are null.
 */
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.SteelBallRun
{
    // ===========================================================================
    // Shared Steel Ball Run infrastructure - logging, colours and aim helpers.
    // ===========================================================================

    // Diagnostics: information is logged once per key, warnings once per kind.
    internal static class SbLog
    {
        /// <summary>
        /// Nothing here clears either set, so a key that has been logged stays suppressed for the
        /// rest of the process.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> Seen = new System.Collections.Generic.HashSet<string>();
        private static readonly System.Collections.Generic.HashSet<string> Warned = new System.Collections.Generic.HashSet<string>();

        internal static void Once(string key, string message)
        {
            // HashSet.Add returns false for a key already present, so only the first call with a
            // key logs; the key is used up even when Plugin.Log is null and nothing is written.
            if (Seen.Add(key)) Plugin.Log?.LogInfo($"[STEEL BALL RUN] {message}");
        }

        internal static void Warn(string key, string message)
        {
            // Warnings use their own set, so the same key can still produce one info line through
            // Once and one warning here.
            if (Warned.Add(key)) Plugin.Log?.LogWarning($"[STEEL BALL RUN] {message} (further errors of this kind hidden)");
        }
    }

    internal static class SbColors
    {
        /// <summary>
        /// Keeps the RGB of c and replaces only alpha; for example A(Grid, 0.85f) gives (0.45,
        /// 0.85, 0.7, 0.85).
        /// </summary>
        internal static Color A(Color c, float a) => new Color(c.r, c.g, c.b, a);

        internal static readonly Color TuskPink = new Color(1f, 0.55f, 0.78f, 1f);
        internal static readonly Color Gold = new Color(1f, 0.82f, 0.25f, 1f);
        internal static readonly Color PaleGold = new Color(1f, 0.95f, 0.7f, 1f);
        internal static readonly Color SpinGreen = new Color(0.55f, 1f, 0.45f, 1f);
        internal static readonly Color Steel = new Color(0.82f, 0.88f, 0.95f, 1f);
        internal static readonly Color Navy = new Color(0.3f, 0.45f, 1f, 1f);
        internal static readonly Color FlagRed = new Color(1f, 0.25f, 0.3f, 1f);
        internal static readonly Color Bubble = new Color(0.55f, 0.95f, 1f, 1f);
        internal static readonly Color BubblePink = new Color(1f, 0.7f, 0.95f, 1f);
        internal static readonly Color Dino = new Color(0.55f, 0.95f, 0.3f, 1f);
        internal static readonly Color Amber = new Color(1f, 0.7f, 0.15f, 1f);
        internal static readonly Color Watch = new Color(0.6f, 0.95f, 0.9f, 1f);
        internal static readonly Color Rain = new Color(0.55f, 0.7f, 1f, 1f);
        internal static readonly Color Aged = new Color(0.75f, 0.68f, 0.55f, 1f);
        internal static readonly Color Balloon = new Color(0.98f, 0.36f, 0.42f, 1f);
        internal static readonly Color Iron = new Color(0.72f, 0.76f, 0.84f, 1f);
        internal static readonly Color Flesh = new Color(0.94f, 0.70f, 0.62f, 1f);
        internal static readonly Color Foam = new Color(0.98f, 0.90f, 0.84f, 1f);
        internal static readonly Color Grid = new Color(0.45f, 0.85f, 0.7f, 1f);
        internal static readonly Color Diego = new Color(0.92f, 0.78f, 0.36f, 1f);
        internal static readonly Color Armor = new Color(0.62f, 0.66f, 0.74f, 1f);
        internal static readonly Color RainBow = new Color(0.62f, 0.76f, 0.96f, 1f);
        internal static readonly Color Lucky = new Color(1f, 0.80f, 0.32f, 1f);
    }

    internal static class SbAim
    {
        /// <summary>
        /// A player counts as an enemy only if both players exist, they differ, p has data and is
        /// alive, the team IDs differ and p's GameObject is active in the hierarchy.
        /// </summary>
        internal static bool IsEnemy(Player owner, Player p)
        {
            return owner != null && p != null && p != owner && p.data != null && !p.data.dead
                && p.teamID != owner.teamID && p.gameObject.activeInHierarchy;
        }

        internal static Player Nearest(Player owner, Vector2 from, float range)
        {
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return null;
            Player best = null;
            // Distances are compared squared to skip the square root; the bound starts at range²
            // and shrinks to each accepted distance. With range 10, bd starts at 100; a foe at
            // distance 6 sets bd to 36, and a later one at 8 (64) is skipped. Equal distances pass
            // the check, so on a tie the later player wins.
            float bd = range * range;
            foreach (var p in pm.players)
            {
                if (!IsEnemy(owner, p)) continue;
                float d = ((Vector2)p.transform.position - from).sqrMagnitude;
                if (d > bd) continue;
                best = p;
                bd = d;
            }
            return best;
        }

        // Terrain line-of-sight.
        internal static bool Clear(Vector2 a, Vector2 b)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            // Points closer than 0.05 count as clear; this also keeps d / len from dividing by a
            // near-zero length.
            if (len < 0.05f) return true;
            Vector2 hit;
            float to = Technique.CastTerrain(a, d / len, len, out hit);
            // The cast result is read as the distance travelled before terrain; the path is clear
            // when it reaches within 0.05 of the full length.
            return to >= len - 0.05f;
        }

        internal static float Scale(Player p)
        {
            // Abs ignores a negative x scale from flipping; the result is clamped to 0.6–2.5, and
            // a null player gives 1.
            return p != null ? Mathf.Clamp(Mathf.Abs(p.transform.lossyScale.x), 0.6f, 2.5f) : 1f;
        }

        internal static Gun GunOf(Player p)
        {
            // Returns null if any link from player to weapon handler is missing.
            return (p != null && p.data != null && p.data.weaponHandler != null) ? p.data.weaponHandler.gun : null;
        }

        internal static float DamageScale(Player p) => Technique.DamageScale(GunOf(p));

        internal static bool Blocking(Player p)
        {
            // True only within 0.3 seconds after the block started, as measured by sinceBlock.
            return p != null && p.data != null && p.data.block != null && p.data.block.sinceBlock < 0.3f;
        }
    }
}
