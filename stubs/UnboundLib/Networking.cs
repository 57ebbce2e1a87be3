// Stand-in for UnboundLib's networking (RPCs): one machine, offline; the mod runs each RPC here itself, RPC_Others reaches no one.
using System;

namespace UnboundLib.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UnboundRPC : Attribute { }
}

namespace UnboundLib
{
    public static class NetworkingManager
    {
        /// <summary>Sends to the other clients; offline there are none.</summary>
        public static void RPC_Others(Type targetType, string methodName, params object[] data) { }
    }
}
