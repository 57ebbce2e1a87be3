/*
 * Registers every GOLDEN WIND tuning value with BepInEx's ConfigFile and keeps each returned
 * ConfigEntry in a static field that other code reads through .Value. Bind sorts the entries into
 * one section per ability, each named by a local constant, so keys such as Cooldown, Seconds or
 * RechargeSeconds can repeat across sections without colliding. All fields stay null until Bind
 * has run with the plugin's ConfigFile, so readers must run after it or guard against null, as
 * GwOwn.Scale does for DamageScaling. Each entry's type is inferred from its default literal and
 * must match the type its field is declared with.
 */
using System;
using BepInEx.Configuration;
using StandverseCards.Core;

namespace StandverseCards.Sections.GoldenWind
{
    // Config for the Golden Wind block.
    internal static class GwCfg
    {
        /// <summary>
        /// Assigns all entries in one pass and must run before any of these fields is read. For
        /// each key, a value already saved in the .cfg file wins; the default given here is used
        /// only when the key is absent, so changing a default does not change a value a user
        /// already has.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            // Section name and key together identify a setting in the file; renaming either leaves
            // the saved value behind under the old name, and the renamed entry starts again from
            // its default.
            const string G = "GOLDEN WIND - General";
            // A 0..1 share read by GwOwn.Scale, which clamps it with Clamp01 and blends the gun
            // damage multiplier toward 1: with a 2x gun and 0.6, scaled abilities deal 1 + (2 - 1)
            // x 0.6 = 1.6x, and the result is kept between 0.5x and 4x.
            DamageScaling = c.Bind(G, "DamageScaling", 0.6f,
                "How much ability damage follows your gun damage multiplier (0 = never, 1 = fully).");

            // Local constants mean each section string is typed once per block; a typo in one
            // would quietly start a separate section in the file.
            const string ge = "GOLDEN WIND - Gold Experience";
            GeLife = c.Bind(ge, "SproutSeconds", 4f, "How long a sprout lives.");
            // The default 3 is an int literal, so Bind infers ConfigEntry<int> here, matching
            // GeMax's declaration; writing 3f would infer float and the assignment would not
            // compile.
            GeMax = c.Bind(ge, "MaxSprouts", 3, "Sprouts alive at once (the oldest withers for a new one).");
            // The description string is written into the .cfg file next to its key, so it is the
            // only guidance a player editing the file sees for units and meaning.
            GeGap = c.Bind(ge, "SecondsBetweenSprouts", 0.3f,
                "At most one new sprout per this many seconds, however fast you shoot.");
            // No acceptable-value range is passed to any Bind call in this method, so zero or
            // negative distances, damages and times reach their readers unchanged.
            GeRange = c.Bind(ge, "LashRange", 4f, "A sprout lashes enemies this close (needs a clear line).");
            GeDamage = c.Bind(ge, "LashDamage", 14f, "Damage per lash (blockable), scaled by DamageScaling.");
            GeHeal = c.Bind(ge, "LashHeal", 6f, "Health you regain per lash that lands.");
            GeLashCooldown = c.Bind(ge, "LashCooldown", 0.9f, "Seconds between lashes of one sprout.");
            GeLashes = c.Bind(ge, "LashesPerSprout", 2, "Lashes before a sprout withers.");
            GeFrogCooldown = c.Bind(ge, "FrogCooldown", 4f, "Seconds between life frogs (block to make one).");
            GeFrogSeconds = c.Bind(ge, "FrogSeconds", 1.5f,
                "How long the frog guards you; it takes the first enemy bullet hit.");
            // FrogReflect is a fraction of the bullet's damage while FrogReflectCap is an absolute
            // amount in damage points, so the two use different units.
            GeFrogReflect = c.Bind(ge, "FrogReflect", 0.7f,
                "Share of that bullet's damage the frog sends back to the shooter (ignores block).");
            GeFrogCap = c.Bind(ge, "FrogReflectCap", 60f, "Most damage one frog sends back.");

