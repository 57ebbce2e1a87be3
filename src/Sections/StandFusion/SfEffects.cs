/*
 * Implements four Stand Fusion techniques as subclasses of SfTechnique or SfTimedShot, plus a
 * Harmony patch on HealthHandler.DoDamage. Sunlit Ripple Lance tags Ripple-kind bullets when they
 * are set up, and its hit handler turns those tagged bullets into area bursts. Wisteria Haze
 * registers its own bullet kind and turns each capsule into one poison cloud. Smartlink Emperor
 * adds homing and a periodic bonus hit. Quicksilver Downpour rains projectiles from its own hits,
 * or from the patch, which measures health lost around DoDamage only while the static Count shows
 * a live instance. Every hit handler returns early unless hasControl is true, and damage is sent
 * through SfNet.
 */
using System;
using System.Collections.Generic;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Sections.PhantomBlood;
using StandverseCards.Util;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.StandFusion
{
    // ──────────────────────────── Sunlit Ripple Lance
    public class SfSunLanceEffect : SfTechnique
    {
        internal override void OnBulletSetup(GameObject bullet, int kind)
        {
            // Only Ripple-kind bullets are converted, and a negative RippleKind disables the
            // conversion entirely.
            int ripple = PbShots.RippleKind;
            if (ripple < 0 || kind != ripple) return;
            // The tag check stops a second call on the same bullet from piercing, reskinning and
            // speeding it up again, which would multiply its force twice.
            if (bullet.GetComponent<SfLanceTag>() != null) return;
            bullet.AddComponent<SfLanceTag>();
            // Lances fly through walls; the burst happens on the target.
            SfBullet.PierceWalls(bullet);
            // The speed factor is clamped to 0.3–3, so a configured 5 still only triples the
            // bullet's force.
            var move = bullet.GetComponent<MoveTransform>();
            if (move != null) move.localForce *= Mathf.Clamp(SfCfg.SlLanceSpeed.Value, 0.3f, 3f);
            SfSkin.Attach(bullet, "sf_lance", SfColors.A(SfColors.Sun, 0.7f), 1.25f,
                true, SfColors.A(SfColors.Gold, 0.9f), 0.015f);
            if (IsLocal) SfLog.Once("sl_lance",
                "Sunlit Ripple Lance: a Ripple shot became a sunlight lance for the first time.");
        }

        internal override void OnBulletHit(ProjectileHit hit, Player target, Vector2 point, bool hasControl, bool wasBlocked)
        {
            // Only tagged lances burst, only on the controlling client, and only on an unblocked
            // hit against an enemy; other hits leave the bullet's normal damage alone.
            if (hit == null || hit.GetComponent<SfLanceTag>() == null || !hasControl || wasBlocked
                || !SfNet.IsEnemy(player, target)) return;
            float radius = Mathf.Clamp(SfCfg.SlBurstRadius.Value, 0.5f, 8f);
            // Damage is floored at zero before Scale is applied, so a negative config value gives
            // a burst with no damage.
            float dmg = Mathf.Max(0f, SfCfg.SlBurstDamage.Value) * Scale;
            foreach (var foe in SfAim.InRadius(player, point, radius))
            {
                // Foes holding Stone Mask take the vampire multiplier, which is floored at 1 so it
                // can only raise damage. For example, a burst of 30 with a multiplier of 2.5 deals
                // 75 to them and 30 to every other foe in range.
                float vampire = CardGate.Has(foe, "Stone Mask") ? Mathf.Max(1f, SfCfg.SlVampireMult.Value) : 1f;
                var dir = (Vector2)foe.transform.position - point;
                // A foe almost exactly on the impact point (squared distance 0.01 or less) would
                // give a near-zero direction, so straight up is used instead.
                SfNet.Damage(player, foe, dir.sqrMagnitude > 0.01f ? dir : Vector2.up, dmg * vampire);
            }
            // The burst visual is sent once per hit, however many foes were caught.
            SfFx.Send(SfFx.Burst, point, radius, SfColors.ISun, -1, -1);
            SfLog.Once("sl_burst", string.Format(
                "Sunlit Ripple Lance: first sunlight burst ({0:0} in {1:0.#}).", dmg, radius));
        }
    }

    // Marks a bullet as a sunlight lance.
    public class SfLanceTag : MonoBehaviour { }

    // ──────────────────────────── Wisteria Haze
    // Every few seconds one shot carries a Wisteria Capsule that lays a
    // poison cloud where it lands.
    public class SfWisteriaEffect : SfTimedShot
    {
        /// <summary>
        /// Bullet kind id assigned by Register. It stays -1 until then, and while it is negative
        /// the hit handler ignores every bullet.
        /// </summary>
        internal static int CapsuleKind = -1;
        // Ids already bursted: one burst per projectile, not per hit.
        private readonly HashSet<int> burst = new HashSet<int>();

        /// <summary>
        /// These overrides feed the SfTimedShot base; the cooldown is clamped to 0.5–7 seconds.
        /// </summary>
        protected override int Kind { get { return CapsuleKind; } }
        protected override float Cooldown { get { return Mathf.Clamp(SfCfg.WhCooldown.Value, 0.5f, 7f); } }
        protected override string Title { get { return "Wisteria Haze"; } }

        /// <summary>
        /// Registers the capsule with StandGun: normal damage, slightly slower flight, no glow, and
        /// a wisteria skin on each capsule bullet. Capsules cannot be recognised before this runs.
        /// </summary>
        internal static void Register()
        {
            CapsuleKind = StandGun.Register(new StandGun.Kind
            {
                Name = "Wisteria Capsule",
                DamageMult = 1f,
                SpeedMult = 0.95f,
                Glow = Color.clear,
                OnBullet = (b, o) => SfSkin.Attach(b, "sf_capsule",
                    SfColors.A(SfColors.Wisteria, 0.6f), 0.85f, false,
                    SfColors.A(SfColors.Pink, 0.85f), 0.03f),
            });
        }

        internal override void OnBulletHit(ProjectileHit hit, Player target, Vector2 point, bool hasControl, bool wasBlocked)
        {
            if (!hasControl || hit == null || CapsuleKind < 0) return;
            // Only capsule-kind bullets count. A null target means a terrain hit, and that still
            // lays a cloud.
            if (StandGun.KindOf(hit.gameObject) != CapsuleKind) return;
            // A capsule that hits its own owner lays no cloud.
            if (target == player) return;
            // Once the set holds more than 64 ids it is emptied; a projectile whose id was cleared
            // this way would be treated as new on a later hit.
            if (burst.Count > 64) burst.Clear();
            if (!burst.Add(hit.gameObject.GetInstanceID())) return;
            // SfCloudRpc clamps these values again on every client that receives them.
            SfCloud.Spawn(player, point,
                Mathf.Clamp(SfCfg.WhCloudRadius.Value, 0.5f, 8f),
                Mathf.Clamp(SfCfg.WhCloudSeconds.Value, 0.3f, 4f),
                Mathf.Max(0f, SfCfg.WhPoisonPerSecond.Value),
                Mathf.Clamp(SfCfg.WhSlow.Value, 0f, 0.9f));
            SfLog.Once("wh_cloud", "Wisteria Haze: first cloud (" + (target != null
                ? "on a foe" : "on terrain") + ").");
        }
    }

    // ───────────────────── Smartlink Emperor
    public class SfSmartEmperorEffect : SfTechnique
    {
        /// <summary>
        /// Enemy hits counted toward the next smart crit; cleared after each crit and on every
        /// point reset.
        /// </summary>
        private int hits;

        internal override void OnBulletSetup(GameObject bullet, int kind)
        {
            // Once the technique is evolved, no homing is added here.
            if (StandRules.Evolved(player, "Smartlink Emperor")) return;
            float turn = Mathf.Max(0f, SfCfg.SeTurnRate.Value);
            // Turn rate is floored at 0 and lock range at 2 units.
            SfHoming.Attach(bullet, player, turn, Mathf.Max(2f, SfCfg.SeRange.Value), 150f);
            SfLog.Once("se_lock", "Smartlink Emperor: smart homing attached to a bullet for the first time.");
        }

        internal override void OnBulletHit(ProjectileHit hit, Player target, Vector2 point, bool hasControl, bool wasBlocked)
        {
            if (!hasControl || wasBlocked || !SfNet.IsEnemy(player, target)) return;
            // With SeCritEvery 3, the first two enemy hits return here and the third is a crit.
            // Values below 1 count as 1, which makes every hit a crit.
            if (++hits < Mathf.Max(1, SfCfg.SeCritEvery.Value)) return;
            hits = 0;
            // The bonus is the hit's dealt damage times (multiplier − 1), so the total equals
            // dealt × multiplier; dealt 20 with multiplier 2.5 adds 30. A multiplier of 1 or less
            // adds nothing, and bonuses of 0.5 or less are not sent.
            float extra = SfBullet.Dealt(hit) * Mathf.Max(0f, SfCfg.SeCritMult.Value - 1f);
            if (extra > 0.5f) SfNet.Damage(player, target, SfBullet.Dir(hit, target), extra);
            // The crit visual plays even when no bonus damage was sent.
            SfFx.Send(5, target.transform.position, 1f, SfColors.ISmart, -1, -1);
            SfLog.Once("se_crit", string.Format(
                "Smartlink Emperor: first smart crit (+{0:0}).", extra));
        }

        internal override void ResetForPoint()
        {
            base.ResetForPoint();
            hits = 0;
        }
    }

    // ───────────────────── Quicksilver Downpour
    // Counts live instances so the HealthHandler hook only snapshots health
    // while at least one exists.
    public class SfQuicksilverEffect : SfTechnique
    {
        /// <summary>
        /// Number of live instances across all players, read by SfHurtPatch.Prefix; decrements are
        /// floored at zero.
        /// </summary>
        internal static int Count;

        protected override void Awake()
        {
            base.Awake();
            Count++;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Count = Mathf.Max(0, Count - 1);
        }

        /// <summary>
        /// Called by SfHurtPatch with the health lost in one DoDamage call. Only the local owner
        /// reacts, and only to a loss of at least QdMinDamageTaken dealt by an enemy.
        /// </summary>
        internal void OnHurt(Player attacker, float lost)
        {
            if (!IsLocal || lost < Mathf.Max(0f, SfCfg.QdMinDamageTaken.Value)) return;
            if (!SfNet.IsEnemy(player, attacker)) return;
            Rain(attacker, "hurt");
        }

        internal override void OnBulletHit(ProjectileHit hit, Player target, Vector2 point, bool hasControl, bool wasBlocked)
        {
            if (!hasControl || wasBlocked || !SfNet.IsEnemy(player, target)) return;
            Rain(target, "hit");
        }

        /// <summary>
        /// Both triggers end here, so hits and hurts share the single readyAt cooldown set below.
        /// </summary>
        private void Rain(Player foe, string why)
        {
            if (!CanAct || !Ready || StandRules.Evolved(player, "Quicksilver Downpour")) return;
            readyAt = Time.time + Mathf.Clamp(SfCfg.QdCooldown.Value, 0.5f, 7f);
            int drops = Mathf.Clamp(SfCfg.QdDrops.Value, 1, 24);
            float dmg = Mathf.Max(0f, SfCfg.QdDropDamage.Value) * Scale;
            // Drops aim at where the foe stood when the rain was triggered, not where it moves
            // afterwards.
            Vector2 c = foe.transform.position;
            float ceil = MapBounds.Top - 0.6f; // drops start no higher than the map's top
            for (int i = 0; i < drops; i++)
            {
                float x = c.x + UnityEngine.Random.Range(-2.2f, 2.2f);
                // Drops stack upward 1.05 units apart, at 7.5, 8.55, 9.6 and so on above the foe,
                // so they land one after another. Every drop is capped at ceil, so several can
                // start at the same height.
                float y = Mathf.Min(c.y + 7.5f + i * 1.05f, ceil);
                // Each drop gets a small random sideways drift and a steep downward speed of 16.
                SfProjectile.Launch(player, 1, new Vector2(x, y), new Vector2(UnityEngine.Random.Range(-1f, 1f), -16f), dmg);
            }
            SfFx.Send(10, new Vector2(c.x, Mathf.Min(c.y + 8.5f, ceil)), 2.6f, SfColors.IMercury, -1, -1);
            SfLog.Once("qd_rain_" + why, string.Format(
                "Quicksilver Downpour: first rain called on {0} ({1} drops).",
                why == "hurt" ? "an attacker" : "a foe you hit", drops));
        }
    }

    // Snapshots health around HealthHandler.DoDamage and hands the loss to
    // the victim's own Quicksilver Downpour effect, only while one exists.
    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class SfHurtPatch
    {
        private static void Prefix(CharacterData ___data, out float __state)
        {
            // The instance count is checked first, so health is not read when no instance exists;
            // NaN tells Postfix there is no snapshot.
            __state = SfQuicksilverEffect.Count > 0 && ___data != null ? ___data.health : float.NaN;
        }

        private static void Postfix(CharacterData ___data, Player damagingPlayer, float __state)
        {
            if (float.IsNaN(__state) || ___data == null) return;
            // Health lost by this one call. Losses of 0.5 or less, and healing, are ignored.
            float lost = __state - ___data.health;
            if (lost <= 0.5f) return;
            // Only the damaged character's own effect is notified, and any exception is logged
            // instead of escaping the damage call.
            try
            {
                var effect = ___data.GetComponent<SfQuicksilverEffect>();
                if (effect != null) effect.OnHurt(damagingPlayer, lost);
            }
            catch (Exception e) { SfLog.Warn("hurt", "Hurt hook: " + e.Message); }
        }
    }
}
