/*
 * Card definition for GwSpiceGirl that also changes gun stats through Stats: extra bounces and a
 * damage multiplier per bounce. The stat lines use the same clamps as Stats, so the card shows the
 * values actually applied.
 */
using StandverseCards.Cards;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    public class GwSpiceGirlCard : ComponentCard<GwSpiceGirl>
    {
        protected override string Art => "gw_spicegirl";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Bounces are clamped to 0–5 and the bounce damage multiplier to 1–2: configured
            // values of 7 and 2.5 apply as 5 and 2.
            gun.reflects = Mathf.Clamp(GwCfg.SgBounces.Value, 0, 5);
            gun.dmgMOnBounce = Mathf.Clamp(GwCfg.SgBounceDamage.Value, 1f, 2f);
        }

        protected override string GetTitle() => "Spice Girl";
        protected override string GetDescription() =>
            "Block: go soft for a moment; enemy shots bounce back off you.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Bounces", "+" + Mathf.Clamp(GwCfg.SgBounces.Value, 0, 5)),
            S.Good("Bounce Damage", S.Pct(Mathf.Clamp(GwCfg.SgBounceDamage.Value, 1f, 2f))),
            S.Good("Cooldown", GwFmt.Secs(GwCfg.SgCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    }
}
