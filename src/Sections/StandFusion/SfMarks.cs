/*
 * Shows marks on hit players across all clients. Show runs the RPC locally and relays it. On each
 * client, the RPC finds the target and passes kind, count and seconds to an SfMarkFx component on
 * it, adding the component on first use. ClearAll destroys every such component in the scene.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.StandFusion
{
    /// <summary>Marks shown on hit players, synced to every client.</summary>
    internal static class SfMarks
    {
        /// <summary>
        /// Kind codes travel through the RPC as plain ints and are handed unchanged to
        /// SfMarkFx.Set.
        /// </summary>
        internal const int Thermal = 0;
        internal const int Serration = 1;
        internal const int Seed = 2;

        internal static void Show(Player target, int kind, int count, float seconds)
        {
            if (target == null) return;
            SfMarkRpc(target.playerID, kind, count, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SfMarks), nameof(SfMarkRpc), target.playerID, kind, count, seconds);
        }

        [UnboundRPC]
        public static void SfMarkRpc(int targetID, int kind, int count, float seconds)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null) return;
            // A failure inside the mark component is logged and swallowed, so the RPC handler does
            // not throw.
            try
            {
                (target.GetComponent<SfMarkFx>() ?? target.gameObject.AddComponent<SfMarkFx>())
                    .Set(kind, count, seconds);
            }
            catch (System.Exception e) { SfLog.Warn("mark", "Mark: " + e.Message); }
        }

        internal static void ClearAll()
        {
            foreach (SfMarkFx m in Object.FindObjectsOfType<SfMarkFx>())
                if (m != null) Object.Destroy(m);
        }
    }
}
