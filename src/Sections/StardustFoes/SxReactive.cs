/*
 * Effect behaviours plus two block techniques that share one pattern: the local owner decides what
 * happens, runs the effect RPC on its own client, and, when Players.Networked, sends the same call
 * to every other client. For Hanged Man, AddGlint records timed glints; a block picks a leap
 * origin and schedules a strike, and the leap RPC makes each client drop that glint. After the
 * delay, Update resolves the strike locally and broadcasts the slash. For Justice, hits inside the
 * fog radius broadcast wounds that each client records by player id. A block pulls every wounded
 * enemy, and the controlling client of each target stores an aim offset in SxPuppet.
 */
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;

namespace StandverseCards.Sections.StardustFoes
{
    // --- The water: expanding rings quietly from the body; water hears everything --------------
    /// <summary>Expanding rings quietly from a body.</summary>
    public class SxRippleFx : MonoBehaviour
    {
        /// <summary>
        /// age counts up from spawn, and next is the age at which the next ring may appear, so
        /// rings come about every 0.08 s until age reaches life.
        /// </summary>
        private float life, age, next;

        /// <summary>
        /// Call right after adding the component: while life is still 0, the first Update destroys
        /// the object.
        /// </summary>
        internal void Init(float seconds)
        {
            life = seconds;
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= life) { Destroy(gameObject); return; }
            if (age < next) return;
            next = age + 0.08f;
            Vector2 at = transform.position;
            FxSprite r = Fx.Spawn(Fx.RingSprite, at, 0f, 0.4f, 3.2f, SxColors.A(SxColors.Water, 0.75f), 0.35f, 15);
            // Squashes the ring to 35% of its height so it reads as a flat ellipse rather than a
            // circle.
            if (r != null)
                r.transform.localScale = new Vector3(r.transform.localScale.x, r.transform.localScale.y * 0.35f, 1f);
            // Each ring also throws one spark within ±1 horizontally of the body, moving up at 1–3
            // units/s.
            Fx.Spark(at + new Vector2(UnityEngine.Random.Range(-1f, 1f), 0f), new Vector2(0f, UnityEngine.Random.Range(1f, 3f)), 0.1f,
                SxColors.A(new Color(0.8f, 0.92f, 1f), 0.7f), 0.25f, 16);
        }
    }

    /// <summary>The low ripple ring on the ground below a listening body.</summary>
    public class SxListenFx : MonoBehaviour
    {
        private Player owner;
        private float life, age, next;

        internal void Init(Player p, float seconds)
        {
            owner = p;
            life = seconds;
        }

        private void Update()
        {
            age += Time.deltaTime;
            // The effect ends at its lifetime or as soon as the owner is gone or dead, so it never
            // outlives the body it follows.
            if (age >= life || owner == null || owner.data == null || owner.data.dead) { Destroy(gameObject); return; }
            if (age < next) return;
            // One ring every 0.5 s, placed where SxAim.GroundBelow puts the owner's position (6 as
            // its distance argument) and flattened to 18% height.
            next = age + 0.5f;
            Vector2 ground = SxAim.GroundBelow(owner.transform.position, 6f);
            FxSprite r = Fx.Spawn(Fx.RingSprite, ground, 0f, 0.6f, 9f, SxColors.A(SxColors.Water, 0.45f), 0.6f, 14);
            if (r != null)
                r.transform.localScale = new Vector3(r.transform.localScale.x, r.transform.localScale.y * 0.18f, 1f);
        }
    }

    // --- Hanged Man: reflection glints; blocking leaps and slashes through one ----------------
    /// <summary>Quick claw swipe.</summary>
    public class SxClawFx : MonoBehaviour
    {
        private SpriteRenderer sr;
        private float age;
        /// <summary>
        /// The three phases run back to back for 0.52 s in total: grow 0.12 s, hold 0.15 s, shrink
        /// and fade 0.25 s.
        /// </summary>
        private const float Rise = 0.12f, Hold = 0.15f, Fall = 0.25f;

        /// <summary>
        /// Apply runs at once so the first rendered frame already has the starting scale, with grow
        /// 0 clamped to a 0.05 height factor.
        /// </summary>
        internal void Init(SpriteRenderer r)
        {
            sr = r;
            Apply();
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (sr == null || age >= Rise + Hold + Fall) { Destroy(gameObject); return; }
            Apply();
        }

        private void Apply()
        {
            // Worked values: at age 0.06 grow is 0.5, from 0.12 to 0.27 it is 1, and at 0.395 it
            // is back to 0.5.
            float grow = age < Rise ? age / Rise : age < Rise + Hold ? 1f : 1f - (age - Rise - Hold) / Fall;
            float fade = age < Rise + Hold ? 1f : 1f - (age - Rise - Hold) / Fall;
            // Width wobbles ±15% around 2.3 at a fast sine, while height follows grow.
            float shake = 1f + 0.15f * Mathf.Sin(age * 40f);
            sr.transform.localScale = new Vector3(2.3f * shake, 3f * Mathf.Max(0.05f, grow), 1f);
            // Alpha stays at 0.85 through rise and hold, then falls linearly with fade to 0.
            sr.color = new Color(1f, 1f, 1f, (age < Rise + Hold ? 1f : fade) * 0.85f);
        }
    }

    /// <summary>
    /// Hanged Man block technique: holds reflection glints for its owner and turns a block into a
    /// delayed leap-and-slash from one of them.
    /// </summary>
    public class SxHangedMan : BlockTechnique
    {
        /// <summary>
        /// Registry of live instances, so ResetAll can reach every one; entries are added in Awake
        /// and removed in OnDestroy.
        /// </summary>
        internal static readonly List<SxHangedMan> All = new List<SxHangedMan>();

        private readonly List<Glint> glints = new List<Glint>();
        /// <summary>
        /// Cine.Now time before which OnBlock does nothing; it is set only after a successful leap.
        /// </summary>
        private float readyAt;
        private float strikeAt;
        /// <summary>
        /// Pending strike: target, origin and the Cine.Now time it resolves, used only on the local
        /// owner.
        /// </summary>
        private Player strikeTarget;
        private Vector2 strikeFrom;
        /// <summary>
        /// Running time that drives each glint's pulse and spin.
        /// </summary>
        private float clock;

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
            SxLive.Add();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
            SxLive.Remove();
            // Glint sprites are separate objects, so they are destroyed here instead of outliving
            // the component.
            ClearGlints();
        }

        /// <summary>
        /// Clears glints, cooldown and any pending strike on every instance; destroyed entries
        /// compare equal to null and are skipped.
        /// </summary>
        internal static void ResetAll()
        {
            foreach (SxHangedMan h in All)
            {
                if (h == null)
                    continue;
                h.ClearGlints();
                h.readyAt = 0f;
                h.strikeTarget = null;
            }
        }

        private void ClearGlints()
        {
            for (int i = 0; i < glints.Count; i++)
                if (glints[i].Sr != null)
                    Destroy(glints[i].Sr.gameObject);
            glints.Clear();
        }

        /// <summary>Leaves a reflection glint where a shot hit.</summary>
        internal void AddGlint(Vector2 at, Vector2 normal)
        {
            if (!Alive) return;
            // Config values are clamped: glints last 0.5–10 s, and 1–6 may exist at once.
            float life = Mathf.Clamp(SxCfg.HmGlintSeconds.Value, 0.5f, 10f);
            int cap = Mathf.Clamp(SxCfg.HmMaxGlints.Value, 1, 6);
            // The oldest glint is evicted first; with a cap of 3 and three glints present,
            // glints[0] goes before the new one is added.
            while (glints.Count >= cap)
            {
                if (glints[0].Sr != null) Destroy(glints[0].Sr.gameObject);
                glints.RemoveAt(0);
            }
            // Nudges the glint 0.12 out along the hit normal, but only when the normal is longer
            // than about 0.1; otherwise it stays at the hit point.
            Vector2 where = at + (normal.sqrMagnitude > 0.01f ? normal.normalized * 0.12f : Vector2.zero);
            SpriteRenderer sr = SxSprites.Make("Glint", SxSprites.Glint, SxColors.A(SxColors.Mirror, 0.8f), 15);
            sr.transform.position = where;
            sr.transform.localScale = Vector3.one * 0.9f;
            glints.Add(new Glint { At = where, Until = Cine.Now + life, Sr = sr });
            Fx.Spark(where, normal * 2f, 0.1f, SxColors.A(SxColors.Mirror, 0.85f), 0.2f, 16);
            SxLog.Once("hm_glint", "Hanged Man: a shot left a reflection glint for the first time.");
        }

        /// <summary>
        /// Removes only the first glint within about 0.22 units (squared distance 0.05) of the
        /// point; nothing happens if none is that close.
        /// </summary>
        private void Consume(Vector2 at)
        {
            for (int i = 0; i < glints.Count; i++)
                if ((glints[i].At - at).sqrMagnitude <= 0.05f)
                {
                    if (glints[i].Sr != null) Destroy(glints[i].Sr.gameObject);
                    glints.RemoveAt(i);
                    return;
                }
        }

        /// <summary>Leap from the glint nearest a foe in range, or (if none) from your gun toward the nearest foe.</summary>
        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Cine.Now < readyAt) return;
            if (TimeStop.IsFrozen(player)) return;
            if (StandRules.Evolved(player, "Hanged Man")) return;

            float reach = Mathf.Clamp(SxCfg.HmReach.Value, 2f, 40f);
            Player target = null;
            Vector2 from = Vector2.zero;
            // Searches every enemy–glint pair and keeps the pair whose glint lies closest to an
            // enemy within reach; with reach 10 and glints 12 and 7 from a foe, the 7 wins.
            float best = float.MaxValue;
            foreach (Player e in SxAim.Enemies(player))
            {
                Vector2 p = e.transform.position;
                foreach (Glint g in glints)
                {
                    float d = Vector2.Distance(g.At, p);
                    if (d > reach || d >= best) continue;
                    best = d; target = e; from = g.At;
                }
            }
            // Fallback, only when the config allows it: leap from the gun's shoot point, or the
            // body if there is none, toward the nearest foe in reach.
            if (target == null && SxCfg.HmFromGun.Value)
            {
                Player aimed = SxAim.Nearest(player, transform.position, reach);
                Gun gun = Gun;
                if (aimed != null)
                {
                    target = aimed;
                    from = gun != null && gun.shootPosition != null ? (Vector2)gun.shootPosition.position : (Vector2)transform.position;
                }
            }
            if (target == null)
            {
                // On fizzle no cooldown is set, so the owner can block again right away.
                SxHmFizzleRpc(player.playerID);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(SxHangedMan), nameof(SxHmFizzleRpc), player.playerID);
                return;
            }

            // Cooldown is clamped to 1–7 s and the delay to 0.05–1 s.
            readyAt = Cine.Now + Mathf.Clamp(SxCfg.HmCooldown.Value, 1f, 7f);
            float delay = Mathf.Clamp(SxCfg.HmDelay.Value, 0.05f, 1f);
            strikeTarget = target;
            strikeFrom = from;
            // The strike resolves 0.06 s after the leap delay that is sent to every client's
            // teleport.
            strikeAt = Cine.Now + delay + 0.06f;

            SxHmLeapRpc(player.playerID, target.playerID, from.x, from.y, delay);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SxHangedMan), nameof(SxHmLeapRpc),
                    player.playerID, target.playerID, from.x, from.y, delay);
            SxLog.Once("hm_leap", "Hanged Man: first leap out of a reflection.");
        }

        private void Update()
        {
            clock += Time.deltaTime;

            // Walks backwards so RemoveAt does not skip the next glint.
            for (int i = glints.Count - 1; i >= 0; i--)
            {
                Glint g = glints[i];
                if (Cine.Now >= g.Until || g.Sr == null)
                {
                    if (g.Sr != null) Destroy(g.Sr.gameObject);
                    glints.RemoveAt(i);
                    continue;
                }
                // Fades over the last 0.6 s of life. With 0.3 s left, alpha is 0.5 × 0.8 × pulse,
                // and pulse ranges 0.5–1 with a per-index phase.
                float left = g.Until - Cine.Now;
                float pulse = 0.75f + 0.25f * Mathf.Sin(clock * 5f + i * 2.1f);
                g.Sr.color = SxColors.A(SxColors.Mirror, Mathf.Clamp01(left / 0.6f) * 0.8f * pulse);
                g.Sr.transform.localRotation = Quaternion.Euler(0f, 0f, clock * 40f + i * 30f);
            }

            // Only the local owner resolves the strike; other clients see it through the slash
            // RPC.
            if (strikeTarget == null || !IsLocal || Cine.Now < strikeAt) return;
            // During a time stop the strike time is pushed back by TimeStop.Shift of the frame
            // time, so the delay does not run out while frozen.
            if (TimeStop.IsFrozen(player)) { strikeAt += TimeStop.Shift(Time.deltaTime); return; }
            Player target = strikeTarget;
            // Cleared before the checks so one leap resolves at most once, even if the strike is
            // then dropped.
            strikeTarget = null;
            if (!SxNet.IsEnemy(player, target) || !Alive) return;

            Vector2 dir = (Vector2)target.transform.position - strikeFrom;
            // Whether the target was not blocking is taken before damage is applied; it chooses
            // the slash visuals and sound, while Damage is called either way.
            bool hit = !SxNet.Blocking(target);
            SxNet.Damage(target, player, dir, Mathf.Max(0f, SxCfg.HmDamage.Value) * SxNet.Scale(player));
            float knock = Mathf.Clamp(SxCfg.HmKnock.Value, 0f, 40f);
            // Knockback adds 3 upward: with knock 10 and direction (3,4), the launch is
            // (6,8)+(0,3) = (6,11).
            if (knock > 0f)
                SxNet.Launch(target, dir.normalized * knock + Vector2.up * 3f, 0.3f, false, false);
            SxHmSlashRpc(player.playerID, target.playerID, hit);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SxHangedMan), nameof(SxHmSlashRpc), player.playerID, target.playerID, hit);
            if (hit) SxLog.Once("hm_hit", "Hanged Man's slash landed for the first time.");
        }

        [UnboundRPC]
        public static void SxHmLeapRpc(int ownerID, int targetID, float x, float y, float delay)
        {
            Player owner = Players.ById(ownerID);
            Player target = Players.ById(targetID);
            SxHangedMan hangedMan = owner != null ? owner.GetComponent<SxHangedMan>() : null;
            if (owner == null)
                return;
            Vector2 back = new Vector2(x, y);
            // The delay is clamped again on the receiving side, so every client uses the same
            // 0.05–1 s range.
            float d = Mathf.Clamp(delay, 0.05f, 1f);
            SxFigureDriver.Teleport(owner, "lurk", d, back, true, "leap", 0.42f, target);
            Fx.Star(back, 1.6f, SxColors.A(SxColors.Mirror, 0.9f), d);
            Fx.Ring(back, 1.4f, 0.2f, SxColors.A(SxColors.Mirror, 0.7f), d);
            if (target != null)
                Fx.Beam(back, target.transform.position, 0.04f, SxColors.A(SxColors.Mirror, 0.35f), d);
            // Each client removes from its own copy the glint at the leap origin, which matches
            // when the origin was a glint.
            if (hangedMan != null)
                hangedMan.Consume(back);
            Sfx.Play("sx_glint", 0.8f, 1f, 0f);
        }

        [UnboundRPC]
        public static void SxHmSlashRpc(int ownerID, int targetID, bool landed)
        {
            Player target = Players.ById(targetID);
            if (target == null)
                return;
            Vector2 at = target.transform.position;
            SpriteRenderer sr = SxSprites.Make("HmSlash", SxSprites.Slash, SxColors.A(landed ? SxColors.Mirror : new Color(0.8f, 0.8f, 0.85f), 0.9f), 19);
            sr.transform.position = at + new Vector2(-1.2f, 0.9f);
            sr.transform.rotation = Quaternion.Euler(0f, 0f, -38f);
            // The sweep is 2.6 long and lasts 0.22 s.
            sr.gameObject.AddComponent<SxSlashFx>().Init(sr, 2.6f, 0.22f);
            if (landed)
            {
                Fx.Sparks(at, Vector2.up, 360f, 10, 3f, 9f, SxColors.A(SxColors.Wound, 0.85f), 0.3f, 0.12f);
                Fx.Shake(Vector2.right * 0.5f);
            }
            else
            {
                Fx.Sparks(at, Vector2.up, 180f, 8, 4f, 10f, SxColors.A(Color.white, 0.8f), 0.2f, 0.1f);
            }
            Sfx.Play(landed ? "sx_hmslash" : "sx_clang", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
        }

        [UnboundRPC]
        public static void SxHmFizzleRpc(int ownerID)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null)
                return;
            Fx.Ring(StandSpirit.PositionOf(owner), 0.3f, 1.4f, SxColors.A(SxColors.Mirror, 0.4f), 0.25f);
        }

        /// <summary>
        /// One glint: where it sits, its Cine.Now expiry time and its sprite.
        /// </summary>
        private sealed class Glint
        {
            public Vector2 At;
            public float Until;
            public SpriteRenderer Sr;
        }
    }

    /// <summary>The slash sweep: a short arc that thins as it sweeps past.</summary>
    public class SxSlashFx : MonoBehaviour
    {
        private SpriteRenderer sr;
        private float age, life, len;
        private Color c0;

        internal void Init(SpriteRenderer r, float length, float seconds)
        {
            sr = r;
            len = length;
            // At least 0.05 s, so Apply never divides by zero.
            life = Mathf.Max(0.05f, seconds);
            // The starting colour is kept so Apply can fade only its alpha.
            c0 = r.color;
            Apply();
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (sr == null || age >= life) { Destroy(gameObject); return; }
            Apply();
        }

        private void Apply()
        {
            float t = Mathf.Clamp01(age / life);
            float sweep = Mathf.Clamp01(t * 3f);   // the bright edge crosses in ~a third of the time
            // With len 2.6, width grows from 1.04 to 2.6 in the first third, and height shrinks
            // from 0.832 to 0.416 over the whole life.
            sr.transform.localScale = new Vector3(len * (0.4f + 0.6f * sweep), len * 0.32f * (1f - 0.5f * t), 1f);
            // Alpha falls with t²: at t = 0.5 it is still 75% of the start.
            sr.color = new Color(c0.r, c0.g, c0.b, c0.a * (1f - t * t));
        }
    }

    // --- Justice: hits inside the fog wound enemies; blocking yanks them like puppets ---------
    public class SxJustice : BlockTechnique
    {
        /// <summary>
        /// Registry of live instances used by ResetAll; it follows the same Awake/OnDestroy rule as
        /// Hanged Man.
        /// </summary>
        internal static readonly List<SxJustice> All = new List<SxJustice>();

        /// <summary>
        /// Player id → Cine.Now time the wound ends. Expired entries stay until they are
        /// overwritten or cleared and are simply ignored.
        /// </summary>
        private readonly Dictionary<int, float> wounds = new Dictionary<int, float>();
        private float readyAt;
        /// <summary>
        /// Counts down to the next fog puff.
        /// </summary>
        private float fogTimer;
        private float clock;

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
            SxLive.Add();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
            SxLive.Remove();
        }

        internal static void ResetAll()
        {
            foreach (SxJustice j in All)
            {
                if (j == null)
                    continue;
                j.wounds.Clear();
                j.readyAt = 0f;
            }
        }

        /// <summary>
        /// Fog radius from config, clamped to 1–20.
        /// </summary>
        internal static float FogRadius
        {
            get { return Mathf.Clamp(SxCfg.JuFog.Value, 1f, 20f); }
        }

        /// <summary>
        /// True only while the stored expiry is still ahead; unknown players and null give false.
        /// </summary>
        internal bool Wounded(Player t)
        {
            float until;
            return t != null && wounds.TryGetValue(t.playerID, out until) && Cine.Now < until;
        }

        /// <summary>Called when a hit from the owner's attack lands.</summary>
        internal void OnHit(Player owner, Player target)
        {
            if (TimeStop.IsFrozen(owner) || !Alive) return;
            // The target's body radius is added, so a body only partly in the fog counts: with fog
            // 5 and radius 0.5, a hit at distance 5.4 opens a wound.
            if (Vector2.Distance(owner.transform.position, target.transform.position) >
                FogRadius + Players.Radius(target))
                return;   // only blows inside the fog open it
            // Wound length is clamped to 0.5–8 s here and to 0.2–8 s again in the RPC.
            float seconds = Mathf.Clamp(SxCfg.JuWound.Value, 0.5f, 8f);
            SxJuWoundRpc(owner.playerID, target.playerID, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SxJustice), nameof(SxJuWoundRpc), owner.playerID, target.playerID, seconds);
            SxLog.Once("ju_wound", "Justice: a hit inside the fog opened a wound for the first time.");
        }

        /// <summary>Block: every wounded enemy is yanked toward the owner, aim thrown off a few seconds.</summary>
        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Cine.Now < readyAt) return;
            if (TimeStop.IsFrozen(player)) return;
            if (StandRules.Evolved(player, "Justice")) return;

            int pulled = 0;
            float speed = Mathf.Clamp(SxCfg.JuYankSpeed.Value, 1f, 40f);
            float seconds = Mathf.Clamp(SxCfg.JuYankSeconds.Value, 0.05f, 2f);
            float offDeg = Mathf.Clamp(SxCfg.JuAimOff.Value, 0f, 90f);
            float wait = Mathf.Clamp(SxCfg.JuPuppetSeconds.Value, 0.2f, 6f);
            // Each wounded enemy gets its own RPC, with the aim offset's sign chosen at random per
            // enemy. Wounds are not cleared by a pull.
            foreach (Player e in SxAim.Enemies(player))
            {
                if (!Wounded(e)) continue;
                float off = UnityEngine.Random.value < 0.5f ? -1f : 1f;
                SxJuPullRpc(player.playerID, e.playerID, speed, seconds, offDeg * off, wait);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(SxJustice), nameof(SxJuPullRpc),
                        player.playerID, e.playerID, speed, seconds, offDeg * off, wait);
                pulled++;
            }
            // Nothing pulled: show the mist and set no cooldown.
            if (pulled == 0)
            {
                SxJuMistRpc(player.playerID);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(SxJustice), nameof(SxJuMistRpc), player.playerID);
                return;
            }
            readyAt = Cine.Now + Mathf.Clamp(SxCfg.JuCooldown.Value, 1f, 7f);
            SxLog.Once("ju_pull", string.Format("Justice: first puppet pull ({0} foe(s)).", pulled));
        }

        private void Update()
        {
            // No fog while the owner is dead or its body is hidden.
            if (player == null || data == null || data.dead || !BodyVisibility.Visible(player))
                return;
            clock += Time.deltaTime;
            fogTimer -= Time.deltaTime;
            if (fogTimer > 0f)
                return;
            // One fog puff every 0.16 s.
            fogTimer = 0.16f;
            float rad = FogRadius;
            Vector2 c = player.transform.position;
            float ang = UnityEngine.Random.value * Mathf.PI * 2f;
            // The square root of a uniform value spreads puffs evenly over the area, between about
            // 0.39 and 1 times the radius.
            float rr = Mathf.Sqrt(UnityEngine.Random.Range(0.15f, 1f)) * rad;
            // The vertical offset is squashed to 0.75, so the fog forms a flattened ellipse.
            Vector2 at = c + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang) * 0.75f) * rr;
            Fx.Drift(SxSprites.Fog, at,
                new Vector2(Mathf.Sin(clock * 0.7f + ang) * 0.6f, 0.25f),
                UnityEngine.Random.Range(2.2f, 3.6f),
                SxColors.A(SxColors.Fog, UnityEngine.Random.Range(0.08f, 0.14f)), 1.6f,
                UnityEngine.Random.Range(-12f, 12f), 9);
            // wounded enemies leave a stain wherever they stand
            foreach (KeyValuePair<int, float> w in wounds)
            {
                if (Cine.Now >= w.Value) continue;
                Player e = Players.ById(w.Key);
                if (e == null || !BodyVisibility.Visible(e)) continue;
                // A stain spot falls within 70% of the wounded body's radius.
                Vector2 spot = (Vector2)e.transform.position + UnityEngine.Random.insideUnitCircle * Players.Radius(e) * 0.7f;
                Fx.Drift(SxSprites.Fog, spot, new Vector2(0f, 0.6f), 0.5f, SxColors.A(SxColors.Fog, 0.4f), 0.5f, 0f, 18);
                Fx.Spark(spot, Vector2.down * 1.5f, 0.07f, SxColors.A(SxColors.Wound, 0.8f), 0.3f, 18);
            }
        }

        [UnboundRPC]
        public static void SxJuWoundRpc(int ownerID, int targetID, float seconds)
        {
            Player owner = Players.ById(ownerID);
            Player target = Players.ById(targetID);
            SxJustice j = owner != null ? owner.GetComponent<SxJustice>() : null;
            if (j == null || target == null)
                return;
            j.wounds[targetID] = Cine.Now + Mathf.Clamp(seconds, 0.2f, 8f);
            Fx.Sparks(target.transform.position, Vector2.up, 360f, 6, 2f, 5f, SxColors.A(SxColors.Fog, 0.7f), 0.3f, 0.12f);
            Sfx.Play("sx_fog", 0.45f, UnityEngine.Random.Range(1.1f, 1.25f), 0f);
        }

        [UnboundRPC]
        public static void SxJuPullRpc(int ownerID, int targetID, float speed, float seconds, float aimOffset, float wait)
        {
            Player owner = Players.ById(ownerID);
            Player target = Players.ById(targetID);
            if (owner == null || target == null || target.data == null || target.data.dead)
                return;
            // Movement and aim offset are applied only on the client that controls the target;
            // strings, animation and sound play on all of them.
            if (Players.IsLocal(target.data))
            {
                SxMove.StartYank(target, owner, speed, seconds);
                SxPuppet.Set(target, aimOffset, wait);       // the target's aim is thrown off for a while
            }
            StandSpirit.Play(owner, "puppet", 0.7f, (Vector2)target.transform.position - (Vector2)owner.transform.position, target);
            // strings between owner and target, brief and wobbling
            GameObject go = new GameObject("SV_SxPuppetStrings");
            // Strings outlast the yank by 0.25 s, clamped to 0.2–2.5 s.
            go.AddComponent<SxStringsFx>().Init(owner, target, Mathf.Clamp(seconds + 0.25f, 0.2f, 2.5f));
            Sfx.Play("sx_puppet", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
        }

        [UnboundRPC]
        public static void SxJuMistRpc(int ownerID)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null)
                return;
            Fx.Ring(owner.transform.position, 1f, FogRadius, SxColors.A(SxColors.Fog, 0.18f), 0.5f);
            Sfx.Play("sx_fog", 0.4f, 0.9f, 0f);
        }
    }

    /// <summary>Per-target puppet aim offset state.</summary>
    internal static class SxPuppet
    {
        private sealed class Pull
        {
            public float Offset;
            public float Until;
        }

        /// <summary>
        /// One entry per player id; a new Set replaces any earlier offset and its expiry.
        /// </summary>
        private static readonly Dictionary<int, Pull> ByPlayer = new Dictionary<int, Pull>();

        internal static int Count { get { return ByPlayer.Count; } }

        internal static void Set(Player p, float offsetDeg, float seconds)
        {
            if (p == null)
                return;
            ByPlayer[p.playerID] = new Pull { Offset = offsetDeg, Until = Cine.Now + seconds };
        }

        /// <summary>
        /// Expires entries lazily: an entry past its end time is removed here and 0 is returned, as
        /// it is when there is no entry.
        /// </summary>
        internal static float Pending(Player p)
        {
            Pull pull;
            if (p == null || !ByPlayer.TryGetValue(p.playerID, out pull))
                return 0f;
            if (Cine.Now >= pull.Until)
            {
                ByPlayer.Remove(p.playerID);
                return 0f;
            }
            return pull.Offset;
        }

        /// <summary>
        /// Drops the entry before its expiry, so Pending returns 0 from then on.
        /// </summary>
        internal static void Spend(Player p)
        {
            if (p != null)
                ByPlayer.Remove(p.playerID);
        }

        internal static void ClearAll()
        {
            ByPlayer.Clear();
        }
    }

    /// <summary>
    /// The little taut strings between a puppeteer and its target. They clean themselves up
    /// if either avatar leaves.
    /// </summary>
    public class SxStringsFx : MonoBehaviour
    {
        private Player a, b;
        private float life, age;
        /// <summary>
        /// Three string sprites parented to this object, so destroying it removes them too.
        /// </summary>
        private readonly SpriteRenderer[] lines = new SpriteRenderer[3];

        internal void Init(Player from, Player to, float seconds)
        {
            a = from;
            b = to;
            life = seconds;
            for (int i = 0; i < lines.Length; i++)
                lines[i] = SxSprites.Make("PuppetString", Fx.BeamSprite, SxColors.A(SxColors.Fog, 0.5f), 17, transform);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Ends at its lifetime, or as soon as either player is gone or inactive.
            if (a == null || b == null || age >= life || !a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy)
            {
                Destroy(gameObject);
                return;
            }
            // Strings run from the owner's stand position to the target's body.
            Vector2 ah = StandSpirit.PositionOf(a);
            Vector2 bh = b.transform.position;
            // Fades over the last 0.2 s of life.
            float fade = Mathf.Clamp01((life - age) / 0.2f);
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i] == null) continue;
                // Strings sit at -0.25, 0 and +0.25 vertically with a ±0.1 wobble, and the offset
                // is halved at the owner end so they gather toward it.
                Vector2 off = new Vector2(0f, (i - 1) * 0.25f + 0.1f * Mathf.Sin(age * 18f + i * 2f));
                Fx.Stretch(lines[i], ah + off * 0.5f, bh + off, 0.07f);
                // Colour moves toward the wound colour by 0, 0.2 and 0.4 across the three strings.
                lines[i].color = SxColors.A(Color.Lerp(SxColors.Fog, SxColors.Wound, 0.2f * i), 0.55f * fade);
            }
        }
    }
}
