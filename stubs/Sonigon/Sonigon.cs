// Stand-in for Sonigon (the game's sound system): the mod only imports its namespaces and plays no Sonigon sound.
namespace Sonigon.Internal
{
    public abstract class SoundParameterBase { }
}

namespace Sonigon
{
    public class SoundEvent : UnityEngine.Object { }
}
