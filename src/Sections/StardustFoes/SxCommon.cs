/*
 * Shared support for the Stardust Crusaders cards: tunable settings, log messages printed once per
 * key, colours, number formatting, damage and knockback that cross the network, enemy targeting,
 * and sprite lookups. Every ConfigEntry field in SxCfg is null until Bind has run, so Bind must
 * come before anything reads a setting. TrueDamage and Launch first apply their effect on the
 * calling client and then, when the game is networked, send the same arguments to every other
 * client. Each client runs the matching RPC handler. The knockback handler then returns early on
 * every client except the one that owns the target, so only that client changes the velocity.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.StardustFoes
{
    /// <summary>
    /// Static holder for every card setting. Each group of entries is bound under the section name
    /// S plus a card title, so they all sit under one prefix in the config file.
    /// </summary>
    internal static class SxCfg
    {
        /// <summary>
        /// Prefix for every section name; Bind joins it with a card title, for example "STARDUST
        /// CRUSADERS - Cream".
        /// </summary>
        internal const string S = "STARDUST CRUSADERS - ";

        /// <summary>
        /// Bound under the "Cream" section in Bind.
        /// </summary>
        internal static ConfigEntry<float> CrCooldown, CrSeconds, CrSpeed, CrSteer, CrDamage, CrReach, CrTunnelRadius,
            CrEraseRadius;
        internal static ConfigEntry<bool> CrCarve;

        /// <summary>
        /// Bound under the "Bastet" section. Only the two int entries below are counts; these
        /// floats are seconds, degrees, distances or damage.
        /// </summary>
        internal static ConfigEntry<float> BaSeconds, BaTurnPerStack, BaRange, BaScrapDamage, BaScrapCooldown,
            BaPlugCooldown, BaPlugSeconds, BaPlugReach, BaPlugTouch;
        internal static ConfigEntry<int> BaMaxStacks, BaScrapBolts;

        /// <summary>
        /// Bound under the "Geb" section.
        /// </summary>
        internal static ConfigEntry<float> GeCooldown, GeRange, GeDelay, GeDamage, GeLaunch, GeWidth, GeListenSeconds,
            GeListenCooldown;
        internal static ConfigEntry<int> GeListenClaws;
        internal static ConfigEntry<bool> GeHearBlocks;

        /// <summary>
        /// Bound under the "Hanged Man" section.
        /// </summary>
        internal static ConfigEntry<float> HmGlintSeconds, HmCooldown, HmDamage, HmKnock, HmReach, HmDelay;
        internal static ConfigEntry<int> HmMaxGlints;
        internal static ConfigEntry<bool> HmFromGun;

        /// <summary>
        /// Bound under the "Justice" section.
        /// </summary>
        internal static ConfigEntry<float> JuFog, JuWound, JuCooldown, JuYankSpeed, JuYankSeconds, JuAimOff,
            JuPuppetSeconds;

        /// <summary>
        /// Bound under the "Yellow Temperance" section. YtTaken and YtEngulfSlow are fractions, not
        /// distances or seconds.
        /// </summary>
        internal static ConfigEntry<float> YtTaken, YtContact, YtContactDps, YtCooldown, YtEngulfRange,
            YtEngulfSeconds, YtEngulfSlow, YtEngulfDps;

        /// <summary>
        /// Bound under the "Anubis" section. AnLearn, AnSpeed and AnLearnHaste are fractions (0.15
        /// = 15%).
        /// </summary>
        internal static ConfigEntry<float> AnDamage, AnRange, AnArc, AnSwing, AnLearn, AnKnock, AnSpeed,
            AnLearnHaste;
        internal static ConfigEntry<bool> AnCutWalls;
        internal static ConfigEntry<int> AnMaxLearn;

        /// <summary>
        /// Bound under "The Sun" section. SuHeight is a share of the screen height, not a world
        /// distance.
        /// </summary>
        internal static ConfigEntry<float> SuHeat, SuVampire, SuBeamEvery, SuBeamDamage, SuTelegraph, SuBeamWidth,
            SuHeight;

        /// <summary>
        /// Binds every entry through BepInEx ConfigFile.Bind. A value already saved in the file
        /// wins over the default given here, so changing a default only affects configs that don't
        /// have that key yet.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            CrCooldown = c.Bind(S + "Cream", "Cooldown", 5f, "Seconds between void rolls (block to roll).");
            CrSeconds = c.Bind(S + "Cream", "RollSeconds", 0.65f, "How long you roll inside the void sphere.");
            CrSpeed = c.Bind(S + "Cream", "RollSpeed", 28f, "Roll speed (units per second).");
            CrSteer = c.Bind(S + "Cream", "SteerDegreesPerSecond", 200f,
                "How fast the rolling sphere turns toward your aim (0 = a straight roll).");
            CrDamage = c.Bind(S + "Cream", "Damage", 40f,
                "Unblockable damage to each foe the void sphere touches, times your gun damage multiplier.");
            CrReach = c.Bind(S + "Cream", "TouchRadius", 1.1f,
                "How far past your body the sphere erases foes and bullets.");
            CrCarve = c.Bind(S + "Cream", "EraseWalls", true,
                "The roll erases the map along its path (every client carves the same tunnel).");
            CrTunnelRadius = c.Bind(S + "Cream", "TunnelRadius", 1.15f,
                "Radius of the tunnel the roll erases.");
            CrEraseRadius = c.Bind(S + "Cream", "BulletEraseRadius", 1.6f,
                "Enemy bullets this close to the sphere are erased.");

            BaSeconds = c.Bind(S + "Bastet", "MagnetizeSeconds", 3f,
                "How long a bullet hit keeps a foe magnetized (each hit refreshes it).");
            BaMaxStacks = c.Bind(S + "Bastet", "MaxStacks", 3, "Magnetism stacks (one per hit; touching the outlet gives all of them).");
            BaTurnPerStack = c.Bind(S + "Bastet", "TurnDegreesPerStack", 110f,
                "How hard your bullets bend toward a magnetized foe, per stack (degrees per second).");
            BaRange = c.Bind(S + "Bastet", "Range", 26f,
                "Bullets are drawn to magnetized foes within this distance.");
            BaScrapBolts = c.Bind(S + "Bastet", "ScrapBolts", 3,
                "Hitting a fully magnetized foe pulls this many bits of scrap metal into them.");
            BaScrapDamage = c.Bind(S + "Bastet", "ScrapDamage", 6f,
                "Damage per scrap bit (blockable), times your gun damage multiplier.");
            BaScrapCooldown = c.Bind(S + "Bastet", "ScrapCooldown", 1.5f,
                "Seconds before the same foe can be hit by scrap again.");
            BaPlugCooldown = c.Bind(S + "Bastet", "OutletCooldown", 4f,
                "Seconds between outlets (block to plug Bastet into the nearest surface along your aim).");
            BaPlugSeconds = c.Bind(S + "Bastet", "OutletSeconds", 6f,
                "How long a planted outlet waits for a foe to touch it.");
            BaPlugReach = c.Bind(S + "Bastet", "OutletReach", 7f,
                "How far along your aim the outlet can be plugged in.");
            BaPlugTouch = c.Bind(S + "Bastet", "OutletTouchRadius", 1.3f,
                "A foe this close to the outlet touches it and is fully magnetized.");

            GeCooldown = c.Bind(S + "Geb", "Cooldown", 2.5f, "Seconds between water claws.");
            GeRange = c.Bind(S + "Geb", "HearingRange", 22f,
                "Geb hears foes who fire (or block) within this distance of you.");
            GeHearBlocks = c.Bind(S + "Geb", "HearBlocks", true, "A foe's block makes noise too.");
            GeDelay = c.Bind(S + "Geb", "Delay", 0.3f, "The ground ripples this long before the claw strikes (dodge it).");
            GeDamage = c.Bind(S + "Geb", "Damage", 24f, "Claw damage, times your gun damage multiplier (blockable).");
            GeLaunch = c.Bind(S + "Geb", "Launch", 15f, "Upward launch of the claw.");
            GeWidth = c.Bind(S + "Geb", "Width", 1.6f, "Half-width of the claw's strike column.");
            GeListenSeconds = c.Bind(S + "Geb", "ListenSeconds", 2f,
                "Block: N'Doul's cane listens this long; every sound a foe makes is struck at once.");
            GeListenCooldown = c.Bind(S + "Geb", "ListenCooldown", 5f, "Seconds between listens.");
            GeListenClaws = c.Bind(S + "Geb", "ListenClaws", 3, "Most claws one listen strikes.");

            HmMaxGlints = c.Bind(S + "Hanged Man", "MaxGlints", 3,
                "Reflections your shots leave where they hit terrain (the oldest goes first).");
            HmGlintSeconds = c.Bind(S + "Hanged Man", "GlintSeconds", 4f, "How long a reflection glint lasts.");
            HmCooldown = c.Bind(S + "Hanged Man", "Cooldown", 3.5f, "Seconds between leaps (block).");
            HmDamage = c.Bind(S + "Hanged Man", "Damage", 28f, "Slash damage (blockable), times your gun damage multiplier.");
            HmKnock = c.Bind(S + "Hanged Man", "Knockback", 10f, "Slash knockback (blockable).");
            HmReach = c.Bind(S + "Hanged Man", "Reach", 12f,
                "A glint (or your gun) must be this close to the foe for Hanged Man to leap out at them.");
            HmDelay = c.Bind(S + "Hanged Man", "LeapDelay", 0.3f,
                "Hanged Man shows in the reflection this long before it leaps (the tell).");
            HmFromGun = c.Bind(S + "Hanged Man", "LeapFromGun", true,
                "With no glint near the foe, Hanged Man leaps from your gun's reflection instead.");

            JuFog = c.Bind(S + "Justice", "FogRadius", 7f, "Justice's fog around you; your hits on a foe inside it open a wound.");
            JuWound = c.Bind(S + "Justice", "WoundSeconds", 3f, "How long a wound stays open.");
            JuCooldown = c.Bind(S + "Justice", "Cooldown", 4f, "Seconds between puppet pulls (block).");
            JuYankSpeed = c.Bind(S + "Justice", "YankSpeed", 14f,
                "Block: wounded foes are pulled toward you this fast (units per second).");
            JuYankSeconds = c.Bind(S + "Justice", "YankSeconds", 0.4f, "How long the pull lasts.");
            JuAimOff = c.Bind(S + "Justice", "AimOffsetDegrees", 35f,
                "A pulled foe's next shot fires this far off their aim.");
            JuPuppetSeconds = c.Bind(S + "Justice", "PuppetSeconds", 2.5f,
                "How long the skewed next shot waits to be fired.");

            YtTaken = c.Bind(S + "Yellow Temperance", "BulletDamageTaken", 0.75f,
                "Bullet damage you take while the flesh armor covers you (0.75 = 25% less).");
            YtContact = c.Bind(S + "Yellow Temperance", "ContactRange", 1.6f,
                "Foes whose body is this close to your centre are eaten by the armor.");
            YtContactDps = c.Bind(S + "Yellow Temperance", "ContactDps", 8f,
                "Damage per second to foes touching the armor (ignores block), times your gun damage multiplier.");
            YtCooldown = c.Bind(S + "Yellow Temperance", "Cooldown", 4f, "Seconds between engulfs (block).");
            YtEngulfRange = c.Bind(S + "Yellow Temperance", "EngulfRange", 4f,
                "Block engulfs the nearest foe within this distance.");
            YtEngulfSeconds = c.Bind(S + "Yellow Temperance", "EngulfSeconds", 1f, "How long the engulfed foe is held in the flesh.");
            YtEngulfSlow = c.Bind(S + "Yellow Temperance", "EngulfSlow", 0.5f,
                "Movement slow while engulfed (0.5 = 50%).");
            YtEngulfDps = c.Bind(S + "Yellow Temperance", "EngulfDps", 8f,
                "Extra damage per second while engulfed (ignores block), times your gun damage multiplier.");

            AnDamage = c.Bind(S + "Anubis", "Damage", 28f, "Slash damage (blockable), times your gun damage multiplier.");
            AnRange = c.Bind(S + "Anubis", "Reach", 4.5f, "Slash reach from your centre; it cuts through walls.");
            AnSpeed = c.Bind(S + "Anubis", "MoveSpeed", 0.3f,
                "The sword possesses its wielder: movement speed bonus (0.3 = +30%).");
            AnLearnHaste = c.Bind(S + "Anubis", "SwingFasterPerLesson", 0.08f,
                "Each lesson also makes the swings this much quicker (0.08 = 8% less time).");
            AnCutWalls = c.Bind(S + "Anubis", "CutWalls", true,
                "A slash that meets a wall cuts a gap through it you can pass (the map heals next round).");
            AnArc = c.Bind(S + "Anubis", "ArcDegrees", 140f, "Width of the slash arc around your aim.");
            AnSwing = c.Bind(S + "Anubis", "SwingSeconds", 0.45f,
                "Seconds per swing (hold fire to keep swinging; faster with attack speed).");
            AnLearn = c.Bind(S + "Anubis", "LearnPerBlock", 0.15f,
                "Each slash a foe blocks teaches Anubis this much extra damage (0.15 = +15%).");
            AnMaxLearn = c.Bind(S + "Anubis", "MaxLearned", 4, "Most lessons per point (reset every point).");
            AnKnock = c.Bind(S + "Anubis", "Knockback", 8f, "Slash knockback (blockable).");

            SuHeat = c.Bind(S + "The Sun", "HeatDps", 2f,
                "Damage per second to foes in the open under the sun (ignores block; not scaled by your gun).");
            SuVampire = c.Bind(S + "The Sun", "VampireMultiplier", 2f,
                "Heat multiplier on Stone Mask vampires (who also don't regenerate in the sunlight).");
            SuBeamEvery = c.Bind(S + "The Sun", "BeamEvery", 4f, "Seconds between heat beams at a foe in the sunlight.");
            SuBeamDamage = c.Bind(S + "The Sun", "BeamDamage", 14f,
                "Heat beam damage (blockable), times your gun damage multiplier.");
            SuTelegraph = c.Bind(S + "The Sun", "BeamTelegraph", 0.5f,
                "The beam's aiming line shows this long before it fires (dodge it).");
            SuBeamWidth = c.Bind(S + "The Sun", "BeamWidth", 0.9f, "Beam width (drawn width = hit width).");
            SuHeight = c.Bind(S + "The Sun", "SunHeight", 0.16f,
                "Where the sun hangs: this share of the screen height below the top.");
        }
    }

    /// <summary>
    /// Keeps the keys already logged in two static sets that are never cleared. Each key prints at
    /// most once per run, and Once and Warn track their keys separately, so one key can be used in
    /// both.
    /// </summary>
    internal static class SxLog
    {
        private static readonly HashSet<string> Seen = new HashSet<string>();
        private static readonly HashSet<string> Warned = new HashSet<string>();

        internal static void Once(string key, string message)
        {
            // The key is recorded even when Plugin.Log is null. A message suppressed that way will
            // not print on a later call either.
            if (Seen.Add(key)) Plugin.Log?.LogInfo("[STARDUST CRUSADERS] " + message);
        }

        internal static void Warn(string key, string message)
        {
            // Warn adds a note that repeats are hidden, because later calls with the same key
            // print nothing.
            if (Warned.Add(key)) Plugin.Log?.LogWarning("[STARDUST CRUSADERS] " + message + " (further errors of this kind hidden)");
        }
    }

    internal static class SxColors
    {
        internal static readonly Color Void = new Color(0.62f, 0.30f, 0.95f, 1f);
        internal static readonly Color VoidDeep = new Color(0.04f, 0.02f, 0.08f, 1f);
        internal static readonly Color Magnet = new Color(0.45f, 0.80f, 1f, 1f);
        internal static readonly Color Water = new Color(0.25f, 0.62f, 1f, 1f);
        internal static readonly Color Mirror = new Color(0.78f, 0.86f, 0.92f, 1f);
        internal static readonly Color Bandage = new Color(0.72f, 0.66f, 0.55f, 1f);
        internal static readonly Color Fog = new Color(0.66f, 0.66f, 0.74f, 1f);
        internal static readonly Color Wound = new Color(0.72f, 0.12f, 0.16f, 1f);
        internal static readonly Color Slime = new Color(0.86f, 0.68f, 0.20f, 1f);
        internal static readonly Color Blade = new Color(0.46f, 0.82f, 0.78f, 1f);
        internal static readonly Color Sun = new Color(1f, 0.62f, 0.22f, 1f);
        internal static readonly Color SunCore = new Color(1f, 0.86f, 0.52f, 1f);

        /// <summary>
        /// Returns a copy of the colour with only the alpha replaced; A(Void, 0.5f) gives (0.62,
        /// 0.30, 0.95, 0.5).
        /// </summary>
        internal static Color A(Color c, float a) { return new Color(c.r, c.g, c.b, a); }
    }

    internal static class SxFmt
    {
        /// <summary>
        /// Values under 10 keep up to two decimals and drop trailing zeros; larger values are
        /// rounded to whole seconds. So 0.65 gives "0.65s", 3 gives "3s" and 12.4 gives "12s". The
        /// decimal separator follows the current culture.
        /// </summary>
        internal static string Secs(float v) { return v.ToString(v < 10f ? "0.##" : "0") + "s"; }
        /// <summary>
        /// Keeps at most one decimal, for example 26 gives "26", 1.6 gives "1.6" and 0.16 gives
        /// "0.2".
        /// </summary>
        internal static string Num(float v) { return v.ToString("0.#"); }
        /// <summary>
        /// Turns a fraction into a rounded percent bonus, for example 0.15 gives "+15%" and 0.08
        /// gives "+8%".
        /// </summary>
        internal static string Plus(float frac) { return "+" + Mathf.RoundToInt(frac * 100f) + "%"; }
        /// <summary>
        /// Turns a multiplier into a rounded percent cut by its distance from 1, for example 0.75
        /// gives "-25%" and 0.5 gives "-50%".
        /// </summary>
        internal static string Less(float mult) { return "-" + Mathf.RoundToInt(Mathf.Abs(1f - mult) * 100f) + "%"; }
    }

    /// <summary>
    /// Holds the networked effects. The RPC handlers are addressed by this type and by nameof their
    /// method, so a rename keeps the sender and the handler in step.
    /// </summary>
    public static class SxNet
    {
        /// <summary>
        /// Reflection handle for PlayerVelocity's private "velocity" field. SxLaunchRpc checks it
        /// for null before use.
        /// </summary>
        internal static readonly FieldInfo VelocityField =
            AccessTools.Field(typeof(PlayerVelocity), "velocity");

        /// <summary>
        /// Treats a player as blocking while sinceBlock is below 0.3. A knockback that arrives
        /// inside that window is dropped unless the caller passes ignoreBlock.
        /// </summary>
        internal static bool Blocking(Player t)
        {
            return t != null && t.data != null && t.data.block != null && t.data.block.sinceBlock < 0.3f;
        }

        /// <summary>
        /// A foe must be a different player on another team, alive and active in the hierarchy; the
        /// owner and all teammates are rejected.
        /// </summary>
        internal static bool IsEnemy(Player owner, Player t)
        {
            return owner != null && t != null && t != owner && t.data != null && !t.data.dead
                   && t.teamID != owner.teamID && t.gameObject.activeInHierarchy;
        }

        internal static bool Alive(Player p)
        {
            return p != null && p.data != null && !p.data.dead && p.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Takes the gun from the weapon handler and passes null when the player, data or handler
        /// is missing, leaving the scaling to Technique.DamageScale.
        /// </summary>
        internal static float Scale(Player p)
        {
            return Technique.DamageScale(p != null && p.data != null && p.data.weaponHandler != null
                ? p.data.weaponHandler.gun
                : null);
        }

        // Blockable damage through the health handler.
        internal static void Damage(Player target, Player dealer, Vector2 dir, float dmg)
        {
            // Zero or negative amounts, missing targets and dead targets do nothing. Unlike
            // TrueDamage, this method sends no RPC of its own; it goes only through
            // CallTakeDamage.
            if (target == null || target.data == null || target.data.dead || dmg <= 0f) return;
            HealthHandler h = target.data.healthHandler;
            if (h == null) return;
            // The direction is normalised so that d * dmg has a length equal to the damage. A
            // direction shorter than 0.01 falls back to straight up.
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            h.CallTakeDamage(d * dmg, target.transform.position, null, dealer, true);
        }

        // Unblockable damage: applied locally AND sent to every other client
        // (each applies it the same way).
        internal static void TrueDamage(Player target, Player dealer, Vector2 dir, float dmg)
        {
            // No dead check here; each client's handler checks whether the target is alive when it
            // runs.
            if (target == null || dmg <= 0f) return;
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            // A missing dealer is sent as -1 so the RPC still has an int to pass.
            int dealerId = dealer != null ? dealer.playerID : -1;
            // The local client applies the damage directly instead of waiting on the network; the
            // other clients then run the same handler with the same values.
            SxTrueDamageRpc(target.playerID, dealerId, d.x, d.y, dmg);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SxNet), nameof(SxTrueDamageRpc), target.playerID, dealerId, d.x, d.y, dmg);
        }

        // Runs on every client.
        [UnboundRPC]
        public static void SxTrueDamageRpc(int targetID, int dealerID, float dx, float dy, float dmg)
        {
            // Each client looks up both players by id. A target that is missing, dead or has no
            // health handler on that client is skipped quietly.
            Player t = Players.ById(targetID);
            if (t == null || t.data == null || t.data.dead || t.data.healthHandler == null) return;
            try
            {
                Vector2 dir = new Vector2(dx, dy);
                Player dealer = Players.ById(dealerID);
                // dir arrives already normalised from TrueDamage, so dir * dmg carries the full
                // amount as its length.
                t.data.healthHandler.TakeDamage(dir * dmg, t.transform.position, null, dealer, true, true);
            }
            catch (System.Exception e)
            {
                // An exception is caught so that one bad hit can't break the RPC, and it is
                // reported only once under the key "truedmg".
                SxLog.Warn("truedmg", "Unblockable damage: " + e.Message);
            }
        }

        /// <summary>
        /// Changes the target's movement velocity. replace sets the velocity outright while false
        /// adds to it. flying, when above zero, sets a minimum flyingFor time. ignoreBlock lets the
        /// push through a block.
        /// </summary>
        internal static void Launch(Player target, Vector2 velocity, float flying, bool replace, bool ignoreBlock)
        {
            if (target == null) return;
            // Runs the handler on this client, then sends the same arguments to every other client
            // when the game is networked.
            SxLaunchRpc(target.playerID, velocity.x, velocity.y, flying, replace, ignoreBlock);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SxNet), nameof(SxLaunchRpc), target.playerID, velocity.x,
                    velocity.y, flying, replace, ignoreBlock);
        }

        // Move-velocity change (PlayerVelocity's field is private).
        [UnboundRPC]
        public static void SxLaunchRpc(int targetID, float vx, float vy, float flying, bool replace, bool ignoreBlock)
        {
            Player t = Players.ById(targetID);
            if (t == null || t.data == null || t.data.dead)
                return;
            // Only the target's own client touches its velocity.
            if (!Players.IsLocal(t.data)) return;
            // The block check runs on the target's own client, so it uses that client's block
            // timing.
            if (!ignoreBlock && Blocking(t)) return;
            // When TimeStop.Defer returns true, it has taken the velocity and nothing is applied
            // now. The replace and flying arguments are not passed on to it.
            if (Core.TimeStop.Defer(t, new Vector2(vx, vy)))
                return;
            PlayerVelocity pv = t.data.playerVel;
            if (pv == null || VelocityField == null) return;
            try
            {
                // GetValue returns the Vector2 boxed as an object, so it is cast back before use.
                Vector2 v = (Vector2)VelocityField.GetValue(pv);
                // Example: with the current velocity (3, 0) and a push of (0, 15), replace gives
                // (0, 15) and add gives (3, 15).
                VelocityField.SetValue(pv, replace ? new Vector2(vx, vy) : v + new Vector2(vx, vy));
                HealthHandler h = t.data.healthHandler;
                // Max means a shorter flying time never cuts an existing longer one; with
                // flyingFor 0.5 and flying 0.2 it stays 0.5.
                if (h != null && flying > 0f) h.flyingFor = Mathf.Max(h.flyingFor, flying);
            }
            catch (System.Exception e)
            {
                SxLog.Warn("launch", "Knockback: " + e.Message);
            }
        }
    }

    internal static class SxAim
    {
        /// <summary>
        /// Builds a new list on each call, sized for two. It is empty when there is no
        /// PlayerManager, no player list or no owner.
        /// </summary>
        internal static List<Player> Enemies(Player owner)
        {
            var list = new List<Player>(2);
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null || owner == null) return list;
            foreach (Player t in pm.players)
                if (SxNet.IsEnemy(owner, t)) list.Add(t);
            return list;
        }

        internal static Player Nearest(Player owner, Vector2 from, float range)
        {
            Player best = null;
            // Compares squared distances so no square root is needed. With range 22 the limit
            // starts at 484; a foe 10 away gives 100, becomes best, and lowers the limit to 100.
            float bd = range * range;
            foreach (Player t in Enemies(owner))
            {
                float d = ((Vector2)t.transform.position - from).sqrMagnitude;
                // <= means a foe exactly at the range still counts, and among foes at the same
                // distance the later one in the list wins.
                if (d <= bd) { best = t; bd = d; }
            }
            return best;
        }

        // Nearest standing ground beneath a point, within the drop.
        internal static Vector2 GroundBelow(Vector2 at, float depth)
        {
            // Casts down from the point for at most depth. When no terrain is hit, the result is
            // simply 1.2 units below the point, whether or not there is ground there.
            if (Technique.CastTerrainHit(at, Vector2.down, depth, out Vector2 point, out Vector2 _))
                return point;
            return at + Vector2.down * 1.2f;
        }

        /// <summary>
        /// Rotates counter-clockwise by deg degrees; Rotate((1, 0), 90) gives about (0, 1).
        /// </summary>
        internal static Vector2 Rotate(Vector2 v, float deg)
        {
            float rad = deg * Mathf.Deg2Rad;
            float cos = Mathf.Cos(rad), sin = Mathf.Sin(rad);
            return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
        }

        /// <summary>
        /// Tries the live input aim, then the last input aim, then the character's aimDirection,
        /// taking the first that is longer than 0.1. With none of them it returns Vector2.right, so
        /// callers always get a unit vector.
        /// </summary>
        internal static Vector2 Aim(Player p)
        {
            CharacterData d = p != null ? p.data : null;
            Vector2 aim = d != null && d.input != null ? (Vector2)d.input.aimDirection : Vector2.zero;
            if (aim.sqrMagnitude < 0.01f && d != null && d.input != null) aim = d.input.lastAimDirection;
            if (aim.sqrMagnitude < 0.01f && d != null) aim = d.aimDirection;
            return aim.sqrMagnitude < 0.01f ? Vector2.right : aim.normalized;
        }
    }

    /// <summary>
    /// Each getter calls Fx.Sprite again on every access. When that returns null it falls back to a
    /// Visuals sprite, so callers never get null from these properties as long as the fallback
    /// itself is set.
    /// </summary>
    internal static class SxSprites
    {
        internal static Sprite VoidBall
        {
            get { return Fx.Sprite("sx_void", 0.5f, 0.5f) ?? Visuals.GlowSprite; }
        }

        internal static Sprite Claw
        {
            get { return Fx.Sprite("sx_claw", 0.5f, 0f) ?? Visuals.GlowSprite; }
        }

        internal static Sprite Glint
        {
            get { return Fx.Sprite("sx_glint", 0.5f, 0.5f) ?? Visuals.StarSprite; }
        }

        internal static Sprite Fog
        {
            get { return Fx.Sprite("sx_fog", 0.5f, 0.5f) ?? Visuals.GlowSprite; }
        }

        internal static Sprite Slime
        {
            get { return Fx.Sprite("sx_slime", 0.5f, 0.5f) ?? Visuals.GlowSprite; }
        }

        internal static Sprite Slash
        {
            get { return Fx.Sprite("sx_slash", 0f, 0.5f) ?? Visuals.GlowSprite; }
        }

        internal static SpriteRenderer Make(string name, Sprite s, Color c, int order, Transform parent = null)
        {
            // Prefixes the object name, so Make("Fog", ...) names it "SV_SxFog".
            return Fx.MakeSprite("SV_Sx" + name, s, c, order, parent);
        }
    }
}
