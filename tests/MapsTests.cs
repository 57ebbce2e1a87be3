/*
 * Exercises the map kit end to end: the written .map files and their thumbnails, the art, jump
 * pads and breakables put on a placed map, and the writer's removal of old files. Tests place a
 * map through Host, start the battle, move the two players (me, foe) directly and advance time
 * with Frames. They then read results from positions, health, the host log and
 * MapKitBreaks.DebugState. Write points BepInEx's root path and the working directory at a
 * throwaway folder built by Fresh, and puts both back in a finally. Tests that shorten a
 * breakable's Regrow set it back to -1 in a finally because the definitions in MapKit.Maps are
 * static.
 */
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
        /// <summary>
        /// Looks the map up by key on every access, so it returns the same shared definition object
        /// that the breakable tests change and reset.
        /// </summary>
        static MapKitMap Cape => MapKit.Maps.First(m => m.Key == "cape_canaveral");

        [Fact]
        public void StartWritesBothMapsAndThumbnails_NothingWithMapsOff()
        {
            // The assertion pins both the set of maps and their order in MapKit.Maps.
            Assert.Equal(new[] { "cape_canaveral", "old_colosseum" }, MapKit.Maps.Select(m => m.Key));
            foreach (var m in MapKit.Maps)
            {
                // Each map file is named after its key inside the plug-in folder, while the
                // thumbnail below is named after the JSON Id, not the key.
                var json = JsonDocument.Parse(File.ReadAllText(Path.Combine(Paths.PluginPath, "dalvovik-StandverseCards", m.Key + ".map"))).RootElement;
                var objs = json.GetProperty("MapObjects").EnumerateArray().ToList();
                Assert.Equal(m.Id, json.GetProperty("Id").GetString());
                // Object ids are consecutive three-digit indices whose count is pieces plus ropes
                // plus spawns, so Cape Canaveral's 24 objects must read
                // dalvovik-cape_canaveral-000 through -023 in that order.
                Assert.Equal(Enumerable.Range(0, m.Pieces.Length + m.Ropes.Length + m.Spawns.Length).Select(i => $"dalvovik-{m.Key}-{i:D3}"),
                    objs.Select(o => o.GetProperty("MapObjectId").GetString()));
                // Spawn entries are recognised by the prefix of their polymorphic $type, and their
                // count must equal the map's spawn list.
                Assert.Equal(m.Spawns.Length, objs.Count(o => o.GetProperty("$type").GetString().StartsWith("MapsExt.MapObjects.SpawnData")));
                // Thumbnails sit under Root/LevelImages as MapsExtended_ plus the Id plus .png,
                // and must not be empty.
                Assert.True(new FileInfo(Path.Combine(Root, "LevelImages", "MapsExtended_" + m.Id + ".png")).Length > 0);
            }
            // With maps off, the writer leaves a fresh folder empty. With maps on it leaves four
            // files, which the writer test below shows are two maps and two thumbnails.
            Assert.Empty(Write(Fresh(), false));
            Assert.Equal(4, Write(Fresh(), true).Length);
        }

        [Fact]
        public void MapRoundHasItsArtAndItsPadLaunchesAPlayerStandingOnIt()
        {
            Assert.True(Host.PlaceMap("cape_canaveral"));
            Host.BattleStart();
            Assert.Contains(Host.Log, l => l.Contains("[MAPS] art on 'Cape Canaveral'"));
            // Only art objects that actually have a sprite assigned are counted.
            Assert.Equal(18, Host.Objects().Count(g => g.name == "dalvovik-art-paint" && g.GetComponent<SpriteRenderer>().sprite != null));
            me.transform.position = new Vector3(-6f, -11.2f, 0f);   // over the pad (piece 10, top -11.9)
            // Tracks the peak height over half a second. Starting near y -11.2, the launch must
            // carry the player above -4, a rise of more than seven units.
            float top = Highest(me, 0.5f);
            Assert.True(top > -4f, "pad launch rose to " + top);
            Assert.Equal(-7.5f, foe.transform.position.y, 2);      // on its spawn ledge, no pad: stays
        }

        [Fact]
        public void ShotsCrackABreakableInStagesBreakItAndItRegrows()
        {
            var rock = Cape.Breaks.First(b => b.Piece == 8);     // hp 165; 55 a shot
            // A 2 s regrow lets the rock come back within this test's run.
            rock.Regrow = 2f;
            try
            {
                Assert.True(Host.PlaceMap("cape_canaveral"));
                Host.BattleStart();
                Stand(me, -16f); Stand(foe, -9.2f);                 // the rock (x -13.7..-11.3) between them
                // The crack overlay is a separate object named after the piece index, and its
                // sprite changes with each damage stage.
                var crack = GameObject.Find("dalvovik-crack-8").GetComponent<SpriteRenderer>();
                var col = Piece(8).GetComponent<Collider2D>();
                // Fires three shots and after each records the third semicolon-separated
                // DebugState entry, which here is piece 8, plus the crack sprite name, or '-' when
                // the overlay is disabled.
                var seen = new[] { 0, 1, 2 }.Select(_ => { Fire(me); return MapKitBreaks.DebugState.Split(';')[2] + " " + (crack.enabled ? crack.sprite.name : "-"); }).ToList();
                // Entries read piece:damage/hp:flag. At 55 and 110 damage the crack shows stages
                // brk2_0 and brk2_1; at 165/165 the flag B marks the piece broken and the overlay
                // is hidden.
                Assert.Equal(new[] { "8:55/165:- cape_canaveral.brk2_0", "8:110/165:- cape_canaveral.brk2_1", "8:165/165:B -" }, seen);
                // A broken piece has its collider off, which is what lets the next shot pass
                // through.
                Assert.False(col.enabled);
                // The rock absorbed all three shots, so the foe standing behind it is still at
                // full health.
                Assert.Equal(100f, foe.data.health);
                Fire(me);                                           // through the gap to the foe
                Assert.True(foe.data.health < 100f);
                // 2.2 s covers the 2 s regrow, after which the collider is back and the damage
                // count is back to 0.
                Frames.Run(2.2f);
                Assert.True(col.enabled);
                Assert.Equal("8:0/165:-", MapKitBreaks.DebugState.Split(';')[2]);
            }
            finally { rock.Regrow = -1f; }
        }

        [Fact]
        public void WriterDeletesOnlyRetiredFilesAndKeepsUnchangedMaps()
        {
            // Relative paths inside a fresh game folder: map files under the plug-in folder,
            // thumbnails under LevelImages.
            const string maps = "BepInEx/plugins/dalvovik-StandverseCards/", thumbs = "LevelImages/MapsExtended_";
            // Seeds a stale own map, a .retired file, a map named mine.map, an older own thumbnail
            // for cape_canaveral and two iron_rain thumbnails, one with this mod's prefix and one
            // with another; each file holds a single x.
            var dir = Fresh(maps + "iron_rain.map", maps + "basement.map.retired", maps + "mine.map",
                thumbs + "dalvovik.sv.iron_rain.v2.png", thumbs + "dalvovik.sv.cape_canaveral.v1.png", thumbs + "other.sv.iron_rain.v2.png");
            // Write returns an ordinal-sorted list. Both current maps and their thumbnails are
            // present, and mine.map, the v1 cape thumbnail and the other prefix's thumbnail are
            // kept, while iron_rain.map, basement.map.retired and the own iron_rain thumbnail are
            // gone.
            Assert.Equal(new[] { maps + "cape_canaveral.map", maps + "mine.map", maps + "old_colosseum.map",
                thumbs + "dalvovik.sv.cape_canaveral.v1.png", thumbs + "dalvovik.sv.cape_canaveral.v3.png",
                thumbs + "dalvovik.sv.old_colosseum.v7.png", thumbs + "other.sv.iron_rain.v2.png" }, Write(dir, true));
            // The log names both removed retired maps for this mod, iron_rain and basement.
            Assert.Contains("[MAPS] deleted 2 retired map file(s) for StandverseCards: iron_rain, basement", string.Join("\n", Host.Log));
            // A second run over the same folder must rewrite neither map, since nothing has
            // changed since the first run.
            Write(dir, true);
            // The 'wrote 0 of 2' line must also name this folder, which ties it to this run.
            Assert.Contains(Host.Log, l => l.Contains("[MAPS] wrote 0 of 2 maps") && l.Contains(dir));
        }

        [Fact]
        public void MapWhoseObjectsDontLineUpGetsNoArtPadsOrBreakables()
        {
            var folder = Path.Combine(Paths.PluginPath, "dalvovik-StandverseCards");
            var json = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "cape_canaveral.map")));
            // Drops one entry, so the copy has 23 objects instead of 24 while keeping everything
            // else, including the map's display name.
            json["MapObjects"].AsArray().RemoveAt(23);
            File.WriteAllText(Path.Combine(folder, "cape_short.map"), json.ToJsonString());
            // The copy is deleted even if placing fails, so it is not left in the plug-in folder.
            try { Assert.True(Host.PlaceMap("cape_short")); }
            finally { File.Delete(Path.Combine(folder, "cape_short.map")); }
            // No dalvovik-map objects may exist apart from the kit's own driver object.
            Assert.DoesNotContain(Host.Objects(), g => g.name.StartsWith("dalvovik-map") && g.name != "dalvovik-mapkit-StandverseCards");
            // Each of the three features checks the object count on its own and logs its own
            // refusal.
            foreach (var what in new[] { "art expects 24; not dressed", "the jump pads expect 24; pads off", "the breakables expect 24; breakables off" })
                Assert.Contains(Host.Log, l => l.Contains("'Cape Canaveral': map has 23 objects, " + what));
        }

        [Fact]
        public void AimedPadOnASlopeThrowsAlongItsAimLocksSteeringAndGivesJumpsBackAfterTheRise()
        {
            Assert.True(Host.PlaceMap("old_colosseum"));
            me.transform.position = new Vector3(-10.78f, -5.5f, 0f);  // over pad piece 1, tilted -25 degrees, aimed (338, 123)
            float x = me.transform.position.x;
            // Steps up to 30 frames and stops at the first frame that moves the player more than 4
            // units along x, since x is refreshed to the position before each step.
            for (int i = 0; i < 30 && me.transform.position.x - x < 4f; i++) { x = me.transform.position.x; Frames.Step(); }
            Assert.True(me.transform.position.x - x > 4f, "not thrown sideways");
            // The launch leaves the player with no jumps.
            Assert.Equal(0, me.data.currentJumps);
            // Holds left against the throw to see whether steering is accepted.
            me.data.input.holdDirection = new Vector3(-1f, 0f, 0f);
            Frames.Step();
            Assert.Equal(Vector3.zero, me.data.input.direction);     // locked for 0.28 s
            // 0.3 s passes the 0.28 s lock, so the input direction follows the held direction
            // again.
            Frames.Run(0.3f);
            Assert.Equal(me.data.input.holdDirection, me.data.input.direction);
            Assert.Equal(0, me.data.currentJumps);                    // still rising, in the air
            // After another second the player is still airborne yet has its jumps back, so their
            // return follows the end of the rise rather than landing.
            Frames.Run(1f);
            Assert.False(me.data.isGrounded);
            Assert.Equal(me.data.jumps, me.data.currentJumps);       // the rise is over (1.2 s)
        }

        [Fact]
        public void BreakablesCountOnlyRealHitsOnTheEnteredMapAndRegrowOnlyWhenClear()
        {
            var deck = Cape.Breaks.First(b => b.Piece == 2);     // the centre deck over the pit, hp 165
            // A 1 s regrow keeps the regrow checks below short.
            deck.Regrow = 1f;
            try
            {
                Assert.True(Host.PlaceMap("cape_canaveral"));
                // Drops the foe just above the deck and lets it settle.
                foe.transform.position = new Vector3(1f, -11.5f, 0f);
                Frames.Run(0.3f);
                Assert.Equal(-12f, foe.transform.position.y, 2);       // stands on the deck
                var piece = Piece(2);
                var hit = piece.GetComponent<Damagable>();
                // Takes the art sprite nearest the piece as its paint, so the test can watch it
                // hide and come back with the piece.
                var paint = Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.name == "dalvovik-art-paint")
                    .OrderBy(r => Vector2.Distance(r.transform.position, piece.transform.position)).First();
                // Damage taken while the map is not marked entered must not count.
                Object.FindObjectOfType<Map>().hasEntered = false;
                hit.CallTakeDamage(new Vector2(50f, 0f), piece.transform.position);
                Object.FindObjectOfType<Map>().hasEntered = true;
                // A zero vector and a NaN vector are not real hits either, so after these three
                // calls the damage is still 0.
                hit.CallTakeDamage(Vector2.zero, piece.transform.position);
                hit.CallTakeDamage(new Vector2(float.NaN, 0f), piece.transform.position);
                Assert.Equal("2:0/165:-", MapKitBreaks.DebugState.Split(';')[0]);
                // A single 200-damage hit exceeds the 165 hp; the count is shown as 200/165 rather
                // than capped.
                hit.CallTakeDamage(new Vector2(0f, -200f), piece.transform.position);
                Frames.Run(0.5f);
                Assert.Equal("2:200/165:B", MapKitBreaks.DebugState.Split(';')[0]);
                Assert.False(paint.enabled);                            // the paint goes with the piece
                Assert.Equal(-13.9f, foe.transform.position.y, 1);     // fell into the pit
                // The 1 s regrow has passed, but the foe still fills the piece's space, so the
                // collider stays off.
                Frames.Run(1f);
                Assert.False(piece.GetComponent<Collider2D>().enabled); // the foe is inside: no regrow
                // Moving the foe away clears the space, and within 0.1 s the collider and the
                // paint are both back.
                foe.transform.position = new Vector3(8f, -11.5f, 0f);
                Frames.Run(0.1f);
                Assert.True(piece.GetComponent<Collider2D>().enabled);
                Assert.True(paint.enabled);
            }
            finally { deck.Regrow = -1f; }
        }

        /// <summary>A fresh game folder holding the given files.</summary>
        static string Fresh(params string[] files)
        {
            // A GUID name gives each call its own folder under Root.
            var dir = Path.Combine(Root, "fresh-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Creates each file's parent folders first, then writes a single x into it.
            foreach (var f in files) { Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, f))); File.WriteAllText(Path.Combine(dir, f), "x"); }
            return dir;
        }

        /// <summary>Runs the map writer (MapKit.Init) with BepInEx and the game folder in dir and [MAPS] Maps set; the files there after.</summary>
        static string[] Write(string dir, bool on)
        {
            // Saves the BepInEx root and working directory so the finally can put them back.
            string bep = Paths.BepInExRootPath, cwd = Directory.GetCurrentDirectory();
            try
            {
                // The writer resolves the plug-in folder from this root and the LevelImages
                // thumbnails from the current directory, so both end up inside dir.
                Paths.BepInExRootPath = Path.Combine(dir, "BepInEx");
                Directory.SetCurrentDirectory(dir);
                MapKit.MapsEnabled.Value = on;
                // Runs the writer with the shared plug-in's config, log and mod name.
                MapKit.Init(Host.Plugin, Host.Plugin.Config, MapKit.Log, MapKit.ModName);
            }
            finally { MapKit.MapsEnabled.Value = true; Paths.BepInExRootPath = bep; Directory.SetCurrentDirectory(cwd); }
            // Lists every file under dir as a relative path, sorted ordinally, so assertions
            // compare against a stable order.
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(dir, f)).OrderBy(f => f, System.StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Finds a Cape Canaveral piece by its zero-padded id; for example, 8 gives
        /// dalvovik-cape_canaveral-008.
        /// </summary>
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
            Reload(p);
            p.data.input.holdAim = Vector3.right;
            Host.Shoot(p);
            Frames.Run(0.3f);
        }

        static float Highest(Player p, float seconds)
        {
            float top = p.transform.position.y;
            // Turns the duration into a frame count using Frames.FrameTime and keeps the highest y
            // seen. For example, 0.5 s at a 0.02 s frame time would be 25 steps.
            for (int i = 0; i < Mathf.RoundToInt(seconds / Frames.FrameTime); i++) { Frames.Step(); top = Mathf.Max(top, p.transform.position.y); }
            return top;
        }
    }
}
