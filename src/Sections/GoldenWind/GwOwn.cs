/*
 * Small player helpers shared by the GOLDEN WIND cards: ownership and copy checks, gun lookup,
 * liveness and ability damage scaling. Count, GunOf and Alive return 0, null or false when the
 * player or its data is missing.
 */
using UnityEngine;
using Photon.Pun;

namespace StandverseCards.Sections.GoldenWind
{
    // Who owns what, and the shared little helpers the basics need.
    internal static class GwOwn
    {
        internal static bool Has(Player p, string title)
        {
            return Core.CardGate.Has(p, title);
        }

        internal static int Count(Player p, string title)
        {
            if (p == null || p.data == null || p.data.currentCards == null) return 0;
            int n = 0;
            foreach (CardInfo c in p.data.currentCards) if (c != null && c.cardName == title) n++;
            return n;
        }

        internal static Gun GunOf(Player p)
        {
            if (p == null || p.data == null || p.data.weaponHandler == null) return null;
            return p.data.weaponHandler.gun;
        }

        internal static bool Alive(Player p)
        {
            return p != null && p.data != null && !p.data.dead && p.gameObject.activeInHierarchy;
        }

        internal static float Scale(Player p)
        {
            float m = Core.Technique.DamageScale(GunOf(p));
            float share = GwCfg.DamageScaling != null ? Mathf.Clamp01(GwCfg.DamageScaling.Value) : 0.6f;
            // Blends the gun multiplier m toward 1 by the configured share, then clamps the
            // result: m = 3 with share 0.6 gives 2.2, while m = 10 gives 6.4, clamped to 4.
            return Mathf.Clamp(1f + (m - 1f) * share, 0.5f, 4f);
        }
    }
}