            const string mu = "GOLDEN WIND - Muda Muda Muda";
            MuCooldown = c.Bind(mu, "Cooldown", 4f, "Seconds between barrages (block to start one).");
            // Hits is an int count; by the texts, the defaults spread 10 punches over a 1 s
            // barrage, about one every 0.1 s.
            MuHits = c.Bind(mu, "Hits", 10, "Punches per barrage.");
            MuSeconds = c.Bind(mu, "Seconds", 1f, "Barrage length.");
            MuDamage = c.Bind(mu, "HitDamage", 4f, "Damage per punch, times your gun damage multiplier.");
            MuFinalKnock = c.Bind(mu, "FinalKnock", 15f, "Launch speed of the last punch.");
            // The 0..0.9 range lives only in the description text; this call does not clamp, so a
            // value such as 1.5 is stored as entered.
            MuSlow = c.Bind(mu, "OverloadSlow", 0.55f,
                "Slow from a sensory overload (0..0.9; fades over about 2 s).");
            MuOverloadEvery = c.Bind(mu, "OverloadEveryNthHit", 3,
                "Every Nth landed punch (and the first) overloads the target.");

            const string sf = "GOLDEN WIND - Sticky Fingers";
            SfCooldown = c.Bind(sf, "Cooldown", 3.5f, "Seconds between zips (block to zip).");
            SfDistance = c.Bind(sf, "ZipDistance", 7f, "Farthest zip along your aim; walls in between don't stop it.");
            SfDamage = c.Bind(sf, "UnzipDamage", 18f,
                "Damage to enemies along the zip (blockable), scaled by DamageScaling.");
            SfRadius = c.Bind(sf, "UnzipRadius", 1.1f, "How close to the zip line an enemy must be.");
            SfCarry = c.Bind(sf, "CarrySpeed", 12f, "Speed you keep along the zip when you come out.");
            SfReturnWindow = c.Bind(sf, "ReturnWindow", 1.5f,
                "The zipper stays open this long: block again to zip back to where you started (0 = off).");

            const string ar = "GOLDEN WIND - Arrivederci";
            // ZipsNeeded is an int count while ZipWindow is float seconds, so their fields sit on
            // the separate int and float declarations below.
            ArZips = c.Bind(ar, "ZipsNeeded", 3, "Bullet hits (zips) on one enemy that unzip them.");
            // By its text, the window restarts with each new zip, so it acts as an idle timeout
            // rather than a total time limit.
            ArWindow = c.Bind(ar, "ZipWindow", 3f, "Zips fade if the enemy goes this long without a new one.");
            ArDamage = c.Bind(ar, "BurstDamage", 30f,
                "Unzip burst damage (ignores block), scaled by DamageScaling.");
            ArLaunch = c.Bind(ar, "BurstLaunch", 14f, "Launch speed of the unzip burst.");

            const string aa = "GOLDEN WIND - Ari Ari Ari";
            AaCooldown = c.Bind(aa, "Cooldown", 4f, "Seconds between zip barrages (replaces the Sticky Fingers zip).");
            AaHits = c.Bind(aa, "Hits", 9, "Punches in the barrage after the zip; every third one zips.");
            AaSeconds = c.Bind(aa, "Seconds", 0.9f, "Barrage length.");
            AaDamage = c.Bind(aa, "HitDamage", 3f, "Damage per punch, times your gun damage multiplier.");
            AaBurstBonus = c.Bind(aa, "BurstBonus", 0.5f,
                "Extra unzip burst damage while you own the combo (0.5 = +50%).");

            const string sp = "GOLDEN WIND - Sex Pistols";
            SpPistols = c.Bind(sp, "Pistols", 6, "Pistols ready at once; each kicks one shot.");
            SpRecharge = c.Bind(sp, "RechargeSeconds", 1.5f, "Seconds before a Pistol that kicked is ready again.");
            // This section's texts use two conventions: KickDamage and KickSpeed are factors (1.2
            // = x1.2), while PassDamage is an added share (0.2 = +20%).
            SpKickDamage = c.Bind(sp, "KickDamage", 1.2f, "Bullet damage multiplier from a kick.");
            SpKickSpeed = c.Bind(sp, "KickSpeed", 1.25f, "Bullet speed multiplier from a kick.");
            // By its text the range is measured from the bullet, not from the shooter.
            SpRange = c.Bind(sp, "TargetRange", 28f, "Pistols kick toward the nearest enemy this close to the bullet.");
            SpDelay = c.Bind(sp, "KickDelay", 0.09f, "Seconds of flight before the kick.");
            SpHoming = c.Bind(sp, "GuideSeconds", 0.35f, "After a kick the bullet steers toward the target this long.");
            SpTurn = c.Bind(sp, "GuideTurnDegrees", 420f, "Degrees per second the bullet turns while guided.");
            SpPassCooldown = c.Bind(sp, "PassCooldown", 4f,
                "Seconds between passes (block: the Pistols re-kick every shot you have in flight).");
            SpPassDamage = c.Bind(sp, "PassDamage", 0.2f, "Damage added to each re-kicked shot (0.2 = +20%).");
            SpPassMax = c.Bind(sp, "PassMaxShots", 6, "Most shots one pass re-kicks (the newest).");

