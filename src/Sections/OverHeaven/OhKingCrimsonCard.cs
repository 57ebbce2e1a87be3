/*
 * Defines two OVER HEAVEN cards, King Crimson and Wonder of U, each a ComponentCard whose generic
 * argument names the effect component the card carries. Each card supplies only presentation: an
 * art key, a section label, rare rarity, a title, a description, stats and a theme color.
 */
using StandverseCards.Cards;

namespace StandverseCards.Sections.OverHeaven
{
    public class OhKingCrimsonCard : ComponentCard<OhKingCrimsonEffect>
    {
        protected override string Art => "oh_king_crimson";
        protected override string Section => "OVER HEAVEN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Rare;
        protected override string GetTitle() => "King Crimson";
        protected override string GetDescription() => "Block: erase time so hits skip you, then strike. Crimson shots.";

        /// <summary>
        /// Stat values are read from the OhCfg entries each time this array is built, so the card
        /// shows whatever is configured then. Durations go through OhFmt.Secs and plain amounts
        /// through OhFmt.Num.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Time Erase", OhFmt.Secs(OhCfg.KcErase.Value)),
                S.Good("Epitaph Hit", OhFmt.Num(OhCfg.KcStrikeDamage.Value)),
                S.Good("Cooldown", OhFmt.Secs(OhCfg.KcCooldown.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class OhWonderCard : ComponentCard<OhWonderEffect>
    {
        protected override string Art => "oh_wonder_of_u";
        protected override string Section => "OVER HEAVEN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Rare;
        protected override string GetTitle() => "Wonder of U";
        protected override string GetDescription() => "Foes who chase you, or that you shoot close by, meet calamity.";

        /// <summary>
        /// The cooldown shown here is per foe, not global, and it is formatted as seconds like King
        /// Crimson's.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Aura", OhFmt.Num(OhCfg.WuRadius.Value)),
                S.Good("Calamity", OhFmt.Num(OhCfg.WuDamage.Value)),
                S.Good("Per Foe CD", OhFmt.Secs(OhCfg.WuCooldown.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }
}
