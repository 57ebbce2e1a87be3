using UnityEngine;
using StandverseCards.Core;

namespace StandverseCards.Sections.StoneOcean
{
    /// <summary>
    /// Counter of live Stone Ocean effects.
    /// </summary>
    internal static class SoLive
    {
        /// <summary>
        /// Never goes below zero, even if Remove is called more often than Add.
        /// </summary>
        internal static int Count;
        internal static void Add() { Count++; }

        internal static void Remove()
        {
            Count = Mathf.Max(0, Count - 1);
        }
    }

    /// <summary>Sprite helpers for the StoneOcean effect visuals.</summary>
    internal static class SoSprites
    {
        /// <summary>The sticker sprite, with the generic star as a fallback.</summary>
        internal static Sprite Sticker
        {
            // Falls back to the star sprite when the sticker sprite is not loaded, so callers get
            // a sprite whenever the star is set.
            get { return Fx.Sprite("so_sticker") ?? Util.Visuals.StarSprite; }
        }

        internal static SpriteRenderer Make(string name, Sprite s, Color c, int order, Transform parent = null)
        {
            return Fx.MakeSprite("SV_So" + name, s, c, order, parent);
        }
    }
}
