// Stand-in for ModdingUtils (shared modding helpers): the mod only imports its namespaces and calls none of it.
namespace ModdingUtils.Extensions
{
    public class CharacterStatModifiersAdditionalData { }
}

namespace ModdingUtils.RoundsEffects
{
    public abstract class HitEffect : UnityEngine.MonoBehaviour { }
}

namespace ModdingUtils.MonoBehaviours
{
    public abstract class ReversibleEffect : UnityEngine.MonoBehaviour { }
}
