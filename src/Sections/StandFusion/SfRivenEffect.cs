/*
 * Sets up a timed empowered shot whose hit moves one randomly chosen stat from the target to the
 * shooter for a while. The shooter gets a boost under the "riven" key, the target gets a matching
 * cut under "riven_stolen", and the target is silenced. The SfTimedShot base arms the shot and
 * sets its cooldown. Destroying the component clears the wearer's "riven" buffs.
 */
using UnityEngine;
using StandverseCards.Core;

namespace StandverseCards.Sections.StandFusion
{
    /// Riven Disc: every N seconds, while evolved, the next shot steals an
    /// aspect of power (damage, fire rate or bullet speed) from whoever it
    /// hits for a few seconds, and silences them.
    public class SfRivenEffect : SfTimedShot
    {
        internal static int DiscKind = -1;

        /// <summary>
        /// Keys for the SfGunBuff entries; only the wearer's key is cleared in OnDestroy.
        /// </summary>
        private const string Mine = "riven";
        private const string Taken = "riven_stolen";

        protected override int Kind
        {
            get { return DiscKind; }
        }

        protected override float Cooldown
        {
            get { return Mathf.Clamp(SfCfg.RdCooldown.Value, 0.5f, 7f); }
        }

        protected override string Title
        {
            get { return "Riven Disc"; }
        }

        internal static void Register()
        {
            DiscKind = StandGun.Register(new StandGun.Kind
            {
                Name = "Riven Disc",
                DamageMult = Mathf.Clamp(SfCfg.RdShotDamage.Value, 0.5f, 4f),
                SpeedMult = 1.05f,
                Glow = Color.clear,
                OnBullet = delegate (GameObject b, Player o)
                {
                    SfSkin.Attach(b, "sf_disc", SfColors.A(SfColors.Disc, 0.6f), 0.9f,
                        false, SfColors.A(SfColors.Violet, 0.85f), 0.03f);
                },
                OnHit = delegate (Player o, Player t, Vector2 pt, GameObject b)
                {
                    Steal(o, t);
                }
            });
        }

        private static void Steal(Player owner, Player target)
        {
            // With either player missing, nothing is stolen and no effect is sent.
            if (owner == null || target == null)
            {
                return;
            }

            // The integer Range excludes its maximum, so aspect is 0, 1 or 2. These mean damage,
            // fire rate and bullet speed, as the log text shows.
            int aspect = UnityEngine.Random.Range(0, 3);
            float pct = Mathf.Clamp(SfCfg.RdStealPct.Value, 0f, 0.8f);
            float seconds = Mathf.Clamp(SfCfg.RdStealSeconds.Value, 0.5f, 6f);
            SfGunBuff.Send(owner, Mine, aspect, 1f + pct, seconds);
            // The same fraction goes up for one and down for the other: 0.3 gives the owner ×1.3
            // and the target ×0.7. The target's multiplier never drops below 0.2.
            SfGunBuff.Send(target, Taken, aspect, Mathf.Max(0.2f, 1f - pct), seconds);
            SfNet.Silence(target, Mathf.Clamp(SfCfg.RdSilence.Value, 0f, 3f));
            // Both IDs are passed so every client can draw the tether beam from the target back to
            // the owner.
            SfFx.Send(SfFx.Steal, target.transform.position, 1f, SfColors.IDisc, target.playerID, owner.playerID);
            string what = aspect == 0 ? "damage" : (aspect == 1 ? "fire rate" : "bullet speed");
            SfLog.Once("rd_steal", string.Format("Riven Disc: first stolen stat ({0}, {1:P0} for {2:0.#}s).",
                what, pct, seconds));
        }

        /// <summary>
        /// Clears only this wearer's "riven" gain.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            SfGunBuff.Clear(player, Mine);
        }
    }
}
