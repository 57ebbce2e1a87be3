// Stand-in for UnboundLib.Cards (modded cards): builds a card object, fills its CardInfo and adds it to the card pool.
using System.Linq;
using UnityEngine;

namespace UnboundLib.Cards
{
    public abstract class CustomCard : MonoBehaviour
    {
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

        /// <summary>Builds the card object (CardInfo, Gun, ApplyCardStats, CharacterStatModifiers, Block, T),
        /// fills CardInfo from T's getters, runs SetupCard, adds the card to CardChoice's pool.</summary>
        public static void BuildCard<T>() where T : CustomCard
        {
            var go = new GameObject("__" + typeof(T).Name);
            UnityEngine.Object.DontDestroyOnLoad(go);
            var card = go.AddComponent<T>();
            var info = go.AddComponent<CardInfo>();
            var gun = go.AddComponent<Gun>();
            var cardStats = go.AddComponent<ApplyCardStats>();
            var statModifiers = go.AddComponent<CharacterStatModifiers>();
            var block = go.AddComponent<Block>();
            info.cardName = card.GetTitle();
            info.cardDestription = card.GetDescription();
            info.rarity = card.GetRarity();
            info.cardStats = card.GetStats();
            info.colorTheme = card.GetTheme();
            info.cardArt = card.GetCardArt();
            go.name = "__" + card.GetModName() + "__" + info.cardName;
            card.SetupCard(info, gun, cardStats, statModifiers, block);
            var pool = CardChoice.instance;
            // UnboundLib builds the card from its card base prefab and registers it with its
            // CardManager. Here the card is only appended to CardChoice's array, so it always
            // stays in the pool.
            pool.cards = (pool.cards ?? new CardInfo[0]).Append(info).ToArray();
        }
    }
}
