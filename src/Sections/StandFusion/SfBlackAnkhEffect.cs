/*
 * Sets up a timed empowered shot whose bullets wear a black-flame skin and, on hitting a player,
 * apply a burn scaled by that player's max health. The SfTimedShot base arms and re-arms the shot.
 * Register must run first: until then AnkhKind stays -1, and the base Update ignores a negative
 * kind, so the shot is never armed.
 */
using UnityEngine;
using StandverseCards.Core;

namespace StandverseCards.Sections.StandFusion
{
    /// Black Flame Ankh: every N seconds, while evolved, the next shot burns
    /// on contact.
    public class SfBlackAnkhEffect : SfTimedShot
    {
        internal static int AnkhKind = -1;

        protected override int Kind
        {
            get { return AnkhKind; }
        }

        protected override float Cooldown
        {
            // Whatever the config holds, the wait between empowered shots stays between 0.5 and 7
            // seconds.
            get { return Mathf.Clamp(SfCfg.BaCooldown.Value, 0.5f, 7f); }
        }

        protected override string Title
        {
            get { return "Black Flame Ankh"; }
        }

        internal static void Register()
        {
            AnkhKind = StandGun.Register(new StandGun.Kind
            {
                Name = "Black Flame Ankh",
                DamageMult = Mathf.Clamp(SfCfg.BaShotDamage.Value, 0.5f, 4f),
                SpeedMult = 1.1f,
                Glow = Color.clear,
                OnBullet = delegate (GameObject b, Player o)
                {
                    SfSkin.Attach(b, "sf_ankh", SfColors.A(SfColors.BlackFireLit, 0.65f), 1.05f,
                        false, SfColors.A(SfColors.BlackFire, 0.95f), 0.02f);
                },
                OnHit = delegate (Player o, Player t, Vector2 pt, GameObject b)
                {
                    // A hit with no target player, or one without data, gives no burn, no burst
                    // effect and no log.
                    if (t == null || t.data == null)
                    {
                        return;
                    }

                    float seconds = Mathf.Clamp(SfCfg.BaBurnSeconds.Value, 0.5f, 6f);
                    // The total burn is max health × per-second fraction × duration. For example,
                    // 100 max health × 0.1 × 3 s gives 30 over 3 seconds. The fraction is capped
                    // at half of max health per second, and a negative max health counts as 0.
                    float total = Mathf.Max(0f, t.data.maxHealth)
                        * Mathf.Clamp(SfCfg.BaBurnPerSecond.Value, 0f, 0.5f) * seconds;
                    SfBurn.Add(o, t, total, seconds, SfColors.IBlackFire);
                    SfFx.Send(SfFx.Burst, pt, 1.6f, SfColors.IBlackFire);
                    SfLog.Once("ba_burn", string.Format(
                        "Black Flame Ankh: first black flame ({0:0} over {1:0.#}s).", total, seconds));
                }
            });
        }
    }
}
