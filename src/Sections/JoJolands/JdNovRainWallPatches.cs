/*
 * Spawns short-lived combat effects and adjusts damage for several stand abilities. JdFakeWall
 * draws a lime segment between two points and erases enemy bullets whose next-frame path touches
 * it. JdNovRainEffect listens for blocks and for damage taken on the owner's client, then sends
 * Unbound RPCs so every client raises the same JdRainBarrier around the owner or spawns the same
 * JdRainCloud over the hitter. The cloud's drop ids and drop positions come from a shared id base
 * and a random seed. Each effect type keeps a static list of live instances so ClearAll, ClearFor
 * and RearmAll can reach them. The Harmony patches scale incoming damage, soften bullet hits,
 * pause homing and apply a dash by hooking existing game methods.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using Photon.Pun;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.JoJolands
{
    // ---------------- Fake wall ----------------

    public class JdFakeWall : MonoBehaviour
    {
        /// <summary>
        /// Live walls. Begin adds each wall and OnDestroy removes it, so ClearAll can find every
        /// wall without searching the scene.
        /// </summary>
        internal static readonly List<JdFakeWall> All = new List<JdFakeWall>();
        private Player owner;
        private Vector2 a, b;
        /// <summary>
        /// Absolute end time on the Cine.Now clock, not a duration.
        /// </summary>
        private float until;
        private float age;
        private SpriteRenderer panel;
        private SpriteRenderer rim;

        /// <summary>
        /// Must be called once, right after the component is added. Update reads owner, panel and
        /// rim, and the wall only enters All from here.
        /// </summary>
        internal void Begin(Player o, Vector2 from, Vector2 to, float seconds)
        {
            owner = o;
            a = from;
            b = to;
            until = Cine.Now + seconds;
            // Falls back to DotSprite when the named sprite lookup returns null.
            panel = Fx.MakeSprite("SV_JdWallPanel", Fx.Sprite("jd_wall", 0.5f, 0.5f) ?? Visuals.DotSprite,
                Color.white, 14, transform);
            rim = Fx.MakeSprite("SV_JdWallGlow", Visuals.GlowSprite, JdColors.A(JdColors.Lime, 0.2f), 12, transform);
            All.Add(this);
            Fx.Sparks((a + b) * 0.5f, Vector2.up, 360f, 14, 2f, 7f, JdColors.A(JdColors.Lime, 0.8f), 0.35f, 0.1f);
        }

        internal static void ClearAll()
        {
            // Loops over a copy, then clears the list at once. Destroy takes effect later in the
            // frame, so the OnDestroy calls that follow find nothing left to remove.
            foreach (JdFakeWall w in All.ToArray())
                if (w != null) Destroy(w.gameObject);
            All.Clear();
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            // The wall ends when its owner is missing or dead, or when its lifetime has run out. A
            // smaller spark burst at the midpoint marks its end.
            if (owner == null || owner.data == null || owner.data.dead || Cine.Now >= until)
            {
                Fx.Sparks((a + b) * 0.5f, Vector2.up, 360f, 10, 2f, 6f, JdColors.A(JdColors.Lime, 0.7f), 0.3f, 0.09f);
                Destroy(gameObject);
                return;
            }
            Vector2 mid = (a + b) * 0.5f;
            Vector2 dir = b - a;
            float len = dir.magnitude;
            // grow ramps from 0 to 1 over the first 0.12 s. At age 0.06 s it is 0.5, so the wall
            // shows half its length, centred on the midpoint.
            float grow = Mathf.Clamp01(age / 0.12f);
            // fade falls from 1 to 0 over the last 0.2 s. With 0.1 s left it is 0.5, so the panel
            // alpha is 0.46.
            float fade = Mathf.Clamp01((until - Cine.Now) / 0.2f);
            transform.position = new Vector3(mid.x, mid.y, 0f);
            // Turns the sprite's local up axis to lie along a→b. For a horizontal wall atan2 gives
            // 0°, so the rotation is −90° and local up points along +x.
            transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f);
            panel.transform.localScale = new Vector3(0.7f, len * grow, 1f);
            panel.color = new Color(1f, 1f, 1f, 0.92f * fade);
            rim.transform.localScale = new Vector3(1.6f, len * 1.2f * grow, 1f);
            // While the owner is frozen by time stop, the wall is still drawn but stops nothing.
            if (TimeStop.IsFrozen(owner)) return;

            int hits = 0;
            // The colliding segment grows out from the midpoint together with the visual, so a
            // wall that has just appeared only catches bullets near its centre.
            Vector2 fromEnd = Vector2.Lerp(mid, a, grow);
            Vector2 toEnd = Vector2.Lerp(mid, b, grow);
            foreach (Bullets.Entry bullet in Bullets.All())
            {
                if (bullet.Go == null || !Bullets.IsEnemyOf(bullet, owner)) continue;
                Vector2 p = bullet.Go.transform.position;
                Vector2 v = bullet.Move != null ? bullet.Move.velocity : Vector2.zero;
                // Sweeps the bullet to where it will be about 1.5 frames ahead, using a frame of
                // at least 0.016 s. A fast bullet that would jump past the thin wall between
                // frames is still caught. Example: speed 60 and dt 0.016 put q 1.44 units ahead.
                Vector2 q = p + v * Mathf.Max(dt, 0.016f) * 1.5f;
                // A bullet is erased when its swept path passes within 0.4 units of the wall, or
                // crosses it.
                if (SegmentDistance(p, q, fromEnd, toEnd) > 0.4f) continue;
                Bullets.Erase(bullet, JdColors.A(JdColors.Lime, 0.8f));
                hits++;
            }
            // Plays one sound per frame, however many bullets were erased.
            if (hits > 0)
            {
                Sfx.Play("jd_wall", 0.45f, 1.4f);
                JdLog.Once("mk_wall_stop", "THE MATTEKUDASAI: the fake wall stopped a bullet for the first time.");
            }
        }

        /// <summary>
        /// Gives the shortest distance between segments pq and ab. The result is 0 when they
        /// properly cross. Otherwise it is the smallest of the four endpoint-to-segment distances,
        /// which equals the true distance for segments that do not cross.
        /// </summary>
        internal static float SegmentDistance(Vector2 p, Vector2 q, Vector2 a, Vector2 b)
        {
            if (Cross(p, q, a, b)) return 0f;
            return Mathf.Min(Mathf.Min(Bullets.DistanceToSegment(p, a, b), Bullets.DistanceToSegment(q, a, b)),
                Mathf.Min(Bullets.DistanceToSegment(a, p, q), Bullets.DistanceToSegment(b, p, q)));
        }

        /// <summary>
        /// The segments properly cross when each one's endpoints lie strictly on opposite sides of
        /// the other's line. Touching or collinear cases give a zero product and return false,
        /// leaving them to the distance checks.
        /// </summary>
        private static bool Cross(Vector2 p, Vector2 q, Vector2 a, Vector2 b)
        {
            float o1 = Orient(a, b, p), o2 = Orient(a, b, q), o3 = Orient(p, q, a), o4 = Orient(p, q, b);
            return o1 * o2 < 0f && o3 * o4 < 0f;
        }

        /// <summary>
        /// Returns twice the signed area of triangle abc: positive when c is left of a→b, negative
        /// when right, zero when collinear. For a=(0,0), b=(1,0), c=(0,1) it returns 1.
        /// </summary>
        private static float Orient(Vector2 a, Vector2 b, Vector2 c)
        {
            return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        }
    }

    // ---------------- November Rain ----------------

    public class JdNovRainEffect : BlockTechnique
    {
        /// <summary>
        /// Live effects, kept so that RearmAll can reset every cooldown.
        /// </summary>
        private static readonly List<JdNovRainEffect> AllNr = new List<JdNovRainEffect>();
        /// <summary>
        /// readyAt gates the downpour and barrierReady gates the block barrier. Both are absolute
        /// Cine.Now times, and 0 means ready.
        /// </summary>
        private float readyAt;
        private float barrierReady;
        /// <summary>
        /// The stats object that OnDamaged is currently attached to. Tracking it keeps the handler
        /// attached at most once and detached from the same object it was attached to.
        /// </summary>
        private CharacterStatModifiers bound;

        protected override void Awake()
        {
            base.Awake();
            AllNr.Add(this);
        }

        protected override void Started()
        {
            Bind();
        }

        /// <summary>
        /// Does nothing while data.stats is unchanged. Otherwise it detaches from the old object
        /// before attaching to the new one, so subscriptions never double up.
        /// </summary>
        private void Bind()
        {
            CharacterStatModifiers now = data != null ? data.stats : null;
            if (now == bound) return;
            Unbind();
            bound = now;
            if (bound != null) bound.WasDealtDamageAction += OnDamaged;
        }

        private void Unbind()
        {
            if (bound != null) bound.WasDealtDamageAction -= OnDamaged;
            bound = null;
        }

        private void Update()
        {
            // Rechecks the binding every 60 frames, so a stats object replaced after Started is
            // picked up with some delay.
            if (Time.frameCount % 60 == 0) Bind();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Unbind();
            AllNr.Remove(this);
            // Also removes any rain clouds this player still owns.
            JdRainCloud.ClearFor(player);
        }

        private void OnDisable()
        {
            // Disabling clears the clouds too; the repeat call in OnDestroy then finds none.
            JdRainCloud.ClearFor(player);
        }

        /// <summary>
        /// Sets both cooldowns of every live effect to 0, so the next block or hit triggers at
        /// once.
        /// </summary>
        internal static void RearmAll()
        {
            foreach (JdNovRainEffect e in AllNr)
            {
                if (e == null) continue;
                e.readyAt = 0f;
                e.barrierReady = 0f;
            }
        }

        // Block -> rain barrier.
        protected override void OnBlock()
        {
            // Only the owner's client reacts. It then runs the barrier RPC locally and sends it to
            // the other clients.
            if (!IsLocal || !Alive || Cine.Now < barrierReady) return;
            if (StandRules.Evolved(player, "November Rain") || TimeStop.IsFrozen(player)) return;
            // The cooldown is clamped to 0.5–7 s, so a configured 10 gives 7.
            barrierReady = Cine.Now + Mathf.Clamp(JdCfg.NrBarrierCooldown.Value, 0.5f, 7f);
            float secs = Mathf.Clamp(JdCfg.NrBarrierSeconds.Value, 0.2f, 3f);
            // Applies the barrier locally first, then broadcasts to the others only in a networked
            // game.
            JdRainBarrier.JdBarrierRpc(player.playerID, secs);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(JdRainBarrier), "JdBarrierRpc", player.playerID, secs);
            JdLog.Once("nov_barrier", "November Rain: rain barrier raised for the first time.");
        }

        private void OnDamaged(Vector2 damage, bool selfDamage)
        {
            try
            {
                // Ignores self-damage and hits whose damage vector is shorter than 1.
                if (!IsLocal || selfDamage || damage.sqrMagnitude < 1f || !Alive || Cine.Now < readyAt) return;
                if (StandRules.Evolved(player, "November Rain") || TimeStop.IsFrozen(player)) return;
                Player hitter = data.lastSourceOfDamage;
                // When the recorded damage source is not an enemy, uses JdAim.Nearest within 30
                // units instead. If that finds nobody, nothing happens.
                if (!JdAim.IsEnemy(player, hitter)) hitter = JdAim.Nearest(player, transform.position, 30f);
                if (hitter == null) return;
                // The cooldown starts only once a target exists, and is never shorter than 0.5 s.
                readyAt = Cine.Now + Mathf.Max(0.5f, JdCfg.NrCooldown.Value);

                Vector2 point = hitter.transform.position;
                // The cloud sits 9 units above the hitter but stays 1 unit below the map top. With
                // the hitter at y 5 and a yMax of 12, this gives min(14, 11) = 11.
                float clouds = Mathf.Min(point.y + 9f, MapBounds.Get().yMax - 1f);
                int count = Mathf.Clamp(JdCfg.NrDrops.Value, 1, 16);
                // Reserves count consecutive ids. Each client's cloud numbers its drops from
                // baseId, so the orbs share ids across clients.
                int baseId = JdOrb.ReserveIds(count);
                // The seed feeds System.Random in the cloud, so every client draws the same drop x
                // offsets.
                int seed = UnityEngine.Random.Range(1, int.MaxValue);
                JdRainBegin(player.playerID, hitter.playerID, baseId, point.x, clouds, seed);
                if (Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(JdNovRainEffect), "JdRainBegin",
                        player.playerID, hitter.playerID, baseId, point.x, clouds, seed);
                }
                JdLog.Once("nov_rain", $"November Rain: downpour called over player {hitter.playerID} ({count} drops).");
            }
            catch (Exception ex)
            {
                JdLog.Warn("nov_rain", "November Rain failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on every client. When the target id is unknown, the spirit faces up and the cloud
        /// stays where it spawned.
        /// </summary>
        [UnboundRPC]
        public static void JdRainBegin(int ownerID, int targetID, int baseId, float x, float y, int seed)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead) return;
            Player target = Players.ById(targetID);
            StandSpirit.Play(owner, "downpour", 0.9f,
                target != null ? (Vector2)(target.transform.position - owner.transform.position) : Vector2.up, target);
            JdRainCloud.Spawn(owner, target, baseId, new Vector2(x, y), seed);
        }
    }

    // ---------------- Rain barrier ----------------

    public class JdRainBarrier : MonoBehaviour
    {
        /// <summary>
        /// Live barriers, for ClearAll.
        /// </summary>
        private static readonly List<JdRainBarrier> All = new List<JdRainBarrier>();
        /// <summary>
        /// Per foe, keyed by playerID: the Cine.Now time before which this barrier will not hit
        /// that foe again.
        /// </summary>
        private readonly Dictionary<int, float> nextDrop = new Dictionary<int, float>();
        private Player owner;
        private float until;
        private float age;
        private float streak;
        private SpriteRenderer veil;

        /// <summary>
        /// Keeps at most one barrier per player. A repeat call reuses the existing component, moves
        /// its end time and resets age so the grow animation replays.
        /// </summary>
        [UnboundRPC]
        public static void JdBarrierRpc(int ownerID, float seconds)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead) return;
            JdRainBarrier b = owner.GetComponent<JdRainBarrier>() ?? owner.gameObject.AddComponent<JdRainBarrier>();
            b.owner = owner;
            b.until = Cine.Now + seconds;
            b.age = 0f;
            StandSpirit.Play(owner, "barrier", seconds + 0.2f, default(Vector2), null);
            Sfx.Play("jd_rain", 0.9f, 0.8f);
        }

        /// <summary>
        /// Destroys only the barrier components, never the players' objects.
        /// </summary>
        internal static void ClearAll()
        {
            foreach (JdRainBarrier b in All.ToArray())
                if (b != null) Destroy(b);
            All.Clear();
        }

        private void Awake()
        {
            All.Add(this);
        }

        /// <summary>
        /// Deactivating the owner ends the barrier instead of pausing it.
        /// </summary>
        private void OnDisable()
        {
            Destroy(this);
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // The veil sprite is created without a parent, so it must be destroyed on its own.
            if (veil != null) Destroy(veil.gameObject);
        }

        /// <summary>
        /// The configured radius (clamped to 1–8) times the owner's scale (clamped to 0.8–1.5).
        /// Example: 3 × 1.2 = 3.6; a scale of 2 counts as 1.5, giving 4.5.
        /// </summary>
        private float Radius
        {
            get
            {
                return Mathf.Clamp(JdCfg.NrBarrierRadius.Value, 1f, 8f)
                    * Mathf.Clamp(JdAim.Scale(owner), 0.8f, 1.5f);
            }
        }

        private void Update()
        {
            if (owner == null || owner.data == null || owner.data.dead || Cine.Now >= until)
            {
                Destroy(this);
                return;
            }
            float dt = Time.deltaTime;
            age += dt;
            Vector2 c = owner.transform.position;
            float r = Radius;
            Draw(c, r, dt);
            // While frozen, the barrier is drawn but neither erases bullets nor hits anyone.
            if (TimeStop.IsFrozen(owner)) return;

            // Enemy bullets reaching the barrier are erased.
            int crushed = 0;
            foreach (Bullets.Entry bullet in Bullets.All())
            {
                if (bullet.Go == null || !Bullets.IsEnemyOf(bullet, owner)) continue;
                Vector2 p = bullet.Go.transform.position;
                Vector2 v = bullet.Move != null ? bullet.Move.velocity : Vector2.zero;
                Vector2 q = p + v * Mathf.Max(dt, 0.016f) * 1.5f;
                // A bullet is erased when its swept path for the next frame comes within r of the
                // owner's centre.
                if (Bullets.DistanceToSegment(c, p, q) > r) continue;
                Fx.Beam(p + Vector2.up * 1.2f, p, 0.12f, JdColors.A(JdColors.Rain, 0.7f), 0.12f);
                Bullets.Erase(bullet, JdColors.A(JdColors.Rain, 0.8f));
                crushed++;
            }
            if (crushed > 0) JdLog.Once("nov_barrier_crush", "November Rain: the rain barrier crushed an enemy bullet for the first time.");

            // Bullet erasing runs on every client, but only the owner's client issues damage and
            // knockback.
            if (!Players.IsLocal(owner.data)) return;
            float every = Mathf.Clamp(JdCfg.NrBarrierEvery.Value, 0.1f, 2f);
            foreach (Player foe in JdAim.Enemies(owner))
            {
                // Adds the foe's radius so that touching the edge counts. Comparing squared
                // lengths avoids a square root.
                float reach = r + Players.Radius(foe);
                if (((Vector2)foe.transform.position - c).sqrMagnitude > reach * reach) continue;
                float last;
                // A foe with no entry reads 0 and is hit at once.
                nextDrop.TryGetValue(foe.playerID, out last);
                if (Cine.Now < last) continue;
                // With every = 0.5, a foe that stays inside is pelted twice a second.
                nextDrop[foe.playerID] = Cine.Now + every;
                JdNet.Damage(owner, foe, Mathf.Max(0f, JdCfg.NrBarrierDamage.Value) * JdAim.DamageScale(owner), Vector2.down);
                // Blocking foes still take the damage but get no knockback.
                if (!JdAim.Blocking(foe))
                    JdNet.Knock(foe, Vector2.down * Mathf.Max(0f, JdCfg.NrKnock.Value) * 0.6f, false);
                JdLog.Once("nov_barrier_hit", "November Rain: a foe inside the rain barrier was pelted for the first time.");
            }
        }

        /// <summary>
        /// The veil is created lazily on the first draw and hidden while the owner's body is not
        /// visible.
        /// </summary>
        private void Draw(Vector2 c, float r, float dt)
        {
            bool visible = BodyVisibility.Visible(owner);
            if (veil == null) veil = Fx.MakeSprite("SV_JdBarrierVeil", Visuals.GlowSprite, JdColors.A(JdColors.Rain, 0.12f), 11, null);
            veil.enabled = visible;
            if (!visible) return;
            // The veil grows over 0.15 s and fades over the last 0.25 s.
            float grow = Mathf.Clamp01(age / 0.15f);
            float fade = Mathf.Clamp01((until - Cine.Now) / 0.25f);
            veil.transform.position = new Vector3(c.x, c.y, 0f);
            veil.transform.localScale = new Vector3(2.4f * r * grow, 2.2f * r * grow, 1f);
            veil.color = JdColors.A(JdColors.Rain, 0.14f * fade);
            streak -= dt;
            if (streak > 0f) return;
            // Emits two streaks about every 0.012 s. At lower frame rates this is limited to one
            // pair per frame.
            streak = 0.012f;
            for (int i = 0; i < 2; i++)
            {
                float x = UnityEngine.Random.Range(-1f, 1f) * r;
                // Picks x across the diameter. dy is the height of the circle's top edge at that
                // x, so the streak starts on the upper arc. For r=3 and x=1.8, dy is 2.4.
                float dy = Mathf.Sqrt(Mathf.Max(0f, r * r - x * x));
                Vector2 from = c + new Vector2(x, dy);
                // 2·dy is the chord length at that x, so streaks near the sides stop before
                // leaving the circle.
                Fx.Beam(from, from + Vector2.down * Mathf.Min(1.6f, 2f * dy), 0.06f, JdColors.A(JdColors.Rain, 0.55f * fade), 0.1f);
            }
        }
    }

    // ---------------- Falling raindrops ----------------

    public class JdRainCloud : MonoBehaviour
    {
        /// <summary>
        /// Live clouds, for ClearFor and ClearAll.
        /// </summary>
        private static readonly List<JdRainCloud> All = new List<JdRainCloud>();
        private Player owner, target;
        /// <summary>
        /// baseId is the first reserved orb id, dropped counts the drops released so far, and drops
        /// is the total.
        /// </summary>
        private int baseId, dropped, drops;
        private float age, secs, width;
        private float streakTimer;
        private Vector2 pos;
        private System.Random rng;
        private SpriteRenderer[] puffs;

        /// <summary>
        /// drops, secs and width are read from config on each client, not sent in the RPC.
        /// </summary>
        internal static void Spawn(Player owner, Player target, int baseId, Vector2 at, int seed)
        {
            GameObject go = new GameObject("SV_JdRainCloud");
            JdRainCloud c = go.AddComponent<JdRainCloud>();
            c.owner = owner;
            c.target = target;
            c.baseId = baseId;
            c.pos = at;
            c.rng = new System.Random(seed);
            c.drops = Mathf.Clamp(JdCfg.NrDrops.Value, 1, 16);
            c.secs = Mathf.Clamp(JdCfg.NrSeconds.Value, 0.3f, 3f);
            c.width = Mathf.Clamp(JdCfg.NrWidth.Value, 0.5f, 8f);
            c.puffs = new SpriteRenderer[5];
            for (int i = 0; i < c.puffs.Length; i++)
                c.puffs[i] = Fx.MakeSprite("SV_JdRainPuff", Visuals.GlowSprite, new Color(0.25f, 0.3f, 0.45f, 0f), 12, go.transform);
            All.Add(c);
            StandSpirit spirit = StandSpirit.Of(owner);
            if (spirit != null) spirit.Flash(1f);
            if (BodyVisibility.Visible(owner))
                Fx.Beam(StandSpirit.PositionOf(owner), at, 0.1f, JdColors.A(JdColors.Rain, 0.6f), 0.3f);
            Sfx.Play("jd_rain", 0.85f, UnityEngine.Random.Range(0.95f, 1.05f));
        }

        /// <summary>
        /// A null owner clears every cloud.
        /// </summary>
        internal static void ClearFor(Player owner)
        {
            foreach (JdRainCloud c in All.ToArray())
                if (c != null && (owner == null || c.owner == owner)) Destroy(c.gameObject);
        }

        internal static void ClearAll()
        {
            ClearFor(null);
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            // The cloud lives secs plus 0.6 s: drops fall during secs and the extra time lets the
            // cloud fade.
            if (owner == null || owner.data == null || owner.data.dead || age > secs + 0.6f)
            {
                Destroy(gameObject);
                return;
            }
            if (TimeStop.IsFrozen(owner)) return;

            // Follows a living target horizontally at up to 6 units per second; the height stays
            // fixed.
            if (target != null && target.data != null && !target.data.dead)
                pos.x = Mathf.MoveTowards(pos.x, target.transform.position.x, 6f * dt);
            transform.position = new Vector3(pos.x, pos.y, 0f);

            // Fades in over 0.15 s and out over the last 0.4 s. With secs 1.5 at age 1.9: (2.1 −
            // 1.9) / 0.4 = 0.5.
            float fade = Mathf.Clamp01(age / 0.15f) * Mathf.Clamp01((secs + 0.6f - age) / 0.4f);
            for (int i = 0; i < puffs.Length; i++)
            {
                // Spreads the five puffs evenly from −0.5 to 0.5 (−0.5, −0.25, 0, 0.25, 0.5), then
                // multiplies by width × 1.2.
                float u = (float)i / (puffs.Length - 1) - 0.5f;
                SpriteRenderer s = puffs[i];
                s.transform.localPosition = new Vector3(u * width * 1.2f, 0.25f * Mathf.Sin(age * 2f + i), 0f);
                float size = (2.2f + 0.6f * Mathf.Sin(i * 1.7f)) * (1f + 0.05f * Mathf.Sin(age * 3f + i));
                s.transform.localScale = new Vector3(size * 1.3f, size, 1f);
                s.color = new Color(0.22f, 0.27f, 0.42f, 0.75f * fade);
            }

            // Drop k is due at age k·secs/drops; with 8 drops over 2 s, one falls every 0.25 s.
            // The while loop releases several drops in one long frame, so none are lost.
            while (dropped < drops && age >= dropped * secs / drops)
            {
                float x = ((float)rng.NextDouble() - 0.5f) * width;
                // Each drop takes id baseId + dropped, starts 0.4 below the cloud and falls at 14
                // units per second.
                JdOrb.Create(owner, baseId + dropped, pos + new Vector2(x, -0.4f), new Vector2(0f, -14f), null);
                dropped++;
            }
            streakTimer -= dt;
            // Streaks stop once secs has passed, while the cloud itself is still fading.
            if (streakTimer > 0f || age > secs) return;
            streakTimer = 0.03f;
            Vector2 origin = pos + new Vector2(UnityEngine.Random.Range(-0.6f, 0.6f) * width, -0.3f);
            Fx.Beam(origin, origin + Vector2.down * 1.4f, 0.05f, JdColors.A(JdColors.Rain, 0.45f), 0.12f);
        }
    }

    // ---------------- Damage scaling ----------------

    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class JdDamagePatch
    {
        /// <summary>
        /// Low priority makes this prefix run after higher-priority prefixes, so it scales damage
        /// they may already have changed. __runOriginal reports whether one of them cancelled the
        /// call.
        /// </summary>
        [HarmonyPriority(HarmonyLib.Priority.Low)]
        private static void Prefix(CharacterData ___data, ref Vector2 damage, Player damagingPlayer,
            bool ignoreBlock, bool __runOriginal)
        {
            if (!__runOriginal) return;
            // Exits early when neither effect exists anywhere.
            if (JdSmoothOpsEffect.All.Count == 0 && JdBigMouthEffect.All.Count == 0) return;
            try
            {
                if (___data == null || ___data.player == null || damage == Vector2.zero || ___data.dead) return;
                // Blocked damage is left alone.
                if (___data.block != null && ___data.block.IsBlocking() && !ignoreBlock) return;
                Player target = ___data.player;
                // Self-inflicted hits are left unchanged.
                if (damagingPlayer == target) return;

                JdSmoothOpsEffect so = JdSmoothOpsEffect.All.Count > 0 ? target.GetComponent<JdSmoothOpsEffect>() : null;
                if (so != null && so.Active)
                {
                    // The share moved is capped at 0.9, so at least 10% of the hit remains. A
                    // setting of 0.3 leaves 70%.
                    damage *= 1f - Mathf.Clamp(JdCfg.SoMoved.Value, 0f, 0.9f);
                    JdSmoothOpsEffect.CrackFx(target);
                    JdLog.Once("so_moved", "Smooth Operators: moved part of a hit into the floor for the first time.");
                }
                JdBigMouthEffect bm = JdBigMouthEffect.All.Count > 0 ? target.GetComponent<JdBigMouthEffect>() : null;
                // The reductions stack in order. TryScatter receives damage already cut by Smooth
                // Operators. Example: 100 → 70 → 35 with BmKept at 0.5.
                if (bm != null && bm.TryScatter(damage, damagingPlayer))
                    damage *= Mathf.Clamp01(JdCfg.BmKept.Value);
            }
            catch (Exception ex)
            {
                JdLog.Warn("damage", "Damage scaling failed: " + ex.Message);
            }
        }
    }

    // Dense bodies take less from bullets.
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class JdHustleHitPatch
    {
        /// <summary>
        /// __state carries the applied scale to Postfix; 1 means nothing was changed.
        /// </summary>
        private static void Prefix(ProjectileHit __instance, int viewID, bool wasBlocked, out float __state)
        {
            __state = 1f;
            // Blocked hits and a viewID of −1 are skipped.
            if (JdHustleEffect.All.Count == 0 || __instance == null || wasBlocked || viewID == -1) return;
            try
            {
                PhotonView view = PhotonView.Find(viewID);
                Player hit = view != null ? view.GetComponent<Player>() : null;
                if (hit == null || hit == __instance.ownPlayer) return;
                JdHustleEffect h = hit.GetComponent<JdHustleEffect>();
                if (h == null || !h.Active) return;
                float scale = Mathf.Clamp(JdCfg.HuTaken.Value, 0.1f, 1f);
                // A scale of about 1 would change nothing, so the multiplier is left untouched.
                if (scale >= 0.999f) return;
                // The multiplier is reduced only while RPCA_DoHit runs. Postfix divides it back,
                // so the projectile's later hits are unaffected. At 0.5: 1.0 → 0.5 → 1.0.
                __instance.dealDamageMultiplierr *= scale;
                __state = scale;
                JdLog.Once("hu_soak", "The Hustle: dense muscles soaked a bullet for the first time.");
            }
            catch (Exception ex)
            {
                JdLog.Warn("hu_soak", "The Hustle soak: " + ex.Message);
            }
        }

        private static void Postfix(ProjectileHit __instance, float __state)
        {
            // The bounds match Prefix: only a scale that was actually applied is undone, and a
            // zero scale is never divided by.
            if (__instance != null && __state < 0.999f && __state > 0f)
                __instance.dealDamageMultiplierr /= __state;
        }
    }

    // Blended users give homing bullets nothing to track: homing aimed
    // at them is skipped.
    [HarmonyPatch(typeof(Homing), "Update")]
    internal static class JdHomingPatch
    {
        /// <summary>
        /// Returning false skips Homing.Update for this frame; returning true lets it run.
        /// </summary>
        private static bool Prefix(Homing __instance)
        {
            if (JdBigMouthEffect.BlendedCount == 0 || __instance == null) return true;
            try
            {
                PlayerManager pm = PlayerManager.instance;
                if (pm == null) return true;
                // Checks only the player closest to the bullet. If that player is blended, homing
                // pauses for the frame.
                Player closest = pm.GetClosestPlayer(__instance.transform.position, true);
                JdBigMouthEffect bm = closest != null ? closest.GetComponent<JdBigMouthEffect>() : null;
                if (bm == null || !bm.Blended) return true;
                JdLog.Once("bm_homing", "Big Mouth Strikes: a homing bullet lost track of a blended user for the first time.");
                return false; // skip homing this frame
            }
            catch (Exception ex)
            {
                JdLog.Warn("bm_homing", "Homing check: " + ex.Message);
                // On any error, homing runs as normal.
                return true;
            }
        }
    }

    // Wire yank dash for the local player.
    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class JdDashPatch
    {
        /// <summary>
        /// Taking the private velocity field by ref lets Dash change it before FixedUpdate uses it.
        /// </summary>
        private static void Prefix(CharacterData ___data, ref Vector2 ___velocity)
        {
            // Exits early while no dash is in progress anywhere.
            if (JdMattekudasaiEffect.Dashing == 0) return;
            try
            {
                // Only the local player's velocity is changed, and never while time stop freezes
                // them.
                if (___data == null || ___data.player == null || !Players.IsLocal(___data)) return;
                if (TimeStop.IsFrozen(___data.player)) return;
                JdMattekudasaiEffect mk = ___data.player.GetComponent<JdMattekudasaiEffect>();
                if (mk != null) mk.Dash(ref ___velocity);
            }
            catch (Exception ex)
            {
                JdLog.Warn("mk_dash", "Wire yank: " + ex.Message);
            }
        }
    }
}
