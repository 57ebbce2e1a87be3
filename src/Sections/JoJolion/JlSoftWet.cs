using System;
using System.Collections.Generic;
using Photon.Pun;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.JoJolion
{
    // Marks the shots of a Soft & Wet or Go Beyond holder.
    [HarmonyLib.HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class JlBulletSetupPatch
    {
        // Runs for every shot, but only attaches the marker when there's something to do.
        static void Postfix(Gun __instance, GameObject obj)
        {
            if (obj == null || __instance == null || __instance.player == null) { return; }
            Player p = __instance.player;
            try
            {
                // The presence check keeps repeated setup calls on the same object from stacking
                // markers.
                if (JlSoftWet.ShotsSteal(p) && obj.GetComponent<JlBubbleShot>() == null)
                { obj.AddComponent<JlBubbleShot>(); }
            }
            catch (Exception ex) { JlLog.Warn("bullet_setup", "Bullet setup failed: " + ex.Message); }
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class JlBulletHitPatch
    {
        // Runs on the machine that owns the shot, once per hit or wall.
        static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint,
            Vector2 hitNormal, int viewID, bool wasBlocked)
        {
            // Only the controlling machine applies effects, so they aren't applied once per
            // client.
            if (!___hasControl || __instance == null) { return; }
            Player owner = __instance.ownPlayer;
            if (owner == null) { return; }
            JlBubbleShot shot = __instance.GetComponent<JlBubbleShot>();
            JlWonderEffect wonder = owner.GetComponent<JlWonderEffect>();
            JlNutKingEffect nut = owner.GetComponent<JlNutKingEffect>();
            JlFunFunEffect fun = owner.GetComponent<JlFunFunEffect>();
            JlSpeedKingEffect sking = owner.GetComponent<JlSpeedKingEffect>();
            // Returns early for shots with no relevant effect before doing any lookups.
            if (shot == null && wonder == null && nut == null && fun == null && sking == null) { return; }

            try
            {
                // A guarded hit triggers none of the effects, wall reactions included.
                if (StandCounters.WasGuarded(__instance)) { return; }

                PhotonView pv = viewID != -1 ? PhotonView.Find(viewID) : null;
                Player t = pv != null ? pv.GetComponent<Player>() : null;
                if (t == null)
                {
                    // Speed King also reacts to walls, so wall hits are forwarded before the
                    // players-only checks below.
                    if (sking != null) { sking.OnWallHit(hitPoint, hitNormal); }
                    return;
                }
                // Blocked hits and hits on allies stop here, after wall hits have already been
                // forwarded.
                if (wasBlocked || !JlAim.IsEnemy(owner, t)) { return; }

                if (shot != null) { JlSoftWet.OnShotHit(owner, t, hitPoint); }
                if (wonder != null) { wonder.OnBulletHit(t); }
                if (nut != null) { nut.OnHit(t); }
                if (fun != null) { fun.OnHit(t); }
                if (sking != null) { sking.OnHit(t); }
            }
            catch (Exception ex) { JlLog.Warn("bullet_hit", "Bullet hit failed: " + ex.Message); }
        }
    }

    // Marks a shot fired by a Soft & Wet player, so a hit can be a slowing shot.
    public class JlBubbleShot : MonoBehaviour
    {
        SpriteRenderer sheen;
        float clock;

        void Start()
        {
            // A pulsing bubble sheen over the shot.
            sheen = Fx.MakeSprite("SV_JlSheen", Fx.Sprite("jl_bubble") ?? Fx.RingSprite,
                JlColors.A(Color.white, 0.75f), 16, transform);
            sheen.transform.localPosition = Vector3.zero;
        }

        void Update()
        {
            if (sheen == null) { return; }
            clock += Time.deltaTime;
            // Dividing by the shot's world scale keeps the sheen the same size on large and small
            // shots. A near-zero scale falls back to 1.
            float inv = Mathf.Abs(transform.lossyScale.x) > 0.001f
                ? 1f / Mathf.Abs(transform.lossyScale.x) : 1f;
            float pulse = 1f + 0.12f * Mathf.Sin(clock * 14f);
            // Scaling x by pulse and y by its inverse squashes the sheen while roughly keeping its
            // area.
            sheen.transform.localScale = new Vector3(0.6f * inv * pulse, 0.6f * inv / pulse, 1f);
        }
    }

    internal static class JlSoftWet
    {
        // Same shot hits every frame it's still touching, so one victim takes one steal per short gap.
        static readonly Dictionary<long, float> NextSteal = new Dictionary<long, float>();

        // Either effect marks the shot, unless that Stand has evolved.
        internal static bool ShotsSteal(Player p)
        {
            return p != null && ((p.GetComponent<JlSoftWetEffect>() != null && !StandRules.Evolved(p, "Soft & Wet"))
                || (p.GetComponent<JlGoBeyondEffect>() != null && !StandRules.Evolved(p, "Go Beyond")));
        }

        internal static void OnShotHit(Player owner, Player t, Vector2 at)
        {
            if (TimeStop.IsFrozen(owner)) { return; }
            // The key is unique per owner/victim pair as long as player ids are below 4096.
            long key = (long)owner.playerID * 4096 + t.playerID;
            float next;
            // A missing key leaves next at 0, so the first hit always applies.
            NextSteal.TryGetValue(key, out next);
            if (Cine.Now < next) { return; }
            NextSteal[key] = Cine.Now + 0.25f;

            JlNet.Status(t, Mathf.Max(0f, JlCfg.SwShotSlow.Value), 0f, 0f, 0f);
            JlStatus.Send(t, JlStatus.Kind.Slip, Mathf.Clamp(JlCfg.SwSlipSeconds.Value, 0f, 3f), 0);
            // Show the steal here and on every other machine.
            JlSoftWetEffect.JlStealFx(owner.playerID, t.playerID);
            if (Players.Networked)
            { UnboundLib.NetworkingManager.RPC_Others(typeof(JlSoftWetEffect), nameof(JlSoftWetEffect.JlStealFx),
                owner.playerID, t.playerID); }
            JlLog.Once("sw_steal", $"Soft & Wet: a shot stole player {t.playerID}'s friction for the first time.");
        }

        internal static void Clear() { NextSteal.Clear(); }

        // Orbs fan out over 56 degrees around the line from the Stand to the target.
        internal static void Volley(Player owner, Player target, JlOrbKind kind, int n, float speed)
        {
            Vector2 from = StandSpirit.PositionOf(owner);
            Vector2 aim = (Vector2)target.transform.position - from;
            float deg = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;

            JlSoftWetEffect.JlBlowFx(owner.playerID, aim.x, aim.y, (int)kind);
            if (Players.Networked)
            {
                UnboundLib.NetworkingManager.RPC_Others(typeof(JlSoftWetEffect), nameof(JlSoftWetEffect.JlBlowFx),
                    owner.playerID, aim.x, aim.y, (int)kind);
            }

            for (int i = 0; i < n; i++)
            {
                // Spreads n orbs evenly from -28° to +28°. For example, n=3 gives -28°, 0° and
                // +28°, and n=1 fires straight. With n ≤ 0 no orbs are launched, but the blow
                // effect still plays.
                float a = (deg + (n > 1 ? Mathf.Lerp(-28f, 28f, i / (float)(n - 1)) : 0f)) * Mathf.Deg2Rad;
                JlOrb.Launch(owner, kind, from, new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * speed, target);
            }
        }

        // Raises a bubble shield when off cooldown; a frozen owner raises nothing.
        internal static bool TryShield(Player owner, ref float readyAt)
        {
            if (owner == null || Cine.Now < readyAt || TimeStop.IsFrozen(owner)) { return false; }
            // The cooldown is set before the shield spawns, so a second call in the same frame
            // fails.
            readyAt = Cine.Now + Mathf.Clamp(JlCfg.SwShieldCooldown.Value, 0.5f, 7f);
            float seconds = Mathf.Clamp(JlCfg.SwShieldSeconds.Value, 0.2f, 3f);

            // Every machine spawns the shield.
            JlBubbleShield.JlShieldRpc(owner.playerID, seconds);
            if (Players.Networked)
            { UnboundLib.NetworkingManager.RPC_Others(typeof(JlBubbleShield), nameof(JlBubbleShield.JlShieldRpc),
                owner.playerID, seconds); }
            JlLog.Once("sw_shield", "Soft & Wet: bubble shield raised for the first time.");
            return true;
        }
    }
}
