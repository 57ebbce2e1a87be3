/*
 * Plants and runs the pin bombs for the Listen to My Rhythm Stand. A Harmony postfix on
 * ProjectileHit.RPCA_DoHit passes each controlled bullet hit to the owner's SbRhythmEffect, and
 * Create spawns a pin that either rides a struck player or stays fixed at the hit surface. Every
 * pin sits in one shared static list that Count, Remove, EndFor and ClearAll scan, and OnDestroy
 * takes it back out. Only the client that controls the owner runs the triggers: Boom calls
 * SbRhythmEffect.SbRhBoom locally and sends the same call to other clients, while remote copies
 * only follow, draw and clean themselves up.
 */
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;

// Listen to My Rhythm — the 5th Stand. Your bullet sticks at the impact
// point: an orange PIN bomb (a blip that pulses faster as its fuse runs out).
// A pin on a foe blows once that foe moves far enough (or its fuse runs out);
// a pin on the ground or a wall blows when a foe comes close, else fizzles.

namespace StandverseCards.Sections.SteelBallRun
{
    public class SbPin : MonoBehaviour
    {
        /// <summary>
        /// Orange for the glow sprite, drawn at 45% alpha.
        /// </summary>
        internal static readonly Color Pin = new Color(1f, 0.62f, 0.18f, 1f);
        /// <summary>
        /// All pins on this client; pins that already went off stay here until destroyed, which is
        /// why Count checks done.
        /// </summary>
        private static readonly List<SbPin> All = new List<SbPin>();
        /// <summary>
        /// Blast reach in world units beyond each foe's own radius; the stuck target is hit at any
        /// distance.
        /// </summary>
        private const float BoomRadius = 2.2f;
        private Player owner;
        private Player target;               // the shot player, or null = sticks to ground/wall
        /// <summary>
        /// ownerId and id together name one pin across clients, as matched by Remove and sent with
        /// the boom RPC.
        /// </summary>
        private int ownerId, id;
        /// <summary>
        /// isOwner means this client runs the triggers; done stops Boom from running twice.
        /// </summary>
        private bool isOwner, done;
        private Vector2 pos, normal;
        /// <summary>
        /// Position on the previous frame, used to sum how far the target travels.
        /// </summary>
        private Vector2 last;
        /// <summary>
        /// Spot on the target relative to its centre, chosen once in Create.
        /// </summary>
        private Vector2 offset;
        /// <summary>
        /// age counts only unfrozen seconds, life is the fuse or mine lifetime, moved is the
        /// target's summed path length.
        /// </summary>
        private float age, life, moved;
        private SpriteRenderer body, glow;

        /// <summary>
        /// Counts this owner's pins that have not gone off; destroyed pins compare equal to null
        /// under Unity and are skipped.
        /// </summary>
        internal static int Count(Player owner)
        {
            int n = 0;
            foreach (var pin in All)
            {
                if (pin != null && !pin.done && pin.owner == owner) n++;
            }
            return n;
        }

        /// <summary>
        /// A null target makes a surface mine; life is the fuse clamped to 0.3–8 s for a player
        /// pin, or the mine life clamped to 0.5–15 s for a surface pin.
        /// </summary>
        internal static void Create(Player owner, int id, Player target, Vector2 at, Vector2 normal)
        {
            var go = new GameObject("SV_SbPin");
            var pin = go.AddComponent<SbPin>();
            pin.owner = owner;
            pin.ownerId = owner.playerID;
            pin.id = id;
            pin.target = target;
            pin.isOwner = Players.IsLocal(owner.data);
            pin.pos = at;
            pin.normal = normal;
            pin.last = at;
            pin.life = target != null
                ? Mathf.Clamp(SbSbrCfg.RhFuseSeconds.Value, 0.3f, 8f)
                : Mathf.Clamp(SbSbrCfg.RhMineLife.Value, 0.5f, 15f);
            // The pin sits above centre: for a target of radius 1, x falls within ±0.56 and y is
            // 0.55 × 1.4 = 0.77.
            if (target != null) pin.offset = new Vector2(Random.Range(-0.4f, 0.4f), 0.55f) * Players.Radius(target) * 1.4f;

            pin.glow = Fx.MakeSprite("SV_SbPinGlow", Visuals.GlowSprite, SbColors.A(Pin, 0.45f), 18, go.transform);
            // Falls back to the plain dot sprite when the sb_pin art yields null.
            pin.body = Fx.MakeSprite("SV_SbPinBody", Fx.Sprite("sb_pin", 0.5f, 0.5f) ?? Visuals.DotSprite, Color.white, 19, go.transform);
            All.Add(pin);
            // Drawn at once so the pin shows at the hit point, not at the origin, on its first
            // frame.
            pin.Draw();
        }

