/*
 * Keeps a bubble shield on a player: an RPC adds the component, or reuses the one already there,
 * then sets its owner, its end time on the Cine clock and resets its age. Each frame Update first
 * checks whether the bubble must end, popping an orb effect and destroying itself if so. Otherwise
 * it draws the film and glow sprites around the owner and, unless the owner is frozen, erases
 * enemy bullets whose short forward path crosses the circle. Instances register themselves in a
 * static list that ClearAll uses to tear them all down.
 */
using System;
using System.Collections.Generic;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.JoJolion
{
    /// <summary>The round bubble Soft &amp; Wet throws around its owner. It stands up over
    /// a small beat, sits with a slow shiver, follows the body and pops enemy bullets
    /// that would pass through it, and bursts with a pop when its time runs out.</summary>
    public class JlBubbleShield : MonoBehaviour
    {
        /// <summary>
        /// Entries are added in Awake and removed in OnDestroy.
        /// </summary>
        private static readonly List<JlBubbleShield> All = new List<JlBubbleShield>();

        private Player owner;
        /// <summary>
        /// until is a Cine.Now deadline; age is seconds since the last raise and drives the pop-in,
        /// wobble, spin and spacing of nothing else.
        /// </summary>
        private float until;
        private float age;
        /// <summary>
        /// Earliest Cine.Now at which the pop sound may play again, limiting it to one every 0.08
        /// s.
        /// </summary>
        private float popFx;
        /// <summary>
        /// Built lazily on the first Draw and destroyed explicitly in OnDestroy together with the
        /// component.
        /// </summary>
        private SpriteRenderer film;
        private SpriteRenderer glow;

        [UnboundRPC]
        public static void JlShieldRpc(int ownerID, float seconds)
        {
            Player p = Players.ById(ownerID);
            if (p == null || p.data == null || p.data.dead) return;
            // Raising the shield again on the same player extends the deadline and restarts the
            // pop-in, keeping the existing sprites, rather than stacking a second bubble.
            JlBubbleShield shield = p.GetComponent<JlBubbleShield>() ?? p.gameObject.AddComponent<JlBubbleShield>();
            shield.owner = p;
            // For example, Now 10 and seconds 3 give until 13; the spirit plays 0.2 s longer,
            // matching the 0.2 s fade in Draw.
            shield.until = Cine.Now + seconds;
            shield.age = 0f;
            StandSpirit.Play(p, "shield", seconds + 0.2f);
            Sfx.Play("jl_bubble", 0.7f, 0.6f);
        }

        internal static void ClearAll()
        {
            // The loop runs over a copy and the list is cleared afterwards, so it is empty at once
            // even though Unity runs each OnDestroy later.
            foreach (JlBubbleShield s in All.ToArray())
                if (s != null) Destroy(s);
            All.Clear();
        }

        private void Awake() { All.Add(this); }
        /// <summary>
        /// A disabled bubble is removed outright rather than left to resume with a stale deadline.
        /// </summary>
        private void OnDisable() { Destroy(this); }

        private void OnDestroy()
        {
            All.Remove(this);
            if (film != null) Destroy(film.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }

        private void Update()
        {
            // Runs when the owner is gone or dead, or when the deadline has passed; the pop effect
            // needs an owner position, so it is skipped when the owner is null.
            if (owner == null || owner.data == null || owner.data.dead || Cine.Now >= until)
            {
                if (owner != null) JlOrb.PopAt((Vector2)owner.transform.position, false, 1.2f);
                Destroy(this);
                return;
            }
            age += Time.deltaTime;
            // For example, a configured radius of 2 and a scale of 1.2 give 2.4; the clamps keep
            // the result between 0.64 and 6.4.
            float r = Mathf.Clamp(JlCfg.SwShieldRadius.Value, 0.8f, 4f)
                      * Mathf.Clamp(JlAim.Scale(owner), 0.8f, 1.6f);
            Vector2 c = (Vector2)owner.transform.position;
            Draw(c, r);
            // While the owner is frozen, the bubble is still drawn and keeps aging, but it pops
            // nothing.
            if (TimeStop.IsFrozen(owner)) return;

            int popped = 0;
            foreach (Bullets.Entry e in Bullets.All())
            {
                if (e.Go == null || !Bullets.IsEnemyOf(e, owner)) continue;
                Vector2 prev = (Vector2)e.Go.transform.position;
                Vector2 v = e.Move != null ? (Vector2)e.Move.velocity : Vector2.zero;
                // Looks 1.5 frames ahead, with a frame time of at least 0.016 s, so a fast bullet
                // that would jump past the circle in one frame is still caught; at 60 units/s with
                // a 0.01 s frame the segment is 1.44 units long.
                Vector2 next = prev + v * Mathf.Max(Time.deltaTime, 0.016f) * 1.5f;
                if (Bullets.DistanceToSegment(c, prev, next) > r) continue;
                Bullets.Erase(e, JlColors.A(JlColors.Bubble, 0.8f));
                popped++;
            }
            if (popped > 0)
            {
                // One ring per frame, however many bullets popped.
                Fx.Ring(c, r * 0.9f, r * 1.25f, JlColors.A(Color.white, 0.75f), 0.18f);
                if (Cine.Now >= popFx) { popFx = Cine.Now + 0.08f; Sfx.Play("jl_bubble", 0.55f, UnityEngine.Random.Range(1.2f, 1.45f)); }
                JlLog.Once("sw_shield_pop", "Soft & Wet: the bubble shield popped an enemy bullet for the first time.");
            }
        }

        private void Draw(Vector2 c, float r)
        {
            // A hidden body hides both sprites, but Update still pops bullets.
            bool show = BodyVisibility.Visible(owner);
            if (film == null)
            {
                // Falls back to the ring sprite when no bubble sprite is found.
                film = Fx.MakeSprite("SV_JlShield", Fx.Sprite("jl_bubble") ?? Fx.RingSprite,
                    JlColors.A(Color.white, 0.85f), 30);
                glow = Fx.MakeSprite("SV_JlShieldGlow", Visuals.GlowSprite,
                    JlColors.A(JlColors.Bubble, 0.18f), 12);
            }
            film.enabled = glow.enabled = show;
            if (!show) return;
            // pop ramps from 0 to 1 over the first 0.12 s, wobble swings by 4%, and fade drops
            // from 1 to 0 over the last 0.2 s; with 0.1 s left, fade is 0.5 and the film alpha is
            // 0.25.
            float pop = Mathf.Clamp01(age / 0.12f);
            float wobble = 1f + 0.04f * Mathf.Sin(age * 11f);
            float fade = Mathf.Clamp01((until - Cine.Now) / 0.2f);
            {
                Vector3 where = new Vector3(c.x, c.y, 0f);
                glow.transform.position = where; film.transform.position = where;
                // The width is multiplied by the wobble and the height divided by it, so the
                // bubble squashes instead of growing; the base diameter is 2r.
                film.transform.localScale = new Vector3(2f * r * pop * wobble, 2f * r * pop / wobble, 1f);
                film.transform.rotation = Quaternion.Euler(0f, 0f, age * 25f);
                film.color = JlColors.A(Color.white, 0.5f * fade);
                // The glow diameter is 2.6r, 1.3 times the film's.
                glow.transform.localScale = Vector3.one * 2.6f * r * pop;
                glow.color = JlColors.A(JlColors.Bubble, 0.1f * fade);
            }
        }
    }
}
