/*
 * Holds the Steel Ball Run settings and two kinds of per-player state shared by the section's
 * spells. SbSbrCfg.Bind creates the config entries in one pass, and the static fields stay null
 * until it has run, so their .Value can only be read afterwards. SbSbrGuard stores, per player ID,
 * the Time.time at which the untouchable and void states end, and answers queries by comparing
 * that time with the current one. SbHiddenBody is added to a player to switch off their visible
 * renderers and canvases, and it switches those same ones back on when it is destroyed.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using UnityEngine.UI;
using StandverseCards.Core;

namespace StandverseCards.Sections.SteelBallRun
{
    internal static class SbSbrCfg
    {
        /// <summary>
        /// Every section name starts with this prefix, e.g. "STEEL BALL RUN - Tusk Act 3".
        /// </summary>
        const string S = "STEEL BALL RUN - ";
        internal static ConfigEntry<float> T3VoidSeconds, T3SlideSpeed, T3RideSpeed,
            T3VolleyShare, T3KnockUp, T3BurstRadius;
        internal static ConfigEntry<int> T3VolleyNails;
        internal static ConfigEntry<float> OlRange, OlDamage, OlReelSeconds, OlReelSpeed,
            OlZipSpeed, OlCooldown;
        internal static ConfigEntry<int> IwSounds, IwMax;
        internal static ConfigEntry<float> IwLife, IwCut, IwBurn, IwBurnTick, IwBoom, IwKnock, IwCooldown;
        internal static ConfigEntry<int> WdHooks;
        internal static ConfigEntry<float> WdDamage, WdHaul, WdFall, WdSpread, WdRange, WdCooldown;
        internal static ConfigEntry<int> TbShards;
        internal static ConfigEntry<float> TbMagnet, TbTurn, TbShard, TbRange, TbCooldown;
        internal static ConfigEntry<int> RhEvery, RhMax;
        internal static ConfigEntry<float> RhDamage, RhKnock, RhFuseMove, RhFuseSeconds, RhMineRadius, RhMineLife;
        internal static ConfigEntry<float> ScAppear, ScPerPart, ScHeal, ScDistance;
        internal static ConfigEntry<int> ScFullParts, ScLtParts;
        internal static ConfigEntry<bool> ScStandBoosts, ScLoveTrain;

        /// <summary>
        /// BepInEx keys each entry by section and key, so renaming either one reads a different
        /// stored setting, which starts from the default given here. The last argument is the
        /// description shown to players, and several descriptions name the keys they depend on,
        /// such as BurnTickDamage and FullBoostParts.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            T3VoidSeconds = c.Bind(S + "Tusk Act 3", "SpinVoidSeconds", 2f, "Block: you shoot yourself and become a spin hole for this long, then burst out (block again to burst out sooner).");
            T3SlideSpeed = c.Bind(S + "Tusk Act 3", "SlideSpeed", 11f, "Speed of the spin hole you steer yourself (times your movement speed); it passes through terrain.");
            T3RideSpeed = c.Bind(S + "Tusk Act 3", "RideSpeed", 16f, "The first nail you fire in the form becomes a chasing spin hole this fast, and you ride it.");
            T3VolleyNails = c.Bind(S + "Tusk Act 3", "BurstNails", 3, "Burst-out: your gun fires this many nails point-blank at the nearest foe.");
            T3VolleyShare = c.Bind(S + "Tusk Act 3", "BurstNailDamage", 0.35f, "Share of a normal nail's damage each burst-out nail deals.");
            T3KnockUp = c.Bind(S + "Tusk Act 3", "BurstKnockUp", 14f, "Burst-out: foes next to you are spun up into the air this fast (a block stops it).");
            T3BurstRadius = c.Bind(S + "Tusk Act 3", "BurstRadius", 3.5f, "Burst-out: reach of the spin knock-up.");

            OlRange = c.Bind(S + "Oh Lonesome Me", "Range", 18f, "How far the lasso flies along your aim.");
            OlDamage = c.Bind(S + "Oh Lonesome Me", "LassoDamage", 14f, "Damage when the lasso catches a foe, times your gun damage multiplier (blockable).");
            OlReelSeconds = c.Bind(S + "Oh Lonesome Me", "ReelSeconds", 0.7f, "How long a lassoed foe is reeled toward you (their block shakes it off).");
            OlReelSpeed = c.Bind(S + "Oh Lonesome Me", "ReelSpeed", 18f, "How fast a lassoed foe is reeled in.");
            OlZipSpeed = c.Bind(S + "Oh Lonesome Me", "ZipSpeed", 34f, "Lasso a wall: you split along the rope and zip to it this fast (bullets pass through the gaps).");
            OlCooldown = c.Bind(S + "Oh Lonesome Me", "Cooldown", 4f, "Seconds between lassos (a miss only costs 1 s).");

            IwSounds = c.Bind(S + "In a Silent Way", "Sounds", 3, "Block: this many sounds turn solid and fly out (cut, burn, boom in turn).");
            IwMax = c.Bind(S + "In a Silent Way", "MaxSounds", 6, "Sounds that can hang around at once (the oldest fades).");
            IwLife = c.Bind(S + "In a Silent Way", "SoundSeconds", 5f, "How long a solid sound stays where it stuck.");
            IwCut = c.Bind(S + "In a Silent Way", "CutDamage", 16f, "A foe touching the cut sound, times your gun damage multiplier (blockable), plus a slow.");
            IwBurn = c.Bind(S + "In a Silent Way", "BurnDamage", 6f, "A foe touching the burn sound: this now, then 3 burn ticks (BurnTickDamage).");
            IwBurnTick = c.Bind(S + "In a Silent Way", "BurnTickDamage", 4f, "Damage of each of the 3 burn ticks, half a second apart.");
            IwBoom = c.Bind(S + "In a Silent Way", "BoomDamage", 14f, "A foe touching the boom sound, times your gun damage multiplier (blockable).");
            IwKnock = c.Bind(S + "In a Silent Way", "BoomKnockback", 14f, "Knockback of the boom sound.");
            IwCooldown = c.Bind(S + "In a Silent Way", "Cooldown", 3.5f, "Seconds between blocks that throw sounds.");

            WdHooks = c.Bind(S + "Wired", "Hooks", 3, "Block: this many hooks drop from the sky over the nearest foe.");
            WdDamage = c.Bind(S + "Wired", "HookDamage", 12f, "Damage of a hook that catches a foe, times your gun damage multiplier (blockable).");
            WdHaul = c.Bind(S + "Wired", "HaulSpeed", 20f, "A caught foe is hauled up this fast (less near the top of the map).");
            WdFall = c.Bind(S + "Wired", "FallSpeed", 32f, "How fast the hooks drop.");
            WdSpread = c.Bind(S + "Wired", "Spread", 1.6f, "Spacing of the hooks around the foe.");
            WdRange = c.Bind(S + "Wired", "Range", 30f, "Max distance to the foe.");
            WdCooldown = c.Bind(S + "Wired", "Cooldown", 4f, "Seconds between hook drops.");

            TbMagnet = c.Bind(S + "Tomb of the Boom", "MagnetizeSeconds", 3f, "Your bullet hits magnetize the foe this long: your bullets curve into them.");
            TbTurn = c.Bind(S + "Tomb of the Boom", "BulletTurn", 220f, "Degrees per second your bullets turn toward a foe you magnetized.");
            TbShards = c.Bind(S + "Tomb of the Boom", "Shards", 4, "Block: this many iron shards fly at every foe you magnetized.");
            TbShard = c.Bind(S + "Tomb of the Boom", "ShardDamage", 7f, "Damage per iron shard, times your gun damage multiplier (blockable).");
            TbRange = c.Bind(S + "Tomb of the Boom", "Range", 25f, "Reach of the iron shards (with nobody magnetized, block magnetizes the nearest foe within half of it).");
            TbCooldown = c.Bind(S + "Tomb of the Boom", "Cooldown", 4f, "Seconds between iron shard blocks.");

            RhEvery = c.Bind(S + "Listen to My Rhythm", "EveryNthBullet", 3, "Every Nth bullet that lands sticks a pin bomb: on a foe, or on the ground as a mine.");
            RhMax = c.Bind(S + "Listen to My Rhythm", "MaxPins", 4, "Pin bombs you can have out at once.");
            RhDamage = c.Bind(S + "Listen to My Rhythm", "BoomDamage", 22f, "Damage of a pin bomb, times your gun damage multiplier (blockable).");
            RhKnock = c.Bind(S + "Listen to My Rhythm", "BoomKnockback", 12f, "Knockback of a pin bomb.");
            RhFuseMove = c.Bind(S + "Listen to My Rhythm", "PinPullDistance", 4f, "A pinned foe pulls the pin after moving this far.");
            RhFuseSeconds = c.Bind(S + "Listen to My Rhythm", "PinFuseSeconds", 3f, "A pin on a foe goes off after this long anyway.");
            RhMineRadius = c.Bind(S + "Listen to My Rhythm", "MineRadius", 1.6f, "A pin stuck in the ground goes off when a foe comes this close.");
            RhMineLife = c.Bind(S + "Listen to My Rhythm", "MineSeconds", 6f, "How long a pin stuck in the ground waits.");

            ScAppear = c.Bind(S + "Saints Corpse", "AppearAfter", 2.5f, "Seconds into each point before a corpse part appears near you (each of the 9 parts exists once: none appears while all 9 are held).");
            ScPerPart = c.Bind(S + "Saints Corpse", "DamagePerPart", 0.05f, "Whoever holds corpse parts (grabbed parts are kept for the whole game): bullet damage up by this share per part held (all 9 at most).");
            ScHeal = c.Bind(S + "Saints Corpse", "Heal", 30f, "Health a grab restores.");
            ScDistance = c.Bind(S + "Saints Corpse", "Distance", 9f, "How far from you (toward the middle of the map) the part appears.");
            ScStandBoosts = c.Bind(S + "Saints Corpse", "Part7StandBoosts", true, "Holding parts awakens a STEEL BALL RUN Stand further (Tusk one Act higher, Diego's stop longer...): on with 1 part, full strength at FullBoostParts.");
            ScFullParts = c.Bind(S + "Saints Corpse", "FullBoostParts", 3, "Parts held for the full Part 7 Stand boost (fewer parts give a share of it).");
            ScLoveTrain = c.Bind(S + "Saints Corpse", "HolyCorpseGivesD4CLoveTrain", true, "A D4C user holding LoveTrainParts or more parts has D4C Love Train (block = Love Train, between trains block = D4C's flag and hop).");
            ScLtParts = c.Bind(S + "Saints Corpse", "LoveTrainParts", 3, "Parts a D4C user must hold for the Holy Corpse's D4C Love Train (it ends if they fall under it).");
        }
    }

    //  timed states per player: untouchable, and the void (which is untouchable too)
    internal static class SbSbrGuard
    {
        /// <summary>
        /// Maps a player ID to the Time.time at which their untouchable state ends; expired entries
        /// stay in the map until End or ClearAll removes them.
        /// </summary>
        static readonly Dictionary<int, float> Untouch = new Dictionary<int, float>();
        static readonly Dictionary<int, float> Void = new Dictionary<int, float>();

        /// <summary>
        /// Expired void entries are never pruned, so this counts players put in the void since
        /// their last End or ClearAll, not only the players still inside it.
        /// </summary>
        internal static int VoidCount { get { return Void.Count; } }

        /// <summary>
        /// Overwrites any earlier expiry, so a shorter call can cut a longer state short. For
        /// example, if a player is untouchable until 10 and this is called at 5 with 1 second, the
        /// state now ends at 6.
        /// </summary>
        internal static void SetUntouchable(int playerID, float seconds)
        {
            Untouch[playerID] = Time.time + Mathf.Max(0f, seconds);
        }

        internal static void SetVoid(int playerID, float seconds)
        {
            // Void and untouchable get the same end time, so a void is always untouchable for its
            // full length. A negative length clamps to the current time, which the strict check in
            // InVoid already treats as over.
            Void[playerID] = Time.time + Mathf.Max(0f, seconds);
            SetUntouchable(playerID, seconds);
        }

        internal static void End(int playerID)
        {
            // Removing both entries means ending a void also ends any untouchable state, even one
            // set separately to last longer.
            Untouch.Remove(playerID);
            Void.Remove(playerID);
        }

        internal static bool Untouchable(Player p)
        {
            // The empty-map check skips the lookup in the common case where nobody is guarded.
            if (p == null || Untouch.Count == 0) { return false; }
            // The comparison is strict, so at the exact end time the player is already touchable
            // again.
            float until; return Untouch.TryGetValue(p.playerID, out until) && Time.time < until;
        }

        internal static bool InVoid(Player p)
        {
            if (p == null || Void.Count == 0) { return false; }
            float until; return Void.TryGetValue(p.playerID, out until) && Time.time < until;
        }

        internal static void ClearAll() { Untouch.Clear(); Void.Clear(); }
    }

    //  hides a player's body and gun (mod visuals stay), and shows them again when removed
    public class SbHiddenBody : MonoBehaviour
    {
        /// <summary>
        /// Every live instance registers here in Awake and leaves in OnDestroy, which lets ClearAll
        /// reach hidden bodies on any player.
        /// </summary>
        static readonly List<SbHiddenBody> All = new List<SbHiddenBody>();

        /// <summary>
        /// Hide sets this after AddComponent returns, so it is still null during Awake; Apply must
        /// run only after it is set.
        /// </summary>
        Player player;
        /// <summary>
        /// Holds only the renderers this component turned off, so restoring never turns on one that
        /// was already off before hiding.
        /// </summary>
        readonly List<Renderer> renderers = new List<Renderer>();
        readonly List<Canvas> canvases = new List<Canvas>();

        internal static void Hide(Player p)
        {
            // A player gets at most one hider. A second Hide does nothing, so renderers that
            // become visible later are not collected.
            if (p == null || p.GetComponent<SbHiddenBody>() != null) { return; }
            SbHiddenBody hidden = p.gameObject.AddComponent<SbHiddenBody>();
            hidden.player = p;
            hidden.Apply();
        }

        internal static void Show(Player p)
        {
            SbHiddenBody hidden = p != null ? p.GetComponent<SbHiddenBody>() : null;
            // Unity destroys components at the end of the frame, so the body reappears then,
            // through OnDestroy.
            if (hidden != null) { Destroy(hidden); }
        }

        internal static void ClearAll()
        {
            // The loop runs over a copy, and All is cleared straight away. The deferred OnDestroy
            // calls then find nothing left to remove, but they still restore their renderers.
            foreach (SbHiddenBody hidden in All.ToArray())
            {
                if (hidden != null) { Destroy(hidden); }
            }
            All.Clear();
        }

        void Awake()
        {
            All.Add(this);
        }

        void Apply()
        {
            // The gun's renderers are collected as well. The Contains checks in Collect stop a
            // renderer from being listed twice when the gun sits under the player's transform.
            Gun gun = SbAim.GunOf(player);
            Collect(transform);
            if (gun != null) { Collect(gun.transform); }
        }

        void Collect(Transform root)
        {
            // Passing true also collects renderers on inactive children, so parts that are
            // switched on later start out hidden.
            foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
            {
                // Renderers that are already off and mod visuals are skipped, so the player's own
                // visuals stay on and the restore step cannot turn on something that was meant to
                // stay off.
                if (r == null || !r.enabled || BodyVisibility.IsModVisual(r) || renderers.Contains(r)) { continue; }
                r.enabled = false;
                renderers.Add(r);
            }
            foreach (Canvas canvas in root.GetComponentsInChildren<Canvas>(true))
            {
                if (canvas == null || !canvas.enabled || canvases.Contains(canvas)) { continue; }
                canvas.enabled = false;
                canvases.Add(canvas);
            }
        }

        /// <summary>
        /// Each frame, collected renderers that something else has switched back on are turned off
        /// again. Canvases get no such check.
        /// </summary>
        void LateUpdate()
        {
            foreach (Renderer r in renderers)
            {
                if (r != null && r.enabled) { r.enabled = false; }
            }
        }

        void OnDisable()
        {
            // Disabling this component or its GameObject destroys it, so the body is restored
            // instead of staying hidden while the hider is inactive.
            Destroy(this);
        }

        void OnDestroy()
        {
            // Everything collected is switched back on, skipping objects that have already been
            // destroyed. The lists are then emptied, so nothing is restored twice.
            All.Remove(this);
            foreach (Renderer r in renderers)
            {
                if (r != null) { r.enabled = true; }
            }
            foreach (Canvas canvas in canvases)
            {
                if (canvas != null) { canvas.enabled = true; }
            }
            renderers.Clear();
            canvases.Clear();
        }
    }
}
