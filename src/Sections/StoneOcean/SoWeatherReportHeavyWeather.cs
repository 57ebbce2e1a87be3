using System;
using System.Collections.Generic;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.StoneOcean
{
    // =====================================================================
    // Techniques VII & VIII — Weather Report and Heavy Weather.
    // Weather Report: every few bullet hits call lightning down on the foe; a block
    // blows a gale that turns enemy bullets back and pushes foes caught in it.
    // Heavy Weather: every few hits bring a heavier bolt, and a block raises the rainbow.
    // =====================================================================

    public class SoWeatherReportEffect : SoBlockTechnique<SoWeatherReportEffect>
    {
        private int hits;
        internal float readyAt;                 // gale cooldown

        internal static void ResetAll()
        {
            SoRegistry<SoWeatherReportEffect>.ForEach(e => { e.hits = 0; e.readyAt = 0f; });
        }

        // ------------------------------------------------------------ bullet hit

        internal void OnBulletHit(Player target, Vector2 point)
        {
            if (StandRules.Evolved(player, "Weather Report")) return;
            if (!SoNet.CanAct(player)) return;
            // The counter is compared against at least 1, so a setting of zero or less strikes on
            // every hit.
            if (++hits < Mathf.Max(1, SoCfg.WrEvery.Value)) return;
            hits = 0;
            SoBolt.Strike(player, target, Mathf.Max(0f, SoCfg.WrBoltDamage.Value) * SoNet.Scale(player), false);
            SoLog.Once("weather", $"Weather Report called lightning on player {target.playerID}.");
        }

        /// <summary>The gale: one event on every client turns enemy bullets in the cone back and pushes foes caught in it.</summary>
        protected override void OnBlock()
        {
            if (!IsLocal || !Alive) return;
            if (TimeStop.IsFrozen(player) || Cine.Now < readyAt) return;
            // The cooldown is set before any other work, so a second block in the same window
            // never blows a second gale.
            readyAt = Cine.Now + Mathf.Max(0.5f, SoCfg.WrGaleCooldown.Value);
            Vector2 dir = AimOwner(), origin = transform.position;
            Vector2 spPos = StandSpirit.PositionOf(player);
            Vector2 sd = spPos - origin;
            // If terrain stands between the body and the stand spirit, the gale starts at the body
            // instead, so it cannot blow through the wall.
            if (sd.sqrMagnitude > 0.01f && Technique.CastTerrainHit(origin, sd.normalized, sd.magnitude, out _, out _)) spPos = origin;   // a wall between: the gale starts at the body
            float range = Mathf.Clamp(SoCfg.WrGaleRange.Value, 2f, 30f);
            // The half-angle is clamped to 5..89 degrees and sent as its cosine; for example, 45
            // degrees gives a cosine of about 0.707, and a point is inside when its unit direction
            // dotted with the aim is at least that.
            float cos = Mathf.Cos(Mathf.Clamp(SoCfg.WrGaleAngle.Value, 5f, 89f) * Mathf.Deg2Rad);
            float push = Mathf.Clamp(SoCfg.WrGalePush.Value, 0f, 60f);
            // The owner runs the same RPC body locally as the other machines, so every client
            // turns the same bullets back.
            SoGaleRpc(player.playerID, spPos.x, spPos.y, dir.x, dir.y, range, cos, push);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SoWeatherReportEffect), nameof(SoGaleRpc),
                    player.playerID, spPos.x, spPos.y, dir.x, dir.y, range, cos, push);
            SoLog.Once("gale", "Weather Report blew a gale for the first time.");
        }

        internal static bool InCone(Vector2 origin, Vector2 dir, float range, float cos, Vector2 p, float pad)
        {
            Vector2 to = p - origin;
            float len = to.magnitude;
            if (len > range + pad) return false;
            // Within 1.2 units plus padding, a point counts as inside at any angle, so a foe or
            // bullet pressed against the origin is still caught.
            if (len < 1.2f + pad) return true;      // right at the origin counts whatever the angle
            return Vector2.Dot(to / len, dir) >= cos;
        }

        /// <summary>Everyone turns the enemy bullets in the cone back and runs the weather cosmetics;
        /// each client pushes its own local foes.</summary>
        [UnboundRPC]
        public static void SoGaleRpc(int ownerID, float x, float y, float dx, float dy, float range, float cos, float push)
        {
            Player owner = Players.ById(ownerID);
            Vector2 origin = new Vector2(x, y), dir = new Vector2(dx, dy);
            // A near-zero direction falls back to pointing right, so normalising never divides by
            // zero.
            dir = dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector2.right;
            if (!StandSpirit.Play(owner, "gale", 0.55f, dir, null))
                StandSpirit.Of(owner)?.Flash(1f);
            Sfx.Play("so_wind", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f));
            SoFx.Gale(origin, dir, range, cos);
            if (owner == null) return;
            int blown = 0;
            foreach (var e in Bullets.AllNoCopy())
            {
                if (e.Go == null || e.Move == null || !Bullets.IsEnemyOf(e, owner)) continue;
                var pos = e.Go.transform.position;
                if (!InCone(origin, dir, range, cos, pos, 0.3f)) continue;
                float s = ((Vector2)e.Move.velocity).magnitude;
                // Bullets are sent along the gale at no less than 20 units per second, and the z
                // velocity is kept as it was.
                e.Move.velocity = (Vector3)(dir * Mathf.Max(s, 20f)) + Vector3.forward * e.Move.velocity.z;
                blown++;
            }
            if (blown > 0) SoLog.Once("gale_bullets", $"Weather Report's gale blew {blown} enemy bullet(s) back.");
            // …and push every local foe caught in the cone.
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null || push <= 0f) return;
            foreach (Player pl in pm.players)
            {
                // Each machine pushes only the players it controls, so a foe is launched exactly
                // once, by his own client.
                if (!SoNet.IsEnemy(owner, pl) || !Players.IsLocal(pl.data)) continue;
                if (!InCone(origin, dir, range, cos, pl.transform.position, Players.Radius(pl))) continue;
                // The extra 3 of upward push lifts a grounded foe so the sideways push is not lost
                // to the floor.
                SoNet.SoLaunchRpc(pl.playerID, dir.x * push, dir.y * push + 3f, 0.35f, false, true);
            }
        }
    }

    /// <summary>
    /// Technique VIII — Heavy Weather. Thunder strikes every few bullet hits, harder and
    /// heavier. In Block: a rainbow rises over the foes around the stand, turning every
    /// one of them in reach into a snail for a few seconds.
    /// </summary>
    public class SoHeavyWeatherEffect : SoBlockTechnique<SoHeavyWeatherEffect>
    {
        private int hits;
        internal float readyAt;                 // rainbow cooldown

        internal static void ResetAll()
        {
            SoRegistry<SoHeavyWeatherEffect>.ForEach(e => { e.hits = 0; e.readyAt = 0f; });
        }

        internal void OnBulletHit(Player target, Vector2 point)
        {
            if (StandRules.Evolved(player, "Heavy Weather")) return;
            if (!SoNet.CanAct(player)) return;
            if (++hits < Mathf.Max(1, SoCfg.HwEvery.Value)) return;
            hits = 0;
            SoBolt.Strike(player, target, Mathf.Max(0f, SoCfg.HwBoltDamage.Value) * SoNet.Scale(player), true);
            SoLog.Once("heavy_bolt", $"Heavy Weather called lightning on player {target.playerID}.");
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive) return;
            // Unlike Weather Report's gale, the rainbow block also checks the evolved rule.
            if (StandRules.Evolved(player, "Heavy Weather")) return;
            if (TimeStop.IsFrozen(player) || Cine.Now < readyAt) return;
            readyAt = Cine.Now + Mathf.Max(0.5f, SoCfg.HwCooldown.Value);
            Vector2 origin = StandSpirit.PositionOf(player);   // where the stand stands
            float range = Mathf.Max(2f, SoCfg.HwRange.Value);
            float slow = Mathf.Clamp(SoCfg.HwSlow.Value, 0f, 0.9f);
            float noJump = Mathf.Clamp(SoCfg.HwNoJump.Value, 0f, 4f);
            SoRainbowFx(player.playerID, origin.x, origin.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SoHeavyWeatherEffect), nameof(SoRainbowFx), player.playerID, origin.x, origin.y);

            int hit = 0;
            foreach (Player en in PlayerManager.instance.players)
            {
                if (!SoNet.IsEnemy(player, en)) continue;
                Vector2 to = (Vector2)en.transform.position - origin;
                // The range check uses the straight-line distance from the stand spirit, not from
                // the owner's body.
                if (to.magnitude > range) continue;   // beyond the arc: he stands outside the rainbow, untouched
                // A foe behind terrain, as seen from the stand, is skipped.
                if (to.sqrMagnitude > 0.01f && Technique.CastTerrainHit(origin, to.normalized, to.magnitude, out _, out _)) continue;
                SoSnailRpc(player.playerID, en.playerID, slow, noJump);
                // A snail message goes out for each foe; the target's own machine applies the
                // no-jump gate.
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(SoHeavyWeatherEffect), nameof(SoSnailRpc), player.playerID, en.playerID, slow, noJump);
                hit++;
            }
            SoLog.Once("rainbow", $"Heavy Weather rainbow raised ({hit} foe(s) turned into snails).");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Any no-jump gates this owner started are released when the effect is destroyed, so a
            // foe is not left unable to jump.
            try { if (player != null) SoMotion.ReleaseBy(player.playerID); } catch { }
        }

        // -------------------------------------------------------------- networking

        [UnboundRPC]
        public static void SoRainbowFx(int ownerID, float x, float y)
        {
            Player owner = Players.ById(ownerID);
            if (!StandSpirit.Play(owner, "storm", 0.9f, default(Vector2), null))
                StandSpirit.Of(owner)?.Flash(1.2f);
            Sfx.Play("so_rainbow", 0.9f, 1f);
            // The arc is created on every machine and removes itself after its lifetime.
            var arcGo = new GameObject("SV_SoRainbow");           // not parented: the arc lives where the caster stood
            arcGo.AddComponent<SoRainbowArc>().Init(new Vector2(x, y));
            SoFx.Track(arcGo);
        }

        /// <summary>Slows the snailed foe, stops him jumping through the shared <see cref="SoMotion"/> gate
        /// on his own machine, and shows a snail shell above his body.</summary>
        [UnboundRPC]
        public static void SoSnailRpc(int ownerID, int targetID, float slow, float noJump)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead) return;
            try { if (target.data.stats != null && slow > 0f) target.data.stats.RPCA_AddSlow(slow, false); } catch (Exception e) { SoLog.Warn("Snail slow", e); }
            if (Players.IsLocal(target.data))
            {
                // The jump gate is set only on the target's own machine, since that machine drives
                // his movement; the slow and shell show everywhere.
                SoMotion.StartNoJump(target, noJump, ownerID);
            }
            SoAttachFx.Show(target, "SV_SoSnailShell", SoFx.Tex("so_snail", Visuals.StarSprite),
                new Vector2(0, 1.15f), 1.1f, Color.white, noJump + 0.4f, 0f, 0.05f);
            Fx.Ring(target.transform.position, 0.3f, 2.2f, new Color(1f, 0.85f, 0.5f, 0.8f), 0.3f);
        }
    }

    /// <summary>The rainbow: a bright arc that flashes into existence, pulses, and fades.
    /// Local cosmetic only — no damage, no collision. Uses the rainbow sprite when there is one,
    /// else draws nested bands from thin bar segments.</summary>
    public class SoRainbowArc : MonoBehaviour
    {
        private static readonly Color[] Bands =
        {
            new Color(1f, 0.25f, 0.30f), new Color(1f, 0.60f, 0.20f), new Color(1f, 0.95f, 0.30f),
            new Color(0.35f, 1f, 0.45f), new Color(0.35f, 0.7f, 1f), new Color(0.65f, 0.4f, 1f)
        };
        private const float Life = 1.6f;
        private readonly List<SpriteRenderer> segs = new List<SpriteRenderer>();
        private readonly List<Color> cols = new List<Color>();
        private SpriteRenderer tex;                // the rainbow sprite (absent → the bar arc)
        private float age;

        internal void Init(Vector2 origin)
        {
            transform.position = origin;
            var sprite = Fx.Sprite("so_rainbow", 0.5f, 0f);   // faded in by age below
            if (sprite != null)
            {
                tex = Fx.MakeSprite("SV_SoRainbowTex", sprite, new Color(1f, 1f, 1f, 0f), 12, transform);
                tex.transform.localScale = new Vector3(22f, 22f, 1f);
                return;
            }
            const int segsPerBand = 24;
            for (int b = 0; b < Bands.Length; b++)
            {
                // Six bands step inward by 0.55, so the radii run from 10 down to 7.25.
                float r = 10f - b * 0.55f;                  // nested arcs, each band a bit smaller
                var prev = new Vector2(-r, 0f);
                for (int i = 1; i <= segsPerBand; i++)
                {
                    float t = Mathf.PI * (1f - i / (float)segsPerBand);   // π → 0, left foot to right foot
                    var p = new Vector2(Mathf.Cos(t) * r, Mathf.Sin(t) * r);
                    var sr = Fx.MakeSprite("SV_SoRainbowSeg", Fx.BeamSprite, Color.clear, 12, transform);
                    // Each segment is stretched from the previous point to the next one and placed
                    // at the previous point; 24 segments per band means 144 renderers in the
                    // fallback arc.
                    Fx.Stretch(sr, prev, p, 0.6f);
                    sr.transform.localPosition = new Vector3(prev.x, prev.y, 0f);
                    segs.Add(sr);
                    cols.Add(Bands[b]);
                    prev = p;
                }
            }
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= Life) { Destroy(gameObject); return; }
            // The brightness rises over the first 0.25 s and falls over the last 0.5 s; for
            // example, at age 1.35 of 1.6 it is (0.25 / 0.5) = 0.5.
            float env = Mathf.Clamp01(age / 0.25f) * Mathf.Clamp01((Life - age) / 0.5f);
            float pulse = 0.85f + 0.15f * Mathf.Sin(age * 14f);
            if (tex != null) tex.color = new Color(1f, 1f, 1f, 0.80f * env * pulse);
            for (int i = 0; i < segs.Count; i++)
            {
                if (segs[i] == null) continue;
                var c = cols[i];
                c.a = 0.55f * env * pulse;
                segs[i].color = c;
            }
            transform.localScale = Vector3.one * (0.85f + 0.15f * Mathf.Clamp01(age / 0.3f));   // a quick bloom
        }
    }

    // =====================================================================
    // Technique IX — Frog Rain. The owner's machine starts a storm of frogs on the nearest
    // enemy: the whole run is ONE event carrying a seed, so every client derives the same
    // spawn and launch schedule locally.
    // =====================================================================

    public class SoFrogRainEffect : SoTechnique<SoFrogRainEffect>
    {
        private float nextAt;

        internal static void RearmAll()
        {
            // Re-arming sets one second of grace after the reset, so frogs never fall on the first
            // frame of a round.
            SoRegistry<SoFrogRainEffect>.ForEach(e => e.nextAt = Cine.Now + 1f);
        }

        internal static int Frogs(Player p)
        {
            int copies = Copies.Capped<SoFrogRainEffect>(p, SoCfg.FrMaxCopies.Value);
            // Copies past the first add frogs per copy, and the total is held to 1..30; for
            // example, base 5, +2 each, three copies gives 9.
            return Mathf.Clamp(SoCfg.FrFrogs.Value + Mathf.Max(0, SoCfg.FrFrogsPerCopy.Value) * (copies - 1), 1, 30);
        }

        private void Update()
        {
            if (!IsLocal || Cine.Now < nextAt || !SoNet.CanAct(player)) return;
            try
            {
                // The target being in range is the signal; a player who stands clear simply
                // never gets rained on.
                Player target = SoNet.Nearest(player, transform.position, Mathf.Max(2f, SoCfg.FrRange.Value), false);
                // With no target in range the effect checks again every quarter second instead of
                // waiting the full interval.
                if (target == null) { nextAt = Cine.Now + 0.25f; return; }
                nextAt = Cine.Now + Mathf.Max(1f, SoCfg.FrInterval.Value);
                // The seed starts at 1, so it is never zero.
                int seed = UnityEngine.Random.Range(1, int.MaxValue);   // ONE draw, shared by every client
                float seconds = Mathf.Clamp(SoCfg.FrSeconds.Value, 0.4f, 4f);
                int frogs = Frogs(player);
                SoFrogRainRpc(player.playerID, target.playerID, seed, frogs, seconds);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(SoFrogRainEffect), nameof(SoFrogRainRpc),
                    player.playerID, target.playerID, seed, frogs, seconds);
                SoLog.Once("frogs", $"Frog Rain started on player {target.playerID} ({frogs} frogs).");
            }
            catch (Exception e) { SoLog.Warn("Frog Rain", e); }
        }

        /// <summary>Everyone streams the same frogs: spawn offsets and launch times derived from the one seed.</summary>
        [UnboundRPC]
        public static void SoFrogRainRpc(int ownerID, int targetID, int seed, int frogs, float seconds)
        {
            Player owner = Players.ById(ownerID), target = Players.ById(targetID);
            if (owner == null || target == null) return;
            var stormGo = new GameObject("SV_SoFrogStorm");    // the storm tracks the target from where it stands
            stormGo.AddComponent<SoFrogStorm>().Init(owner, target, seed, frogs, seconds);
            SoFx.Track(stormGo);
            StandSpirit.Of(owner)?.Flash(0.7f);
            Sfx.Play("so_frog", 0.7f, 0.9f);
        }

        /// <summary>A frog hit the foe: everyone sees the splash, and the slow lands on the foe.</summary>
        [UnboundRPC]
        public static void SoFrogHitRpc(int targetID, float x, float y, float slow)
        {
            Player target = Players.ById(targetID);
            var at = new Vector2(x, y);
            Fx.Sparks(at, Vector2.up, 160f, 6, 3f, 8f, SoColors.Poison, 0.3f, 0.12f);
            Fx.Flash(at, 1.2f, SoColors.A(SoColors.Poison, 0.7f), 0.12f);
            Sfx.Play("so_frog", 0.55f, UnityEngine.Random.Range(1.05f, 1.3f));
            // The splash shows even when the target is gone or dead; only the slow needs a live
            // target with stats.
            if (target == null || target.data == null || target.data.dead || target.data.stats == null || slow <= 0f) return;
            try { target.data.stats.RPCA_AddSlow(slow, false); } catch (Exception e) { SoLog.Warn("Frog slow", e); }
        }
    }
}
