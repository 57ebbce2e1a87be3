/*
 * Shows and configures Gyro Zeppeli's Steel Ball cards. SbGyroTwirl attaches a temporary Spin
 * twist to a player on every peer. Send applies the twist locally and relays it through an RPC,
 * and each receiving peer adds or extends the component. Per frame, Update then animates two
 * tilted rings and emits sparks until the end time passes. The three card classes only build card
 * text from the SbGyroCfg entries, clamping each value for display. SbGyroCfg.Bind must run before
 * any card reads its stats, because the entries stay null until bound.
 */
using System;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Util;
using StandverseCards.Core;
using StandverseCards.Cards;
using StandverseCards.Cutscene;

namespace StandverseCards.Sections.SteelBallRun
{
    /// <summary>The Spin's twist on a body: two tilted rings and circling sparks while it lasts, on every peer.</summary>
    public class SbGyroTwirl : MonoBehaviour
    {
        /// <summary>
        /// The player being twisted; Update tears the component down once this is gone or dead.
        /// </summary>
        private Player target;
        /// <summary>
        /// End time on the Cine.Now clock; repeated twirls can only push it later.
        /// </summary>
        private float until;
        /// <summary>
        /// Seconds since this component started animating, driving both the ring squash phase and
        /// the spark angle.
        /// </summary>
        private float clock;
        /// <summary>
        /// Countdown to the next spark; it starts at zero, so the first visible frame emits one at
        /// once.
        /// </summary>
        private float timer;
        /// <summary>
        /// Created lazily on the first RPC and destroyed with the component, so repeated twirls
        /// reuse the same two sprites.
        /// </summary>
        private SpriteRenderer ringA;
        private SpriteRenderer ringB;

        internal static void Send(Player t, float seconds)
        {
            if (t == null)
                return;
            // Applies on this peer first, because RPC_Others only reaches the other peers; offline
            // games skip the network call entirely.
            SbGyroTwirlRpc(t.playerID, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SbGyroTwirl), nameof(SbGyroTwirlRpc), t.playerID, seconds);
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void SbGyroTwirlRpc(int targetID, float seconds)
        {
            var p = Players.ById(targetID);
            // Dead, missing or inactive players get no twirl, so no component or sprites are
            // created for them.
            if (p == null || p.data == null || p.data.dead || !p.gameObject.activeInHierarchy)
                return;
            // Reuses an existing twirl instead of stacking components, so overlapping hits share
            // one pair of rings.
            var twirl = p.GetComponent<SbGyroTwirl>() ?? p.gameObject.AddComponent<SbGyroTwirl>();
            twirl.target = p;
            // Duration is clamped to 0.2 to 3 seconds and never shortens a running twirl. Example:
            // until 5, now 4, seconds 0.1 gives 4.2, so until stays 5; seconds 10 clamps to 3,
            // giving 7.
            twirl.until = Mathf.Max(twirl.until, Cine.Now + Mathf.Clamp(seconds, 0.2f, 3f));
            if (twirl.ringA == null)
                twirl.ringA = Fx.MakeSprite("SV_SbGyroTwirlA", Fx.RingSprite, SbColors.A(SbColors.SpinGreen, 0.8f), 18, null);
            if (twirl.ringB == null)
                twirl.ringB = Fx.MakeSprite("SV_SbGyroTwirlB", Fx.RingSprite, SbColors.A(SbColors.Steel, 0.7f), 18, null);
        }

        private void Update()
        {
            if (target == null || target.data == null || target.data.dead || Cine.Now >= until)
            {
                // Removing the component triggers OnDestroy, which also deletes both ring objects.
                Destroy(this);
                return;
            }
            clock += Time.deltaTime;
            // Rings are hidden and sparks skipped while the body is not visible, but the clock and
            // timer still advance.
            bool visible = BodyVisibility.Visible(target);
            Vector2 pos = target.transform.position;
            float r = Players.Radius(target);
            Place(ringA, visible, pos, r, clock * 14f, 25f);
            // The second ring is smaller, tilted the other way and 1.6 radians ahead in phase, so
            // the two rings squash out of step.
            Place(ringB, visible, pos, r * 0.85f, clock * 14f + 1.6f, -35f);
            timer -= Time.deltaTime;
            if (!visible || timer > 0f)
                return;
            // Sparks fire at most once per 0.05 seconds and only while the body is visible.
            timer = 0.05f;
            // The spark position circles the body at 16 radians per second of clock.
            float angle = clock * 16f;
            Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            // Each spark starts just outside the body radius and moves mostly tangentially (6
            // along the perpendicular) with a small outward push (2), so the sparks swirl around
            // the body.
            Fx.Spark(pos + dir * r * 1.1f, new Vector2(-dir.y, dir.x) * 6f + dir * 2f, 0.1f, SbColors.A(SbColors.SpinGreen, 0.85f), 0.25f, 17);
        }

