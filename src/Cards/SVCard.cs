/*
 * Base types and helpers for cards. During SetupCard, SVCard copies its AllowMultiple flag into
 * the CardInfo and then calls the Stats hook, which subclasses override to change gun, player or
 * block stats. Art, rarity and mod name come from the Art, NormalRarity and Section members.
 * StatCard does nothing when added to or removed from a player. ComponentCard<T> attaches a T when
 * added and destroys it only when the last copy goes, using per-player counts that Copies keeps in
 * SVCopies. S builds CardInfoStat rows and percentage text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib.Cards;
using StandverseCards.Util;

namespace StandverseCards.Cards
{
    internal static class S
    {
        /// <summary>
        /// Good and Bad differ only in the positive flag; both set simepleAmount to notAssigned.
        /// </summary>
        internal static CardInfoStat Good(string stat, string amount)
        {
            return new CardInfoStat { positive = true, stat = stat, amount = amount, simepleAmount = CardInfoStat.SimpleAmount.notAssigned };
        }
        internal static CardInfoStat Bad(string stat, string amount)
        {
            return new CardInfoStat { positive = false, stat = stat, amount = amount, simepleAmount = CardInfoStat.SimpleAmount.notAssigned };
        }
        /// <summary>
        /// Turns a multiplier into signed percent text rounded to a whole number: 1.25 gives
        /// "+25%", 0.7 gives "-30%", and 1 gives "+0%".
        /// </summary>
        internal static string Pct(float multiplier)
        {
            float percent = (multiplier - 1f) * 100f;
            return (percent >= 0f ? "+" : "-") + Mathf.Abs(percent).ToString("0") + "%";
        }
    }

    public abstract class SVCard : CustomCard
    {
        protected abstract string Art { get; }
        protected abstract string Section { get; }
        protected virtual CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected virtual bool AllowMultiple { get { return false; } }

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
            CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = AllowMultiple;
            Stats(gun, statModifiers, block);
        }

        protected virtual void Stats(Gun gun, CharacterStatModifiers stats, Block block) { }

        protected override GameObject GetCardArt() { return CardArt.Get(Art); }
        protected override CardInfo.Rarity GetRarity() { return Plugin.Rarity(NormalRarity); }
        public override string GetModName() { return Section; }

        /// <summary>
        /// Returns the player's existing T or adds one; the cast to object makes the null test a
        /// plain reference check rather than Unity's overloaded equality.
        /// </summary>
        protected static T Ensure<T>(Player p) where T : Component
        {
            T c = p.gameObject.GetComponent<T>();
            if ((object)c == null) c = p.gameObject.AddComponent<T>();
            return c;
        }

        /// <summary>
        /// DestroyImmediate removes the component at once, so a GetComponent call later in the same
        /// frame no longer finds it.
        /// </summary>
        protected static void Drop<T>(Player p) where T : Component
        {
            T c = p.gameObject.GetComponent<T>();
            if (c != null) UnityEngine.Object.DestroyImmediate(c);
        }
    }

    public abstract class StatCard : SVCard
    {
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
    }

    /// <summary>
    /// Per-player map from a key string to a copy count; Copies.Change stores only counts above
    /// zero.
    /// </summary>
    public class SVCopies : MonoBehaviour
    {
        internal readonly Dictionary<string, int> N = new Dictionary<string, int>();
    }

    internal static class Copies
    {
        internal static int Of(Player p, string key)
        {
            if (p == null) return 0;
            SVCopies c = p.GetComponent<SVCopies>();
            int n;
            return c != null && c.N.TryGetValue(key, out n) ? n : 0;
        }

        /// <summary>
        /// The key is the type's full name; when no count is stored but a T is present, it reports
        /// 1.
        /// </summary>
        internal static int Of<T>(Player p) where T : Component
        {
            if (p == null) return 0;
            int n = Of(p, typeof(T).FullName);
            return n > 0 ? n : (p.GetComponent<T>() != null ? 1 : 0);
        }

        /// <summary>
        /// Clamps the count to at least 1 and at most max, with any max below 1 treated as 1: a
        /// count of 0 gives 1, and a count of 5 with max 3 gives 3.
        /// </summary>
        internal static int Capped<T>(Player p, int max) where T : Component
        {
            return Mathf.Clamp(Of<T>(p), 1, Mathf.Max(1, max));
        }

        /// <summary>
        /// Adds SVCopies on first use and floors the result at 0; a key that reaches 0 is removed,
        /// so a count of 1 with delta -1 drops the entry and returns 0.
        /// </summary>
        internal static int Change(Player p, string key, int delta)
        {
            if (p == null) return 0;
            SVCopies c = p.GetComponent<SVCopies>() ?? p.gameObject.AddComponent<SVCopies>();
            int n;
            c.N.TryGetValue(key, out n);
            n = Mathf.Max(0, n + delta);
            if (n == 0) c.N.Remove(key); else c.N[key] = n;
            return n;
        }
    }

    public abstract class ComponentCard<T> : SVCard where T : Component
    {
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;
            Copies.Change(player, typeof(T).FullName, +1);
            Ensure<T>(player);
        }

        /// <summary>
        /// With two copies held, removing one leaves the count at 1 and keeps T; only the removal
        /// that brings the count to 0 destroys the component.
        /// </summary>
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;
            if (Copies.Change(player, typeof(T).FullName, -1) <= 0) Drop<T>(player);
        }
    }
}
