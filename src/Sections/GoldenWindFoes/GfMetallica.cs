/*
 * Keeps, per owner, when each target's iron window closes and when razors last sprayed from them,
 * and turns those windows into a burst on block. OnHit runs when a cut lands: it applies bleed and
 * slow, opens or refreshes the target's window, and sends the razor spray RPC, limited to roughly
 * once per 0.3 s per target unless the hit is an ambush. OnBlock, on the local owner, strikes each
 * enemy whose window is still open and in range, consuming that window, and starts the cooldown
 * only if something was struck. Both RPCs run on every client for visuals, and the burst RPC
 * reuses the razor spray.
 */
using System.Collections.Generic;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWindFoes
{
    /// <summary>
    /// Metallica: a cut bleeds and slows its target and arms an iron window on them. A
    /// block while the window is open bursts the iron: damage and a slow to every armed
    /// enemy in range, after which the block waits out a cooldown. An ambushed cut bleeds
    /// harder, more so with Razor Ambush.
    /// </summary>
    public class GfMetallica : BlockTechnique
    {
        internal static readonly List<GfMetallica> All = new();

        readonly Dictionary<int, float> ironUntil = new();   // target id -> end of iron window
        readonly Dictionary<int, float> fxAt = new();        // target id -> last razor spray
        /// <summary>
        /// OnBlock may burst again once Cine.Now reaches this value. ResetAll zeroes it only at
        /// battle start.
        /// </summary>
        float readyAt;

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
            GfLive.Add();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
            GfLive.Remove();
            if (player != null) GfBleed.ClearFrom(player);
        }

        internal static void ResetAll(bool battleStart)
        {
            foreach (var m in All)
            {
                if (m == null) continue;
                m.ironUntil.Clear();
                // Between rounds only the iron windows are cleared, so a running burst cooldown
                // carries over unless battleStart is true.
                if (battleStart) m.readyAt = 0f;
            }
        }

        /// <summary>Called when a cut lands: bleed and slow now, arm the iron window. An
        /// ambushed hit multiplies the bleed.</summary>
        internal void OnHit(Player owner, Player target, Vector2 point, bool ambush)
        {
            if (TimeStop.IsFrozen(owner)) return;
            float mult = 1f;
            // Razor Ambush swaps the fixed 2x for its configured multiplier, clamped to 1..6; a
            // setting of 10 gives 6x. Without an ambush, mult stays 1.
            if (ambush)
                mult = owner.GetComponent<GfRazorAmbush>() != null
                    ? Mathf.Clamp(GfCfg.RaBleedMultiplier.Value, 1f, 6f) : 2f;
            // Negative config clamps to 0. For example, MeBleed 20 with GfNet.Scale 1.5 on an
            // ambush without Razor Ambush gives 20 * 1.5 * 2 = 60.
            float bleed = Mathf.Max(0f, GfCfg.MeBleed.Value) * GfNet.Scale(owner) * mult;
            GfBleed.Apply(owner, target, bleed, Mathf.Clamp(GfCfg.MeBleedSeconds.Value, 0.5f, 4f));
            GfNet.Slow(target, Mathf.Clamp(GfCfg.MeSlow.Value, 0f, 0.9f));
            // Each cut overwrites the end time, so repeated cuts extend the window rather than
            // stack it.
            ironUntil[target.playerID] = Cine.Now + Mathf.Clamp(GfCfg.MeIronWindow.Value, 0.5f, 8f);
            // A target never sprayed yields last = 0, so its first cut passes the 0.3 s check
            // unless Cine.Now is itself below 0.3.
            fxAt.TryGetValue(target.playerID, out float last);
            if (ambush || Cine.Now - last > 0.3f)
            {
                fxAt[target.playerID] = Cine.Now;
                // Ambushed hits send 9 razors and others send 5; the receiver clamps the count to
                // 1..14.
                int count = ambush ? 9 : 5;
                GfMeRazorsRpc(target.playerID, count, point.x, point.y);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(GfMetallica), nameof(GfMeRazorsRpc), target.playerID, count, point.x, point.y);
            }
            GfLog.Once("me_hit", $"Metallica: razors burst from a foe for the first time ({bleed:0} bleed{(ambush ? ", ambush" : "")}).");
        }

        protected override void OnBlock()
        {
            // Only the local owner decides the burst; other clients see its outcome through
            // GfMeBurstRpc.
            if (!IsLocal || !Alive || Cine.Now < readyAt || TimeStop.IsFrozen(player)) return;
            float range = Mathf.Clamp(GfCfg.MeBurstRange.Value, 2f, 40f);
            float now = Cine.Now;
            float dmg = Mathf.Max(0f, GfCfg.MeBurstDamage.Value) * GfNet.Scale(player);
            int struck = 0;
            foreach (var e in GfAim.Enemies(player))
            {
                // Skips enemies never cut and those whose window has lapsed. Lapsed entries stay
                // in the dictionary until overwritten or reset.
                if (!ironUntil.TryGetValue(e.playerID, out float at) || now >= at) continue;
                if (Vector2.Distance(e.transform.position, transform.position) > range) continue;
                // The entry is removed before the hit, so one window pays out once whether or not
                // the hit lands.
                ironUntil.Remove(e.playerID);
                Vector2 d = GfNet.DirTo(transform.position, e.transform.position);
                bool landed = GfNet.Hit(player, e, dmg, d);
                // The slow follows only a hit that GfNet.Hit reports as landed. The burst RPC is
                // still sent either way, so clients can show the miss.
                if (landed) GfNet.Slow(e, Mathf.Clamp(GfCfg.MeBurstSlow.Value, 0f, 0.9f));
                GfMeBurstRpc(player.playerID, e.playerID, landed);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(GfMetallica), nameof(GfMeBurstRpc), player.playerID, e.playerID, landed);
                struck++;
            }
            // A block with no armed enemy in range costs nothing, because the cooldown starts only
            // after at least one strike.
            if (struck == 0) return;
            readyAt = now + Mathf.Clamp(GfCfg.MeBurstCooldown.Value, 1f, 7f);
            GfLog.Once("me_burst", $"Metallica: first iron burst ({struck} foe(s)).");
        }

        /// <summary>The razor spray everywhere: razors drift outward from the target's body
        /// with drag and spin, with blood-red and iron sparks.</summary>
        [UnboundRPC]
        public static void GfMeRazorsRpc(int targetID, int count, float x, float y)
        {
            Player target = Players.ById(targetID);
            if (target == null || !target.gameObject.activeInHierarchy) return;
            var at = (Vector2)target.transform.position;
            int n = Mathf.Clamp(count, 1, 14);
            for (int i = 0; i < n; i++)
            {
                float a = UnityEngine.Random.Range(0f, 360f);
                var dir = new Vector2(Mathf.Cos(a * Mathf.Deg2Rad), Mathf.Sin(a * Mathf.Deg2Rad));
                // Each razor starts 0.3 units out along a random angle and moves at 5 to 11 units
                // outward plus 2 upward.
                Fx.Drift(GfSprites.Razor, at + dir * 0.3f, dir * UnityEngine.Random.Range(5f, 11f) + Vector2.up * 2f,
                    UnityEngine.Random.Range(0.35f, 0.55f), Color.white, 0.35f, UnityEngine.Random.Range(-900f, 900f), 19);
            }
            Fx.Sparks(at, Vector2.up, 360f, 6, 3f, 9f, GfColors.A(GfColors.Blood, 0.95f), 0.3f, 0.12f);
            Fx.Sparks(at, Vector2.up, 360f, 4, 4f, 10f, GfColors.A(GfColors.Iron, 0.95f), 0.2f, 0.09f);
            Sfx.Play("gf_razor", 0.7f, UnityEngine.Random.Range(0.95f, 1.1f));
        }

        [UnboundRPC]
        public static void GfMeBurstRpc(int ownerID, int targetID, bool landed)
        {
            Player owner = Players.ById(ownerID);
            Player target = Players.ById(targetID);
            if (target == null || !target.gameObject.activeInHierarchy) return;
            if (owner != null)
            {
                Vector2 dir = GfNet.DirTo(owner.transform.position, target.transform.position);
                // When the spirit's burst animation cannot play, a direct strike on the target is
                // used instead if a spirit exists.
                if (!StandSpirit.Play(owner, "burst", 0.7f, dir, target))
                {
                    var spirit = StandSpirit.Of(owner);
                    if (spirit != null) spirit.StrikeAt(target, 0.4f);
                }
            }
            // A miss shows only white sparks and skips the razors, ring and shake.
            if (!landed)
            {
                Fx.Sparks(target.transform.position, Vector2.up, 360f, 6, 3f, 7f, GfColors.A(Color.white, 0.85f), 0.2f, 0.08f);
                return;
            }
            // A landed burst sprays 12 razors from the target's current position rather than from
            // any hit point.
            GfMeRazorsRpc(targetID, 12, target.transform.position.x, target.transform.position.y);
            Fx.Ring(target.transform.position, 0.4f, 3.2f, GfColors.A(GfColors.Blood, 0.8f), 0.3f);
            Fx.Shake(Vector2.up * 0.3f);
        }
    }
}
