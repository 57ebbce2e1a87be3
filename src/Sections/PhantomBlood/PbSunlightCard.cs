/*
 * Defines the Sunlight Overdrive card, an uncommon card driven by PbSunlightEffect. Its punch,
 * Sendo and cooldown lines show the current PbCfg values formatted through PbText.
 */
using StandverseCards.Cards;

namespace StandverseCards.Sections.PhantomBlood
{
    public class PbSunlightCard : ComponentCard<PbSunlightEffect>
    {
        protected override string Art { get { return "pb_sunlight"; } }
        protected override string Section { get { return "PHANTOM BLOOD"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Sunlight Overdrive"; }
        protected override string GetDescription() { return "Mid-air jump: Overdrive dive-punch. Landing sends a Sendo ripple."; }
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Punch Damage", PbText.Num(PbCfg.SyDamage.Value)), S.Good("Sendo Damage", PbText.Num(PbCfg.SySendoDamage.Value)), S.Good("Cooldown", PbText.Secs(PbCfg.SyCooldown.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }
}
