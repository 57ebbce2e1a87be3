/*
 * Defines the Scarlet Overdrive card, a stackable uncommon card driven by PbScarletEffect. Its
 * burn, per-copy and breath figures come from PbCfg whenever the stats are built.
 */
using StandverseCards.Cards;

namespace StandverseCards.Sections.PhantomBlood
{
    public class PbScarletCard : ComponentCard<PbScarletEffect>
    {
        protected override string Art { get { return "pb_scarlet"; } }
        protected override string Section { get { return "PHANTOM BLOOD"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Scarlet Overdrive"; }
        protected override string GetDescription() { return "Ripple shots ignite: scarlet Hamon burns whoever they hit. Stacks."; }
        /// <summary>
        /// The breath value is a reduction, so it is shown with a leading minus in front of the
        /// formatted seconds.
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Burn", PbText.Num(PbCfg.SoBurn.Value)), S.Good("Per Copy", "+" + PbText.Num(PbCfg.SoBurnPerCopy.Value)), S.Good("Breath", "-" + PbText.Secs(PbCfg.SoBreathCut.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }
}
