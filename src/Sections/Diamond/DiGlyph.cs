/*
 * A DiGlyph is a timed mark added to a player by the stamp RPC. Init sets its kind, owner and
 * expiry. Update builds the glow and icon sprites on the first frame, hides them while the body is
 * not visible, and otherwise bobs them above the player and swells them after Pulse. The glyph
 * destroys itself when it expires or its bearer dies. Carries reports whether a player has an
 * unexpired glyph from a given owner, and ClearOn and ClearAll remove glyphs.
 */
using System.Collections.Generic;
using UnityEngine;
using StandverseCards.Util;
using StandverseCards.Core;

namespace StandverseCards.Sections.Diamond
{
    /// <summary>
    /// A timed sound glyph floating over a player, its kind set by the Echoes act that stamped it.
    /// Bullets of the glyph's owner home in on the bearer (<see cref="DiEchoHoming"/>).
    /// </summary>
    public class DiGlyph : MonoBehaviour
    {
        /// <summary>
        /// DiEchoBeat compares this to pick which glyphs pulse.
        /// </summary>
        internal int Kind;
        private float until;
        private float phase;
        private Player player;
        private SpriteRenderer icon;
        private SpriteRenderer glow;

        // The player who stamped this glyph.
        internal int OwnerId = -1;

        internal void Init(int kind, float seconds, int ownerId)
        {
            Kind = kind;
            OwnerId = ownerId;
            // Lifetime is held to 0.2–6 s whatever the caller passes.
            until = StandverseCards.Cutscene.Cine.Now + Mathf.Clamp(seconds, 0.2f, 6f);
            // A random bob phase keeps several glyphs from moving in step.
            phase = UnityEngine.Random.value * 6f;
        }

        /// <summary>
        /// Starts far in the past so there is no swell before the first beat.
        /// </summary>
        private float pulseAt = -10f;

        internal void Pulse() => pulseAt = StandverseCards.Cutscene.Cine.Now; // each re-mark beats once

        internal static bool Carries(Player p, int ownerId)
        {
            if (p == null) return false;
            foreach (DiGlyph glyph in p.GetComponents<DiGlyph>())
            {
                // An expired glyph that is not yet destroyed does not count.
                if (glyph != null && glyph.OwnerId == ownerId && StandverseCards.Cutscene.Cine.Now < glyph.until) return true;
            }
            return false;
        }

        internal static void ClearOn(Player p, int ownerId)
        {
            if (p == null) return;
            foreach (DiGlyph glyph in p.GetComponents<DiGlyph>())
            {
                // Removes every glyph from this owner, whatever its kind or expiry.
                if (glyph != null && glyph.OwnerId == ownerId) Destroy(glyph);
            }
        }

        private static readonly List<DiGlyph> All = new List<DiGlyph>();

        internal static void ClearAll()
        {
            // Destroys from a copy, then clears the list.
            foreach (DiGlyph glyph in All.ToArray()) if (glyph != null) Destroy(glyph);
            All.Clear();
        }

        private void Awake()
        {
            // Read from the same GameObject; a null here makes the first Update destroy the glyph.
            player = GetComponent<Player>();
            All.Add(this);
        }

        private void Update()
        {
            if (player == null || StandverseCards.Cutscene.Cine.Now >= until || player.data == null || player.data.dead)
            {
                Destroy(this);
                return;
            }
            // The sprites are made lazily here, not in Init.
            if (icon == null)
            {
                Color kindColor = DiSound.Color(Kind);
                glow = Fx.MakeSprite("SV_DiGlyphGlow", Visuals.GlowSprite, DiColors.A(kindColor, 0.45f), 17);
                icon = Fx.MakeSprite("SV_DiGlyph", Fx.Sprite(DiSound.Sprite(Kind), 0.5f, 0.5f) ?? Visuals.StarSprite, Color.white, 18);
            }
            bool shown = BodyVisibility.Visible(player);
            icon.enabled = glow.enabled = shown;
            if (!shown) return;
            // Fades from 1 to 0 over 0.2 s after a beat. At 0.1 s it is 0.5, giving an icon scale
            // of 1.175 and a glow scale of 1.8.
            float pulse = Mathf.Clamp01(1f - (StandverseCards.Cutscene.Cine.Now - pulseAt) / 0.2f);
            // Sits 0.55 to the right and 0.55 above the top of the body radius.
            Vector2 above = (Vector2)player.transform.position + new Vector2(0.55f, Players.Radius(player) + 0.55f);
            icon.transform.position = new Vector3(above.x, above.y + 0.08f * Mathf.Sin(StandverseCards.Cutscene.Cine.Now * 6f + phase), 0f);
            icon.transform.rotation = Quaternion.Euler(0f, 0f, 10f * Mathf.Sin(StandverseCards.Cutscene.Cine.Now * 9f + phase));
            icon.transform.localScale = Vector3.one * (1f + 0.35f * pulse);
            glow.transform.position = icon.transform.position;
            glow.transform.localScale = Vector3.one * (1.4f + 0.8f * pulse);
        }

        private void OnDisable()
        {
            // The sprites are separate objects, so disabling the component does not hide them on
            // its own.
            if (icon != null) icon.enabled = false;
            if (glow != null) glow.enabled = false;
        }

        private void OnDestroy()
        {
            All.Remove(this);
            if (icon != null) Destroy(icon.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }
    }
}
