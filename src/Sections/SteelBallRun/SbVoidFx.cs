using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.SteelBallRun
{
    /// <summary>
    /// The shown artwork of Tusk Act 3's spin void: a nail flies from the stand's front to the owner,
    /// then the body is hidden and a spinning gold/white hole with a glow and gold motes follows the
    /// owner until the void ends. Purely visual; it runs on every client so the effect resolves for
    /// spectators too.
    /// </summary>
    public class SbVoidFx : MonoBehaviour
    {
        private static readonly List<SbVoidFx> All = new List<SbVoidFx>();
        private const float ShotTime = 0.16f;           // the nail's flight leg
        private Player owner;
        private Vector2 from;
        private float age, life, sparkTimer;
        private bool folded;
        private SpriteRenderer nail, hole, swirl, glow;

        /// <summary>Begin the artwork: the nail runs from the stand's face to their centre.</summary>
        internal static void Begin(Player p, Vector2 standFront, float seconds)
        {
            // Only one artwork per owner: any earlier one is removed before the new one starts.
            EndFor(p);
            var go = new GameObject("SV_SbVoid");
            var fx = go.AddComponent<SbVoidFx>();
            // The artwork outlives the void by 0.8 s; it is normally ended earlier by EndFor on
            // burst.
            fx.owner = p; fx.from = standFront; fx.life = seconds + 0.8f;
            go.transform.position = p.transform.position;
            fx.nail = Fx.MakeSprite("SV_SbVoidNail", Fx.Sprite("sb_nail", 0.5f, 0.5f) ?? Visuals.DotSprite, Color.white, 18, go.transform);
            fx.glow = Fx.MakeSprite("SV_SbVoidGlow", Visuals.GlowSprite, SbColors.A(SbColors.Gold, 0f), 14, go.transform);
            fx.hole = Fx.MakeSprite("SV_SbVoidHole", Fx.Sprite("sb_hole", 0.5f, 0.5f) ?? Fx.RingSprite, SbColors.A(Color.white, 0f), 15, go.transform);
            fx.swirl = Fx.MakeSprite("SV_SbVoidSwirl", Fx.Sprite("sb_nailspin", 0.5f, 0.5f) ?? Fx.RingSprite, SbColors.A(SbColors.Gold, 0f), 16, go.transform);
            All.Add(fx);
            fx.Place();
        }

        internal static void EndFor(Player p)
        {
            foreach (var fx in new List<SbVoidFx>(All))
                if (fx != null && (p == null || fx.owner == p)) UnityEngine.Object.Destroy(fx.gameObject);
            // The body is shown even if no artwork was found, so a missed hide never leaves a
            // player invisible.
            if (p != null) SbHiddenBody.Show(p);
        }

        internal static void ClearAll()
        {
            foreach (var fx in new List<SbVoidFx>(All)) if (fx != null) UnityEngine.Object.Destroy(fx.gameObject);
            // Clears the list outright because Destroy is deferred and OnDestroy removal has not
            // yet happened.
            All.Clear();
            SbHiddenBody.ClearAll();
        }

        private void LateUpdate()
        {
            age += Time.deltaTime;
            // Deaths, deactivation and the lifetime end the artwork on every client, even if the
            // burst RPC never arrives.
            if (owner == null || owner.data == null || owner.data.dead || !owner.gameObject.activeInHierarchy || age >= life)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            Place();
        }

        private void Place()
        {
            var o = (Vector2)owner.transform.position;
            var s = SbAim.Scale(owner);
            transform.position = new Vector3(o.x, o.y, 0f);
            if (age < ShotTime)
            {
                // the nail flies from the stand's front to the owner.
                float a = Mathf.Clamp01(age / ShotTime);
                // The a*a ease makes the nail start slow and speed up into the owner.
                var pos = Vector2.Lerp(from, o, a * a);
                var dir = o - from;
                nail.transform.position = new Vector3(pos.x, pos.y, 0f);
                nail.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
                nail.transform.localScale = Vector3.one * 0.55f * s;
                return;
            }
            // Fold runs once, on the first frame after the nail's flight.
            if (!folded) Fold(o);
            // The hole grows over 0.18 s after the flight, and its alpha follows the growth.
            float grow = Mathf.Clamp01((age - ShotTime) / 0.18f);
            float worm = 1.5f * s * grow * (1f + 0.07f * Mathf.Sin(age * 17f));
            hole.transform.localScale = Vector3.one * worm;
            hole.transform.rotation = Quaternion.Euler(0f, 0f, -age * 760f);
            hole.color = SbColors.A(Color.white, grow);
            swirl.transform.localScale = Vector3.one * worm * 0.8f;
            swirl.transform.rotation = Quaternion.Euler(0f, 0f, age * 1200f);
            swirl.color = SbColors.A(SbColors.Gold, 0.9f * grow);
            glow.transform.localScale = Vector3.one * worm * 2.1f;
            glow.color = SbColors.A(SbColors.Gold, (0.4f + 0.15f * Mathf.Sin(age * 11f)) * grow);
            // gold motes feeding the mouth, tangential swallow.
            sparkTimer -= Time.deltaTime;
            if (sparkTimer > 0f) return;
            // Emits one mote every 0.035 s, about 28 per second, whatever the frame rate.
            sparkTimer = 0.035f;
            float ang = age * 9f;
            var rim = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * worm * 0.6f;
            // The velocity is tangential to the rim with an inward pull, so motes swirl into the
            // mouth.
            Fx.Spark(o + rim, new Vector2(-rim.y, rim.x) * 4f - rim * 3f, 0.12f, SbColors.A(SbColors.Gold, 0.9f), 0.28f, 17);
        }

        /// <summary>One pop where the nail arrives: the nail and body are hidden and a gold spinner,
        /// ring, ice sparks and an impact play.</summary>
        private void Fold(Vector2 body)
        {
            folded = true;
            nail.enabled = false;
            SbHiddenBody.Hide(owner);
            Fx.Spinner(Fx.Sprite("sb_worm", 0.5f, 0.5f) ?? Fx.RingSprite, body, 2.2f * SbAim.Scale(owner),
                SbColors.A(SbColors.Gold, 0.9f), 0.3f, 900f, 17);
            Fx.Ring(body, 2.4f, 0.3f, SbColors.A(SbColors.Gold, 0.9f), 0.25f);
            Fx.Sparks(body, Vector2.up, 360f, 10, 3f, 9f, SbColors.A(SbNailFx.Ice, 0.85f), 0.25f, 0.1f);
            SbNailFx.Impact(body, 3);
            Sfx.Play("sb_drill", 0.7f, 1.3f, 0f);
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // Shows the body again whenever the artwork goes, whatever the reason.
            if (owner != null) SbHiddenBody.Show(owner);
        }
    }

    /// <summary>
    /// Players in the spin void skip player collision; only their last position is kept current.
    /// </summary>
    [HarmonyPatch(typeof(PlayerCollision), "FixedUpdate")]
    internal static class SbVoidCollisionPatch
    {
        static bool Prefix(PlayerCollision __instance, ref Vector2 ___lastPos, CharacterData ___data)
        {
            // VoidCount of zero skips all work, so ordinary play is unaffected.
            if (SbSbrGuard.VoidCount == 0 || ___data == null || __instance == null) return true;
            try
            {
                if (!SbSbrGuard.InVoid(___data.player)) return true;
                // lastPos is kept current so collision does not see one large jump when the void
                // ends.
                ___lastPos = __instance.transform.position;
                return false;
            }
            catch (Exception e) { SbLog.Warn("void_col", "Spin void collision: " + e.Message); return true; }
        }
    }

    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class SbVoidMovePatch
    {
        static void Prefix(ref Vector2 ___velocity, CharacterData ___data)
        {
            // Only the local player's velocity is driven; remote players follow their network
            // sync.
            if (SbTuskAct3Effect.Live <= 0 || ___data == null || !Players.IsLocal(___data)) return;
            try { SbTuskAct3Effect.Move(___data, ref ___velocity); }
            catch (Exception e) { SbLog.Warn("void_move", "Spin void movement: " + e.Message); }
        }
    }

    /// <summary>
    /// While the local owner is in the spin void, their Gun's shots are swallowed; the first one of
    /// the void becomes the hole they ride.
    /// </summary>
    [HarmonyPatch(typeof(Gun), "Attack")]
    internal static class SbVoidShootPatch
    {
        /// <summary>
        /// Runs first so other Attack patches never see a swallowed shot.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        static bool Prefix(Gun __instance, ref bool __result)
        {
            if (SbTuskAct3Effect.Live <= 0 || __instance == null || __instance.player == null) return true;
            var p = __instance.player;
            if (p.data == null || !Players.IsLocal(p.data)) return true;
            try
            {
                if (!SbTuskAct3Effect.SwallowShot(p)) return true;
                // The shot is reported as not fired, and the original Attack is skipped.
                __result = false;
                return false;
            }
            catch (Exception e) { SbLog.Warn("void_shot", "Spin void shot: " + e.Message); return true; }
        }
    }

    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class SbVoidVolleyPatch
    {
        static void Postfix(Gun __instance, GameObject obj)
        {
            if (SbTuskAct3Effect.VolleyOwner == null || __instance == null || obj == null) return;
            if (__instance.player != SbTuskAct3Effect.VolleyOwner) return;
            var ph = obj.GetComponent<ProjectileHit>();
            if (ph == null) return;
            // Volley nails deal 0 to 2 times a normal nail's damage; 1 leaves damage as it is.
            float s = Mathf.Clamp(SbSbrCfg.T3VolleyShare.Value, 0f, 2f);
            ph.damage *= s;
            SbLog.Once("t3_volley", $"Tusk Act 3: burst-out nail at {s:0.##} of a nail's damage.");
        }
    }
}
