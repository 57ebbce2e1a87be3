/*
 * Runs The World's block ability. Blocking starts a time stop owned by the bearer, and a timeline
 * in Update then plays the throw animation on every client and fires a knife volley locally.
 * OnBlock gates the ability on cooldown, evolution and freeze; with Road Roller Da it first tries
 * ScCine.TryOpener, handing it Stop. Stop sets stopAt, and Update times the throw from that point;
 * ThrowFor restarts that clock. RearmAll clears cooldowns and cancels pending throws. A static
 * list of live instances lets static helpers such as StopMoveMult and the move patch find bearers.
 */
using System.Collections.Generic;
using UnboundLib;
using UnityEngine;
using Object = UnityEngine.Object;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.Stardust
{
    /// <summary>
    /// The World stops time when its bearer blocks, then throws a volley of knives into the stopped
    /// world.
    /// </summary>
    public class ScTheWorld : BlockTechnique
    {
        internal static readonly List<ScTheWorld> All = new List<ScTheWorld>();
        /// <summary>
        /// Stand gun kind id set by RegisterKind; while it is -1, Stop opens no knife window.
        /// </summary>
        internal static int KnifeKind = -1;

        /// <summary>
        /// Cine time the current stop began, or -1 when no throw is pending.
        /// </summary>
        private float stopAt = -1f;
        private float throwAt = ThrowAt;
        private float readyAt;
        private bool thrown;

        /// <summary>
        /// Default delay, in seconds after the stop begins, before the throw animation plays.
        /// </summary>
        private const float ThrowAt = 0.62f;
        private const float ThrowClip = 0.5f;
        private const float Release = 0.52f;

        internal const string OverHeaven = "The World Over Heaven";

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
        }

        internal static void RearmAll()
        {
            foreach (var b in All)
            {
                if (b == null) continue;
                // Clearing readyAt lets the next block fire at once; setting stopAt to -1 cancels
                // any throw still pending.
                b.readyAt = 0f;
                b.stopAt = -1f;
            }
        }

        /// <summary>
        /// The World's bearer moves at its configured speed while its own stop holds.
        /// </summary>
        internal static float StopMoveMult(Player p)
        {
            // Applies only while p itself is stopping time and carries The World; everyone else
            // moves at normal speed.
            if (All.Count == 0 || p == null || !TimeStop.IsStopping(p)) return 1f;
            if (p.GetComponent<ScTheWorld>() == null) return 1f;
            return Mathf.Clamp(ScCfg.TwStopMoveSpeed.Value, 0.5f, 2.5f);
        }

        /// <summary>
        /// Re-times `p`'s own stop so the knives leave the hand `at` seconds from now, then lets that
        /// play out.
        /// </summary>
        internal static bool ThrowFor(Player p, float at = -1f)
        {
            var tw = p != null ? p.GetComponent<ScTheWorld>() : null;
            if (tw == null || !tw.IsLocal || !TimeStop.IsStopping(p)) return false;
            // Restarts the throw clock from now and clears thrown, so a throw that already
            // happened can happen again.
            tw.stopAt = Cine.Now;
            tw.thrown = false;
            // Any negative value for at means the default delay.
            tw.throwAt = at < 0f ? ThrowAt : at;
            return true;
        }

        /// <summary>Skins a bullet as a gold knife, not turned perpendicular.</summary>
        internal static void DressKnife(GameObject bullet)
        {
            ScBulletSkin.Attach(bullet, ScSprites.Knife, ScColors.Gold, 1f, true, false);
        }

        /// <summary>
        /// Road Roller Da and The World, merged unless the bearer's Stand has evolved into The World
        /// without Over Heaven.
        /// </summary>
        internal static bool RollerMerged(Player p)
        {
            // Merged when the bearer has Road Roller Da and either has not evolved into The World
            // or also holds Over Heaven.
            return p != null && CardGate.Has(p, "Road Roller Da")
                && (!StandRules.Evolved(p, "The World") || CardGate.Has(p, OverHeaven));
        }

        internal static void RegisterKind()
        {
            KnifeKind = StandGun.Register(new StandGun.Kind
            {
                Name = "Knife Volley",
                DamageMult = Mathf.Clamp(ScCfg.TwShotDamage.Value, 0.1f, 5f),
                SpeedMult = 1.1f,
                Glow = Color.clear,
                OnBullet = (b, o) => ScBulletSkin.Attach(b, ScSprites.Knife, ScColors.Gold, 1f, true, false),
            });
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive) return;
            // Once the bearer has evolved into The World, this block ability does nothing.
            if (StandRules.Evolved(player, "The World")) return;
            if (TimeStop.IsFrozen(player) || Cine.Now < readyAt) return;

            // With Road Roller Da the opener is handed Stop; if the opener accepts, the cooldown
            // starts now.
            if (CardGate.Has(player, "Road Roller Da")
                && ScCine.TryOpener(player, AimOwner(), Stop))
            {
                readyAt = Cine.Now + Mathf.Clamp(ScCfg.TwCooldown.Value, 0.5f, 7f);
                return;
            }
            // Reached without Road Roller Da or when the opener declines; the stop starts right
            // away.
            Stop();
        }

        private void Stop()
        {
            // Repeats the checks because Stop can also be reached through the opener's callback.
            if (!IsLocal || !Alive || TimeStop.IsFrozen(player)) return;
            float seconds = Mathf.Clamp(ScCfg.TwStopSeconds.Value, 0.3f, 3f);

            var opts = new TimeStopOptions
            {
                HangOwnShots = true,
                HangAfter = 0.12f,
                FreezeBullets = true,
                DeferKnockback = true,
                ScreenTint = true,
                Tint = new Color(0.68f, 0.62f, 0.46f, 1f),
                BeginSound = "sc_stop",
                EndSound = "sc_resume",
            };
            // If the stop does not start, no cooldown is charged and no other state changes.
            if (!TimeStop.Begin(player, seconds, opts)) return;

            readyAt = Cine.Now + Mathf.Clamp(ScCfg.TwCooldown.Value, 0.5f, 7f);
            // Opens the knife gun kind for the length of the stop plus 0.05 s.
            if (KnifeKind >= 0) StandGun.Window(player, KnifeKind, seconds + 0.05f);

            stopAt = Cine.Now;
            thrown = false;
            throwAt = ThrowAt;

            bool merged = CardGate.Has(player, "Road Roller Da");
            if (merged) ScRoller.DropMerged(player);
            ScLog.Once("tw_stop", $"The World stopped time for the first time ({seconds:0.0}s, Road Roller Da {merged}).");
        }

        private void Update()
        {
            if (stopAt < 0f || !IsLocal) return;
            // If the bearer dies or the stop ends, the pending throw is dropped; a stop that ends
            // before throwAt never throws.
            if (!Alive || !TimeStop.IsStopping(player)) { stopAt = -1f; return; }

            float elapsed = Cine.Now - stopAt;
            if (!thrown && elapsed >= throwAt)
            {
                thrown = true;
                var aim = AimOwner();
                // Called directly for this client and sent to the others, so every client plays
                // the animation.
                ScWorldThrowRpc(player.playerID, aim.x, aim.y);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(ScTheWorld), nameof(ScWorldThrowRpc), player.playerID, aim.x, aim.y);
            }
            // The knives leave 0.26 s after the animation starts, which with the default delay is
            // 0.88 s into the stop. Resetting stopAt makes the volley fire only once.
            if (thrown && elapsed >= throwAt + 0.26f)
            {
                stopAt = -1f;
                var aim = AimOwner();
                // Damage scales with ScNet.Scale; a negative configured damage becomes 0.
                float damage = Mathf.Max(0f, ScCfg.TwKnifeDamage.Value) * ScNet.Scale(player);
                ScOrb.Volley(player, ScOrbKind.Knife,
                    ScAim.SpiritOrigin(player, true), aim,
                    Mathf.Clamp(ScCfg.TwKnives.Value, 0, 16),
                    Mathf.Clamp(ScCfg.TwKnifeSpread.Value, 0f, 180f),
                    ScCfg.TwKnifeSpeed.Value, damage, null, 0);
                ScLog.Once("tw_knives", "The World threw its knives in stopped time for the first time.");
            }
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void ScWorldThrowRpc(int playerID, float ax, float ay)
        {
            var o = Players.ById(playerID);
            // A dead or missing player plays no animation.
            if (o == null || o.data == null || o.data.dead) return;
            StandSpirit.Play(o, "throw", ThrowClip, new Vector2(ax, ay));
        }
    }
}
