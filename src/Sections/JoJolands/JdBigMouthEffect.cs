/*
 * A sand-skin stand effect with two separate behaviours. A hit that reaches the big-hit threshold
 * while off cooldown makes TryScatter play the scatter effects; on the owner's client only, it
 * also picks a reform spot and broadcasts it through JdBmReform. Separately, the owner's Update
 * times how long the player stays nearly motionless and broadcasts blend on or off through
 * JdBmBlend, which each client applies with SetBlend. SetBlend keeps the shared BlendedCount in
 * step with the blended instances, and DrawVeil shows the sand veil on each client while blended.
 */
using System.Linq;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.JoJolands
{
    /// <summary>
    /// BIG MOUTH STRIKES: big hits scatter your sand skin (the hit is reduced and
    /// you reform aside, caster's call). Standing still long enough and you blend
    /// in — enemy homing ignores you.
    /// </summary>
    public class JdBigMouthEffect : Technique
    {
        /// <summary>
        /// Instances are added in Awake and removed in OnDestroy, so RearmAll can reach each live
        /// one.
        /// </summary>
        internal static readonly System.Collections.Generic.List<JdBigMouthEffect> All = new System.Collections.Generic.List<JdBigMouthEffect>();
        /// <summary>
        /// Counts blended instances across all players; only SetBlend changes it, and it never goes
        /// below zero.
        /// </summary>
        internal static int BlendedCount;
        /// <summary>
        /// A Cine.Now time before which TryScatter refuses; 0 means ready at once.
        /// </summary>
        float readyAt;
        float still;
        bool blended;
        SpriteRenderer veil, grain;

        protected override void Awake() { base.Awake(); All.Add(this); }

        void OnDestroy()
        {
            All.Remove(this);
            // Unblending releases this instance's share of BlendedCount before it goes; the veil
            // sprites are destroyed through their own GameObjects.
            SetBlend(false);
            if (veil != null) Destroy(veil.gameObject);
            if (grain != null) Destroy(grain.gameObject);
        }
        void OnDisable() { SetBlend(false); still = 0f; }

        internal static void RearmAll()
        {
            // Destroyed Unity objects compare equal to null, so stale entries are skipped rather
            // than reset.
            foreach (var e in All)
            {
                if (e == null) continue;
                e.readyAt = 0f;
                e.still = 0f;
                e.SetBlend(false);
            }
        }

        /// <summary>
        /// The effect works only while the player exists and StandRules.Evolved reports false for
        /// this stand name.
        /// </summary>
        internal bool Active => player != null && !StandRules.Evolved(player, "Big Mouth Strikes");
        internal bool Blended => blended;

        /// <summary>Scatter the sand skin if this hit is big enough and ready. Returns true if applied.</summary>
        internal bool TryScatter(Vector2 damage, Player dealer)
        {
            // Refuses when inactive, still recharging, or when the player hit themselves.
            if (!Active || Cine.Now < readyAt || dealer == player) return false;
            // The threshold is never below 1. With the default 25, a hit of (20, 15) has magnitude
            // 25 and scatters, while (20, 14) at about 24.4 does not. This method reports success
            // but leaves the damage vector unchanged.
            if (damage.magnitude < Mathf.Max(1f, JdCfg.BmBigHit.Value)) return false;
            readyAt = Cine.Now + Mathf.Clamp(JdCfg.BmEvery.Value, 0.5f, 10f);
            ScatterFx(player);
            // The scatter visuals run wherever this is called, but only the owner's client picks
            // the reform spot, so a single position is broadcast.
            if (Players.IsLocal(data)) Reform(dealer, damage);
            JdLog.Once("bm_scatter", "Big Mouth Strikes: the sand skin scattered a big hit for the first time.");
            return true;
        }

        /// <summary>You reform a little away from the hit: sideways where there is room, else upward.</summary>
        void Reform(Player dealer, Vector2 damage)
        {
            Vector2 c = transform.position;
            float spread = Mathf.Clamp(JdCfg.BmReform.Value, 0.5f, 6f);
            // The direction follows the hit's horizontal push; when there is none, it points away
            // from the dealer, and right when there is no dealer either.
            float sign = damage.x != 0f ? Mathf.Sign(damage.x)
                                        : (dealer != null ? Mathf.Sign(c.x - dealer.transform.position.x) : 1f);
            if (sign == 0f) sign = 1f;
            float pr = Players.Radius(player) * 0.9f;
            Vector2 target = c;
            foreach (float d in new[] { sign, -sign })
            {
                // Tries the hit direction first, then the opposite one. With spread 2, radius 1
                // (pr 0.9) and a cast result of 2.5, dist is 2.5 - 0.9 - 0.1 = 1.5, which passes
                // the 0.6 minimum if the spot is clear of terrain.
                float dist = Mathf.Clamp(Technique.CastTerrain(c, new Vector2(d, 0f), spread + pr, out _) - pr - 0.1f, 0f, spread);
                if (dist >= 0.6f && !Technique.OverlapsTerrain(c + new Vector2(d * dist, 0f), pr))
                {
                    target = c + new Vector2(d * dist, 0f);
                    break;
                }
            }
            // When neither side has 0.6 of room, the player rises by up to spread, measured the
            // same way; this can be zero, leaving the position unchanged.
            if (target == c)
                target = c + Vector2.up * Mathf.Min(spread, Mathf.Max(0f, Technique.CastTerrain(c, Vector2.up, spread + pr, out _) - pr - 0.1f));
            // Applied locally by a direct call, then sent to the other clients, so every client
            // runs the same move.
            JdBmReform(player.playerID, target.x, target.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(JdBigMouthEffect), nameof(JdBmReform), player.playerID, target.x, target.y);
        }

        [UnboundRPC]
        public static void JdBmReform(int playerID, float x, float y)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;
            Vector2 before = p.transform.position;
            Vector2 to = new Vector2(x, y);
            Warp.MoveTo(p, to);
            StandSpirit.Play(p, "reform", 0.5f, to - before);
            // The move and the spirit animation always happen; only the particles depend on the
            // body being visible.
            if (!BodyVisibility.Visible(p)) return;
            for (int k = 0; k < 10; k++)
            {
                // Each dot starts within 0.6 of the old spot, and its velocity (to - at) / 0.2
                // would carry it to the new spot in 0.2 seconds; every third dot is ember
                // coloured.
                Vector2 at = before + UnityEngine.Random.insideUnitCircle * 0.6f;
                Fx.Drift(Visuals.DotSprite, at, (to - at) / 0.2f,
                    UnityEngine.Random.Range(0.08f, 0.16f), JdColors.A(k % 3 == 0 ? JdColors.Ember : JdColors.Sand, 0.9f), 0.2f, 0f, 18);
            }
            Fx.Ring(to, 0.2f, Players.Radius(p) * 2f, JdColors.A(JdColors.Sand, 0.75f), 0.2f);
        }

        static void ScatterFx(Player p)
        {
            if (p == null || !BodyVisibility.Visible(p)) return;
            Vector2 c = p.transform.position;
            Fx.Sparks(c, Vector2.up, 360f, 18, 3f, 9f, JdColors.A(JdColors.Sand, 0.95f), 0.35f, 0.12f);
            Fx.Sparks(c, Vector2.up, 360f, 8, 2f, 6f, JdColors.A(JdColors.Ember, 0.9f), 0.3f, 0.1f);
            Fx.Ring(c, 0.3f, 2.2f, JdColors.A(JdColors.Sand, 0.7f), 0.22f);
            Sfx.Play("jd_sand", 0.85f, UnityEngine.Random.Range(0.95f, 1.05f));
        }

        void Update()
        {
            // The veil is drawn on every client, but only the owner makes the blend decisions
            // below.
            DrawVeil();
            if (!IsLocal || player == null) return;
            // Under a time stop the timer resets but an existing blend stays; only death or losing
            // Active ends it here.
            if (!Alive || !Active || TimeStop.IsFrozen(player))
            {
                still = 0f;
                if (blended && (!Alive || !Active)) Send(false);
                return;
            }
            float speed = JdNet.VelocityOf(player).magnitude;
            // Blending needs a speed of 0.6 or less, but a blended player stays blended up to 1.5,
            // so speeds between the two don't flip the state.
            if (blended) { if (speed > 1.5f) Send(false); return; }
            if (speed > 0.6f) { still = 0f; return; }
            still += Time.deltaTime;
            // The stillness needed is clamped to 0.1..3 seconds; with the default 0.5, the player
            // blends after half a second at speed 0.6 or less.
            if (still >= Mathf.Clamp(JdCfg.BmStill.Value, 0.1f, 3f)) Send(true);
        }

        void Send(bool on)
        {
            still = 0f;
            JdBmBlend(player.playerID, on);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(JdBigMouthEffect), nameof(JdBmBlend), player.playerID, on);
            if (on) JdLog.Once("bm_blend", "Big Mouth Strikes: blended into the surroundings for the first time.");
        }

        [UnboundRPC]
        public static void JdBmBlend(int playerID, bool on)
        {
            Player p = Players.ById(playerID);
            JdBigMouthEffect e = p != null ? p.GetComponent<JdBigMouthEffect>() : null;
            if (e == null) return;
            // Turning off is always accepted, but a dead player is never blended on.
            if (on && (p.data == null || p.data.dead)) return;
            e.SetBlend(on);
        }

        void SetBlend(bool on)
        {
            // The early return on an unchanged state stops one instance from being counted twice
            // in BlendedCount.
            if (on == blended) return;
            blended = on;
            BlendedCount = Mathf.Max(0, BlendedCount + (on ? 1 : -1));
            if (player != null && player.gameObject.activeInHierarchy && BodyVisibility.Visible(player))
                Fx.Sparks(player.transform.position, Vector2.up, 360f, 8, 1.5f, 4f, JdColors.A(JdColors.Sand, 0.8f), 0.3f, 0.08f);
        }

        /// <summary>The sand skin: a soft veil plus a slowly rocking sand grain sprite over the body.</summary>
        void DrawVeil()
        {
            // The sprites are hidden rather than destroyed, so they are made once and reused.
            if (!blended || player == null || !BodyVisibility.Visible(player))
            {
                if (veil != null) veil.enabled = false;
                if (grain != null) grain.enabled = false;
                return;
            }
            if (veil == null)
            {
                veil = Fx.MakeSprite("SV_JdSandVeil", Visuals.DotSprite, JdColors.A(JdColors.Sand, 0.6f), 30);
                grain = Fx.MakeSprite("SV_JdSandGrain", Fx.Sprite("jd_sand", 0.5f, 0.5f) ?? Visuals.GlowSprite,
                    Color.white, 31);
                BodyVisibility.SortWithBody(player, veil, false);
                BodyVisibility.SortWithBody(player, grain, false);
            }
            veil.enabled = grain.enabled = true;
            float r = Players.Radius(player);
            // The owner in an online game sees a fainter veil (alpha 0.45 and 0.5) than other
            // viewers (0.82 and 0.9).
            bool self = Players.IsLocal(data) && !Photon.Pun.PhotonNetwork.OfflineMode;
            Vector3 c = player.transform.position;
            var vt = veil.transform; var gt = grain.transform;
            {
                Vector3 p = new Vector3(c.x, c.y, 0f);
                vt.position = p;
                gt.position = p;
            }
            vt.localScale = Vector3.one * r * 2.15f;
            gt.localScale = Vector3.one * r * 2.3f;
            // The grain rocks up to 8 degrees either way, one full swing every 2π/0.7, about 9
            // seconds.
            gt.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(Cine.Now * 0.7f) * 8f);
            veil.color = JdColors.A(JdColors.Sand, self ? 0.45f : 0.82f);
            grain.color = new Color(1f, 1f, 1f, self ? 0.5f : 0.9f);
        }
    }
}
