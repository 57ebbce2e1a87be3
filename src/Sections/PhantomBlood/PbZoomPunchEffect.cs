/*
 * Zoom Punch: when its owner blocks, the owner's client measures reach up to the first wall and
 * picks the nearest enemy inside a narrow corridor along the aim. It then deals damage, launches
 * the target unless it was blocking, and starts the cooldown. Damage and knockback are decided
 * only on the caster's client. PbZoomRpc then draws the same beam on every client. readyAt is kept
 * per component on the cutscene clock, and ResetAll clears it for every component.
 */
using System;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.PhantomBlood
{
    /// <summary>
    /// Zoom Punch (Phantom Blood): blocking shoots the caster's dislocated arm along the aim - an orange
    /// beam - and the first enemy it strikes on the way is punched back down the line of fire
    /// (blockable damage, a knockback throw, a flash and sparks where it lands).
    /// </summary>
    public class PbZoomPunchEffect : BlockTechnique
    {
        private float readyAt;

        internal static void ResetAll()
        {
            foreach (PbZoomPunchEffect fx in FindObjectsOfType<PbZoomPunchEffect>())
                if (fx != null) fx.readyAt = 0f;
        }

        protected override void OnBlock()
        {
            // Only the local, living, unfrozen owner can throw, and only once the cooldown has
            // passed.
            if (!IsLocal || !Alive || TimeStop.IsFrozen(player) || Cutscene.Cine.Now < readyAt) return;
            Vector2 dir = AimOwner();
            // The arm starts slightly above the player's centre.
            Vector2 src = (Vector2)player.transform.position + Vector2.up * 0.15f;
            float reach = Mathf.Clamp(PbCfg.ZpReach.Value, 2f, 12f);
            float wall = Technique.CastTerrain(src, dir, reach, out _);
            // The beam ends at whichever comes first, the reach or the wall.
            float end = Mathf.Min(reach, wall);
            Player target = null;
            // along shrinks to each accepted enemy's distance, so later enemies must be nearer.
            // The loop therefore ends on the closest enemy in the corridor.
            float along = end;
            foreach (Player e in PbAim.Enemies(player))
            {
                Vector2 rel = (Vector2)e.transform.position - src;
                float a = Vector2.Dot(rel, dir);
                if (a < 0f || a > along + Players.Radius(e)) continue;
                Vector2 across = rel - dir * a;
                // The corridor's half-width grows with the enemy's size. For a radius of 1, it is
                // 0.7 + 0.6 = 1.3.
                if (across.magnitude > 0.7f + Players.Radius(e) * 0.6f) continue;
                // A floor of 0.3 keeps a following enemy's test from collapsing to zero when the
                // first enemy sits right at the source.
                along = Mathf.Max(0.3f, a);
                target = e;
            }
            // On a hit the beam is drawn to the target's centre, which can be up to one radius
            // past along.
            Vector2 tip = target != null ? (Vector2)target.transform.position : src + dir * end;
            if (target != null)
            {
                float dmg = Mathf.Max(0f, PbCfg.ZpDamage.Value) * Mathf.Clamp(PbAim.GunScale(player), 0.5f, 3f);
                if (PbVamp.SunWeak(target)) dmg *= Mathf.Max(1f, PbCfg.HbVampire.Value);
                bool blocked = PbAim.IsBlocking(target);
                PbAim.Damage(player, target, dir, dmg);
                // The knockback is checked against the block state the punch was declared under,
                // taken before the damage is dealt.
                if (!blocked) PbNet.Launch(target, (dir + Vector2.up * 0.35f).normalized * Mathf.Max(0f, PbCfg.ZpLaunch.Value));
                PbLog.Once("zoom_hit", $"Zoom Punch hit player {target.playerID} for {dmg:0} (blocked {blocked}).");
            }
            // The cooldown starts whether or not anything was hit.
            readyAt = Cutscene.Cine.Now + Mathf.Max(0.5f, PbCfg.ZpCooldown.Value);
            PbZoomRpc(player.playerID, src.x, src.y, tip.x, tip.y, target != null);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(PbZoomPunchEffect), nameof(PbZoomRpc), player.playerID, src.x, src.y, tip.x, tip.y, target != null);
            PbLog.Once("zoom", $"Zoom Punch thrown (player {player.playerID}, reach {end:0.#}).");
        }

        [UnboundRPC]
        public static void PbZoomRpc(int ownerID, float ox, float oy, float ex, float ey, bool hit)
        {
            Player caster = Players.ById(ownerID);
            if (caster == null || caster.data == null || caster.data.dead) return;
            try
            {
                Vector2 src = new(ox, oy), end = new(ex, ey);
                Fx.Beam(src, end, 0.42f, PbColors.A(PbColors.Ripple, 0.30f), 0.20f);
                Fx.Beam(src, end, 0.20f, PbColors.A(new Color(0.86f, 0.74f, 0.60f), 0.95f), 0.18f);
                Fx.Beam(src, end, 0.06f, PbColors.A(PbColors.RippleHot, 0.85f), 0.14f);
                Fx.Flash(end, hit ? 1.8f : 1.1f, PbColors.A(PbColors.Ripple, 0.85f), 0.16f);
                Fx.Ring(end, 0.2f, hit ? 2.2f : 1.4f, PbColors.A(PbColors.RippleHot, 0.8f), 0.25f);
                // A zero-length beam falls back to the right so the sparks still have a direction.
                Vector2 d = (end - src).sqrMagnitude > 0.0001f ? (end - src).normalized : Vector2.right;
                Fx.Sparks(end, d, 70f, hit ? 8 : 4, 4f, 10f, PbColors.A(PbColors.Ripple, 0.9f), 0.2f, 0.07f);
                Sfx.Play("pb_zoom", 0.75f, UnityEngine.Random.Range(0.95f, 1.08f), 0f);
            }
            catch (Exception e) { PbLog.WarnOnce("zoom_fx", "Zoom Punch fx: " + e.Message); }
        }
    }
}
