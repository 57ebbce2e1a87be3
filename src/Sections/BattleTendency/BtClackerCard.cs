/*
 * Two stackable Battle Tendency cards, Clacker Volley and Bubble Cutter, each attaching its effect
 * component; their stat lines read the current BtCfg values whenever the card text is built.
 */
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Sections.PhantomBlood;

namespace StandverseCards.Sections.BattleTendency
{
    /// <summary>
    /// Clacker Volley attaches BtClackerEffect; several copies may be held.
    /// </summary>
    public class BtClackerCard : ComponentCard<BtClackerEffect>
    {
        protected override string Art { get { return "bt_clacker"; } }
        protected override string Section { get { return "BATTLE TENDENCY"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override bool AllowMultiple { get { return true; } }

        protected override string GetTitle() { return "Clacker Volley"; }

        protected override string GetDescription()
        {
            return "Block: hurl Hamon clackers that ricochet off walls. Stacks.";
        }

        protected override CardInfoStat[] GetStats()
        {
            // Pairs read as one pair plus the configured amount per extra copy, with negative
            // settings shown as 0.
            return new[] {
                S.Good("Damage", PbText.Num(BtCfg.CvDamage.Value)),
                S.Good("Pairs", PbText.PerCopy(1, Mathf.Max(0, BtCfg.CvPairsPerCopy.Value))),
                S.Good("Cooldown", PbText.Secs(BtCfg.CvCooldown.Value)) };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.FirepowerYellow;
        }
    }

    /// <summary>
    /// Bubble Cutter attaches BtBubbleEffect, which fires the bubble volleys on shot.
    /// </summary>
    public class BtBubbleCard : ComponentCard<BtBubbleEffect>
    {
        protected override string Art { get { return "bt_bubble"; } }
        protected override string Section { get { return "BATTLE TENDENCY"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }

        protected override string GetTitle() { return "Bubble Cutter"; }

        protected override string GetDescription()
        {
            return "Your shots release spinning bubble cutters that seek foes. Stacks.";
        }

        protected override CardInfoStat[] GetStats()
        {
            // Floors the values the same way OnShoot does, but does not show the BcMax cap on a
            // volley's size.
            return new[] {
                S.Good("Bubbles", PbText.PerCopy(Mathf.Max(1, BtCfg.BcBubbles.Value), Mathf.Max(0, BtCfg.BcPerCopy.Value))),
                S.Good("Bubble Damage", PbText.Num(BtCfg.BcDamage.Value)),
                S.Good("Volley Every", PbText.Secs(BtCfg.BcInterval.Value)) };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.ColdBlue;
        }
    }
}
