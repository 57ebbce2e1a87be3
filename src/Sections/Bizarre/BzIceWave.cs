/*
 * Turns a block into an ice wave around the blocker. BzGentlyWeeps and BzAbsoluteZero each act
 * only for a local, living, unfrozen owner whose clamped cooldown has run out, and pass a radius,
 * a shard cap and a freeze time to BzIceWave.Cast. A freeze time of zero means a chill; anything
 * above it means a freeze. Cast runs on the caster's client, where it counts nearby enemy bullets,
 * plays BzIceWaveRpc on every client to erase them and draw the wave, and hits nearby enemies who
 * are not blocking. It then throws one ice shard back for each bullet it counted.
 */
using System;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>Gently Weeps and Absolute Zero: an omnidirectional ice field that freezes every enemy
    /// bullet it touches back into a shard fan and chills or (Absolute Zero) freezes nearby players.</summary>
    public class BzGentlyWeeps : BlockTechnique
    {
        /// <summary>
        /// Every live instance, added in Awake and removed in OnDestroy, so RearmAll can reach them
        /// all.
        /// </summary>
        internal static readonly System.Collections.Generic.List<BzGentlyWeeps> All = new System.Collections.Generic.List<BzGentlyWeeps>();
        /// <summary>
        /// Time.time before which a block does nothing; 0 means ready.
        /// </summary>
        private float readyAt;
        protected override void Awake() { base.Awake(); All.Add(this); BzLive.Add(); }
        protected override void OnDestroy() { base.OnDestroy(); All.Remove(this); BzLive.Remove(); }
        internal static void RearmAll() { foreach (var b in All) if (b != null) b.readyAt = 0f; }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Time.time < readyAt || TimeStop.IsFrozen(player)) return;
            if (GetComponent<BzAbsoluteZero>() != null) return;     // Absolute Zero casts the wave when both are held
            // The cooldown is clamped to 1–7 seconds whatever the config holds.
            readyAt = Time.time + Mathf.Clamp(BzCfg.GwCooldown.Value, 1f, 7f);
            int copies = Copies.Capped<BzGentlyWeeps>(player, Mathf.Max(1, BzCfg.GwMaxCopies.Value));
            // The radius grows by one step per extra copy, e.g. base 4, 1 per copy and 3 copies
            // give 4 + 1·2 = 6, and is then clamped to 1–15.
            float radius = Mathf.Clamp(BzCfg.GwRadius.Value + BzCfg.GwRadiusPerCopy.Value * (copies - 1), 1f, 15f);
            // A freeze time of 0 makes Cast chill instead of freeze and play the smaller wave.
            BzIceWave.Cast(player, radius, Mathf.Clamp(BzCfg.GwMaxShards.Value, 0, 16), 0f);
            BzLog.Once("gw_block", $"Gently Weeps: first air freeze (radius {radius:0.0}).");
        }
    }

    public class BzAbsoluteZero : BlockTechnique
    {
        internal static readonly System.Collections.Generic.List<BzAbsoluteZero> All = new System.Collections.Generic.List<BzAbsoluteZero>();
        private float readyAt;
        protected override void Awake() { base.Awake(); All.Add(this); BzLive.Add(); }
        protected override void OnDestroy() { base.OnDestroy(); All.Remove(this); BzLive.Remove(); }
        internal static void RearmAll() { foreach (var b in All) if (b != null) b.readyAt = 0f; }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Time.time < readyAt || TimeStop.IsFrozen(player)) return;
            readyAt = Time.time + Mathf.Clamp(BzCfg.AzCooldown.Value, 1f, 7f);
            float radius = Mathf.Clamp(BzCfg.AzRadius.Value, 1f, 18f);
            // There is no copy scaling here: the radius is clamped to 1–18 and the freeze lasts
            // 0.1–2 seconds, so this wave always freezes.
            BzIceWave.Cast(player, radius, Mathf.Clamp(BzCfg.AzMaxShards.Value, 0, 16),
                Mathf.Clamp(BzCfg.AzFreezeSeconds.Value, 0.1f, 2f));
            BzLog.Once("az_block", $"Absolute Zero: first freezing wave (radius {radius:0.0}).");
        }
    }

    public static class BzIceWave
    {
        internal static void Cast(Player owner, float radius, int maxShards, float freezeSeconds)
        {
            var center = (Vector2)owner.transform.position;
            // Bullets are counted before the RPC below erases them; in the other order nothing
            // would be left to count and no shards would fly.
            int n = 0;
            foreach (var b in Bullets.AllNoCopy())
                if (b.Go != null && Bullets.IsEnemyOf(b, owner) && Vector2.Distance(b.Go.transform.position, center) <= radius) n++;
            // The direct call plays the erase and visuals on this client, and RPC_Others repeats
            // it elsewhere; the flag says whether this is the freezing variant.
            BzIceWaveRpc(owner.playerID, center.x, center.y, radius, freezeSeconds > 0f);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(BzIceWave), nameof(BzIceWaveRpc), owner.playerID, center.x, center.y, radius,
                    freezeSeconds > 0f);
            foreach (var p in BzAim.Enemies(owner))
            {
                // A player counts as inside when their edge is within the radius, so their body
                // radius is added.
                if (Vector2.Distance(p.transform.position, center) > radius + Players.Radius(p)) continue;
                // Enemies who are blocking at that moment are left alone.
                if (BzNet.Blocking(p)) continue;
                if (freezeSeconds > 0f) BzWhiteAlbum.TryFreeze(owner, p, freezeSeconds);
                else BzWhiteAlbum.Chill(owner, p);
            }
            // One shard per caught bullet, up to maxShards; with no caught bullets there is no
            // volley.
            int shards = Mathf.Min(n, maxShards);
            if (shards <= 0) return;
            var target = BzAim.Nearest(owner, center, 35f, false);
            // Shards head for the nearest enemy within 35 units, or straight up if there is none.
            var dir = target != null ? (Vector2)target.transform.position - center : Vector2.up;
            float dmg = Mathf.Max(0f, BzCfg.GwShardDamage.Value) * BzNet.Scale(owner);
            // The fan widens 14 degrees per shard and stops at 90, e.g. 3 shards span 42 degrees
            // and 7 or more span 90.
            BzOrb.Volley(owner, BzOrbKind.Ice, BzAim.SpiritOrigin(owner), dir, shards,
                Mathf.Min(90f, 14f * shards), Mathf.Max(5f, BzCfg.GwShardSpeed.Value), dmg, target, 5);
            BzLog.Once("gw_shards", $"White Album threw frozen bullets back as ice shards for the first time ({shards}).");
        }

        [UnboundRPC]
        public static void BzIceWaveRpc(int ownerID, float x, float y, float radius, bool big)
        {
            var owner = Players.ById(ownerID);
            if (owner == null) return;
            var c = new Vector2(x, y);
            // Each receiving client clamps the radius again, to 0.5–20.
            float r = Mathf.Clamp(radius, 0.5f, 20f);
            // A capsule whose two ends are the same point is a circle; a failed erase is logged so
            // the visuals below still play.
            try { Bullets.EraseInCapsule(c, c, r, owner, BzColors.Ice); }
            catch (Exception e) { BzLog.Warn("wave_erase", "Ice wave bullet erase: " + e.Message); }
            Fx.Ring(c, 0.6f, r * 2f, BzColors.A(BzColors.Ice, 0.95f), big ? 0.45f : 0.35f);
            Fx.Ring(c, 0.3f, r * 1.6f, BzColors.A(Color.white, 0.7f), 0.3f);
            Fx.Flash(c, r * 1.2f, BzColors.A(BzColors.Ice, big ? 0.4f : 0.28f), 0.25f);
            int shardCount = big ? 26 : 16;
            for (int i = 0; i < shardCount; i++)
            {
                // Shard sprites are spaced evenly around the circle, e.g. 16 sit 22.5 degrees
                // apart, start 40–95% of the way out and drift outward.
                float a = i * Mathf.PI * 2f / shardCount;
                var o = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                Fx.Drift(BzSprites.IceShard, c + o * r * UnityEngine.Random.Range(0.4f, 0.95f),
                    o * UnityEngine.Random.Range(1f, 4f), UnityEngine.Random.Range(0.3f, 0.6f),
                    Color.white, 0.45f, UnityEngine.Random.Range(-200f, 200f), 17);
            }
            var spirit = StandSpirit.Of(owner);
            if (spirit != null) spirit.Flash();
            if (big) Fx.Shake(Vector2.up * 0.7f);
            Sfx.Play(big ? "bz_freeze" : "bz_chill", 1f, big ? 0.85f : 1f);
        }
    }
}
