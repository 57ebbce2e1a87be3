using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

// Weapon kit: claims on a player's gun display, and the host component that draws the top claim.
// Every copy of the kit finds the one host by its type NAME and drives it through reflection, so
// only primitives and Unity types cross its API.
namespace StandverseCards.Weapons
{
    /// <summary>
    /// All hosts are driven through Invoke by method name, so a host added by another mod's copy of
    /// the kit works the same way.
    /// </summary>
    internal static class WeaponKit
    {
        internal const int Version = 1;

        internal const string HostTypeName = "DalvovikWeaponKitHost";
        internal static readonly string ModName = typeof(WeaponKit).Assembly.GetName().Name;

        // ===================== announcer =====================

        // Modes. None = nothing drawn.
        internal const int None = 0;
        internal const int Pips = 1;     // discrete segments
        internal const int Bar = 2;      // fill bar; Fill 0..1
        internal const int Ring = 3;     // cooldown ring; Ring(0..1)

        // Pip shapes
        internal const int Dot = 0;
        internal const int Cell = 1;
        internal const int Diamond = 2;
        internal const int Nail = 3;
        internal const int Drop = 4;

        // Gauge sources
        internal const int Manual = 0;
        internal const int VanillaAmmo = 1;

        internal const int MaxPips = 15;

        private static ManualLogSource log;
        internal static ManualLogSource Log => log ?? (log = BepInEx.Logging.Logger.CreateLogSource("WeaponKit " + ModName));

        private static readonly List<WeaponHud> Active = new List<WeaponHud>();
        private static readonly Dictionary<Type, MethodInfo[]> HostApi = new Dictionary<Type, MethodInfo[]>();
        private static readonly HashSet<string> Logged = new HashSet<string>();

        /// <summary>Claim the player's gun. One visual claim per <paramref name="key"/> per player (re-claiming the same key replaces it). mode is Pips/Bar/Ring/None.</summary>
        internal static WeaponHud Claim(Player p, string key, int mode, Color color, int shape = Dot, int source = Manual,
                                        UnityEngine.Object owner = null, bool takeTrigger = false, bool hideModel = false, int priority = 0)
        {
            // Every empty or null key becomes "?", so keyless claims share one slot and replace
            // each other.
            if (string.IsNullOrEmpty(key)) key = "?";
            // Releasing first is what makes a re-claim of the same key replace the old one instead
            // of stacking.
            Release(p, key);
            var hud = new WeaponHud(p, key, owner, takeTrigger);
            var s = hud.State;
            // State slots: 0 mode, 1 visible, 2 fill, 3 lit pips, 4 total pips, 5 ring, 6-9 tint,
            // 10 pulse, 11 shape, 12 source, 13 priority, 14 hide vanilla UI, 15 auto-hide, 16
            // hide model, 17 lift. Slot 14 is always set to 1, so every claim asks to hide the
            // vanilla ammo UI.
            s[WeaponKitState.Mode] = mode; s[WeaponKitState.Shown] = 1f;
            s[WeaponKitState.Shape] = shape; s[WeaponKitState.Source] = source; s[WeaponKitState.Priority] = priority; s[WeaponKitState.HideAmmo] = 1f;
            // Bar and Ring claims start with auto-hide on.
            s[WeaponKitState.AutoHide] = (mode == Bar || mode == Ring) ? 1f : 0f;
            s[WeaponKitState.HideModel] = hideModel ? 1f : 0f;
            hud.Tint(color);
            if (p != null)
            {
                // The handle is listed before the host is attached, so a taken trigger still
                // applies even if attaching throws.
                Active.Add(hud);
                try { hud.Host = AttachHost(p, key, s, owner); } catch (Exception e) { Warn($"claim:{key}", $"[WEAPON KIT] {ModName}: couldn't claim the gun for '{key}': {e.Message}"); }
                Once($"claim:{key}", $"[WEAPON KIT] {ModName}: '{key}' took the gun of player {p.playerID} (display host: "
                    + $"{HostMod(hud.Host)}, mode {mode}{(takeTrigger ? ", trigger taken" : "")}).");
            }
            return hud;
        }

