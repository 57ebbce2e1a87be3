/*
 * Holds a bleed tracker and two status visuals. BzBleed keeps a static list of wounds, one per
 * dealer and target pair: Apply opens or strengthens a wound, and Tick walks the list, removing
 * finished or orphaned wounds and dealing each due share of damage through BzNet.Damage.
 * BzIceBlockFx and BzZeroGFx are components whose static Show adds them to a player, or reuses the
 * one already there, and only ever pushes their end time later. Their Update resizes sprites
 * parented to the player until that time passes, and OnDestroy removes the sprites they created.
 */
using System;
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>
    /// BLEED. A ticking wound dealt in equal parts every quarter second. Identity is the dealer and
    /// the target both, so one dealer bleeding one target twice does not hand out two wounds.
    /// </summary>
    internal static class BzBleed
    {
        /// <summary>
        /// The payout period, and also the unit that the requested duration is rounded to.
        /// </summary>
        private const float TickEvery = 0.25f;

        private sealed class Entry
        {
            public Player Dealer;
            public Player Target;
            public float PerTick;
            public float Next;
            public float Until;
        }

        private static readonly List<Entry> All = new List<Entry>();

        internal static void Apply(Player dealer, Player target, float total, float seconds)
        {
            if (dealer == null || target == null || target.data == null || target.data.dead || total <= 0f || seconds <= 0f) return;
            // For example, 1 second gives 4 ticks, so a total of 8 pays 2 per tick; 0.1 seconds
            // rounds to 0 ticks and is raised to 1.
            int ticks = Mathf.Max(1, Mathf.RoundToInt(seconds / TickEvery));
            Entry e = All.Find(x => x.Dealer == dealer && x.Target == target);
            // Next is set only for a new wound, so re-applying never shifts the rhythm of one
            // already running.
            if (e == null) { e = new Entry { Dealer = dealer, Target = target, Next = Time.time + TickEvery }; All.Add(e); }
            // Re-applying keeps the stronger rate and the later end.
            e.PerTick = Mathf.Max(e.PerTick * (Time.time < e.Until ? 1f : 0f), total / ticks);
            // The small margin keeps the last scheduled tick of a fresh wound, due exactly ticks
            // periods later, just inside the window.
            e.Until = Mathf.Max(e.Until, Time.time + ticks * TickEvery + 0.01f);
        }

        internal static void Tick()
        {
            if (All.Count == 0) return;
            float now = Time.time;
            // Walks backwards so RemoveAt does not skip the following entry.
            for (int i = All.Count - 1; i >= 0; i--)
            {
                Entry e = All[i];
                Player target = e.Target;
                if (e.Dealer == null || target == null || target.data == null || target.data.dead || !target.gameObject.activeInHierarchy || now >= e.Until) { All.RemoveAt(i); continue; }
                // While the dealer is time-frozen the wound pays nothing but its end time keeps
                // running. Next is not advanced then, so afterwards it lags, and one tick is paid
                // per call until it catches up.
                if (now < e.Next || TimeStop.IsFrozen(e.Dealer)) continue;
                e.Next += TickEvery;
                BzNet.Damage(target, e.Dealer, Vector2.down, e.PerTick);
            }
        }

        /// <summary>
        /// Matches by dealer only, clearing that dealer's wounds on every target.
        /// </summary>
        internal static void ClearFrom(Player dealer) { All.RemoveAll(e => e.Dealer == dealer); }
        internal static void ClearAll() { All.Clear(); }
    }

    /// <summary>The ice sheet closing in on a frozen player, and shattering when it thaws.</summary>
    public class BzIceBlockFx : MonoBehaviour
    {
        private Player player;
        private float until;
        private float born;
        private SpriteRenderer ice;
        private SpriteRenderer frost;

        internal static void Show(Player p, float seconds)
        {
            if (p == null) return;
            // Re-showing on a player who already has the effect reuses the component and its
            // sprites.
            var fx = p.GetComponent<BzIceBlockFx>() ?? p.gameObject.AddComponent<BzIceBlockFx>();
            fx.player = p;
            // born resets on every Show, so the closing-in growth replays, while until can only
            // move later.
            fx.born = Time.time;
            fx.until = Mathf.Max(fx.until, Time.time + seconds);
            if (fx.ice == null)
            {
                fx.ice = BzSprites.Make("IceBlock", BzSprites.IceBlock, BzColors.A(BzColors.Ice, 0.75f), 19, p.transform);
                fx.frost = BzSprites.Make("IceFrost", Visuals.GlowSprite, BzColors.A(BzColors.Ice, 0.45f), 18, p.transform);
            }
            Fx.Sparks(p.transform.position, Vector2.up, 360f, 10, 3f, 8f, BzColors.A(BzColors.Ice, 0.95f), 0.35f, 0.14f);
        }

        private void Update()
        {
            // Covers both the timeout and the player being destroyed.
            if (player == null || Time.time >= until) { Shatter(); return; }
            bool visible = BodyVisibility.Visible(player);
            // The sprites sit on the player's own body, so at a shrunken or comically large body
            // scale they are scaled by the reciprocal to stay roughly body-sized on screen.
            float bodyScale = Players.Radius(player) / Mathf.Max(0.01f, player.transform.localScale.x);
            // grow runs from 0 to 1 over 0.12 seconds, so the ice starts at 0.6 of its size; at
            // 0.06 seconds it is at 0.8.
            float grow = Mathf.Clamp01((Time.time - born) / 0.12f);
            if (ice != null) { ice.enabled = visible; float s = bodyScale * 3.1f * (0.6f + 0.4f * grow); ice.transform.localScale = new Vector3(s, s, 1f); }
            // The frost pulses by up to 5 percent around its base size.
            if (frost != null) { frost.enabled = visible; float s = bodyScale * 4.4f * (1f + 0.05f * Mathf.Sin(Time.time * 9f)); frost.transform.localScale = new Vector3(s, s, 1f); }
        }

        private void Shatter()
        {
            if (player != null && BodyVisibility.Visible(player))
            {
                Fx.Sparks(player.transform.position, Vector2.up, 360f, 12, 4f, 10f, BzColors.A(BzColors.Ice, 0.95f), 0.35f, 0.15f);
                Sfx.Play("bz_shatter", 0.6f, UnityEngine.Random.Range(1.05f, 1.2f));
            }
            // Removing the component triggers OnDestroy, which deletes both sprites.
            Destroy(this);
        }

        /// <summary>
        /// A disabled player ends the effect rather than leaving it paused for later.
        /// </summary>
        private void OnDisable() { Destroy(this); }

        private void OnDestroy()
        {
            if (ice != null) Destroy(ice.gameObject);
            if (frost != null) Destroy(frost.gameObject);
        }
    }

    /// <summary>Slow motes orbiting a weightless player, local effect only.</summary>
    public class BzZeroGFx : MonoBehaviour
    {
        private const int Motes = 6;
        private Player player;
        private float until;
        private float clock;
        private SpriteRenderer halo;
        private SpriteRenderer[] motes;

        internal static void Show(Player p, float seconds)
        {
            if (p == null) return;
            var fx = p.GetComponent<BzZeroGFx>() ?? p.gameObject.AddComponent<BzZeroGFx>();
            fx.player = p;
            fx.until = Mathf.Max(fx.until, Time.time + seconds);
            if (fx.halo == null)
            {
                fx.halo = BzSprites.Make("ZeroGHalo", Fx.RingSprite, BzColors.A(BzColors.Space, 0.6f), 18, p.transform);
                fx.motes = new SpriteRenderer[Motes];
                for (int i = 0; i < Motes; i++) fx.motes[i] = BzSprites.Make("ZeroGMote", Visuals.DotSprite, BzColors.A(i % 2 == 0 ? BzColors.Space : Color.white, 0.9f), 19, p.transform);
            }
            Fx.Ring(p.transform.position, 0.5f, 3.2f, BzColors.A(BzColors.Space, 0.8f), 0.3f);
        }

        private void Update()
        {
            // Unlike the ice, this ends quietly, with no burst or sound.
            if (player == null || Time.time >= until) { Destroy(this); return; }
            clock += Time.deltaTime;
            bool visible = BodyVisibility.Visible(player);
            // inv undoes the player's own scale, because the sprites are its children.
            float inv = 1f / Mathf.Max(0.01f, player.transform.localScale.x);
            float orbit = Players.Radius(player) * inv;
            if (halo != null)
            {
                halo.enabled = visible;
                float s = orbit * 3.4f * (1f + 0.08f * Mathf.Sin(clock * 6f));
                halo.transform.localScale = new Vector3(s, s, 1f);
                halo.transform.localRotation = Quaternion.Euler(0, 0, clock * 40f);
            }
            if (motes == null) return;
            for (int i = 0; i < motes.Length; i++)
            {
                var m = motes[i];
                if (m == null) continue;
                m.enabled = visible;
                // The motes are spaced evenly around the circle, 60 degrees apart for six, and all
                // move round together.
                float a = clock * 2.2f + i * Mathf.PI * 2f / motes.Length;
                float r = orbit * (1.6f + 0.25f * Mathf.Sin(clock * 3f + i));
                // Squashing the vertical radius to 0.8 makes the orbit a flattened ellipse.
                m.transform.localPosition = new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r * 0.8f, 0f);
                // Even-indexed motes are drawn larger than odd ones, alternating their size with
                // their colour.
                float sc = 0.18f * inv * (i % 2 == 0 ? 1.2f : 0.8f);
                m.transform.localScale = new Vector3(sc, sc, 1f);
            }
        }

        private void OnDisable() { Destroy(this); }

        private void OnDestroy()
        {
            if (halo != null) Destroy(halo.gameObject);
            if (motes != null) foreach (var m in motes) if (m != null) Destroy(m.gameObject);
        }
    }
}
