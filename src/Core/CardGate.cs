using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using StandverseCards.Util;
using UnboundLib.Cards;
using UnityEngine;

namespace StandverseCards.Core
{
    internal static class CardGate
    {
        // Cards that replace the gun; a player holding one is offered none of them.
        // Every gun replacer registered with Slots is added to the built-in names.
        static List<string> BuildGunReplacers()
        {
            // Built once in the static initialiser, so gun replacers added to Slots later are not
            // picked up.
            var list = new List<string>
            {
                "Razor", "Pulse Fist", "Black Bird", "Energy Discharge", "Azazel's Soul", "Emperor",
            };
            foreach (var gr in Slots.GunReplacers)
                if (!string.IsNullOrEmpty(gr) && !list.Contains(gr)) list.Add(gr);
            return list;
        }

        internal static readonly List<string> GunReplacers = BuildGunReplacers();

        // OR-requirements: the card is only offered to a player holding at least one of these.
        private static readonly Dictionary<string, string[]> Requires =
            new Dictionary<string, string[]>();

        // Groups of cards that exclude one another.
        private static readonly List<string[]> ExclusiveGroups = new List<string[]>();

        // AND-requirements: one group per requirement (each group OR-ed inside, joined AND).
        private static readonly Dictionary<string, string[][]> RequiresEach =
            new Dictionary<string, string[][]>();

        // Rule-based availability: the card is only offered to players the predicate
        // returns true for.
        private static readonly Dictionary<string, Func<Player, bool>> Rules =
            new Dictionary<string, Func<Player, bool>>();

        /// <summary>
        /// A second registration for the same card replaces the first instead of merging with it.
        /// </summary>
        internal static void RequireAny(string card, params string[] anyOf) => Requires[card] = anyOf;

        /// <summary>Register a by-player rule: the card is only offered to players the
        /// predicate returns true for.</summary>
        internal static void RequireRule(string card, Func<Player, bool> rule) => Rules[card] = rule;
        /// <summary>
        /// An empty inner group can never be met, so the card is never offered.
        /// </summary>
        internal static void RequireEach(string card, params string[][] groups) => RequiresEach[card] = groups;
        internal static void Exclusive(params string[] group) => ExclusiveGroups.Add(group);

        internal static bool Has(Player p, string cardName)
        {
            if (p == null || p.data == null || p.data.currentCards == null) return false;
            foreach (var c in p.data.currentCards)
                if (c != null && c.cardName == cardName) return true;
            return false;
        }

        // True for cards defined in this assembly.
        static bool IsOurs(CardInfo card)
        {
            var cc = card != null ? card.GetComponent<CustomCard>() : null;
            return cc != null && cc.GetType().Assembly == typeof(CardGate).Assembly;
        }

        internal static bool Allowed(CardInfo card, Player p)
        {
            // With no card or no picker there is nothing to judge, so the draw is left alone.
            if (card == null || p == null) return true;

            // Slot-based narrowing first.
            if (!Slots.Allowed(card, p)) return false;

            // Stand requirements.
            if (!StandRules.Allowed(card, p)) return false;

            string n = card.cardName;

            // ---- single-instance cards of ours are offered only once ----------
            if (!card.allowMultiple && IsOurs(card) && Has(p, n)) return false;

            // Gun replacers are mutually exclusive.
            if (GunReplacers.Contains(n))
                foreach (string gr in GunReplacers)
                    if (Has(p, gr)) return false;

            string[] req;
            if (Requires.TryGetValue(n, out req))
            {
                bool ok = false;
                foreach (string r in req)
                {
                    if (Has(p, r)) { ok = true; break; }
                }
                if (!ok) return false;
            }

            // AND-requirements (each inner group OR-ed)
            string[][] groups;
            if (RequiresEach.TryGetValue(n, out groups))
                foreach (string[] grp in groups)
                {
                    bool ok = false;
                    foreach (string r in grp)
                        if (Has(p, r)) { ok = true; break; }
                    if (!ok) return false;
                }

            // Mutually exclusive group: holding any other member excludes the card.
            foreach (string[] grp in ExclusiveGroups)
            {
                if (Array.IndexOf(grp, n) < 0) continue;
                foreach (string other in grp)
                    if (other != n && Has(p, other)) return false;
            }

            // Per-player rule.
            // A misbehaving predicate must not wedge the draft — default to allowed.
            Func<Player, bool> rule;
            if (Rules.TryGetValue(n, out rule))
            {
                // A predicate that throws is ignored and the card stays available, so the draft is
                // not blocked.
                try { if (!rule(p)) return false; } catch { /* default allow */ }
            }

            return true;
        }
    }

    // Offer-time filter: a drawn card the picker may not take is redrawn, up to 60 times.
    [HarmonyPatch(typeof(CardChoice), "GetRanomCard")]
    internal static class CardGatePatch
    {
        /// <summary>
        /// Set while the original draw runs again, because that call would fire this postfix again
        /// and recurse.
        /// </summary>
        private static bool rerolling;

        // The original draw, invoked by reflection for each reroll.
        static readonly System.Reflection.MethodInfo Original =
            AccessTools.Method(typeof(CardChoice), "GetRanomCard");
        // pickerType 0 means a team pick: pickrID is then a team id.
        static readonly System.Reflection.FieldInfo PickerTypeField =
            AccessTools.Field(typeof(CardChoice), "pickerType");

        static Player Picker(CardChoice cc)
        {
            var pm = PlayerManager.instance;
            if (cc == null || pm == null || pm.players == null) return null;
            int id = cc.pickrID;
            if (id < 0) return null;

            object type = PickerTypeField != null ? PickerTypeField.GetValue(cc) : null;
            // pickerType is read by reflection; a missing field makes every pick count as a player
            // pick.
            if (type != null && Convert.ToInt32(type) == 0)
            {
                // Team pick: the first player of the picking team.
                var teams = pm.GetPlayersInTeam(id);
                // In a team pick only the first team member's cards are checked.
                return (teams != null && teams.Length > 0) ? teams[0] : null;
            }
            // Player pick: the player at that index, else the player with that id.
            Player byId = (id < pm.players.Count) ? pm.players[id] : null;
            // Index lookup first; the id lookup covers lists whose order does not match player
            // ids.
            return byId != null ? byId : Players.ById(id);
        }

        static void Postfix(CardChoice __instance, ref GameObject __result)
        {
            if (rerolling || Original == null || __instance == null || __result == null) return;
            rerolling = true;
            try
            {
                Player p = Picker(__instance);
                if (p == null) return;
                // The cap keeps the loop finite when nothing is allowed; after 60 rerolls the last
                // draw is offered even if disallowed.
                for (int guard = 0; guard < 60 && __result != null; guard++)
                {
                    if (CardGate.Allowed(__result.GetComponent<CardInfo>(), p)) break;
                    var next = Original.Invoke(__instance, null) as GameObject;
                    // A null draw keeps the previous, disallowed card instead of offering nothing.
                    if (next == null) break;
                    __result = next;
                }
            }
            catch (Exception ex)
            {
                // unwrap the reflection wrapper and log instead of throwing
                var ev = ex.InnerException ?? ex;
                Plugin.Log?.LogWarning("Card gate reroll failed: " + ev.Message);
            }
            finally
            {
                rerolling = false;
            }
        }
    }
}
