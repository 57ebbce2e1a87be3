/*
 * Patches the OnBlock method of three other mods' effect types with a Harmony prefix. Each type is
 * found by assembly and type name at run time. While the same object also carries the matching
 * fusion effect component, the prefix skips the partner's OnBlock. Install walks the Hooks table
 * and can be called more than once. Each entry keeps its own try count and done flag, so entries
 * that were patched or given up on are skipped on later calls. Each Pre method forwards to Run
 * with the fusion component type to look for, and Run's result decides whether the partner's block
 * effect runs.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

// STOPWATCH / KAMEHAMEHA / THERMAL DETONATOR — the partner mods' own block
// effects stand down while the matching fusion is owned, so a Stand that owns the
// fusion fires only the fusion. Each hook resolves its partner's type BY NAME at
// load and leaves it alone if absent — never a hard reference.
namespace StandverseCards.Sections.StandFusion
{
    internal static class SfPartners
    {
        /// <summary>
        /// Created on the first successful patch and then shared by every hook, so no Harmony
        /// instance exists when no partner is found.
        /// </summary>
        private static Harmony harmony;

        /// <summary>
        /// Per-entry state that Install reads and updates: Tries counts attempts and Done marks a
        /// patched target, and together they decide whether a later Install call retries the entry.
        /// </summary>
        private sealed class Hook
        {
            internal string Key, Asm, Type, Patch;
            internal int Tries;
            internal bool Done;
        }

        // Key (the fusion's mode/effect name) | assembly | type.
        private static readonly Hook[] Hooks = new Hook[]
        {
            new Hook { Key = "Stopwatch", Asm = "MultiverseCards",
                Type = "MultiverseCards.Kits.StopwatchEffect", Patch = nameof(StopwatchPre) },
            new Hook { Key = "Kamehameha", Asm = "AnimeverseCards",
                Type = "AnimeverseCards.Sections.DragonBall.DbKamehamehaEffect", Patch = nameof(KamehamehaPre) },
            new Hook { Key = "Thermal Detonator", Asm = "CrossverseCards",
                Type = "CrossverseCards.Sections.StarWars.SwDetonatorEffect", Patch = nameof(DetonatorPre) }
        };

        // Two tries per hook; two misses = done.
        internal static void Install()
        {
            foreach (Hook hook in Hooks)
            {
                // An entry is retried only while it has had fewer than two attempts. For example,
                // an assembly absent on the first call gets one more chance on the next call and
                // is then dropped.
                if (hook.Done || hook.Tries >= 2) continue;
                hook.Tries++;
                try
                {
                    Assembly asm = FindAssembly(hook.Asm);
                    if (asm == null)
                    {
                        // The absence is logged only on the second miss, because on the first call
                        // the partner may not have loaded yet.
                        if (hook.Tries >= 2)
                            SfLog.Once("partner_absent_" + hook.Key, hook.Asm
                                + " isn't loaded: nothing to stand down for " + hook.Key + ".");
                        continue;
                    }
                    Type t = asm.GetType(hook.Type, false);
                    MethodInfo target = t != null
                        ? AccessTools.DeclaredMethod(t, "OnBlock",
                            Type.EmptyTypes) : null;
                    if (target == null)
                    {
                        // A loaded assembly that lacks the type, or a parameterless declared
                        // OnBlock, will not change on a retry, so the entry is closed at once.
                        hook.Tries = 2;
                        SfLog.Warn("partner_missing_" + hook.Key, "partner hook " + hook.Type
                            + ".OnBlock not found: " + hook.Key + " keeps firing next to its fusion.");
                        continue;
                    }
                    if (harmony == null)
                        harmony = new Harmony("com.cardsmith.rounds.standversecards.standfusion.partners");
                    // The prefix is looked up by the method name stored in the entry, which nameof
                    // keeps in step with the three Pre methods below.
                    harmony.Patch(target, prefix: new HarmonyMethod(
                        AccessTools.Method(typeof(SfPartners), hook.Patch)));
                    hook.Done = true;
                    SfLog.Once("partner_hook_" + hook.Key, "hooked " + hook.Type
                        + ".OnBlock: " + hook.Key + " stands down while its fusion is owned.");
                }
                catch (Exception e)
                {
                    // Any exception also closes the entry for good. The message comes from the
                    // inner exception when there is one.
                    hook.Tries = 2;
                    SfLog.Warn("partner_fail_" + hook.Key, "hooking " + hook.Key
                        + " failed: " + (e.InnerException ?? e).Message);
                }
            }
        }

        private static Assembly FindAssembly(string name)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                // A GetName call that throws skips only that assembly instead of ending the
                // search.
                try { if (a.GetName().Name == name) return a; }
                catch { }
            }
            return null;
        }

        // KEEP the partner's own block path unless its fusion is owned.
        private static bool Run<T>(object instance, string key) where T : Component
        {
            // Harmony prefix contract: true lets the partner's OnBlock run, false skips it. Only a
            // fusion component T on the same GameObject returns false; an instance that is not a
            // Component, or lacks T, leaves the partner unchanged.
            try
            {
                Component self = instance as Component;
                if (self == null || self.GetComponent<T>() == null) return true;
                SfLog.Once("partner_down_" + key, key
                    + "'s own block stood down for its fusion for the first time.");
                return false;
            }
            catch (Exception e)
            {
                SfLog.Warn("partner_run_" + key, key + " stand-down check: " + e.Message);
                // If the check throws, the partner's block is kept, so a failed check does not
                // silence the original effect.
                return true;
            }
        }

        /// <summary>
        /// Harmony binds __instance by name to the patched object. It is typed object because the
        /// partner types are only known by name.
        /// </summary>
        private static bool StopwatchPre(object __instance) { return Run<SfZaWarudoEffect>(__instance, "Stopwatch"); }
        private static bool KamehamehaPre(object __instance) { return Run<SfOraKameEffect>(__instance, "Kamehameha"); }
        private static bool DetonatorPre(object __instance) { return Run<SfThermalEffect>(__instance, "Thermal Detonator"); }
    }
}
