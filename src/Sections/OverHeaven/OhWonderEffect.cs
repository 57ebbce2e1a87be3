using System;
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.OverHeaven
{
    // ============================================================
    // WONDER OF U
    //
    // A field around its owner. A foe inside it that keeps closing in
    // on the owner fills a meter; when the meter is full, or when a
    // hit lands on a foe near the owner, a calamity falls on them: a
    // bolt from the sky, gravel erupting from the ground, or a shard.
    // ============================================================
    public class OhWonderEffect : Technique, IOhReset
    {
        /// <summary>
        /// The field never shrinks below 2 units.
        /// </summary>
        private float Radius { get { return Mathf.Max(2f, OhCfg.WuRadius.Value); } }

        public void ResetPoint(bool battleStart)
        {
            // Every reset clears all per-foe tracking, cooldowns included.
            meter.Clear();
            lastDist.Clear();
            approach.Clear();
            cooldown.Clear();
        }
        protected override void Awake()
        {
            base.Awake();
            OhReset.All.Add(this);
        }
        private void OnDestroy()
        {
            OhReset.All.Remove(this);
            if (ring != null) Destroy(ring.gameObject);
            if (haze != null) Destroy(haze.gameObject);
        }
        private void OnDisable()
        {
            // Only hides the sprites; they are destroyed in OnDestroy.
            if (ring != null) ring.enabled = false;
            if (haze != null) haze.enabled = false;
        }

        private readonly Dictionary<int, float> meter = new Dictionary<int, float>();
        // the last distance to each foe and its smoothed approach speed
        private readonly Dictionary<int, float> lastDist = new Dictionary<int, float>();
        private readonly Dictionary<int, float> approach = new Dictionary<int, float>();
        // per-target calamity cooldown (owner side): bullets and the
        // watch share it so a hit and a full meter do not stack
        private readonly Dictionary<int, float> cooldown = new Dictionary<int, float>();
        private SpriteRenderer ring, haze;

        private void Update()
        {
            try
            {
                // The aura is drawn on every client; only the owner watches and calls calamities.
                DrawAura();
                if (!IsLocal || !Alive || TimeStop.IsFrozen(player))
                    return;
                float dt = Time.deltaTime;
                // A zero delta would divide by zero in the approach speed.
                if (dt <= 0f)
                    return;
                Watch(dt);
            }
            catch (Exception e)
            {
                OhLog.Warn("wonder", "Wonder of U: " + e);
            }
        }

        private void Watch(float dt)
        {
            Vector2 own = transform.position;
            float window = Mathf.Max(0.1f, OhCfg.WuChaseSeconds.Value);
            float minApproach = Mathf.Max(0.1f, OhCfg.WuChaseSpeed.Value);

            foreach (Player foe in OhNet.Enemies(player))
            {
                int id = foe.playerID;
                float d = Vector2.Distance(own, foe.transform.position);
                float prev;
                bool have = lastDist.TryGetValue(id, out prev);
                // Stored before use so next frame compares against this one.
                lastDist[id] = d;
                float ap;
                approach.TryGetValue(id, out ap);
                // The first frame seen for a foe has no previous distance, so it counts as no
                // approach.
                float raw = have ? (prev - d) / dt : 0f;
                // Exponential smoothing independent of frame rate: at 60 fps each frame moves
                // about 15% toward the raw speed.
                ap = Mathf.Lerp(ap, raw, 1f - Mathf.Exp(-10f * dt));
                approach[id] = ap;

                float m;
                meter.TryGetValue(id, out m);
                // the meter fills while the foe is inside the field and
                // closing on the owner at least as fast as the bar
                if (d <= Radius && ap >= minApproach)
                {
                    // Fills by real time, so a window of 1 needs a second of steady closing in.
                    m += dt;
                }
                else
                {
                    // otherwise it drains at half speed
                    m = Mathf.Max(0f, m - dt * 0.5f);
                }
                meter[id] = m;

                // The meter stays full on cooldown; TryCalamity zeroes it only when the calamity
                // fires.
                if (m >= window)
                    TryCalamity(foe);
            }
        }

        // ============================================================
        // the calamity
        // ============================================================

        /// <summary>
        /// A hit on a foe: calls the calamity on them too, but only
        /// when they are within the field.
        /// </summary>
        internal void OnBulletHit(Player t)
        {
            if (!OhCfg.WuOnHit.Value || !IsLocal || !Alive || t == null)
                return;
            // Adds the target's body radius so a foe overlapping the edge still counts.
            float near = Radius + Players.Radius(t);
            if (Vector2.Distance(transform.position, t.transform.position) > near)
                return;
            TryCalamity(t);
        }

        /// <summary>
        /// One calamity per target on a cooldown: the bullets and the
        /// watch share it, so a hit and a full meter do not stack
        /// into two calamities.
        /// </summary>
        private void TryCalamity(Player t)
        {
            if (!OhNet.Hittable(player, t))
                return;
            int id = t.playerID;
            float cd;
            if (cooldown.TryGetValue(id, out cd) && Time.time < cd)
                return;
            // Set before applying damage so a second trigger this frame is refused; never shorter
            // than half a second.
            cooldown[id] = Time.time + Mathf.Max(0.5f, OhCfg.WuCooldown.Value);
            // Any calamity resets the meter, including one set off by a bullet.
            meter[id] = 0f;

            // 0: shard from above; 1: bolt from the sky; 2: gravel
            int kind = UnityEngine.Random.Range(0, 3);

            // flat unblockable damage and a slam downward
            OhNet.Unblockable(player, t, Mathf.Max(0f, OhCfg.WuDamage.Value),
                              Vector2.down, false);
            // Sideways jitter of up to 3 units with a downward slam of the configured size, sign
            // ignored.
            OhNet.Launch(t,
                new Vector2(UnityEngine.Random.Range(-3f, 3f),
                            -Mathf.Abs(OhCfg.WuSlam.Value)), 0.3f);

            OhWuCalamity(player.playerID, id, kind);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(OhWonderEffect), nameof(OhWuCalamity),
                                             player.playerID, id, kind);
            OhLog.Once("wonder", string.Format(
                "Wonder of U called down a calamity (kind {0}).", kind));
        }

        // ============================================================
        // EFFECT (RPC mirror)
        // ============================================================

        [UnboundRPC]
        public static void OhWuCalamity(int ownerID, int targetID, int kind)
        {
            Player t = Players.ById(targetID);
            if (t == null || t.data == null || t.data.dead)
                return;
            Vector2 pos = t.transform.position;
            // The effects start 16 units above the target, a little to one side.
            Vector2 sky = pos + new Vector2(UnityEngine.Random.Range(-2f, 2f), 16f);

            Sfx.Play("oh_calamity", 0.9f, UnityEngine.Random.Range(0.9f, 1.1f), 0f);

            switch (kind)
            {
                case 1:
                    // BOLT: a jagged strike from the sky down onto the target
                    Vector2 p = sky;
                    // Five segments; the inner points jitter sideways and the last lands exactly
                    // on the target.
                    for (int i = 1; i <= 5; i++)
                    {
                        Vector2 q = Vector2.Lerp(sky, pos, i / 5f)
                                  + (i < 5 ? new Vector2(UnityEngine.Random.Range(-1.2f, 1.2f), 0f)
                                           : Vector2.zero);
                        Fx.Beam(p, q, 0.35f, OhColors.A(OhColors.Ivory, 0.95f), 0.25f);
                        Fx.Beam(p, q, 0.12f, Color.white, 0.2f);
                        p = q;
                    }
                    break;
                case 2:
                    // GRAVEL: the ground erupting upward
                    for (int i = 0; i < 6; i++)
                    {
                        Vector2 from = pos + new Vector2(UnityEngine.Random.Range(-1.5f, 1.5f),
                                                        UnityEngine.Random.Range(0.5f, 2f));
                        Fx.Drift(Visuals.DotSprite, from,
                            new Vector2(UnityEngine.Random.Range(-6f, 6f),
                                        UnityEngine.Random.Range(4f, 9f)),
                            UnityEngine.Random.Range(0.25f, 0.55f),
                            OhColors.A(OhColors.Moss, 0.95f), 0.6f,
                            UnityEngine.Random.Range(-400f, 400f), 15);
                    }
                    Fx.Beam(sky, pos, 0.9f, OhColors.A(OhColors.Moss, 0.35f), 0.2f);
                    break;
                // Kind 0 and any unknown kind show the shard.
                default:
                    // SHARD: a shard over the target, then the fall
                    Sprite s = Fx.Sprite("oh_shard", 0.5f, 0.5f);
                    if (s != null)
                        Fx.Spawn(s, pos + Vector2.up * 1.2f, 0f, 2.6f, 1.6f,
                                 Color.white, 0.35f, 18);
                    Fx.Beam(sky, pos, 0.5f, OhColors.A(OhColors.Ivory, 0.6f), 0.22f);
                    break;
            }
            Fx.Flash(pos, 3.2f, OhColors.A(OhColors.Ivory, 0.85f), 0.2f);
            Fx.Ring(pos, 0.3f, 3.6f, OhColors.A(OhColors.Moss, 0.85f), 0.3f);
            Fx.Sparks(pos, Vector2.up, 160f, 10, 5f, 12f,
                      OhColors.A(OhColors.Ivory, 0.9f), 0.3f, 0.12f);
            Fx.Shake(Vector2.down * 0.5f);
        }

        // ============================================================
        // AURA
        // ============================================================

        private void DrawAura()
        {
            bool show = Alive && BodyVisibility.Visible(player);
            if (!show)
            {
                if (ring != null) ring.enabled = false;
                if (haze != null) haze.enabled = false;
                return;
            }
            // Sprites are built lazily on first visible frame and reused afterwards.
            if (ring == null)
                ring = Visuals.MakeWorldSprite("SV_OhWonderRing", null, Fx.RingSprite,
                                               Color.clear, 0, 6);
            if (haze == null)
                haze = Visuals.MakeWorldSprite("SV_OhWonderHaze", null, Visuals.GlowSprite,
                                               Color.clear, 0, 5);
            ring.enabled = haze.enabled = true;

            Vector3 at = transform.position;
            // Radius doubled gives the diameter that the ring sprite is scaled to.
            float d = Radius * 2f;
            float t = Time.time;
            Transform rt = ring.transform, ht = haze.transform;
            ht.position = rt.position = new Vector3(at.x, at.y, 0f);
            rt.localScale = new Vector3(d, d, 1f);
            rt.rotation = Quaternion.Euler(0f, 0f, t * 12f);
            ht.localScale = new Vector3(d * 1.1f, d * 1.1f, 1f);
            ring.color = OhColors.A(OhColors.Ivory, 0.16f + 0.05f * Mathf.Sin(t * 2.2f));
            haze.color = OhColors.A(OhColors.Moss, 0.05f);
        }
    }
}
