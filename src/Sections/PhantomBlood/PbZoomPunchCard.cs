/*
 * Defines the Zoom Punch card, an uncommon card driven by PbZoomPunchEffect. Its reach, damage and
 * cooldown lines format the current PbCfg values through PbText.
 */
using StandverseCards.Cards;

namespace StandverseCards.Sections.PhantomBlood
{
    public class PbZoomPunchCard : ComponentCard<PbZoomPunchEffect>
    {
        protected override string Art { get { return "pb_zoompunch"; } }
        protected override string Section { get { return "PHANTOM BLOOD"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Zoom Punch"; }
        protected override string GetDescription() { return "Block: dislocate your arm into a long Ripple punch along your aim."; }
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Reach", PbText.Num(PbCfg.ZpReach.Value)), S.Good("Punch Damage", PbText.Num(PbCfg.ZpDamage.Value)), S.Good("Cooldown", PbText.Secs(PbCfg.ZpCooldown.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }
}
