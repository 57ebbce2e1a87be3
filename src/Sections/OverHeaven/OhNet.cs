/*
 * Shared combat helpers: targeting filters, direction fallbacks, and damage, healing and launch
 * calls that run on this machine first and are then sent by RPC to the other clients when the
 * match is networked. OhHurt, OhHeal and OhLaunch are the RPC bodies, called by name, so every
 * client applies the same effect, while only the owner of a launched player writes its velocity.
 * OhLock keeps a player's input off until a deadline, reasserting it each frame. OhHistory keeps a
 * 72-sample ring of each player's position and health. OhDirector is one persistent object that,
 * once Ensure has run, calls OhHistory.Tick and three other ticks every frame.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.OverHeaven
{
    // Damage and healing that cannot be blocked, applied over RPC with the block check bypassed.
    internal static class OhNet
    {
        // Set for the duration of a redirected hit.
        internal static bool Redirecting;
        /// <summary>
        /// Set alongside Redirecting while an OhHurt carrying the tusk flag is being applied;
        /// OhHurt restores the previous value when it finishes.
        /// </summary>
        internal static bool TuskHit;

        /// <summary>
        /// Bit flags packed into the single int that OhHurt receives; they combine, so 3 means both
        /// redirected and tusk.
        /// </summary>
        private const int FlagRedirected = 1;
        private const int FlagTusk      = 2;

        /// <summary>
        /// True only for a live, active player on a different team from o; null players, o itself
        /// and teammates are all excluded.
        /// </summary>
        internal static bool Hittable(Player o, Player t) =>
            o != null && t != null && t != o && t.data != null && !t.data.dead
            && t.teamID != o.teamID && t.gameObject.activeInHierarchy;

        /// <summary>
        /// Treated as blocking while sinceBlock is under 0.3 or IsBlocking is true, so Hit also
        /// refuses a hit that lands just after a block starts.
        /// </summary>
        internal static bool Blocking(Player t) =>
            t != null && t.data != null && t.data.block != null
            && (t.data.block.sinceBlock < 0.3f || t.data.block.IsBlocking());

        internal static List<Player> Enemies(Player o)
        {
            // Returns an empty list rather than null when there is no player manager, so callers
            // can loop over it without checks.
            var list = new List<Player>();
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null) { return list; }
            foreach (var p in pm.players) { if (Hittable(o, p)) { list.Add(p); } }
            return list;
        }

        /// <summary>
        /// Returns null when no enemy is within range. limit shrinks to each closer match: with
        /// range 10 and enemies at 6 and 4, the one at 4 wins. Because the test is &lt;=, a tie
        /// goes to the later player in the list.
        /// </summary>
        internal static Player Nearest(Player o, Vector2 from, float range)
        {
            Player best = null;
            var limit = range;
            foreach (var p in Enemies(o))
            {
                var d = Vector2.Distance(from, p.transform.position);
                if (d <= limit) { limit = d; best = p; }
            }
            return best;
        }

        /// <summary>
        /// Falls back to straight up when the vector is shorter than 0.01 (squared length 1e-4), so
        /// Dir(0, 0) gives (0, 1) and OhHurt never multiplies damage by a zero vector.
        /// </summary>
        internal static Vector2 Dir(float x, float y)
        {
            var v = new Vector2(x, y);
            return v.sqrMagnitude > 1e-4f ? v.normalized : Vector2.up;
        }

        /// <summary>
        /// Same guard as Dir, but points that coincide fall back to pointing right.
        /// </summary>
        internal static Vector2 DirTo(Vector2 from, Vector2 to)
        {
            var v = to - from;
            return v.sqrMagnitude > 1e-4f ? v.normalized : Vector2.right;
        }

        /// <summary>
        /// Blockable hit applied on this machine only, with no RPC. It returns false, dealing
        /// nothing, for a missing, dead or blocking target. Otherwise it returns true, even when
        /// damage is zero and nothing is dealt.
        /// </summary>
        internal static bool Hit(Player dealer, Player target, float damage, Vector2 dir)
        {
            if (target == null || target.data == null || target.data.dead
                || target.data.healthHandler == null) { return false; }
            if (Blocking(target)) { return false; }
            if (damage > 0f)
            {
                // dir is normalized and then scaled by damage, so its own length does not change
                // the amount.
                target.data.healthHandler.CallTakeDamage(dir.normalized * damage,
                    target.transform.position, null, dealer, true);
            }
            return true;
        }

        /// <summary>
        /// Applies the hit here first and then sends the same arguments to the other clients. The
        /// path goes through OhHurt, which never calls Blocking. A null dealer is sent as id -1.
        /// </summary>
        internal static void Unblockable(Player dealer, Player target, float damage, Vector2 dir,
            bool redirected = false, bool tusk = false)
        {
            // Zero or negative damage sends nothing at all.
            if (target == null || damage <= 0f) { return; }
            var dealerId = dealer != null ? dealer.playerID : -1;
            // Example: redirected true and tusk false gives flags 1.
            var flags = (redirected ? FlagRedirected : 0) | (tusk ? FlagTusk : 0);

            OhHurt(dealerId, target.playerID, damage, dir.x, dir.y, flags);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(OhNet), nameof(OhHurt), dealerId, target.playerID,
                    damage, dir.x, dir.y, flags);
            }
        }

        /// <summary>
        /// RPC body, called by name from Unblockable on every client, so its parameter list must
        /// match the order of the RPC_Others arguments.
        /// </summary>
        [UnboundRPC]
        public static void OhHurt(int dealerID, int targetID, float damage, float dx, float dy, int flags)
        {
            var target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead
                || target.data.healthHandler == null) { return; }

            // The flags are saved before being overwritten and restored in finally. A hit started
            // while this one is being applied therefore leaves this hit's flags intact when it
            // returns.
            var wasRedirecting = Redirecting;
            var wasTusk = TuskHit;
            Redirecting = (flags & FlagRedirected) != 0;
            TuskHit = (flags & FlagTusk) != 0;

            // A tusk hit wraps the damage in Unstoppable.Begin and End. End runs in finally, so an
            // exception cannot leave it begun.
            var unstoppable = TuskHit;
            if (unstoppable) { Unstoppable.Begin(); }
            try
            {
                // Unlike Hit, which normalizes dir as given, the direction passes through Dir, so
                // a zero direction becomes up.
                target.data.healthHandler.TakeDamage(Dir(dx, dy) * damage,
                    target.transform.position, null, Players.ById(dealerID), true, true);
            }
            catch (Exception e) { OhLog.Warn("hurt", "Unblockable damage: " + e); }
            finally { if (unstoppable) { Unstoppable.End(); } Redirecting = wasRedirecting; TuskHit = wasTusk; }
        }

        /// <summary>
        /// Reflection handle to PlayerVelocity's velocity field, which OhLaunch writes; if the
        /// lookup yields null, every launch returns without effect.
        /// </summary>
        static readonly System.Reflection.FieldInfo VelocityField =
            AccessTools.Field(typeof(PlayerVelocity), "velocity");

        /// <summary>
        /// Same pattern as Unblockable: applied locally, then sent to the others. Null players and
        /// non-positive amounts do nothing.
        /// </summary>
        internal static void Heal(Player p, float amount)
        {
            if (p == null || amount <= 0f) { return; }
            OhHeal(p.playerID, amount);
            if (Players.Networked) { NetworkingManager.RPC_Others(typeof(OhNet), nameof(OhHeal), p.playerID, amount); }
        }

        [UnboundRPC]
        public static void OhHeal(int playerID, float amount)
        {
            var p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead || p.data.healthHandler == null) { return; }
            // Mathf.Max clamps a negative amount from a remote call to zero before it reaches
            // Heal.
            try { p.data.healthHandler.Heal(Mathf.Max(0f, amount)); }
            catch (Exception e) { OhLog.Warn("heal", "Heal: " + e); }
        }

        /// <summary>
        /// flying defaults to 0.4 and can only raise the target's flyingFor, never lower it.
        /// </summary>
        internal static void Launch(Player target, Vector2 velocity, float flying = 0.4f)
        {
            if (target == null) { return; }
            OhLaunch(target.playerID, velocity.x, velocity.y, flying);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(OhNet), nameof(OhLaunch), target.playerID, velocity.x, velocity.y, flying);
            }
        }

        [UnboundRPC]
        public static void OhLaunch(int targetID, float vx, float vy, float flying)
        {
            var target = Players.ById(targetID);
            // Every client receives the RPC, but only the machine that owns the target writes its
            // velocity, so the launch is applied once.
            if (target == null || target.data == null || target.data.dead
                || !Players.IsLocal(target.data)) { return; }
            var v = new Vector2(vx, vy);
            // When TimeStop.Defer returns true, the launch is not applied here.
            if (TimeStop.Defer(target, v)) { return; }
            if (target.data.playerVel == null || VelocityField == null) { return; }
            try
            {
                VelocityField.SetValue(target.data.playerVel, v);
                var h = target.data.healthHandler;
                // Max keeps a longer flying time that another effect has already set.
                if (h != null) { h.flyingFor = Mathf.Max(h.flyingFor, flying); }
            }
            catch (Exception e) { OhLog.Warn("launch", "Launch: " + e); }
        }
    }

    // Takes a player's input away for a span of time and gives it back afterwards.
    public class OhLock : MonoBehaviour
    {
        /// <summary>
        /// Every live lock, so ReleaseAll can reach the locks on any player. Entries are added in
        /// Awake and removed in OnDestroy.
        /// </summary>
        static readonly List<OhLock> All = new List<OhLock>();
        CharacterData data;
        float until;
        bool applied;

        /// <summary>
        /// Reuses the player's existing lock and can only push its deadline later: locking for 1 s
        /// while 2 s remain keeps the 2 s. It also re-enables a disabled lock, whose OnDisable had
        /// cleared until.
        /// </summary>
        internal static void Set(Player p, float seconds)
        {
            if (p == null) { return; }
            var c = p.GetComponent<OhLock>() ?? p.gameObject.AddComponent<OhLock>();
            c.until = Mathf.Max(c.until, Cine.Now + seconds);
            c.enabled = true;
            c.Apply();
        }

        // Drops every standing lock at once.
        internal static void ReleaseAll()
        {
            // Iterates a copy so the list can change during the loop. Setting until to 0 makes
            // Apply hand stunnedInput back at once, while the components stay attached.
            foreach (var c in All.ToArray())
            {
                if (c == null) { continue; }
                c.until = 0f;
                c.Apply();
            }
        }

        void Awake() { data = GetComponent<CharacterData>(); All.Add(this); }
        /// <summary>
        /// Releases input before the component is removed, so a destroyed lock cannot leave the
        /// player unable to move.
        /// </summary>
        void OnDestroy() { until = 0f; Apply(); All.Remove(this); }
        void Update() => Apply();

        // Reasserts every frame rather than setting it once, because the game owns
        // stunnedInput and rewrites it as the stun state changes.
        void Apply()
        {
            // Only the local owner's input is touched.
            if (data == null || data.input == null || !Players.IsLocal(data)) { return; }
            if (Cine.Now < until && !data.dead)
            {
                data.input.stunnedInput = true;
                applied = true;
            }
            else if (applied)
            {
                // Restores the game's own stun state rather than false, so a real stun that began
                // during the lock carries on. The applied flag makes this happen once, and a lock
                // that never engaged never overwrites the input.
                data.input.stunnedInput = data.isStunned;
                applied = false;
            }
        }

        /// <summary>
        /// Disabling ends the lock outright. until is cleared, so re-enabling without Set does
        /// nothing, and input is restored only if this lock had set it.
        /// </summary>
        void OnDisable()
        {
            until = 0f;
            if (applied && data != null && data.input != null)
            {
                data.input.stunnedInput = data.isStunned;
            }
            applied = false;
        }
    }

    // Where a player has been, by position sampled at a fixed 20 Hz.
    // History is derived state - rebuildable from nothing - so it lives in a plain
    // dictionary with no lifecycle of its own.
    internal static class OhHistory
    {
        /// <summary>
        /// 0.05 s between samples; with 72 slots that covers 3.6 s of history.
        /// </summary>
        const float Interval = 0.05f;
        /// <summary>
        /// Shared by all players, so one tick samples everyone at the same moment.
        /// </summary>
        static float next;

        struct Sample
        {
            public float T;
            public Vector2 Pos;
            public float Hp;
        }

        sealed class Track
        {
            /// <summary>
            /// Fixed ring: Head is the next slot to write, and Count is the number of valid
            /// samples, capped at 72.
            /// </summary>
            public readonly Sample[] Ring = new Sample[72];
            public int Head;
            public int Count;

            /// <summary>
            /// i = 0 is the newest sample, counting back in time. The double modulo keeps the index
            /// non-negative: with Head 0, At(0) reads ((-1 % 72) + 72) % 72 = 71.
            /// </summary>
            public Sample At(int i) => Ring[((Head - 1 - i) % Ring.Length + Ring.Length) % Ring.Length];
        }

        static readonly Dictionary<int, Track> Tracks = new Dictionary<int, Track>();

        internal static void Tick()
        {
            if (Cine.Now < next) { return; }
            next = Cine.Now + Interval;
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null) { return; }
            foreach (var p in pm.players)
            {
                if (p == null || p.data == null) { continue; }
                // A track is created the first time a playerID is seen and is kept until ClearAll.
                if (!Tracks.TryGetValue(p.playerID, out var t)) { Tracks[p.playerID] = t = new Track(); }
                // Death or going inactive empties the history by zeroing Count. Ago and
                // DamageTaken then see none of the earlier samples.
                if (p.data.dead || !p.gameObject.activeInHierarchy) { t.Count = 0; continue; }
                t.Ring[t.Head] = new Sample { T = Cine.Now, Pos = p.transform.position, Hp = p.data.health };
                t.Head = (t.Head + 1) % t.Ring.Length;
                // Once the ring is full, each new sample overwrites the oldest.
                t.Count = Mathf.Min(t.Count + 1, t.Ring.Length);
            }
        }

        internal static void ClearAll() => Tracks.Clear();

        // Seconds behind the present, rounded to the nearest sample.
        internal static bool Ago(Player p, float secondsAgo, out Vector2 pos, out float hp)
        {
            // The out values default to the current position and health, so a false return still
            // leaves usable values.
            pos = p != null ? (Vector2)p.transform.position : Vector2.zero;
            hp = p != null && p.data != null ? p.data.health : 0f;
            if (p == null || !Tracks.TryGetValue(p.playerID, out var t) || t.Count < 2) { return false; }
            // Never looks back less than one interval; asking for 0 s targets 0.05 s ago.
            var want = Cine.Now - Mathf.Max(Interval, secondsAgo);
            // Walk from most recent to oldest until the sample is old enough.
            var chosen = t.Count - 1;
            // If every sample is newer than want, chosen stays at the oldest, Count - 1.
            for (var i = 0; i < t.Count; i++)
            {
                if (t.At(i).T <= want) { chosen = i; break; }
            }
            // Results under 0.15 s old are refused. For example, asking for 1 s picks the first
            // sample at least 1 s old, about 20 samples back.
            if (Cine.Now - t.At(chosen).T < 0.15f) { return false; }
            // A sample captured inside terrain cannot be rebuilt there - the geometry may have
            // moved since, and the body would be respawned into a wall.
            var r = Players.Radius(p) * 0.9f;
            // Steps toward newer samples until one is clear of terrain, testing 90% of the body
            // radius. Reaching index 0 counts as failure, so the newest sample is never returned.
            while (chosen > 0 && Technique.OverlapsTerrain(t.At(chosen).Pos, r)) { chosen--; }
            if (chosen == 0) { return false; }
            pos = t.At(chosen).Pos;
            hp = t.At(chosen).Hp;
            return true;
        }

        // Damage the player has taken over the past window.
        internal static float DamageTaken(Player p, float seconds)
        {
            // Needs two samples to compare; with fewer it reports 0.
            if (p == null || !Tracks.TryGetValue(p.playerID, out var t) || t.Count < 2) { return 0f; }
            var since = Cine.Now - seconds;
            var taken = 0f;
            // Walks from newest to oldest over adjacent pairs and adds only drops in health, so
            // healing in the window does not cancel out damage. Example: older 100, newer 70 adds
            // 30.
            for (var i = 0; i < t.Count - 1; i++)
            {
                var a = t.At(i);
                var b = t.At(i + 1);
                // Stops once the older sample of a pair falls before the window.
                if (b.T < since) { break; }
                if (b.Hp > a.Hp) { taken += b.Hp - a.Hp; }
            }
            // Adds any drop since the newest sample, which can be up to one interval old.
            if (p.data != null && t.Count > 0 && t.At(0).Hp > p.data.health) { taken += t.At(0).Hp - p.data.health; }
            return taken;
        }

        internal static List<Vector2> Path(Player p, float seconds)
        {
            var list = new List<Vector2>();
            // Unlike Ago, this needs no minimum count; a missing track gives an empty list.
            if (p == null || !Tracks.TryGetValue(p.playerID, out var t)) { return list; }
            var since = Cine.Now - seconds;
            // Runs from oldest to newest, so the list is ordered oldest first.
            for (var i = t.Count - 1; i >= 0; i--)
            {
                var s = t.At(i);
                if (s.T >= since) { list.Add(s.Pos); }
            }
            return list;
        }
    }

    // Ticks the position history, the infinite-rotation orbits, the Made in Heaven bullet
    // slow and the stand silence once per frame.
    public class OhDirector : MonoBehaviour
    {
        static OhDirector instance;

        /// <summary>
        /// Creates the persistent director only once. Until this has been called, none of the four
        /// ticks run.
        /// </summary>
        internal static void Ensure()
        {
            if (instance != null) { return; }
            var go = new GameObject("SV_OhDirector");
            UnityEngine.Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<OhDirector>();
        }

        void Update()
        {
            // Each tick has its own try, so one failing system does not stop the others from
            // running that frame.
            try { OhHistory.Tick(); } catch (Exception e) { OhLog.Warn("history", "History tick: " + e); }
            try { OhRotations.Tick(); } catch (Exception e) { OhLog.Warn("rotation", "Infinite Rotation tick: " + e); }
            try { OhSlow.Tick(); } catch (Exception e) { OhLog.Warn("mih_slow", "Made in Heaven bullet slow: " + e); }
            try { OhSilence.Tick(); } catch (Exception e) { OhLog.Warn("silence", "Stand silence: " + e); }
        }
    }
}