        private static void Place(SpriteRenderer s, bool vis, Vector2 c, float r, float phase, float tilt)
        {
            if (s == null)
                return;
            // A missing sprite is skipped; a hidden one is only disabled, not moved.
            s.enabled = vis;
            if (!vis)
                return;
            s.transform.position = new Vector3(c.x, c.y, 0f);
            s.transform.rotation = Quaternion.Euler(0f, 0f, tilt);
            // Width is 2.6 times the radius, and height swings between 0.25 and 0.45 of the width
            // with the phase. Example: radius 1 gives width 2.6 and a height from 0.65 to 1.17.
            s.transform.localScale = new Vector3(r * 2.6f, r * 2.6f * (0.25f + 0.2f * Mathf.Abs(Mathf.Sin(phase))), 1f);
        }

        private void OnDestroy()
        {
            if (ringA != null)
                Destroy(ringA.gameObject);
            if (ringB != null)
                Destroy(ringB.gameObject);
        }

        private void OnDisable()
        {
            // Clearing the end time means a component that is re-enabled sees its time as lapsed,
            // rather than resuming the old window.
            until = 0f;
        }
    }

    public class SbGyroCard : ComponentCard<SbGyroEffect>
    {
        protected override string Art => "sb_gyro";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Gyro Zeppeli";
        protected override string GetDescription() => "Block: throw a Steel Ball. It spins what it hits, then flies back.";

        /// <summary>
        /// Shown values are clamped here only for display. Example: a CatchRefund of 0.5 shows as
        /// "50%", and a negative damage shows as 0.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Ball Damage", SbFmt.Num(Mathf.Max(0f, SbGyroCfg.Damage.Value))),
            S.Good("Spin Lock", SbFmt.Secs(Mathf.Clamp(SbGyroCfg.SpinLock.Value, 0f, 2f))),
            S.Good("Catch Refund", Mathf.RoundToInt(Mathf.Clamp01(SbGyroCfg.CatchRefund.Value) * 100f) + "%"),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }

    public class SbZeppeliHealingCard : ComponentCard<SbZeppeliHealingEffect>
    {
        protected override string Art => "sb_zeppeliheal";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
        protected override string GetTitle() => "Zeppeli Healing";
        protected override string GetDescription() => "Catch your Steel Ball: the Spin heals you, more if it hit a foe.";

        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Catch Heal", "+" + SbFmt.Num(Mathf.Max(0f, SbGyroCfg.CatchHeal.Value))),
            S.Good("Hit Bonus", "+" + SbFmt.Num(Mathf.Max(0f, SbGyroCfg.HitHeal.Value))),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
    }

    public class SbSpinRicochetCard : ComponentCard<SbSpinRicochetEffect>
    {
        /// <summary>
        /// Shared by the description and the stats so both show the same count. Example: a
        /// configured 9 displays as 6.
        /// </summary>
        private static int Bounces => Mathf.Clamp(SbGyroCfg.Ricochets.Value, 0, 6);

        protected override string Art => "sb_ricochet";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Spin Ricochet";
        protected override string GetDescription() => $"Your Steel Ball bounces to {Bounces} more foes or walls, then returns.";

        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Ricochets", "+" + Bounces),
            S.Good("Seek Range", SbFmt.Num(Mathf.Clamp(SbGyroCfg.RicochetRange.Value, 2f, 40f))),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }

    /// <summary>Settings for Gyro Zeppeli's Steel Ball and the cards that build on it.</summary>
    internal static class SbGyroCfg
    {
        /// <summary>
        /// Prefix for every section name, so all of these entries group together in the config
        /// file.
        /// </summary>
        internal const string S = "STEEL BALL RUN - ";

