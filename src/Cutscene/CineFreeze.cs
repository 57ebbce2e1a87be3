using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace StandverseCards.Cutscene
{
    /// <summary>
    /// The full freeze a cinematic may ask for during its hold: no damage lands (except inside the
    /// event window the hooks run in), and Cine.Now stands still, since the frozen game seconds are
    /// added to the host's frozen total. Kept in the host's shared state block.
    /// </summary>
    internal static class CineFreeze
    {
        private static readonly Dictionary<int, float> Until = new Dictionary<int, float>();
        private static float lastT = -1f;
        private static bool patched;

        internal static bool Active { get { Tick(); return lastT >= 0f; } }

        /// <summary>Adds the game time passed since the last call to the frozen total while a freeze runs.</summary>
        internal static void Tick()
        {
            bool on = Time.unscaledTime < CineHostLink.Get(CineHostLink.SFreezeUntil);
            if (lastT >= 0f)
                CineHostLink.Set(CineHostLink.SFrozenTotal, CineHostLink.Get(CineHostLink.SFrozenTotal) + Mathf.Max(0f, Time.time - lastT));
            lastT = on ? Time.time : -1f;
        }

        internal static void Begin(int token, float seconds)
        {
            EnsurePatched();
            Until[token] = Time.unscaledTime + Mathf.Max(0f, seconds);
            Publish();
        }

        internal static void End(int token)
        {
            Until.Remove(token);
            Publish();
        }

        /// <summary>Opens or closes the damage window around a cinematic's own hooks.</summary>
        internal static void Window(bool open) { CineHostLink.Set(CineHostLink.SDamageOk, open ? 1f : 0f); }

        private static void Publish()
        {
            float u = 0f;
            foreach (float v in Until.Values) u = Mathf.Max(u, v);
            CineHostLink.Set(CineHostLink.SFreezeUntil, u);
            Tick();
        }

        internal static void EnsurePatched()
        {
            if (patched) return;
            patched = true;
            // One damage patch per process: a host state that says patched means another copy of the kit holds it.
            if (CineHostLink.Get(CineHostLink.SFreezePatched) > 0.5f) return;
            try
            {
                new Harmony("dalvovik.cutscene.freeze").Patch(AccessTools.Method(typeof(HealthHandler), "DoDamage"),
                    new HarmonyMethod(typeof(CineFreeze), nameof(DamagePrefix)) { priority = Priority.First });
                CineHostLink.Set(CineHostLink.SFreezePatched, 1f);
            }
            catch (Exception e) { Cine.Warn("freeze-patch", "[CINE] freeze: damage patch failed (damage lands during a freeze): " + e.Message); }
        }

        private static bool DamagePrefix()
        {
            return !(Time.unscaledTime < CineHostLink.Get(CineHostLink.SFreezeUntil)) || CineHostLink.Get(CineHostLink.SDamageOk) > 0.5f;
        }
    }
}
