using System.IO;
using System.Linq;
using System.Text.Json;
using BepInEx;
using Example;
using StandverseCards.Maps;
using UnityEngine;
using Xunit;

namespace StandverseCards.Tests
{
    public class MapsTests : RoundTest
    {
        static MapKitMap Cape => MapKit.Maps.First(m => m.Key == "cape_canaveral");

        [Fact]
        public void StartWritesBothMapsAndThumbnails_NothingWithMapsOff()
        {
            Assert.Equal(new[] { "cape_canaveral", "old_colosseum" }, MapKit.Maps.Select(m => m.Key));
            foreach (var m in MapKit.Maps)
            {
                var json = JsonDocument.Parse(File.ReadAllText(Path.Combine(Paths.PluginPath, "dalvovik-StandverseCards", m.Key + ".map"))).RootElement;
                var objs = json.GetProperty("MapObjects").EnumerateArray().ToList();
                Assert.Equal(m.Id, json.GetProperty("Id").GetString());
                Assert.Equal(Enumerable.Range(0, m.Pieces.Length + m.Ropes.Length + m.Spawns.Length).Select(i => $"dalvovik-{m.Key}-{i:D3}"),
                    objs.Select(o => o.GetProperty("MapObjectId").GetString()));
                Assert.Equal(m.Spawns.Length, objs.Count(o => o.GetProperty("$type").GetString().StartsWith("MapsExt.MapObjects.SpawnData")));
                Assert.True(new FileInfo(Path.Combine(Root, "LevelImages", "MapsExtended_" + m.Id + ".png")).Length > 0);
            }
            Assert.Empty(WriteInFreshGame(false, out _));
            Assert.Equal(4, WriteInFreshGame(true, out _).Length);
        }

        [Fact]
        public void MapRoundHasItsArtAndItsPadLaunchesAPlayerStandingOnIt()
        {
            Assert.True(Host.PlaceMap("cape_canaveral"));
            Host.BattleStart();
            Assert.Contains(Host.Log, l => l.Contains("[MAPS] art on 'Cape Canaveral'"));
            Assert.Equal(18, Host.Objects().Count(g => g.name == "dalvovik-art-paint" && g.GetComponent<SpriteRenderer>().sprite != null));
            me.transform.position = new Vector3(-6f, -11.2f, 0f);   // over the pad (piece 10, top -11.9)
            float top = Highest(me, 0.5f);
            Assert.True(top > -4f, "pad launch rose to " + top);
            Assert.Equal(-7.5f, foe.transform.position.y, 2);      // on its spawn ledge, no pad: stays
        }

        [Fact]
        public void ShotsCrackABreakableInStagesBreakItAndItRegrows()
        {
            var rock = Cape.Breaks.First(b => b.Piece == 8);     // hp 165; 55 a shot
            rock.Regrow = 2f;
            try
            {
                Assert.True(Host.PlaceMap("cape_canaveral"));
                Host.BattleStart();
                Stand(me, -16f); Stand(foe, -9.2f);                 // the rock (x -13.7..-11.3) between them
                var crack = GameObject.Find("dalvovik-crack-8").GetComponent<SpriteRenderer>();
                var col = Piece(8).GetComponent<Collider2D>();
                var seen = new[] { 0, 1, 2 }.Select(_ => { Fire(me); return MapKitBreaks.DebugState.Split(';')[2] + " " + (crack.enabled ? crack.sprite.name : "-"); }).ToList();
                Assert.Equal(new[] { "8:55/165:- cape_canaveral.brk2_0", "8:110/165:- cape_canaveral.brk2_1", "8:165/165:B -" }, seen);
                Assert.False(col.enabled);
                Assert.Equal(100f, foe.data.health);
                Fire(me);                                           // through the gap to the foe
                Assert.True(foe.data.health < 100f);
                Frames.Run(2.2f);
                Assert.True(col.enabled);
                Assert.Equal("8:0/165:-", MapKitBreaks.DebugState.Split(';')[2]);
            }
            finally { rock.Regrow = -1f; }
        }

        /// <summary>Points BepInEx and the game folder at a fresh folder, runs the map writer with [MAPS] Maps set, and lists what it wrote.</summary>
        static string[] WriteInFreshGame(bool on, out string dir, params string[] seed)
        {
            dir = Path.Combine(Root, "fresh-" + System.Guid.NewGuid().ToString("N"));
            string bep = Paths.BepInExRootPath, cwd = Directory.GetCurrentDirectory();
            foreach (var f in seed) { Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, f))); File.WriteAllText(Path.Combine(dir, f), "x"); }
            Directory.CreateDirectory(dir);
            try
            {
                Paths.BepInExRootPath = Path.Combine(dir, "BepInEx");
                Directory.SetCurrentDirectory(dir);
                MapKit.MapsEnabled.Value = on;
                MapKit.Init(Host.Plugin, Host.Plugin.Config, MapKit.Log, MapKit.ModName);
            }
            finally { MapKit.MapsEnabled.Value = true; Paths.BepInExRootPath = bep; Directory.SetCurrentDirectory(cwd); }
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
        }

        static GameObject Piece(int i) =>
            Object.FindObjectsOfType<MapsExt.MapObjects.MapObjectInstance>().First(o => o.MapObjectId == $"dalvovik-cape_canaveral-{i:D3}").gameObject;

        /// <summary>Drops a player onto the floor at x and lets it land.</summary>
        static void Stand(Player p, float x)
        {
            p.transform.position = new Vector3(x, -11.8f, 0f);
            Frames.Run(0.3f);
        }

        /// <summary>A full gun, one shot to the right, and 0.3 s.</summary>
        static void Fire(Player p)
        {
            p.data.weaponHandler.gun.GetComponentInChildren<GunAmmo>().ReloadAmmo();
            p.data.input.holdAim = Vector3.right;
            Host.Shoot(p);
            Frames.Run(0.3f);
        }

        static float Highest(Player p, float seconds)
        {
            float top = p.transform.position.y;
            for (int i = 0; i < Mathf.RoundToInt(seconds / Frames.FrameTime); i++) { Frames.Step(); top = Mathf.Max(top, p.transform.position.y); }
            return top;
        }
    }
}
