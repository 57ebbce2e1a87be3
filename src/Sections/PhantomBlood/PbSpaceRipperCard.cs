/*
 * Defines the Space Ripper Eyes card, an uncommon card driven by PbSpaceRipperEffect. Jet damage
 * and firing interval come from PbCfg; the piercing line is fixed text.
 */
using StandverseCards.Cards;

namespace StandverseCards.Sections.PhantomBlood
{
    public class PbSpaceRipperCard : ComponentCard<PbSpaceRipperEffect>
    {
        protected override string Art { get { return "pb_spaceripper"; } }
        protected override string Section { get { return "PHANTOM BLOOD"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Space Ripper Eyes"; }
        protected override string GetDescription() { return "Every few seconds a shot also fires piercing jets from your eyes."; }
        /// <summary>
        /// "Foes" is a fixed label, not read from config, unlike the other two lines.
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Jet Damage", PbText.Num(PbCfg.SrDamage.Value)), S.Good("Pierces", "Foes"), S.Good("Every", PbText.Secs(PbCfg.SrInterval.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
    }
}
