/*
 * Takes over player velocity during three moves (a timed dash, a toggled glide and a timed bind),
 * and adds a timed buff to move speed and fire rate, all through Harmony patches. ScMove keeps its
 * dashes, glides and binds by player id. ScVelocityPatch passes the velocity to ScMove.Tick before
 * PlayerVelocity.FixedUpdate runs, and ScGravityPatch skips Gravity.FixedUpdate while any of those
 * moves holds. ScBuffs keeps unarmored end times, which ScMovePatch turns into a horizontal input
 * multiplier and ScCooldownPatch into a gun cooldown multiplier. Each patch returns early when its
 * stores are empty and logs errors instead of throwing them. Only local players are steered.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using StandverseCards.Util;
using StandverseCards.Cutscene;

namespace StandverseCards.Sections.Stardust
{
    /// <summary>
    /// Owns the velocity for anyone currently dashing, bound, or gliding.
    /// </summary>
    internal static class ScMove
    {
        /// <summary>
        /// Fraction of its velocity a bound player keeps each physics step: a speed of 10 becomes
        /// 7.2, then about 5.18.
        /// </summary>
        private const float BindDamp = 0.72f;

        private sealed class Dash
        {
            public Vector2 Dir;
            public float Speed;
            /// <summary>
            /// Distance still to travel; each step subtracts speed times the fixed step length.
            /// </summary>
            public float Left;
            /// <summary>
            /// A time cap that ends the dash even if the distance is never used up.
            /// </summary>
            public float TimeLeft;
            public int Ticks;
        }

        private static readonly Dictionary<int, Dash> Dashes = new Dictionary<int, Dash>();
        private static readonly HashSet<int> Gliding = new HashSet<int>();
        private static readonly Dictionary<int, float> BoundUntil = new Dictionary<int, float>();

        /// <summary>
        /// Sum of the three store sizes; the patches treat zero as the signal to skip all work.
        /// Expired binds still count until Tick removes them.
        /// </summary>
        internal static int Active => Dashes.Count + Gliding.Count + BoundUntil.Count;

        internal static void StartDash(Player p, Vector2 dir, float speed, float distance)
        {
            // A near-zero direction cannot be normalized, so no dash starts.
            if (p == null || dir.sqrMagnitude < 0.0001f) return;
            speed = Mathf.Max(5f, speed);
            distance = Mathf.Max(0.5f, distance);
            // A new dash replaces any dash already running for this player.
            Dashes[p.playerID] = new Dash
            {
                Dir = dir.normalized,
                Speed = speed,
                Left = distance,
                TimeLeft = distance / speed * 1.6f + 0.05f,
            };
        }

        internal static bool IsDashing(Player p)
        {
            return p != null && Dashes.ContainsKey(p.playerID);
        }

        internal static void SetGlide(Player p, bool on)
        {
            if (p == null) return;
            if (on) Gliding.Add(p.playerID);
            else Gliding.Remove(p.playerID);
        }

        internal static bool IsGliding(Player p)
        {
            return p != null && Gliding.Contains(p.playerID);
        }

        internal static void Bind(Player p, float seconds)
        {
            if (p == null || seconds <= 0f) return;
            BoundUntil.TryGetValue(p.playerID, out float had);
            // Each bind is limited to 4 seconds and can only push the end time later, never
            // shorten a bind already running.
            BoundUntil[p.playerID] = Mathf.Max(had, Cine.Now + Mathf.Min(seconds, 4f));
        }

        internal static bool IsBound(Player p)
        {
            return p != null && BoundUntil.TryGetValue(p.playerID, out float until)
                && Cine.Now < until;
        }

        internal static void ClearPlayer(Player p)
        {
            if (p == null) return;
            Dashes.Remove(p.playerID);
            Gliding.Remove(p.playerID);
            BoundUntil.Remove(p.playerID);
        }

        internal static void EndDash(Player p)
        {
            if (p != null) Dashes.Remove(p.playerID);
        }

        internal static void ClearAll()
        {
            Dashes.Clear();
            Gliding.Clear();
            BoundUntil.Clear();
        }

        /// <summary>
        /// Rewrites the velocity a move would apply. A dasher's player comes back final: whatever the
        /// dash decided is exactly what physics applies that frame. A bind damps the velocity each frame.
        /// </summary>
        internal static void Tick(CharacterData data, ref Vector2 v)
        {
            var p = data.player;
            // Remote players are left untouched here.
            if (p == null || !Players.IsLocal(data)) return;
            int id = p.playerID;
            if (data.dead)
            {
                ClearPlayer(p);
                return;
            }

            // The bind is checked first, so it overrides both a dash and a glide.
            if (BoundUntil.TryGetValue(id, out float until))
            {
                // An expired bind is dropped here, which lets a dash or glide take over in the
                // same step.
                if (Cine.Now >= until) BoundUntil.Remove(id);
                else
                {
                    v = v * BindDamp;
                    // Being bound cancels any dash outright; the dash does not resume when the
                    // bind ends.
                    Dashes.Remove(id);
                    ScLog.Once("bound", $"A bind held a local player for the first time (player {id}).");
                    return;
                }
            }

            if (Dashes.TryGetValue(id, out Dash d))
            {
                // The dash sets velocity outright, discarding whatever the game had computed.
                v = d.Dir * d.Speed;
                d.Ticks++;
                // Distance is spent at the nominal speed each fixed step, whether or not the
                // player actually moved that far.
                d.Left -= d.Speed * Time.fixedDeltaTime;
                d.TimeLeft -= Time.fixedDeltaTime;
                if (d.Left <= 0f || d.TimeLeft <= 0f)
                {
                    Dashes.Remove(id);
                    // Keeps 40% of the dash velocity as momentum instead of stopping dead.
                    v = v * 0.4f;
                }
                return;
            }

            if (Gliding.Contains(id))
            {
                if (data.isGrounded)
                {
                    // Landing ends the glide; another SetGlide(p, true) call is needed to start a
                    // new one.
                    Gliding.Remove(id);
                    return;
                }
                float cap = Mathf.Max(0.5f, ScCfg.FoFallSpeed.Value);
                // Fall speed is held to the configured cap (at least 0.5), easing toward it by at
                // most 4 per step rather than snapping to it.
                if (v.y < -cap) v.y = Mathf.MoveTowards(v.y, -cap, 4f);
                float accel = Mathf.Clamp(ScCfg.FoAirAccel.Value, 0f, 0.3f);
                float dir = data.input != null ? data.input.direction.x * 14f : 0f;
                // Steers horizontally toward the input times 14, closing a fraction (0..0.3) of
                // the gap each step; with no input, horizontal speed is left alone.
                if (Mathf.Abs(dir) > 0.1f) v.x = Mathf.Lerp(v.x, dir, accel);
            }
        }

        /// <summary>
        /// True while a local player is dashing, gliding or still bound. Binds are compared against
        /// the clock here but removed only by Tick.
        /// </summary>
        internal static bool SkipGravity(CharacterData data)
        {
            var p = data != null ? data.player : null;
            if (p == null || !Players.IsLocal(data)) return false;
            int id = p.playerID;
            return Dashes.ContainsKey(id) || Gliding.Contains(id)
                || (BoundUntil.TryGetValue(id, out float until) && Cine.Now < until);
        }
    }

    /// <summary>
    /// A timed unarmored state: while it lasts the player moves and fires faster.
    /// </summary>
    internal static class ScBuffs
    {
        /// <summary>
        /// End times by player id; an expired entry stays until Unarmored reads it.
        /// </summary>
        private static readonly Dictionary<int, float> UnarmoredUntil = new Dictionary<int, float>();

        /// <summary>
        /// Can include expired entries, so a nonzero count only tells the patches they have to
        /// look.
        /// </summary>
        internal static int Count => UnarmoredUntil.Count;

        internal static void Unarmor(Player p, float seconds)
        {
            // Each call replaces the end time outright, so a shorter new duration can cut an
            // existing buff short.
            if (p != null) UnarmoredUntil[p.playerID] = Cine.Now + Mathf.Clamp(seconds, 0.1f, 10f);
        }

        internal static bool Unarmored(Player p)
        {
            if (p == null || !UnarmoredUntil.TryGetValue(p.playerID, out float until)) return false;
            if (Cine.Now < until) return true;
            UnarmoredUntil.Remove(p.playerID);
            return false;
        }

        internal static void Clear(Player p)
        {
            if (p != null) UnarmoredUntil.Remove(p.playerID);
        }

        internal static void ClearAll()
        {
            UnarmoredUntil.Clear();
        }

        internal static float MoveMult(Player p)
        {
            if (!Unarmored(p)) return 1f;
            return Mathf.Clamp(ScCfg.AoMoveSpeed.Value, 0.5f, 3f);
        }

        internal static float CooldownMult(Player p)
        {
            if (!Unarmored(p)) return 1f;
            // Cooldown is divided by the fire-rate multiplier: a rate of 2 halves the cooldown and
            // 0.5 doubles it.
            return 1f / Mathf.Clamp(ScCfg.AoFireRate.Value, 0.25f, 4f);
        }
    }

    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class ScVelocityPatch
    {
        /// <summary>
        /// Runs before PlayerVelocity.FixedUpdate and edits its private velocity field by
        /// reference, so that physics step uses the rewritten value.
        /// </summary>
        private static void Prefix(ref Vector2 ___velocity, bool ___simulated,
            bool ___isKinematic, CharacterData ___data)
        {
            if (ScMove.Active == 0 || ___data == null) return;
            try
            {
                // Bodies that are not in play, not simulated, or kinematic are skipped.
                if (!___data.isPlaying || !___simulated || ___isKinematic) return;
                ScMove.Tick(___data, ref ___velocity);
            }
            catch (System.Exception e) { ScLog.Warn("vel", "Movement patch: " + e.Message); }
        }
    }

    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class ScGravityPatch
    {
        private static bool Prefix(CharacterData ___data)
        {
            if (ScMove.Active == 0 || ___data == null) return true;
            // Returning false skips the original gravity step; on an error it returns true, so
            // gravity still applies.
            try { return !ScMove.SkipGravity(___data); }
            catch (System.Exception e)
            {
                ScLog.Warn("grav", "Gravity patch: " + e.Message);
                return true;
            }
        }
    }

    /// <summary>
    /// Held moves. Scaling the horizontal intent applies the unarmored speed and The World's own
    /// speed while its stop holds.
    /// </summary>
    [HarmonyPatch(typeof(PlayerMovement), nameof(PlayerMovement.Move))]
    internal static class ScMovePatch
    {
        private static void Prefix(ref Vector2 direction, CharacterData ___data)
        {
            if ((ScBuffs.Count == 0 && ScTheWorld.All.Count == 0) || ___data == null || direction.x == 0f) return;
            try
            {
                // The two multipliers compound: 1.5 from the buff and 1.2 from a stop give 1.8
                // times the input.
                float mult = ScBuffs.MoveMult(___data.player) * ScTheWorld.StopMoveMult(___data.player);
                // Only the horizontal component is scaled; the vertical component is untouched.
                if (mult != 1f) direction.x *= mult;
            }
            catch (System.Exception e) { ScLog.Warn("move", "Move patch: " + e.Message); }
        }
    }

    /// <summary>
    /// Every cooldown flows through usedCooldown, so the unarmored fire rate is applied here.
    /// </summary>
    [HarmonyPatch(typeof(Gun), nameof(Gun.usedCooldown), MethodType.Getter)]
    internal static class ScCooldownPatch
    {
        private static void Postfix(Gun __instance, ref float __result)
        {
            if (ScBuffs.Count == 0 || __instance == null || __instance.player == null) return;
            try
            {
                float mult = ScBuffs.CooldownMult(__instance.player);
                // Postfix on the getter, so every read of usedCooldown gets the scaled value; only
                // the returned value changes.
                if (mult != 1f) __result *= mult;
            }
            catch (System.Exception e) { ScLog.Warn("cd", "Cooldown patch: " + e.Message); }
        }
    }

}
