/*
 * Counts a player's shots and arms a one-shot Lucky Shot gun kind after every third plain shot.
 * BeforeShot and AfterShot must bracket each shot: the armed state before and after tells whether
 * the lucky shot was just spent, which resets the count. RegisterKind must run before arming
 * works, since LuckyKind starts at -1. OnLuckyBullet marks each lucky bullet with a gold trail
 * and, for a Sex Pistols owner who has not evolved, adds kicks.
 */
using System;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    /// <summary>Arms a lucky shot on a 3-shot cycle rather than every shot.</summary>
    public class GwTetraphobia : GwTechnique
    {
        /// <summary>
        /// Stays -1 until registered; AfterShot does nothing while it is negative.
        /// </summary>
        internal static int LuckyKind = -1;
        /// <summary>
        /// Plain shots since the last arming or lucky shot.
        /// </summary>
        private int count;
        private bool luckyBefore;

        internal static void RegisterKind()
        {
            // Damage and speed are read once here, clamped to 1..6 and 0.5..3.
            LuckyKind = StandGun.Register(new StandGun.Kind
            {
                Name = "Lucky Shot",
                DamageMult = Mathf.Clamp(GwCfg.TeLuckyDamage.Value, 1f, 6f),
                SpeedMult = Mathf.Clamp(GwCfg.TeLuckySpeed.Value, 0.5f, 3f),
                Glow = GwColors.A(GwColors.Gold, 0.85f),
                GlowSize = 1.1f,
                OnBullet = OnLuckyBullet
            });
        }

        /// <summary>Detects a firing from the change in the armed state.</summary>
        internal static void BeforeShot(Player p)
        {
            GwTetraphobia t = p.GetComponent<GwTetraphobia>();
            if (t != null) t.luckyBefore = LuckyKind >= 0 && StandGun.IsArmed(p, LuckyKind);
        }

        internal static void AfterShot(Player p)
        {
            GwTetraphobia t = p.GetComponent<GwTetraphobia>();
            if (t == null || LuckyKind < 0) return;
            bool now = StandGun.IsArmed(p, LuckyKind);
            // Armed before the shot but not after means the lucky shot just fired, so counting
            // starts over.
            if (t.luckyBefore && !now)
            {
                t.count = 0;
                GwLog.Once("tetra_fire", "Tetraphobia lucky shot fired (player " + p.playerID + ").");
                return;
            }
            // While a lucky shot waits to be fired, plain shots are not counted.
            if (now) return;
            // The count goes 1, 2, 3, and the third plain shot arms the kind, so the shot after it
            // is lucky.
            if (++t.count < 3) return;
            t.count = 0;
            StandGun.Arm(p, LuckyKind, 1, 60f);
        }

        private static void OnLuckyBullet(GameObject bullet, Player owner)
        {
            if (bullet == null || owner == null) return;
            bullet.AddComponent<GwLuckyTrail>();
            Sfx.Play("gw_lucky", 0.45f, UnityEngine.Random.Range(0.97f, 1.08f));
            // Only a Sex Pistols owner who has not evolved gets kicks on the lucky bullet.
            if (owner.GetComponent<GwSexPistols>() == null || StandRules.Evolved(owner, "Sex Pistols")) return;
            // An existing kick component is reused, and Init keeps the larger kick budget.
            GwKickedBullet kicked = bullet.GetComponent<GwKickedBullet>() ?? bullet.AddComponent<GwKickedBullet>();
            // Formation gets six kicks; otherwise it is one kick plus the owner's extra kicks.
            if (owner.GetComponent<GwFormation>() != null)
            {
                // Pistols Formation: six kicks with extra damage.
                ProjectileHit hp = bullet.GetComponent<ProjectileHit>();
                if (hp != null) hp.damage *= Mathf.Clamp(GwCfg.PfDamage.Value, 1f, 4f);
                kicked.Init(owner, 6, true);
                GwLog.Once("formation", "Pistols Formation: six Pistols kick the lucky shot (player " + owner.playerID + ").");
            }
            else kicked.Init(owner, 1 + GwSexPistols.ExtraKicks(owner), false);
        }

        /// <summary>
        /// A point reset clears the count and the before-shot flag.
        /// </summary>
        internal override void ResetForPoint()
        {
            base.ResetForPoint();
            count = 0;
            luckyBefore = false;
        }
    }

    /// <summary>Flicker of gold that marks a lucky shot.</summary>
    public class GwLuckyTrail : MonoBehaviour
    {
        private float next;

        private void Update()
        {
            // A clover is spawned every 0.025s, about 40 per second while the bullet lives.
            if (Cutscene.Cine.Now < next) return;
            next = Cutscene.Cine.Now + 0.025f;
            Fx.Drift(GwSprites.Clover, transform.position, UnityEngine.Random.insideUnitCircle * 1.5f,
                0.22f, GwColors.A(GwColors.Gold, 0.9f), 0.35f, 300f, 15);
        }
    }
}
