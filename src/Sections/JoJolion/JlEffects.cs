/*
 * Runs two stand techniques and the world marks that show one of them. On the owning client,
 * JlVitaminEffect samples where the body touches ground or wall and leaves spaced, capped prints
 * that expire. Foes standing on a print get the Soft status, and Block consumes the print closest
 * to the nearest foe to soften that foe. Every print, removal and soften effect is run locally and
 * also sent by static RPC, so each client draws them through JlPrintMark. JlWonderEffect tracks
 * how fast each enemy closes in inside its aura and fills a per-foe meter; hits also add to it. A
 * full meter or a bullet hit calls TryCalamity, which damages, launches and broadcasts the effect,
 * and both techniques register with JlReset so ResetPoint clears their per-round state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;

namespace StandverseCards.Sections.JoJolion
{
    /// <summary>Vitamin C: leaves prints where the body touches ground or wall, softening foes who step on them; Block smears the closest print onto a foe.</summary>
    public class JlVitaminEffect : global::StandverseCards.Core.BlockTechnique, IJlReset
    {
        /// <summary>
        /// Live prints of the local owner, oldest first: index 0 is the one evicted when the cap is
        /// reached.
        /// </summary>
        private readonly List<Print> prints = new List<Print>();
        /// <summary>
        /// Per foe playerID, the Cine.Now time before which stepping on a print cannot soften that
        /// foe again.
        /// </summary>
        private readonly Dictionary<int, float> nextSoft = new Dictionary<int, float>();
        /// <summary>
        /// Print id counter, paired with the owner's playerID so each client can find the matching
        /// mark; it wraps to 0 past 900000.
        /// </summary>
        private int nextId;
        /// <summary>
        /// readyAt ends the Block cooldown; nextCheck is the next time contact is sampled for a
        /// print.
        /// </summary>
        private float readyAt, nextCheck;

        protected override void Awake()
        {
            base.Awake();
            // Registration lets JlReset reach ResetPoint; OnDestroy takes it back out.
            JlReset.All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            JlReset.All.Remove(this);
        }

        public void ResetPoint(bool battleStart)
        {
            // Only local bookkeeping is cleared and no removal RPC is sent. The Block cooldown
            // survives a point reset and is zeroed only at battle start.
            prints.Clear();
            nextSoft.Clear();
            if (battleStart)
            {
                readyAt = 0f;
            }
        }

        private bool Acting
        {
            // Gates leaving prints, softening and Block. Expiry in Update does not depend on it.
            get { return IsLocal && Alive && !global::StandverseCards.Core.StandRules.Evolved(player, "Vitamin C") && !TimeStop.IsFrozen(player); }
        }

        private void Update()
        {
            try
            {
                if (!IsLocal)
                {
                    return;
                }

                // Walks backwards so RemoveAt does not skip entries. Runs before the Acting check,
                // so prints still time out while the owner is frozen or dead. Expiry sends
                // nothing, because each mark times itself out with the same seconds.
                for (int i = prints.Count - 1; i >= 0; i--)
                {
                    if (Cine.Now >= prints[i].Until)
                    {
                        prints.RemoveAt(i);
                    }
                }

                if (!Acting)
                {
                    return;
                }

                if (Cine.Now >= nextCheck)
                {
                    // Sampling every 0.08 seconds limits contact tests; LeavePrint still applies
                    // spacing and cap.
                    nextCheck = Cine.Now + 0.08f;
                    LeavePrint();
                }

                // Runs every frame; SoftenFoe throttles each foe to once per 0.4 seconds.
                Soften();
            }
            catch (Exception ex)
            {
                JlLog.Warn("vc_tick", "Vitamin C: " + ex.Message);
            }
        }

        private bool Touching(out Vector2 at, out Vector2 normal)
        {
            // Ground contact wins over a wall grab. The point sits 0.92 of the body radius toward
            // the surface, so a grounded player of radius 1 at (0,0) gives at (0,-0.92) with
            // normal up.
            float r = Players.Radius(player);
            Vector2 pos = transform.position;
            if (data.isGrounded)
            {
                normal = Vector2.up;
                at = pos + Vector2.down * r * 0.92f;
                return true;
            }
            // A near-zero wall normal is rejected before normalizing, so no contact is reported.
            if (data.isWallGrab && data.wallNormal.sqrMagnitude > 0.01f)
            {
                normal = data.wallNormal.normalized;
                at = pos - normal * r * 0.92f;
                return true;
            }
            at = normal = Vector2.zero;
            return false;
        }

        private void LeavePrint()
        {
            Vector2 at, normal;
            if (!Touching(out at, out normal))
            {
                return;
            }
            // Spacing is clamped to 0.4 to 8. With spacing 2, an existing print 1.5 away (1.5² =
            // 2.25 < 4) blocks the new one.
            float spacing = Mathf.Clamp(JlCfg.VcSpacing.Value, 0.4f, 8f);
            foreach (Print p in prints)
            {
                if ((p.At - at).sqrMagnitude < spacing * spacing)
                {
                    return;
                }
            }
            // The cap is clamped to 1 to 8. Oldest prints are evicted, with a removal RPC marked
            // not used, until one slot is free, so the count never exceeds the cap after the add.
            int cap = Mathf.Clamp(JlCfg.VcMaxPrints.Value, 1, 8);
            while (prints.Count >= cap)
            {
                SendGone(prints[0].Id, false);
                prints.RemoveAt(0);
            }
            if (nextId > 900000)
            {
                nextId = 0;
            }
            // Lifetime is clamped to 0.5 to 15 seconds and measured on Cine.Now. The same seconds
            // go to every client's mark.
            float life = Mathf.Clamp(JlCfg.VcPrintSeconds.Value, 0.5f, 15f);
            Print p2 = new Print { Id = ++nextId, At = at, Until = Cine.Now + life };
            prints.Add(p2);
            // The owner calls the RPC body directly so it draws its own mark too; RPC_Others
            // covers the rest.
            JlVcPrint(player.playerID, p2.Id, at.x, at.y, normal.x, normal.y, life);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(JlVitaminEffect), nameof(JlVcPrint), new object[] { player.playerID, p2.Id, at.x, at.y, normal.x, normal.y, life });
            }
            JlLog.Once("vc_print", "Vitamin C: left a print for the first time.");
        }

        private void Soften()
        {
            if (prints.Count == 0)
            {
                return;
            }
            foreach (Player t in JlAim.Enemies(player))
            {
                // A foe touches a print within its own radius plus 0.45. The break means at most
                // one print softens a given foe per frame.
                float r = Players.Radius(t) + 0.45f;
                foreach (Print p in prints)
                {
                    if (((Vector2)t.transform.position - p.At).sqrMagnitude <= r * r)
                    {
                        SoftenFoe(t, p.At, false);
                        break;
                    }
                }
            }
        }

        private void SoftenFoe(Player t, Vector2 from, bool smear)
        {
            float next;
            // A smear skips the throttle, but both paths push nextSoft 0.4 seconds ahead.
            if (!smear && nextSoft.TryGetValue(t.playerID, out next) && Cine.Now < next)
            {
                return;
            }
            nextSoft[t.playerID] = Cine.Now + 0.4f;
            // Soft lasts the configured seconds clamped to 0.2 to 4.
            JlStatus.Send(t, JlStatus.Kind.Soft, Mathf.Clamp(JlCfg.VcSoftSeconds.Value, 0.2f, 4f), 0);
            JlVcSoftFx(player.playerID, t.playerID, from.x, from.y, smear);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(JlVitaminEffect), nameof(JlVcSoftFx), new object[] { player.playerID, t.playerID, from.x, from.y, smear });
            }
            JlLog.Once(smear ? "vc_smear" : "vc_soft", smear ? "Vitamin C: smeared a print onto a foe for the first time." : "Vitamin C: a foe stepped on a print for the first time.");
        }

        /// <summary>
        /// Mirrors mark removal locally and on other clients.
        /// </summary>
        private void SendGone(int id, bool used)
        {
            JlVcGone(player.playerID, id, used);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(JlVitaminEffect), nameof(JlVcGone), new object[] { player.playerID, id, used });
            }
        }

        protected override void OnBlock()
        {
            // Block does nothing while not acting or on cooldown.
            if (!Acting || Cine.Now < readyAt)
            {
                return;
            }
            // The cooldown is spent only when a foe is found within the smear range, which is
            // clamped to 1 to 20.
            Player foe = JlAim.Nearest(player, transform.position, Mathf.Clamp(JlCfg.VcSmearRange.Value, 1f, 20f), true);
            if (foe == null)
            {
                return;
            }
            // Cooldown is clamped to 0.5 to 7 seconds.
            readyAt = Cine.Now + Mathf.Clamp(JlCfg.VcCooldown.Value, 0.5f, 7f);
            // The smear starts in front of the stand spirit unless a print exists. Then the print
            // nearest the foe by squared distance is the origin and is consumed. With no prints
            // the foe is still softened.
            Vector2 from = StandSpirit.FrontOf(player);
            Print closest = null;
            float best = float.MaxValue;
            foreach (Print p in prints)
            {
                float d = ((Vector2)foe.transform.position - p.At).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    closest = p;
                }
            }
            if (closest != null)
            {
                from = closest.At;
                SendGone(closest.Id, true);
                prints.Remove(closest);
            }
            SoftenFoe(foe, from, true);
        }

        [UnboundRPC]
        public static void JlVcPrint(int ownerID, int id, float x, float y, float nx, float ny, float seconds)
        {
            // Prints from an unknown owner are not drawn; removal needs no such check because it
            // only matches existing marks.
            if (Players.ById(ownerID) == null) { return; }
            JlPrintMark.Show(ownerID, id, new Vector2(x, y), new Vector2(nx, ny), seconds);
        }

        [UnboundRPC]
        public static void JlVcGone(int ownerID, int id, bool used)
        {
            JlPrintMark.Remove(ownerID, id);
        }

        [UnboundRPC]
        public static void JlVcSoftFx(int ownerID, int targetID, float fx, float fy, bool smear)
        {
            Player caster = Players.ById(ownerID);
            Player t = Players.ById(targetID);
            if (t == null)
            {
                return;
            }
            // The target position is read on each client. The smear trail's velocity is the gap
            // divided by 0.18.
            Vector2 tp = t.transform.position;
            if (smear)
            {
                if (caster != null)
                {
                    StandSpirit.Play(caster, "smear", 0.55f, tp - (Vector2)caster.transform.position, t);
                }
                Sprite s = Fx.Sprite("jl_print", 0.5f, 0.5f) ?? Visuals.DotSprite;
                Vector2 from = new Vector2(fx, fy);
                Fx.Drift(s, from, (tp - from) / 0.18f, 0.7f, JlColors.A(Color.white, 0.9f), 0.18f, 0f, 31);
                Fx.Beam(from, tp, 0.08f, JlColors.A(JlColors.Melt, 0.45f), 0.2f);
            }
            // A hidden target gets no ring or sound, but the smear trail above is still drawn.
            if (!BodyVisibility.Visible(t))
            {
                return;
            }
            Fx.Ring(tp, 0.3f, Players.Radius(t) * 2.4f, JlColors.A(JlColors.Melt, 0.75f), 0.25f);
            Sfx.Play("jl_melt", smear ? 0.8f : 0.45f, UnityEngine.Random.Range(0.9f, 1.05f));
        }

        /// <summary>
        /// A reference type, so prints.Remove(closest) removes that exact entry.
        /// </summary>
        private sealed class Print
        {
            public int Id;
            public Vector2 At;
            public float Until;
        }
    }

    /// <summary>A print drawn where it was left, until it expires or its owner dies.</summary>
    public class JlPrintMark : MonoBehaviour
    {
        /// <summary>
        /// Every live mark of every owner, searched by owner and print id; OnDestroy drops entries.
        /// </summary>
        private static readonly List<JlPrintMark> All = new List<JlPrintMark>();
        private int ownerId, id;
        private float until, age;
        private SpriteRenderer mark;

        /// <summary>
        /// Builds one mark object with its sprite as a child.
        /// </summary>
        internal static void Show(int ownerId, int id, Vector2 at, Vector2 normal, float seconds)
        {
            GameObject go = new GameObject("SV_JlPrint");
            JlPrintMark m = go.AddComponent<JlPrintMark>();
            m.ownerId = ownerId;
            m.id = id;
            m.until = Cine.Now + seconds;
            m.mark = Fx.MakeSprite("SV_JlPrintSprite", Fx.Sprite("jl_print", 0.5f, 0.5f) ?? Visuals.DotSprite, Color.white, 13, go.transform);
            go.transform.position = new Vector3(at.x, at.y, 0f);
            // Rotation is the normal's angle minus 90 degrees plus up to 14 degrees of jitter. A
            // ground normal (0,1) gives about 0 degrees and a wall normal (1,0) gives about -90.
            go.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg - 90f + UnityEngine.Random.Range(-14f, 14f));
            All.Add(m);
        }

        /// <summary>
        /// Iterates a copy so list changes from OnDestroy cannot disturb the loop.
        /// </summary>
        internal static void Remove(int ownerId, int id)
        {
            foreach (JlPrintMark m in All.ToArray())
            {
                if (m != null && m.ownerId == ownerId && m.id == id)
                {
                    Destroy(m.gameObject);
                }
            }
        }

        internal static void ClearAll()
        {
            foreach (JlPrintMark m in All.ToArray())
            {
                if (m != null)
                {
                    Destroy(m.gameObject);
                }
            }
            // Empties the registry at once instead of waiting for each OnDestroy.
            All.Clear();
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        private void Update()
        {
            // age drives the fade-in and left drives the fade-out.
            age += Time.deltaTime;
            Player owner = Players.ById(ownerId);
            float left = until - Cine.Now;
            // A mark also disappears as soon as its owner is gone or dead, before its time runs
            // out.
            if (left <= 0f || owner == null || owner.data == null || owner.data.dead)
            {
                Destroy(gameObject);
                return;
            }
            // Ramps in over 0.15 seconds and out over the last 0.6. At age 0.075 with 3 seconds
            // left, fade is 0.5 × 1 = 0.5.
            float fade = Mathf.Clamp01(age / 0.15f) * Mathf.Clamp01(left / 0.6f);
            // Owner scale is clamped to 0.8 to 1.6, so the sprite's local scale runs from 0.64 to
            // 1.28.
            float size = Mathf.Clamp(JlAim.Scale(owner), 0.8f, 1.6f);
            mark.transform.localScale = new Vector3(0.8f * size, 0.8f * size, 1f);
            // The pulse factor swings between 0.6 and 1.0, so at full fade alpha runs from 0.51 to
            // 0.85.
            mark.color = new Color(1f, 1f, 1f, 0.85f * fade * (0.8f + 0.2f * Mathf.Sin(age * 3f)));
        }
    }

    /// <summary>Wonder of U: a foe who keeps pursuing inside the aura meets a calamity.</summary>
    public class JlWonderEffect : global::StandverseCards.Core.Technique, IJlReset
    {
        /// <summary>
        /// Seconds of pursuit per foe, filled by Watch and by hits and reset by a calamity.
        /// </summary>
        private readonly Dictionary<int, float> meter = new Dictionary<int, float>();
        /// <summary>
        /// Distance to each foe in the previous frame; approach holds the smoothed closing speed,
        /// positive when nearing.
        /// </summary>
        private readonly Dictionary<int, float> lastDist = new Dictionary<int, float>();
        private readonly Dictionary<int, float> approach = new Dictionary<int, float>();
        /// <summary>
        /// Cine.Now until which each foe cannot be struck again.
        /// </summary>
        private readonly Dictionary<int, float> cooldown = new Dictionary<int, float>();
        private SpriteRenderer ring, haze;
        /// <summary>
        /// The stats object whose damage event is currently subscribed.
        /// </summary>
        private CharacterStatModifiers bound;
        /// <summary>
        /// Throttle for the immune display, shared by all foes.
        /// </summary>
        private float immuneFx;

        protected override void Awake()
        {
            base.Awake();
            JlReset.All.Add(this);
        }

        private void Start()
        {
            Bind();
        }

        /// <summary>
        /// Rebinds only when data.stats changes. It unsubscribes the old stats first, so the
        /// handler is never attached twice.
        /// </summary>
        private void Bind()
        {
            CharacterStatModifiers now = data != null ? data.stats : null;
            if (now == bound)
            {
                return;
            }
            if (bound != null)
            {
                bound.WasDealtDamageAction -= OnDamaged;
            }
            bound = now;
            if (bound != null)
            {
                bound.WasDealtDamageAction += OnDamaged;
            }
        }

        /// <summary>A hit from someone already inside the aura counts as pursuit.</summary>
        private void OnDamaged(Vector2 damage, bool selfDamage)
        {
            try
            {
                // Ignores self damage and hits with a damage vector shorter than 1.
                if (!IsLocal || !Alive || selfDamage || damage.sqrMagnitude < 1f || TimeStop.IsFrozen(player))
                {
                    return;
                }
                // The attacker comes from data.lastSourceOfDamage and must be an enemy without Go
                // Beyond.
                Player src = data.lastSourceOfDamage;
                if (!JlAim.IsEnemy(player, src) || GoBeyondImmune(src))
                {
                    return;
                }
                // Uses the attacker's centre against Radius plus the attacker's radius. With
                // Radius 5 and attacker radius 1, a distance of 5.8 counts but 6.2 does not.
                if (Vector2.Distance(transform.position, src.transform.position) > Radius + Players.Radius(src))
                {
                    return;
                }
                float m;
                meter.TryGetValue(src.playerID, out m);
                // A hit adds non-negative WuHitPursuit seconds to the same meter Watch fills, so
                // hits and chasing add up.
                m += Mathf.Max(0f, JlCfg.WuHitPursuit.Value);
                meter[src.playerID] = m;
                JlLog.Once("wonder_hit_pursuit", "Wonder of U: an attack from inside the aura counted as pursuit for the first time.");
                if (m >= Mathf.Max(0.1f, JlCfg.WuChaseSeconds.Value))
                {
                    TryCalamity(src);
                }
            }
            catch (Exception ex)
            {
                JlLog.Warn("wonder_hit", "Wonder of U hit pursuit: " + ex.Message);
            }
        }

        internal static bool GoBeyondImmune(Player t)
        {
            return t != null && StandRules.Owns(t, "Go Beyond");
        }

        private void OnDestroy()
        {
            if (bound != null)
            {
                bound.WasDealtDamageAction -= OnDamaged;
            }
            bound = null;
            JlReset.All.Remove(this);
            if (ring != null)
            {
                Destroy(ring.gameObject);
            }
            if (haze != null)
            {
                Destroy(haze.gameObject);
            }
        }

        private void OnDisable()
        {
            if (ring != null)
            {
                ring.enabled = false;
            }
            if (haze != null)
            {
                haze.enabled = false;
            }
        }

        /// <summary>
        /// battleStart is not used; every per-foe table, including cooldowns, is cleared.
        /// </summary>
        public void ResetPoint(bool battleStart)
        {
            meter.Clear();
            lastDist.Clear();
            approach.Clear();
            cooldown.Clear();
        }

        private float Radius
        {
            // The aura radius is never below 2, whatever the setting.
            get { return Mathf.Max(2f, JlCfg.WuRadius.Value); }
        }

        private void Update()
        {
            try
            {
                // Drawn on every client before the local-only checks, so all players see the aura.
                DrawAura();
                if (Time.frameCount % 60 == 0)
                {
                    // Rechecks every 60 frames in case the stats object was replaced.
                    Bind();
                }
                if (!IsLocal || !Alive || TimeStop.IsFrozen(player))
                {
                    return;
                }
                float dt = Time.deltaTime;
                // A zero frame time would divide by zero in the closing speed.
                if (dt <= 0f)
                {
                    return;
                }
                Watch(dt);
            }
            catch (Exception ex)
            {
                JlLog.Warn("wonder", "Wonder of U: " + ex);
            }
        }

        private void Watch(float dt)
        {
            Vector2 me = transform.position;
            float need = Mathf.Max(0.1f, JlCfg.WuChaseSeconds.Value);
            float speed = Mathf.Max(0.1f, JlCfg.WuChaseSpeed.Value);
            foreach (Player t in JlAim.Enemies(player))
            {
                int id = t.playerID;
                float dist = Vector2.Distance(me, t.transform.position);
                float last;
                bool had = lastDist.TryGetValue(id, out last);
                lastDist[id] = dist;
                float closing;
                approach.TryGetValue(id, out closing);
                // Closing speed is (last − dist) / dt and is 0 on a foe's first frame. The
                // smoothing factor 1 − e^(−10·dt) does not depend on frame rate: after 0.2 seconds
                // of steady approach the estimate reaches about 86% of the true speed.
                float instant = had ? (last - dist) / dt : 0f;
                closing = Mathf.Lerp(closing, instant, 1f - Mathf.Exp(-10f * dt));
                approach[id] = closing;
                float held;
                meter.TryGetValue(id, out held);
                // Inside the radius and closing at WuChaseSpeed or faster, the meter fills by dt;
                // otherwise it drains at half rate. With a need of 1.5, one second of chase gives
                // 1.0, and one second of standing off leaves 0.5.
                if (dist <= Radius && closing >= speed)
                {
                    held += dt;
                }
                else
                {
                    held = Mathf.Max(0f, held - dt * 0.5f);
                }
                meter[id] = held;
                // During a cooldown TryCalamity returns without resetting the meter, so a
                // still-full meter strikes as soon as the cooldown ends.
                if (held >= need)
                {
                    TryCalamity(t);
                }
            }
        }

        /// <summary>When enabled, a bullet hit on a foe inside the aura calls a calamity.</summary>
        internal void OnBulletHit(Player t)
        {
            // Only when WuOnHit is set. This bypasses the meter, using the same reach test as hit
            // pursuit.
            if (!JlCfg.WuOnHit.Value || !IsLocal || !Alive || t == null)
            {
                return;
            }
            if (Vector2.Distance(transform.position, t.transform.position) > Radius + Players.Radius(t))
            {
                return;
            }
            TryCalamity(t);
        }

        private void TryCalamity(Player t)
        {
            // Order matters: enemy check, then cooldown, then immunity, and only then are the
            // cooldown set and damage dealt.
            if (!JlAim.IsEnemy(player, t))
            {
                return;
            }
            int id = t.playerID;
            float cd;
            if (cooldown.TryGetValue(id, out cd) && Cine.Now < cd)
            {
                return;
            }
            if (GoBeyondImmune(t))
            {
                // Zeroing the meter stops an immune foe from retrying every frame. The immune
                // display is throttled to once per 1.5 seconds.
                meter[id] = 0f;
                if (Cine.Now < immuneFx)
                {
                    return;
                }
                immuneFx = Cine.Now + 1.5f;
                JlWuImmune(id);
                if (Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(JlWonderEffect), nameof(JlWuImmune), new object[] { id });
                }
                JlLog.Once("wonder_immune", "Wonder of U: calamity could not reach a Go Beyond owner (counter C8).");
                return;
            }
            // The cooldown is at least 0.5 seconds.
            cooldown[id] = Cine.Now + Mathf.Max(0.5f, JlCfg.WuCooldown.Value);
            meter[id] = 0f;
            // Picks 0, 1 or 2 once on the caster and sends it, so all clients draw the same
            // variant; 0 falls to the default shard.
            int kind = UnityEngine.Random.Range(0, 3);
            // Damage is non-negative and scaled by the caster's DamageScale. The launch is random
            // sideways (−3 to 3) and always downward by the size of WuSlam.
            JlNet.Unblockable(player, t, Mathf.Max(0f, JlCfg.WuDamage.Value) * JlAim.DamageScale(player), Vector2.down);
            JlNet.LaunchSet(t, new Vector2(UnityEngine.Random.Range(-3f, 3f), -Mathf.Abs(JlCfg.WuSlam.Value)), 0.3f);
            JlWuCalamity(player.playerID, id, kind);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(JlWonderEffect), nameof(JlWuCalamity), new object[] { player.playerID, id, kind });
            }
            JlLog.Once("wonder", string.Format("Wonder of U called down a calamity (kind {0}).", kind));
        }

        [UnboundRPC]
        public static void JlWuImmune(int targetID)
        {
            Player t = Players.ById(targetID);
            if (t == null || !BodyVisibility.Visible(t))
            {
                return;
            }
            Vector2 tp = t.transform.position;
            Fx.Ring(tp, 0.4f, 2.4f, JlColors.A(JlColors.BubblePink, 0.8f), 0.3f);
            Fx.Beam(tp + Vector2.up * 6f, tp + Vector2.up * 1.6f, 0.25f, JlColors.A(JlColors.Ivory, 0.35f), 0.2f);
            Sfx.Play("jl_beyond", 0.5f, 0.8f);
        }

        [UnboundRPC]
        public static void JlWuCalamity(int ownerID, int targetID, int kind)
        {
            Player t = Players.ById(targetID);
            // No effect is drawn on a missing or dead target.
            if (t == null || t.data == null || t.data.dead)
            {
                return;
            }
            Vector2 at = t.transform.position;
            Player owner = Players.ById(ownerID);
            if (owner != null)
            {
                StandSpirit.Play(owner, "calamity", 0.75f, at - (Vector2)owner.transform.position, t);
            }
            // The sky point and the other random details are rolled on each client, so only the
            // variant matches across clients.
            Vector2 sky = at + new Vector2(UnityEngine.Random.Range(-2f, 2f), 16f);
            Sfx.Play("jl_calamity", 0.9f, UnityEngine.Random.Range(0.9f, 1.1f));
            switch (kind)
            {
                case 1:
                    {
                        // A crooked lightning.
                        Vector2 prev = sky;
                        for (int i = 1; i <= 5; i++)
                        {
                            // Five segments with the middle points jittered up to 1.2 sideways.
                            // The last point is exact, so the bolt ends on the target.
                            Vector2 point = Vector2.Lerp(sky, at, i / 5f) + (i < 5 ? new Vector2(UnityEngine.Random.Range(-1.2f, 1.2f), 0f) : Vector2.zero);
                            Fx.Beam(prev, point, 0.35f, JlColors.A(JlColors.Ivory, 0.95f), 0.25f);
                            Fx.Beam(prev, point, 0.12f, Color.white, 0.2f);
                            prev = point;
                        }
                        break;
                    }
                case 2:
                    {
                        // Leaves falling.
                        for (int i = 0; i < 6; i++)
                        {
                            Fx.Drift(Visuals.DotSprite, at + new Vector2(UnityEngine.Random.Range(-1.5f, 1.5f), UnityEngine.Random.Range(0.5f, 2f)), new Vector2(UnityEngine.Random.Range(-6f, 6f), UnityEngine.Random.Range(4f, 9f)), UnityEngine.Random.Range(0.25f, 0.55f), JlColors.A(JlColors.Moss, 0.95f), 0.6f, UnityEngine.Random.Range(-400f, 400f), 15);
                        }
                        Fx.Beam(sky, at, 0.9f, JlColors.A(JlColors.Moss, 0.35f), 0.2f);
                        break;
                    }
                default:
                    {
                        // A falling shard.
                        Sprite shard = Fx.Sprite("jl_shard", 0.5f, 0.5f);
                        // Without the shard sprite only the beam is drawn.
                        if (shard != null)
                        {
                            Fx.Spawn(shard, at + Vector2.up * 1.2f, 0f, 2.6f, 1.6f, Color.white, 0.35f, 18);
                        }
                        Fx.Beam(sky, at, 0.5f, JlColors.A(JlColors.Ivory, 0.6f), 0.22f);
                        break;
                    }
            }
            Fx.Flash(at, 3.2f, JlColors.A(JlColors.Ivory, 0.85f), 0.2f);
            Fx.Ring(at, 0.3f, 3.6f, JlColors.A(JlColors.Moss, 0.85f), 0.3f);
            Fx.Sparks(at, Vector2.up, 160f, 10, 5f, 12f, JlColors.A(JlColors.Ivory, 0.9f), 0.3f, 0.12f);
            Fx.Shake(Vector2.down * 0.5f);
        }

        private void DrawAura()
        {
            // The sprites are hidden, not destroyed, while the owner is dead or hidden.
            if (!(Alive && BodyVisibility.Visible(player)))
            {
                if (ring != null)
                {
                    ring.enabled = false;
                }
                if (haze != null)
                {
                    haze.enabled = false;
                }
                return;
            }
            // Created on the first visible frame and positioned by hand every frame.
            if (ring == null)
            {
                ring = Visuals.MakeWorldSprite("SV_JlWonderRing", null, Fx.RingSprite, Color.clear, 0, 6);
            }
            if (haze == null)
            {
                haze = Visuals.MakeWorldSprite("SV_JlWonderHaze", null, Visuals.GlowSprite, Color.clear, 0, 5);
            }
            ring.enabled = haze.enabled = true;
            Vector3 p = transform.position;
            // Scale equals the aura diameter, so Radius 5 gives 10. The ring turns 12 degrees per
            // second and its alpha pulses from 0.11 to 0.21.
            float size = Radius * 2f;
            float t = Cine.Now;
            Vector3 at = new Vector3(p.x, p.y, 0f);
            haze.transform.position = at;
            ring.transform.position = at;
            ring.transform.localScale = new Vector3(size, size, 1f);
            ring.transform.rotation = Quaternion.Euler(0f, 0f, t * 12f);
            haze.transform.localScale = new Vector3(size * 1.1f, size * 1.1f, 1f);
            ring.color = JlColors.A(JlColors.Ivory, 0.16f + 0.05f * Mathf.Sin(t * 2.2f));
            haze.color = JlColors.A(JlColors.Moss, 0.05f);
        }
    }
}
