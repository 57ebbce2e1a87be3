/*
 * Gathers small shared rules for this section. SbResets calls each registered reset object.
 * SbReturn hooks the return-to-zero event once and strips drill and dino effects from the returned
 * player. SbRoll hashes four floats and a salt into a repeatable number in [0, 1). SbLucky
 * registers a Stand gun kind whose bullets get a damage multiplier and optional homing, depending
 * on which effect component the owner has.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.SteelBallRun
{
    /// <summary>Calls every registered reset at a point or battle start, dropping destroyed entries.</summary>
    internal static class SbResets
    {
        internal static readonly List<ISbReset> All = new List<ISbReset>();

        internal static void ResetAll(bool battleStart)
        {
            // Walks the list backwards so that RemoveAt does not shift entries still to be
            // visited.
            for (int i = All.Count - 1; i >= 0; i--)
            {
                ISbReset r = All[i];
                UnityEngine.Object unityObject = r as UnityEngine.Object;
                // Catches Unity objects that were destroyed while the list still holds their C#
                // reference. The cast is not a null reference, but Unity's overloaded == reports
                // the object as null.
                if (r == null || (!ReferenceEquals(unityObject, null) && unityObject == null)) { All.RemoveAt(i); continue; }
                // Each reset has its own try, so one failure is logged and the remaining resets
                // still run.
                try { r.ResetPoint(battleStart); }
                catch (Exception e) { SbLog.Warn("reset_" + r.GetType().Name, r.GetType().Name + " reset: " + e.Message); }
            }
        }
    }

    /// <summary>Undoes this section's lingering effects when a player is returned to zero.</summary>
    internal static class SbReturn
    {
        private static bool hooked;

        internal static void Hook()
        {
            // Guards against subscribing twice, which would run the cleanup twice for each return.
            if (hooked) return;
            hooked = true;
            StandCounters.ReturnedToZero += OnReturned;
        }

        private static void OnReturned(Player returner, Player attacker)
        {
            try
            {
                if (returner == null || attacker == null) return;
                SbDrill.Stop(attacker, returner);
                SbDrillVisual drill = returner.GetComponent<SbDrillVisual>();
                if (drill != null) UnityEngine.Object.Destroy(drill);
                SbDinoFx dino = returner.GetComponent<SbDinoFx>();
                if (dino != null) UnityEngine.Object.Destroy(dino);
                SbLog.Once("rtz", string.Format("Return to Zero undid player {0}'s STEEL BALL RUN effects on player {1}.", attacker.playerID, returner.playerID));
            }
            catch (Exception e) { SbLog.Warn("rtz", "Return to Zero cleanup: " + e.Message); }
        }
    }

    /// <summary>Deterministic roll in [0, 1) hashed from four floats and a salt.</summary>
    internal static class SbRoll
    {
        /// <summary>
        /// Both fields share offset 0, so writing F and reading U gives the float's raw bit pattern
        /// with no numeric conversion. As a result, 0f and -0f feed different bits into the hash.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct Bits
        {
            [FieldOffset(0)] public float F;
            [FieldOffset(0)] public uint U;
        }

        private static uint Mix(uint h, float f)
        {
            Bits b = default(Bits);
            b.F = f;
            uint bits = b.U;
            for (int i = 0; i < 4; i++)
            {
                // Folds the value in one byte at a time, low byte first: xor the byte in, then
                // multiply by the constant.
                h ^= (bits >> (i * 8)) & 255u;
                h *= 16777619u;
            }
            return h;
        }

        internal static float Of(float a, float b, float c, float d, int salt)
        {
            uint e = (Mix(Mix(Mix(Mix(2166136261u, a), b), c), d) ^ (uint)salt) * 16777619u;
            // Two xor-shift-and-multiply rounds spread the high bits into the low ones before the
            // modulo takes them.
            uint f = (e ^ (e >> 15)) * 2246822519u;
            // The modulo keeps 100000 steps. For example, f = 123456789 leaves 56789 and a roll of
            // 0.56789. The largest possible result is 0.99999.
            return (f ^ (f >> 13)) % 100000u / 100000f;
        }
    }

    /// <summary>
    /// Lucky Shot: a Stand gun kind. The next shot after arming gets extra damage and, for Hey Ya!,
    /// a homing correction; Mandom gets its own damage multiplier.
    /// </summary>
    internal static class SbLucky
    {
        /// <summary>
        /// Stays -1 until Register succeeds. A negative value turns Arm into a no-op.
        /// </summary>
        internal static int Kind = -1;
        internal static void Register()
        {
            Kind = StandGun.Register(
                new StandGun.Kind
                {
                    Name = "Lucky Shot", Glow = SbColors.A(SbColors.Lucky, 0.6f), GlowSize = 1.1f,
                    OnBullet = OnBullet,
                    OnHitFx = delegate(Player o, Player t, Vector2 pt) { Fx.Star(pt, 1.6f, SbColors.A(SbColors.Lucky, 0.9f), 0.3f); Fx.Ring(pt, 0.3f, 2.2f, SbColors.A(SbColors.Lucky, 0.7f), 0.25f); }
                });
            if (Kind < 0) Plugin.Log?.LogWarning(
                "[STEEL BALL RUN] StandGun is full: Hey Ya!'s and Mandom's lucky shots are off.");
        }
        internal static void Arm(Player p, float seconds)
        {
            if (Kind >= 0 && p != null) StandGun.Arm(p, Kind, 1, seconds);
        }
        private static void OnBullet(GameObject bullet, Player owner)
        {
            // These defaults apply to owners with neither effect: unchanged damage and a homing of
            // 260. Hey Ya! is checked first, so it wins if both components are present.
            float damage = 1f, homing = 260f;
            if (owner != null && owner.GetComponent<SbHeyYaEffect>() != null)
            {
                damage = Mathf.Clamp(SbP7Cfg.HyLucky.Value, 0.5f, 4f);
                // Config values are clamped. For example, a lucky multiplier of 6 becomes 4, and a
                // homing of 2000 becomes 1440. Mandom keeps the default homing.
                homing = Mathf.Clamp(SbP7Cfg.HyHoming.Value, 0f, 480f * 3f);
            }
            else if (owner != null && owner.GetComponent<SbMandomEffect>() != null)
            {
                damage = Mathf.Clamp(SbP7Cfg.MdForesight.Value, 0.5f, 4f);
            }
            ProjectileHit hit = bullet.GetComponent<ProjectileHit>();
            if (hit != null) hit.damage *= damage;
            // A homing of 0 adds no homing component, and a bullet that already has one does not
            // get a second.
            if (homing > 0f && bullet.GetComponent<SbHoming>() == null) bullet.AddComponent<SbHoming>().Init(owner, homing);
            SbLog.Once("lucky_shot", string.Format("Lucky shot set up for the first time (x{0:0.##}, homing {1:0}).", damage, homing));
        }
    }
}
