/*
 * Defines the stackable, Common-rarity Bubble Cutter card tied to PbBubbleEffect, whose stat lines
 * read PbCfg each time they are built.
 */
using UnityEngine;
using StandverseCards.Cards;


namespace StandverseCards.Sections.PhantomBlood
{
    public class PbBubbleCard : ComponentCard<PbBubbleEffect>
    {
        protected override string Art { get { return "pb_bubble"; } }
        protected override string Section { get { return "PHANTOM BLOOD"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        /// <summary>
        /// Each copy beyond the first adds BcPerCopy bubbles, counted by the effect through
        /// Copies.Of and capped by BcMax.
        /// </summary>
        protected override bool AllowMultiple { get { return true; } }

        protected override string GetTitle() { return "Bubble Cutter"; }
        protected override string GetDescription() { return "Your shots release spinning bubble cutters that seek foes. Stacks."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Bubbles", PbText.PerCopy(Mathf.Max(1, PbCfg.BcBubbles.Value), Mathf.Max(0, PbCfg.BcPerCopy.Value))),
                S.Good("Bubble Damage", PbText.Num(PbCfg.BcDamage.Value)),
                S.Good("Volley Every", PbText.Secs(PbCfg.BcInterval.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }
}
