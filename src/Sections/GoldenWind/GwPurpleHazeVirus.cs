/*
 * Runs the Purple Haze virus cloud and the look of the capsule bullet, and decides which players
 * are resistant to the virus. GwVirusCloud.Spawn builds a cloud object, stores its settings, makes
 * its sprites and plays burst effects. After that, Update drives the cloud each frame until it
 * ends. It checks lifetime and the owner, drifts toward a target in feedback mode, and runs a hit
 * pass every 0.5 seconds, but only on the owner's client. It then redraws. The hit pass calls
 * GwPurpleHaze.GwVirusHitRpc locally and sends it to the other clients. Because only the owning
 * client runs the pass, each tick is issued once. GwAntibodies feeds into that pass to reduce the
 * hit for players holding either Gold Experience card.
 */
using System.Collections.Generic;
using Sirenix.Serialization;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Util;
using StandverseCards.Cutscene;
using StandverseCards.Cards;

namespace StandverseCards.Sections.GoldenWind
{
    public class GwPurpleHazeFeedback : GwVirusUser
    {
        /// <summary>
        /// The feedback variant stays active only until the owner has the "Purple Haze Feedback"
        /// evolution.
        /// </summary>
        protected override bool Active => !StandRules.Evolved(player, "Purple Haze Feedback");
        /// <summary>
        /// The configured recharge is floored at 0.5 seconds, so a zero or negative setting cannot
        /// make it fire every frame.
        /// </summary>
        internal override float RechargeSeconds => Mathf.Max(0.5f, GwCfg.PfbRecharge.Value);
        internal override bool IsFeedback => true;
    }

    /// <summary>Antibody check: players wielding Gold Experience shed part of the virus harvest.</summary>
    internal static class GwAntibodies
    {
        internal static bool Has(Player p)
        {
            // A player holding either card counts as resistant.
            return CardGate.Has(p, "Gold Experience") || CardGate.Has(p, "Gold Experience Requiem");
        }
    }

    public class GwCapsuleBurst : MonoBehaviour
    {
    }

    /// <summary>Live capsule bullet: a pill sprite that turns with its flight and sheds spores.</summary>
    public class GwCapsuleBullet : MonoBehaviour
    {
        private SpriteRenderer pill;
        private MoveTransform move;
        /// <summary>
        /// Cine time at which the next spore may be emitted.
        /// </summary>
        private float next;

        private void Start()
        {
            move = GetComponent<MoveTransform>();
            pill = Fx.MakeSprite("SV_GwCapsule", GwSprites.Capsule, Color.white, 17, transform);
            pill.transform.localPosition = Vector3.zero;
        }

