/*
 * Defines the Stone Mask card, an uncommon card driven by PbStoneMaskEffect. It also sets the
 * player's life steal directly on the stat modifiers when the card's Stats runs.
 */
using UnityEngine;
using StandverseCards.Cards;

namespace StandverseCards.Sections.PhantomBlood
{
    public class PbStoneMaskCard : ComponentCard<PbStoneMaskEffect>
    {
        protected override string Art { get { return "pb_stonemask"; } }
        protected override string Section { get { return "PHANTOM BLOOD"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Stone Mask"; }
        protected override string GetDescription() { return "Become a vampire: life steal and regen under a roof. The sun stops it."; }
        /// <summary>
        /// The config value is floored at zero, so a negative setting cannot give negative life
        /// steal. Only lifeSteal is set here; the regen figure appears only in the stat text.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block) { stats.lifeSteal = Mathf.Max(0f, PbCfg.SmLifeSteal.Value); }
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Life Steal", PbText.Pct(PbCfg.SmLifeSteal.Value)), S.Good("Regen", PbText.Num(PbCfg.SmRegen.Value) + "/s"), S.Bad("Regen In Sun", "None") }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
    }
}
