/*
 * Holds every tuning value for this section as BepInEx config entries, grouped by card. Bind
 * registers each entry under a section named from the prefix plus the card name, with a key, a
 * default and a description, and BepInEx uses a saved value when the config file has one. The
 * fields stay null until Bind runs, so it must be called before any code reads .Value. Readers
 * apply their own limits; for example, the Big Mouth Strikes recharge, reform distance and
 * stillness are clamped where they are used.
 */
using BepInEx.Configuration;

namespace StandverseCards.Sections.JoJolands
{
    /// <summary>All THE JOJOLANDS tuning.</summary>
    internal static class JdCfg
    {
        /// <summary>
        /// Joined with a card name, this gives a section such as "THE JOJOLANDS - November Rain".
        /// </summary>
        internal const string S = "THE JOJOLANDS - ";

        // -- November Rain --
        internal static ConfigEntry<float> NrCooldown, NrDamage, NrSeconds, NrWidth, NrKnock;
        internal static ConfigEntry<float> NrBarrierCooldown, NrBarrierSeconds, NrBarrierRadius, NrBarrierDamage, NrBarrierEvery;
        /// <summary>
        /// The only integer setting, since drops are counted.
        /// </summary>
        internal static ConfigEntry<int> NrDrops;

        // -- Smooth Operators --
        internal static ConfigEntry<float> SoMoved, SoCooldown, SoSlide, SoRange;

        // -- The Hustle --
        internal static ConfigEntry<float> HuTaken, HuCooldown, HuDamage, HuRadius, HuKnock;

        // -- THE MATTEKUDASAI --
        internal static ConfigEntry<float> MkCooldown, MkWireBeyond, MkWireSpeed, MkWireSeconds, MkWallSeconds, MkWallHeight;

        // -- Big Mouth Strikes --
        internal static ConfigEntry<float> BmBigHit, BmKept, BmEvery, BmReform, BmStill;

        /// <summary>
        /// The defaults given here apply whenever the config file holds no saved value for a key.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            NrCooldown = c.Bind(S + "November Rain", "Cooldown", 3f, "Seconds between downpours called on an attacker.");
            NrDrops = c.Bind(S + "November Rain", "Drops", 6, "Crushing drops per downpour.");
            NrDamage = c.Bind(S + "November Rain", "DropDamage", 8f, "Damage per drop, times your gun damage multiplier (blockable).");
            NrSeconds = c.Bind(S + "November Rain", "Seconds", 1.1f, "How long the downpour lasts.");
            NrWidth = c.Bind(S + "November Rain", "Width", 3.2f, "Width of the rain column over the attacker.");
            NrKnock = c.Bind(S + "November Rain", "DownwardPush", 9f, "Each drop slams the foe downward this hard.");
            NrBarrierCooldown = c.Bind(S + "November Rain", "BarrierCooldown", 4.5f, "Block: seconds between rain barriers.");
            NrBarrierSeconds = c.Bind(S + "November Rain", "BarrierSeconds", 1.2f, "Block: a dense shower around you crushes enemy bullets for this long.");
            NrBarrierRadius = c.Bind(S + "November Rain", "BarrierRadius", 3.2f, "Rain barrier radius (canon: 3 m around Jodio).");
            NrBarrierDamage = c.Bind(S + "November Rain", "BarrierDropDamage", 6f, "Foes inside the barrier take this per drop, times your gun damage multiplier (blockable).");
            NrBarrierEvery = c.Bind(S + "November Rain", "BarrierDropEvery", 0.3f, "Seconds between drops on a foe inside the barrier.");
            // Fractions such as this one and DamageKept are clamped to 0..1 by the card stat rows
            // that show them.
            SoMoved = c.Bind(S + "Smooth Operators", "MovedDamage", 0.25f, "Share of each hit you take that is moved onto the terrain (0.25 = 25% less damage).");
            SoCooldown = c.Bind(S + "Smooth Operators", "Cooldown", 3.5f, "Block: seconds between slides.");
            SoSlide = c.Bind(S + "Smooth Operators", "Slide", 3f, "Block: the foe (and their bullets in flight) slide this far sideways.");
            SoRange = c.Bind(S + "Smooth Operators", "Range", 14f, "Block: slides the nearest foe within this distance.");
            HuTaken = c.Bind(S + "The Hustle", "BulletDamageTaken", 0.8f, "Dense muscles: bullet damage you take is multiplied by this.");
            HuCooldown = c.Bind(S + "The Hustle", "Cooldown", 3.5f, "Block: seconds between vibration bursts.");
            HuDamage = c.Bind(S + "The Hustle", "BurstDamage", 18f, "Block: damage to foes in the burst, times your gun damage multiplier (blockable).");
            HuRadius = c.Bind(S + "The Hustle", "BurstRadius", 3.5f, "Block: vibration burst radius.");
            HuKnock = c.Bind(S + "The Hustle", "BurstKnock", 12f, "Block: the burst throws foes back this hard.");
            MkCooldown = c.Bind(S + "THE MATTEKUDASAI", "Cooldown", 4.5f, "Block: seconds between tools.");
            MkWireBeyond = c.Bind(S + "THE MATTEKUDASAI", "WireBeyond", 10f, "A foe farther than this: a wire yanks you to them. Closer: a fake wall rises between you.");
            MkWireSpeed = c.Bind(S + "THE MATTEKUDASAI", "WireSpeed", 34f, "Wire yank speed.");
            MkWireSeconds = c.Bind(S + "THE MATTEKUDASAI", "WireMaxSeconds", 0.5f, "Longest wire yank.");
            MkWallSeconds = c.Bind(S + "THE MATTEKUDASAI", "WallSeconds", 1.5f, "How long the fake wall blocks enemy bullets.");
            MkWallHeight = c.Bind(S + "THE MATTEKUDASAI", "WallHeight", 4.5f, "Fake wall height.");
            // TryScatter applies a floor of 1, so a setting of 0 still requires a hit of magnitude
            // 1.
            BmBigHit = c.Bind(S + "Big Mouth Strikes", "BigHit", 25f, "A hit at least this big scatters your sand skin.");
            BmKept = c.Bind(S + "Big Mouth Strikes", "DamageKept", 0.5f, "A scattered hit deals this share of its damage.");
            // Clamped to 0.5..10 seconds where it is read; ReformDistance is clamped to 0.5..6 and
            // StillSeconds to 0.1..3.
            BmEvery = c.Bind(S + "Big Mouth Strikes", "Recharge", 4f, "Seconds before the sand skin can scatter again.");
            BmReform = c.Bind(S + "Big Mouth Strikes", "ReformDistance", 2f, "You reform this far away from the hit.");
            BmStill = c.Bind(S + "Big Mouth Strikes", "StillSeconds", 0.5f, "Standing still this long blends you in (enemy homing ignores you).");
        }
    }
}
