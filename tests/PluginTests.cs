/*
 * Checks plug-in startup, the card-offer gates, round resets, and the config-version migration run
 * in Awake. Offer tests shrink CardChoice's pool to the card under test plus one filler, seed
 * Unity's random generator and draw 20 offers, then put the pool back. Migration tests write a
 * config file into a fresh folder and run Awake of a second Plugin component on it with
 * MapsExtended unlisted. They collect the resulting values, then hand the config path, plug-in
 * registry, instance, logs, map kit toggles and map list back to the shared plug-in. Every
 * migration test expects the file to end at version 5.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Example;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Maps;
using StandverseCards.Sections.Stardust;
using UnboundLib.Cards;
using UnityEngine;
using Xunit;

namespace StandverseCards.Tests
{
    public class PluginTests : RoundTest
    {
        [Fact]
        public void StartBuildsEveryCardAndLogsLoaded()
        {
            // 166 cards are registered, all built by this assembly and spread over 11 mod names.
            Assert.Equal(166, CardChoice.instance.cards.Length);
            Assert.All(CardChoice.instance.cards, c => Assert.Equal(typeof(Plugin).Assembly, c.GetComponent<CustomCard>().GetType().Assembly));
            Assert.Equal(11, CardChoice.instance.cards.Select(c => c.GetComponent<CustomCard>().GetModName()).Distinct().Count());
            Assert.NotNull(StandDirector.Instance);
            var drivers = GameObject.Find("dalvovik-mapkit-StandverseCards");
            // Either driver component on the kit's object passes.
            Assert.NotNull(drivers.GetComponent<MapKitPadDriver>() ?? (Component)drivers.GetComponent<MapKitBreakDriver>());
            Assert.Contains(Host.Log, l => l.Contains("Standverse Cards 0.5.0 loaded"));
        }

        // ---- Card offers: CardGate filters CardChoice's draw ----

        [Fact]
        public void GatedCardIsOfferedOnlyToAPlayerWhoMeetsItsGate()
        {
            Host.Pick(me, "Hamon Breathing");
            // Only the player holding Hamon Breathing is offered Zoom Punch, while the ungated
            // card stays open to the foe.
            Assert.True(Offered(me, "Zoom Punch"));
            Assert.False(Offered(foe, "Zoom Punch"));
            Assert.True(Offered(foe, "Hamon Breathing"));
        }

        [Fact]
        public void RequireEachNeedsACardFromEveryGroup()
        {
            Host.Pick(me, "Crazy Diamond");
            // Crazy Diamond alone meets only one group, and Dorarara completes the other.
            Assert.False(Offered(me, "Shining Diamond"));
            Host.Pick(me, "Dorarara");
            Assert.True(Offered(me, "Shining Diamond"));
        }

        [Fact]
        public void ExclusiveCardsShutEachOtherOut()
        {
            Host.Pick(me, "Stone Mask");
            Assert.True(Offered(me, "Boiling Blood Veins"));
            Host.Pick(me, "Divine Sandstorm");
            Assert.False(Offered(me, "Boiling Blood Veins"));
        }

        [Fact]
        public void PlayerRuleDecidesTheOffer()
        {
            // Before D4C is picked, Saint's Corpse is never drawn.
            Assert.False(Offered(me, "Saint's Corpse"));
            Host.Pick(me, "D4C");
            Assert.True(Offered(me, "Saint's Corpse"));
        }

        [Fact]
        public void StandRulesCapBasesAndNeedParentsAndOneOverHeaven()
        {
            // Tusk Act 2 needs its parent, Tusk Act 1.
            Assert.False(Offered(me, "Tusk Act 2"));
            Host.Pick(me, "Tusk Act 1");
            Assert.True(Offered(me, "Tusk Act 2"));
            foreach (var t in new[] { "Magician's Red", "Hermit Purple", "Killer Queen" }) Host.Pick(me, t);
            // After four base stands, The World is closed to me but still offered to the foe.
            Assert.False(Offered(me, "The World"));
            Assert.True(Offered(foe, "The World"));
            foreach (var t in new[] { "The World", "Stand Arrow" }) Host.Pick(foe, t);
            Assert.True(Offered(foe, "The World Over Heaven"));
            Host.Pick(foe, "Gold Experience Requiem");
            // Once the foe holds another Over Heaven card, The World Over Heaven is closed.
            Assert.False(Offered(foe, "The World Over Heaven"));
        }

        [Fact]
        public void SingleCopyCardIsOfferedOnceAndAStackingCardAgain()
        {
            Host.Pick(me, "Stone Mask");
            Host.Pick(me, "Ladybug Brooch");
            // Stone Mask is not offered a second time, while Ladybug Brooch is.
            Assert.False(Offered(me, "Stone Mask"));
            Assert.True(Offered(me, "Ladybug Brooch"));
        }

        [Fact]
        public void GunReplacersShutEachOtherOut()
        {
            Host.Pick(me, "Emperor");
            // Holding one gun replacer closes the others to me, but not to the foe.
            Assert.False(Offered(me, "Anubis"));
            Assert.False(Offered(me, "Beach Boy"));
            Assert.True(Offered(foe, "Anubis"));
        }

        /// <summary>Whether draws from a pool of only this card and an ungated filler ever offer the card to the player.</summary>
        static bool Offered(Player p, string card, string filler = "Your Next Line Is")
        {
            // Keeps the full pool so the finally can restore it even if drawing throws.
            var all = CardChoice.instance.cards;
            CardChoice.instance.cards = new[] { Host.Card(card), Host.Card(filler) };
            // A fixed seed makes the 20 draws the same on every run.
            UnityEngine.Random.InitState(7);
            try { return Host.Offers(p, 20).Contains(card); }
            finally { CardChoice.instance.cards = all; }
        }

        // ---- Battle start and point end ----

        [Fact]
        public void BattleStartAndPointEndResetTimeStopRushGuardsArmedShotsAndCounters()
        {
            Host.Pick(me, "The World");
            Host.Pick(foe, "Star Platinum");
            // Silences the foe before battle start, and battle start must clear it.
            StandCounters.SilenceStand(foe.playerID, Cutscene.Cine.Now + 30f);
            Host.BattleStart();
            Assert.False(StandCounters.IsStandSilenced(foe));
            foe.transform.position = new Vector3(-4f, 0.5f, 0f);
            Host.Aim(foe, me);
            Host.Block(foe);
            Host.Block(me);
            Frames.Run(0.2f);
            // The silence is applied again so point end has one to clear.
            StandCounters.SilenceStand(foe.playerID, Cutscene.Cine.Now + 30f);
            // Every state that point end must reset is confirmed to be active first.
            Assert.True(TimeStop.IsFrozen(foe) && StandGun.IsArmed(me) && StandRush.IsRushing(foe) && ScGuard.Count > 0 && StandCounters.IsStandSilenced(foe));
            Host.PointEnd();
            Assert.False(TimeStop.IsStopping(me) || TimeStop.IsFrozen(foe));
            Assert.False(StandGun.IsArmed(me) || StandRush.IsRushing(foe) || StandCounters.IsStandSilenced(foe));
            Assert.Equal(0, ScGuard.Count);
        }

        // ---- Load: the config-version migration, each branch on its own file ----

        [Fact]
        public void UnversionedFileResetsEveryNonMetaEntry()
        {
            // With no [Meta] section, every non-Meta entry goes back to its default, including the
            // [Sound] value, and the file is saved at version 5.
            var (cfg, saved) = AwakeOn(null,
                "[Sound]", "Volume = 0.5",
                "[STARDUST CRUSADERS - The World]", "TimeStopSeconds = 1.7",
                "[STAND CORE]", "SpiritOpacity = 0.5",
                "[STEEL BALL RUN - Next Valentine]", "SavesPerPoint = 2");
            foreach (var def in cfg.Keys.Where(d => d.Section != "Meta"))
                Assert.Equal(Host.Plugin.Config[def].DefaultValue, cfg[def]);
            Assert.Equal(5, Val(cfg, "Meta", "ConfigVersion"));
            Assert.DoesNotContain("TimeStopSeconds = 1.7", saved);
            Assert.Contains("ConfigVersion = 5", saved);
        }

        [Fact]
        public void Version1FileMovesOnlyValuesAtAnOldDefault()
        {
            // Starting from version 1, each step moves a value only while it is still at that
            // step's old default. TimeStopSeconds 1.7 and Volume 0.5 are kept as written.
            var (cfg, saved) = AwakeOn(1,
                "[STARDUST CRUSADERS - The World]", "TimeStopSeconds = 1.7",
                "[STEEL BALL RUN - The World Diego]", "StopSeconds = 1.4",
                "[STEEL BALL RUN - Next Valentine]", "SafeSeconds = 0.6",
                "[STAND FUSION - Za Warudo Stopwatch]", "Cooldown = 5",
                "[STEEL BALL RUN - Tusk Act 2]", "HoleDamage = 16", "HoleCrawlSpeed = 10",
                "[Sound]", "Volume = 0.5");
            Assert.Equal(1.7f, Val(cfg, "STARDUST CRUSADERS - The World", "TimeStopSeconds"));
            Assert.Equal(2.5f, Val(cfg, "STEEL BALL RUN - The World Diego", "StopSeconds"));      // v1->v2
            Assert.Equal(0.7f, Val(cfg, "STEEL BALL RUN - Next Valentine", "SafeSeconds"));      // v2->v3
            Assert.Equal(3f, Val(cfg, "STAND FUSION - Za Warudo Stopwatch", "Cooldown"));        // v3->v4
            Assert.Equal(13f, Val(cfg, "STEEL BALL RUN - Tusk Act 2", "HoleDamage"));            // v4->v5
            Assert.Equal(10f, Val(cfg, "STEEL BALL RUN - Tusk Act 2", "HoleCrawlSpeed"));
            Assert.Equal(0.5f, Val(cfg, "Sound", "Volume"));
            Assert.Contains("ConfigVersion = 5", saved);
            Assert.Contains("TimeStopSeconds = 1.7", saved);
            // The moved HoleDamage is saved with its new value, so the old 16 is gone.
            Assert.DoesNotContain("HoleDamage = 16", saved);
        }

        [Fact]
        public void RequiemHealFloorsAtOne()
        {
            // A version-1 HealthShare of 0.4 ends at 1.
            Assert.Equal(1f, Val(AwakeOn(1, "[STEEL BALL RUN - Next Valentine]", "HealthShare = 0.4").cfg, "STEEL BALL RUN - Next Valentine", "HealthShare"));
        }

        [Fact]
        public void Version5FileIsLeftAsItIsAndNotSaved()
        {
            string[] lines = { "[OVER HEAVEN - Config]", "SectionVersion = 4", "[STARDUST CRUSADERS - The World]", "TimeStopSeconds = 1.6",
                "[STEEL BALL RUN - Next Valentine]", "HealthShare = 0.4" };
            var (cfg, saved) = AwakeOn(5, lines);
            Assert.Equal(1.6f, Val(cfg, "STARDUST CRUSADERS - The World", "TimeStopSeconds"));
            Assert.Equal(0.4f, Val(cfg, "STEEL BALL RUN - Next Valentine", "HealthShare"));
            // At version 5 nothing migrates. With carriage returns stripped, the file equals the
            // input after the [Meta] header.
            Assert.Equal(string.Join("\n", new[] { "[Meta]", "ConfigVersion = 5" }.Concat(lines)), saved);
        }

        static object Val(Dictionary<ConfigDefinition, object> cfg, string section, string key) => cfg[new ConfigDefinition(section, key)];

        /// <summary>Runs Awake of a second plug-in on a config file of these lines (under [Meta] ConfigVersion when given) and
        /// returns its config and the file after. The sections' config now reads that file: its entries go back to their
        /// defaults, as the shared plug-in's fresh file holds; the rest Awake set globally (the map kit's too) goes back to the shared plug-in.</summary>
        static (Dictionary<ConfigDefinition, object> cfg, string saved) AwakeOn(int? version, params string[] lines)
        {
            // Each call writes its config into its own GUID-named folder.
            var dir = Path.Combine(Root, "cfg-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, Plugin.ModId + ".cfg");
            // With no version, the lines are written as they are, with no [Meta] header.
            File.WriteAllText(file, string.Join("\n", (version == null ? lines : new[] { "[Meta]", "ConfigVersion = " + version }.Concat(lines))));
            var configPath = Paths.ConfigPath;
            // Snapshots the static state that Awake replaces, so it can be restored afterwards.
            var maps = MapKit.Maps.ToList();
            var (log, art, mapsOn) = (Plugin.Log, MapKit.ArtEnabled, MapKit.MapsEnabled);
            var mapsExtended = Chainloader.PluginInfos[Maps.MapKit.MapsExtendedGuid];
            // Without MapsExtended listed the map kit writes no map files; its discovery starts from an empty list.
            Chainloader.PluginInfos.Remove(Maps.MapKit.MapsExtendedGuid);
            MapKit.Maps.Clear();
            Paths.ConfigPath = dir;
            // Undoes the patches registered under the mod id before Awake runs again.
            new Harmony(Plugin.ModId).UnpatchAll(Plugin.ModId);
            var go = new GameObject("second plug-in");
            // AddComponent runs Awake at once; the object is destroyed right after and only its
            // Config is used.
            var cfg = go.AddComponent<Plugin>().Config;
            Object.DestroyImmediate(go);
            // Captures the loaded and migrated values before the reset below changes them.
            var values = cfg.Keys.ToDictionary(d => d, d => cfg[d].BoxedValue);
            foreach (var def in cfg.Keys) cfg[def].BoxedValue = cfg[def].DefaultValue;
            // If the saved path was the one derived from the BepInEx root, null is assigned so it
            // is derived again; otherwise the explicit path is put back.
            Paths.ConfigPath = configPath == Path.Combine(Paths.BepInExRootPath, "config") ? null : configPath;   // derived again, as before
            // Re-registers the shared plug-in and MapsExtended, and points the instance and both
            // logs back at the shared plug-in.
            Chainloader.PluginInfos[Plugin.ModId] = Host.Plugin.Info;
            Chainloader.PluginInfos[Maps.MapKit.MapsExtendedGuid] = mapsExtended;
            Plugin.Instance = Host.Plugin;
            Plugin.Log = MapKit.Log = log;
            (MapKit.ArtEnabled, MapKit.MapsEnabled) = (art, mapsOn);
            // Refills the map list in place, so any holder of the list sees the original maps
            // again.
            MapKit.Maps.Clear();
            MapKit.Maps.AddRange(maps);
            // Strips carriage returns and trailing whitespace, so comparisons do not depend on
            // line endings.
            return (values, File.ReadAllText(file).Replace("\r", "").TrimEnd());
        }
    }
}
