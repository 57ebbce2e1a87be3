/*
 * Defines the Diamond Is Unbreakable card set. Each card is a small subclass of ComponentCard<T>
 * whose generic argument names its effect type. The overrides supply the art key, section label,
 * Uncommon rarity, title, description, theme colour and stat lines. Nearly every number shown is
 * read from a DiCfg config entry when the text is built and passed through DiFmt, usually after
 * the same Mathf clamp used wherever that value is applied. Only Crazy Diamond and Harvest
 * override Stats to change gun values directly; the other cards change nothing here.
 */
using StandverseCards.Cards;
using StandverseCards.Core;
using UnityEngine;

namespace StandverseCards.Sections.Diamond
{
    /// <summary>
    /// Crazy Diamond is one of two cards here that set gun values in Stats as well as text.
    /// </summary>
    public class DiCrazyDiamondCard : ComponentCard<DiCrazyDiamondEffect>
    {
        protected override string Art => "di_crazydiamond";
        protected override string Section => "DIAMOND IS UNBREAKABLE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Writes reflects directly rather than adding to it. It uses the same 0..5 clamp as the
        /// Bounces stat line, so a config value of 9 sets and shows 5, and -2 sets and shows 0.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.reflects = Mathf.Clamp(DiCfg.CdBounces.Value, 0, 5);
        }
        protected override string GetTitle() => "Crazy Diamond";
        protected override string GetDescription() => "Block: DORA strike. Shots near you return as shards. Bounces home.";
        /// <summary>
        /// Stat lines read config when the text is built, so they follow the current DiCfg values.
        /// Max Shards is floored at 0 for display with Mathf.Max, so -3 shows "0".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Strike Damage", DiFmt.Num(DiCfg.CdDamage.Value)),
            S.Good("Bounces", "+" + Mathf.Clamp(DiCfg.CdBounces.Value, 0, 5)),
            S.Good("Max Shards", Mathf.Max(0, DiCfg.CdMaxShards.Value).ToString()),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    }

    public class DiDoraCard : ComponentCard<DiDoraEffect>
    {
        protected override string Art => "di_dorarara";
        protected override string Section => "DIAMOND IS UNBREAKABLE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Dorarara";
        protected override string GetDescription() => "Double-tap block: DORARARA! Crazy Diamond throws a barrage.";
        /// <summary>
        /// The hit count shows the configured value clamped to 1..40, so 0 shows "1" and 60 shows
        /// "40". DiFmt.Secs turns a 2.5 cooldown into "2.5s" and a 12.4 cooldown into "12s".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Hits", Mathf.Clamp(DiCfg.DoHits.Value, 1, 40).ToString()),
            S.Good("Hit Damage", DiFmt.Num(DiCfg.DoDamage.Value)),
            S.Good("Cooldown", DiFmt.Secs(DiCfg.DoCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    }

    public class DiShiningCard : ComponentCard<DiShiningEffect>
    {
        protected override string Art => "di_shining";
        protected override string Section => "DIAMOND IS UNBREAKABLE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Shining Diamond";
        protected override string GetDescription() => "Block: restore shots, then a DORARARA that fuses the foe in place.";
        /// <summary>
        /// Shining uses a wider 1..50 range for its hits than Dorarara's 1..40.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Hits", Mathf.Clamp(DiCfg.SdHits.Value, 1, 50).ToString()),
            S.Good("Fused For", DiFmt.Secs(DiCfg.SdFuse.Value)),
            S.Good("Cooldown", DiFmt.Secs(DiCfg.SdCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    }

    public class DiKillerQueenCard : ComponentCard<DiKillerQueenEffect>
    {
        protected override string Art => "di_killerqueen";
        protected override string Section => "DIAMOND IS UNBREAKABLE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Killer Queen";
        protected override string GetDescription() => "Hits make the foe a bomb. Block: click! No bomb? Next shot plants one.";
        /// <summary>
        /// The third stat line depends on KqUnblockable. When it is true the card shows
        /// "Unblockable: Yes" and the bomb duration is not shown. When it is false, KqSeconds is
        /// shown in seconds.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Bomb Damage", DiFmt.Num(DiCfg.KqDamage.Value)),
            S.Good("Blast Radius", DiFmt.Num(DiCfg.KqRadius.Value)),
            DiCfg.KqUnblockable.Value
                ? S.Good("Unblockable", "Yes")
                : S.Good("Bomb Lasts", DiFmt.Secs(DiCfg.KqSeconds.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    public class DiShaCard : ComponentCard<DiShaEffect>
    {
        protected override string Art => "di_sha";
        protected override string Section => "DIAMOND IS UNBREAKABLE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Sheer Heart Attack";
        protected override string GetDescription() => "A homing bomb tank hunts the nearest foe. Blocked? It comes back.";
        /// <summary>
        /// Plain Num and Secs formatting with no clamps, so a negative config value is shown as it
        /// stands.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Tank Damage", DiFmt.Num(DiCfg.ShaDamage.Value)),
            S.Good("Launch Every", DiFmt.Secs(DiCfg.ShaCooldown.Value)),
            S.Good("Blast Radius", DiFmt.Num(DiCfg.ShaRadius.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class DiStrayCatCard : ComponentCard<DiStrayCatEffect>
    {
        protected override string Art => "di_straycat";
        protected override string Section => "DIAMOND IS UNBREAKABLE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Stray Cat";
        protected override string GetDescription() => "Your shots release homing air bubble bombs. Block pops them all.";
        /// <summary>
        /// Max Bubbles is floored at 1, so a config value of 0 still shows "1".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Bubble Damage", DiFmt.Num(DiCfg.ScDamage.Value)),
            S.Good("Max Bubbles", Mathf.Max(1, DiCfg.ScMax.Value).ToString()),
            S.Good("Blast Radius", DiFmt.Num(DiCfg.ScRadius.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    public class DiHandCard : ComponentCard<DiHandEffect>
    {
        protected override string Art => "di_thehand";
        protected override string Section => "DIAMOND IS UNBREAKABLE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "The Hand";
        protected override string GetDescription() => "Block: erase space along your aim. Pulls a foe to you, or you ahead.";
        /// <summary>
        /// Reach and Self Pull are shown as plain numbers. Values under 10 keep one decimal and
        /// larger ones round to whole numbers, so 7.25 shows as "7.2" or "7.3" and 14.6 shows as
        /// "15".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Reach", DiFmt.Num(DiCfg.HaReach.Value)),
            S.Good("Self Pull", DiFmt.Num(DiCfg.HaSelfPull.Value)),
            S.Good("Cooldown", DiFmt.Secs(DiCfg.HaCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    public class DiEchoes1Card : ComponentCard<DiEchoes1Effect>
    {
        protected override string Art => "di_echoes1";
        protected override string Section => "DIAMOND IS UNBREAKABLE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Echoes Act 1";
        /// <summary>
        /// The boom count in the description uses the same 1..8 clamp as the Booms stat line, so
        /// the two always agree. For example, 12 shows "booms 8x" in both places.
        /// </summary>
        protected override string GetDescription() => string.Format("Hits stick a sound that booms {0}x. Your shots home in on it.", Mathf.Clamp(DiCfg.E1Booms.Value, 1, 8));
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Boom Damage", DiFmt.Num(DiCfg.E1Damage.Value)),
            S.Good("Booms", Mathf.Clamp(DiCfg.E1Booms.Value, 1, 8).ToString()),
            S.Good("Per Foe CD", DiFmt.Secs(DiCfg.E1PerFoe.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }

    public class DiEchoes2Card : ComponentCard<DiEchoes2Effect>
    {
        protected override string Art => "di_echoes2";
        protected override string Section => "DIAMOND IS UNBREAKABLE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Echoes Act 2";
        protected override string GetDescription() => "Hits paste BOING or SIZZLE. Block: a BOING pad bounces you high.";
        /// <summary>
        /// The burn line joins the clamped tick count with the per-tick damage. Ticks 4 and damage
        /// 2.5 show "4x2.5", and ticks 0 is raised to "1x…".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Boing Launch", DiFmt.Num(DiCfg.E2BoingLaunch.Value)),
            S.Good("Sizzle Burn", Mathf.Clamp(DiCfg.E2SizzleTicks.Value, 1, 10) + "x" + DiFmt.Num(DiCfg.E2SizzleDamage.Value)),
            S.Good("Pad Cooldown", DiFmt.Secs(DiCfg.E2PadCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }

    public class DiEchoes3Card : ComponentCard<DiEchoes3Effect>
    {
        protected override string Art => "di_echoes3";
        protected override string Section => "DIAMOND IS UNBREAKABLE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Echoes Act 3";
        protected override string GetDescription() => "Block: 3 FREEZE! The foe and shots near you turn heavy. Hits +40%.";
        /// <summary>
        /// DiFmt.Pct always adds a sign, so an E3Bonus of 0.4 shows "+40%".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Freeze", DiFmt.Secs(DiCfg.E3Seconds.Value)),
            S.Good("Shot Damage", DiFmt.Pct(DiCfg.E3Bonus.Value)),
            S.Good("Cooldown", DiFmt.Secs(DiCfg.E3Cooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }

    public class DiHighwayStarCard : ComponentCard<DiHighwayStarEffect>
    {
        protected override string Art => "di_highwaystar";
        protected override string Section => "DIAMOND IS UNBREAKABLE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Highway Star";
        protected override string GetDescription() => "Footprints hunt foes. Touch: latch and drain HP. Block shakes it off.";
        /// <summary>
        /// The drain line joins an amount and an interval: HsDrain 3 and HsDrainEvery 0.5 show
        /// "3/0.5s".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Drain", DiFmt.Num(DiCfg.HsDrain.Value) + "/" + DiFmt.Secs(DiCfg.HsDrainEvery.Value)),
            S.Good("Latch", DiFmt.Secs(DiCfg.HsLatchSeconds.Value)),
            S.Good("Chase Every", DiFmt.Secs(DiCfg.HsEvery.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    public class DiRattCard : ComponentCard<DiRattEffect>
    {
        protected override string Art => "di_ratt";
        protected override string Section => "DIAMOND IS UNBREAKABLE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Ratt";
        protected override string GetDescription() => "Block: plant Ratt nearby. It fires melting darts at foes in sight.";
        /// <summary>
        /// The slow is clamped to 0..0.8 before formatting, so Pct always yields a "+" sign, which
        /// Replace then removes. For example, 0.3 becomes "+30%" and then "30%", and 1.2 shows
        /// "80%".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Dart Damage", DiFmt.Num(DiCfg.RtDamage.Value)),
            S.Good("Melt Slow", DiFmt.Pct(Mathf.Clamp(DiCfg.RtSlow.Value, 0f, 0.8f)).Replace("+", "")),
            S.Good("Cooldown", DiFmt.Secs(DiCfg.RtCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }

    public class DiEnigmaCard : ComponentCard<DiEnigmaEffect>
    {
        protected override string Art => "di_enigma";
        protected override string Section => "DIAMOND IS UNBREAKABLE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Enigma";
        protected override string GetDescription() => "Foes who block your shots fold into paper: frozen, half damage.";
        /// <summary>
        /// Folded Damage is a multiplier shown as a plain percent without a sign. It is clamped to
        /// 0..3 and then rounded, so 0.5 shows "50%" and 5 shows "300%".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Fold", DiFmt.Secs(DiCfg.EnSeconds.Value)),
            S.Good("Per Foe CD", DiFmt.Secs(DiCfg.EnPerFoe.Value)),
            S.Good("Folded Damage", Mathf.RoundToInt(Mathf.Clamp(DiCfg.EnDamageTaken.Value, 0f, 3f) * 100f) + "%"),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    }

    public class DiHeavensDoorCard : ComponentCard<DiHeavensDoorEffect>
    {
        protected override string Art => "di_heavensdoor";
        protected override string Section => "DIAMOND IS UNBREAKABLE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Heaven's Door";
        protected override string GetDescription() => "Block, or a foe gets close: they open like a book, silenced and flung.";
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Silence", DiFmt.Secs(DiCfg.HdSilence.Value)),
            S.Good("Block Range", DiFmt.Num(DiCfg.HdBlockRange.Value)),
            S.Good("Cooldown", DiFmt.Secs(DiCfg.HdCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }

    public class DiRhcpCard : ComponentCard<DiRhcpEffect>
    {
        protected override string Art => "di_rhcp";
        protected override string Section => "DIAMOND IS UNBREAKABLE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Red Hot Chili Pepper";
        protected override string GetDescription() => "Hits charge a lightning shot. Block: zip along your aim as a bolt.";
        /// <summary>
        /// Hits To Charge is clamped to 1..10 and the bolt multiplier to 1..4 before display. A
        /// multiplier below 1 is therefore shown as 1.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Hits To Charge", Mathf.Clamp(DiCfg.RcHits.Value, 1, 10).ToString()),
            S.Good("Bolt Damage", S.Pct(Mathf.Clamp(DiCfg.RcDamageMult.Value, 1f, 4f))),
            S.Good("Zip Range", DiFmt.Num(DiCfg.RcZipRange.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    public class DiBadCompanyCard : ComponentCard<DiBadCompanyEffect>
    {
        protected override string Art => "di_badcompany";
        protected override string Section => "DIAMOND IS UNBREAKABLE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Bad Company";
        /// <summary>
        /// The ordinal comes from the BcEvery value floored at 1. A value of 3 reads "Every 3rd
        /// shot", and 0 or a negative value reads "Every 1st shot".
        /// </summary>
        protected override string GetDescription() => "Every " + DiFmt.Ordinal(Mathf.Max(1, DiCfg.BcEvery.Value)) + " shot the army fires too. Block: a wall of steel stops shots.";
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Soldier Shots", Mathf.Clamp(DiCfg.BcShots.Value, 1, 12).ToString()),
            S.Good("Shot Damage", DiFmt.Num(DiCfg.BcDamage.Value)),
            S.Good("Wall Cooldown", DiFmt.Secs(DiCfg.BcWallCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
    }

    public class DiHarvestCard : ComponentCard<DiHarvestEffect>
    {
        protected override string Art => "di_harvest";
        protected override string Section => "DIAMOND IS UNBREAKABLE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Sets ammo and reloadTime directly. The clamps match the Ammo and Reload Time stat lines,
        /// so HvAmmo 25 applies and shows 20, and HvReload 0.1 applies and shows 0.2.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.ammo = Mathf.Clamp(DiCfg.HvAmmo.Value, 0, 20);
            gun.reloadTime = Mathf.Clamp(DiCfg.HvReload.Value, 0.2f, 1f);
        }
        protected override string GetTitle() => "Harvest";
        protected override string GetDescription() => "Dry: the swarm stings and gets them drunk. Block: it carries you.";
        /// <summary>
        /// Stings is shown as the clamped 1..30 count times the per-sting damage. For example, 5
        /// and 1.5 show "5x1.5".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Ammo", "+" + Mathf.Clamp(DiCfg.HvAmmo.Value, 0, 20)),
            S.Good("Reload Time", S.Pct(Mathf.Clamp(DiCfg.HvReload.Value, 0.2f, 1f))),
            S.Good("Stings", Mathf.Clamp(DiCfg.HvStings.Value, 1, 30) + "x" + DiFmt.Num(DiCfg.HvStingDamage.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