        internal static void Remove(int ownerId, int id)
        {
            // Loops over a copy; the pin leaves All through OnDestroy once Unity destroys it.
            foreach (var pin in All.ToArray()) { if (pin != null && pin.ownerId == ownerId && pin.id == id) Destroy(pin.gameObject); }
        }

        internal static void EndFor(Player owner)
        {
            // A null owner matches every pin.
            foreach (var pin in All.ToArray()) { if (pin != null && (owner == null || pin.owner == owner)) Destroy(pin.gameObject); }
        }

        internal static void ClearAll()
        {
            // Destroy is deferred, so the list is also emptied at once; the later OnDestroy calls
            // find nothing left to remove.
            EndFor(null);
            All.Clear();
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        private void Update()
        {
            // A pin dies with its owner and makes no blast when the owner is gone, dead or
            // inactive.
            if (owner == null || owner.data == null || owner.data.dead || !owner.gameObject.activeInHierarchy)
            {
                Destroy(gameObject);
                return;
            }
            // While the owner's time is stopped the pin neither ages, triggers nor redraws.
            if (TimeStop.IsFrozen(owner)) return;
            age += Time.deltaTime;

            if (target != null)
            {
                if (target.data == null || target.data.dead || !target.gameObject.activeInHierarchy)
                {
                    Destroy(gameObject);
                    return;
                }
                // Follows the target on every client, not just the owner's.
                pos = (Vector2)target.transform.position + offset;
                if (isOwner && !done)
                {
                    // Sums path length, not net distance, so a foe jittering in place still burns
                    // the fuse; with RhFuseMove at 3, six frames of 0.5 units trigger the blast.
                    moved += (pos - last).magnitude;
                    if (moved >= Mathf.Max(0.5f, SbSbrCfg.RhFuseMove.Value) || age >= life) Boom(false);
                }
                last = pos;
            }
            else if (isOwner && !done)
            {
                // A surface mine nobody touched before its life ends fizzles: no damage, only the
                // boom effect call.
                if (age >= life) Boom(true);
                else
                {
                    // Trigger radius clamped to 0.3–5; a foe sets it off when its centre is within
                    // that radius plus its own radius.
                    float r = Mathf.Clamp(SbSbrCfg.RhMineRadius.Value, 0.3f, 5f);
                    foreach (var e in SbSbrUtil.Enemies(owner))
                    {
                        if ((((Vector2)e.transform.position) - pos).magnitude <= r + Players.Radius(e)) { Boom(false); break; }
                    }
                }
            }
            else if (age >= life + 1f)
            {
                Destroy(gameObject); // backstop for stale remote pins
                return;
            }
            Draw();
        }

        private void Boom(bool fizzle)
        {
            // Set first so the owner branches in Update can never call Boom again.
            done = true;
            if (!fizzle)
            {
                // Config damage floored at 0, then scaled by the owner's SbAim.DamageScale.
                float dmg = Mathf.Max(0f, SbSbrCfg.RhDamage.Value) * SbAim.DamageScale(owner);
                float kb = Mathf.Clamp(SbSbrCfg.RhKnock.Value, 0f, 40f);
                int hit = 0;
                foreach (var e in SbSbrUtil.Enemies(owner))
                {
                    Vector2 to = (Vector2)e.transform.position - pos;
                    // Foes other than the stuck target must be within BoomRadius plus their
                    // radius, e.g. 2.2 + 0.9 = 3.1 units for a foe of radius 0.9.
                    if (e != target && to.magnitude > BoomRadius + Players.Radius(e)) continue;
                    // Points away from the blast and tilts up by half a unit; a foe under 0.1
                    // units from the centre gets straight up instead of a zero direction.
                    Vector2 push = (to.sqrMagnitude > 0.01f ? to.normalized : Vector2.up) + Vector2.up * 0.5f;
                    // Block state is read before damage; a blocking foe still takes the damage
                    // call but gets no knockback.
                    bool blocking = SbAim.Blocking(e);
                    SbNet.Damage(owner, e, dmg, push, false);
                    if (!blocking && kb > 0f) SbNet.Knock(e, push.normalized * kb, default(bool), 0.35f);
                    hit++;
                }
                SbLog.Once("rh_boom", "Listen to My Rhythm: pin bomb went off (" + hit + " foe(s)).");
            }
            SbRhythmEffect.SbRhBoom(ownerId, id, pos.x, pos.y, fizzle);
            // Local call first, then the same arguments to others, so every client runs the boom
            // with this pin's id and position.
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbRhythmEffect), nameof(SbRhythmEffect.SbRhBoom), ownerId, id, pos.x, pos.y, fizzle);
        }

