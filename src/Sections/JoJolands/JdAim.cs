/*
 * Static helpers for choosing targets and reading player state. IsEnemy is the one filter that
 * both Nearest and Enemies apply to PlayerManager's player list. The other methods read a player's
 * size, gun, damage multiplier and recent block, and fall back to a default when a part is
 * missing.
 */
using System.Collections.Generic;
using UnityEngine;
using StandverseCards.Core;

namespace StandverseCards.Sections.JoJolands
{
    internal static class JdAim
    {
        /// <summary>
        /// A target counts only if both players exist and differ, and the target has data, is not
        /// dead, is on another team and has an active GameObject.
        /// </summary>
        internal static bool IsEnemy(Player owner, Player p)
        {
            return owner != null && p != null && p != owner && p.data != null && !p.data.dead
                && p.teamID != owner.teamID && p.gameObject.activeInHierarchy;
        }

        internal static Player Nearest(Player owner, Vector2 from, float range)
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return null;
            Player best = null;
            // Squared distances avoid square roots. Starting at range² makes the range inclusive,
            // and because ties pass the <= test, the later player in the list wins.
            float bd = range * range;
            foreach (Player p in pm.players)
            {
                if (!IsEnemy(owner, p)) continue;
                float d = ((Vector2)p.transform.position - from).sqrMagnitude;
                if (d <= bd) { best = p; bd = d; }
            }
            return best;
        }

        internal static List<Player> Enemies(Player owner)
        {
            List<Player> r = new List<Player>();
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return r;
            foreach (Player p in pm.players)
                if (IsEnemy(owner, p)) r.Add(p);
            return r;
        }

        /// <summary>
        /// Takes the absolute x of the world scale so a flipped player still reads positive, then
        /// clamps it to 0.6..2.5; for example -3 gives 2.5, and a null player gives 1.
        /// </summary>
        internal static float Scale(Player p)
        {
            return p != null ? Mathf.Clamp(Mathf.Abs(p.transform.lossyScale.x), 0.6f, 2.5f) : 1f;
        }

        /// <summary>The player's gun (for damage multipliers).</summary>
        internal static Gun GunOf(Player p)
        {
            return p != null && p.data != null && p.data.weaponHandler != null ? p.data.weaponHandler.gun : null;
        }

        /// <summary>The player's gun damage multiplier.</summary>
        internal static float DamageScale(Player p)
        {
            return Technique.DamageScale(GunOf(p));
        }

        /// <summary>Did this player block within the last 0.3 seconds?</summary>
        internal static bool Blocking(Player p)
        {
            return p != null && p.data != null && p.data.block != null && p.data.block.sinceBlock < 0.3f;
        }
    }
}
