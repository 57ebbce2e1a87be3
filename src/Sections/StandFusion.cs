/*
 * Three static sections each bind their config and then build their cards. Build registers rules,
 * gun kinds and drivers by card name before the cards themselves are built. The plugin's
 * battle-start and point-end hooks call each section's OnBattleStart and OnPointEnd, which run a
 * Clear that wraps every reset in its own Try so one failing reset does not stop the rest. At
 * battle start the fusion section reinstalls its partners before clearing, while the two Stardust
 * sections clear first and then rearm their Stands.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;
using UnboundLib.Cards;
using StandverseCards.Core;
using StandverseCards.Sections.StandFusion;
using StandverseCards.Sections.Stardust;
using StandverseCards.Sections.StardustFoes;

namespace StandverseCards.Sections
{
    /// <summary>
    /// STANDVERSE SECTION 4: STAND FUSION — Stand upgrades that exclude the Stand's other
    /// evolutions, each requiring its Stand plus a partner card.
    /// </summary>
    internal static class StandFusionSection
    {
        /// <summary>
        /// Prefix for every log line this section writes.
        /// </summary>
        internal const string Name = "STAND FUSION";

        internal static void BindConfig(ConfigFile cfg) => SfCfg.Bind(cfg);

        /// <summary>
        /// Effects register first so their gun kinds exist before the warning check below reads
        /// them. Gates and upgrade rules are keyed by card-name strings and are set up before any
        /// BuildCard call.
        /// </summary>
        internal static void Build()
        {
            SfZaWarudoEffect.Register();
            SfOraKameEffect.Register();
            SfBlackAnkhEffect.Register();
            SfRivenEffect.Register();
            SfDriver.Ensure();

            // For example, this makes Za Warudo Stopwatch an upgrade of The World and runs two
            // Exclusive calls: one against The World Over Heaven and one against Road Roller Da.
            Evolve("Za Warudo Stopwatch", "The World", new Color(0.62f, 0.9f, 1f), "The World Over Heaven", "Road Roller Da");
            Evolve("Ora Kamehameha", "Star Platinum", new Color(0.45f, 0.65f, 1f), "Platinum: The World");
            Evolve("Thermal First Bomb", "Killer Queen", new Color(1f, 0.45f, 0.55f), "Bites the Dust", "Stray Cat");
            Evolve("Black Flame Ankh", "Magician's Red", new Color(0.62f, 0.30f, 0.95f), "Crossfire Special");
            Evolve("Life Transfiguration", "Gold Experience", new Color(0.65f, 1f, 0.45f), "Gold Experience Requiem");
            Evolve("Kyber Rapier", "Silver Chariot", new Color(0.4f, 0.72f, 1f), "Silver Chariot Requiem");
            Evolve("Riven Disc", "Whitesnake", new Color(0.9f, 0.85f, 1f), "C-Moon", "Made in Heaven", "Memory Disc");
            Evolve("Life Fiber String", "Stone Free", new Color(1f, 0.35f, 0.45f), "Stone Ocean");

            // Each Pair passes two groups to RequireEach: the Stand names and the single partner
            // name. For Serrated Nail Spin the first group holds four Tusk acts. That card and
            // Fourfold Jackpot have no Evolve call, so they are the two add-ons counted in the
            // log, not Stand upgrades.
            Pair("Za Warudo Stopwatch", new[] { "The World" }, "Stopwatch");
            Pair("Ora Kamehameha", new[] { "Star Platinum" }, "Kamehameha");
            Pair("Thermal First Bomb", new[] { "Killer Queen" }, "Thermal Detonator");
            Pair("Serrated Nail Spin", new[] { "Tusk Act 1", "Tusk Act 2", "Tusk Act 3", "Tusk Act 4" }, "Serration");
            Pair("Black Flame Ankh", new[] { "Magician's Red" }, "Black Flame");
            Pair("Life Transfiguration", new[] { "Gold Experience" }, "Idle Transfiguration");
            Pair("Fourfold Jackpot", new[] { "Tetraphobia" }, "Idle Death Gamble");
            Pair("Kyber Rapier", new[] { "Silver Chariot" }, "Lightsaber");
            Pair("Riven Disc", new[] { "Whitesnake" }, "Riven Mod");
            Pair("Life Fiber String", new[] { "Stone Free" }, "Life Fiber Sync");

            CustomCard.BuildCard<SfZaWarudoCard>();
            CustomCard.BuildCard<SfOraKameCard>();
            CustomCard.BuildCard<SfThermalCard>();
            CustomCard.BuildCard<SfSerratedCard>();
            CustomCard.BuildCard<SfBlackAnkhCard>();
            CustomCard.BuildCard<SfLifeTransCard>();
            CustomCard.BuildCard<SfJackpotCard>();
            CustomCard.BuildCard<SfKyberCard>();
            CustomCard.BuildCard<SfRivenCard>();
            CustomCard.BuildCard<SfFiberCard>();

            // Also called again at every battle start.
            SfPartners.Install();

            // A negative kind means the effect got no gun slot. The build still finishes, and only
            // those empowered shots are lost.
            if (SfZaWarudoEffect.ChronoKind < 0 || SfOraKameEffect.KiKind < 0
                || SfBlackAnkhEffect.AnkhKind < 0 || SfRivenEffect.DiscKind < 0)
                Plugin.Log?.LogWarning("[" + Name + "] StandGun is full: some empowered shots (chrono / ki / ankh / disc) won't fire.");
            // The card counts are literal text and do not follow the BuildCard calls above, so
            // they need editing when cards are added or removed.
            Plugin.Log?.LogInfo("[" + Name + "] Section built: 10"
                + " fusion cards (8 Stand upgrades, 2 add-ons; gun kinds " + SfZaWarudoEffect.ChronoKind + "/"
                + SfOraKameEffect.KiKind + "/" + SfBlackAnkhEffect.AnkhKind + "/" + SfRivenEffect.DiscKind + ").");
        }

        /// <summary>
        /// Registers the fusion as an upgrade of the stand with its tint, then adds one Exclusive
        /// gate per other evolution. With no extra names, only the upgrade is registered.
        /// </summary>
        private static void Evolve(string fusion, string stand, Color tint, params string[] otherEvolutions)
        {
            StandRules.Upgrade(fusion, stand, tint);
            foreach (var other in otherEvolutions)
                CardGate.Exclusive(fusion, other);
        }

        /// <summary>
        /// Wraps the partner in its own one-element group so that RequireEach gets two groups.
        /// </summary>
        private static void Pair(string fusion, string[] standverse, string partner)
            => CardGate.RequireEach(fusion, new[] { standverse, new[] { partner } });

        /// <summary>
        /// Partners are reinstalled before the clear. Clear catches its own reset errors, so the
        /// outer catch mostly logs failures from Install.
        /// </summary>
        internal static void OnBattleStart()
        {
            try
            {
                SfPartners.Install();
                Clear();
            }
            catch (Exception e) { Plugin.Log?.LogWarning("[" + Name + "] battle start: " + e); }
        }
        /// <summary>
        /// Runs the same clear as battle start, without reinstalling partners.
        /// </summary>
        internal static void OnPointEnd()
        {
            try { Clear(); }
            catch (Exception e) { Plugin.Log?.LogWarning("[" + Name + "] point end: " + e); }
        }
        /// <summary>
        /// Six resets, each wrapped separately, so a throw in one still lets the later ones run.
        /// </summary>
        private static void Clear()
        {
            Try(SfTechnique.ResetAll);
            Try(SfProjectile.ClearAll);
            Try(SfMarks.ClearAll);
            Try(SfBurn.ClearAll);
            Try(SfMove.ClearAll);
            Try(SfGunBuff.ClearAll);
        }
        /// <summary>
        /// a.Method.Name is only the method's name, such as ClearAll or ResetAll, and several calls
        /// share it. The warning therefore does not say which class failed, and it logs only the
        /// message, not the full exception.
        /// </summary>
        private static void Try(Action a)
        {
            try { a(); }
            catch (Exception e) { Plugin.Log?.LogWarning("[" + Name + "] reset " + a.Method.Name + ": " + e.Message); }
        }
    }

    /// <summary>
    /// STANDVERSE SECTION 3: STARDUST CRUSADERS — Stand cards, their evolution, techniques
    /// and combos.
    /// </summary>
    internal static class StardustSection
    {
        /// <summary>
        /// Same string as StardustFoesSection.Name; that section adds "(second folder)" to some of
        /// its logs to tell them apart.
        /// </summary>
        internal const string Name = "STARDUST CRUSADERS";

        internal static void BindConfig(ConfigFile cfg) => ScCfg.Bind(cfg);

        /// <summary>
        /// The eight base Stands are registered before the one upgrade that names Star Platinum as
        /// its base.
        /// </summary>
        internal static void Build()
        {
            StandRules.Base("Star Platinum", ScColors.Platinum);
            StandRules.Base("The World", ScColors.Gold);
            StandRules.Base("Magician's Red", ScColors.Flame);
            StandRules.Base("Hierophant Green", ScColors.Emerald);
            StandRules.Base("Silver Chariot", ScColors.Silver);
            StandRules.Base("Hermit Purple", ScColors.Thorn);
            StandRules.Base("Emperor", ScColors.Bronze);
            StandRules.Base("The Fool", ScColors.Sand);
            StandRules.Upgrade("Platinum: The World", "Star Platinum", ScColors.PlatinumWorld);

            // Time-stop movers, with their configured movement fractions.
            TimeStop.RegisterMover("Star Platinum", ScCfg.SpMoverFraction.Value);
            // The configured fractions are read once here at build time.
            TimeStop.RegisterMover("Platinum: The World", ScCfg.PwMoverFraction.Value);
            TimeStop.RegisterMover("The World", ScCfg.TwMoverFraction.Value);

            // Combos: each partner card is required alongside its technique line.
            CardGate.RequireAny("Star Finger", "Star Platinum");
            CardGate.RequireAny("Platinum: The World", "Star Platinum");
            CardGate.RequireAny("Road Roller", "The World");
            CardGate.RequireAny("Armor Off", "Silver Chariot");
            CardGate.RequireAny("Red Bind", "Magician's Red");
            // Needs both groups: Magician's Red and Red Bind. Road Roller Da below works the same
            // way with The World and Road Roller.
            CardGate.RequireEach("Crossfire Special", new[] { "Magician's Red" }, new[] { "Red Bind" });
            CardGate.RequireEach("Road Roller Da", new[] { "The World" }, new[] { "Road Roller" });

            // Gun kinds for The World's knife and the Red's crossfire.
            ScTheWorld.RegisterKind();
            ScMagiciansRed.RegisterKind();

            // Driver, then the fifteen cards.
            ScDriver.Ensure();
            CustomCard.BuildCard<ScStarPlatinumCard>();
            CustomCard.BuildCard<ScTheWorldCard>();
            CustomCard.BuildCard<ScMagiciansRedCard>();
            CustomCard.BuildCard<ScHierophantCard>();
            CustomCard.BuildCard<ScSilverChariotCard>();
            CustomCard.BuildCard<ScHermitPurpleCard>();
            CustomCard.BuildCard<ScEmperorCard>();
            CustomCard.BuildCard<ScTheFoolCard>();
            CustomCard.BuildCard<ScStarFingerCard>();
            CustomCard.BuildCard<ScPlatinumWorldCard>();
            CustomCard.BuildCard<ScRoadRollerCard>();
            CustomCard.BuildCard<ScArmorOffCard>();
            CustomCard.BuildCard<ScRedBindCard>();
            CustomCard.BuildCard<ScCrossfireCard>();
            CustomCard.BuildCard<ScRoadRollerDaCard>();

            // Fractions print with at most two decimals, so 0.5 shows as "0.5" and 0.333 as
            // "0.33". The counts are literal, as in the fusion log.
            Plugin.Log?.LogInfo("[" + Name + "] Section built: 15 cards (8 Stands incl. the Emperor gun replacer, 1 evolution,"
                + " 4 techniques, 2 combos; gun kinds " + ScTheWorld.KnifeKind + "/" + ScMagiciansRed.CrossfireKind
                + "; time-stop movers Star Platinum " + ScCfg.SpMoverFraction.Value.ToString("0.##")
                + ", The World " + ScCfg.TwMoverFraction.Value.ToString("0.##")
                + ", Platinum: The World " + ScCfg.PwMoverFraction.Value.ToString("0.##") + ").");
        }

        /// <summary>
        /// Fresh battle: point effects are cleared and the Stands are rearmed.
        /// </summary>
        internal static void OnBattleStart()
        {
            // Clear runs before the rearms. The Fool is reset in Clear and then rearmed here. The
            // rearm calls are not wrapped in Try, so a throw in one skips all later ones and goes
            // to the outer catch.
            try
            {
                Clear();
                ScStarPlatinum.RearmAll();
                ScPlatinumWorld.RearmAll();
                ScStarFinger.RearmAll();
                ScTheWorld.RearmAll();
                ScCine.Rearm();
                ScRoadRoller.RearmAll();
                ScMagiciansRed.RearmAll();
                ScRedBind.RearmAll();
                ScHierophant.RearmAll();
                ScSilverChariot.RearmAll();
                ScHermitPurple.RearmAll();
                ScTheFool.RearmAll();
                // Armor Off is reset, not rearmed.
                ScArmorOff.ResetAll();
            }
            catch (Exception e) { Plugin.Log?.LogWarning("[" + Name + "] battle start: " + e); }
        }

        internal static void OnPointEnd()
        {
            try { Clear(); }
            catch (Exception e) { Plugin.Log?.LogWarning("[" + Name + "] point end: " + e); }
        }

        // Effects that must not outlive a point.
        private static void Clear()
        {
            // Thirteen resets, each wrapped so that one failure leaves the rest running.
            Try(ScOrb.ClearAll);
            Try(ScGuard.ClearAll);
            Try(ScSandWallFx.ClearAll);
            Try(ScBarrierFx.ClearAll);
            Try(ScFire.ClearAll);
            Try(ScFireFx.ClearAll);
            Try(ScRoller.ClearAll);
            Try(ScRopeFx.ClearAll);
            Try(ScVineFx.ClearAll);
            Try(ScBurn.ClearAll);
            Try(ScMove.ClearAll);
            Try(ScBuffs.ClearAll);
            Try(ScTheFool.ResetAll);
        }
        /// <summary>
        /// Logs through ScLog under a key built from the method name, such as "reset_ClearAll",
        /// with the full exception text.
        /// </summary>
        private static void Try(Action a)
        {
            try { a(); }
            catch (Exception e) { ScLog.Warn("reset_" + a.Method.Name, "Round reset: " + e); }
        }
    }

    /// <summary>
    /// STANDVERSE SECTION 5: STARDUST CRUSADERS — MORE FOES — eight further Stand cards.
    /// </summary>
    internal static class StardustFoesSection
    {
        /// <summary>
        /// Logged with "(second folder)" in the battle hooks to tell it from the main Stardust
        /// section.
        /// </summary>
        internal const string Name = "STARDUST CRUSADERS";

        internal static void BindConfig(ConfigFile cfg) => SxCfg.Bind(cfg);

        internal static void Build()
        {
            // Base Stands are registered by name before their cards are built, as in the other
            // sections.
            StandRules.Base("Cream", SxColors.Void);
            StandRules.Base("Bastet", SxColors.Magnet);
            StandRules.Base("Geb", SxColors.Water);
            StandRules.Base("Hanged Man", SxColors.Mirror);
            StandRules.Base("Justice", SxColors.Fog);
            StandRules.Base("Yellow Temperance", SxColors.Slime);
            StandRules.Base("Anubis", SxColors.Blade);
            StandRules.Base("The Sun", SxColors.Sun);

            CustomCard.BuildCard<SxCreamCard>();
            CustomCard.BuildCard<SxBastetCard>();
            CustomCard.BuildCard<SxGebCard>();
            CustomCard.BuildCard<SxHangedManCard>();
            CustomCard.BuildCard<SxJusticeCard>();
            CustomCard.BuildCard<SxYellowTemperanceCard>();
            CustomCard.BuildCard<SxAnubisCard>();
            CustomCard.BuildCard<SxSunCard>();

            // The count of 8 is literal text.
            Plugin.Log?.LogInfo("[" + Name + "] Second folder built: 8 cards (8 Stands).");
        }

        /// <summary>Fresh battle: point effects are cleared and Cream and Geb are rearmed.</summary>
        internal static void OnBattleStart()
        {
            // Unlike the main Stardust section, each rearm is wrapped in Try here, so a failing
            // Cream rearm still lets Geb rearm.
            try { Clear(); Try(SxCream.RearmAll); Try(SxGeb.RearmAll); }
            catch (Exception e) { Plugin.Log?.LogWarning("[" + Name + "] (second folder) battle start: " + e); }
        }

        /// <summary>Round teardown: nothing of the Stands may outlive its point.</summary>
        internal static void OnPointEnd()
        {
            try { Clear(); }
            catch (Exception e) { Plugin.Log?.LogWarning("[" + Name + "] (second folder) point end: " + e); }
        }

        /// <summary>
        /// Two shared clears come first, then one reset per Stand. Cream and Geb are not reset
        /// here; they are only rearmed at battle start.
        /// </summary>
        private static void Clear()
        {
            Try(SxMove.ClearAll);
            Try(SxPuppet.ClearAll);
            Try(SxBastet.ResetAll);
            Try(SxHangedMan.ResetAll);
            Try(SxJustice.ResetAll);
            Try(SxYellowTemperance.ResetAll);
            Try(SxAnubis.ResetAll);
            Try(SxSun.ResetAll);
        }
        /// <summary>
        /// Same key scheme as the main Stardust Try, with the full exception, but through SxLog.
        /// </summary>
        private static void Try(Action a)
        {
            try { a(); }
            catch (Exception e) { SxLog.Warn("reset_" + a.Method.Name, "Round reset: " + e); }
        }
    }
}
