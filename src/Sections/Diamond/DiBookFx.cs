using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.Diamond
{
    /// <summary>
    /// The book held above a silenced foe for the window, with a glow behind
    /// it and ink pouring down the victim.  Added through DiHdOpen, so the
    /// book and ink are visible on every client.
    /// </summary>
    public class DiBookFx : MonoBehaviour
    {
        private Player player;
        private SpriteRenderer book;
        private SpriteRenderer glow;
        private float until;
        private float nextInk;

        // a later open extends the window; opens don't stack
        internal void Open(float seconds) => until = Mathf.Max(until, Cine.Now + seconds);

        /// <summary>
        /// Live books, so ClearAll can remove them all at once.
        /// </summary>
        private static readonly List<DiBookFx> All = new List<DiBookFx>();

        internal static void ClearAll()
        {
            // Only the component is destroyed, never the player. OnDestroy then removes the book
            // sprites.
            foreach (var b in All.ToArray())
                if (b != null) Destroy(b);
            All.Clear();
        }

        /// <summary>
        /// The component sits on the player's object, so the victim is read from there.
        /// </summary>
        private void Awake()
        {
            player = GetComponent<Player>();
            All.Add(this);
        }

        private void Update()
        {
            // gone once the window ends or the victim is gone or dead
            if (player == null || Cine.Now >= until || player.data == null || player.data.dead) { Destroy(this); return; }
            // Sprites are created lazily on the first live frame, never in Awake, and then kept
            // until the component is destroyed.
            if (book == null)
            {
                glow = Fx.MakeSprite("SV_DiBookGlow", Visuals.GlowSprite, DiColors.A(DiColors.Ink, 0.4f), 17);
                // the book art, or a star when it is missing
                book = Fx.MakeSprite("SV_DiBook", Fx.Sprite("di_book") ?? Visuals.StarSprite, Color.white, 18);
            }
            bool vis = BodyVisibility.Visible(player);
            // Hiding only switches the sprites off. The window keeps running.
            book.enabled = glow.enabled = vis;
            if (!vis) return;
            var c = (Vector2)player.transform.position + Vector2.up * (Players.Radius(player) + 0.7f);
            book.transform.position = new Vector3(c.x, c.y + 0.06f * Mathf.Sin(Cine.Now * 5f), 0f);
            book.transform.localScale = Vector3.one * 1.2f;
            glow.transform.position = book.transform.position;
            glow.transform.localScale = Vector3.one * 1.8f;
            // ink pouring down the victim
            if (Cine.Now < nextInk) return;
            // Ink streaks appear every 0.12s, not every frame.
            nextInk = Cine.Now + 0.12f;
            var at = (Vector2)player.transform.position;
            float r = Players.Radius(player);
            // Each horizontal streak sits at a random height within 60% of the radius, spans 70%
            // of the radius each side, and has a slight tilt.
            float dy = Random.Range(-r * 0.6f, r * 0.6f);
            Fx.Beam(at + new Vector2(-r * 0.7f, dy), at + new Vector2(r * 0.7f, dy + Random.Range(-0.1f, 0.1f)),
                0.06f, DiColors.A(DiColors.Ink, 0.9f), 0.30f);
        }

        /// <summary>
        /// The sprites are separate objects, so disabling this component must hide them itself.
        /// </summary>
        private void OnDisable()
        {
            if (book != null) book.enabled = false;
            if (glow != null) glow.enabled = false;
        }

        private void OnDestroy()
        {
            All.Remove(this);
            if (book != null) Destroy(book.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }
    }
}
