// Stand-in for UnboundLib.Cards (modded cards): builds a card object, fills its CardInfo and adds it to the card pool.
using System;
using System.Linq;
using UnityEngine;

namespace UnboundLib.Cards
{
    public abstract class CustomCard : MonoBehaviour
    {
        public CardInfo cardInfo;
        public Gun gun;
        public ApplyCardStats cardStats;
        public CharacterStatModifiers statModifiers;
        public Block block;

        public virtual void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) { }
        public abstract void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats);
        public virtual void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        protected abstract string GetTitle();
        protected abstract string GetDescription();
        protected abstract CardInfo.Rarity GetRarity();
        protected abstract CardInfoStat[] GetStats();
        protected abstract CardThemeColor.CardThemeColorType GetTheme();
        protected abstract GameObject GetCardArt();
        public virtual string GetModName() => "Modded";

        public static void BuildCard<T>() where T : CustomCard => BuildCard<T>(null);

        /// <summary>Builds the card object (CardInfo, Gun, ApplyCardStats, CharacterStatModifiers, Block, T),
        /// fills CardInfo from T's getters, runs SetupCard, adds the card to CardChoice's pool, then calls back.</summary>
        public static void BuildCard<T>(Action<CardInfo> callback) where T : CustomCard
        {
            var go = new GameObject("__" + typeof(T).Name);
            UnityEngine.Object.DontDestroyOnLoad(go);
            var card = go.AddComponent<T>();
            card.cardInfo = go.AddComponent<CardInfo>();
            card.gun = go.AddComponent<Gun>();
            card.cardStats = go.AddComponent<ApplyCardStats>();
            card.statModifiers = go.AddComponent<CharacterStatModifiers>();
            card.block = go.AddComponent<Block>();
            var info = card.cardInfo;
            info.cardName = card.GetTitle();
            info.cardDestription = card.GetDescription();
            info.rarity = card.GetRarity();
            info.cardStats = card.GetStats();
            info.colorTheme = card.GetTheme();
            info.cardArt = card.GetCardArt();
            info.sourceCard = info;
            go.name = "__" + card.GetModName() + "__" + info.cardName;
            card.SetupCard(info, card.gun, card.cardStats, card.statModifiers, card.block);
            var pool = CardChoice.instance;
            pool.cards = (pool.cards ?? new CardInfo[0]).Append(info).ToArray();
            callback?.Invoke(info);
        }
    }
}
