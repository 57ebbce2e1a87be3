/*
 * Card definition that ties the GwVolareVia component to its display metadata and a red theme, and
 * formats three GwCfg values as stat rows whenever GetStats is called.
 */
using StandverseCards.Cards;

namespace StandverseCards.Sections.GoldenWind
{
    public class GwVolareViaCard : ComponentCard<GwVolareVia>
    {
        protected override string Art => "gw_volare";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Volare Via";
        protected override string GetDescription() => "Block: Aerosmith dives along your aim and bombs the first foe or wall.";
        protected override CardInfoStat[] GetStats()
        {
            // Blast radius uses the "0.#" format instead of GwFmt, so it shows at most one decimal
            // place and drops a zero fraction: 3.0 reads "3" and 2.5 reads "2.5".
            return new[]
            {
                S.Good("Bomb Damage", GwFmt.Num(GwCfg.VvDamage.Value)),
                S.Good("Blast Radius", GwCfg.VvRadius.Value.ToString("0.#")),
                S.Good("Cooldown", GwFmt.Secs(GwCfg.VvCooldown.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }
}
