/*
 * Card definition for GwTetraphobia, a Common card that also changes gun stats through Stats:
 * extra ammo and a reload time factor. GetStats reads those values and the lucky-shot multiplier
 * from GwCfg on each call.
 */
using StandverseCards.Cards;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    public class GwTetraphobiaCard : ComponentCard<GwTetraphobia>
    {
        protected override string Art => "gw_tetra";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Ammo is clamped to 0–10 and reload time to 0.2–2: configured values of 12 and 0.1
            // apply as 10 and 0.2.
            gun.ammo = Mathf.Clamp(GwCfg.TeAmmo.Value, 0, 10);
            gun.reloadTime = Mathf.Clamp(GwCfg.TeReload.Value, 0.2f, 2f);
        }

        protected override string GetTitle() => "Tetraphobia";
        protected override string GetDescription() =>
            "Never four: every 4th shot is a lucky one that hits much harder.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Ammo", "+" + Mathf.Clamp(GwCfg.TeAmmo.Value, 0, 10)),
            S.Good("Reload Time", S.Pct(GwCfg.TeReload.Value)),
            S.Good("Lucky Shot", GwFmt.Mult(GwCfg.TeLuckyDamage.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }
}
