// Stand-in for UnboundLib's networking (RPCs): one machine, offline; RPC runs the [UnboundRPC] method here, RPC_Others reaches no one.
using System;
using System.Linq;
using System.Reflection;

namespace UnboundLib.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UnboundRPC : Attribute
    {
        public string EventID { get; set; }
    }
}

namespace UnboundLib
{
    public static class NetworkingManager
    {
        /// <summary>Runs, on this machine, the static [UnboundRPC] method of <paramref name="targetType"/> named <paramref name="methodName"/>.</summary>
        public static void RPC(Type targetType, string methodName, params object[] data)
        {
            var m = targetType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).FirstOrDefault(x =>
                x.GetCustomAttribute<Networking.UnboundRPC>() is Networking.UnboundRPC a && (a.EventID ?? x.Name) == methodName)
                ?? throw new MissingMethodException(targetType.FullName, methodName);
            m.Invoke(null, data);
        }

        /// <summary>Sends to the other clients; offline there are none.</summary>
        public static void RPC_Others(Type targetType, string methodName, params object[] data) { }
    }
}
