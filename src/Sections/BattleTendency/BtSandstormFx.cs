/*
 * Runs a timed sandstorm band from an origin along a fixed direction, widening toward its far end.
 * Spawn clamps the config values, creates the sprites the storm owns and registers it in a static
 * list that ClearAll and OnDestroy maintain. Each frame Update draws it and erases enemy bullets
 * inside on every client, then, on the owner's client only, applies periodic damage to enemies
 * inside. When the lifetime runs out, the owner's client calls Finish to launch enemies before the
 * object is destroyed. Inside is the geometric test shared by erasure, damage and launch.
 */
using System;
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Sections.PhantomBlood;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.BattleTendency
{
    /// <summary>
    /// Divine Sandstorm (bt_sandstorm): a one-way sand-colored hurricane that runs from
    /// its origin along a direction for its lifetime. It erases enemy bullets inside it
    /// on every client; on the caster's machine it damages every enemy caught in it each
    /// tick and, when it expires, launches every non-blocking enemy it still holds downwind.
    /// </summary>
    public class BtSandstormFx : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Number of swirl rings spaced evenly along the storm.
        /// </summary>
        private const int Swirls = 7;

        private Player owner;
        private bool isOwner;
        private Vector2 origin, dir;
        /// <summary>
        /// age counts up toward life, while tick, erase and dust are countdown timers for damage,
        /// bullet erasure and dust sparks.
        /// </summary>
        private float age, life, length, width, tick, erase, dust;
        private int ticks;
        private SpriteRenderer body;
        private readonly SpriteRenderer[] swirls = new SpriteRenderer[Swirls];
        private static readonly List<BtSandstormFx> All = new List<BtSandstormFx>();

        internal static void Spawn(Player owner, Vector2 origin, Vector2 dir)
        {
            var go = new GameObject("SV_BtSandstorm");
            var fx = go.AddComponent<BtSandstormFx>();
            fx.owner = owner;
            // Only the client where this flag is true applies damage and the final launch.
            fx.isOwner = Players.IsLocal(owner.data);
            fx.origin = origin;
            fx.dir = dir;
            // Lifetime is clamped to 0.2 to 4 seconds, length is at least 2 and width is at least
            // 0.5.
            fx.life = Mathf.Clamp(BtCfg.DsSeconds.Value, 0.2f, 4f);
            fx.length = Mathf.Max(2f, BtCfg.DsLength.Value);
            fx.width = Mathf.Max(0.5f, BtCfg.DsWidth.Value);
            var ring = Core.Fx.Sprite("bt_swirl") ?? Core.Fx.RingSprite;
            // The body and swirls start fully transparent, and Draw fades them in.
            fx.body = Core.Fx.MakeSprite("SV_PbSandBody", Core.Fx.BeamSprite, PbColors.A(PbColors.Sand, 0f), 14);
            for (var i = 0; i < Swirls; i++)
                fx.swirls[i] = Core.Fx.MakeSprite("SV_PbSandSwirl", ring, PbColors.A(PbColors.Sand, 0f), 15);
            All.Add(fx);
            Core.Fx.Flash(origin, 3f, PbColors.A(PbColors.Sand, 0.8f), 0.2f);
        }

        internal static void ClearAll()
        {
            // A snapshot is iterated; Clear then empties the list at once, since Unity runs the
            // actual destruction later in the frame.
            foreach (var fx in All.ToArray())
                if (fx != null) Destroy(fx.gameObject);
            All.Clear();
        }

        /// <summary>
        /// Half-width grows from a quarter to a half of the width over the length; with width 2 and
        /// length 4 it is 0.5 at t=0, 0.75 at t=2 and 1 at t≥4.
        /// </summary>
        private float HalfWidth(float t) => Mathf.Lerp(width * 0.25f, width * 0.5f, Mathf.Clamp01(t / length));

        /// <summary>True if the point is inside the storm (pad widens its bounds).</summary>
        private bool Inside(Vector2 p, float pad)
        {
            var local = p - origin;
            // along is the projection onto dir and across is the cross-product magnitude; both are
            // true distances only when dir has unit length.
            var along = Vector2.Dot(local, dir);
            if (along < -pad || along > length + pad) return false;
            var across = Mathf.Abs(local.x * dir.y - local.y * dir.x);
            return across <= HalfWidth(along) + pad;
        }

        private void Update()
        {
            var dt = Time.deltaTime;
            age += dt;
            // A missing owner or a reached lifetime ends the storm, and Finish runs only on the
            // owner's client while the owner still exists.
            if (owner == null || age >= life)
            {
                if (owner != null && isOwner) Finish();
                Destroy(gameObject);
                return;
            }
            try
            {
                Draw(dt);

                // bullet erasure (every client): enemy bullets crossing the storm die
                erase -= dt;
                if (erase <= 0f && BtCfg.DsErase.Value)
                {
                    // Erasure runs at most every 0.05 s, with a 0.2 pad so bullets at the edge are
                    // caught.
                    erase = 0.05f;
                    foreach (var e in Bullets.All())
                        if (e.Go != null && Bullets.IsEnemyOf(e, owner) && Inside(e.Go.transform.position, 0.2f))
                            Bullets.Erase(e, PbColors.Sand);
                }
                // Other clients stop here, so damage comes only from the caster's machine.
                if (!isOwner) return;

                tick -= dt;
                if (tick > 0f) return;
                // tick starts at 0, so the first damage lands on the first frame; later intervals
                // are at least 0.05 s.
                tick = Mathf.Max(0.05f, BtCfg.DsTick.Value);
                // With DsTickDamage 10 and a gun scale of 1.5, each tick deals 15.
                var damage = Mathf.Max(0f, BtCfg.DsTickDamage.Value) * PbAim.GunScale(owner);
                foreach (var e in PbAim.Enemies(owner))
                    if (Inside(e.transform.position, Players.Radius(e)))
                        PbAim.Damage(owner, e, dir, damage);
                // ticks exists only so the log fires on the first tick.
                if (++ticks == 1)
                    PbLog.Once("sandstorm_tick", string.Format("Divine Sandstorm: ticking ({0:0} per tick).", damage));
            }
            catch (Exception e)
            {
                PbLog.WarnOnce("sandstorm", "Divine Sandstorm failed: " + e.Message);
                // Destroying here still runs OnDestroy, which removes the storm from the list and
                // frees its sprites.
                Destroy(gameObject);
            }
        }

        /// <summary>Expiry burst: every non-blocking enemy still in the storm is launched downwind.</summary>
        private void Finish()
        {
            var launch = Mathf.Max(0f, BtCfg.DsLaunch.Value);
            foreach (var e in PbAim.Enemies(owner))
                if (Inside(e.transform.position, Players.Radius(e)) && !PbAim.IsBlocking(e))
                    PbNet.Launch(e, dir * launch + Vector2.up * 5f);
        }

        private void Draw(float dt)
        {
            // Fades in over 0.12 s and out over the last 0.2 s; with life 1 and age 0.9 the fade
            // is 0.5.
            var fade = Mathf.Clamp01(age / 0.12f) * Mathf.Clamp01((life - age) / 0.2f);
            var end = origin + dir * length;

            if (body != null)
            {
                Core.Fx.Stretch(body, origin, end, width * 0.75f);
                body.color = PbColors.A(PbColors.Sand, 0.22f * fade);
            }
            for (var i = 0; i < Swirls; i++)
            {
                var s = swirls[i];
                if (s == null) continue;
                // Swirl i is centered at (i+0.5)/7 of the length, so the seven rings evenly cover
                // the band.
                var along = length * (i + 0.5f) / Swirls;
                var side = new Vector2(-dir.y, dir.x) *
                           (Mathf.Sin(age * 14f + i) * 0.25f); // gusty wander
                var center = origin + dir * along + side;
                // Each ring is scaled to the full local width of the band at its position.
                var width2 = HalfWidth(along) * 2f;
                s.transform.position = new Vector3(center.x, center.y, 0f);
                s.transform.rotation = Quaternion.Euler(0f, 0f, -age * (900f + i * 60f));
                s.transform.localScale = new Vector3(width2, width2, 1f);
                s.color = PbColors.A(i % 2 == 0 ? PbColors.Sand : PbColors.SandDark, 0.75f * fade);
            }

            // sand streaming along the wind
            dust -= dt;
            if (dust <= 0f)
            {
                // Three sparks are emitted every 0.02 s.
                dust = 0.02f;
                var normal = new Vector2(-dir.y, dir.x);
                for (var i = 0; i < 3; i++)
                {
                    var along = UnityEngine.Random.Range(0f, length);
                    var across = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                    // The cosine of a random angle times a random 0.3 to 1 of the half-width keeps
                    // each spark inside the band.
                    var spot = origin + dir * along + normal *
                               (Mathf.Cos(across) * HalfWidth(along) * UnityEngine.Random.Range(0.3f, 1f));
                    Core.Fx.Spark(spot, dir * UnityEngine.Random.Range(14f, 26f) +
                                        normal * (Mathf.Sin(across) * 9f), UnityEngine.Random.Range(0.08f, 0.16f),
                        i == 0 ? PbColors.SandDark : PbColors.Sand, 0.3f, 16);
                }
            }
        }

        private void OnDestroy()
        {
            // Removes the storm from the list and destroys the body and swirl sprite objects it
            // created.
            All.Remove(this);
            if (body != null) Destroy(body.gameObject);
            foreach (var s in swirls)
                if (s != null) Destroy(s.gameObject);
        }
    }
}
