/*
 * Tracks White Album chills on enemies and turns enough of them into a freeze. Chill applies a
 * slow on every client through BzWaChillRpc. If the owner has a BzWhiteAlbum, Chill also counts
 * chills per target in a ChillState held by that owner. It calls BzStatusNet.Freeze once the count
 * reaches its threshold inside the window and the freeze cooldown has passed. TryFreeze, used by
 * the ice wave, skips the count and only waits for the previous freeze to end. Update draws an ice
 * trail under the owner's feet while they run on the ground.
 */
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>White Album: every White hit chills its target (a slow); enough chills inside the window
    /// shatter them into a brief freeze they can't act out of.</summary>
    public class BzWhiteAlbum : MonoBehaviour
    {
        internal static readonly List<BzWhiteAlbum> All = new List<BzWhiteAlbum>();
        private static readonly Dictionary<int, float> ChillFxAt = new Dictionary<int, float>();   // per-target FX throttle
        /// <summary>
        /// Chill state per target player id, held by this shooter.
        /// </summary>
        private readonly Dictionary<int, ChillState> chills = new Dictionary<int, ChillState>();
        private Player player;
        private float trail;

        private void Awake() { player = GetComponent<Player>(); All.Add(this); BzLive.Add(); }
        private void OnDestroy() { All.Remove(this); BzLive.Remove(); if (player != null) BzMove.ClearFrom(player.playerID); }
        internal static void ResetAll() { foreach (var b in All) if (b != null) b.chills.Clear(); }

        internal static void Chill(Player owner, Player target)
        {
            if (owner == null || target == null) return;
            var self = owner.GetComponent<BzWhiteAlbum>();
            float slow = Mathf.Clamp(BzCfg.WaSlow.Value, 0f, 0.9f);
            BzWaChillRpc(target.playerID, slow);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(BzWhiteAlbum), nameof(BzWaChillRpc), target.playerID, slow);
            BzLog.Once("wa_chill", "White Album chilled a foe for the first time.");
            if (self == null) return;
            // A target's state is created on its first chill from this owner.
            if (!self.chills.TryGetValue(target.playerID, out var cs)) self.chills[target.playerID] = cs = new ChillState();
            float now = Time.time;
            // A chill that comes after the window has run out starts a new window from zero.
            if (now - cs.WindowStart > Mathf.Clamp(BzCfg.WaWindow.Value, 0.5f, 8f))
            {
                cs.WindowStart = now;
                cs.Count = 0;
            }
            cs.Count++;
            // Owners who hold Absolute Zero use its chill threshold. For example, with need 3 and
            // a 2 s window, chills at 0, 1 and 1.5 s freeze on the third, while a third chill at
            // 2.5 s would restart the count instead.
            int need = owner.GetComponent<BzAbsoluteZero>() != null
                ? Mathf.Clamp(BzCfg.AzChills.Value, 1, 10)
                : Mathf.Clamp(BzCfg.WaChills.Value, 1, 10);
            if (cs.Count < need || now < cs.FreezeReady) return;
            cs.Count = 0;
            float secs = Mathf.Clamp(BzCfg.WaFreezeSeconds.Value, 0.1f, 2f);
            // The next freeze from chills waits for this freeze plus the cooldown, e.g. a 1 s
            // freeze at 10 s with a 2 s cooldown sets 13 s.
            cs.FreezeReady = now + secs + Mathf.Clamp(BzCfg.WaFreezeCooldown.Value, 0.5f, 7f);
            BzStatusNet.Freeze(owner, target, secs);
        }

        /// <summary>Freeze the target outright if its freeze cooldown allows, resetting its chill count.</summary>
        internal static bool TryFreeze(Player owner, Player target, float seconds)
        {
            var self = owner != null ? owner.GetComponent<BzWhiteAlbum>() : null;
            if (self == null || target == null) return false;
            if (!self.chills.TryGetValue(target.playerID, out var cs)) self.chills[target.playerID] = cs = new ChillState();
            // FreezeReady minus the cooldown is when the last freeze ended, so an outright freeze
            // only needs that freeze to be over (11 s in the example above, not 13 s); a fresh
            // state holds 0 and passes.
            if (Time.time < cs.FreezeReady - Mathf.Clamp(BzCfg.WaFreezeCooldown.Value, 0.5f, 7f)) return false;
            cs.Count = 0;
            cs.FreezeReady = Time.time + seconds + Mathf.Clamp(BzCfg.WaFreezeCooldown.Value, 0.5f, 7f);
            BzStatusNet.Freeze(owner, target, seconds);
            return true;
        }

        [UnboundRPC]
        public static void BzWaChillRpc(int targetID, float slow)
        {
            var p = Players.ById(targetID);
            // Dead, missing or inactive targets get neither the slow nor the effects.
            if (p == null || p.data == null || p.data.dead || !p.gameObject.activeInHierarchy) return;
            // A failing slow call is logged so the effects below still play.
            try { if (p.data.stats != null && slow > 0f) p.data.stats.RPCA_AddSlow(Mathf.Clamp(slow, 0f, 0.9f), false); }
            catch (System.Exception e) { BzLog.Warn("chill_slow", "Chill slow: " + e.Message); }
            // A target with no entry reads 0, so its first chill shows the effects.
            ChillFxAt.TryGetValue(targetID, out float at);
            if (Time.time - at < 0.15f) return;   // throttle per target
            ChillFxAt[targetID] = Time.time;
            var c = (Vector2)p.transform.position;
            Fx.Flash(c, 1.8f, BzColors.A(BzColors.Ice, 0.55f), 0.15f);
            Fx.Sparks(c, Vector2.up, 360f, 6, 2f, 6f, BzColors.A(BzColors.Ice, 0.95f), 0.3f, 0.1f);
            Sfx.Play("bz_chill", 0.55f, Random.Range(0.95f, 1.15f));
        }

        private void Update()
        {
            if (player == null || player.data == null || !player.data.isGrounded || !BodyVisibility.Visible(player)) return;
            trail -= Time.deltaTime;
            if (trail > 0f) return;
            // Sparks spawn at most every 0.05 seconds, and only while the player pushes sideways
            // by at least 0.2.
            trail = 0.05f;
            var input = player.data.input;
            if (input == null || Mathf.Abs(input.direction.x) < 0.2f) return;
            // Each spark starts just under the feet with a small random sideways offset and is
            // kicked opposite the running direction.
            Fx.Spark((Vector2)player.transform.position + Vector2.down * Players.Radius(player) * 0.95f
                     + new Vector2(Random.Range(-0.3f, 0.3f), 0f),
                new Vector2(-Mathf.Sign(input.direction.x) * Random.Range(2f, 4f), Random.Range(0.5f, 2f)),
                0.11f, BzColors.A(Random.value < 0.5f ? BzColors.Ice : Color.white, 0.85f), 0.3f, 16);
        }

        private sealed class ChillState { public int Count; public float WindowStart; public float FreezeReady; }
    }
}
