/*
 * Registers the Steel Ball Run section and resets its runtime state. Register starts the section
 * runner and SbHoly, gives each of the five Stands a base rule and colour, gates Saint's Corpse
 * behind owning a Stand, and builds all six cards. Clear wipes every live helper and visual object
 * between phases; with battleStart false it then disarms corpse effects, and with it true it
 * re-arms each Stand effect and arms the corpse effects instead. The card classes only supply art
 * keys, text, stats and themes, reading SbSbrCfg each time they are asked.
 */
using System;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;
using UnboundLib.Cards;

// Steel Ball Run — five Stands plus the Saint's Corpse, which needs a Stand first.

namespace StandverseCards.Sections.SteelBallRun
{
    internal static class SbSbr
    {
        /// <summary>
        /// Theme colours passed to StandRules.Base, one per Stand.
        /// </summary>
        internal static readonly Color Rope = new Color(0.95f, 0.68f, 0.35f, 1f);
        internal static readonly Color Sound = new Color(0.3f, 0.88f, 0.82f, 1f);
        internal static readonly Color Hook = new Color(0.72f, 0.6f, 1f, 1f);
        internal static readonly Color Magnet = new Color(1f, 0.36f, 0.32f, 1f);
        internal static readonly Color Pin = new Color(0.7f, 1f, 0.3f, 1f);

        internal static void Register()
        {
            // The runner and SbHoly are set up before any rule or card is registered.
            SbSbrRunner.Ensure();
            SbHoly.Init();
            StandRules.Base("Oh! Lonesome Me", Rope);
            StandRules.Base("In a Silent Way", Sound);
            StandRules.Base("Wired", Hook);
            StandRules.Base("Tomb of the Boom", Magnet);
            StandRules.Base("Listen to My Rhythm", Pin);
            // Saint's Corpse is only offered to players for whom StandRules.HasStand is true.
            CardGate.RequireRule("Saint's Corpse", p => StandRules.HasStand(p));
            // Each card binds its effect component through ComponentCard's type argument.
            CustomCard.BuildCard<SbLonesomeCard>();
            CustomCard.BuildCard<SbSilentWayCard>();
            CustomCard.BuildCard<SbWiredCard>();
            CustomCard.BuildCard<SbTombCard>();
            CustomCard.BuildCard<SbRhythmCard>();
            CustomCard.BuildCard<SbCorpseCard>();
        }

        internal static void Clear(bool battleStart)
        {
            // These resets run in both modes; only the tail after them differs.
            SbSbrGuard.ClearAll();
            SbLater.Clear();
            SbReel.Clear();
            SbRopeFx.ClearAll();
            SbSound.ClearAll();
            SbHook.ClearAll();
            SbMagnet.Clear();
            SbMagnetFx.ClearAll();
            SbPin.ClearAll();
            SbRelic.ClearAll();
            SbHiddenBody.ClearAll();
            // SbBurnFx is found by scene search; only the component is destroyed, not its
            // GameObject.
            foreach (var b in UnityEngine.Object.FindObjectsOfType<SbBurnFx>()) if (b != null) UnityEngine.Object.Destroy(b);
            // Outside a battle start, corpse effects are disarmed and no Stand is re-armed.
            if (!battleStart)
            {
                SbCorpseEffect.DisarmAll();
                return;
            }
            // Every Stand effect component in the scene is re-armed for the new battle.
            foreach (var e in UnityEngine.Object.FindObjectsOfType<SbLonesomeEffect>()) e.Rearm();
            foreach (var e in UnityEngine.Object.FindObjectsOfType<SbSilentWayEffect>()) e.Rearm();
            foreach (var e in UnityEngine.Object.FindObjectsOfType<SbWiredEffect>()) e.Rearm();
            foreach (var e in UnityEngine.Object.FindObjectsOfType<SbBoomEffect>()) e.Rearm();
            // The rhythm effect gets ResetPoint rather than Rearm.
            foreach (var e in UnityEngine.Object.FindObjectsOfType<SbRhythmEffect>()) e.ResetPoint();
            // Corpse effects are armed only after the Stand effects are handled.
            SbCorpseEffect.ArmAll();
        }
    }