        private void Draw()
        {
            transform.position = new Vector3(pos.x, pos.y, 0f);
            // Both sprites scale with the owner's SbAim.Scale.
            float gs = SbAim.Scale(owner);
            // Scale grows by up to 12% on the positive half of a sine whose rate climbs from 8 to
            // 18 rad/s as age nears life; halfway through the fuse it is 8 + 10 × 0.5 = 13.
            float beep = 1f + 0.12f * Mathf.Max(0f, Mathf.Sin(age * (8f + 10f * Mathf.Clamp01(age / Mathf.Max(0.1f, life)))));
            body.transform.localScale = Vector3.one * 0.62f * gs * beep;
            // Player pins wobble ±14 degrees; surface pins turn so the sprite's up axis follows
            // the surface normal.
            float ang = target != null ? Mathf.Sin(age * 6f) * 14f // dangles slightly from the chest
                : Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg - 90f; // sticks out of the wall
            body.transform.rotation = Quaternion.Euler(0f, 0f, ang);
            glow.transform.localScale = Vector3.one * 1.3f * gs * beep;
        }
    }

    // The owner's bullet hit hands its landing spot (foe or surface) to the Stand.
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class SbRhythmHitPatch
    {
        /// <summary>
        /// Runs after each hit RPC; exits unless some rhythm effect is live, this client controls
        /// the bullet and the instance exists.
        /// </summary>
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint, Vector2 hitNormal, int viewID, bool wasBlocked)
        {
            if (SbRhythmEffect.Live <= 0 || !___hasControl || __instance == null) return;
            // Anything thrown in the lookup or in OnLanded is caught and logged, so the hit RPC
            // itself goes on.
            try
            {
                Player owner = __instance.ownPlayer;
                SbRhythmEffect eff = owner != null ? owner.GetComponent<SbRhythmEffect>() : null;
                if (eff == null) return;
                Player target = null;
                // A viewID of -1 leaves target null, so the hit counts as a surface landing.
                if (viewID != -1)
                {
                    var view = PhotonView.Find(viewID);
                    target = view != null ? view.GetComponent<Player>() : null;
                    if (target == null) return; // hit some networked object that isn't a player
                }
                eff.OnLanded(target, hitPoint, hitNormal, wasBlocked);
            }
            catch (System.Exception e) { SbLog.Warn("rh_hit", "Pin bomb hook: " + e.Message); }
        }
    }
}
