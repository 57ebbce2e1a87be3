/*
 * Binds the Stand settings, creates one persistent director object, and clears Stand state at
 * battle start and point end. Ten times a second of unscaled time, the director compares every
 * player's Stand signature with the last one seen. On a change it releases the effects of a lost
 * card and adds, removes or re-themes the player's spirit. Each frame it also ticks time stop and
 * rush. Each call into another system is wrapped so that a failure logs one warning instead of
 * stopping the rest.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace StandverseCards.Core
{
    // Shared Stand setup: config, the director object, and cleanup at battle and point boundaries.
    internal static class StandCore
    {
        /// <summary>
        /// Kept as entries so readers always see the current value. They stay null until BindConfig
        /// runs.
        /// </summary>
        internal static ConfigEntry<float> TimeStopTint, SpiritOpacity;

        internal static void BindConfig(ConfigFile cfg)
        {
            TimeStopTint = cfg.Bind("STAND CORE", "TimeStopScreenTint", 0.38f,
                "How strongly the stopped world turns into the anime colour negative (0 = off, 0.38 or more = the full negative; lower mixes it with the normal picture).");
            SpiritOpacity = cfg.Bind("STAND CORE", "SpiritOpacity", 1.0f,
                "Opacity of the Stand spirits that float behind Stand users (0 = hidden).");
            // Only the value at bind time is copied into StandRules, so later edits to this entry
            // take no effect until it is bound again.
            StandRules.MaxStandCards = cfg.Bind("STAND CORE", "MaxStandCards", 4,
                "Most Stand cards (bases and evolutions) a player holds before no NEW Stand bases are offered; evolutions of owned Stands are always offered. One OVER HEAVEN Stand at most.").Value;
        }

        internal static void Init()
        {
            // Awake sets Instance while AddComponent runs, so a second Init returns here and no
            // second director is created.
            if (StandDirector.Instance != null) return;
            var go = new GameObject("SV_StandDirector");
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<StandDirector>();
        }

        // Battle start: everything from a previous battle is void.
        internal static void OnBattleStart() { ResetAll("battle start"); }

        // A point ended: time stop, rush, gun windows and spirits are reset.
        internal static void OnPointEnd() { ResetAll("point end"); }

        /// <summary>
        /// Each reset has its own try, so one failure doesn't skip the rest. A failed time-stop end
        /// falls back to ForceReleaseAll. Each step has its own warning key, so each step's failure
        /// is logged only once.
        /// </summary>
        private static void ResetAll(string when)
        {
            try { TimeStop.EndAll(); }
            catch (Exception e) { StandLog.Warn("reset_ts", "Time stop reset at " + when + ": " + e); TimeStop.ForceReleaseAll(); }
            try { StandRush.StopAllLocal(); }
            catch (Exception e) { StandLog.Warn("reset_rush", "Rush reset at " + when + ": " + e); }
            try { StandGun.DisarmAll(); }
            catch (Exception e) { StandLog.Warn("reset_gun", "Gun reset at " + when + ": " + e); }
            try { StandSpirit.ResetAll(); }
            catch (Exception e) { StandLog.Warn("reset_spirit", "Spirit reset at " + when + ": " + e); }
        }
    }

    public class StandDirector : MonoBehaviour
    {
        internal static StandDirector Instance;
        private const float PollEvery = 0.1f;
        private float nextPoll;

        private void Awake() { Instance = this; }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
            TimeStop.ForceReleaseAll();
        }

        private void Update()
        {
            // Unscaled time keeps the poll running even when Time.timeScale is 0.
            if (Time.unscaledTime >= nextPoll)
            {
                nextPoll = Time.unscaledTime + PollEvery;
                try { Poll(); } catch (Exception e) { StandLog.Warn("poll", "Stand poll failed: " + e); }
            }
            // If a tick fails, every time stop is released rather than leaving the world stopped.
            try { TimeStop.Tick(); }
            catch (Exception e) { StandLog.Warn("ts_tick", "Time stop tick failed, releasing everything: " + e); TimeStop.ForceReleaseAll(); }
            try { StandRush.Tick(); }
            catch (Exception e) { StandLog.Warn("rush_tick", "Rush tick failed: " + e); }
        }

        private void LateUpdate()
        {
            try { TimeStop.LateTick(); }
            catch (Exception e) { StandLog.Warn("ts_late", "Time stop veil failed: " + e); }
        }

        /// <summary>
        /// The last seen signature per player. The stale list collects destroyed keys because the
        /// dictionary can't be changed while it is being enumerated.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Player, string> lastSig = new System.Collections.Generic.Dictionary<Player, string>();
        private readonly System.Collections.Generic.List<Player> stale = new System.Collections.Generic.List<Player>();

        private void Poll()
        {
            PlayerManager mgr = PlayerManager.instance;
            if (mgr == null || mgr.players == null) return;
            foreach (Player p in mgr.players)
            {
                if (p == null || p.data == null) continue;
                string sig = StandRules.Signature(p);
                string prev;
                lastSig.TryGetValue(p, out prev);
                // On a first sighting there is no entry, so prev is null and is passed on as an
                // empty string.
                if (prev == sig) continue;
                lastSig[p] = sig;
                OnStandsChanged(p, prev ?? "", sig);
            }
            stale.Clear();
            foreach (System.Collections.Generic.KeyValuePair<Player, string> kv in lastSig)
                if (kv.Key == null) stale.Add(kv.Key);
            foreach (Player p in stale) lastSig.Remove(p);
        }

        // A player's Stand cards changed: a lost card releases its time stop, rush and gun window,
        // and the spirit follows the current Stand.
        private static void OnStandsChanged(Player p, string old, string now)
        {
            if (old.Length > 0)
            {
                System.Collections.Generic.HashSet<string> keep = new System.Collections.Generic.HashSet<string>(now.Split('|'));
                // The first id found in old but not in now triggers a single release of all of the
                // player's effects, then the loop breaks. The release is per player, not per card.
                foreach (string sid in old.Split('|'))
                {
                    if (sid.Length > 0 && !keep.Contains(sid))
                    {
                        TimeStop.EndBy(p);
                        StandRush.StopLocal(p);
                        StandGun.Disarm(p, -1);
                        StandLog.Once("lost_" + sid, string.Format("Player {0} lost the Stand card '{1}': its time stop / rush / gun window were released.", p.playerID, sid));
                        break;
                    }
                }
            }
            string stand = StandRules.StandOf(p);
            StandSpirit sp = p.GetComponent<StandSpirit>();
            // With no Stand the spirit is removed. Otherwise it is created if missing, and its
            // theme is refreshed on every change.
            if (stand == null)
            {
                if (sp != null) UnityEngine.Object.Destroy(sp);
                return;
            }
            if (sp == null)
            {
                sp = p.gameObject.AddComponent<StandSpirit>();
                StandLog.Once("spirit_" + stand, string.Format("Stand spirit created for '{0}' (player {1}).", stand, p.playerID));
            }
            sp.Theme = StandRules.Theme(p);
        }
    }
}
