/*
 * Defines three D4C-themed cards, registers each one behind a CardGate.RequireAny naming "D4C" and
 * "D4C Love Train", and resets their state when asked. Register builds the cards through
 * CustomCard.BuildCard. Clear first wipes static state held by the clone, hand-over and double
 * helpers, then resets each player's effect components according to the battleStart flag. Card
 * text reads SbPwCfg values and SbPwNextEffect statics on each call.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using InControl;
using UnityEngine;
using UnboundLib.Cards;
using StandverseCards.Cards;
using StandverseCards.Core;
using ModdingUtils.Extensions;
using ModdingUtils.RoundsEffects;

namespace StandverseCards.Sections.SteelBallRun
{
    /// <summary>
    /// Card for SbPwSelfEffect; its stats show sponge damage floored at 0, with range and cooldown
    /// each clamped to 1..30.
    /// </summary>
    public class SbPwSelfCard : ComponentCard<SbPwSelfEffect>
    {
        protected override string Art => "sb_pwself";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Another World's You";
        protected override string GetDescription() =>
            "Hit a foe: D4C drags out their parallel self. If they meet: crumble!";
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Sponge Damage", SbFmt.Num(Mathf.Max(0f, SbPwCfg.PsSponge.Value))),
            S.Good("Attract Range", SbFmt.Num(Mathf.Clamp(SbPwCfg.PsRange.Value, 1f, 30f))),
            S.Good("Cooldown", SbFmt.Secs(Mathf.Clamp(SbPwCfg.PsCooldown.Value, 1f, 30f))),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }
    public class SbPwNextCard : ComponentCard<SbPwNextEffect>
    {
        protected override string Art => "sb_pwnext";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Rare;
        protected override string GetTitle() => "Next Valentine";
        /// <summary>
        /// Turns HealthShare into a whole percent: a share of 0.5 gives 50, and 1.0 gives 100.
        /// </summary>
        private static int HpPercent => Mathf.RoundToInt(SbPwNextEffect.HealthShare * 100f);
        /// <summary>
        /// At 100 or more the text says "full" instead of a number, so a share of 1.2 reads full
        /// rather than 120%.
        /// </summary>
        protected override string GetDescription() =>
            "A killing blow: the you of the next world takes over at " +
            (HpPercent >= 100 ? "full" : HpPercent + "%") + " health.";
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Next You HP", HpPercent + "%"),
            S.Good("Stepping Out", SbFmt.Secs(SbPwNextEffect.ArrivalSeconds)),
            S.Good("Per Point", Mathf.Clamp(SbPwCfg.NvCharges.Value, 1, 2).ToString()),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }
    public class SbPwCrossCard : ComponentCard<SbPwCrossEffect>
    {
        /// <summary>
        /// Shot interval clamped to 1..12; the description and the stats both read it, so they
        /// agree.
        /// </summary>
        private static int Every => Mathf.Clamp(SbPwCfg.CfEvery.Value, 1, 12);
        protected override string Art => "sb_pwcross";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Parallel Crossfire";
        protected override string GetDescription() =>
            "Every " + SbFmt.Nth(Every) + " shot, your Double steps out behind the foe and fires too.";
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Extra Shots", "+" + Mathf.RoundToInt(100f / Every) + "%"),
            S.Good("Range", SbFmt.Num(Mathf.Clamp(SbPwCfg.CfRange.Value, 5f, 80f))),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    internal static class SbPw
    {
        /// <summary>
        /// Each gate names a card by the same string its GetTitle returns, so a title change must
        /// be mirrored here. Each gate is declared before that card is built.
        /// </summary>
        internal static void Register()
        {
            CardGate.RequireAny("Another World's You", "D4C", "D4C Love Train");
            CardGate.RequireAny("Next Valentine", "D4C", "D4C Love Train");
            CustomCard.BuildCard<SbPwSelfCard>();
            CustomCard.BuildCard<SbPwNextCard>();
            CardGate.RequireAny("Parallel Crossfire", "D4C", "D4C Love Train");
            CustomCard.BuildCard<SbPwCrossCard>();
        }

        /// <summary>
        /// The three static clears run before the PlayerManager check, so they happen even when
        /// there is no manager or player list.
        /// </summary>
        internal static void Clear(bool battleStart)
        {
            SbPwClone.ClearAll();
            SbPwNextHandOver.ClearAll();
            SbPwDouble.ClearFor(null);
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return;
            foreach (var p in pm.players)
            {
                if (p == null) continue;
                // The Next effect is reset with the flag passed through, the Crossfire effect is
                // reset every time, and the Self effect is rearmed only when battleStart is true.
                var next = p.GetComponent<SbPwNextEffect>();
                if (next != null) next.ResetPoint(battleStart);
                var cross = p.GetComponent<SbPwCrossEffect>();
                if (cross != null) cross.ResetPoint();
                var self = p.GetComponent<SbPwSelfEffect>();
                if (self != null && battleStart) self.Rearm();
            }
        }
    }
}
