// Stand-in for UnboundLib's extension methods: the mod imports the namespace and calls none of them.
namespace UnboundLib.Extensions
{
    public static class GameObjectExtensions { }
}
