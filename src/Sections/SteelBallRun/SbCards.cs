/*
 * Defines the Tusk Act 1 and Act 2 cards and small text formatters for card stats. Each card names
 * its effect component through ComponentCard. Its stat lines are built from config values and
 * SbTusk figures, clamped the same way the gameplay code clamps them.
 */
using UnityEngine;
using StandverseCards.Cards;
using static StandverseCards.Cards.S;

namespace StandverseCards.Sections.SteelBallRun
{
    static class SbFmt
    {
        /// <summary>
        /// One decimal below 10 and none from 10 up: 2.5 → "2.5", 3 → "3", 12.4 → "12".
        /// </summary>
        static string Trim(float v) { return v < 10f ? v.ToString("0.#") : v.ToString("0"); }
        internal static string Secs(float v) { return Trim(v) + "s"; }
        internal static string Num(float v) { return v.ToString("0"); }
        /// <summary>
        /// Always prefixes "+", even for a negative share: 0.25 → "+25%".
        /// </summary>
        internal static string Pct(float share) { return "+" + Mathf.RoundToInt(share * 100f) + "%"; }
        /// <summary>
        /// Shows a multiplier's distance from 1 as a signed percent: 1.3 → "+30%", 0.8 → "-20%".
        /// </summary>
        internal static string Mult(float m) { return (m >= 1f ? "+" : "-") + Mathf.RoundToInt(Mathf.Abs(m - 1f) * 100f) + "%"; }
        internal static string Nth(int n)
        {
            int t = n % 100;
            // 11, 12 and 13 (in any hundred) take "th": 112 → "112th", 21 → "21st", 23 → "23rd".
            string suf = (t >= 11 && t <= 13) ? "th" : (n % 10 == 1 ? "st" : n % 10 == 2 ? "nd" : n % 10 == 3 ? "rd" : "th");
            return n + suf;
        }
    }

    // ---------------------------------------------------------- Tusk Act 1
    public class SbTuskAct1Card : ComponentCard<SbTuskAct1Effect>
    {
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Clamped to 0.5–3, the same clamp GetStats uses, so the card text matches the value
            // set.
            gun.projectileSpeed = Mathf.Clamp(SbCfg.T1Speed.Value, 0.5f, 3f);
            // Ammo is set three below the nail count shown on the card.
            gun.ammo = SbTusk.Nails - 3;
        }

        protected override string Art { get { return "sb_tusk1"; } }
        protected override string Section { get { return "STEEL BALL RUN"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Tusk Act 1"; }
        protected override string GetDescription() { return "Stand. Your gun: " + SbTusk.Nails + " spinning fingernails that drill the foes they hit."; }

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                Good("Nails", SbTusk.Nails.ToString()),
                SbTusk.NailMult < 1f ? Bad("Nail Damage", Pct(SbTusk.NailMult)) : Good("Nail Damage", Pct(SbTusk.NailMult)),
                Good("Bullet Speed", Pct(Mathf.Clamp(SbCfg.T1Speed.Value, 0.5f, 3f)))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.MagicPink; }
    }

    // ---------------------------------------------------------- Tusk Act 2
    public class SbTuskAct2Card : ComponentCard<SbTuskAct2Effect>
    {
        protected override string Art { get { return "sb_tusk2"; } }
        protected override string Section { get { return "STEEL BALL RUN"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Tusk Act 2"; }
        protected override string GetDescription() { return "Fingernails leave spin holes that race along surfaces to the foe."; }

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                Good("Hole Damage", SbFmt.Num(SbCfg.T2HoleDamage.Value)),
                Good("Max Holes", Mathf.Max(1, SbCfg.T2HoleMax.Value).ToString()),
                Good("Drill Ticks", SbTusk.DrillTicks(2).ToString())
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }
}
