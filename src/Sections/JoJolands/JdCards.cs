/*
 * Defines five card types, each a ComponentCard tied to one effect class. Each supplies a title,
 * description, stat rows, theme colour, art key, section label and normal rarity. The descriptions
 * are fixed strings, while every stat row reads a JdCfg entry when GetStats runs, so the numbers
 * shown follow the current config. JdCfg.Bind must have run before GetStats, since the entries are
 * null until then.
 */
using StandverseCards.Cards;

namespace StandverseCards.Sections.JoJolands
{
    /// <summary>November Rain - heavy rain on attackers and a rain barrier.</summary>
    public class JdNovRainCard : ComponentCard<JdNovRainEffect>
    {
        protected override string GetTitle()
        {
            return "November Rain";
        }

        protected override string GetDescription()
        {
            return "Stand. Damage calls heavy rain on the attacker. Block: rain barrier.";
        }

        protected override CardInfoStat[] GetStats()
        {
            // Drop damage prints as a whole number (default 8 gives "8"); the barrier time and
            // cooldown use JdFmt.Secs, so 1.2 and 4.5 show as "1.2s" and "4.5s".
            return new CardInfoStat[]
            {
                S.Good("Drop Damage", JdFmt.Num(JdCfg.NrDamage.Value)),
                S.Good("Barrier", JdFmt.Secs(JdCfg.NrBarrierSeconds.Value)),
                S.Good("Barrier CD", JdFmt.Secs(JdCfg.NrBarrierCooldown.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.ColdBlue;
        }

        protected override string Art { get { return "jd_novrain"; } }
        protected override string Section { get { return "THE JOJOLANDS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
    }

    /// <summary>Smooth Operators - part of each hit goes into the floor; Block slides a foe.</summary>
    public class JdSmoothOpsCard : ComponentCard<JdSmoothOpsEffect>
    {
        protected override string GetTitle()
        {
            return "Smooth Operators";
        }

        protected override string GetDescription()
        {
            // The 25% here is fixed text; it is the Damage Moved row that reflects the SoMoved
            // setting.
            return "Stand. 25% of each hit goes into the floor. Block slides the foe.";
        }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Damage Moved", JdFmt.Pct(UnityEngine.Mathf.Clamp01(JdCfg.SoMoved.Value))),
                S.Good("Slide", JdFmt.Num(JdCfg.SoSlide.Value)),
                S.Good("Cooldown", JdFmt.Secs(JdCfg.SoCooldown.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.FirepowerYellow;
        }

        protected override string Art { get { return "jd_smoothops"; } }
        protected override string Section { get { return "THE JOJOLANDS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
    }

    /// <summary>The Hustle - dense muscles and a vibration burst.</summary>
    public class JdHustleCard : ComponentCard<JdHustleEffect>
    {
        protected override string GetTitle()
        {
            return "The Hustle";
        }

        protected override string GetDescription()
        {
            return "Stand. Dense muscles soak bullets. Block: a vibration burst frees you.";
        }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Bullet Dmg", "-" + JdFmt.Pct(1f - UnityEngine.Mathf.Clamp01(JdCfg.HuTaken.Value))),
                S.Good("Burst Dmg", JdFmt.Num(JdCfg.HuDamage.Value)),
                S.Good("Cooldown", JdFmt.Secs(JdCfg.HuCooldown.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }

        protected override string Art { get { return "jd_hustle"; } }
        protected override string Section { get { return "THE JOJOLANDS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
    }

    /// <summary>THE MATTEKUDASAI - a wire to far foes or a fake wall against near ones.</summary>
    public class JdMattekudasaiCard : ComponentCard<JdMattekudasaiEffect>
    {
        protected override string GetTitle()
        {
            return "THE MATTEKUDASAI";
        }

        protected override string GetDescription()
        {
            return "Stand. Block: a wire yanks you to a far foe, or a fake wall rises.";
        }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Wire Beyond", JdFmt.Num(JdCfg.MkWireBeyond.Value)),
                S.Good("Wall", JdFmt.Secs(JdCfg.MkWallSeconds.Value)),
                S.Good("Cooldown", JdFmt.Secs(JdCfg.MkCooldown.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.PoisonGreen;
        }

        protected override string Art { get { return "jd_mattekudasai"; } }
        protected override string Section { get { return "THE JOJOLANDS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
    }

    /// <summary>Big Mouth Strikes - a sand skin that scatters big hits.</summary>
    public class JdBigMouthCard : ComponentCard<JdBigMouthEffect>
    {
        protected override string GetTitle()
        {
            return "Big Mouth Strikes";
        }

        protected override string GetDescription()
        {
            // The word "halved" is fixed text; it is the Damage row below that follows the
            // configured kept share.
            return "Stand. Big hits scatter your sand skin: halved, you reform aside.";
        }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Big Hit", JdFmt.Num(JdCfg.BmBigHit.Value) + "+"),
                S.Good("Damage", "-" + JdFmt.Pct(1f - UnityEngine.Mathf.Clamp01(JdCfg.BmKept.Value))),
                S.Good("Every", JdFmt.Secs(JdCfg.BmEvery.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.NatureBrown;
        }

        protected override string Art { get { return "jd_bigmouth"; } }
        protected override string Section { get { return "THE JOJOLANDS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
    }
}
