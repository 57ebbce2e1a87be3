/*
 * Defines the cards for five Stand Fusion techniques, each an SfCard bound to its effect type.
 * Every card gives an art key, a title, a description, three stat lines built from the current
 * SfCfg values, and a theme colour. Two of the cards also change gun stats in Stats. Where a stat
 * line applies the same clamp as the effect or Stats, the card shows the value actually used in
 * play.
 */
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Sections.PhantomBlood;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.StandFusion
{
    // ───────────────────── Sunlit Ripple Lance
    public class SfSunLanceCard : SfCard<SfSunLanceEffect>
    {
        protected override string Art { get { return "sf_sunlance"; } }
        protected override string GetTitle() { return "Sunlit Ripple Lance"; }
        protected override string GetDescription()
        {
            return "Ripple shots become sunlight lances: through walls, burst on hit.";
        }
        protected override CardInfoStat[] GetStats()
        {
            // Burst shows the raw config value, without the zero floor and Scale the effect
            // applies.
            return new[]
            {
                S.Good("Burst", SfFmt.Num(SfCfg.SlBurstDamage.Value)),
                S.Good("Vs Vampires", SfFmt.Mult(SfCfg.SlVampireMult.Value)),
                S.Good("Lance Speed", S.Pct(SfCfg.SlLanceSpeed.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    // ─────────────────────── Wisteria Haze
    public class SfWisteriaCard : SfCard<SfWisteriaEffect>
    {
        protected override string Art { get { return "sf_wisteria"; } }
        protected override string GetTitle() { return "Wisteria Haze"; }
        protected override string GetDescription()
        {
            return "Every few seconds a shot carries wisteria virus: it hurts foes only.";
        }
        protected override CardInfoStat[] GetStats()
        {
            // Poison is shown per second; the cloud deals it in quarter-second ticks.
            return new[]
            {
                S.Good("Poison", SfFmt.Num(SfCfg.WhPoisonPerSecond.Value) + "/s"),
                S.Good("Cloud", SfFmt.Secs(SfCfg.WhCloudSeconds.Value)),
                S.Good("Cooldown", SfFmt.Secs(SfCfg.WhCooldown.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.MagicPink; }
    }

    // ──────────────────── Smartlink Emperor
    public class SfSmartEmperorCard : SfCard<SfSmartEmperorEffect>
    {
        protected override string Art { get { return "sf_smartemperor"; } }
        protected override string GetTitle() { return "Smartlink Emperor"; }
        protected override string GetDescription()
        {
            // The hit interval in the text is read from SeCritEvery when the description is built.
            return "Your bullets lock on and hunt. Every "
                + SfFmt.Nth(SfCfg.SeCritEvery.Value) + " hit is a smart crit.";
        }
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // The stat half of the technique — the rest is in the effect.
            gun.numberOfProjectiles = Mathf.Clamp(SfCfg.SeExtraBullets.Value, 0, 4);
            // numberOfProjectiles uses the same 0–4 clamp as the Bullets line; spread is set to a
            // fixed 0.04.
            gun.spread = 0.04f;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Bullets", "+" + Mathf.Clamp(SfCfg.SeExtraBullets.Value, 0, 4)),
                S.Good("Homing", "Smart"),
                S.Good("Smart Crit", SfFmt.Mult(SfCfg.SeCritMult.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.TechWhite; }
    }

    // ─────────────────────── Quicksilver Downpour
    public class SfQuicksilverCard : SfCard<SfQuicksilverEffect>
    {
        protected override string Art { get { return "sf_quicksilver"; } }
        protected override string GetTitle() { return "Quicksilver Downpour"; }
        protected override string GetDescription()
        {
            return "Getting hurt or landing a hit pours crushing mercury on the foe.";
        }
        protected override CardInfoStat[] GetStats()
        {
            // Drops uses the same 1–24 clamp as Rain, so the card shows the number of drops
            // actually launched.
            return new[]
            {
                S.Good("Drops", Mathf.Clamp(SfCfg.QdDrops.Value, 1, 24).ToString()),
                S.Good("Drop Damage", SfFmt.Num(SfCfg.QdDropDamage.Value)),
                S.Good("Cooldown", SfFmt.Secs(SfCfg.QdCooldown.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DefensiveBlue; }
    }

    // ────────────────────────── Toy Apache Strike
    public class SfApacheCard : SfCard<SfApacheEffect>
    {
        protected override string Art { get { return "sf_apache"; } }
        protected override string GetTitle() { return "Toy Apache Strike"; }
        protected override string GetDescription()
        {
            // The strike interval comes from TaShotsPerStrike, which OnTriggerPull treats as at
            // least 1.
            return "Every " + SfFmt.Nth(SfCfg.TaShotsPerStrike.Value)
                + " shot, a toy Apache bombs a line along your aim.";
        }
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Ammo uses the same 0–12 clamp that the Ammo line displays.
            gun.ammo = Mathf.Clamp(SfCfg.TaAmmo.Value, 0, 12);
        }
        protected override CardInfoStat[] GetStats()
        {
            // Bomblets matches the 1–10 clamp applied in OnTriggerPull.
            return new[]
            {
                S.Good("Bomblets", Mathf.Clamp(SfCfg.TaBomblets.Value, 1, 10).ToString()),
                S.Good("Bomb Damage", SfFmt.Num(SfCfg.TaBombDamage.Value)),
                S.Good("Ammo", "+" + Mathf.Clamp(SfCfg.TaAmmo.Value, 0, 12)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.NatureBrown; }
    }
}
