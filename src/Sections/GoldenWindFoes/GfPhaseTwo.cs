/*
 * Declares the White Album, Gently Weeps and Absolute Zero cards. White Album is the only one of
 * the three that overrides Stats, changing the stat modifiers it is handed. The other two only
 * supply text, art, rarity, theme and stat lines. Gently Weeps can be taken more than once and
 * shows a per-copy radius bonus.
 */
using BepInEx.Configuration;
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Cutscene;

namespace StandverseCards.Sections.GoldenWindFoes
{
    // ===================== WHITE ALBUM =====================

    public class GfWhiteAlbumCard : ComponentCard<GfWhiteAlbum>
    {
        protected override string GetTitle() => "White Album";
        /// <summary>
        /// The chill count in the text is clamped to 1–10, so a config value of 0 reads as 1 chill.
        /// </summary>
        protected override string GetDescription() => "Stand. Skate in ice armor. Hits chill; " + Mathf.Clamp(GfCfg.WaChills.Value, 1, 10) + " chills freeze the foe solid.";
        protected override string Art => "gf_whitealbum";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Assigns the speed rather than multiplying it, clamped to 0.5–2.5: a config of 3 sets
            // 2.5, and 0.2 sets 0.5.
            stats.movementSpeed = Mathf.Clamp(GfCfg.WaMoveSpeed.Value, 0.5f, 2.5f);
        }
        /// <summary>
        /// Armor is clamped to 0–0.6 before becoming a rounded percent, so 0.35 shows -35% and 0.8
        /// shows -60%.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Move Speed", GfFmt.Mult(GfCfg.WaMoveSpeed.Value)), S.Good("Ice Armor", "-" + Mathf.RoundToInt(Mathf.Clamp(GfCfg.WaArmor.Value, 0f, 0.6f) * 100f) + "%"), S.Good("Freeze", GfFmt.Secs(GfCfg.WaFreezeSeconds.Value)), };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }
    // ===================== GENTLY WEEPS =====================

    public class GfGentlyWeepsCard : ComponentCard<GfGentlyWeeps>
    {
        protected override string GetTitle() => "Gently Weeps";
        protected override string GetDescription() => "Block: freeze the air. Nearby enemy shots shatter into ice shards.";
        protected override string Art => "gf_gentlyweeps";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;
        /// <summary>
        /// The radius bonus is formatted locally with "0.#" after a "+", so 1.5 shows +1.5 and 2
        /// shows +2.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Radius", GfFmt.Num(GfCfg.GwRadius.Value)), S.Good("Per Copy", "+" + GfCfg.GwRadiusPerCopy.Value.ToString("0.#")), S.Good("Cooldown", GfFmt.Secs(GfCfg.GwCooldown.Value)), };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    // ===================== ABSOLUTE ZERO =====================

    public class GfAbsoluteZeroCard : ComponentCard<GfAbsoluteZero>
    {
        protected override string GetTitle() => "Absolute Zero";
        protected override string GetDescription() => "Combo. Block: a freezing wave shatters shots and freezes foes solid.";
        protected override string Art => "gf_absolutezero";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// The chill count is shown as the formatted number followed by the word " Hits".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Freeze", GfFmt.Secs(GfCfg.AzFreezeSeconds.Value)), S.Good("Radius", GfFmt.Num(GfCfg.AzRadius.Value)), S.Good("Chills", GfFmt.Num(GfCfg.AzChills.Value) + " Hits"), };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }
}
