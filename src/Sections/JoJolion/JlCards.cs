/*
 * Defines the nine JOJOLION-section cards, each a ComponentCard bound to its own effect component
 * type. Every card supplies the same set of overrides: an art key, the section label, a normal
 * rarity, a title, a one-line description, three stat rows and a theme colour. Stat rows are built
 * from JlCfg config entries, formatted through JlFmt or clamped inline, so the card text follows
 * the current config values. Only Paisley Park overrides Stats to change the gun directly.
 */
using UnityEngine;

namespace StandverseCards.Sections.JoJolion;

// ---------------- Paisley Park: guided bounces ----------------
public class JlPaisleyParkCard : StandverseCards.Cards.ComponentCard<JlPaisleyPark>
{
    protected override string Art => "jl_paisleypark";
    /// <summary>
    /// All nine cards return this exact section string.
    /// </summary>
    protected override string Section => "JOJOLION";
    /// <summary>
    /// Eight of the nine cards are Uncommon; Wonder of U is the single Rare.
    /// </summary>
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

    /// <summary>
    /// Paisley Park is the only card in this set that changes a stat in Stats; the other cards
    /// change nothing here.
    /// </summary>
    protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
    {
        // Clamps the configured bounce count to 0..10 before assigning it, e.g. a config of 12
        // gives 10 and -3 gives 0. GetStats uses the same clamp, so the displayed number matches
        // the applied one.
        gun.reflects = Mathf.Clamp(JlCfg.PpBounces.Value, 0, 10);
    }

    protected override string GetTitle() => "Paisley Park";
    /// <summary>
    /// Titles and descriptions are fixed strings, not read from config.
    /// </summary>
    protected override string GetDescription() => "Stand. Extra bounce. Each bounce adds damage and finds the foe.";

    /// <summary>
    /// Worked rows: PpBounces 12 shows "+10". PpBounceDamage 0.25 becomes 25 after ×100 and
    /// rounding, shown as "+25%". A negative value is floored to 0 by Max and shows "+0%". The
    /// guided damage row is formatted by JlFmt.Mult.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        StandverseCards.Cards.S.Good("Bounces", "+" + Mathf.Clamp(JlCfg.PpBounces.Value, 0, 10)),
        StandverseCards.Cards.S.Good("Per Bounce", "+" + Mathf.RoundToInt(Mathf.Max(0, JlCfg.PpBounceDamage.Value) * 100) + "%"),
        StandverseCards.Cards.S.Good("Guided Dmg", JlFmt.Mult(JlCfg.PpGuidedDamage.Value)),
    };

    /// <summary>
    /// PoisonGreen is also used by Wonder of U and Vitamin C.
    /// </summary>
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
}

// ---------------- Soft & Wet: soft bubbles ----------------
public class JlSoftWetCard : StandverseCards.Cards.ComponentCard<JlSoftWetEffect>
{
    protected override string Art => "jl_softwet";
    protected override string Section => "JOJOLION";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

    protected override string GetTitle() => "Soft & Wet";
    /// <summary>
    /// The description mentions block behaviour, but this class sets no block stats; it only
    /// supplies text and rows.
    /// </summary>
    protected override string GetDescription() => "Stand. Hits steal friction. Bubbles hunt foes; block: bubble shield.";

    /// <summary>
    /// None of these three values is clamped here; each is passed as read into JlFmt.Num or
    /// JlFmt.Secs.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        StandverseCards.Cards.S.Good("Bubble Damage", JlFmt.Num(JlCfg.SwDamage.Value)),
        StandverseCards.Cards.S.Good("Skid", JlFmt.Secs(JlCfg.SwSlipSeconds.Value)),
        StandverseCards.Cards.S.Good("Shield CD", JlFmt.Secs(JlCfg.SwShieldCooldown.Value)),
    };

    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
}

// ---------------- Go Beyond: bubble through blocks ----------------
public class JlGoBeyondCard : StandverseCards.Cards.ComponentCard<JlGoBeyondEffect>
{
    protected override string Art => "jl_gobeyond";
    protected override string Section => "JOJOLION";
    /// <summary>
    /// Go Beyond's description names Wonder of U, the Rare card defined further down.
    /// </summary>
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

    protected override string GetTitle() => "Go Beyond";
    protected override string GetDescription() => "A spinning bubble passes walls and block. Immune to Wonder of U.";

    /// <summary>
    /// The Every row formats GbInterval as seconds, just as Silence does with GbSilence.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        StandverseCards.Cards.S.Good("Bubble Damage", JlFmt.Num(JlCfg.GbDamage.Value)),
        StandverseCards.Cards.S.Good("Silence", JlFmt.Secs(JlCfg.GbSilence.Value)),
        StandverseCards.Cards.S.Good("Every", JlFmt.Secs(JlCfg.GbInterval.Value)),
    };

    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
}

// ---------------- Wonder of U: earth's aura ----------------
public class JlWonderCard : StandverseCards.Cards.ComponentCard<JlWonderEffect>
{
    protected override string Art => "jl_wonder_of_u";
    protected override string Section => "JOJOLION";
    /// <summary>
    /// This is the only Rare-rarity card in the section.
    /// </summary>
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Rare;

    protected override string GetTitle() => "Wonder of U";
    protected override string GetDescription() => "Foes who chase or hit you, or that you shoot close by, meet calamity.";

    /// <summary>
    /// The Aura row shows WuRadius with JlFmt.Num, so it appears as a bare number, unlike the
    /// cooldown row, which uses JlFmt.Secs.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        StandverseCards.Cards.S.Good("Aura", JlFmt.Num(JlCfg.WuRadius.Value)),
        StandverseCards.Cards.S.Good("Calamity", JlFmt.Num(JlCfg.WuDamage.Value)),
        StandverseCards.Cards.S.Good("Per Foe CD", JlFmt.Secs(JlCfg.WuCooldown.Value)),
    };

    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
}

