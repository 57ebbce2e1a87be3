/*
 * sprite lookups for this section. Each property asks Fx.Sprite for the named image, with its
 * pivot, every time it is read. Every property except EmperorGun falls back to a built-in sprite
 * when that returns null. Make adds the SV_Sc prefix to object names.
 */
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.Stardust
{
    // Stardust's painted sprites, most with a fallback sprite when the file fails to load
    internal static class ScSprites
    {
        internal static Sprite Knife { get { return Fx.Sprite("sc_knife", 0.5f, 0.5f) ?? Fx.BeamSprite; } }
        internal static Sprite Emerald { get { return Fx.Sprite("sc_emerald", 0.5f, 0.5f) ?? Visuals.StarSprite; } }
        internal static Sprite Ankh { get { return Fx.Sprite("sc_ankh", 0.5f, 0.5f) ?? Visuals.GlowSprite; } }
        internal static Sprite Roller { get { return Fx.Sprite("sc_roller", 0.5f, 0.5f) ?? ProcSprites.Pod; } }
        /// <summary>
        /// the pivot sits at the left edge, so the wing extends out from where it is attached.
        /// </summary>
        internal static Sprite SandWing { get { return Fx.Sprite("sc_sandwing", 0f, 0.5f) ?? ProcSprites.Wing; } }
        internal static Sprite SandWall { get { return Fx.Sprite("sc_sandwall", 0.5f, 0.5f) ?? Fx.BeamSprite; } }
        /// <summary>
        /// with no fallback, this one can be null.
        /// </summary>
        internal static Sprite EmperorGun { get { return Fx.Sprite("sc_emperor_gun", 0.16f, 0.43f); } }

        internal static SpriteRenderer Make(string name, Sprite s, Color c, int order, Transform parent = null)
        {
            return Fx.MakeSprite("SV_Sc" + name, s, c, order, parent);
        }
    }
}
