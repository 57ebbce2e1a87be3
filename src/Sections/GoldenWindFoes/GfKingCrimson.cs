using System;
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWindFoes
{
    /// <summary>
    /// On block, erases time for KcErase seconds: the player's movement is boosted, shooting is
    /// locked and empowered shots are armed. An Epitaph strike on the nearest foe follows, and all
    /// clients replay it through RPCs.
    /// </summary>
    public class GfKingCrimsonEffect : Core.BlockTechnique
    {
        private static readonly List<GfKingCrimsonEffect> All = new List<GfKingCrimsonEffect>();
        private float readyAt;
        private float strikeAt;
        private bool strikePending;
        private float speedBoost = 1f;

        /// <summary>
        /// Erased flags and the boosts are always cleared. The cooldown is reset only at battle
        /// start, so a cooldown carries over between rounds.
        /// </summary>
        internal static void ResetAll(bool battleStart)
        {
            Core.StandCounters.ClearAllErased();
            foreach (GfKingCrimsonEffect k in All.ToArray())
            {
                if (k == null) continue;
                k.strikePending = false;
                k.EndBoost();
                if (battleStart) k.readyAt = 0f;
            }
        }

        internal static bool Erasing(Player p)
        {
            return p != null && Core.StandCounters.IsErased(p) && p.GetComponent<GfKingCrimsonEffect>() != null;
        }

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
            // Guards is a shared counter for every live instance, so Awake and OnDestroy must stay
            // paired.
            Core.StandCounters.Guards++;
            GfLive.Add();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
            Core.StandCounters.Guards--;
            GfLive.Remove();
            EndBoost();
            if (player != null) Core.StandCounters.ClearErased(player.playerID);
        }

        /// <summary>
        /// Disabling the component drops a pending strike and undoes the speed boost, so the
        /// movementSpeed stat isn't left multiplied.
        /// </summary>
        private void OnDisable()
        {
            strikePending = false;
            EndBoost();
            if (player != null) Core.StandCounters.ClearErased(player.playerID);
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Cine.Now < readyAt || Core.TimeStop.IsFrozen(player)) return;
            float erase = Mathf.Clamp(GfCfg.KcErase.Value, 0.2f, 3f);
            // The cooldown is never shorter than the erase plus 0.5 s, so a new erase can't start
            // while a strike is still pending.
            readyAt = Cine.Now + Mathf.Max(erase + 0.5f, GfCfg.KcCooldown.Value);
            GfKcErase(player.playerID, erase);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(GfKingCrimsonEffect), nameof(GfKcErase), player.playerID, erase);
            // Shots stay armed 6 s past the erase, so they can still be fired after the input lock
            // ends.
            if (GfKingCrimsonShots.Kind >= 0) Core.StandGun.Arm(player, GfKingCrimsonShots.Kind, Mathf.Max(1, GfCfg.KcShots.Value), erase + 6f);
            strikePending = true;
            strikeAt = Cine.Now + erase;
            StartBoost(Mathf.Clamp(GfCfg.KcEraseSpeed.Value, 1f, 2.5f));
            GfLog.Once("kc_erase", string.Format("King Crimson erased time ({0:0.0}s, move x{1:0.0}).", erase, speedBoost));
        }

        private void StartBoost(float k)
        {
            // Any earlier boost is undone first, so the multipliers never stack on movementSpeed.
            EndBoost();
            if (data == null || data.stats == null || k <= 1.001f) return;
            speedBoost = k;
            data.stats.movementSpeed *= k;
        }

        private void EndBoost()
        {
            // The same factor is divided out that was multiplied in, which brings movementSpeed
            // back to its earlier value.
            if (speedBoost <= 1.001f) return;
            if (data != null && data.stats != null) data.stats.movementSpeed /= speedBoost;
            speedBoost = 1f;
        }

        private void Update()
        {
            if (!strikePending || !IsLocal) return;
            if (!Alive) { strikePending = false; EndBoost(); return; }
            // A time stop holds the strike back, and it fires once the stop ends.
            if (Cine.Now < strikeAt || Core.TimeStop.IsFrozen(player)) return;
            strikePending = false;
            EndBoost();
            try { Strike(); }
            catch (Exception e) { GfLog.Warn("kc_strike", "King Crimson strike: " + e); }
        }

        private void Strike()
        {
            Vector2 at = Core.StandSpirit.PositionOf(player);
            Player target = GfAim.Nearest(player, transform.position, Mathf.Max(1f, GfCfg.KcRange.Value), false);
            int targetID = -1;
            bool blocked = false;
            if (target != null)
            {
                targetID = target.playerID;
                Vector2 dir = GfNet.DirTo(at, target.transform.position);
                // GfNet.Hit returning false is read as the target blocking; a blocked strike skips
                // the knockback.
                blocked = !GfNet.Hit(player, target, GfCfg.KcStrikeDamage.Value * Core.Technique.DamageScale(Gun), dir);
                // The 0.35 upward bias lifts the knockback off the ground before the vector is
                // normalized.
                if (!blocked) GfNet.Launch(target, (dir + Vector2.up * 0.35f).normalized * GfCfg.KcLaunch.Value, 0.5f, true, false);
            }
            GfKcStrike(player.playerID, targetID, blocked);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(GfKingCrimsonEffect), nameof(GfKcStrike), player.playerID, targetID, blocked);
            GfLog.Once("kc_strike", string.Format("King Crimson's Epitaph strike fired (target {0}, blocked {1}).", target != null ? target.playerID.ToString() : "none", blocked));
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void GfKcErase(int playerID, float seconds)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;
            Core.StandCounters.SetErased(playerID, Cine.Now + seconds);
            GfEraseAura.Show(p, seconds, GfColors.Crimson);
            Sfx.Play("gf_erase", 0.9f);
            if (!Core.StandSpirit.Play(p, "erase", seconds + 0.1f, AimOf(p)))
            {
                Core.StandSpirit s = Core.StandSpirit.Of(p);
                if (s != null) s.Flash(1.5f);
            }
            if (Core.BodyVisibility.Visible(p))
            {
                Vector2 at = p.transform.position;
                Fx.Flash(at, 5f, GfColors.A(GfColors.Crimson, 0.6f), 0.18f);
                Fx.Ring(at, 0.5f, 9f, GfColors.A(GfColors.Crimson, 0.8f), 0.35f);
            }
            Fx.Shake(Vector2.up * 0.4f);
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void GfKcStrike(int playerID, int targetID, bool blocked)
        {
            // The erased flag is cleared on every client before anything else, so the input lock
            // ends even when the player can't be found.
            Core.StandCounters.ClearErased(playerID);
            Player p = Players.ById(playerID);
            if (p == null) return;
            GfEraseAura.End(p);
            Sfx.Play("gf_epitaph");
            Player target = Players.ById(targetID);
            // When there is no living target the spirit is cancelled and only a collapsing ring
            // plays.
            if (target == null || target.data == null || target.data.dead)
            {
                Core.StandSpirit s = Core.StandSpirit.Of(p);
                if (s != null) s.Cancel();
                if (Core.BodyVisibility.Visible(p)) Fx.Ring(p.transform.position, 6f, 0.4f, GfColors.A(GfColors.Crimson, 0.7f), 0.25f);
                return;
            }
            Vector2 tPos = target.transform.position;
            Vector2 dir = GfNet.DirTo(Core.StandSpirit.PositionOf(p), tPos);
            if (!Core.StandSpirit.Play(p, "epitaph", 0.55f, dir, target))
            {
                Core.StandSpirit sp = Core.StandSpirit.Of(p);
                if (sp != null) sp.StrikeAt(target, 0.3f);
            }
            if (blocked)
            {
                Fx.Sparks(tPos - dir * 0.5f, -dir, 120f, 8, 5f, 11f, new Color(1f, 1f, 1f, 0.9f), 0.2f, 0.1f);
                return;
            }
            Core.StandFx.Impact(tPos, dir, 1.3f, GfColors.A(GfColors.Crimson, 0.95f), true);
            Vector2 perp = new Vector2(-dir.y, dir.x);
            Fx.Beam(tPos - dir * 1.6f + perp * 1.2f, tPos + dir * 1.6f - perp * 1.2f, 0.3f, GfColors.A(GfColors.Crimson, 0.95f), 0.25f);
            Fx.Beam(tPos - dir * 1.6f - perp * 0.6f, tPos + dir * 1.6f + perp * 0.6f, 0.18f, GfColors.A(GfColors.Mirror, 0.85f), 0.2f);
            Fx.Shake(dir * 0.8f);
        }

        internal static Vector2 AimOf(Player p)
        {
            if (p == null || p.data == null) return Vector2.right;
            Vector2 aim = p.data.aimDirection;
            // Very short aim vectors fall back to facing right, to avoid normalizing a near-zero
            // vector.
            return aim.sqrMagnitude > 0.01f ? aim.normalized : Vector2.right;
        }

        internal static void SkippedFx(Vector2 at)
        {
            Fx.Sparks(at, Vector2.up, 360f, 6, 3f, 8f, GfColors.A(GfColors.Crimson, 0.9f), 0.25f, 0.1f);
            Fx.Flash(at, 1.2f, GfColors.A(GfColors.Crimson, 0.5f), 0.12f);
            GfLog.Once("kc_skip", "King Crimson's erased time skipped a hit.");
        }
    }

    internal static class GfKingCrimsonShots
    {
        internal static int Kind = -1;

        internal static void Register()
        {
            // Register returns a negative value when no slot is free; Kind stays below 0 and
            // OnBlock then skips arming.
            Kind = Core.StandGun.Register(new Core.StandGun.Kind
            {
                Name = "King Crimson",
                OnBullet = (go, owner) =>
                {
                    ProjectileHit ph = go.GetComponent<ProjectileHit>();
                    if (ph != null) ph.damage *= Mathf.Max(0f, GfCfg.KcShotDamage.Value);
                    Core.StandGun.AddGlow(go, GfColors.A(GfColors.Crimson, 0.9f), 1.3f);
                    GfTrail.Add(go, GfColors.Crimson, 0.03f);
                    GfLog.Once("kc_shot", "Empowered King Crimson shot set up for the first time.");
                },
                OnHitFx = (owner, target, at) =>
                {
                    Color red = GfColors.Crimson;
                    Fx.Flash(at, 2.2f, GfColors.A(red, 0.85f), 0.16f);
                    Fx.Beam(at + new Vector2(-1.1f, 1.1f), at + new Vector2(1.1f, -1.1f), 0.18f, GfColors.A(red, 0.9f), 0.2f);
                    Fx.Beam(at + new Vector2(-1.1f, -1.1f), at + new Vector2(1.1f, 1.1f), 0.18f, GfColors.A(red, 0.9f), 0.2f);
                }
            });
            if (Kind < 0) GfLog.Warn("kc_kind", "StandGun had no room for King Crimson's shot kind; crimson shots are off.");
        }
    }

    /// <summary>Leaves a trail of sparks behind a moving shot.</summary>
    public class GfTrail : MonoBehaviour
    {
        internal static void Add(GameObject bullet, Color c, float every)
        {
            if (bullet == null) return;
            // Calling this again on the same bullet reuses the existing trail and updates its
            // settings.
            GfTrail trail = bullet.GetComponent<GfTrail>() ?? bullet.AddComponent<GfTrail>();
            trail.color = c;
            // Spawn intervals under 0.015 s are raised to 0.015 s to limit the spark count.
            trail.every = Mathf.Max(0.015f, every);
            trail.last = bullet.transform.position;
        }

        private Color color;
        private float every;
        private float next;
        private Vector3 last;

        private void Update()
        {
            if (Cine.Now < next) return;
            next = Cine.Now + every;
            Vector3 at = transform.position;
            Vector2 move = (Vector2)(last - at);
            last = at;
            // A shot that moved less than 0.02 units since the last sample spawns nothing. The
            // sparks fly back along the path the shot came from.
            if (move.sqrMagnitude < 0.0004f) return;
            Fx.Spark(at, move.normalized * UnityEngine.Random.Range(1f, 3f) + UnityEngine.Random.insideUnitCircle, 0.13f, GfColors.A(color, 0.85f), 0.28f, 17);
        }
    }
}