        internal static ConfigEntry<int> Balls;
        internal static ConfigEntry<int> Ricochets;
        internal static ConfigEntry<float> ThrowSpeed;
        internal static ConfigEntry<float> Range;
        internal static ConfigEntry<float> ReturnSpeed;
        internal static ConfigEntry<float> Damage;
        internal static ConfigEntry<float> SpinLock;
        internal static ConfigEntry<float> SpinKnock;
        internal static ConfigEntry<float> ReturnShare;
        internal static ConfigEntry<float> RippleRadius;
        internal static ConfigEntry<float> RippleDamage;
        internal static ConfigEntry<float> RipplePop;
        internal static ConfigEntry<float> BoxFling;
        internal static ConfigEntry<float> BoxSpin;
        internal static ConfigEntry<float> CatchRefund;
        internal static ConfigEntry<float> CatchHeal;
        internal static ConfigEntry<float> HitHeal;
        internal static ConfigEntry<float> RicochetRange;

        /// <summary>
        /// Binding creates or loads each entry with its default. Gyro's own settings share one
        /// section, while the healing and ricochet cards each get a section of their own.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            Balls = c.Bind(S + "Gyro Zeppeli", "SteelBalls", 2,
                "Steel Balls you carry: block throws one while you have one in hand.");
            ThrowSpeed = c.Bind(S + "Gyro Zeppeli", "ThrowSpeed", 34f, "Throw speed (units/s).");
            Range = c.Bind(S + "Gyro Zeppeli", "Range", 16f, "How far a throw flies before it turns back.");
            ReturnSpeed = c.Bind(S + "Gyro Zeppeli", "ReturnSpeed", 38f,
                "How fast the ball flies back to your hand (it passes walls on the way).");
            Damage = c.Bind(S + "Gyro Zeppeli", "BallDamage", 28f, "A Steel Ball hitting a foe (blockable).");
            SpinLock = c.Bind(S + "Gyro Zeppeli", "SpinLockSeconds", 0.45f,
                "The Spin locks a foe it hits this long (stun) and twists them.");
            SpinKnock = c.Bind(S + "Gyro Zeppeli", "SpinKnock", 12f, "How hard the Spin shoves a foe it hits.");
            ReturnShare = c.Bind(S + "Gyro Zeppeli", "ReturnHitDamage", 0.5f,
                "On the way back the ball still hits foes in its path: this share of the damage, no lock.");
            RippleRadius = c.Bind(S + "Gyro Zeppeli", "RippleRadius", 4f,
                "A ball hitting solid ground or a wall spins the surface: foes this close are thrown up.");
            RippleDamage = c.Bind(S + "Gyro Zeppeli", "RippleDamage", 10f,
                "Damage of the surface ripple (blockable).");
            RipplePop = c.Bind(S + "Gyro Zeppeli", "RipplePop", 16f,
                "How hard the ripple throws foes off the surface.");
            BoxFling = c.Bind(S + "Gyro Zeppeli", "BoxFling", 20f,
                "A ball hitting a loose map box flings it this fast (units/s)...");
            BoxSpin = c.Bind(S + "Gyro Zeppeli", "BoxSpin", 900f,
                "...and spins it this fast (degrees/s).");
            CatchRefund = c.Bind(S + "Gyro Zeppeli", "CatchBlockRefund", 0.5f,
                "Catching a returning ball recharges this share of your block cooldown.");
            CatchHeal = c.Bind(S + "Zeppeli Healing", "CatchHeal", 8f,
                "Catching your Steel Ball heals you this much...");
            HitHeal = c.Bind(S + "Zeppeli Healing", "HitBonusHeal", 12f,
                "...plus this much when that throw hit a foe.");
            // Ricochets is bound under the Spin Ricochet section even though it is declared with
            // the ball settings.
            Ricochets = c.Bind(S + "Spin Ricochet", "Ricochets", 2,
                "A thrown ball bounces on to this many more foes or surfaces before it comes back.");
            RicochetRange = c.Bind(S + "Spin Ricochet", "SeekRange", 14f,
                "A bounce turns toward the nearest foe this close (else it bounces off the surface).");
        }
    }
}
