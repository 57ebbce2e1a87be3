/*
 * Drives one scripted run of the plug-in from the command line. It reads card titles for two
 * players, plus an optional map and menu, and loads the plug-in through Host into a throwaway
 * folder under the temp path. It prints the loaded cards and the chosen menu, then picks the
 * cards, starts a battle, plays a fixed round of input and ends the point. Say follows each step
 * and prints what changed since its previous call, using the object snapshot in seen, so each
 * printed diff covers the steps since the Say before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// dotnet run --project example -- "&lt;card&gt;" ... [--vs "&lt;card&gt;" ...] [--map &lt;key&gt;] [--menu "&lt;name&gt;"]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The scene's objects at the last snapshot; Say compares the current scene against it and
        /// then replaces it, so each report covers only what happened since the one before.
        /// </summary>
        static HashSet<GameObject> seen = new HashSet<GameObject>();

        public static int Main(string[] args)
        {
            var mine = new List<string>();
            var theirs = new List<string>();
            string map = null, menu = null;
            var side = mine;
            // Titles before --vs go to player 0 and those after it to player 1, while --map and
            // --menu take the next argument: A B --vs C --map arena gives mine [A, B], theirs [C]
            // and map arena. A --map or --menu with nothing after it is kept as a card title.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--vs") side = theirs;
                else if (args[i] == "--map" && i + 1 < args.Length) map = args[++i];
                else if (args[i] == "--menu" && i + 1 < args.Length) menu = args[++i];
                else side.Add(args[i]);
            }

            // The process id keeps this folder apart from other runs at the same time; Host.Load
            // makes it the working directory.
            var root = Path.Combine(Path.GetTempPath(), "standverse-example-" + Environment.ProcessId);
            Host.Load(root);
            var cfg = Host.Plugin.Config;
            Say($"plug-in loaded; config: {cfg.ConfigFilePath} ({cfg.Keys.Count} settings, version {cfg[new ConfigDefinition("Meta", "ConfigVersion")].BoxedValue})");
            foreach (var g in CardChoice.instance.cards.GroupBy(c => c.GetComponent<CustomCard>().GetModName()))
                Console.WriteLine($"  {g.Key} ({g.Count()}): {string.Join(", ", g.Select(c => c.cardName))}");
            Console.WriteLine($"  {CardChoice.instance.cards.Length} cards in all");

            if (menu != null)
            {
                var m = Unbound.FindMenu(menu);
                if (m == null) Console.WriteLine($"no menu '{menu}'; menus: {string.Join(", ", Unbound.Menus.Select(x => x.Name))}");
                else
                {
                    m.Open();
                    Console.WriteLine($"menu '{m.Name}':");
                    foreach (var c in m.Controls) Console.WriteLine("  " + c);
                }
            }

            var players = Host.NewRound();
            if (map != null) Say(Host.PlaceMap(map) ? "map placed: " + map : "unknown map: " + map);
            // Takes a fresh baseline after the new scene and the optional map, so the first pick's
            // report lists only what picking spawned and not the players and scene objects;
            // without a map, no Say has run since NewRound.
            seen = Host.Objects();
            PickAll(players[0], mine);
            PickAll(players[1], theirs);
            foreach (var p in players)
                Console.WriteLine($"offers for player {p.playerID}: {string.Join(", ", Host.Offers(p, 5))}");

            Host.BattleStart();
            Say("battle start");
            Round(players[0], players[1]);
            Host.PointEnd();
            Say("point end");
            // Steps out of the folder before deleting it, since Load made it the working
            // directory.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(root, true);
            return 0;
        }

        static void PickAll(Player p, List<string> titles)
        {
            foreach (var t in titles)
                Say(Host.Pick(p, t) ? $"player {p.playerID} picked '{t}'" : $"unknown card '{t}': skipped");
        }

        /// <summary>One short fixed round of input for both players.</summary>
        static void Round(Player a, Player b)
        {
            a.data.input.holdDirection = Vector3.right;
            // Walks player 0 right until the gap is 4.5 units or less, or two game seconds pass;
            // from the start positions at x -6 and 6, the gap begins at 12.
            for (float end = Time.time + 2f; Time.time < end && b.transform.position.x - a.transform.position.x > 4.5f;) Frames.Step();
            a.data.input.holdDirection = Vector3.zero;
            Frames.Run(0.3f); Say("player 0 walks up to player 1");
            Host.Aim(a, b); Host.Aim(b, a);
            Host.Shoot(a); Frames.Run(0.5f); Say("player 0 shoots at player 1");
            Host.Shoot(b); Frames.Run(0.5f); Say("player 1 shoots at player 0");
            Host.Shoot(a); Frames.Run(0.05f); Host.Block(b); Frames.Run(0.5f); Say("player 0 shoots, player 1 blocks");
            Host.Block(a); Frames.Run(0.1f); Host.Block(a); Frames.Run(0.5f); Say("player 0 double-taps block");
            Host.Jump(a); Frames.Run(0.2f); Host.Jump(a); Frames.Run(0.8f); Say("player 0 jumps, then jumps in the air");
            // Aims player 1 down and slightly left, so the next two shots go into the floor and
            // not at player 0.
            b.data.input.holdAim = new Vector3(-0.3f, -1f, 0f);
            for (int i = 0; i < 2; i++) { Host.Shoot(b); Frames.Run(0.35f); }
            Say("player 1 empties the gun into the floor");
            // Reloads by calling the gun's ammo component directly, not through input.
            b.data.weaponHandler.gun.GetComponentInChildren<GunAmmo>().ReloadAmmo();
            Frames.Run(2f); Say("player 1 reloads");
            // One Press sets shoot and shield for the same frame, and Press clears both
            // afterwards.
            Host.Aim(b, a); Host.Block(a); Host.Press(b, i => i.holdShoot = i.holdShield = true); Frames.Run(0.5f);
            Say("player 1 fires and blocks at once, player 0 blocks");
            for (int i = 0; i < 2; i++) { Host.Aim(a, b); Host.Shoot(a); Frames.Run(0.4f); }
            Say("player 0 fires twice more");
            Frames.Run(3f); Say("idle 3 s");
        }

        /// <summary>Prints an action and what followed (the plug-in's log prints as it comes): objects spawned and removed,
        /// both players' health and position.</summary>
        static void Say(string what)
        {
            Console.WriteLine($"[{Time.time:0.00}s] {what}");
            // Spawned and removed are set differences by object identity between this snapshot and
            // seen, printed by name.
            var now = Host.Objects();
            var spawned = now.Where(g => !seen.Contains(g)).Select(g => g.name).ToList();
            var removed = seen.Where(g => !now.Contains(g)).Select(g => g.name).ToList();
            if (spawned.Count > 0) Console.WriteLine("    spawned: " + Names(spawned));
            if (removed.Count > 0) Console.WriteLine("    removed: " + Names(removed));
            seen = now;
            foreach (var p in PlayerManager.instance.players)
                Console.WriteLine($"    player {p.playerID}: health {p.data.health:0.#}/{p.data.maxHealth:0.#}{(p.data.dead ? " DEAD" : "")} at {p.transform.position}");
        }

        /// <summary>
        /// Collapses repeated names into a count and keeps first-appearance order: [SV_Fx, SV_Fx,
        /// Bullet] prints "SV_Fx x2, Bullet".
        /// </summary>
        static string Names(List<string> names) =>
            string.Join(", ", names.GroupBy(n => n).Select(g => g.Count() > 1 ? $"{g.Key} x{g.Count()}" : g.Key));
    }
}
