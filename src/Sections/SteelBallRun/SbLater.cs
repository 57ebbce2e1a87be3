/*
 * Runs callbacks once a delay has passed. After stamps each one with Time.time plus the delay
 * (negative delays count as zero) and makes sure the runner exists, because the runner's Update is
 * what calls Tick every frame. Clear drops every pending job without running it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using StandverseCards.Core;

namespace StandverseCards.Sections.SteelBallRun
{
    //  delayed actions, run from the runner's Update once their time has come
    internal static class SbLater
    {
        struct Job { public float At; public Action Run; }
        static readonly List<Job> Jobs = new List<Job>();
        static readonly List<Job> Due = new List<Job>();

        internal static void After(float seconds, Action run)
        {
            if (run == null) { return; }
            SbSbrRunner.Ensure();
            Jobs.Add(new Job { At = Time.time + Mathf.Max(0f, seconds), Run = run });
        }

        internal static void Tick()
        {
            if (Jobs.Count == 0) { return; }
            float now = Time.time;
            Due.Clear();
            // Due jobs are moved out of Jobs before any of them runs, so a callback can call After
            // safely; its new job waits for a later Tick even with zero delay. Both loops scan
            // backwards, so jobs that come due in the same Tick run in the order they were added.
            for (int i = Jobs.Count - 1; i >= 0; i--)
            {
                if (Jobs[i].At > now) { continue; }
                Due.Add(Jobs[i]);
                Jobs.RemoveAt(i);
            }
            for (int i = Due.Count - 1; i >= 0; i--)
            {
                // A callback that throws is only logged, so the rest of the due jobs still run.
                try { Due[i].Run(); }
                catch (Exception e) { SbLog.Warn("later", "Delayed hit failed: " + e.Message); }
            }
            Due.Clear();
        }

        internal static void Clear() { Jobs.Clear(); }
    }
}
