/*
 * Tracks which Holy Corpse parts each player holds and rebuilds what depends on them. Give, Take
 * and Reset edit a static playerID-to-parts map. Each edit recounts the total, bumps Version,
 * mirrors counts into SbHolyCount components, and calls RefreshAll. RefreshAll adds or removes the
 * Love Train and Tusk Act 3 effects, updates the stand theme and plays awaken beats. On a death,
 * only the victim's own peer decides where the newest part goes. It then runs SbHlSteal or
 * SbHlDrop locally and sends the same call to the other peers, so every peer applies identical
 * edits. Init registers the game start and end hooks once, and both hooks wipe everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using StandverseCards.Util;
using StandverseCards.Core;
using StandverseCards.Cards;
using StandverseCards.Sections.OverHeaven;

namespace StandverseCards.Sections.SteelBallRun
{
    /// <summary>Holy Corpse: carried parts, the stand scaling with them, the stand theme and awaken beat on a
    /// change, and a part lost on death. State changes bump @Version.</summary>
    internal static class SbHoly
    {
        /// <summary>
        /// Matches the nine entries of PartNames; part ids run from 0 to 8.
        /// </summary>
        internal const int MaxParts = 9;

        /// <summary>Part names, indexed by part id.</summary>
        internal static readonly string[] PartNames =
            { "Left Arm", "Eyes", "Spine", "Heart", "Ears", "Right Arm", "Legs", "Torso", "Head" };

        /// <summary>
        /// Gold tints dropped-part labels and Act beats; Lost tints the "-part" text shown over a
        /// robbed victim.
        /// </summary>
        internal static readonly Color Gold = new Color(1f, 0.84f, 0.35f, 1f);
        internal static readonly Color Lost = new Color(1f, 0.4f, 0.32f, 1f);

        /// <summary>playerID -> part ids held, newest last.</summary>
        private static readonly Dictionary<int, List<int>> Held = new Dictionary<int, List<int>>();
        /// <summary>
        /// The numeric values 0 and 1 serve as the kind in Key.
        /// </summary>
        private enum Grant { LoveTrain, TuskAct3 }
        /// <summary>
        /// Records only the effects this class added itself, so revoking never removes a component
        /// that came from elsewhere.
        /// </summary>
        private static readonly HashSet<long> Granted = new HashSet<long>();
        /// <summary>
        /// Last form and tier seen per player by Refresh; a missing entry reads as null and 0, so a
        /// first refresh counts as a change.
        /// </summary>
        private static readonly Dictionary<int, string> ShownForm = new Dictionary<int, string>();
        private static readonly Dictionary<int, int> ShownTier = new Dictionary<int, int>();
        /// <summary>
        /// Cached total of parts across all players, recomputed in Changed and zeroed in Reset;
        /// several queries return early when it is zero.
        /// </summary>
        private static int held;
        private static bool hooked;
        private static bool quiet;           // reset path: no awaken beat

        /// <summary>The rolling version the stand state rides on; bumps on every change.</summary>
        internal static int Version { get; private set; }

        /// <summary>
        /// True when any player on this peer's map holds at least one part.
        /// </summary>
        internal static bool AnyHeld => held > 0;

        /// <summary>
        /// Out-of-range ids fall back to a generic name instead of indexing past the array.
        /// </summary>
        internal static string NameOf(int part) => part >= 0 && part < MaxParts ? PartNames[part] : "corpse part";

        /// <summary>The sprite for a part, falling back to a dot.</summary>
        internal static Sprite PartSprite(int part) =>
            Fx.Sprite("sb_corpse" + Mathf.Clamp(part, 0, MaxParts - 1), 0.5f, 0.5f) ?? Visuals.DotSprite;

        /// <summary>
        /// Skips the lookup entirely while nobody holds parts.
        /// </summary>
        internal static int Parts(Player p) =>
            p != null && held > 0 && Held.TryGetValue(p.playerID, out var l) ? l.Count : 0;

        /// <summary>
        /// Returns the map's own list, newest last; OnDeath reads its last element, so callers
        /// should not reorder it.
        /// </summary>
        internal static List<int> PartsOf(Player p) =>
            p != null && Held.TryGetValue(p.playerID, out var l) ? l : null;

        /// <summary>
        /// Scans every player's list, so the cost grows with the number of holders.
        /// </summary>
        internal static bool IsHeld(int part)
        {
            foreach (var kv in Held)
                if (kv.Value.Contains(part))
                    return true;
            return false;
        }

        // --- The Full Body scaling ---

        internal static int FullParts => Mathf.Clamp(SbSbrCfg.ScFullParts.Value, 1, MaxParts);
        /// <summary>
        /// Clamped to 1 to 9 like FullParts, so the config can never require more parts than exist.
        /// </summary>
        internal static int LoveTrainParts => Mathf.Clamp(SbSbrCfg.ScLtParts.Value, 1, MaxParts);

        /// <summary>The stand "level" 0..FullParts; 0 = base stand.</summary>
        internal static int Level(Player p) =>
            held > 0 && SbSbrCfg.ScStandBoosts.Value ? Mathf.Min(Parts(p), FullParts) : 0;

        /// <summary>
        /// Level as a fraction of the full body. Example: FullParts 4 and two parts give 0.5; no
        /// parts gives 0.
        /// </summary>
        internal static float F(Player p)
        {
            int l = Level(p);
            return l > 0 ? (float)l / FullParts : 0f;
        }

        /// <summary>Damage multiplier growing with each part held.</summary>
        internal static float DamageMult(Player p) =>
            1f + Mathf.Clamp(SbSbrCfg.ScPerPart.Value, 0f, 0.5f) * Mathf.Min(Parts(p), MaxParts);

        /// <summary>1 below the full body, 2 at the full body, 0 without parts.</summary>
        internal static int TuskActs(Player p)
        {
            // Example: with FullParts 4, levels 1 to 3 give 1, level 4 gives 2, and no parts or
            // boosts off gives 0.
            int l = Level(p);
            return l <= 0 ? 0 : (l < FullParts ? 1 : 2);
        }

        /// <summary>
        /// Level capped at 2, so three or more parts still give two.
        /// </summary>
        internal static int DoubleShots(Player p) => Mathf.Min(Level(p), 2);

        /// <summary>Love Train needs enough parts and D4C.</summary>
        internal static bool LoveTrainFor(Player p) =>
            p != null && held > 0 && SbSbrCfg.ScLoveTrain.Value && Parts(p) >= LoveTrainParts
            && p.GetComponent<SbD4CEffect>() != null;

        /// <summary>
        /// An empty set skips the hash lookup.
        /// </summary>
        internal static bool IsGranted(Player p, int kind) =>
            p != null && Granted.Count > 0 && Granted.Contains(Key(p.playerID, kind));

        internal static bool GrantedTuskAct3(Player p) => IsGranted(p, (int)Grant.TuskAct3);

        /// <summary>
        /// Packs the id above four bits for the kind. Example: player 3, kind 1 gives 48 | 1 = 49.
        /// Keys stay distinct while kinds fit in 0 to 15.
        /// </summary>
        private static long Key(int playerID, int kind) => ((long)playerID << 4) | (uint)kind;

        // --- Lifecycle ---

        internal static void Init()
        {
            // The runner and the ExtraForm hook are reassigned on every call; only the mode hooks
            // are guarded so they register once.
            SbHolyRunner.Ensure();
            StandRules.ExtraForm = ExtraForm;
            if (hooked)
                return;
            hooked = true;
            // GameStart and GameEnd: parts, grants and themes all go.
            GameModeManager.AddHook(GameModeHooks.HookGameStart, OnGameStart);
            // Both hooks are coroutines that reset and finish immediately.
            GameModeManager.AddHook(GameModeHooks.HookGameEnd, OnGameEnd);
        }

        private static IEnumerator OnGameStart(IGameModeHandler gm)
        {
            Reset("game start");
            yield break;
        }

        private static IEnumerator OnGameEnd(IGameModeHandler gm)
        {
            Reset("game end");
            yield break;
        }

        /// <summary>
        /// Wipes relics and parts, then still syncs counters and refreshes players so granted
        /// effects are revoked. Quiet suppresses fades and awaken beats during the refresh, and the
        /// finally block clears it even when a step throws.
        /// </summary>
        internal static void Reset(string why)
        {
            try
            {
                SbRelic.Wipe();
                Held.Clear();
                held = 0;
                Version++;
                SbHolyCount.Sync();
                quiet = true;          // no awaken beats at wipe time
                RefreshAll();
                SbLog.Once("holy_reset", "Holy Corpse: the corpse parts were reset (" + why + ").");
            }
            catch (Exception e)
            {
                SbLog.Warn("holy_reset", "Holy Corpse reset: " + e.Message);
            }
            finally
            {
                quiet = false;
            }
        }

        /// <summary>Deterministic apply: a part lives in exactly one list.</summary>
        internal static void Give(int playerID, int part)
        {
            // Unknown ids are ignored. Removing the part from every list first keeps each part
            // with one holder, and re-giving a held part to the same player moves it to the newest
            // slot.
            if (part < 0 || part >= MaxParts)
                return;
            foreach (var kv in Held)
                kv.Value.Remove(part);
            if (!Held.TryGetValue(playerID, out var list))
                Held[playerID] = list = new List<int>();
            list.Add(part);
            Changed();
        }

        internal static void Take(int playerID, int part)
        {
            // Only an actual removal counts as a change, so taking a part the player lacks does
            // nothing.
            if (Held.TryGetValue(playerID, out var list) && list.Remove(part))
                Changed();
        }

        private static void Changed()
        {
            // Recounts from scratch rather than adjusting, so Give's move between lists cannot
            // drift the total.
            held = 0;
            foreach (var kv in Held)
                held += kv.Value.Count;
            Version++;
            SbHolyCount.Sync();
            RefreshAll();
        }

        // --- Recompute: both grants, the stand switch and the theme, with the awaken beat on a change ---

        internal static void RefreshAll()
        {
            // Each player refreshes in its own try block, so one failing player does not stop the
            // rest.
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null)
                return;
            foreach (var p in pm.players)
            {
                if (p == null)
                    continue;
                try
                {
                    Refresh(p);
                }
                catch (Exception e)
                {
                    SbLog.Warn("holy_refresh", "Holy Corpse refresh: " + e.Message);
                }
            }
        }

        private static void Refresh(Player p)
        {
            // Each flag is true only when this call added or revoked that effect.
            bool ltWant = GrantIf<OhLoveTrainEffect>(p, (int)Grant.LoveTrain, LoveTrainFor(p));
            bool t3Want = GrantIf<SbTuskAct3Effect>(p, (int)Grant.TuskAct3, SbTusk.Tier(p) >= 3);

            string form = StandRules.ExtraFormOf(p);
            ShownForm.TryGetValue(p.playerID, out string prev);
            int tier = SbTusk.Tier(p);
            ShownTier.TryGetValue(p.playerID, out int prevTier);
            // Tier is stored on every call, even when the method returns early below, so prevTier
            // always means the previous refresh's tier.
            ShownTier[p.playerID] = tier;

            // Nothing changed: the form is the same and no grant moved.
            if (form == prev && !ltWant && !t3Want)
                return;
            ShownForm[p.playerID] = form;

            var spirit = StandSpirit.Of(p);
            if (spirit != null)
                spirit.Theme = StandRules.Theme(p);

            // No beat on a wipe, when the form is lost, or when only a grant changed. Example:
            // tier rising from 1 to 2 with form "Tusk Act 2" plays "ACT 2"; reaching tier 1 plays
            // nothing.
            if (quiet || form == null || form == prev)
                return;
            // Love Train's own beat, else the Act beat when this was an act up.
            if (form == "D4C Love Train")
                SbHolyFx.Awaken(p, "LOVE TRAIN", OhColors.Light, true);
            else if (tier > prevTier && tier >= 2)
                SbHolyFx.Awaken(p, "ACT " + tier, Gold, false);
        }

        private static bool GrantIf<T>(Player p, int kind, bool want) where T : Component
        {
            long k = Key(p.playerID, kind);
            bool had = Granted.Contains(k);
            // When the player owns a real copy of this effect through a card, the grant record is
            // dropped and the component is left alone, because the card owns it.
            if (Copies.Of(p, typeof(T).FullName) > 0)
            {
                if (had)
                    Granted.Remove(k);
                return false;
            }
            var comp = p.GetComponent<T>();
            // Adds only when wanted, not already granted and not already present; an existing
            // component from elsewhere gets no grant record.
            if (want && !had && comp == null)
            {
                p.gameObject.AddComponent<T>();
                Granted.Add(k);
                SbLog.Once("holy_grant_" + kind, $"Holy Corpse: player {p.playerID} awakened ({typeof(T).Name}, {Parts(p)} parts).");
                return true;
            }
            // Revokes only recorded grants, destroying the component and playing a fade unless
            // resetting.
            if (!want && had)
            {
                Granted.Remove(k);
                if (comp != null)
                    UnityEngine.Object.Destroy(comp);
                if (!quiet)
                    SbHolyFx.Fade(p);
                return true;
            }
            return false;
        }

        /// <summary>The evolved form's name: D4C Love Train when granted, else Tusk Act 2 or Act 3 above the card's own tier.</summary>
        private static string ExtraForm(Player p)
        {
            // No parts anywhere, or no player, means no extra form.
            if (held == 0 || p == null)
                return null;
            if (IsGranted(p, (int)Grant.LoveTrain))
                return "D4C Love Train";
            // Owning Tusk Act 4 suppresses the lower-act forms.
            if (TuskActs(p) <= 0 || CardGate.Has(p, "Tusk Act 4"))
                return null;
            int cardTier = SbTusk.CardTier(p);
            int want = SbTusk.Tier(p);
            // The form names a higher act only when parts lift the tier above the card's own.
            // Example: card tier 1 and tier 3 give "Tusk Act 3"; equal tiers give null.
            if (cardTier <= 0 || want <= cardTier)
                return null;
            return want >= 3 ? "Tusk Act 3" : "Tusk Act 2";
        }

        // --- Death: the newest part goes to the killer, or drops where the victim died ---

        internal static void OnDeath(CharacterData data)
        {
            // Returns when the character is already marked dead, or not playing, or when no parts
            // exist at all.
            if (held == 0 || data == null || !data.isPlaying || data.dead)
                return;
            var victim = data.player;
            var list = PartsOf(victim);
            // Only the victim's local peer decides, so a single outcome is broadcast.
            if (victim == null || list == null || list.Count == 0 || !Players.IsLocal(data))
                return;                          // the victim's own peer reacts, everyone sees the result
            // The newest part is the one lost.
            int part = list[list.Count - 1];     // the newest one goes
            var killer = data.lastSourceOfDamage;
            // A self-kill, no source or a teammate source all fall through to the drop path.
            if (killer != null && killer != victim && killer.data != null && killer.teamID != victim.teamID)
            {
                SbHlSteal(victim.playerID, killer.playerID, part);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(SbHoly), nameof(SbHlSteal), victim.playerID, killer.playerID, part);
                return;
            }
            // No enemy killer: the part drops where the victim died and can be collected there.
            var at = SbSbrUtil.OpenAir(MapBounds.Clamp((Vector2)victim.transform.position + Vector2.up * 0.5f, 3f), 0.8f);
            // The relic id is reserved once here and sent with the drop, so every peer creates the
            // relic under the same id.
            int id = SbOrb.ReserveIds(1);
            // Applied locally first, then relayed to the other peers with identical arguments.
            SbHlDrop(victim.playerID, id, part, at.x, at.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SbHoly), nameof(SbHlDrop), victim.playerID, id, part, at.x, at.y);
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void SbHlSteal(int victimID, int killerID, int part)
        {
            // A missing killer cancels the steal; a missing victim only moves the flight start to
            // the killer's position.
            var victim = Players.ById(victimID);
            var killer = Players.ById(killerID);
            if (killer == null)
                return;
            var from = victim != null ? (Vector2)victim.transform.position : (Vector2)killer.transform.position;
            // Give also removes the part from the victim's list.
            Give(killerID, part);
            SbHolyFx.Fly(killer, from, part);
            if (victim != null)
                SbHolyText.Show(from + Vector2.up * 1.6f, "-" + NameOf(part), Lost, 0.75f, 1.3f);
            SbLog.Once("holy_steal", $"Holy Corpse: player {killerID} killed player {victimID} and took the {NameOf(part)}.");
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void SbHlDrop(int victimID, int id, int part, float x, float y)
        {
            var victim = Players.ById(victimID);
            if (victim == null || victim.data == null)
                return;
            // The part leaves the victim's list before its relic is created at the sent position.
            Take(victimID, part);
            var at = new Vector2(x, y);
            SbRelic.Create(victim, id, at, part, victimID);
            SbHolyText.Show(at + Vector2.down * 1.3f, NameOf(part), Gold, 0.8f, 1.4f);
            Sfx.Play("sb_relic", 0.7f, 0.85f);
            SbLog.Once("holy_drop", $"Holy Corpse: player {victimID} died without a killer; the {NameOf(part)} dropped.");
        }
    }

    /// <summary>Per-player count of held parts and the newest one, kept in step with SbHoly.</summary>
    public class SbHolyCount : MonoBehaviour
    {
        /// <summary>
        /// Mirror of the player's list length and last element; -1 means no part.
        /// </summary>
        internal int parts;
        internal int newest = -1;

        /// <summary>
        /// Counters are added only for players with parts, but existing counters are always
        /// updated, so a wipe leaves them at 0 and -1.
        /// </summary>
        internal static void Sync()
        {
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null)
                return;
            foreach (var p in pm.players)
            {
                if (p == null)
                    continue;
                var list = SbHoly.PartsOf(p);
                int count = list != null ? list.Count : 0;
                var counter = p.GetComponent<SbHolyCount>();
                if (counter == null)
                {
                    if (count == 0)
                        continue;
                    counter = p.gameObject.AddComponent<SbHolyCount>();
                }
                counter.parts = count;
                counter.newest = count > 0 ? list[count - 1] : -1;
            }
        }
    }
}
