/*
 * Declares a set of Phantom Blood cards, all of Uncommon rarity. Each pairs a ComponentCard with
 * an effect class and supplies art key, section, title, description, theme and stat lines built
 * from PbCfg when shown. Two effects here are empty marker components that only matter by being
 * present, as PbBubbleEffect checks for PbLauncherEffect. Shining Arm Blades is the only card here
 * that sets gun numbers itself, through its Stats override.
 */
using UnityEngine;
using StandverseCards.Cards;


namespace StandverseCards.Sections.PhantomBlood
{
    public class PbNextLineCard : ComponentCard<PbNextLineEffect>
    {
        protected override string Art { get { return "pb_nextline"; } }
        protected override string Section { get { return "PHANTOM BLOOD"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override string GetTitle() { return "Your Next Line Is"; }
        protected override string GetDescription() { return "When a foe blocks, your next shot pierces the block and hits harder."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Shot Damage", S.Pct(PbCfg.NlDamage.Value)),
                S.Good("Window", PbText.Secs(PbCfg.NlWindow.Value)),
                S.Good("Cooldown", PbText.Secs(PbCfg.NlCooldown.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.MagicPink; }
    }

    public class PbRedStoneCard : ComponentCard<PbRedStoneEffect>
    {
        protected override string Art { get { return "pb_aja"; } }
        protected override string Section { get { return "PHANTOM BLOOD"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override string GetTitle() { return "Red Stone of Aja"; }
        protected override string GetDescription() { return "Ripple shots also fire a solar beam through walls. Faster breath."; }
        /// <summary>
        /// The Sun Weakness line shows None when RsNoSunWeakness is true and Kept otherwise.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Beam Damage", PbText.Num(PbCfg.RsDamage.Value)),
                S.Good("Breath", S.Pct(PbCfg.RsBreath.Value)),
                S.Good("Sun Weakness", PbCfg.RsNoSunWeakness.Value ? "None" : "Kept"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    public class PbSandstormCard : ComponentCard<PbSandstormEffect>
    {
        protected override string Art { get { return "pb_sandstorm"; } }
        protected override string Section { get { return "PHANTOM BLOOD"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override string GetTitle() { return "Divine Sandstorm"; }
        protected override string GetDescription() { return "Double-tap block: a sideways tornado shreds foes and bullets."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Tick Damage", PbText.Num(PbCfg.DsTickDamage.Value)),
                S.Good("Duration", PbText.Secs(PbCfg.DsSeconds.Value)),
                S.Good("Cooldown", PbText.Secs(PbCfg.DsCooldown.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.NatureBrown; }
    }

    public class PbVeinsCard : ComponentCard<PbVeinsEffect>
    {
        protected override string Art { get { return "pb_veins"; } }
        protected override string Section { get { return "PHANTOM BLOOD"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        /// <summary>
        /// AllowMultiple lets the card be taken more than once; the Scald line shows the base burn
        /// then the added amount per copy.
        /// </summary>
        protected override bool AllowMultiple { get { return true; } }

        protected override string GetTitle() { return "Boiling Blood Veins"; }
        protected override string GetDescription() { return "When hurt, boiling blood veins lash your attacker and scald. Stacks."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Damage", PbText.Num(PbCfg.BvDamage.Value)),
                S.Good("Scald", PbText.Num(PbCfg.BvBurn.Value) + " +" + PbText.Num(PbCfg.BvBurnPerCopy.Value)),
                S.Good("Cooldown", PbText.Secs(PbCfg.BvCooldown.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    public class PbBladesCard : ComponentCard<PbBladesEffect>
    {
        protected override string Art { get { return "pb_blades"; } }
        protected override string Section { get { return "PHANTOM BLOOD"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override string GetTitle() { return "Shining Arm Blades"; }
        /// <summary>
        /// The hit count is read from config each time the description is built and floored at 1.
        /// </summary>
        protected override string GetDescription() { return "Light Mode: shining bullets. Every " + Mathf.Max(1, PbCfg.SaEvery.Value) + " hits, the foe is blinded."; }
        /// <summary>
        /// Assigns rather than adds the config values to gun damage and projectile speed, floored
        /// at 0.1 so neither reaches zero or below; the card text shows the same values as
        /// percentages.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.damage = Mathf.Max(0.1f, PbCfg.SaDamage.Value);
            gun.projectileSpeed = Mathf.Max(0.1f, PbCfg.SaSpeed.Value);
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Damage", S.Pct(PbCfg.SaDamage.Value)),
                S.Good("Bullet Speed", S.Pct(PbCfg.SaSpeed.Value)),
                S.Good("Blind", PbText.Secs(PbCfg.SaBlind.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.TechWhite; }
    }

    // ---------------------------------------------------------------- combo effects (live flags)

    // Clacker Boomerang: marker whose presence enables the returning-clacker combo.
    public class PbBoomerangEffect : MonoBehaviour { }

    // Bubble Launcher: while present, Ripple shots also trigger a barrage of exploding Hamon bubbles.
    public class PbLauncherEffect : MonoBehaviour { }

    // ---------------------------------------------------------------- combo cards (level + combos)

    public class PbBoomerangCard : ComponentCard<PbBoomerangEffect>
    {
        protected override string Art { get { return "pb_boomerang"; } }
        protected override string Section { get { return "PHANTOM BLOOD"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override string GetTitle() { return "Clacker Boomerang"; }
        protected override string GetDescription() { return "Combo. Clackers swing back for a 2nd Ripple hit; catch = full breath."; }
        /// <summary>
        /// Only the clacker damage line reads config; Hits and Catch are fixed text.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Clacker Dmg", S.Pct(PbCfg.CbDamage.Value)),
                S.Good("Hits", "x2"),
                S.Good("Catch", "Ripple"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    /// <summary>
    /// Pairs with PbLauncherEffect, whose presence PbBubbleEffect.OnShoot checks to turn tagged
    /// shots into barrages and add BlExtraVolley bubbles to normal volleys.
    /// </summary>
    public class PbLauncherCard : ComponentCard<PbLauncherEffect>
    {
        protected override string Art { get { return "pb_launcher"; } }
        protected override string Section { get { return "PHANTOM BLOOD"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override string GetTitle() { return "Bubble Launcher"; }
        protected override string GetDescription() { return "Combo. Ripple shots launch a barrage of exploding Hamon bubbles."; }
        /// <summary>
        /// Uses the same floors as OnShoot (at least 1 bubble, extra never negative); the 12-bubble
        /// cap applied when a barrage fires is not shown in this text.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Barrage", Mathf.Max(1, PbCfg.BlBubbles.Value).ToString()),
                S.Good("Burst Damage", PbText.Num(PbCfg.BlDamage.Value)),
                S.Good("Volley", "+" + Mathf.Max(0, PbCfg.BlExtraVolley.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }
}
