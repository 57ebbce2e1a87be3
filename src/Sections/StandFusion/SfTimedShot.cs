using UnityEngine;
using StandverseCards.Core;

namespace StandverseCards.Sections.StandFusion
{
    /// A recurring empowered shot: every N seconds, while evolved, the wearer's
    /// next outgoing shot is swapped for the named kind with the passive's
    /// effect.
    public abstract class SfTimedShot : SfTechnique
    {
        protected abstract int Kind { get; }
        protected abstract float Cooldown { get; }
        protected abstract string Title { get; }

        /// <summary>
        /// Runs only on the wearer's machine and re-arms the empowered shot whenever it is off
        /// cooldown and not already armed.
        /// </summary>
        protected virtual void Update()
        {
            int kind = Kind;
            // Kind stays negative until its Register call has run, which keeps the shot from being
            // armed before registration.
            if (kind < 0 || !IsLocal || !Alive || !Ready || TimeStop.IsFrozen(player)
                || StandRules.Evolved(player, Title))
            {
                return;
            }

            if (!StandGun.IsArmed(player, kind))
            {
                StandGun.Arm(player, kind, 1, 30f);
            }
        }

        /// <summary>
        /// Cooldown starts when the empowered bullet is actually fired, not when it was armed.
        /// </summary>
        internal override void OnBulletSetup(GameObject bullet, int kind)
        {
            if (kind < 0 || kind != Kind || !IsLocal)
            {
                return;
            }

            readyAt = Cutscene.Cine.Now + Cooldown;
            SfLog.Once("timed_" + Title, Title + ": first empowered shot fired.");
        }
    }
}
