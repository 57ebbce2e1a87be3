using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>
    /// Moves that run longer than one physics step: the roll, the hang, the freeze and the
    /// weightlessness. Each window changes how the local character's own movement is read.
    /// </summary>
    /// <remarks>
    /// Each window belongs to the player it was opened on and is keyed by playerID.
    /// </remarks>
    internal static class BzMove
    {
        internal const int KindRoll = 0;
        internal const int KindHang = 1;
        internal const int KindFreeze = 2;
        internal const int KindZeroG = 3;

        /// <summary>How many players have windows at all, for the movement patches' fast path.</summary>
        internal static int Active { get { return ByPlayer.Count; } }

        private sealed class Entry
        {
            public int Kind;
            public int Source;
            public float Until;
            public Vector2 Dir;
            public float Speed;
        }

        private static readonly Dictionary<int, List<Entry>> ByPlayer = new Dictionary<int, List<Entry>>();
        private static readonly List<int> Empty = new List<int>();

        // One entry per kind: opening the same kind again extends that entry rather than adding a second.
        private static void Set(Player p, int kind, int source, float seconds, Vector2 dir, float speed)
        {
            // A non-positive duration opens nothing and leaves any existing window untouched.
            if (p == null || seconds <= 0f) return;
            if (!ByPlayer.TryGetValue(p.playerID, out var list)) ByPlayer[p.playerID] = list = new List<Entry>();
            var e = list.Find(x => x.Kind == kind);
            if (e == null) { e = new Entry { Kind = kind }; list.Add(e); }
            // A later opening takes over the source, so ClearFrom acts on whoever opened it last.
            e.Source = source;
            // Clamped here as well as where the number is computed, so a bad value off the wire
            // cannot strand a player for the rest of the round.
            e.Until = Mathf.Max(e.Until, Time.time + Mathf.Min(seconds, 4f));
            e.Dir = dir;
            e.Speed = speed;
        }

        /// <summary>
        /// A near-zero direction falls back to the right, and speed is floored at 4 so a roll
        /// always moves.
        /// </summary>
        internal static void StartRoll(Player p, Vector2 dir, float speed, float seconds) { Set(p, KindRoll, p != null ? p.playerID : -1, seconds, dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector2.right, Mathf.Max(4f, speed)); }
        /// <summary>
        /// Hangs count as self-sourced, using the player's own id as the source.
        /// </summary>
        internal static void StartHang(Player p, float seconds) { Set(p, KindHang, p != null ? p.playerID : -1, seconds, Vector2.zero, 0f); }
        internal static void Freeze(Player p, int source, float seconds) { Set(p, KindFreeze, source, seconds, Vector2.zero, 0f); }
        /// <summary>
        /// Lift is the upward speed that ZeroG eases toward, with negative values floored at 0.
        /// </summary>
        internal static void ZeroG(Player p, int source, float seconds, float lift) { Set(p, KindZeroG, source, seconds, Vector2.up, Mathf.Max(0f, lift)); }

        internal static bool Has(Player p, int kind)
        {
            if (p == null || !ByPlayer.TryGetValue(p.playerID, out var list)) return false;
            float now = Time.time;
            foreach (var e in list) if (e.Kind == kind && now < e.Until) return true;
            return false;
        }

        internal static void End(Player p, int kind)
        {
            if (p == null || !ByPlayer.TryGetValue(p.playerID, out var list)) return;
            list.RemoveAll(e => e.Kind == kind);
            // The key is removed once it is empty, so Active counts only players with entries.
            if (list.Count == 0) ByPlayer.Remove(p.playerID);
        }

        /// <summary>Clears every window a player has, whatever kind they are.</summary>
        internal static void ClearPlayer(Player p)
        {
            if (p != null) ByPlayer.Remove(p.playerID);
        }

        /// <summary>Clears every window that came off one source, across every player it reaches.</summary>
        internal static void ClearFrom(int source)
        {
            // This may empty lists; Prune runs afterward, outside the loop, because the dictionary
            // cannot be changed while it is being enumerated.
            foreach (var kvp in ByPlayer) kvp.Value.RemoveAll(e => e.Source == source);
            Prune();
        }

        internal static void ClearAll() { ByPlayer.Clear(); }

        private static void Prune()
        {
            // The list is reused as scratch space to avoid allocating on every clear.
            Empty.Clear();
            foreach (var kvp in ByPlayer) if (kvp.Value.Count == 0) Empty.Add(kvp.Key);
            foreach (var id in Empty) ByPlayer.Remove(id);
        }

        private static Entry Live(List<Entry> list, int kind, float now)
        {
            foreach (var e in list) if (e.Kind == kind && now < e.Until) return e;
            return null;
        }

        /// <summary>
        /// Called by BzVelocityPatch for the local character. Adjusts <paramref name="v"/> for the
        /// open windows; returning true means the game's own velocity step is skipped.
        /// </summary>
        internal static bool Tick(CharacterData data, ref Vector2 v)
        {
            Player p = data.player;
            // Only the local character is driven; remote bodies follow the network state.
            if (p == null || !Players.IsLocal(data) || !ByPlayer.TryGetValue(p.playerID, out var list)) return false;
            if (data.dead) { ByPlayer.Remove(p.playerID); return false; }

            float now = Time.time;
            // Expired entries are dropped here, so expired windows linger only until their owner's
            // next physics step.
            list.RemoveAll(e => now >= e.Until);
            if (list.Count == 0) { ByPlayer.Remove(p.playerID); return false; }

            // Priority order is freeze, then roll, then hang, then weightlessness; a freeze
            // overrides everything.
            if (Live(list, KindFreeze, now) != null)
            {
                v = Vector2.zero;
                BzLog.Once("frozen", string.Format("A freeze held a local player for the first time (player {0}).", p.playerID));
                return true;
            }
            var roll = Live(list, KindRoll, now);
            if (roll != null)
            {
                // Returns false so the game's step still runs on top of the roll velocity.
                v = roll.Dir * roll.Speed;
                // Falls away on the last step rather than cutting off at full speed.
                if (now + Time.fixedDeltaTime >= roll.Until) v *= 0.35f;
                // Gravity is left out by BzGravityPatch's SkipGravity while the window is open.
                return false;
            }
            // A hang holds still and skips the game's step, but unlike a freeze it leaves input
            // alone.
            if (Live(list, KindHang, now) != null) { v = Vector2.zero; return true; }
            var zg = Live(list, KindZeroG, now);
            if (zg != null)
            {
                // Gravity.FixedUpdate is skipped while this window is open; the velocity is eased
                // up toward the lift speed instead.
                v.y += 20f * Time.fixedDeltaTime * TimeHandler.timeScale;
                v.y = Mathf.MoveTowards(v.y, zg.Speed, 6f * Time.fixedDeltaTime);
                // Sideways speed drifts down slowly.
                v.x *= 0.995f;
            }
            return false;
        }

        /// <summary>
        /// Used by BzGravityPatch: true while the local character has any open window.
        /// </summary>
        internal static bool SkipGravity(CharacterData data)
        {
            Player p = data != null ? data.player : null;
            if (p == null || !Players.IsLocal(data) || !ByPlayer.TryGetValue(p.playerID, out var list)) return false;
            float now = Time.time;
            // Any unexpired window suspends gravity, whatever its kind.
            foreach (var e in list) if (now < e.Until) return true;
            return false;
        }

        /// <summary>
        /// Used by BzInputPatch. Only freezing locks input: rolling or hanging leaves it alone.
        /// </summary>
        internal static bool InputLocked(CharacterData data)
        {
            Player p = data != null ? data.player : null;
            if (p == null || !Players.IsLocal(data) || !ByPlayer.TryGetValue(p.playerID, out var list)) return false;
            // Death releases input at once, even before Tick clears the windows.
            return Live(list, KindFreeze, Time.time) != null && !data.dead;
        }
    }
}
