/*
 * Runs three stand techniques, each simulated only on its owner's client and mirrored to the other
 * clients through RPCs. For Doobie Wah!, the owner steers a dust devil each frame and reports
 * form, move and gone states through JlDwState. JlDwState keeps one JlDustDevil view per owner id.
 * For Fun Fun Fun, marks are counted per target id until a cap turns them into a puppet status.
 * For Nut King Call, each target keeps a list of nut expiry times, which a block pops for damage.
 * All three techniques add themselves to JlReset.All in Awake so that ResetPoint can clear their
 * per-target state between points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using InControl;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandverseCards.Sections.JoJolion
{
    // --------------------------------------------------------------- Doobie Wah!

    /// <summary>Doobie Wah!'s dust devil: an owner-driven ring that drifts toward
    /// the nearest foe, speeding up when that foe moves fast or is airborne. On
    /// contact it damages and launches a foe that isn't blocking, then reforms
    /// after a delay. Position is synced to the other clients. Evolved owners
    /// field no devil.</summary>
    public class JlDoobieEffect : Technique, IJlReset
    {
        /// <summary>
        /// Minimum seconds between ST_MOVE broadcasts, so the devil sends about eight updates a
        /// second and remote views ease between them.
        /// </summary>
        private const float SyncEvery = 0.12f;
        /// <summary>
        /// Contact radius of the devil, added to the target's own radius in Contact.
        /// </summary>
        private const float Radius = 0.6f;

        /// <summary>
        /// State codes for JlDwState: ST_FORM snaps a view in place and plays the summon, ST_MOVE
        /// only moves remote views, and ST_GONE removes the view and plays the burst.
        /// </summary>
        private const int ST_MOVE = 0;
        private const int ST_FORM = 1;
        private const int ST_GONE = 2;

        private bool active;                      // my devil exists
        private Vector2 pos, vel;                 // drift state (owner-driven)
        private int targetId = -1;                // nearest foe, -1 if none
        /// <summary>
        /// Cine time before which no new devil may form; ResetPoint sets it one second ahead and
        /// Contact sets it by the reform delay.
        /// </summary>
        private float reformAt;
        private float nextSync;
        private float life;

        protected override void Awake()
        {
            base.Awake();
            // Registered so the shared reset sweep reaches ResetPoint; OnDestroy removes it again.
            JlReset.All.Add(this);
        }

        private void OnDestroy()
        {
            JlReset.All.Remove(this);
            // Removes this owner's view as well, so no devil keeps drawing after the technique is
            // gone.
            JlDustDevil.Remove(player);
        }

        private void OnDisable()
        {
            // No ST_GONE is sent here, so other clients lose their view only through the 1.5
            // second silence timeout in JlDustDevil.Update.
            active = false;
            JlDustDevil.Remove(player);
        }

        public void ResetPoint(bool battleStart)
        {
            active = false;
            // Gives a one-second pause before the devil forms again after any reset; battleStart
            // makes no difference here.
            reformAt = Cine.Now + 1f;
            JlDustDevil.Remove(player);
        }

        private void Update()
        {
            try
            {
                // A throwing Tick is logged and only drops the local devil, so one bad frame does
                // not stop later Updates.
                Tick();
            }
            catch (Exception e)
            {
                JlLog.Warn("dw_tick", "Doobie Wah!: " + e.Message);
                active = false;
            }
        }

        private void Tick()
        {
            // Only the owning client simulates; every other client just receives JlDwState.
            if (!IsLocal) return;
            if (!Alive || StandRules.Evolved(player, "Doobie Wah!"))
            {
                // ST_GONE goes out only when a devil existed, so a dead or evolved owner does not
                // resend it every frame.
                if (active) Send(ST_GONE, false);
                active = false;
                return;
            }
            // While the owner is frozen, drift and sync both pause, but the devil stays active.
            if (TimeStop.IsFrozen(player)) return;

            float dt = Time.deltaTime;
            if (!active)
            {
                if (Cine.Now < reformAt) return;
                // A new devil starts 0.4 units above the stand spirit at rest and moves from the
                // next frame on.
                pos = StandSpirit.PositionOf(player) + Vector2.up * 0.4f;
                vel = Vector2.zero;
                active = true;
                life = 0f;
                Send(ST_FORM, false);
                JlLog.Once("dw_form", "Doobie Wah!: the dust devil formed for the first time.");
                return;
            }
            life += dt;

            // The search range is clamped to 5–120 units, whatever the config value.
            var target = JlAim.Nearest(player, pos, Mathf.Clamp(JlCfg.DwRange.Value, 5f, 120f));
            targetId = target != null ? target.playerID : -1;
            // With no foe in range, the devil heads for a point 1.5 units above this component's
            // transform.
            Vector2 aim = target != null ? (Vector2)target.transform.position
                : (Vector2)transform.position + Vector2.up * 1.5f;

            float speed = Mathf.Clamp(JlCfg.DwMinSpeed.Value, 1f, 40f);
            if (target != null)
            {
                Vector2 tv = JlMotion.Velocity(target);
                bool air = target.data != null && !target.data.isGrounded && !target.data.isWallGrab;
                // Speed urgency rises from 0 at a foe speed of 1 to 1 at a speed of 9, plus 0.35
                // when airborne. For example, speed 5 airborne gives 0.5 + 0.35 = 0.85.
                float hurry = Mathf.Clamp01((tv.magnitude - 1f) / 8f) + (air ? 0.35f : 0f);
                // The max is clamped to at least the min, so speed only rises with urgency. With
                // min 4, max 12 and urgency 0.85, speed is 4 + 0.85 × 8 = 10.8.
                speed = Mathf.Lerp(speed, Mathf.Clamp(JlCfg.DwMaxSpeed.Value, speed, 40f), Mathf.Clamp01(hurry));
            }
            else
            {
                // Half the minimum speed, which may fall below the 1 floor applied just above.
                speed *= 0.5f; // nobody home: the devil loiters
            }

            Vector2 to = aim - pos;
            // The near-zero guard avoids normalizing a vector when the devil already sits on its
            // aim point.
            Vector2 want = to.sqrMagnitude > 0.0001f ? to.normalized * speed : Vector2.zero;
            // Velocity can change by at most 45 units per second squared, so turning from +10 to
            // −10 takes about 0.44 seconds.
            vel = Vector2.MoveTowards(vel, want, 45f * dt);
            pos += vel * dt;
            // Keeps the devil inside the map as MapBounds.Clamp defines it.
            pos = MapBounds.Clamp(pos, 0.5f);

            // Contact has already sent ST_GONE, so returning here stops Place from recreating the
            // view that was just removed.
            if (target != null && Contact(target)) return;

            if (Cine.Now >= nextSync)
            {
                nextSync = Cine.Now + SyncEvery;
                Send(ST_MOVE, false);
            }
            // The owner's own view is placed every frame with snap, so it has no easing lag and
            // never hits the silence timeout. JlDwState skips ST_MOVE for the local owner, so this
            // call is its only source.
            JlDustDevil.Place(player, pos, vel, targetId, true);
        }

        private bool Contact(Player t)
        {
            float reach = Players.Radius(t) + Radius;
            // Compares squared distances so no square root is needed.
            if (((Vector2)t.transform.position - pos).sqrMagnitude > reach * reach) return false;

            // A blocking foe still pops the devil and starts the reform delay, but takes no damage
            // or launch; the clean flag sizes the burst.
            bool clean = !JlAim.Blocking(t);
            if (clean)
            {
                JlNet.Damage(player, t, Mathf.Max(0f, JlCfg.DwDamage.Value) * JlAim.DamageScale(player),
                    Vector2.up, false);
                // Horizontal launch is 35% of the devil's x velocity, capped at ±6 (vel.x 10 gives
                // 3.5, vel.x −30 gives −6). Lift is DwLift floored at zero.
                JlNet.LaunchSet(t, new Vector2(Mathf.Clamp(vel.x * 0.35f, -6f, 6f),
                    Mathf.Max(0f, JlCfg.DwLift.Value)), 0.45f);
                JlLog.Once("dw_hit", "Doobie Wah!: the dust devil caught player " + t.playerID
                    + " for the first time.");
            }
            active = false;
            // Reform delay is clamped to 0.3–8 seconds.
            reformAt = Cine.Now + Mathf.Clamp(JlCfg.DwReform.Value, 0.3f, 8f);
            Send(ST_GONE, clean);
            return true;
        }

        // ---- sync ------------------------------------------------------------
        // States: move | form | gone

        private void Send(int state, bool hit)
        {
            // Runs the handler directly on this client as well, so the owner sees the same
            // effects; others get it by RPC only when networked.
            JlDwState(player.playerID, state, pos.x, pos.y, vel.x, vel.y, targetId, hit);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(JlDoobieEffect), nameof(JlDwState),
                    player.playerID, state, pos.x, pos.y, vel.x, vel.y, targetId, hit);
        }

        [UnboundRPC]
        public static void JlDwState(int ownerID, int state, float x, float y, float vx, float vy,
                                     int targetID, bool hit)
        {
            // Messages for an owner id that no longer resolves are dropped.
            var owner = Players.ById(ownerID);
            if (owner == null) return;
            var at = new Vector2(x, y);
            if (state == ST_GONE)
            {
                JlDustDevil.Remove(owner);
                JlDustDevil.BurstFx(at, hit);
                // The owner's slash toward the target plays only for a clean hit on a target that
                // still resolves.
                if (hit)
                {
                    var t = Players.ById(targetID);
                    if (t != null)
                        StandSpirit.Play(owner, "slash", 0.45f, t.transform.position - owner.transform.position, t);
                }
                return;
            }
            if (state == ST_FORM)
            {
                StandSpirit.Play(owner, "summon", 0.6f, default(Vector2), null);
                Sfx.Play("jl_wind", 0.55f, 1f, 0f);
            }
            // Remote clients follow every form and move report. The owner's client takes only
            // ST_FORM, because its Tick already places the view each frame.
            if (!Players.IsLocal(owner.data) || state == ST_FORM)
                JlDustDevil.Place(owner, at, new Vector2(vx, vy), targetID, state == ST_FORM);
        }
    }

    /// <summary>The visible dust devil: three spinning rings over a glow, drifting
    /// dust, and a wind sound while it moves fast. It eases toward the reported
    /// position (holding still while its owner is frozen) and destroys itself if
    /// its owner is gone or dead, or stops reporting for 1.5 seconds.</summary>
    public class JlDustDevil : MonoBehaviour
    {
        /// <summary>
        /// At most one view per owner playerID. An entry may hold a destroyed component, which
        /// Place treats as missing and rebuilds.
        /// </summary>
        private static readonly Dictionary<int, JlDustDevil> ByOwner =
            new Dictionary<int, JlDustDevil>();

        internal static void Place(Player owner, Vector2 at, Vector2 velocity, int targetId, bool snap)
        {
            if (owner == null) return;
            JlDustDevil d;
            if (!ByOwner.TryGetValue(owner.playerID, out d) || d == null)
            {
                var go = new GameObject("SV_JlDustDevil");
                d = go.AddComponent<JlDustDevil>();
                d.owner = owner;
                d.Build();
                ByOwner[owner.playerID] = d;
                // A fresh view always snaps, so it appears at the reported point instead of easing
                // in from the world origin.
                snap = true;
            }
            d.pos = at;
            d.vel = velocity;
            d.lastUpdate = Cine.Now;
            // pos and vel hold the latest report; shown is where the view is drawn and eases
            // toward pos unless snapped.
            if (snap) d.shown = at;
        }

        internal static void Remove(Player owner)
        {
            JlDustDevil d;
            if (owner == null || !ByOwner.TryGetValue(owner.playerID, out d)) return;
            // The entry is dropped before Destroy, so OnDestroy later finds no entry and has
            // nothing to remove.
            ByOwner.Remove(owner.playerID);
            if (d != null) Destroy(d.gameObject);
        }

        internal static void ClearAll()
        {
            foreach (var d in ByOwner.Values)
                if (d != null) Destroy(d.gameObject);
            ByOwner.Clear();
        }

        /// <summary>The burst when the devil ends: a ring, dust sparks and a sound,
        /// all bigger on a hit.</summary>
        internal static void BurstFx(Vector2 at, bool hit)
        {
            // A hit makes the ring grow to 3.2 instead of 2.2, gives 16 sparks instead of 10, and
            // plays a louder, higher wind in place of the bubble sound.
            Fx.Ring(at, 0.4f, hit ? 3.2f : 2.2f, JlColors.A(JlColors.Dust, 0.8f), 0.3f);
            Fx.Sparks(at, Vector2.up, 360f, hit ? 16 : 10, 3f, 10f,
                JlColors.A(JlColors.Dust, 0.85f), 0.45f, 0.12f);
            Sfx.Play(hit ? "jl_wind" : "jl_bubble",
                hit ? 0.9f : 0.5f, hit ? 1.25f : 0.6f, 0f);
        }

        private Player owner;
        private Vector2 pos, vel;
        private Vector2 shown;
        private float age;
        private float lastUpdate;
        private float dustTimer, windTimer;

        private SpriteRenderer[] rings;      // three layered rings
        private SpriteRenderer haze;         // glow behind the rings

        private void Build()
        {
            // Falls back to the generic ring sprite when no jl_devil sprite is found.
            var ring = Fx.Sprite("jl_devil", 0.5f, 0.5f) ?? Fx.RingSprite;
            rings = new SpriteRenderer[3];
            for (int i = 0; i < rings.Length; i++)
                rings[i] = Fx.MakeSprite("SV_JlDevilRing", ring,
                    JlColors.A(Color.white, 0.85f - 0.15f * i), 16 - i, transform);
            haze = Fx.MakeSprite("SV_JlDevilHaze", Visuals.GlowSprite, JlColors.A(JlColors.Dust, 0.22f), 12, transform);
        }

        private void OnDestroy()
        {
            JlDustDevil cur;
            // Removes the entry only if it still points at this instance, so a newer view for the
            // same owner stays registered.
            if (owner != null && ByOwner.TryGetValue(owner.playerID, out cur) && cur == this)
                ByOwner.Remove(owner.playerID);
        }

        private void Update()
        {
            // The view ends itself when its owner is missing or dead, or after 1.5 seconds without
            // a Place call.
            if (owner == null || owner.data == null || owner.data.dead
                || Cine.Now - lastUpdate > 1.5f)
            {
                Destroy(gameObject);
                return;
            }
            float dt = Time.deltaTime;
            age += dt;

            if (!TimeStop.IsFrozen(owner))
            {
                // Extrapolates by velocity for at most 0.25 seconds of report age. A 0.1 second
                // old report with velocity (10, 0) aims 1 unit ahead; older reports stop at 2.5
                // units.
                Vector2 target = pos + vel * Mathf.Min(0.25f, Cine.Now - lastUpdate);
                // Frame-rate independent easing: each frame closes 1 − e^(−18·dt) of the gap,
                // about 26% at 60 fps.
                shown = Vector2.Lerp(shown, target, 1f - Mathf.Exp(-18f * dt));
            }
            transform.position = new Vector3(shown.x, shown.y, 0f);

            float s = JlAim.Scale(owner);
            // Leans against the horizontal motion: vel.x 6 gives −9 degrees, capped at ±18.
            float tilt = Mathf.Clamp(-vel.x * 1.5f, -18f, 18f);
            for (int i = 0; i < rings.Length; i++)
            {
                var r = rings[i];
                // Rings shrink to 1, 0.76 and 0.52 of full size, sit at heights 0.6, 0.05 and
                // −0.5, and alternate spin direction at 280 degrees per second.
                float k = 1f - 0.24f * i;
                r.transform.localPosition = new Vector3(
                    Mathf.Sin(age * 5f + i) * 0.1f * s, (0.6f - 0.55f * i) * s, 0f);
                r.transform.localScale = new Vector3(2f * k * s, 1f * k * s, 1f);
                r.transform.localRotation = Quaternion.Euler(0f, 0f,
                    tilt + (i % 2 == 0 ? 1f : -1f) * age * 280f);
            }
            haze.transform.localScale = Vector3.one * 3.2f * s;

            dustTimer -= dt;
            if (dustTimer <= 0f)
            {
                // Emits at most one dust spark per frame, with a gap of at least 0.05 seconds.
                dustTimer = 0.05f;
                float ang = UnityEngine.Random.value * Mathf.PI * 2f;
                var off = new Vector2(Mathf.Cos(ang) * 0.7f,
                    UnityEngine.Random.Range(-0.5f, 0.6f)) * s;
                Fx.Spark(shown + off, new Vector2(-Mathf.Sin(ang), 0.6f) * 4f,
                    0.08f, JlColors.A(JlColors.Dust, 0.6f), 0.35f, 15);
            }
            windTimer -= dt;
            if (windTimer <= 0f)
            {
                windTimer = 1.4f;
                // The wind sound is checked every 1.4 seconds and plays only when speed is above 3
                // (squared speed 9).
                if (vel.sqrMagnitude > 9f)
                    Sfx.Play("jl_wind", 0.12f,
                        UnityEngine.Random.Range(0.9f, 1.1f), 0f);
            }
        }
    }

    // ----------------------------------------------------------------- Fun Fun Fun

    /// <summary>Fun Fun Fun's marks: hits mark the target, more when hitting from
    /// above. Marks lapse if the next one comes too late. Reaching the cap
    /// clears the marks, puppets the target briefly and starts a per-target
    /// cooldown. Evolved owners don't mark.</summary>
    public class JlFunFunEffect : Technique, IJlReset
    {
        /// <summary>
        /// Mark count per target id, used together with lastMark (time of the latest mark) and
        /// cooldown (time until which the target ignores marking).
        /// </summary>
        private readonly Dictionary<int, int> marks = new Dictionary<int, int>();
        private readonly Dictionary<int, float> lastMark = new Dictionary<int, float>();
        private readonly Dictionary<int, float> cooldown = new Dictionary<int, float>();

        protected override void Awake()
        {
            base.Awake();
            JlReset.All.Add(this);
        }

        private void OnDestroy()
        {
            JlReset.All.Remove(this);
        }

        public void ResetPoint(bool battleStart)
        {
            marks.Clear();
            lastMark.Clear();
            cooldown.Clear();
        }

        internal void Forget(int targetId)
        {
            marks.Remove(targetId);
            lastMark.Remove(targetId);
        }

        /// <summary>Marks the hit player; the mark that reaches the cap puppets them.</summary>
        internal void OnHit(Player t)
        {
            if (!IsLocal || !Alive || t == null || StandRules.Evolved(player, "Fun Fun Fun")
                || TimeStop.IsFrozen(player)) return;
            int targetId = t.playerID;
            float until;
            // During a target's cooldown the hit is ignored entirely, and lastMark is not updated.
            if (cooldown.TryGetValue(targetId, out until) && Cine.Now < until) return;

            float window = Mathf.Clamp(JlCfg.FfMarkSeconds.Value, 0.5f, 10f);
            int have;
            marks.TryGetValue(targetId, out have);
            float last;
            // Marks lapse when the gap since the last mark exceeds the window; a target that was
            // never marked starts from zero.
            if (lastMark.TryGetValue(targetId, out last) && Cine.Now - last > window) have = 0;
            // Counts as overhead when this component is more than 1.2 units above the target.
            bool overhead = transform.position.y > t.transform.position.y + 1.2f;
            int cap = Mathf.Clamp(JlCfg.FfMarks.Value, 1, 4);
            // With cap 3, FfFromAbove 2 and one mark held, an overhead hit reaches min(3, 3) = 3
            // and puppets; a level hit makes 2 and only marks.
            have = Mathf.Min(cap, have + (overhead ? Mathf.Clamp(JlCfg.FfFromAbove.Value, 1, 4) : 1));
            // The timestamp is written on the capping hit too, so it is recorded even when the
            // count resets.
            lastMark[targetId] = Cine.Now;

            if (have < cap)
            {
                marks[targetId] = have;
                JlStatus.Send(t, JlStatus.Kind.Marks, window, have);
                // Plays locally first, then on other clients when networked, the same pattern used
                // for every effect RPC here.
                JlFfMarkFx(player.playerID, targetId, have);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(JlFunFunEffect), nameof(JlFfMarkFx), player.playerID, targetId, have);
                JlLog.Once("ff_mark", "Fun Fun Fun: marked a foe's limb for the first time.");
            }
            else
            {
                // The count is set to 0 rather than removed. The cooldown is clamped to 0.5–15
                // seconds and the puppet time to 0.2–4 seconds.
                marks[targetId] = 0;
                cooldown[targetId] = Cine.Now + Mathf.Clamp(JlCfg.FfCooldown.Value, 0.5f, 15f);
                float pup = Mathf.Clamp(JlCfg.FfPuppetSeconds.Value, 0.2f, 4f);
                // Clears the marks status before sending Puppet, which carries the owner's id as
                // its value.
                JlStatus.Send(t, JlStatus.Kind.Marks, 0f, 0);
                JlStatus.Send(t, JlStatus.Kind.Puppet, pup, player.playerID);
                JlFfPuppetFx(player.playerID, targetId, pup);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(JlFunFunEffect), nameof(JlFfPuppetFx), player.playerID, targetId, pup);
                JlLog.Once("ff_puppet", "Fun Fun Fun: puppeted player " + targetId
                    + " for the first time (" + pup.ToString("0.0") + "s).");
            }
        }

        // ---- sync ------------------------------------------------------------

        [UnboundRPC]
        public static void JlFfMarkFx(int ownerID, int targetID, int count)
        {
            var t = Players.ById(targetID);
            // Hidden targets show nothing. Pitch rises with the count: one mark plays at 1.02 and
            // three at 1.26.
            if (t == null || !BodyVisibility.Visible(t)) return;
            Fx.Ring(t.transform.position, 0.2f, Players.Radius(t) * 1.6f,
                JlColors.A(JlColors.Puppet, 0.75f), 0.2f);
            Sfx.Play("jl_mark", 0.4f, 0.9f + 0.12f * count, 0f);
        }

        [UnboundRPC]
        public static void JlFfPuppetFx(int ownerID, int targetID, float seconds)
        {
            var o = Players.ById(ownerID);
            var t = Players.ById(targetID);
            // The owner's puppet animation plays even when the target is hidden; it faces right if
            // the target id does not resolve.
            if (o != null)
                StandSpirit.Play(o, "puppet", seconds,
                    t != null ? (Vector2)(t.transform.position - o.transform.position) : Vector2.right, t);
            if (t == null || !BodyVisibility.Visible(t)) return;
            Vector2 at = t.transform.position;
            Fx.Flash(at, 2.2f, JlColors.A(JlColors.Puppet, 0.5f), 0.18f);
            Fx.Ring(at, 0.3f, 3f, JlColors.A(JlColors.Puppet, 0.85f), 0.3f);
            Sfx.Play("jl_puppet", 0.8f, 1f, 0f);
        }
    }

    // ----------------------------------------------------------------- Nut King Call

    /// <summary>Nut King Call: hits screw nuts into the target, each on its own
    /// timer, up to a cap. Blocking pops the nuts of every foe in range, dealing
    /// damage per nut and applying Skew, then cools down. Evolved owners don't
    /// act.</summary>
    public class JlNutKingEffect : BlockTechnique, IJlReset
    {
        /// <summary>
        /// For each target, the expiry times of its nuts in the order they were screwed, so index 0
        /// is the oldest nut.
        /// </summary>
        private readonly Dictionary<int, List<float>> nuts = new Dictionary<int, List<float>>();
        /// <summary>
        /// Reused buffer of keys, so Update can remove dictionary entries while iterating.
        /// </summary>
        private readonly List<int> scratch = new List<int>();
        /// <summary>
        /// Block cooldown; point resets keep it, and only a battle start clears it.
        /// </summary>
        private float readyAt;

        protected override void Awake()
        {
            base.Awake();
            JlReset.All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            JlReset.All.Remove(this);
        }

        public void ResetPoint(bool battleStart)
        {
            nuts.Clear();
            if (battleStart) readyAt = 0f;
        }

        internal void Forget(int targetId)
        {
            nuts.Remove(targetId);
        }

        private bool Acting
        {
            // Shared gate for OnHit and OnBlock: local, alive, not evolved and not frozen.
            get { return IsLocal && Alive && !StandRules.Evolved(player, "Nut King Call")
                && !TimeStop.IsFrozen(player); }
        }

        /// <summary>Screws a nut into the hit player, dropping the oldest one at
        /// the cap; each nut expires on its own.</summary>
        internal void OnHit(Player t)
        {
            if (!Acting || t == null) return;
            List<float> list;
            if (!nuts.TryGetValue(t.playerID, out list)) nuts[t.playerID] = list = new List<float>();
            // Pruning before the cap check keeps expired nuts from counting. At cap 3 with three
            // live nuts, the oldest is dropped and the count stays 3.
            Prune(list);
            float stay = Mathf.Clamp(JlCfg.NkNutSeconds.Value, 0.5f, 10f);
            int cap = Mathf.Clamp(JlCfg.NkMaxNuts.Value, 1, 6);
            if (list.Count >= cap) list.RemoveAt(0);
            list.Add(Cine.Now + stay);
            // The status shows the newest nut's full stay with the current count.
            JlStatus.Send(t, JlStatus.Kind.Nuts, stay, list.Count);
            JlNkScrew(player.playerID, t.playerID, list.Count);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(JlNutKingEffect), nameof(JlNkScrew), player.playerID, t.playerID, list.Count);
            JlLog.Once("nk_screw", "Nut King Call: screwed a nut into a foe for the first time.");
        }

        private static void Prune(List<float> list)
        {
            // Iterates backward so RemoveAt does not skip the next element.
            for (int i = list.Count - 1; i >= 0; i--)
                if (Cine.Now >= list[i]) list.RemoveAt(i);
        }

        private void Update()
        {
            // Expiry is only checked on every tenth frame, so a status can lag by up to nine
            // frames.
            if (!IsLocal || nuts.Count == 0 || Time.frameCount % 10 != 0) return;
            scratch.Clear();
            scratch.AddRange(nuts.Keys);
            foreach (int id in scratch)
            {
                var list = nuts[id];
                int before = list.Count;
                Prune(list);
                if (list.Count != before)
                {
                    var t = Players.ById(id);
                    // A status is resent only when a nut expired; the time shown is what remains
                    // on the newest nut.
                    if (t != null) JlStatus.Send(t, JlStatus.Kind.Nuts,
                        list.Count > 0 ? list[list.Count - 1] - Cine.Now : 0f, list.Count);
                    // Empty lists are deleted; the loop walks scratch, so removing from nuts is
                    // allowed.
                    if (list.Count == 0) nuts.Remove(id);
                }
            }
        }

        protected override void OnBlock()
        {
            // Blocks during the cooldown do nothing, and nuts are kept.
            if (!Acting || Cine.Now < readyAt) return;
            float range = Mathf.Clamp(JlCfg.NkRange.Value, 2f, 80f);
            float dmgEach = Mathf.Max(0f, JlCfg.NkDamage.Value) * JlAim.DamageScale(player);
            int skew = Mathf.Clamp(JlCfg.NkSkewShots.Value, 0, 10);
            bool any = false;
            foreach (var t in JlAim.Enemies(player))
            {
                List<float> list;
                if (!nuts.TryGetValue(t.playerID, out list)) continue;
                Prune(list);
                int count = list.Count;
                // Distance is measured from this component's transform; foes out of range keep
                // their nuts for a later block.
                if (count == 0 || Vector2.Distance(transform.position, t.transform.position) > range) continue;
                any = true;
                list.Clear();
                // Damage scales with the nut count. With NkDamage 10, a damage scale of 1 and
                // three nuts, the foe takes 30, pushed away from the owner.
                JlNet.Damage(player, t, dmgEach * count, t.transform.position - transform.position, true);
                JlStatus.Send(t, JlStatus.Kind.Nuts, 0f, 0);
                // Skew lasts 4 seconds with the configured shot count; 0 disables it.
                if (skew > 0) JlStatus.Send(t, JlStatus.Kind.Skew, 4f, skew);
                JlNkPop(player.playerID, t.playerID, count);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(JlNutKingEffect), nameof(JlNkPop), player.playerID, t.playerID, count);
            }
            // The cooldown starts only if at least one foe popped, so a block with no nutted foe
            // in range leaves it ready.
            if (!any) return;
            readyAt = Cine.Now + Mathf.Clamp(JlCfg.NkCooldown.Value, 0.5f, 7f);
            JlLog.Once("nk_pop", "Nut King Call: unscrewed a foe's nuts for the first time.");
        }

        // ---- sync ------------------------------------------------------------

        [UnboundRPC]
        public static void JlNkScrew(int ownerID, int targetID, int count)
        {
            var t = Players.ById(targetID);
            if (t == null || !BodyVisibility.Visible(t)) return;
            // Each screw effect lands at a random spot within 0.6 of the target's radius.
            Vector2 at = (Vector2)t.transform.position + UnityEngine.Random.insideUnitCircle * Players.Radius(t) * 0.6f;
            Fx.Spinner(Fx.Sprite("jl_nut", 0.5f, 0.5f) ?? Visuals.DotSprite, at, 0.45f,
                JlColors.A(Color.white, 0.9f), 0.25f, 720f, 16);
            Fx.Sparks(at, Vector2.up, 360f, 4, 2f, 5f, JlColors.A(JlColors.Brass, 0.9f), 0.2f, 0.08f);
            // Pitch rises 0.1 per nut, from 1.0 at one nut.
            Sfx.Play("jl_screw", 0.35f, 0.9f + 0.1f * count, 0f);
        }

        [UnboundRPC]
        public static void JlNkPop(int ownerID, int targetID, int count)
        {
            var o = Players.ById(ownerID);
            var t = Players.ById(targetID);
            // The unscrew animation needs both players resolved, since it aims at the target.
            if (o != null && t != null)
                StandSpirit.Play(o, "unscrew", 0.6f,
                    t.transform.position - o.transform.position, t);
            if (t == null || !BodyVisibility.Visible(t)) return;
            Vector2 at = t.transform.position;
            float r = Players.Radius(t);
            var nut = Fx.Sprite("jl_nut", 0.5f, 0.5f) ?? Visuals.DotSprite;
            // At least one nut flies out even for a count of 0.
            for (int i = 0; i < Mathf.Max(1, count); i++)
            {
                // Nuts fan out at 90, 210 and 330 degrees, each jittered by up to 20 degrees; a
                // fourth nut wraps back to straight up.
                float ang = (90f + i * 120f + UnityEngine.Random.Range(-20f, 20f)) * Mathf.Deg2Rad;
                var dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                Fx.Drift(nut, at + dir * r * 0.6f, dir * 7f + Vector2.up * 3f, 0.4f,
                    Color.white, 0.55f, 900f, 31);
            }
            Fx.Ring(at, r * 0.6f, r * 2.6f, JlColors.A(JlColors.Nut, 0.85f), 0.25f);
            Fx.Sparks(at, Vector2.up, 360f, 10, 4f, 9f, JlColors.A(JlColors.Brass, 0.9f), 0.3f, 0.1f);
            Sfx.Play("jl_unscrew", 0.75f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
        }
    }
}
