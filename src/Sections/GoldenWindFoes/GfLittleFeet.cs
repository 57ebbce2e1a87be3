/*
 * Tracks, per target player id, the Little Feet cut stacks this owner has built and when they
 * lapse, and turns each landed hit into one RPC that every client runs to apply the shrink and
 * show the slash. OnHit runs where the hit is seen: it updates the local Cut record, calls
 * GfLfCutRpc directly, and, when networked, sends the same arguments to the other clients, so the
 * stack count decided here is the one all clients apply. ResetAll clears every instance's records
 * through the static All list, which Awake and OnDestroy keep in step.
 */
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWindFoes
{
    /// <summary>
    /// Little Feet: each cut stacks a shrink on its target for a few seconds; at the
    /// stack cap the target turns mouse-sized for a while and the stacks reset. Cuts on a
    /// target that is already a mouse are ignored. The shrink itself is applied by GfShrink
    /// on every client.
    /// </summary>
    public class GfLittleFeet : MonoBehaviour
    {
        internal static readonly List<GfLittleFeet> All = new();

        /// <summary>
        /// One owner's state against one target. Until is when the stacks lapse and MouseUntil is
        /// when the mouse phase ends; both are compared with Cine.Now.
        /// </summary>
        sealed class Cut
        {
            public int Stacks;
            public float Until;
            public float MouseUntil;
            public float SlashFxAt;   // throttle for the slash effect
        }

        /// <summary>
        /// Keyed by the target's playerID. An entry is created on the first cut against that target
        /// and emptied only by ResetAll.
        /// </summary>
        readonly Dictionary<int, Cut> cuts = new();
        Player player;

        void Awake()
        {
            player = GetComponent<Player>();
            All.Add(this);
            GfLive.Add();
        }

        void OnDestroy()
        {
            All.Remove(this);
            GfLive.Remove();
        }

        internal static void ResetAll()
        {
            foreach (var lf in All)
                if (lf != null) lf.cuts.Clear();
        }

        internal void OnHit(Player target, Vector2 point)
        {
            if (target == null || TimeStop.IsFrozen(player)) return;
            float now = Cine.Now;
            if (!cuts.TryGetValue(target.playerID, out var c)) cuts[target.playerID] = c = new Cut();
            if (now < c.MouseUntil) return; // already a mouse — cuts don't stack
            // Expired stacks restart from zero rather than carry over. For example, with a 2 s
            // window, a cut 2.5 s after the last one counts as the first stack again.
            if (now >= c.Until) c.Stacks = 0;
            int cap = Mathf.Clamp(GfCfg.LfMaxStacks.Value, 1, 6);
            float each = Mathf.Clamp(GfCfg.LfStackSeconds.Value, 0.5f, 6f);
            // Min keeps the count at or below the cap. With a cap of 3 and cuts at 0, 1 and 2 s
            // inside a 2 s window, the count goes 1, 2, 3, and the third cut triggers the mouse
            // phase.
            c.Stacks = Mathf.Min(cap, c.Stacks + 1);
            c.Until = now + each;
            float mouse = 0f;
            if (c.Stacks >= cap)
            {
                mouse = Mathf.Clamp(GfCfg.LfMouseSeconds.Value, 0.3f, 4f);
                c.MouseUntil = now + mouse;
                // Zeroing Stacks and Until makes the first cut after the mouse phase start a fresh
                // count. The RPC below then carries 0 stacks.
                c.Stacks = 0;
                c.Until = 0f;
                GfLog.Once("lf_mouse", $"Little Feet made a foe mouse-sized for the first time ({mouse:0.0}s).");
            }
            // The slash effect is limited to once per 0.45 s per target, but the shrink RPC is
            // still sent for every cut.
            bool fxGate = now >= c.SlashFxAt;
            if (fxGate) c.SlashFxAt = now + 0.45f;
            // A mouse cut sends 0 stack seconds and positive mouse seconds, and other cuts send
            // the reverse, so receivers can tell the two cases apart.
            GfLfCutRpc(player.playerID, target.playerID, c.Stacks, mouse > 0f ? 0f : each, mouse, point.x, point.y, fxGate);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GfLittleFeet), nameof(GfLfCutRpc), player.playerID, target.playerID,
                    c.Stacks, mouse > 0f ? 0f : each, mouse, point.x, point.y, fxGate);
            GfLog.Once("lf_cut", "Little Feet's cut shrank a foe for the first time.");
        }

        [UnboundRPC]
        public static void GfLfCutRpc(int ownerID, int targetID, int stacks, float stackSeconds, float mouseSeconds,
            float x, float y, bool slash)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead) return;
            GfShrink.Set(target, stacks, stackSeconds, mouseSeconds);
            Vector2 point = new Vector2(x, y);
            Player owner = Players.ById(ownerID);
            if (slash && owner != null)
            {
                Vector2 dir = GfNet.DirTo(owner.transform.position, point);
                if (!StandSpirit.Play(owner, "cut", 0.4f, dir))
                {
                    var spirit = StandSpirit.Of(owner);
                    if (spirit != null) spirit.Flash(0.6f);
                }
            }
            // A random direction scaled to 0.45 makes the beam span 0.9 units through the hit
            // point at a random angle.
            var perp = new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)).normalized * 0.45f;
            Fx.Beam(point - perp, point + perp, 0.08f, GfColors.A(GfColors.Shrink, 0.9f), 0.18f);
            if (mouseSeconds > 0f)
            {
                Vector2 at = target.transform.position;
                Fx.Ring(at, 3.2f, 0.4f, GfColors.A(GfColors.Shrink, 0.85f), 0.3f);
                Fx.Sparks(at, Vector2.up, 360f, 10, 2f, 6f, GfColors.A(GfColors.Shrink, 0.9f), 0.3f, 0.09f);
                Sfx.Play("gf_shrink", 1f, 0.85f);
            }
            else
            {
                // Pitch rises with stacks: 1 stack gives 1.12 and 3 stacks give 1.36.
                Sfx.Play("gf_shrink", 0.5f, 1f + 0.12f * stacks);
            }
        }
    }
}
