/*
 * Draws a wormhole visual for one player: a spinning tear with a glow at a fixed point, plus a
 * separate sprite that tracks the front of the owner's Stand. Show closes the owner's existing
 * wormholes before building a new one. Each wormhole destroys itself when its lifetime runs out or
 * its owner is gone, dead or inactive. OnDestroy then removes it from the static list and destroys
 * the unparented entry sprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandverseCards.Sections.SteelBallRun
{
    // An expanding spatial tear at a rift moment.
    public class SbWormholeFx : MonoBehaviour
    {
        private static readonly List<SbWormholeFx> All = new List<SbWormholeFx>();

        private Player owner;
        private float life, age;
        private SpriteRenderer rift, glow, entry;
        private float sparkTimer;
        private Vector2 at;

        internal static void Show(Player owner, Vector2 at, float seconds)
        {
            // Closes this owner's previous wormholes before creating the new one.
            CloseFor(owner);
            var go = new GameObject("SV_SbWormhole");
            var f = go.AddComponent<SbWormholeFx>();
            f.owner = owner; f.at = at; f.life = seconds;
            go.transform.position = new Vector3(at.x, at.y, 0f);
            // Uses the sb_worm sprite when it loads, otherwise a ring.
            var art = Core.Fx.Sprite("sb_worm", 0.5f, 0.5f) ?? Core.Fx.RingSprite;
            f.glow = Core.Fx.MakeSprite("SV_SbWormGlow", Util.Visuals.GlowSprite,
                SbColors.A(SbColors.TuskPink, 0.5f), 14, go.transform);
            f.rift = Core.Fx.MakeSprite("SV_SbWormRift", art, Color.white, 15, go.transform);
            // Exit-side sibling, not parented to the tear.
            f.entry = Core.Fx.MakeSprite("SV_SbWormEntry", art, SbColors.A(Color.white, 0.8f), 15, null);
            All.Add(f);
            Core.Fx.Flash(at, 3f, SbColors.A(SbColors.PaleGold, 0.9f), 0.2f);
            Core.Fx.Ring(at, 0.2f, 3.5f, SbColors.A(SbColors.TuskPink, 0.9f), 0.3f);
        }

        internal static void CloseFor(Player owner)
        {
            // A null owner matches every wormhole, which is how ClearAll closes them all; removal
            // from All happens in OnDestroy.
            foreach (var f in All.ToArray())
                if (f != null && (owner == null || f.owner == owner))
                    UnityEngine.Object.Destroy(f.gameObject);
        }

        internal static void ClearAll() { CloseFor(null); }

        private void Update()
        {
            age += Time.deltaTime;
            if (owner == null || owner.data == null || owner.data.dead
                || !owner.gameObject.activeInHierarchy || age >= life)
            { Destroy(gameObject); return; }

            // Expand, sway, spin; a small jitter reads as the tear opening.
            float envelope = Mathf.Clamp01(age / 0.15f) * Mathf.Clamp01((life - age) / 0.2f);
            // The envelope rises over the first 0.15 s and falls over the last 0.2 s; with life 1,
            // age 0.075 and age 0.9 both give 0.5. Scale is 2.2 times the envelope with a 6%
            // wobble.
            float scale = 2.2f * envelope * (1f + 0.06f * Mathf.Sin(age * 18f));
            rift.transform.localScale = new Vector3(scale, scale, 1f);
            rift.transform.rotation = Quaternion.Euler(0f, 0f, -age * 420f);
            glow.transform.localScale = Vector3.one * scale * 1.9f;

            // The exit: a sibling rendered in front of the owner's Stand.
            // Hidden while the owner is invisible.
            bool seen = Core.BodyVisibility.Visible(owner);
            entry.enabled = seen;
            if (seen)
            {
                var front = Core.StandSpirit.FrontOf(owner);
                entry.transform.position = new Vector3(front.x, front.y, 0f);
                entry.transform.localScale = Vector3.one * 0.9f * envelope;
                entry.transform.rotation = Quaternion.Euler(0f, 0f, age * 520f);
            }

            // Ripping sparks off the perimeter, about 33 a second.
            sparkTimer -= Time.deltaTime;
            // The spark timer is counted down every frame but only reset after a spark fires.
            if (sparkTimer > 0f) return;
            sparkTimer = 0.03f;
            float angle = age * 7f;
            // The spark origin circles the rim at 7 radians a second, at 70% of the tear's scale.
            // Its velocity mixes a tangential push with an inward pull.
            var rim = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * scale * 0.7f;
            Core.Fx.Spark(at + rim, new Vector2(-rim.y, rim.x) * 3f - rim * 2.5f,
                0.12f, SbColors.A(SbColors.Gold, 0.9f), 0.3f, 17);
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // The entry sprite has no parent, so without this it would outlive the tear.
            if (entry != null) UnityEngine.Object.Destroy(entry.gameObject);
        }
    }
}