// ---------------- Nut King Call: screw in nuts ----------------
public class JlNutKingCard : StandverseCards.Cards.ComponentCard<JlNutKingEffect>
{
    protected override string Art => "jl_nutking";
    protected override string Section => "JOJOLION";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

    protected override string GetTitle() => "Nut King Call";
    protected override string GetDescription() => "Stand. Hits screw in nuts. Block unscrews them: damage, shots go wide.";

    /// <summary>
    /// Nut counts are clamped inline and shown with ToString, not through JlFmt. NkMaxNuts 9 shows
    /// "6" and 0 shows "1". NkSkewShots is held to 0..10, so -2 shows "0".
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        StandverseCards.Cards.S.Good("Per Nut", JlFmt.Num(JlCfg.NkDamage.Value)),
        StandverseCards.Cards.S.Good("Max Nuts", Mathf.Clamp(JlCfg.NkMaxNuts.Value, 1, 6).ToString()),
        StandverseCards.Cards.S.Good("Wild Shots", Mathf.Clamp(JlCfg.NkSkewShots.Value, 0, 10).ToString()),
    };

    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
}

// ---------------- Fun Fun Fun: limb memory ----------------
public class JlFunFunCard : StandverseCards.Cards.ComponentCard<JlFunFunEffect>
{
    protected override string Art => "jl_funfunfun";
    protected override string Section => "JOJOLION";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

    protected override string GetTitle() => "Fun Fun Fun";
    /// <summary>
    /// The counts in this text (2 from above, 3 marks) are fixed; the Marks row reads its own
    /// config value.
    /// </summary>
    protected override string GetDescription() => "Stand. Hits mark limbs (2 from above). 3 marks: they copy your moves.";

    /// <summary>
    /// FfMarks is clamped to 1..4 for display, e.g. 7 shows "4" and 0 shows "1". The two time rows
    /// go through JlFmt.Secs.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        StandverseCards.Cards.S.Good("Marks", Mathf.Clamp(JlCfg.FfMarks.Value, 1, 4).ToString()),
        StandverseCards.Cards.S.Good("Puppet", JlFmt.Secs(JlCfg.FfPuppetSeconds.Value)),
        StandverseCards.Cards.S.Good("Per Foe CD", JlFmt.Secs(JlCfg.FfCooldown.Value)),
    };

    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
}

// ---------------- Speed King: cooling heat ----------------
public class JlSpeedKingCard : StandverseCards.Cards.ComponentCard<JlSpeedKingEffect>
{
    protected override string Art => "jl_speedking";
    protected override string Section => "JOJOLION";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

    protected override string GetTitle() => "Speed King";
    protected override string GetDescription() => "Stand. Wall hits store heat. Block: your recent hits burst with heat.";

    /// <summary>
    /// All three rows read SkTouchDamage, SkBurstDamage and SkCooldown without clamping.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        StandverseCards.Cards.S.Good("Heat Touch", JlFmt.Num(JlCfg.SkTouchDamage.Value)),
        StandverseCards.Cards.S.Good("Burst/Hit", JlFmt.Num(JlCfg.SkBurstDamage.Value)),
        StandverseCards.Cards.S.Good("Cooldown", JlFmt.Secs(JlCfg.SkCooldown.Value)),
    };

    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
}

// ---------------- Doobie Wah!: dust devil ----------------
public class JlDoobieCard : StandverseCards.Cards.ComponentCard<JlDoobieEffect>
{
    protected override string Art => "jl_doobiewah";
    protected override string Section => "JOJOLION";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

    protected override string GetTitle() => "Doobie Wah!";
    protected override string GetDescription() => "Stand. A dust devil hunts the foe, faster while they run or jump.";

    /// <summary>
    /// The Speed row joins the two formatted bounds with a hyphen. With a min of 3 and a max of 8
    /// it reads "3-8", assuming Num prints them plainly. The bounds are not reordered, so a min
    /// above the max is shown as given.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        StandverseCards.Cards.S.Good("Contact", JlFmt.Num(JlCfg.DwDamage.Value)),
        StandverseCards.Cards.S.Good("Speed", JlFmt.Num(JlCfg.DwMinSpeed.Value) + "-" + JlFmt.Num(JlCfg.DwMaxSpeed.Value)),
        StandverseCards.Cards.S.Good("Re-forms", JlFmt.Secs(JlCfg.DwReform.Value)),
    };

    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
}

// ---------------- Vitamin C: softening prints ----------------
public class JlVitaminCard : StandverseCards.Cards.ComponentCard<JlVitaminEffect>
{
    protected override string Art => "jl_vitaminc";
    protected override string Section => "JOJOLION";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

    protected override string GetTitle() => "Vitamin C";
    protected override string GetDescription() => "Stand. Your prints soften foes on them. Block smears one onto a foe.";

    /// <summary>
    /// VcMove goes through Clamp01, then ×100 and rounding, with a minus sign in front. 0.3 shows
    /// "-30%", 1.5 is capped to "-100%", and a negative value shows "-0%".
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        StandverseCards.Cards.S.Good("Softened", JlFmt.Secs(JlCfg.VcSoftSeconds.Value)),
        StandverseCards.Cards.S.Good("Their Move", "-" + Mathf.RoundToInt(Mathf.Clamp01(JlCfg.VcMove.Value) * 100) + "%"),
        StandverseCards.Cards.S.Good("Dmg Taken", JlFmt.Mult(JlCfg.VcTaken.Value)),
    };

    /// <summary>
    /// Vitamin C is the third PoisonGreen card in this set, after Paisley Park and Wonder of U.
    /// </summary>
    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
}