            // Bullet Relay values are per copy of the card; GwOwn.Count is the helper that counts
            // how many copies of a card a player holds by exact card name.
            const string br = "GOLDEN WIND - Bullet Relay";
            BrKicksPerCopy = c.Bind(br, "ExtraKicksPerCopy", 1, "Extra kicks a kicked bullet gets per copy.");
            BrDamagePerKick = c.Bind(br, "DamagePerExtraKick", 0.15f, "Damage added by each extra kick (0.15 = +15%).");
            BrRechargePerCopy = c.Bind(br, "RechargeMultiplierPerCopy", 0.8f, "Pistol recharge multiplier per copy.");
            BrMaxCopies = c.Bind(br, "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            BrGap = c.Bind(br, "SecondsBetweenKicks", 0.22f, "Flight time between relay kicks.");

            const string te = "GOLDEN WIND - Tetraphobia";
            TeAmmo = c.Bind(te, "Ammo", 2, "Extra ammo.");
            TeReload = c.Bind(te, "ReloadTimeMultiplier", 0.85f, "Reload time multiplier.");
            TeLuckyDamage = c.Bind(te, "LuckyDamage", 2f, "Damage multiplier of every 4th shot.");
            TeLuckySpeed = c.Bind(te, "LuckySpeed", 1.25f, "Speed multiplier of every 4th shot.");

            const string pf = "GOLDEN WIND - Pistols Formation";
            PfDamage = c.Bind(pf, "FormationDamage", 1.5f, "Extra damage multiplier on top of the lucky shot (2 x 1.5 = x3).");
            PfTurn = c.Bind(pf, "FormationTurnDegrees", 900f, "Degrees per second the formation shot homes.");

            const string ph = "GOLDEN WIND - Purple Haze";
            PhRecharge = c.Bind(ph, "RechargeSeconds", 2.5f,
                "Seconds after a capsule shot before the next shot carries one.");
            PhRadius = c.Bind(ph, "CloudRadius", 2.4f, "Radius of the virus cloud.");
            PhSeconds = c.Bind(ph, "CloudSeconds", 2.5f, "How long the cloud lingers.");
            PhDps = c.Bind(ph, "CloudDamagePerSecond", 12f, "Damage per second inside the cloud (ignores block).");
            // A bool default makes this a ConfigEntry<bool>, so PhSelfDamage is declared on its
            // own line, apart from the Purple Haze floats.
            PhSelfDamage = c.Bind(ph, "HurtsYouToo", true, "The virus also hurts you (Purple Haze Feedback spares you).");
            PhPunchCooldown = c.Bind(ph, "CapsulePunchCooldown", 5f,
                "Seconds between capsule punches (block: Purple Haze punches the nearest foe and its capsules break on them).");
            PhPunchRange = c.Bind(ph, "CapsulePunchRange", 4.5f,
                "How far Purple Haze reaches for the punch (needs a clear line).");
            PhPunchDamage = c.Bind(ph, "CapsulePunchDamage", 16f,
                "Punch damage (blockable), scaled by DamageScaling; the cloud bursts either way.");
            PhAntibodies = c.Bind(ph, "GoldExperienceAntibodies", 0.5f,
                "Virus damage share on a Gold Experience user (canon: its antibodies); they are never slowed by it.");

            // Purple Haze Feedback reuses the Purple Haze key names (RechargeSeconds, CloudRadius,
            // CloudSeconds, CloudDamagePerSecond) but lives in its own section, so each card keeps
            // separate values in separate fields.
            const string pfb = "GOLDEN WIND - Purple Haze Feedback";
            PfbRecharge = c.Bind(pfb, "RechargeSeconds", 1.6f,
                "Seconds after a capsule shot before the next shot carries one.");
            PfbRadius = c.Bind(pfb, "CloudRadius", 3f, "Radius of the virus cloud.");
            PfbSeconds = c.Bind(pfb, "CloudSeconds", 3f, "How long the cloud lingers.");
            PfbDps = c.Bind(pfb, "CloudDamagePerSecond", 16f, "Damage per second to enemies inside (ignores block).");
            PfbSlow = c.Bind(pfb, "Slow", 0.35f, "Slow on enemies inside the cloud (0..0.9).");
            PfbHunt = c.Bind(pfb, "HuntSpeed", 1.6f,
                "The controlled virus drifts toward the nearest enemy this fast (units per second, 0 = still).");

            const string mb = "GOLDEN WIND - Moody Blues";
            MbCooldown = c.Bind(mb, "Cooldown", 4f, "Seconds between replays (block to replay).");
            MbWindow = c.Bind(mb, "ReplaySeconds", 2f, "How far back the replay reaches.");
            MbSpeedUp = c.Bind(mb, "ReplaySpeed", 1.5f, "Replay playback speed (1.5 = a 2 s window plays in 1.33 s).");
            // By its text, this is a share of a fixed reference damage of 55, not of the player's
            // own bullet: at 0.6 that gives 33, before the gun damage multiplier is applied.
            MbDamage = c.Bind(mb, "ReplayDamage", 0.6f,
                "Replayed shot damage as a share of a vanilla bullet (55), times your gun damage.");
            MbBoltSpeed = c.Bind(mb, "BoltSpeed", 45f, "Replayed shot speed at vanilla bullet speed.");
            MbMaxBolts = c.Bind(mb, "MaxShots", 10, "Most shots one replay fires.");
            MbSwap = c.Bind(mb, "SwapWithReplay", true,
                "Block again while the replay plays to swap places with the afterimage.");

            const string ae = "GOLDEN WIND - Aerosmith";
            AeInterval = c.Bind(ae, "SecondsBetweenStrafes", 3f, "Seconds between strafing runs.");
            AeRounds = c.Bind(ae, "RoundsPerStrafe", 6, "Rounds fired per run.");
            AeDamage = c.Bind(ae, "RoundDamage", 5f, "Damage per round (blockable), scaled by DamageScaling.");
            AeRange = c.Bind(ae, "Range", 20f, "The plane strafes enemies this close to it (needs a clear line).");
            AeRadar = c.Bind(ae, "CarbonDioxideRadar", true,
                "The plane finds enemies by their breath: it strafes them even while they are invisible.");

            const string sg = "GOLDEN WIND - Spice Girl";
            SgCooldown = c.Bind(sg, "Cooldown", 4.5f, "Seconds between softenings (block to go soft).");
            SgSeconds = c.Bind(sg, "SoftSeconds", 1.2f, "How long you stay soft.");
            SgReflect = c.Bind(sg, "BounceBackDamage", 0.6f,
                "Enemy bullets that hit you while soft bounce back at this share of their damage.");
            SgKnock = c.Bind(sg, "SoftKnockback", 0.3f, "Knockback you take while soft (0.3 = 30%).");
            SgBounces = c.Bind(sg, "ExtraBounces", 1, "Extra bullet bounces (softened walls).");
            SgBounceDamage = c.Bind(sg, "BounceDamage", 1.2f, "Bullet damage multiplier per bounce.");

            const string vv = "GOLDEN WIND - Volare Via";
            VvCooldown = c.Bind(vv, "Cooldown", 4f, "Seconds between bombing runs (block to call one).");
            VvDamage = c.Bind(vv, "BombDamage", 35f, "Bomb damage at the centre (blockable), scaled by DamageScaling.");
            VvRadius = c.Bind(vv, "BlastRadius", 3f, "Bomb blast radius.");
            VvRange = c.Bind(vv, "Range", 16f, "The bomb falls on the first wall along your aim, at most this far.");
            VvLaunch = c.Bind(vv, "BlastLaunch", 18f, "Launch speed of the blast at its centre.");

            const string lb = "GOLDEN WIND - Ladybug Brooch";
            LbHeal = c.Bind(lb, "HealPerHit", 6f, "Health a ladybug brings back per bullet hit.");
            LbHealPerCopy = c.Bind(lb, "HealPerExtraCopy", 4f, "Extra heal per hit for each extra copy.");
            // Ladybug Brooch keeps its own MaxCopiesCounted under its own section and field
            // (LbMaxCopies), separate from Bullet Relay's BrMaxCopies.
            LbMaxCopies = c.Bind(lb, "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            LbGap = c.Bind(lb, "SecondsBetweenLadybugs", 0.45f, "At most one ladybug per this many seconds.");
            LbHealth = c.Bind(lb, "HealthMultiplier", 1.1f, "Max health multiplier per copy.");
        }

        /// <summary>
        /// Null until Bind runs; GwOwn.Scale then falls back to 0.6, the same number as the default
        /// in Bind, so change both together.
        /// </summary>
        internal static ConfigEntry<float> DamageScaling;

        /// <summary>
        /// Fields are grouped by section prefix and split by entry type, because one declaration
        /// can list fields of only one ConfigEntry&lt;T&gt;.
        /// </summary>
        internal static ConfigEntry<float> GeLife, GeGap, GeRange, GeDamage, GeHeal, GeLashCooldown;
        internal static ConfigEntry<int> GeMax, GeLashes;
        internal static ConfigEntry<float> GeFrogCooldown, GeFrogSeconds, GeFrogReflect, GeFrogCap;

        internal static ConfigEntry<float> MuCooldown, MuSeconds, MuDamage, MuFinalKnock, MuSlow;
        internal static ConfigEntry<int> MuHits, MuOverloadEvery;

        internal static ConfigEntry<float> SfCooldown, SfDistance, SfDamage, SfRadius, SfCarry, SfReturnWindow;

        internal static ConfigEntry<int> ArZips;
        internal static ConfigEntry<float> ArWindow, ArDamage, ArLaunch;

        internal static ConfigEntry<float> AaCooldown, AaSeconds, AaDamage, AaBurstBonus;
        internal static ConfigEntry<int> AaHits;

        internal static ConfigEntry<int> SpPistols, SpPassMax;
        internal static ConfigEntry<float> SpRecharge, SpKickDamage, SpKickSpeed, SpRange, SpDelay, SpHoming, SpTurn,
                                           SpPassCooldown, SpPassDamage;

        internal static ConfigEntry<int> BrKicksPerCopy, BrMaxCopies;
        internal static ConfigEntry<float> BrDamagePerKick, BrRechargePerCopy, BrGap;

        internal static ConfigEntry<int> TeAmmo;
        internal static ConfigEntry<float> TeReload, TeLuckyDamage, TeLuckySpeed;

        internal static ConfigEntry<float> PfDamage, PfTurn;

        internal static ConfigEntry<float> PhRecharge, PhRadius, PhSeconds, PhDps, PhPunchCooldown, PhPunchRange,
                                           PhPunchDamage, PhAntibodies;
        internal static ConfigEntry<bool> PhSelfDamage;
        internal static ConfigEntry<float> PfbRecharge, PfbRadius, PfbSeconds, PfbDps, PfbSlow, PfbHunt;

        internal static ConfigEntry<float> MbCooldown, MbWindow, MbSpeedUp, MbDamage, MbBoltSpeed;
        internal static ConfigEntry<int> MbMaxBolts;
        internal static ConfigEntry<bool> MbSwap;

        internal static ConfigEntry<float> AeInterval, AeDamage, AeRange;
        internal static ConfigEntry<int> AeRounds;
        internal static ConfigEntry<bool> AeRadar;

        internal static ConfigEntry<float> SgCooldown, SgSeconds, SgReflect, SgKnock, SgBounceDamage;
        internal static ConfigEntry<int> SgBounces;

        internal static ConfigEntry<float> VvCooldown, VvDamage, VvRadius, VvRange, VvLaunch;

        internal static ConfigEntry<float> LbHeal, LbHealPerCopy, LbGap, LbHealth;
        internal static ConfigEntry<int> LbMaxCopies;
    }
}
