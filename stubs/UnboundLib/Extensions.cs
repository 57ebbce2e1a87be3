// Stand-in for UnboundLib's extension methods.
using UnityEngine;

namespace UnboundLib.Extensions
{
    public static class GameObjectExtensions
    {
        public static T GetOrAddComponent<T>(this GameObject go) where T : Component => go.GetComponent<T>() ?? go.AddComponent<T>();
    }
}
