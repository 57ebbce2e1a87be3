/*
 * Each White Album bearer keeps, per target id, a count of recent chills and a freeze cooldown.
 * Chill and TryFreeze update that state and call GfStatusNet.Freeze when a freeze is due.
 * GfWaChillRpc, run locally and sent to other clients, applies the slow and records in a static
 * table how long each target stays cold, which IsCold reads. While the bearer moves along the
 * ground, Update plays a skate pose and sheds ice sparks behind them.
 */
using System.Collections.Generic;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.GoldenWindFoes
{
    // The chill: every strike slows its target for a moment, and enough chills on the same
    // foe inside a short window freeze it, after which the freeze has its own cooldown.
    public class GfWhiteAlbum : MonoBehaviour
    {
        /// <summary>
        /// Keyed by the target's playerID, with one entry per target this bearer has chilled.
        /// </summary>
        private readonly Dictionary<int, ChillState> chills = new Dictionary<int, ChillState>();
        internal static readonly List<GfWhiteAlbum> All = new List<GfWhiteAlbum>();

        /// <summary>
        /// Per target, when the chill flash last played; shared by all bearers.
        /// </summary>
        private static readonly Dictionary<int, float> ChillFxAt = new Dictionary<int, float>();
        private sealed class ChillState
        {
            public int Count;
            public float WindowStart;
            public float FreezeReady;
        }

        private const float ChillLasts = 1.5f;
        /// <summary>
        /// Per target, the time until which it counts as cold after a chill.
        /// </summary>
        private static readonly Dictionary<int, float> ChilledUntil = new Dictionary<int, float>();
        private Player player;
        private float trail, skateAt;

        private void Awake()
        {
            player = GetComponent<Player>();
            All.Add(this);
            // Paired with GfLive.Remove in OnDestroy.
            GfLive.Add();
        }

        private void OnDestroy()
        {
            All.Remove(this);
            GfLive.Remove();
            if (player != null) GfMove.ClearFrom(player.playerID);
        }

        internal static void ResetAll()
        {
            foreach (GfWhiteAlbum c in All)
            {
                if (c != null) c.chills.Clear();
            }
            ChilledUntil.Clear();
        }

        internal static void Chill(Player owner, Player target)
        {
            if (owner == null || target == null) return;
            GfWhiteAlbum self = owner.GetComponent<GfWhiteAlbum>();
            float slow = Mathf.Clamp(GfCfg.WaSlow.Value, 0f, 0.9f);
            // The slow runs here first and is then sent to the other clients, so each client runs
            // it once.
            GfWaChillRpc(target.playerID, slow);
            if (Players.Networked)
            {
                UnboundLib.NetworkingManager.RPC_Others(typeof(GfWhiteAlbum),
                    "GfWaChillRpc", target.playerID, slow);
            }
            GfLog.Once("wa_chill", "White Album chilled a foe for the first time.");
            // Without a White Album on the owner, the target is still slowed but no chills are
            // counted.
            if (self == null) return;

            ChillState state;
            if (!self.chills.TryGetValue(target.playerID, out state)) self.chills[target.playerID] = state = new ChillState();
            float now = Cine.Now;
            // A chill that arrives after the window has elapsed starts a new count; the window is
            // clamped to 0.5 to 8 seconds.
            if (now - state.WindowStart > Mathf.Clamp(GfCfg.WaWindow.Value, 0.5f, 8f))
            {
                state.WindowStart = now;
                state.Count = 0;
            }
            state.Count++;
            // A bearer of Absolute Zero freezes after its own number of chills.
            int n = owner.GetComponent<GfAbsoluteZero>() != null ? Mathf.Clamp(GfCfg.AzChills.Value, 1, 10) : Mathf.Clamp(GfCfg.WaChills.Value, 1, 10);
            // Example: needing 3 chills in a 2-second window, hits at 0, 0.5 and 1.0 freeze on the
            // third. During the cooldown the count keeps climbing, so the first chill after the
            // cooldown ends freezes at once if the window still holds.
            if (state.Count < n || now < state.FreezeReady) return;
            state.Count = 0;
            float seconds = Mathf.Clamp(GfCfg.WaFreezeSeconds.Value, 0.1f, 2f);
            // With a 1-second freeze and a 3-second cooldown, the next freeze can start 4 seconds
            // later.
            state.FreezeReady = now + seconds + Mathf.Clamp(GfCfg.WaFreezeCooldown.Value, 0.5f, 7f);
            GfStatusNet.Freeze(owner, target, seconds);
        }

        // Freezes at once, ignoring the chill count, and refuses while the previous freeze on this
        // target still holds. Returns true when the freeze actually started.
        internal static bool TryFreeze(Player owner, Player target, float seconds)
        {
            GfWhiteAlbum self = owner != null ? owner.GetComponent<GfWhiteAlbum>() : null;
            // Only an owner carrying White Album can freeze this way.
            if (self == null || target == null) return false;
            ChillState state;
            if (!self.chills.TryGetValue(target.playerID, out state)) self.chills[target.playerID] = state = new ChillState();
            // FreezeReady minus the cooldown is when the last freeze ends, so only a running
            // freeze blocks this, not the cooldown. For example, frozen at 10 for 1 second with a
            // 3-second cooldown, FreezeReady is 14 and TryFreeze works again from 11.
            if (Cine.Now < state.FreezeReady - Mathf.Clamp(GfCfg.WaFreezeCooldown.Value, 0.5f, 7f)) return false;
            state.Count = 0;
            state.FreezeReady = Cine.Now + seconds + Mathf.Clamp(GfCfg.WaFreezeCooldown.Value, 0.5f, 7f);
            GfStatusNet.Freeze(owner, target, seconds);
            return true;
        }

        internal static bool IsCold(Player t)
        {
            if (t == null) return false;
            // A White Album bearer always counts as cold.
            if (t.GetComponent<GfWhiteAlbum>() != null) return true;
            if (GfMove.Has(t, GfMove.KindFreeze)) return true;
            float until;
            // The cold mark from a chill lasts ChillLasts, 1.5 seconds.
            return ChilledUntil.Count > 0 && ChilledUntil.TryGetValue(t.playerID, out until) && Cine.Now < until;
        }

        internal static void ClearCold() { ChilledUntil.Clear(); }

        // Runs on every client: marks the target cold, slows it, and shows the chill at most
        // every 0.15 seconds per target.
        [UnboundLib.Networking.UnboundRPC]
        public static void GfWaChillRpc(int targetID, float slow)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead || !target.gameObject.activeInHierarchy) return;
            // The cold mark is set before the slow, so it holds even if the slow throws.
            ChilledUntil[targetID] = Cine.Now + ChillLasts;
            try
            {
                // The slow is clamped again on arrival, to at most 0.9.
                if (target.data.stats != null && slow > 0f) target.data.stats.RPCA_AddSlow(Mathf.Clamp(slow, 0f, 0.9f));
            }
            catch (System.Exception ex) { GfLog.Warn("chill_slow", "Chill slow: " + ex.Message); }

            float lastFx;
            // A target with no record reads 0 here, so its first chill shows.
            ChillFxAt.TryGetValue(targetID, out lastFx);
            if (Cine.Now - lastFx < 0.15f) return;
            ChillFxAt[targetID] = Cine.Now;
            Vector2 at = target.transform.position;
            Fx.Flash(at, 1.8f, GfColors.A(GfColors.Ice, 0.55f), 0.15f);
            Fx.Sparks(at, Vector2.up, 360f, 6, 2f, 6f, GfColors.A(GfColors.Ice, 0.95f), 0.3f, 0.1f);
            Sfx.Play("gf_chill", 0.55f, Random.Range(0.95f, 1.15f));
        }

        private void Update()
        {
            // The trail and pose need the bearer grounded and visible; a spark is considered every
            // 0.05 seconds.
            if (player == null || player.data == null || !player.data.isGrounded || !BodyVisibility.Visible(player)) return;
            trail -= Time.deltaTime;
            if (trail > 0f) return;
            trail = 0.05f;
            GeneralInput input = player.data.input;
            // Below 0.2 horizontal input the bearer counts as standing still.
            if (input == null || Mathf.Abs(input.direction.x) < 0.2f) return;
            // The skate pose plays only while not posing, and at most every 0.9 seconds.
            StandSpirit spirit = StandSpirit.Of(player);
            if (spirit != null && !spirit.Posing && !StandSpirit.IsPlaying(player, "skate") && Cine.Now >= skateAt)
            {
                skateAt = Cine.Now + 0.9f;
                StandSpirit.Play(player, "skate", 0.9f, new Vector2(Mathf.Sign(input.direction.x), 0f));
            }
            // The spark starts near the feet, jittered sideways, and flies opposite to the
            // direction of travel.
            Fx.Spark(player.transform.position + Vector3.down * Players.Radius(player) * 0.95f + new Vector3(Random.Range(-0.3f, 0.3f), 0f, 0f),
                new Vector2(-Mathf.Sign(input.direction.x) * Random.Range(2f, 4f), Random.Range(0.5f, 2f)), 0.11f,
                GfColors.A(Random.value < 0.5f ? GfColors.Ice : Color.white, 0.85f), 0.3f, 16);
        }
    }
}
