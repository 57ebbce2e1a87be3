// Stand-in for ModdingUtils (shared modding helpers): extra per-player data and the base effect classes.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ModdingUtils.Extensions
{
    public class CharacterStatModifiersAdditionalData { }

    public static class CharacterStatModifiersExtension
    {
        private static readonly ConditionalWeakTable<CharacterStatModifiers, CharacterStatModifiersAdditionalData> data =
            new ConditionalWeakTable<CharacterStatModifiers, CharacterStatModifiersAdditionalData>();
        public static CharacterStatModifiersAdditionalData GetAdditionalData(this CharacterStatModifiers stats) => data.GetOrCreateValue(stats);
    }
}

namespace ModdingUtils.RoundsEffects
{
    public abstract class HitEffect : MonoBehaviour
    {
        public abstract void DealtDamage(Vector2 damage, bool selfDamage, Player damagedPlayer = null);
    }
}

namespace ModdingUtils.MonoBehaviours
{
    /// <summary>An effect on a player that undoes itself when removed: OnStart at Start, OnUpdate each frame, OnOnDestroy at the end.</summary>
    public abstract class ReversibleEffect : MonoBehaviour
    {
        public Player player;
        protected virtual void Awake() { player = GetComponent<Player>(); }
        protected virtual void Start() => OnStart();
        protected virtual void Update() => OnUpdate();
        protected virtual void OnDestroy() => OnOnDestroy();
        public virtual void OnStart() { }
        public virtual void OnUpdate() { }
        public virtual void OnOnDestroy() { }
        public void Destroy() => Object.Destroy(this);
    }
}
