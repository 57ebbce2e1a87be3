/*
 * Turns a block into an Aerosmith bomb strike. The owner's OnBlock picks a landing point and runs
 * GwVolareRpc locally and on other clients, so each one plays the plane's Dive, or the blast
 * alone. OnBlock also queues the detonation in pending. The owner's Update detonates entries when
 * their land time arrives, and Explode applies damage with falloff and launch to enemies in the
 * radius. ExplodeFx holds the visuals that GwAerosmith.DiveTick also plays at landing.
 */
using System.Collections.Generic;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    // VOLARE VIA — Bomb Drop. Block makes Aerosmith dive the strike at once:
    // the plane arcs down and drops a bomb that explodes on the blocker's
    // chosen spot (the aim direction, out to the range or the first terrain,
    // or the enemy nearest the aim ray). GwVolareVia.ExplodeFx is shared
    // with Plane Dive.
    public class GwVolareVia : GwBlockTechnique
    {
        /// <summary>
        /// Dive length sent to every client and used as the pending delay, so on the owner the
        /// damage lands together with the dive's blast visuals.
        /// </summary>
        const float DiveSeconds = 0.38f;
        readonly List<Vector3> pending = new List<Vector3>();  // x, y, land-time

        protected override void OnBlock()
        {
            // Needs the technique ready and an Aerosmith component; an evolved Aerosmith doesn't
            // use this block.
            if (!CanAct || !Ready) return;
            if (GetComponent<GwAerosmith>() == null || StandRules.Evolved(player, "Aerosmith")) return;
            var aim = AimOwner();
            var land = BombPoint((Vector2)player.transform.position, aim);
            GwVolareRpc(player.playerID, land.x, land.y, DiveSeconds);
            if (Players.Networked)
                UnboundLib.NetworkingManager.RPC_Others(typeof(GwVolareVia), nameof(GwVolareRpc),
                    player.playerID, land.x, land.y, DiveSeconds);
            // Only the owner queues damage; other clients get visuals from the RPC alone.
            pending.Add(new Vector3(land.x, land.y, Cine.Now + DiveSeconds));
            StartCooldown(GwCfg.VvCooldown.Value);
            GwLog.Once("vv_dive", $"Volare Via: Aerosmith dives to ({land.x:0.#}, {land.y:0.#}) (player {player.playerID}).");
        }

        // The strike aims like Plane Dive: toward the enemy nearest the
        // aim ray (else the terrain/range spot).
        Vector2 BombPoint(Vector2 from, Vector2 dir)
        {
            // Search distance is VvRange clamped to 3–30.
            float cast = Mathf.Clamp(GwCfg.VvRange.Value, 3f, 30f);
            float limit = Technique.CastTerrain(from, dir, cast, out _);
            // Enemies must lie within 0.3141593 rad (18°) of the aim; the threshold rises to each
            // match's cosine, so the enemy at the smallest angle wins, not the closest.
            float cos = Mathf.Cos(0.3141593f);
            Player best = null;
            foreach (var e in GwAim.Enemies(player))
            {
                // Unseen enemies are skipped only when the radar setting exists and is off.
                if (!BodyVisibility.Visible(e) && GwCfg.AeRadar != null && !GwCfg.AeRadar.Value) continue;
                var to = (Vector2)e.transform.position - from;
                float dist = to.magnitude;
                // The enemy test uses cast, not the terrain limit, so an enemy behind a wall but
                // within range can still be chosen; Explode's line-of-sight check decides damage.
                if (dist < 0.1f || dist > cast) continue;
                float d = Vector2.Dot(to / dist, dir);
                if (d > cos) { cos = d; best = e; }
            }
            // With no enemy chosen, the bomb lands along the aim 0.3 short of the terrain hit, at
            // least 0.5 out: a wall at 4 gives 3.7.
            return best != null ? (Vector2)best.transform.position : from + dir * Mathf.Max(0.5f, limit - 0.3f);
        }

        void Update()
        {
            // Detonation runs on the owner only.
            if (!IsLocal || pending.Count == 0) return;
            if (TimeStop.IsFrozen(player))
            {
                // While the owner is frozen, each land time moves later by the frame's deltaTime,
                // so the freeze doesn't count toward the delay.
                for (int i = 0; i < pending.Count; i++) pending[i] += new Vector3(0f, 0f, Time.deltaTime);
                return;
            }
            // Walks backwards so RemoveAt doesn't skip the next entry.
            for (int i = pending.Count - 1; i >= 0; i--)
            {
                if (Cine.Now < pending[i].z) continue;
                var at = (Vector2)pending[i];
                pending.RemoveAt(i);
                // A due entry is removed even if the owner is dead, so it is discarded rather than
                // held.
                if (Alive) Explode(at);
            }
        }

        void Explode(Vector2 at)
        {
            // Same clamp as ExplodeFx and the RPC's landing ring.
            float radius = Mathf.Clamp(GwCfg.VvRadius.Value, 0.5f, 8f);
            float damage = Mathf.Max(0f, GwCfg.VvDamage.Value) * GwOwn.Scale(player);
            float launch = Mathf.Max(0f, GwCfg.VvLaunch.Value);
            var centre = at + Vector2.up * 0.25f;
            foreach (var e in GwAim.Enemies(player))
            {
                var ep = (Vector2)e.transform.position;
                float dist = Vector2.Distance(ep, at);
                // Each enemy's reach grows by half its body radius, and the line-of-sight test
                // starts from a centre raised 0.25.
                float eR = radius + Players.Radius(e) * 0.5f;
                if (dist > eR || !GwAim.Clear(centre, ep)) continue;
                // Falloff runs from full damage at the centre to half at the edge: radius 2 and
                // body radius 1 give eR 2.5, so at dist 1.25 f is 0.75.
                float f = 1f - 0.5f * Mathf.Clamp01(dist / eR);
                // Points from the blast to the enemy, or straight up if the enemy stands on it.
                var dir = dist > 0.05f ? (ep - at) / dist : Vector2.up;
                // No launch when GwNet.Hit returns false.
                if (!GwNet.Hit(player, e, dir, damage * f)) continue;
                if (launch > 0f)
                    GwNet.Launch(e, (dir + Vector2.up * 0.6f).normalized * launch * f, 0.5f);
                GwLog.Once("vv_hit", $"Volare Via bomb hit player {e.playerID} for {damage * f:0}.");
            }
        }

        internal override void ResetForPoint()
        {
            base.ResetForPoint();
            // Drops queued bombs so none detonate in the next point.
            pending.Clear();
        }

        // ---- network: every client plays the dive

        // The plane dives toward the aimed spot (or the blast plays there
        // directly without a plane), and the landing spot is marked.
        // x/y is wherever the caster aimed.
        [UnboundLib.Networking.UnboundRPC]
        public static void GwVolareRpc(int ownerID, float x, float y, float seconds)
        {
            var owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead) return;
            var land = new Vector2(x, y);
            try
            {
                var plane = owner.GetComponent<GwAerosmith>();
                // Without an Aerosmith, the blast visuals play at once instead of after a dive.
                if (plane != null) plane.Dive(land, seconds);
                else ExplodeFx(land);
                var body = StandSpirit.Of(owner);
                if (body != null) body.Flash(0.8f);
                // Landing marker: a ring sized to twice the clamped radius, lasting the dive time.
                Fx.Ring(land, 0.3f, Mathf.Clamp(GwCfg.VvRadius.Value, 0.5f, 8f) * 2f,
                    GwColors.A(GwColors.Flame, 0.5f), seconds);
            }
            catch (System.Exception e) { GwLog.Warn("Volare Via", e); }
        }

        // The blast visuals and sound at the landing spot, for everyone.
        internal static void ExplodeFx(Vector2 at)
        {
            // Visuals and sound only; damage comes from Explode on the owner.
            float radius = Mathf.Clamp(GwCfg.VvRadius.Value, 0.5f, 8f);
            Fx.Flash(at, radius * 2.6f, GwColors.A(Color.white, 0.95f), 0.18f);
            Fx.Flash(at, radius * 2.1f, GwColors.A(GwColors.Flame, 0.9f), 0.35f);
            Fx.Ring(at, 0.4f, radius * 2.3f, GwColors.A(GwColors.Tracer, 0.9f), 0.35f);
            Fx.Sparks(at, Vector2.up, 360f, 18, 6f, 16f, GwColors.A(GwColors.Flame, 0.95f), 0.4f, 0.14f);
            Fx.Sparks(at, Vector2.up, 140f, 8, 4f, 10f, GwColors.A(Color.white, 0.8f), 0.3f, 0.1f);
            // Five smoke puffs, scattered within 0.4 of the radius, drift upward.
            for (int i = 0; i < 5; i++)
                Fx.Drift(Visuals.GlowSprite, at + Random.insideUnitCircle * radius * 0.4f,
                    Vector2.up * Random.Range(1f, 2.5f), radius * 0.8f,
                    GwColors.A(new Color(0.35f, 0.3f, 0.3f), 0.45f), 0.8f, 0f, 12);
            Fx.Shake(Vector2.up * 1.2f);
            Sfx.Play("gw_bomb", 0.95f, Random.Range(0.95f, 1.05f), 0f);
        }
    }
}