        /// <summary>End every claim of <paramref name="key"/> for that player.</summary>
        internal static void Release(Player p, string key)
        {
            if (p == null || string.IsNullOrEmpty(key)) return;
            // The backwards loop lets RemoveAt run safely, and it also drops dead handles of any
            // key along the way.
            for (int i = Active.Count - 1; i >= 0; i--)
            {
                var a = Active[i];
                if (a.Player == p && a.Key == key) { a.Released = true; Active.RemoveAt(i); }
                else if (!a.Alive) Active.RemoveAt(i);
            }
            try
            {
                var host = FindHost(p.gameObject);
                // Index 1 is DalvovikRelease in the method table built by Invoke.
                if (host != null) Invoke(host, 1, key); // DalvovikRelease
            }
            catch (Exception e) { Warn($"release:{key}", $"[WEAPON KIT] {ModName}: couldn't release '{key}': {e.Message}"); }
        }

        /// <summary>End every claim of this handle (same as Release(hud.Player, hud.Key)).</summary>
        internal static void Release(WeaponHud hud) { if (hud != null) Release(hud.Player, hud.Key); }

        /// <summary>True if any claim holds the player's gun display.</summary>
        internal static bool IsClaimed(Player p)
        {
            if (p == null) return false;
            try
            {
                var host = FindHost(p.gameObject);
                // A null result, from a host without DalvovikClaimCount, counts as no claims.
                if (host != null) return ((Invoke(host, 2) as int?) ?? 0) > 0; // DalvovikClaimCount
            }
            catch { }
            return false;
        }

        /// <summary>True when the player could pull the trigger right now.</summary>
        internal static bool TriggerFree(Player p)
        {
            var d = p != null ? p.data : null;
            if (d == null || d.input == null) return false;
            return d.isPlaying && !d.dead && !d.isStunned && !d.isSilenced && !d.input.stunnedInput;
        }

        /// <summary>True if a live claim has taken the trigger of this weapon handler.</summary>
        internal static bool TakesTrigger(WeaponHandler wh)
        {
            if (wh == null || Active.Count == 0) return false;
            // Dead handles are pruned here too, since this runs on every Attack.
            for (int i = Active.Count - 1; i >= 0; i--)
            {
                var a = Active[i];
                if (!a.Alive) Active.RemoveAt(i);
                else if (a.TakeTrigger && a.Handler == wh) return true;
            }
            return false;
        }

        private static UnityEngine.Component AttachHost(Player p, string key, float[] state, UnityEngine.Object owner)
        {
            var host = FindHost(p.gameObject);
            if (host == null) host = p.gameObject.AddComponent<DalvovikWeaponKitHost>();
            // A null result, from a missing DalvovikClaim, fails the pattern and logs the warning,
            // like an explicit false.
            if (!(Invoke(host, 0, key, state, owner) is bool ok && ok))
                Warn($"api:{host.GetType().FullName}", $"[WEAPON KIT] {ModName}: the display host from {HostMod(host)} refused '{key}' (kit version mismatch?); the vanilla ammo UI stays.");
            return host;
        }

        internal static UnityEngine.Component FindHost(UnityEngine.GameObject go)
        {
            if (go == null) return null;
            foreach (var mb in go.GetComponents<MonoBehaviour>())
                if (mb != null && mb.GetType().Name == HostTypeName) return mb;
            return null;
        }

        private static string HostMod(UnityEngine.Component host) => host == null ? "none" : host.GetType().Assembly.GetName().Name;

        // Host API resolved by name and signature, so hosts from any copy of the kit can be driven.
        private static object Invoke(UnityEngine.Component host, int api, params object[] args)
        {
            var t = host.GetType();
            // Lookups are cached per host type. A method missing from that type stays null in its
            // slot.
            if (!HostApi.TryGetValue(t, out var m))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                m = new MethodInfo[] {
                    t.GetMethod("DalvovikClaim", flags, null, new[] { typeof(string), typeof(float[]), typeof(UnityEngine.Object) }, null),
                    t.GetMethod("DalvovikRelease", flags, null, new[] { typeof(string) }, null),
                    t.GetMethod("DalvovikClaimCount", flags, null, Type.EmptyTypes, null) };
                HostApi[t] = m;
            }
            return m[api] == null ? null : m[api].Invoke(host, args);
        }

