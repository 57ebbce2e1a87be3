/*
 * Adds a block-triggered time stop with a delayed punch and a heal. On a local block off cooldown
 * it either starts a merged road-roller opener and then watches for the "sv_road_roller" cine run
 * to finish, or calls Stop, which starts Core.TimeStop, throws knives, drops a merged roller and
 * arms the punch. Update fires the punch PunchDelay seconds into the stop and drives the roller
 * watch; both paths heal through RealityOverwrite. The acting client applies damage, launch and
 * heal, and the RPCs carry only visuals to other clients.
 */
using System;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
namespace StandverseCards.Sections.OverHeaven
{
    public class OhTwohEffect : BlockTechnique, IOhReset
    {
        /// <summary>
        /// Seconds after the stop starts before the punch lands.
        /// </summary>
        const float PunchDelay = 0.4f;
        const float KnifeDelay = 0.95f;
        /// <summary>
        /// How long to wait for the roller cine run to appear after a successful opener.
        /// </summary>
        const float OpenerWatch = 0.6f;
        float readyAt;
        /// <summary>
        /// -1 means no punch pending; otherwise the Cine.Now at which the current stop began.
        /// </summary>
        float stopAt = -1f;
        bool punched;
        /// <summary>
        /// -1 means no roller watch; rollerSeen records that the run has appeared.
        /// </summary>
        float watchUntil = -1f;
        bool rollerSeen;
        protected override void Awake()
        {
            base.Awake();
            OhReset.All.Add(this);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            OhReset.All.Remove(this);
        }
        public void ResetPoint(bool battleStart)
        {
            if (battleStart)
                readyAt = 0f;
            stopAt = watchUntil = -1f;
            rollerSeen = false;
        }
        static float StopSeconds() => Mathf.Clamp(OhCfg.TwSeconds.Value, 0.5f, 3f);
        /// <summary>
        /// The cycle counts from the start: TwSeconds 5 clamps to 3, and TwCooldown 1 gives a
        /// 4-second cycle.
        /// </summary>
        static float Cycle() => StopSeconds() + Mathf.Max(0.5f, OhCfg.TwCooldown.Value);
        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Cine.Now < readyAt || Core.TimeStop.IsFrozen(player))
                return;
            // Stop is handed to TryOpener as a callback; if the opener is not taken, Stop runs
            // now.
            if (Sections.Stardust.ScTheWorld.RollerMerged(player)
                && Sections.Stardust.ScCine.TryOpener(player, AimOwner(), Stop))
            {
                readyAt = Cine.Now + Cycle();
                watchUntil = Cine.Now + OpenerWatch;
                rollerSeen = false;
                OhLog.Once("twoh_opener", "The World Over Heaven: the ROAD ROLLER DA! opener (merged block).");
            }
            else
                Stop();
        }

        private void Stop()
        {
            // These checks are repeated because Stop may run as the opener's callback, not only
            // right after OnBlock's own checks.
            if (!IsLocal || !Alive || Core.TimeStop.IsFrozen(player))
                return;
            float s = StopSeconds();
            // Nothing else changes if TimeStop.Begin refuses, so the cooldown is not spent on a
            // failed stop.
            if (!Core.TimeStop.Begin(player, s, new Core.TimeStopOptions
            {
                HangOwnShots = true,
                HangAfter = 0.15f,
                FreezeBullets = true,
                DeferKnockback = true,
                ScreenTint = true,
                Tint = new Color(0.86f, 0.8f, 0.55f, 1f),
                BeginSound = "oh_stop",
                EndSound = "oh_resume",
            }))
                return;
            readyAt = Cine.Now + Cycle();
            if (OhShots.StandKind >= 0)
                StandGun.Window(player, OhShots.StandKind, s + 0.15f);
            stopAt = Cine.Now;
            punched = false;
            // Starting a stop cancels any pending roller watch.
            watchUntil = -1f;
            bool thrown = Sections.Stardust.ScTheWorld.ThrowFor(player, KnifeDelay);
            bool merged = Sections.Stardust.ScTheWorld.RollerMerged(player);
            if (merged)
                Sections.Stardust.ScRoller.DropMerged(player);
            OhLog.Once("twoh_stop", string.Format("The World Over Heaven stopped time ({0:0.0}s, The World's knives {1}, Road Roller Da {2}).", s, thrown, merged));
        }
        void Update()
        {
            if (!IsLocal)
                return;
            if (watchUntil >= 0f)
                WatchRoller();
            if (stopAt < 0f)
                return;
            // If the stop ended early or the owner died, the pending punch is dropped rather than
            // fired later.
            if (!Alive || !Core.TimeStop.IsStopping(player))
            {
                stopAt = -1f;
                return;
            }
            if (punched || Cine.Now - stopAt < PunchDelay)
                return;
            // Clearing stopAt as well as setting punched allows one punch per stop.
            punched = true;
            stopAt = -1f;
            try
            {
                Punch();
            }
            catch (Exception e)
            {
                OhLog.Warn("twoh_punch", "Overwrite punch: " + e);
            }
        }
        private void WatchRoller()
        {
            // While the roller run is active it is marked seen; if it never appears before
            // watchUntil the watch ends; once seen and gone, the heal happens once. After it is
            // seen, watchUntil no longer limits the wait.
            CineRun run = Cine.RunOf(player.playerID);
            if (run != null && run.Id == "sv_road_roller")
            {
                rollerSeen = true;
                return;
            }
            if (!rollerSeen)
            {
                if (Cine.Now > watchUntil)
                    watchUntil = -1f;
                return;
            }
            watchUntil = -1f;
            rollerSeen = false;
            if (!Alive)
                return;
            float taken = RealityOverwrite();
            if (taken <= 0f)
                return;
            OhTwHeal(player.playerID);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(OhTwohEffect), "OhTwHeal", new object[] { player.playerID });
            OhLog.Once("twoh_roller_heal", string.Format("The World Over Heaven: Reality Overwrite healed {0:0} after ROAD ROLLER DA!.", taken));
        }
        private float RealityOverwrite()
        {
            // Heals damage taken within the last TwHealWindow seconds (clamped to 0..3.5), capped
            // by TwHealCap: 80 taken with cap 50 heals 50. Less than 1 point or full health heals
            // nothing and returns 0.
            float taken = Mathf.Min(OhHistory.DamageTaken(player, Mathf.Clamp(OhCfg.TwHealWindow.Value, 0f, 3.5f)), Mathf.Max(0f, OhCfg.TwHealCap.Value));
            if (taken < 1f || data.health >= data.maxHealth)
                return 0f;
            OhNet.Heal(player, taken);
            OhLog.Once("twoh_heal", string.Format("Reality Overwrite healed {0:0} damage.", taken));
            return taken;
        }
        private void Punch()
        {
            Player target = OhNet.Nearest(player, transform.position, Mathf.Max(1f, OhCfg.TwRange.Value));
            if (target == null)
                return;
            Vector2 dir = OhNet.DirTo(StandSpirit.PositionOf(player), target.transform.position);
            OhNet.Unblockable(player, target, Mathf.Max(0f, OhCfg.TwPunch.Value) * DamageScale(Gun), dir, false, false);
            // The launch aims slightly upward: direction (1, 0) becomes (1, 0.3), normalized to
            // about (0.958, 0.287), then scaled by TwLaunch.
            OhNet.Launch(target, (dir + Vector2.up * 0.3f).normalized * Mathf.Max(0f, OhCfg.TwLaunch.Value), 0.5f);
            // The heal amount goes into the RPC so other clients show heal effects only when
            // something was healed.
            float taken = RealityOverwrite();
            OhTwPunch(player.playerID, target.playerID, taken);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(OhTwohEffect), "OhTwPunch", new object[] { player.playerID, target.playerID, taken });
            OhLog.Once("twoh_punch", string.Format("The World Over Heaven overwrote player {0} with a punch.", target.playerID));
        }

        [UnboundRPC]
        public static void OhTwPunch(int playerID, int targetID, float heal)
        {
            Player p = Players.ById(playerID);
            Player target = Players.ById(targetID);
            if (p == null || target == null)
                return;
            Vector2 tp = target.transform.position;
            Vector2 dir = OhNet.DirTo(StandSpirit.PositionOf(p), tp);
            // Falls back to a plain strike when the overwrite clip does not play.
            if (!StandSpirit.Play(p, "overwrite", 0.45f, tp - (Vector2)p.transform.position, target))
            {
                StandSpirit s = StandSpirit.Of(p);
                if (s != null)
                    s.StrikeAt(target, 0.35f);
            }
            Sfx.Play("oh_overwrite");
            StandFx.Impact(tp, dir, 1.4f, OhColors.A(OhColors.Heaven, 0.95f), true);
            // Seven cracks spaced about 51.4 degrees apart (360 / 7) with up to 12 degrees of
            // jitter; each has an inner beam from the target and an outer beam going on past a
            // sideways-offset tip.
            for (int i = 0; i < 7; i++)
            {
                float a = (i * 51.4f + UnityEngine.Random.Range(-12f, 12f)) * Mathf.Deg2Rad;
                Vector2 v = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                Vector2 tip = tp + v * UnityEngine.Random.Range(0.8f, 1.4f) + new Vector2(-v.y, v.x) * UnityEngine.Random.Range(-0.3f, 0.3f);
                Fx.Beam(tp, tip, 0.12f, OhColors.A(Color.white, 0.95f), 0.6f);
                Fx.Beam(tip, tip + v * UnityEngine.Random.Range(0.8f, 1.6f), 0.08f, OhColors.A(OhColors.Heaven, 0.9f), 0.6f);
            }
            Fx.Shake(dir * 1f);
            if (heal > 0f)
                HealFx(p);
        }
        [UnboundRPC]
        public static void OhTwHeal(int playerID)
        {
            Player p = Players.ById(playerID);
            if (p != null)
                HealFx(p);
        }
        private static void HealFx(Player p)
        {
            // Visual only; skipped for hidden bodies.
            if (p == null || !BodyVisibility.Visible(p))
                return;
            Vector2 pos = p.transform.position;
            for (int i = 0; i < 6; i++)
                Fx.Drift(Visuals.GlowSprite, pos + UnityEngine.Random.insideUnitCircle * 0.7f, Vector2.up * UnityEngine.Random.Range(1.5f, 3f), 0.35f, OhColors.A(OhColors.Heaven, 0.6f), 0.5f);
            Fx.Ring(pos, 0.3f, 2.2f, OhColors.A(OhColors.Heaven, 0.6f), 0.3f);
        }
    }
}
