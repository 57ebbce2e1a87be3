using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using MapsExt;
using Sirenix.Serialization;
using UnityEngine.SceneManagement;
using StandverseCards;
using StandverseCards.Maps;
using UnboundLib.GameModes;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>The host's part: loads the plug-in as BepInEx would, makes players and plays input
    /// as the game does. The example and the tests both go through it.</summary>
    public static class Host
    {
        public static Plugin Plugin;
        public static readonly List<string> Log = new List<string>();

        /// <summary>Loads the plug-in once, in the game folder <paramref name="root"/>: BepInEx folders, MapsExtended
        /// listed as loaded, a kept GameObject with the plug-in added (Awake), one frame (Start).</summary>
        public static Plugin Load(string root)
        {
            if (Plugin != null) return Plugin;
            // The game runs in its own folder: the plug-in's relative paths (LevelImages) land there.
            Directory.CreateDirectory(root);
            Directory.SetCurrentDirectory(root);
            Paths.BepInExRootPath = Path.Combine(root, "BepInEx");
            Directory.CreateDirectory(Paths.ConfigPath);
            Directory.CreateDirectory(Paths.PluginPath);
            Chainloader.PluginInfos[MapKit.MapsExtendedGuid] = new PluginInfo { Metadata = new BepInPlugin(MapKit.MapsExtendedGuid, "MapsExtended", "1.0.0") };
            BepInEx.Logging.Logger.LogEvent += (s, e) => Log.Add(e.ToString());
            var go = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(go);
            Plugin = go.AddComponent<Plugin>();
            Frames.Step();
            return Plugin;
        }

        /// <summary>A clean scene with two players facing each other on the floor.</summary>
        public static Player[] NewRound()
        {
            Frames.NewScene();
            var a = PlayerAssigner.instance.CreatePlayer(0, new Vector3(-6f, 0.5f, 0f));
            var b = PlayerAssigner.instance.CreatePlayer(1, new Vector3(6f, 0.5f, 0f));
            Frames.Step();
            return new[] { a, b };
        }

        /// <summary>Loads one of the plug-in's map files as MapsExtended would, makes it the current map
        /// and puts the players on its spawn points; false for an unknown key.</summary>
        public static bool PlaceMap(string key)
        {
            var file = Path.Combine(Paths.PluginPath, "dalvovik-StandverseCards", key + ".map");
            if (!File.Exists(file)) return false;
            var data = SerializationUtility.DeserializeValue<CustomMap>(File.ReadAllBytes(file), DataFormat.JSON);
            var go = new GameObject(key);
            var map = go.AddComponent<Map>();
            MapsExtended.LoadMap(go, data);
            MapManager.instance.currentMap = new MapWrapper(map);
            map.hasEntered = true;
            var spawns = go.GetComponentsInChildren<Transform>().Where(t => t.name == "Spawn").ToList();
            var players = PlayerManager.instance.players;
            for (int i = 0; i < players.Count && spawns.Count > 0; i++)
                players[i].transform.position = spawns[i % spawns.Count].position;
            Frames.Run(0.05f);
            return true;
        }

        public static CardInfo Card(string title) =>
            CardChoice.instance.cards.FirstOrDefault(c => string.Equals(c.cardName, title, StringComparison.OrdinalIgnoreCase));

        /// <summary>Picks a card through the game's pick path; false for an unknown title.</summary>
        public static bool Pick(Player p, string title)
        {
            var card = Card(title);
            if (card == null) return false;
            card.GetComponent<ApplyCardStats>().Pick(p.playerID, true, PickerType.Player);
            Frames.Step();
            return true;
        }

        /// <summary>Draws offers for a player through CardChoice, where the plug-in's gate filters.</summary>
        public static List<string> Offers(Player p, int count) =>
            CardChoice.instance.StartPick(count, p.playerID, PickerType.Player).Select(g => g.GetComponent<CardInfo>().cardName).ToList();

        public static void Hook(string key)
        {
            Plugin.StartCoroutine(GameModeManager.TriggerHook(key));
            Frames.Step();
        }

        public static void BattleStart() => Hook(GameModeHooks.HookBattleStart);
        public static void PointEnd() => Hook(GameModeHooks.HookPointEnd);

        /// <summary>Aims a player at another.</summary>
        public static void Aim(Player p, Player at) =>
            p.data.input.holdAim = (at.transform.position - p.transform.position).normalized + new Vector3(0f, 0.05f, 0f);

        public static void Shoot(Player p) => Press(p, i => i.holdShoot = true);
        public static void Block(Player p) => Press(p, i => i.holdShield = true);
        public static void Jump(Player p) => Press(p, i => i.holdJump = true);

        /// <summary>Holds a control for one frame, then lets go.</summary>
        public static void Press(Player p, Action<GeneralInput> hold)
        {
            hold(p.data.input);
            Frames.Step();
            p.data.input.holdShoot = p.data.input.holdJump = p.data.input.holdShield = false;
        }

        public static HashSet<GameObject> Objects() =>
            new HashSet<GameObject>(Object.FindObjectsOfType<Transform>().Select(t => t.gameObject));
    }
}
