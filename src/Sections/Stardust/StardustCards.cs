/*
 * Defines fifteen Stardust Crusaders cards, each a ComponentCard parameterised by a component
 * type, plus two empty MonoBehaviour types that the two combo cards use as that parameter. Each
 * card supplies display data through overrides: a fixed title, description, art key, section
 * label, rarity and theme colour, and a stat list built from ScCfg config values. Four cards also
 * override Stats to write gun or character fields: Star Platinum, Silver Chariot, Emperor and The
 * Fool. Each of these clamps the config value into a fixed range before assigning it. The number
 * of stat lines differs from card to card, as do the formatters used (ScFmt or S).
 */
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Core;

namespace StandverseCards.Sections.Stardust
{
    // STARDUST CRUSADERS cards.
    /* ---------------- Star Platinum ---------------- */
    public class ScStarPlatinumCard : ComponentCard<ScStarPlatinum>
    {
        protected override string GetTitle() { return "Star Platinum"; }
        protected override string GetDescription()
        {
            return "Block: an ORA barrage that swats bullets. Moves late in time stops.";
        }
        /// <summary>
        /// Art is a short key string; every card in this file uses its own "sc_" key, while the
        /// section label is the same on all of them.
        /// </summary>
        protected override string Art { get { return "sc_starplat"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        /// <summary>
        /// Each call reads the current .Value of the config entries, so the shown figures follow
        /// whatever the config holds when the list is built.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Punches", ScFmt.Num(ScCfg.SpHits.Value)),
                S.Good("Cooldown", ScFmt.Secs(ScCfg.SpCooldown.Value)),
                S.Good("Bullet Speed", S.Pct(ScCfg.SpBulletSpeed.Value)),
            };
        }
        /// <summary>
        /// Every card in this file returns Uncommon here.
        /// </summary>
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        /// <summary>
        /// EvilPurple is shared with Star Finger and Platinum: The World.
        /// </summary>
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }
        /// <summary>
        /// The bullet speed is clamped into 0.2 to 5 before it is assigned, so a configured 8
        /// becomes 5 and 0.1 becomes 0.2.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.projectileSpeed = Mathf.Clamp(ScCfg.SpBulletSpeed.Value, 0.2f, 5f);
        }
    }

    /* ---------------- The World ---------------- */
    public class ScTheWorldCard : ComponentCard<ScTheWorld>
    {
        protected override string GetTitle() { return "The World"; }
        protected override string GetDescription()
        {
            return "Block: stop time, walk fast, throw knives. Shots become knives.";
        }
        protected override string Art { get { return "sc_theworld"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Time Stop", ScFmt.Secs(ScCfg.TwStopSeconds.Value)),
                S.Good("Knives", ScFmt.Num(ScCfg.TwKnives.Value)),
                S.Good("Cooldown", ScFmt.Secs(ScCfg.TwCooldown.Value)),
            };
        }
        /// <summary>
        /// The World has no Stats override, so its card code changes no gun or character field
        /// directly.
        /// </summary>
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.FirepowerYellow;
        }
    }

    /* ---------------- Magician's Red ---------------- */
    public class ScMagiciansRedCard : ComponentCard<ScMagiciansRed>
    {
        protected override string GetTitle() { return "Magician's Red"; }
        protected override string GetDescription()
        {
            return "Every few seconds a shot is a flaming ankh that leaves fire behind.";
        }
        protected override string Art { get { return "sc_magician"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        /// <summary>
        /// The ankh damage goes through S.Pct, while burn and recharge use ScFmt, so the lines are
        /// formatted by two different helpers.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Ankh Damage", S.Pct(ScCfg.MrShotDamage.Value)),
                S.Good("Burn", ScFmt.Num(ScCfg.MrBurnDamage.Value)),
                S.Good("Recharge", ScFmt.Secs(ScCfg.MrCooldown.Value)),
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }
    }

    /* ---------------- Hierophant Green ---------------- */
    public class ScHierophantCard : ComponentCard<ScHierophant>
    {
        protected override string GetTitle() { return "Hierophant Green"; }
        protected override string GetDescription()
        {
            return "Shots fire an Emerald Splash. Block: lay a ring of tripwire threads.";
        }
        protected override string Art { get { return "sc_hierophant"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        /// <summary>
        /// Shards use ScFmt.Num while both timed values use ScFmt.Secs; none of them is clamped for
        /// display.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Shards", ScFmt.Num(ScCfg.HgShards.Value)),
                S.Good("Splash CD", ScFmt.Secs(ScCfg.HgCooldown.Value)),
                S.Good("Barrier", ScFmt.Secs(ScCfg.HgBarrierSeconds.Value)),
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.PoisonGreen;
        }
    }

    /* ---------------- Silver Chariot ---------------- */
    public class ScSilverChariotCard : ComponentCard<ScSilverChariot>
    {
        protected override string GetTitle() { return "Silver Chariot"; }
        protected override string GetDescription()
        {
            return "Air jump: a rapier lunge. Block: the rapier cuts bullets around you.";
        }
        protected override string Art { get { return "sc_chariot"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        /// <summary>
        /// The Attack Speed line inverts the clamped config value, so a smaller configured value
        /// shows a larger figure. For example, 0.5 shows S.Pct(2) and 2 shows S.Pct(0.5). Clamping
        /// first keeps the divisor at 0.2 or more, so the shown figure stays between 0.5 and 5.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Thrusts", ScFmt.Num(ScCfg.ScHits.Value)),
                S.Good("Parry", ScFmt.Secs(ScCfg.ScParrySeconds.Value)),
                S.Good("Attack Speed", S.Pct(1f / Mathf.Clamp(ScCfg.ScAttackSpeed.Value, 0.2f, 2f))),
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }
        /// <summary>
        /// The gun gets the same clamped value without the inversion; the inversion exists only in
        /// the displayed stat.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.attackSpeed = Mathf.Clamp(ScCfg.ScAttackSpeed.Value, 0.2f, 2f);
        }
    }

    /* ---------------- Hermit Purple ---------------- */
    public class ScHermitPurpleCard : ComponentCard<ScHermitPurple>
    {
        protected override string GetTitle() { return "Hermit Purple"; }
        protected override string GetDescription()
        {
            return "Block: thorn vines grapple you to walls or yank a foe to you.";
        }
        protected override string Art { get { return "sc_hermit"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Vine Reach", ScFmt.Num(ScCfg.HpReach.Value)),
                S.Good("Vine Damage", ScFmt.Num(ScCfg.HpDamage.Value)),
                S.Good("Cooldown", ScFmt.Secs(ScCfg.HpCooldown.Value)),
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.MagicPink;
        }
    }

    /* ---------------- Emperor ---------------- */
    public class ScEmperorCard : ComponentCard<ScEmperor>
    {
        protected override string GetTitle() { return "Emperor"; }
        protected override string GetDescription()
        {
            return "Your gun is a Stand revolver: 6 rounds whose bullets bend to foes.";
        }
        protected override string Art { get { return "sc_emperor"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        protected override CardInfoStat[] GetStats()
        {
            // The damage is clamped once here with the same 0.25 to 3 range that Stats applies,
            // and then reused to choose the third stat line.
            float damage = Mathf.Clamp(ScCfg.EmDamage.Value, 0.25f, 3f);
            // Ammo uses the integer Clamp overload and a "+" prefix, so a configured 20 shows
            // "+12". The third line depends on damage. A value within Mathf.Approximately's
            // tolerance of 1 shows Turn Rate instead of damage. Below 1 it shows a Bad damage
            // line, for example 0.8 gives Bad "Damage" with S.Pct(0.8). Above 1 it shows a Good
            // one. A configured 5 is first clamped to 3 and so shows Good with S.Pct(3).
            return new CardInfoStat[]
            {
                S.Good("Bullets", "Homing"),
                S.Good("Ammo", "+" + Mathf.Clamp(ScCfg.EmAmmo.Value, 0, 12)),
                Mathf.Approximately(damage, 1f) ? S.Good("Turn Rate", ScFmt.Num(ScCfg.EmTurnRate.Value))
                    : damage < 1f ? S.Bad("Damage", S.Pct(damage))
                    : S.Good("Damage", S.Pct(damage)),
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.NatureBrown;
        }
        /// <summary>
        /// Both fields are assigned, not added, using the same clamps as the stat text, so the
        /// shown figures match the applied ones. An ammo value of 0 is allowed by the clamp.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.damage = Mathf.Clamp(ScCfg.EmDamage.Value, 0.25f, 3f);
            gun.ammo = Mathf.Clamp(ScCfg.EmAmmo.Value, 0, 12);
        }
    }

    /* ---------------- The Fool ---------------- */
    public class ScTheFoolCard : ComponentCard<ScTheFool>
    {
        protected override string GetTitle() { return "The Fool"; }
        protected override string GetDescription()
        {
            return "Hold jump to glide on sand wings. Block: a sand wall eats bullets.";
        }
        protected override string Art { get { return "sc_fool"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        /// <summary>
        /// The glide fall is formatted directly with "0.#", which drops a zero fraction: 3 shows
        /// "3/s" and 2.5 shows "2.5/s". Jumps use the same 0 to 3 clamp that Stats applies below.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Glide Fall", ScCfg.FoFallSpeed.Value.ToString("0.#") + "/s"),
                S.Good("Jumps", "+" + Mathf.Clamp(ScCfg.FoJumps.Value, 0, 3)),
                S.Good("Sand Wall", ScFmt.Secs(ScCfg.FoWallSeconds.Value)),
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        /// <summary>
        /// numberOfJumps is assigned rather than increased, so it becomes the clamped config value;
        /// a configured 5 gives 3 and a negative value gives 0.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            stats.numberOfJumps = Mathf.Clamp(ScCfg.FoJumps.Value, 0, 3);
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            // The Fool shares NatureBrown with Emperor.
            return CardThemeColor.CardThemeColorType.NatureBrown;
        }
    }

    /* ---------------- Star Finger (stacks) ---------------- */
    public class ScStarFingerCard : ComponentCard<ScStarFinger>
    {
        protected override string GetTitle() { return "Star Finger"; }
        protected override string GetDescription()
        {
            return "A shot every few seconds also fires a long Star Finger stab. Stacks.";
        }
        protected override string Art { get { return "sc_starfinger"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        /// <summary>
        /// Star Finger, Armor Off and Red Bind are the only cards in this file that return true
        /// here.
        /// </summary>
        protected override bool AllowMultiple { get { return true; } }
        /// <summary>
        /// Per Copy is formatted with ScFmt.Pct, unlike the S.Pct used by the Star Platinum,
        /// Magician's Red, Silver Chariot, Emperor and Armor Off lines.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Stab Damage", ScFmt.Num(ScCfg.SfDamage.Value)),
                S.Good("Cooldown", ScFmt.Secs(ScCfg.SfCooldown.Value)),
                S.Good("Per Copy", ScFmt.Pct(ScCfg.SfDamagePerCopy.Value)),
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }
    }

    /* ---------------- Platinum: The World ---------------- */
    public class ScPlatinumWorldCard : ComponentCard<ScPlatinumWorld>
    {
        protected override string GetTitle() { return "Platinum: The World"; }
        protected override string GetDescription()
        {
            return "Block: stop time, close in and rush. Move in enemy time stops.";
        }
        protected override string Art { get { return "sc_spworld"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        /// <summary>
        /// Platinum: The World shows a stop length, punch count and cooldown straight from config,
        /// with no clamping and no Stats override.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Time Stop", ScFmt.Secs(ScCfg.PwStopSeconds.Value)),
                S.Good("Punches", ScFmt.Num(ScCfg.PwHits.Value)),
                S.Good("Cooldown", ScFmt.Secs(ScCfg.PwCooldown.Value)),
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }
    }

    /* ---------------- Road Roller ---------------- */
    public class ScRoadRollerCard : ComponentCard<ScRoadRoller>
    {
        protected override string GetTitle() { return "Road Roller"; }
        protected override string GetDescription()
        {
            return "Mid-air jump with no jumps left: a Road Roller drops onto your foe.";
        }
        protected override string Art { get { return "sc_roadroller"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        /// <summary>
        /// Both damage figures use ScFmt.Num and the cooldown uses ScFmt.Secs; the card writes no
        /// stats of its own.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Crush Damage", ScFmt.Num(ScCfg.RrDamage.Value)),
                S.Good("Shockwave", ScFmt.Num(ScCfg.RrBlastDamage.Value)),
                S.Good("Cooldown", ScFmt.Secs(ScCfg.RrCooldown.Value)),
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        /// <summary>
        /// FirepowerYellow is shared with The World and Road Roller Da.
        /// </summary>
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    /* ---------------- Armor Off (stacks) ---------------- */
    public class ScArmorOffCard : ComponentCard<ScArmorOff>
    {
        protected override string GetTitle() { return "Armor Off"; }
        protected override string GetDescription()
        {
            return "Below half health, once a point: shed armor for speed. Stacks.";
        }
        protected override string Art { get { return "sc_armoroff"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        protected override bool AllowMultiple { get { return true; } }
        /// <summary>
        /// Duration joins the base seconds and the per-copy amount as the Secs text, then " +",
        /// then the per-copy number. The per-copy part uses "0.#" instead of ScFmt.Secs, so base 4
        /// and per-copy 1.5 give ScFmt.Secs(4) followed by " +1.5".
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Move Speed", S.Pct(ScCfg.AoMoveSpeed.Value)),
                S.Good("Fire Rate", S.Pct(ScCfg.AoFireRate.Value)),
                S.Good("Duration", ScFmt.Secs(ScCfg.AoSeconds.Value) + " +"
                    + ScCfg.AoSecondsPerCopy.Value.ToString("0.#")),
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        /// <summary>
        /// TechWhite is shared with Silver Chariot.
        /// </summary>
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.TechWhite; }
    }

    /* ---------------- Red Bind (stacks) ---------------- */
    public class ScRedBindCard : ComponentCard<ScRedBind>
    {
        protected override string GetTitle() { return "Red Bind"; }
        protected override string GetDescription()
        {
            return "Block: flame ropes bind and burn the nearest foe in reach. Stacks.";
        }
        protected override string Art { get { return "sc_redbind"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        protected override bool AllowMultiple { get { return true; } }
        /// <summary>
        /// Unlike Armor Off, the per-copy increment here goes through ScFmt.Secs after a "+"
        /// prefix, so it is formatted the same way as the base Bind time.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Bind", ScFmt.Secs(ScCfg.RbSeconds.Value)),
                S.Good("Per Copy", "+" + ScFmt.Secs(ScCfg.RbSecondsPerCopy.Value)),
                S.Good("Burn", ScFmt.Num(ScCfg.RbBurnDamage.Value)),
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            // DestructiveRed is shared with Magician's Red and Crossfire Special.
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }
    }

    /* ---------------- Crossfire Special (combo) ---------------- */
    public class ScCrossfireSpecial : MonoBehaviour { }
    /// <summary>
    /// Like ScCrossfireSpecial just above, this is a MonoBehaviour with no members;
    /// ScRoadRollerDaCard below uses it as its generic argument.
    /// </summary>
    public class ScRoadRollerDa : MonoBehaviour { }

    /// <summary>
    /// Its component type ScCrossfireSpecial declares no members, so the card code shown here
    /// supplies only display data and no Stats override.
    /// </summary>
    public class ScCrossfireCard : ComponentCard<ScCrossfireSpecial>
    {
        protected override string GetTitle() { return "Crossfire Special"; }
        protected override string GetDescription()
        {
            return "Combo. Ankh shots add homing ankhs that bind. Red Bind merges in.";
        }
        protected override string Art { get { return "sc_crossfire"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        /// <summary>
        /// The ankh count, recharge and bind length come from the Cs config entries, which are
        /// separate from the Mr and Rb entries that Magician's Red and Red Bind show.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Homing Ankhs", ScFmt.Num(ScCfg.CsAnkhs.Value)),
                S.Good("Recharge", ScFmt.Secs(ScCfg.CsCooldown.Value)),
                S.Good("Bind", ScFmt.Secs(ScCfg.CsBindSeconds.Value)),
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }
    }

    /// <summary>
    /// This is the second combo card; its component type ScRoadRollerDa is also empty and it has no
    /// Stats override.
    /// </summary>
    public class ScRoadRollerDaCard : ComponentCard<ScRoadRollerDa>
    {
        protected override string GetTitle() { return "Road Roller Da"; }
        protected override string GetDescription()
        {
            return "Combo. Your time stop hangs a Road Roller over the foe, then drops it.";
        }
        protected override string Art { get { return "sc_rollerda"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        /// <summary>
        /// Only two stat lines are built here. Ignores Block maps the boolean config value to the
        /// text "Yes" or "No" rather than a formatted number.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            // Crush Damage reads RdDamage, a separate entry from the RrDamage that the plain Road
            // Roller card displays.
            return new CardInfoStat[]
            {
                S.Good("Crush Damage", ScFmt.Num(ScCfg.RdDamage.Value)),
                S.Good("Ignores Block", ScCfg.RdUnblockable.Value ? "Yes" : "No"),
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }
}
