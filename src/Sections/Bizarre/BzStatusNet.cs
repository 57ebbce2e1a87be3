using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>
    /// The RPCs behind the freeze and the weightlessness. Each is applied locally first, then sent
    /// to every other client.
    /// </summary>
    public static class BzStatusNet
    {
        /// <summary>Freeze starts here: it covers the local client, then asks everyone else.</summary>
        internal static void Freeze(Player source, Player target, float seconds)
        {
            if (source == null || target == null) return;
            // The local call runs before the network send, so this client does not wait for a
            // round trip.
            BzFreezeRpc(source.playerID, target.playerID, seconds);
            // RPC_Others leaves out the sender, so the local call above is not repeated.
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(BzStatusNet), nameof(BzFreezeRpc), source.playerID, target.playerID, seconds);
        }

        [UnboundRPC]
        public static void BzFreezeRpc(int sourceID, int targetID, float seconds)
        {
            // Ids are looked up on each client because Player references cannot cross the wire.
            Player target = Players.ById(targetID);
            // A target that died before the RPC arrived is ignored, leaving no stale window.
            if (target == null || target.data == null || target.data.dead) return;
            // Clamped here, so a bad value off the wire cannot hold a player still for the rest
            // of the round.
            float t = Mathf.Clamp(seconds, 0.1f, 2f);
            BzMove.Freeze(target, sourceID, t);

            // Stop the motion they already have, not just the motion they could make afterwards, so
            // this reads as being stopped rather than as being slowed down.
            if (Players.IsLocal(target.data) && BzNet.VelocityField != null && target.data.playerVel != null)
            {
                // Reflection failures are swallowed; the freeze window still holds the player from
                // the next step.
                try { BzNet.VelocityField.SetValue(target.data.playerVel, Vector2.zero); } catch { }
            }
            BzIceBlockFx.Show(target, t);
            Sfx.Play("bz_freeze", 0.9f, Random.Range(0.95f, 1.05f));
            BzLog.Once("freeze_rpc", string.Format("White Album froze a foe solid for the first time ({0:0.0}s).", t));
        }

        /// <summary>ZeroGravity the same way: locally first, then every other client.</summary>
        internal static void ZeroG(Player source, Player target, float seconds, float lift)
        {
            if (source == null || target == null) return;
            BzZeroGRpc(source.playerID, target.playerID, seconds, lift);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(BzStatusNet), nameof(BzZeroGRpc), source.playerID, target.playerID, seconds, lift);
        }

        [UnboundRPC]
        public static void BzZeroGRpc(int sourceID, int targetID, float seconds, float lift)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead) return;
            // Weightlessness may run longer than a freeze, up to 3 seconds, but still within the
            // 4-second cap in BzMove.Set.
            float t = Mathf.Clamp(seconds, 0.1f, 3f);
            BzMove.ZeroG(target, sourceID, t, lift);
            BzZeroGFx.Show(target, t);
            Sfx.Play("bz_float", 0.85f, Random.Range(0.95f, 1.08f));
            BzLog.Once("zerog_rpc", string.Format("Jumpin' Jack Flash made a foe weightless for the first time ({0:0.0}s).", t));
        }
    }
}
