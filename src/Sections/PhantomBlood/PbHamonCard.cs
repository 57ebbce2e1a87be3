/*
 * Defines the Hamon Breathing card, a stackable uncommon card whose behavior comes from
 * PbHamonEffect through the ComponentCard base. Its stat lines read the current PbCfg values each
 * time GetStats runs.
 */
using StandverseCards.Cards;

namespace StandverseCards.Sections.PhantomBlood
{
    public class PbHamonCard : ComponentCard<PbHamonEffect>
    {
        protected override string Art { get { return "pb_hamon"; } }
        protected override string Section { get { return "PHANTOM BLOOD"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Hamon Breathing"; }
        protected override string GetDescription() { return "Every few seconds your next shot carries the Ripple. x2 vs vampires."; }
        /// <summary>
        /// The per-copy line uses PbText.Pct, so it carries an explicit + or - sign. The breath
        /// interval is shown in seconds.
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Ripple Damage", S.Pct(PbCfg.HbDamage.Value)), S.Good("Per Copy", PbText.Pct(PbCfg.HbDamagePerCopy.Value)), S.Good("Breath", PbText.Secs(PbCfg.HbBreath.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }
}