    public class SbLonesomeCard : ComponentCard<SbLonesomeEffect>
    {
        protected override string Art { get => "sb_lonesome"; }
        /// <summary>
        /// All six cards share this section label and Uncommon rarity.
        /// </summary>
        protected override string Section { get => "STEEL BALL RUN"; }
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Oh! Lonesome Me";
        protected override string GetDescription() => "Stand. Block: lasso a foe and reel them in, or a wall and zip to it.";
        protected override CardInfoStat[] GetStats()
        {
            // Range shows the config value clamped to 4–40; damage and cooldown are shown as
            // configured.
            return new[] { S.Good("Lasso Damage", SbFmt.Num(SbSbrCfg.OlDamage.Value)), S.Good("Range", SbFmt.Num(Mathf.Clamp(SbSbrCfg.OlRange.Value, 4f, 40f))), S.Good("Cooldown", SbFmt.Secs(SbSbrCfg.OlCooldown.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
    }

    public class SbSilentWayCard : ComponentCard<SbSilentWayEffect>
    {
        protected override string Art { get => "sb_silentway"; }
        protected override string Section { get => "STEEL BALL RUN"; }
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "In a Silent Way";
        /// <summary>
        /// The same 1–6 clamp on the sound count appears in the description and in the stats, so
        /// the two agree.
        /// </summary>
        protected override string GetDescription() => "Stand. Block: " + Mathf.Clamp(SbSbrCfg.IwSounds.Value, 1, 6) + " solid sounds fly out. Touch one: cut, burn or boom.";
        protected override CardInfoStat[] GetStats()
        {
            return new[] { S.Good("Sounds", Mathf.Clamp(SbSbrCfg.IwSounds.Value, 1, 6).ToString()), S.Good("Cut Damage", SbFmt.Num(SbSbrCfg.IwCut.Value)), S.Good("Cooldown", SbFmt.Secs(SbSbrCfg.IwCooldown.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    public class SbWiredCard : ComponentCard<SbWiredEffect>
    {
        protected override string Art { get => "sb_wired"; }
        protected override string Section { get => "STEEL BALL RUN"; }
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Wired";
        protected override string GetDescription() => "Stand. Block: hooks drop from the sky on the foe and haul them up.";
        protected override CardInfoStat[] GetStats()
        {
            // Hook count is clamped to 1–6 for display; damage and cooldown are unclamped.
            return new[] { S.Good("Hook Damage", SbFmt.Num(SbSbrCfg.WdDamage.Value)), S.Good("Hooks", Mathf.Clamp(SbSbrCfg.WdHooks.Value, 1, 6).ToString()), S.Good("Cooldown", SbFmt.Secs(SbSbrCfg.WdCooldown.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }

    /// <summary>
    /// Tomb of the Boom binds SbBoomEffect, whose name differs from the card's.
    /// </summary>
    public class SbTombCard : ComponentCard<SbBoomEffect>
    {
        protected override string Art { get => "sb_tomb"; }
        protected override string Section { get => "STEEL BALL RUN"; }
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Tomb of the Boom";
        protected override string GetDescription() => "Stand. Hits magnetize foes: your shots curve in. Block: iron shards.";
        protected override CardInfoStat[] GetStats()
        {
            // Magnetize shows seconds clamped to 0.3–8; shards show as the count clamped to 1–8,
            // an x, then the per-shard value.
            return new[] { S.Good("Magnetize", SbFmt.Secs(Mathf.Clamp(SbSbrCfg.TbMagnet.Value, 0.3f, 8f))), S.Good("Iron Shards", Mathf.Clamp(SbSbrCfg.TbShards.Value, 1, 8) + "x" + SbFmt.Num(SbSbrCfg.TbShard.Value)), S.Good("Cooldown", SbFmt.Secs(SbSbrCfg.TbCooldown.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class SbRhythmCard : ComponentCard<SbRhythmEffect>
    {
        protected override string Art { get => "sb_rhythm"; }
        protected override string Section { get => "STEEL BALL RUN"; }
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Listen to My Rhythm";
        /// <summary>
        /// SbFmt.Nth formats the bullet interval clamped to 1–10; the Every stat uses the same
        /// clamp.
        /// </summary>
        protected override string GetDescription() => "Stand. Every " + SbFmt.Nth(Mathf.Clamp(SbSbrCfg.RhEvery.Value, 1, 10)) + " bullet sticks a pin bomb. Once they move: BOOM!";
        protected override CardInfoStat[] GetStats()
        {
            // Mine Life uses the same 0.5–15 clamp as SbPin.Create, so the card shows the lifetime
            // surface pins really get.
            return new[] { S.Good("Pin Boom", SbFmt.Num(SbSbrCfg.RhDamage.Value)), S.Good("Every", SbFmt.Nth(Mathf.Clamp(SbSbrCfg.RhEvery.Value, 1, 10))), S.Good("Mine Life", SbFmt.Secs(Mathf.Clamp(SbSbrCfg.RhMineLife.Value, 0.5f, 15f))) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }

    public class SbCorpseCard : ComponentCard<SbCorpseEffect>
    {
        protected override string Art { get => "sb_corpse"; }
        protected override string Section { get => "STEEL BALL RUN"; }
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Saint's Corpse";
        /// <summary>
        /// PerPart is a property, so the text follows the current config at each call.
        /// </summary>
        protected override string GetDescription() => "Collect and keep corpse parts: +" + PerPart + "% damage each. Part 7 Stands awaken.";
        /// <summary>
        /// Clamps the fraction to 0–0.5 and shows it as a whole percent: 0.123 becomes 12.3,
        /// rounded to 12.
        /// </summary>
        private static int PerPart => UnityEngine.Mathf.RoundToInt(UnityEngine.Mathf.Clamp(SbSbrCfg.ScPerPart.Value, 0f, 0.5f) * 100f);
        protected override CardInfoStat[] GetStats()
        {
            // The Love Train threshold is the part count clamped to 1–9.
            return new[] { S.Good("Per Part", "+" + PerPart + "%"), S.Good("Heal", "+" + SbFmt.Num(SbSbrCfg.ScHeal.Value)), S.Good("D4C Love Train", "at " + Mathf.Clamp(SbSbrCfg.ScLtParts.Value, 1, 9)) };
        }
        /// <summary>
        /// Each card picks its own theme colour type, independent of the Stand colours above.
        /// </summary>
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