        /// <summary>
        /// Once and Warn share one set; the "w:" prefix keeps warning ids apart from info ids.
        /// </summary>
        internal static void Once(string id, string line) { if (Logged.Add(id)) Log.LogInfo(line); }
        internal static void Warn(string id, string line) { if (Logged.Add("w:" + id)) Log.LogWarning(line); }
    }

    /// <summary>One drawn claim. The state array is shared with the host, so the handle can change the display at any time.</summary>
    internal sealed class WeaponHud
    {
        internal readonly Player Player;
        internal readonly string Key;
        internal readonly WeaponHandler Handler;       // resolved off the player's CharacterData (may be null)
        internal readonly bool TakeTrigger;
        internal UnityEngine.Component Host;
        /// <summary>
        /// 24 slots: the host refuses arrays of 16 or fewer and reads up to slot 17.
        /// </summary>
        internal readonly float[] State = new float[WeaponKitState.Length];
        private readonly UnityEngine.Object owner;
        private readonly bool hasOwner;
        internal bool Released;

        internal WeaponHud(Player p, string key, UnityEngine.Object owner, bool takeTrigger)
        {
            // hasOwner uses a reference check, so an owner destroyed later still counts as
            // present, and Alive then sees it gone through Unity's equality.
            Player = p; Key = key; this.owner = owner; hasOwner = (object)owner != null; TakeTrigger = takeTrigger;
            Handler = p != null && p.data != null ? p.data.weaponHandler : null;
        }

        /// <summary>Alive = not released, the player exists, and the owner (if any) still exists.</summary>
        internal bool Alive => !Released && Player != null && (!hasOwner || owner != null);

        internal WeaponHud Show(bool on) { State[WeaponKitState.Shown] = on ? 1f : 0f; return this; }
        internal WeaponHud Mode(int mode) { State[WeaponKitState.Mode] = mode; return this; }                       // Pips / Bar / Ring
        internal WeaponHud Fill(float f) { State[WeaponKitState.Fill] = Mathf.Clamp01(f); return this; }            // fill fraction 0..1
        internal WeaponHud Ring(float f) { State[WeaponKitState.Ring] = Mathf.Clamp01(f); return this; }            // cooldown ring value 0..1
        internal WeaponHud Pulse(bool on) { State[WeaponKitState.Pulse] = on ? 1f : 0f; return this; }
        internal WeaponHud AutoHide(bool on) { State[WeaponKitState.AutoHide] = on ? 1f : 0f; return this; }
        internal WeaponHud Lift(float worldUnits) { State[WeaponKitState.Lift] = Mathf.Clamp(worldUnits, 0f, 3f); return this; } // raise the display by up to 3 world units
        /// <summary>
        /// Total is floored at 0, and lit is clamped to it. For example, Pips(7, 5) shows 5 of 5.
        /// </summary>
        internal WeaponHud Pips(int lit, int total) { State[WeaponKitState.Total] = Mathf.Max(0, total); State[WeaponKitState.Lit] = Mathf.Clamp(lit, 0, Mathf.Max(0, total)); return this; }
        internal WeaponHud Tint(Color c) { State[WeaponKitState.R] = c.r; State[WeaponKitState.G] = c.g; State[WeaponKitState.B] = c.b; State[WeaponKitState.A] = c.a; return this; }
        internal void Release() => WeaponKit.Release(this);
    }

    /// <summary>Skips the vanilla attack while a live claim has taken this weapon handler's trigger.</summary>
    [HarmonyPatch(typeof(WeaponHandler), "Attack")]
    internal static class WeaponKitTriggerPatch
    {
        private static bool Prefix(WeaponHandler __instance)
        {
            // If the check throws, the vanilla attack runs.
            try { return !WeaponKit.TakesTrigger(__instance); }
            catch { }
            return true;
        }
    }
}
