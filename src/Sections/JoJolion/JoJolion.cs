/*
 * Binds the JoJolion section's config entries and supplies the shared helpers its abilities use:
 * one-time logging, colors, text formatting, a live counter, a reset registry, enemy selection and
 * networked effects. The damage, launch, push and status helpers each apply their effect locally
 * through the matching RPC method. When Players.Networked is true, they then send the same call to
 * the other clients through NetworkingManager.RPC_Others, and each receiver looks the players up
 * again by ID. The config fields stay null until Bind runs, so Bind must be called before any code
 * reads an entry's Value.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using StandverseCards.Util;
using StandverseCards.Core;

namespace StandverseCards.Sections.JoJolion
{
    internal static class JlCfg
    {
        /// <summary>
        /// Every section name gets this prefix, so all entries group under headings such as
        /// "JOJOLION - Paisley Park" in the config file.
        /// </summary>
        internal const string S = "JOJOLION - ";
        /// <summary>
        /// The field prefixes follow the sections in Bind: Pp is Paisley Park, Sw is Soft &amp;
        /// Wet, Gb is Go Beyond, Wu is Wonder of U, Nk is Nut King Call, Ff is Fun Fun Fun, Sk is
        /// Speed King, Dw is Doobie Wah! and Vc is Vitamin C.
        /// </summary>
        internal static ConfigEntry<float> PpGuidedDamage, PpRange, PpBounceDamage;
        internal static ConfigEntry<int> PpBounces, PpBounceStacks;
        internal static ConfigEntry<bool> PpNeedPath;
        internal static ConfigEntry<float> SwShotSlow, SwSlipSeconds, SwGrip, SwInterval, SwRange, SwDamage, SwBubbleSlow,
            SwSpeed, SwShieldCooldown, SwShieldSeconds, SwShieldRadius;
        internal static ConfigEntry<int> SwBubbles;
        internal static ConfigEntry<float> GbInterval, GbRange, GbDamage, GbSilence, GbSpeed;
        internal static ConfigEntry<float> WuRadius, WuChaseSpeed, WuChaseSeconds, WuDamage, WuSlam, WuCooldown, WuHitPursuit;
        internal static ConfigEntry<bool> WuOnHit;
        internal static ConfigEntry<int> NkMaxNuts, NkSkewShots;
        internal static ConfigEntry<float> NkNutSeconds, NkDamage, NkSkew, NkCooldown, NkRange;
        internal static ConfigEntry<int> FfMarks, FfFromAbove;
        internal static ConfigEntry<float> FfMarkSeconds, FfPuppetSeconds, FfCooldown;
        internal static ConfigEntry<int> SkMaxHeat, SkBurnTicks;
        internal static ConfigEntry<float> SkHeatSeconds, SkTouchDamage, SkBurnDamage, SkTouchRadius, SkBurstDamage,
            SkBurstWindow, SkCooldown;
        internal static ConfigEntry<float> DwMinSpeed, DwMaxSpeed, DwDamage, DwLift, DwReform, DwRange;
        internal static ConfigEntry<int> VcMaxPrints;
        internal static ConfigEntry<float> VcPrintSeconds, VcSpacing, VcSoftSeconds, VcMove, VcTaken, VcSmearRange, VcCooldown;

        /// <summary>
        /// The type of each default value decides the ConfigEntry type that Bind returns. Float
        /// fields therefore need float literals such as 0.2f and int fields need whole numbers, or
        /// the assignment will not compile. BepInEx keeps a value the user already saved in the
        /// file over the default given here.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            PpBounces = c.Bind(S + "Paisley Park", "Bounces", 1, "Extra bullet bounces (gun stat).");
            PpBounceDamage = c.Bind(S + "Paisley Park", "DamagePerBounce", 0.2f, "Each wall bounce adds this much of the shot's damage (0.2 = +20%).");
            PpBounceStacks = c.Bind(S + "Paisley Park", "MaxBounceStacks", 3, "Bounces that add damage (per shot).");
            PpGuidedDamage = c.Bind(S + "Paisley Park", "GuidedDamageMultiplier", 1.15f, "A bounced shot that finds a foe deals this much more (once per shot).");
            PpRange = c.Bind(S + "Paisley Park", "Range", 40f, "Bounced shots look for foes within this distance.");
            PpNeedPath = c.Bind(S + "Paisley Park", "NeedClearPath", true, "Only turn toward a foe with no wall in between.");

            SwShotSlow = c.Bind(S + "Soft & Wet", "ShotSlow", 0.25f, "Vanilla slow your bullet hits apply.");
            SwSlipSeconds = c.Bind(S + "Soft & Wet", "SlipSeconds", 0.9f, "Friction stolen by a hit: the foe skids for this long.");
            SwGrip = c.Bind(S + "Soft & Wet", "SlipGrip", 0.25f, "While skidding only this share of each speed change applies (lower = slipperier).");
            SwInterval = c.Bind(S + "Soft & Wet", "SecondsBetweenBubbles", 3f, "How often the Stand blows plunder bubbles at a foe in range.");
            SwBubbles = c.Bind(S + "Soft & Wet", "BubblesPerVolley", 2, "Bubbles per volley.");
            SwRange = c.Bind(S + "Soft & Wet", "Range", 16f, "Only blows bubbles at foes this close.");
            SwDamage = c.Bind(S + "Soft & Wet", "BubbleDamage", 12f, "Damage per bubble, times your gun damage multiplier (blockable).");
            SwBubbleSlow = c.Bind(S + "Soft & Wet", "BubbleSlow", 0.5f, "Vanilla slow a popped bubble applies (it also steals friction).");
            SwSpeed = c.Bind(S + "Soft & Wet", "BubbleSpeed", 6.5f, "Bubble drift speed.");
            SwShieldCooldown = c.Bind(S + "Soft & Wet", "ShieldCooldown", 4f, "Block: seconds between bubble shields (Go Beyond too).");
            SwShieldSeconds = c.Bind(S + "Soft & Wet", "ShieldSeconds", 1f, "Block: the bubble around you pops enemy bullets for this long.");
            SwShieldRadius = c.Bind(S + "Soft & Wet", "ShieldRadius", 1.9f, "Bubble shield radius (player radius ~0.66).");

            GbInterval = c.Bind(S + "Go Beyond", "SecondsBetweenBubbles", 2.5f, "How often the Stand fires a Go Beyond bubble at a foe in range.");
            GbRange = c.Bind(S + "Go Beyond", "Range", 22f, "Only fires at foes this close.");
            GbDamage = c.Bind(S + "Go Beyond", "BubbleDamage", 24f, "Damage per Go Beyond bubble (ignores walls and block).");
            GbSilence = c.Bind(S + "Go Beyond", "SilenceSeconds", 0.4f, "The bubble steals the foe's sound: they can't shoot for this long.");
            GbSpeed = c.Bind(S + "Go Beyond", "BubbleSpeed", 13f, "Go Beyond bubble speed.");

            WuRadius = c.Bind(S + "Wonder of U", "AuraRadius", 9f, "Calamity aura radius around you.");
            WuChaseSpeed = c.Bind(S + "Wonder of U", "ChaseSpeed", 2.5f, "An enemy in the aura closing in on you faster than this (units per second) is pursuing you.");
            WuChaseSeconds = c.Bind(S + "Wonder of U", "ChaseSeconds", 0.6f, "Seconds of pursuit before calamity strikes.");
            WuHitPursuit = c.Bind(S + "Wonder of U", "HitPursuitSeconds", 0.35f, "An enemy in the aura that damages you adds this much pursuit (Go Beyond never counts).");
            WuDamage = c.Bind(S + "Wonder of U", "CalamityDamage", 24f, "Calamity damage (ignores block, flat).");
            WuSlam = c.Bind(S + "Wonder of U", "CalamitySlam", 16f, "Downward speed a calamity slams the enemy with.");
            WuCooldown = c.Bind(S + "Wonder of U", "PerEnemyCooldown", 2f, "Seconds before the same enemy can be struck again.");
            WuOnHit = c.Bind(S + "Wonder of U", "BulletHitsCallCalamity", true, "Your bullet hits on an enemy inside the aura call a calamity too (same per-enemy cooldown).");

            NkMaxNuts = c.Bind(S + "Nut King Call", "MaxNuts", 3, "Nuts one foe can carry.");
            NkNutSeconds = c.Bind(S + "Nut King Call", "NutSeconds", 4f, "A nut falls out after this long.");
            NkDamage = c.Bind(S + "Nut King Call", "DamagePerNut", 9f, "Block: damage per unscrewed nut, times your gun damage multiplier (ignores block).");
            NkSkewShots = c.Bind(S + "Nut King Call", "SkewedShots", 2, "Block: the foe's next shots that fire off aim.");
            NkSkew = c.Bind(S + "Nut King Call", "SkewDegrees", 30f, "How far off aim a loosened gun fires.");
            NkCooldown = c.Bind(S + "Nut King Call", "Cooldown", 4f, "Seconds between unscrews.");
            NkRange = c.Bind(S + "Nut King Call", "Range", 30f, "Unscrews nuts on foes within this distance.");

            FfMarks = c.Bind(S + "Fun Fun Fun", "MarksNeeded", 3, "Marked limbs needed to puppet the foe.");
            FfFromAbove = c.Bind(S + "Fun Fun Fun", "MarksFromAbove", 2, "A hit while you are above the foe marks this many limbs (canon: it works on those beneath you).");
            FfMarkSeconds = c.Bind(S + "Fun Fun Fun", "MarkSeconds", 4f, "Marks fade after this long without a new one.");
            FfPuppetSeconds = c.Bind(S + "Fun Fun Fun", "PuppetSeconds", 1.2f, "How long the foe's walking and jumping copy yours.");
            FfCooldown = c.Bind(S + "Fun Fun Fun", "PerFoeCooldown", 5f, "Seconds before the same foe can be puppeted again.");

            SkMaxHeat = c.Bind(S + "Speed King", "MaxHeatSpots", 3, "Heat spots stored on walls at once (the oldest cools first).");
            SkHeatSeconds = c.Bind(S + "Speed King", "HeatSeconds", 4f, "A heat spot cools after this long.");
            SkTouchDamage = c.Bind(S + "Speed King", "TouchDamage", 12f, "A foe touching a heat spot takes this, times your gun damage multiplier (blockable).");
            SkBurnTicks = c.Bind(S + "Speed King", "BurnTicks", 3, "Then burns this many times.");
            SkBurnDamage = c.Bind(S + "Speed King", "BurnDamage", 4f, "Burn damage per tick, times your gun damage multiplier (ignores block).");
            SkTouchRadius = c.Bind(S + "Speed King", "TouchRadius", 1f, "How close to a heat spot counts as touching it (from the body's edge).");
            SkBurstDamage = c.Bind(S + "Speed King", "BurstDamage", 6f, "Block: each of your hits on a foe in the last few seconds bursts for this (ignores block).");
            SkBurstWindow = c.Bind(S + "Speed King", "BurstWindow", 3f, "Block: hits from this many seconds back burst.");
            SkCooldown = c.Bind(S + "Speed King", "Cooldown", 4f, "Seconds between heat releases.");

            DwMinSpeed = c.Bind(S + "Doobie Wah!", "SlowSpeed", 8f, "Dust devil speed while its target stands still.");
            DwMaxSpeed = c.Bind(S + "Doobie Wah!", "FastSpeed", 14f, "Dust devil speed while its target runs or jumps (it follows their breath).");
            DwDamage = c.Bind(S + "Doobie Wah!", "ContactDamage", 10f, "Contact damage, times your gun damage multiplier (blockable: a block disperses it).");
            DwLift = c.Bind(S + "Doobie Wah!", "Lift", 17f, "Upward speed a contact throws the foe with.");
            DwReform = c.Bind(S + "Doobie Wah!", "ReformSeconds", 2.5f, "Seconds before the dust devil re-forms after it hit or was dispersed.");
            DwRange = c.Bind(S + "Doobie Wah!", "Range", 40f, "It hunts the nearest foe within this distance.");

            VcMaxPrints = c.Bind(S + "Vitamin C", "MaxPrints", 4, "Prints left on surfaces at once (the oldest fades first).");
            VcPrintSeconds = c.Bind(S + "Vitamin C", "PrintSeconds", 5f, "A print fades after this long.");
            VcSpacing = c.Bind(S + "Vitamin C", "PrintSpacing", 1.6f, "Distance between prints as you move along a surface.");
            VcSoftSeconds = c.Bind(S + "Vitamin C", "SoftSeconds", 1.5f, "A foe on a print (or smeared) is softened this long.");
            VcMove = c.Bind(S + "Vitamin C", "SoftMoveSlow", 0.4f, "Softened: walking speed lost (0.4 = -40%).");
            VcTaken = c.Bind(S + "Vitamin C", "SoftDamageTaken", 1.25f, "Softened: damage taken multiplier.");
            VcSmearRange = c.Bind(S + "Vitamin C", "SmearRange", 6f, "Block: smears a print onto the nearest foe within this distance.");
            VcCooldown = c.Bind(S + "Vitamin C", "Cooldown", 4f, "Seconds between smears.");
        }
    }

    internal static class JlLog
    {
        /// <summary>
        /// Info and warning keys are kept in separate sets, so one key can be logged once as info
        /// and also warned once. Neither set is ever cleared, so a key stays suppressed for the
        /// rest of the process.
        /// </summary>
        static readonly HashSet<string> Seen = new HashSet<string>();
        static readonly HashSet<string> Warned = new HashSet<string>();
        internal static void Once(string key, string message)
        {
            // HashSet.Add returns false for a key it already holds, so only the first message per
            // key is written. If Plugin.Log is null, the key is still marked as seen and the
            // message is lost.
            if (Seen.Add(key)) Plugin.Log?.LogInfo("[JOJOLION] " + message);
        }
        internal static void Warn(string key, string message)
        {
            // Warn uses the same once-per-key rule as Once, with its own set. The appended note
            // tells readers that later repeats of the same key are dropped.
            if (Warned.Add(key)) Plugin.Log?.LogWarning("[JOJOLION] " + message + " (further errors of this kind hidden)");
        }
    }

    internal static class JlColors
    {
        /// <summary>
        /// A keeps the RGB of the color and replaces only its alpha; for example, A(Heat, 0.5f)
        /// gives a half-transparent orange.
        /// </summary>
        internal static Color A(Color c, float a) { return new Color(c.r, c.g, c.b, a); }
        internal static readonly Color Route = new Color(0.4f, 1f, 0.85f, 1f);
        internal static readonly Color Bubble = new Color(0.55f, 0.95f, 1f, 1f);
        internal static readonly Color BubblePink = new Color(1f, 0.7f, 0.95f, 1f);
        internal static readonly Color PaleGold = new Color(1f, 0.95f, 0.7f, 1f);
        internal static readonly Color Ivory = new Color(0.86f, 0.92f, 0.8f, 1f);
        internal static readonly Color Moss = new Color(0.35f, 0.62f, 0.45f, 1f);
        internal static readonly Color Nut = new Color(0.78f, 0.64f, 0.92f, 1f);
        internal static readonly Color Brass = new Color(0.86f, 0.7f, 0.36f, 1f);
        internal static readonly Color Puppet = new Color(0.86f, 0.36f, 0.42f, 1f);
        internal static readonly Color Heat = new Color(0.98f, 0.5f, 0.22f, 1f);
        internal static readonly Color Dust = new Color(0.62f, 0.68f, 0.86f, 1f);
        internal static readonly Color Melt = new Color(0.66f, 0.86f, 0.42f, 1f);
    }
    
    internal static class JlFmt
    {
        /// <summary>
        /// Values under 10 keep at most one decimal and larger values are rounded to whole seconds:
        /// 0.9 gives "0.9s", 4 gives "4s" and 12.4 gives "12s".
        /// </summary>
        internal static string Secs(float v) { return v.ToString(v < 10f ? "0.#" : "0") + "s"; }
        /// <summary>
        /// The format is rounded to a whole number with no unit, so 2.5 gives "3" or "2" depending
        /// on .NET rounding, and 14 gives "14".
        /// </summary>
        internal static string Num(float v) { return v.ToString("0"); }
        /// <summary>
        /// The sign comes from whether m is at least 1, and the size is the distance from 1 as a
        /// rounded percentage: 1.25 gives "+25%", 0.6 gives "-40%", 1.15 gives "+15%" and exactly 1
        /// gives "+0%".
        /// </summary>
        internal static string Mult(float m) { return (m >= 1f ? "+" : "-") + Mathf.RoundToInt(Mathf.Abs(m - 1f) * 100f).ToString() + "%"; }
    }

    internal static class JlLive
    {
        /// <summary>
        /// Count is a process-wide counter shared by every caller of Add and Remove.
        /// </summary>
        internal static int Count;
        internal static void Add() { Count++; }
        /// <summary>
        /// Remove clamps at zero, so an unmatched Remove cannot drive the count negative.
        /// </summary>
        internal static void Remove() { Count = Mathf.Max(0, Count - 1); }
    }

    internal static class JlReset
    {
        /// <summary>
        /// Every entry in this list gets ResetPoint on each Run; null entries are skipped rather
        /// than removed.
        /// </summary>
        internal static readonly List<IJlReset> All = new List<IJlReset>();

        internal static void Run(bool battleStart)
        {
            // Run iterates over a copy, so a handler that adds itself to or removes itself from
            // All inside ResetPoint cannot shift the indices of this loop.
            var snapshot = All.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
            {
                var a = snapshot[i];
                // Each handler runs in its own try, so one that throws does not stop the rest. The
                // warning key includes the type name, so each failing type is reported once.
                try { if (a != null) a.ResetPoint(battleStart); }
                catch (System.Exception e) { JlLog.Warn("reset_" + (a == null ? null : a.GetType().Name), "Reset: " + e); }
            }
        }
    }
    internal static class JlAim
    {
        /// <summary>
        /// An enemy must be a different, non-null player on a different team whose data exists, who
        /// is not dead and whose GameObject is active in the hierarchy. A null owner rejects
        /// everyone.
        /// </summary>
        internal static bool IsEnemy(Player owner, Player p)
        {
            return owner != null && p != null && p != owner && p.data != null && !p.data.dead && p.teamID != owner.teamID
                && p.gameObject.activeInHierarchy;
        }

        /// <summary>Every live opponent.</summary>
        internal static List<Player> Enemies(Player o)
        {
            // When there is no PlayerManager or player list, Enemies returns an empty list rather
            // than null, so callers can iterate it directly.
            var list = new List<Player>();
            var manager = PlayerManager.instance;
            if (manager == null || manager.players == null) return list;
            foreach (var q in manager.players) if (IsEnemy(o, q)) list.Add(q);
            return list;
        }

        internal static Player Nearest(Player owner, Vector2 from, float range) { return Nearest(owner, from, range, false); }

        /// <summary>
        /// bestSq starts at range squared, so only players within range qualify. Each accepted
        /// candidate shrinks bestSq, so later candidates must be strictly closer, and on a tie the
        /// earlier one in the list wins. The method returns null when nobody qualifies.
        /// </summary>
        internal static Player Nearest(Player owner, Vector2 from, float range, bool needLine)
        {
            var manager = PlayerManager.instance;
            if (manager == null || manager.players == null) return null;
            Player best = null;
            float bestSq = range * range;
            foreach (var q in manager.players)
            {
                if (!IsEnemy(owner, q)) continue;
                Vector2 d = (Vector2)q.transform.position - from;
                float sq = d.sqrMagnitude;
                if (sq > bestSq) continue;
                Vector2 hit, normal;
                // With needLine set, a terrain cast from the start point toward the candidate,
                // over exactly their distance, discards the candidate if it hits a wall.
                // Candidates within 0.1 units (squared distance 0.01) skip the cast, because their
                // direction would be almost undefined.
                if (needLine && sq > 0.01f && Technique.CastTerrainHit(from, d.normalized, Mathf.Sqrt(sq), out hit, out normal)) continue;
                best = q; bestSq = sq;
            }
            return best;
        }

        /// <summary>
        /// Scale uses the absolute x of lossyScale, so a mirrored player counts the same. The
        /// result is clamped to 0.6 to 2.5, and a null player gives 1. For example, -3 becomes 2.5.
        /// </summary>
        internal static float Scale(Player p) { return p == null ? 1f : Mathf.Clamp(Mathf.Abs(p.transform.lossyScale.x), 0.6f, 2.5f); }
        /// <summary>
        /// GunOf returns null if any link from player to gun is missing, and DamageScale hands that
        /// null on to Technique.DamageScale.
        /// </summary>
        internal static Gun GunOf(Player p) { return p == null || p.data == null || p.data.weaponHandler == null ? null : p.data.weaponHandler.gun; }
        internal static float DamageScale(Player p) { return Technique.DamageScale(GunOf(p)); }

        internal static bool Blocking(Player p)
        {
            // Blocking counts as true only while block.sinceBlock is below 0.3, and it is false
            // when any link is missing.
            return p != null && p.data != null && p.data.block != null && p.data.block.sinceBlock < 0.3f;
        }
    }
    internal static class JlNet
    {
        /// <summary>
        /// AccessTools.Field returns null when PlayerVelocity has no field named "velocity", and
        /// every reader below checks for that null before use.
        /// </summary>
        internal static readonly System.Reflection.FieldInfo VelocityField =
            HarmonyLib.AccessTools.Field(typeof(PlayerVelocity), "velocity");

        internal static void Damage(Player owner, Player target, float damage, Vector2 dir, bool unblockable)
        {
            // A null or dead target, or damage of zero or less, does nothing and sends nothing.
            if (target == null || target.data == null || target.data.dead || damage <= 0f) return;
            // A near-zero direction falls back to straight up, so the damage vector never has zero
            // length.
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            if (!unblockable)
            {
                // Blockable damage goes through CallTakeDamage on this client and returns. This
                // path sends no RPC of its own.
                var h = target.data.healthHandler;
                if (h != null) h.CallTakeDamage(d * damage, target.transform.position, null, owner);
                return;
            }
            // A null owner is sent as ID -1, and each client resolves that ID through
            // Players.ById.
            int dealer = owner != null ? owner.playerID : -1;
            // The local call comes first, so the damage also lands when the game is not networked.
            JlPierce(dealer, target.playerID, damage, d.x, d.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(JlNet), nameof(JlPierce), dealer, target.playerID, damage, d.x, d.y);
        }

        internal static void Unblockable(Player dealer, Player target, float damage, Vector2 dir)
        {
            Damage(dealer, target, damage, dir, true);
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void JlPierce(int ownerID, int targetID, float damage, float dx, float dy)
        {
            // Players are sent as IDs and resolved again on each client, because Player references
            // cannot cross the network.
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead || target.data.healthHandler == null) return;
            try
            {
                // Any exception from TakeDamage is caught and warned once under the key "pierce",
                // so a failure does not break the caller's frame.
                target.data.healthHandler.TakeDamage(new Vector2(dx, dy) * damage, target.transform.position,
                    null, Players.ById(ownerID), true, true);
            }
            catch (System.Exception e) { JlLog.Warn("pierce", "Unblockable damage failed: " + e.Message); }
        }

        /// <summary>
        /// LaunchSet replaces the target's velocity outright. The flying argument defaults to 0.4
        /// seconds.
        /// </summary>
        internal static void LaunchSet(Player target, Vector2 velocity, float flying = 0.4f)
        {
            if (target == null) return;
            JlLaunch(target.playerID, velocity.x, velocity.y, flying);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(JlNet), nameof(JlLaunch), target.playerID, velocity.x, velocity.y, flying);
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void JlLaunch(int targetID, float vx, float vy, float flying)
        {
            Player target = Players.ById(targetID);
            // Only the client that owns the target applies the launch. Other clients return, so
            // the velocity is written once, wherever the call started.
            if (target == null || target.data == null || target.data.dead || !Players.IsLocal(target.data)) return;
            Vector2 v = new Vector2(vx, vy);
            // When TimeStop.Defer returns true, it has taken the velocity, and nothing is written
            // now.
            if (TimeStop.Defer(target, v)) return;
            if (target.data.playerVel == null || VelocityField == null) return;
            try
            {
                VelocityField.SetValue(target.data.playerVel, v);
                var h = target.data.healthHandler;
                // Max means flyingFor is only ever extended: a shorter value never cuts an
                // existing airborne time.
                if (h != null) h.flyingFor = Mathf.Max(h.flyingFor, flying);
            }
            catch (System.Exception e) { JlLog.Warn("launch", "Launch: " + e.Message); }
        }

        /// <summary>
        /// Push adds to the current velocity instead of replacing it. A near-zero push is dropped
        /// before anything is sent.
        /// </summary>
        internal static void Push(Player target, Vector2 velocity, float flying = 0.25f)
        {
            if (target == null || velocity.sqrMagnitude < 0.0001f) return;
            JlPush(target.playerID, velocity.x, velocity.y, flying);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(JlNet), nameof(JlPush), target.playerID, velocity.x, velocity.y, flying);
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void JlPush(int targetID, float vx, float vy, float flying)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead || !Players.IsLocal(target.data)) return;
            Vector2 v = new Vector2(vx, vy);
            if (TimeStop.Defer(target, v)) return;
            if (target.data.playerVel == null || VelocityField == null) return;
            try
            {
                // The velocity is read and written back in one statement, so a push of (0, 5) on a
                // velocity of (3, -2) gives (3, 3).
                VelocityField.SetValue(target.data.playerVel, (Vector2)VelocityField.GetValue(target.data.playerVel) + v);
                var h = target.data.healthHandler;
                // Unlike a launch, a flying value of zero or less leaves flyingFor untouched.
                if (h != null && flying > 0f) h.flyingFor = Mathf.Max(h.flyingFor, flying);
            }
            catch (System.Exception e) { JlLog.Warn("push", "Push: " + e.Message); }
        }

        /// <summary>
        /// VelocityOf returns zero for a missing player, a missing field or a failed read, which a
        /// caller cannot tell apart from standing still.
        /// </summary>
        internal static Vector2 VelocityOf(Player p)
        {
            if (p == null || p.data == null || p.data.playerVel == null || VelocityField == null) return Vector2.zero;
            try { return (Vector2)VelocityField.GetValue(p.data.playerVel); } catch { return Vector2.zero; }
        }

        /// <summary>
        /// Each effect with a value of zero or less is skipped on its own, so callers can pass 0
        /// for the effects they do not want.
        /// </summary>
        internal static void Status(Player target, float slow, float stun, float silence, float blockLock)
        {
            if (target == null) return;
            JlStatus(target.playerID, slow, stun, silence, blockLock);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(JlNet), nameof(JlStatus), target.playerID, slow, stun, silence, blockLock);
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void JlStatus(int targetID, float slow, float stun, float silence, float blockLock)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead) return;
            try
            {
                if (slow > 0f && target.data.stats != null) target.data.stats.RPCA_AddSlow(slow, false);
                if (stun > 0f && target.data.stunHandler != null) target.data.stunHandler.AddStun(stun);
                if (silence > 0f && target.data.silenceHandler != null) target.data.silenceHandler.RPCA_AddSilence(silence);
                var b = target.data.block;
                // The block counter is only ever lowered, to at most Cooldown() minus blockLock.
                // With a cooldown of 4 and a blockLock of 1.5, a counter of 4 becomes 2.5, while a
                // counter of 2 stays at 2.
                if (blockLock > 0f && b != null) b.counter = Mathf.Min(b.counter, b.Cooldown() - blockLock);
            }
            catch (System.Exception e) { JlLog.Warn("status", "Status effect failed: " + e.Message); }
        }
    }
}