        private void Update()
        {
            if (pill == null) return;
            // Without a MoveTransform, the pill falls back to pointing right.
            Vector2 v = move != null ? (Vector2)move.velocity : Vector2.right;
            // Below this speed the heading is left as it was, so a near-stopped bullet does not
            // snap to a noisy angle.
            if (v.sqrMagnitude > 0.01f)
                pill.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg);
            // Dividing by the parent's world scale keeps the pill near 0.6 world units on scaled
            // bullets. For example, a bullet with lossyScale 2 gets a local scale of 0.3. The 0.05
            // floor stops a division by zero.
            float inv = 1f / Mathf.Max(0.05f, Mathf.Abs(transform.lossyScale.x));
            pill.transform.localScale = new Vector3(0.6f * inv, 0.6f * inv, 1f);
            if (Cine.Now < next) return;
            // Spores are throttled to one every 0.04 seconds, whatever the frame rate.
            next = Cine.Now + 0.04f;
            Fx.Drift(GwSprites.Spore, transform.position, Random.insideUnitCircle * 1.2f,
                0.25f, GwColors.A(GwColors.Toxic, 0.7f), 0.4f, 90f, 15);
        }
    }

    /// <summary>
    /// One shared virus cloud: hurts enemy players inside it every tick. Feedback mode also
    /// slows them and drifts toward the nearest target.
    /// </summary>
    public class GwVirusCloud : MonoBehaviour
    {
        /// <summary>
        /// Seconds between hit passes. It also converts damage per second into damage per tick.
        /// </summary>
        private const float Tick = 0.5f;

        private Player owner;
        private Vector2 at;
        private float radius;
        private float life;
        private float age;
        private float nextTick;
        private float nextSpore;
        private bool feedback;
        /// <summary>
        /// Decided once at spawn. Only the owning client runs OwnerTick.
        /// </summary>
        private bool isOwner;
        private readonly List<SpriteRenderer> puffs = new List<SpriteRenderer>();
        /// <summary>
        /// One entry per puff. x is the starting orbit angle (0 to about 2π), y is the orbit radius
        /// as a fraction of the cloud radius, and z is a size factor.
        /// </summary>
        private readonly List<Vector3> puffSeed = new List<Vector3>();
        private SpriteRenderer edge;
        private SpriteRenderer core;

        internal static void Spawn(Player owner, Vector2 at, float radius, float seconds, bool feedback)
        {
            var go = new GameObject("SV_GwVirusCloud") { transform = { position = at } };
            // Registering with GwTransient lets that class track the cloud alongside other
            // short-lived objects.
            GwTransient.Add(go);
            var cloud = go.AddComponent<GwVirusCloud>();
            cloud.owner = owner;
            cloud.at = at;
            cloud.radius = radius;
            cloud.life = seconds;
            cloud.feedback = feedback;
            cloud.isOwner = Players.IsLocal(owner.data);
            // The first hit pass comes 0.15 seconds after spawn instead of a full tick later.
            cloud.nextTick = Cine.Now + 0.15f;
            cloud.Build();
            Color col = feedback ? GwColors.Distortion : GwColors.Virus;
            Fx.Flash(at, radius * 1.6f, GwColors.A(col, 0.8f), 0.22f);
            Fx.Ring(at, 0.3f, radius * 2.2f, GwColors.A(GwColors.Toxic, 0.8f), 0.3f);
            Fx.Sparks(at, Vector2.up, 360f, 10, 5f, 12f, GwColors.A(Color.white, 0.9f), 0.25f, 0.08f);
            Sfx.Play("gw_capsule", 0.85f, UnityEngine.Random.Range(0.95f, 1.08f));
        }

        private void Build()
        {
            Transform t = transform;
            Color col = feedback ? GwColors.Distortion : GwColors.Virus;
            core = Fx.MakeSprite("SV_GwVirusCore", Util.Visuals.GlowSprite, Color.clear, 10, t);
            edge = Fx.MakeSprite("SV_GwVirusEdge", Fx.RingSprite, Color.clear, 11, t);
            int n = 9;
            for (int i = 0; i < n; i++)
            {
                SpriteRenderer s = Fx.MakeSprite("SV_GwVirusPuff", Util.Visuals.GlowSprite, Color.clear, 10, t);
                puffs.Add(s);
                puffSeed.Add(new Vector3(UnityEngine.Random.Range(0f, 6.28f),
                    UnityEngine.Random.Range(0.2f, 0.75f), UnityEngine.Random.Range(0.6f, 1.4f)));
            }
            // The core starts fully transparent and Draw fades it in.
            core.color = GwColors.A(col, 0f);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            bool gone = owner == null || owner.data == null || owner.data.dead ||
                        owner.GetComponent<GwVirusUser>() == null;
            if (age >= life || gone) { Destroy(gameObject); return; }

            // Age keeps advancing during a time stop, but hunting and hits pause. Draw still runs.
            if (feedback && !TimeStop.IsFrozen(owner)) Hunt(dt);
            if (isOwner && Cine.Now >= nextTick && !TimeStop.IsFrozen(owner))
            {
                nextTick = Cine.Now + Tick;
                OwnerTick();
            }
            Draw(dt);
        }

        private void Hunt(float dt)
        {
            float speed = Mathf.Clamp(GwCfg.PfbHunt.Value, 0f, 8f);
            // Hunting is off when speed is 0 and waits 0.25 seconds, matching the fade-in in Draw.
            if (speed <= 0f || age < 0.25f) return;
            Player target = GwAim.Nearest(owner, at, 12f, false);
            if (target == null) return;
            Vector2 d = (Vector2)target.transform.position - at;
            float m = d.magnitude;
            // Stopping within 0.2 units avoids jitter around the target and a division by a
            // near-zero magnitude.
            if (m < 0.2f) return;
            // The step is the smaller of the remaining distance and speed × dt, so the cloud never
            // overshoots. The hit centre `at` moves with the transform.
            at += d / m * Mathf.Min(m, speed * dt);
            transform.position = at;
        }

        private void OwnerTick()
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return;
            float dps = Mathf.Max(0f, feedback ? GwCfg.PfbDps.Value : GwCfg.PhDps.Value);
            float slow = feedback ? Mathf.Clamp(GwCfg.PfbSlow.Value, 0f, 0.9f) : 0f;
            // The per-tick amount is the configured DPS × 0.5 × GwOwn.Scale. For example, 20 DPS
            // at scale 1 gives 10 per tick.
            float perTick = dps * Tick * GwOwn.Scale(owner);
            foreach (Player p in pm.players)
            {
                if (p == null || p.data == null || p.data.dead ||
                    !p.gameObject.activeInHierarchy) continue;
                bool friend = p == owner || p.teamID == owner.teamID;
                // Teammates are always skipped. The owner is skipped too, unless the cloud is not
                // in feedback mode and PhSelfDamage is on.
                if (friend && (feedback || p != owner || !GwCfg.PhSelfDamage.Value)) continue;
                // Half the player's radius counts, so touching the edge is a hit. For example, a
                // radius-3 cloud reaches a radius-1 player whose centre is 3.5 away.
                float reach = radius + Players.Radius(p) * 0.5f;
                if (Vector2.Distance(p.transform.position, at) > reach) continue;
                // Only enemies get the slow value. The owner, on a self hit, gets 0 slow.
                float dmg = friend ? 0f : slow;
                float heal = perTick;
                if (GwAntibodies.Has(p))
                {
                    // Resistant players get only the PhAntibodies fraction (clamped 0–1) of the
                    // per-tick amount, and no slow.
                    heal *= Mathf.Clamp01(GwCfg.PhAntibodies.Value);
                    dmg = 0f;
                    GwLog.Once("ph_antibodies", "Gold Experience antibodies: player " + p.playerID +
                        " shrugs off part of the virus.");
                }
                GwPurpleHaze.GwVirusHitRpc(owner.playerID, p.playerID, heal, dmg);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(GwPurpleHaze), nameof(GwPurpleHaze.GwVirusHitRpc),
                        owner.playerID, p.playerID, heal, dmg);
                GwLog.Once("ph_tick", "Virus cloud hurt player " + p.playerID + " (" + heal.ToString("0.#") + " per tick).");
            }
        }

        private void Draw(float dt)
        {
            Color col = feedback ? GwColors.Distortion : GwColors.Virus;
            // The cloud fades in over its first 0.25 seconds and out over its last 0.4. For
            // example, with life 4 at age 3.8, shrink is 0.5, so alpha is halved.
            float grow = Mathf.Clamp01(age / 0.25f);
            float shrink = Mathf.Clamp01((life - age) / 0.4f);
            float a = grow * shrink;
            float d = radius * 2f;
            core.transform.localScale = new Vector3(d * 1.15f, d * 1.15f, 1f);
            core.color = GwColors.A(col, 0.22f * a);
            float pulse = 1f + 0.05f * Mathf.Sin(age * 7f);
            // The edge ring is sized by grow alone, so it expands from nothing while the core
            // stays at full size.
            edge.transform.localScale = new Vector3(d * pulse * grow, d * pulse * grow, 1f);
            edge.color = GwColors.A(GwColors.Toxic, 0.55f * a);
            for (int i = 0; i < puffs.Count; i++)
            {
                Vector3 seed = puffSeed[i];
                // Even-numbered puffs orbit one way and odd-numbered puffs the other.
                float ang = seed.x + age * 0.6f * (i % 2 == 0 ? 1f : -1f);
                Vector2 off = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * (radius * seed.y);
                puffs[i].transform.localPosition = off;
                float size = radius * seed.z * (1f + 0.12f * Mathf.Sin(age * 3f + i));
                puffs[i].transform.localScale = new Vector3(size, size, 1f);
                // Every third puff is tinted partway toward Toxic.
                puffs[i].color = GwColors.A(i % 3 == 0 ? Color.Lerp(col, GwColors.Toxic, 0.35f) : col, 0.2f * a);
            }
            if (Cine.Now < nextSpore) return;
            // Spores are emitted every 0.06 seconds within 90% of the radius. Their alpha follows
            // the cloud's fade.
            nextSpore = Cine.Now + 0.06f;
            Vector2 p = at + Random.insideUnitCircle * radius * 0.9f;
            Fx.Drift(GwSprites.Spore, p, new Vector2(Random.Range(-0.6f, 0.6f), Random.Range(0.4f, 1.4f)), 0.28f,
                GwColors.A(GwColors.Toxic, 0.8f * a), 0.7f, 120f, 15);
        }
    }
}
