using UnityEngine;

namespace StandverseCards.Sections.Diamond
{
    /// <summary>
    /// Echoes Act 3 — FREEZE. A block casts it on the nearest foe in reach, who is weighed down for a few
    /// seconds (<see cref="DiHeavy"/>). The same cast drops enemy bullets around the user and pins nearby
    /// tanks. A bullet that hits a frozen target deals bonus damage.
    /// </summary>
    public class DiEchoes3Effect : DiBlockHit
    {
        /// <summary>
        /// Cine.Now time at which the next FREEZE may fire; zero means ready at once.
        /// </summary>
        private float readyAt;

        /// <summary>A new fight: let the recast act now.</summary>
        internal static void RearmAll()
        {
            foreach (DiEchoes3Effect e in FindObjectsOfType<DiEchoes3Effect>()) e.readyAt = 0f;
        }

        protected override void OnBlock()
        {
            // Only the owning client casts; the others receive the result through DiEchoFreeze.
            // The cooldown check comes first so a blocked cast costs nothing.
            if (!IsLocal || !Alive || StandverseCards.Cutscene.Cine.Now < readyAt) return;
            if (StandverseCards.Core.StandRules.Evolved(player, "Echoes Act 3") || StandverseCards.Core.TimeStop.IsFrozen(player)) return;

            Vector2 origin = StandverseCards.Core.StandSpirit.PositionOf(player);
            // Reach is never below 2 units, even if the config holds a smaller or negative value.
            Player target = DiAim.Nearest(player, origin, Mathf.Max(2f, DiCfg.E3Range.Value), false);
            // Nothing to lock onto — but a bullet or a tank is still a threat worth one freeze of the field.
            if (target == null && !AnyTankNear(origin) && !AnyBulletNear()) return;

            // The cooldown starts only once a cast is certain, so a block with nothing in reach
            // leaves it ready. At least 0.5 s separates casts.
            readyAt = StandverseCards.Cutscene.Cine.Now + Mathf.Max(0.5f, DiCfg.E3Cooldown.Value);
            float seconds = Mathf.Clamp(DiCfg.E3Seconds.Value, 0.2f, 4f);
            // With no target the weight is sent as 0, so the remote call carries no weight for a
            // target it will not find.
            float weight = target != null ? Mathf.Clamp01(DiCfg.E3Weight.Value) : 0f;
            float radius = Mathf.Clamp(DiCfg.E3BulletRadius.Value, 0f, 10f);

            // The cast runs locally first, then the same arguments go to the other clients, so
            // every client applies the identical clamped values.
            DiEchoes.DiEchoFreeze(player.playerID, target != null ? target.playerID : -1, seconds, weight, radius);
            if (StandverseCards.Util.Players.Networked)
            {
                UnboundLib.NetworkingManager.RPC_Others(typeof(DiEchoes), nameof(DiEchoes.DiEchoFreeze),
                    player.playerID, target != null ? target.playerID : -1, seconds, weight, radius);
            }
            DiLog.Once(target != null ? "freeze" : "freeze_none", target != null
                ? string.Format("Echoes Act 3: first 3 FREEZE on player {0} ({1:0.0}s).", target.playerID, seconds)
                : "Echoes Act 3: first 3 FREEZE with no foe in reach (bullets / tank).");
        }

        /// <summary>Any enemy projectile within the freeze's bullet radius of the stand.</summary>
        private bool AnyBulletNear()
        {
            // Uses the same clamp as the cast itself, so this check and DropBullets agree on the
            // radius.
            float radius = Mathf.Clamp(DiCfg.E3BulletRadius.Value, 0f, 10f);
            if (radius <= 0f) return false;

            // Measured from this component's transform. DiEchoFreeze measures from the owner's
            // position, so the two centres can differ.
            Vector2 at = transform.position;
            foreach (StandverseCards.Core.Bullets.Entry bullet in StandverseCards.Core.Bullets.AllNoCopy())
            {
                if (bullet.Go == null || !StandverseCards.Core.Bullets.IsEnemyOf(bullet, player)) continue;
                if (Vector2.Distance(bullet.Go.transform.position, at) <= radius) return true;
            }
            return false;
        }

        /// <summary>Any enemy's tank round within the freeze range of <paramref name="origin"/>.</summary>
        private bool AnyTankNear(Vector2 origin)
        {
            // Same reach and 2-unit floor as the target search and PinTanks.
            float radius = Mathf.Max(2f, DiCfg.E3Range.Value);
            foreach (Player foe in DiAim.Enemies(player))
            {
                foreach (DiMissile rocket in DiMissile.Of(foe, DiMissileKind.Tank))
                {
                    if (Vector2.Distance(rocket.Pos, origin) <= radius) return true;
                }
            }
            return false;
        }

        /// <summary>A bullet that hits a frozen target deals bonus damage.</summary>
        internal override void OnBulletHit(Player target, Vector2 point, ProjectileHit bullet)
        {
            // The bonus applies only while the target is weighed down by any source;
            // DiHeavy.IsHeavy is not filtered by owner.
            if (StandverseCards.Core.StandRules.Evolved(player, "Echoes Act 3") || !DiHeavy.IsHeavy(target)) return;
            float bonus = Mathf.Max(0f, DiCfg.E3Bonus.Value);
            // Example: damage 20, multiplier 1.5, bonus 0.5 gives 15 extra. A negative multiplier
            // or bonus counts as 0, so no heal can result.
            float extra = bullet.damage * Mathf.Max(0f, bullet.dealDamageMultiplierr) * bonus;
            if (extra <= 0f) return;
            DiNet.Damage(player, target, Vector2.down, extra);
            StandverseCards.Core.Fx.Sparks(point, Vector2.down, 90f, 5, 4f, 9f, DiColors.A(DiColors.Moss, 0.9f), 0.25f, 0.12f);
            DiLog.Once("freeze_bonus", string.Format("Echoes Act 3: first bonus hit on a frozen foe (+{0:0.0}).", extra));
        }
    }
}
