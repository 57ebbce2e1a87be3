/*
 * Defines the stackable, Uncommon-rarity Clacker Volley card for PbClackerEffect, its damage, pair
 * and cooldown lines read from PbCfg when built.
 */
using UnityEngine;
using StandverseCards.Cards;


namespace StandverseCards.Sections.PhantomBlood
{
    public class PbClackerCard : ComponentCard<PbClackerEffect>
    {
        protected override string Art { get { return "pb_clacker"; } }
        protected override string Section { get { return "PHANTOM BLOOD"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override bool AllowMultiple { get { return true; } }

        protected override string GetTitle() { return "Clacker Volley"; }
        protected override string GetDescription() { return "Block: hurl Hamon clackers that ricochet off walls. Stacks."; }
        /// <summary>
        /// The Pairs line passes a base of 1 and CvPairsPerCopy floored at 0 to PbText.PerCopy.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Damage", PbText.Num(PbCfg.CvDamage.Value)),
                S.Good("Pairs", PbText.PerCopy(1, Mathf.Max(0, PbCfg.CvPairsPerCopy.Value))),
                S.Good("Cooldown", PbText.Secs(PbCfg.CvCooldown.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }
}
