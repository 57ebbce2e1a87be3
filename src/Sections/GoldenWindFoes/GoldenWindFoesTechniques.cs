/*
 * Holds two pieces of enemy stand behaviour. GfAirJumpTechnique watches the local player's jump
 * input and calls OnAirJump for a midair press that the game did not turn into a jump, when the
 * player has no jumps left. The Grateful Dead keeps a static list of bearers and a static age for
 * each player id. The static Tick raises a foe's age while it is near any opposing bearer and
 * lowers it otherwise, writes the move slow on the aged player's own client, and feeds GfAgeFx.
 * GfAgeFx draws the aged look and removes itself once Tick stops feeding it, while FireRateLoss
 * and DamageMult scale their losses by age.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.GoldenWindFoes
{
    /// <summary>
    /// For techniques whose only point is a second jump in midair. Hooks the
    /// real jump event so jumps the game performs itself are not counted.
    /// </summary>
    public abstract class GfAirJumpTechnique : Technique
    {
        /// <summary>
        /// The PlayerJump whose JumpAction is subscribed, kept so the handler is removed from that
        /// same instance.
        /// </summary>
        private PlayerJump boundJump;
        /// <summary>
        /// Frame of the last jump the game performed. LateUpdate runs after every Update, so a jump
        /// made this frame is already stamped by the time the press is checked.
        /// </summary>
        private int lastJumpFrame = -1;

        protected abstract void OnAirJump();

        /// <summary>
        /// A subclass that overrides Start, Update or OnDestroy must call the base, or the jump
        /// hook is never bound, refreshed or removed.
        /// </summary>
        protected virtual void Start() { BindJump(); }

        protected virtual void OnDestroy()
        {
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            boundJump = null;
        }

        /// <summary>
        /// Does nothing when already bound to the current jump component; when data.jump changes,
        /// it moves the subscription so no stale handler stays attached.
        /// </summary>
        private void BindJump()
        {
            PlayerJump j = data != null ? data.jump : null;
            if (j == boundJump) return;
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            boundJump = j;
            if (boundJump != null) boundJump.JumpAction += OnJump;
        }

        private void OnJump() { lastJumpFrame = UnityEngine.Time.frameCount; }

        /// <summary>
        /// Rebinds every 60 frames to pick up a jump component that was replaced or was missing at
        /// Start.
        /// </summary>
        protected virtual void Update() { if (Time.frameCount % 60 == 0) BindJump(); }

        void LateUpdate()
        {
            if (!IsLocal || data == null || data.input == null) return;
            GeneralInput input = data.input;
            if (!input.jumpWasPressed || lastJumpFrame == Time.frameCount) return;
            if (!Alive || data.isStunned || input.stunnedInput || TimeStop.IsFrozen(player)) return;
            // Leave grounded, wall-grab and remaining-jump cases to the game's own jump
            if (data.isGrounded || data.currentJumps > 0 || data.sinceWallGrab <= 0.1f) return;
            // Ignores a press within 0.1s of the last jump.
            if (data.sinceJump < 0.1f) return;
            try { OnAirJump(); }
            catch (System.Exception e) { GfLog.Warn("airjump_" + GetType().Name, GetType().Name + " air jump: " + e); }
        }
    }
    /// <summary>
    /// The Grateful Dead. Enemies within range of a bearer age, tracked per player
    /// as a value between 0 and 1.
    /// </summary>
    public class GfGratefulDead : MonoBehaviour
    {
        internal static readonly List<GfGratefulDead> All = new List<GfGratefulDead>();
        /// <summary>
        /// Age in 0..1 for each playerID, shared by all bearers; only players with an age above
        /// zero have an entry.
        /// </summary>
        private static readonly Dictionary<int, float> Age = new Dictionary<int, float>();

        private Player player;
        private SpriteRenderer mist;
        private SpriteRenderer ring;
        private float clock;
        private float puffAt;
        private float gasAt;

        void Awake() { player = GetComponent<Player>(); All.Add(this); GfLive.Add(); }
        void OnDestroy() { All.Remove(this); GfLive.Remove();
            if (mist != null) Destroy(mist.gameObject);
            if (ring != null) Destroy(ring.gameObject);
        }

        internal static void ResetAll() { Age.Clear(); }

        internal static float AgeOf(Player p)
        {
            float v;
            return p != null && Age.Count > 0 && Age.TryGetValue(p.playerID, out v) ? v : 0f;
        }

        // Fire rate and damage losses scale with age; the move slow is applied in Tick.
        internal static float FireRateLoss(Player p) => AgeOf(p) * UnityEngine.Mathf.Clamp(GfCfg.GdFireRateLoss.Value, 0f, 0.8f);
        /// <summary>
        /// Age 1 with a damage loss of 0.5 gives 0.5; the loss is clamped to 0..0.8, so the
        /// multiplier never drops below 0.2.
        /// </summary>
        internal static float DamageMult(Player p) => 1f - AgeOf(p) * UnityEngine.Mathf.Clamp(GfCfg.GdDamageLoss.Value, 0f, 0.8f);

        /// <summary>
        /// Each call moves every player's age by deltaTime / GdRampSeconds: up while Inside and not
        /// cold, down otherwise. With GdRampSeconds 2, a foe reaches full age after 2s in range and
        /// recovers in another 2s.
        /// </summary>
        internal static void Tick()
        {
            // Keeps running while any age is left after the last bearer is gone, so ages decay to
            // zero instead of freezing.
            if (All.Count == 0 && Age.Count == 0) return;
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) { return; }
            float dt = UnityEngine.Time.deltaTime;
            float ramp = 1f / Mathf.Clamp(GfCfg.GdRampSeconds.Value, 0.2f, 5f);
            float radius = Mathf.Clamp(GfCfg.GdRadius.Value, 1f, 20f);
            foreach (Player p in pm.players)
            {
                if (p == null || p.data == null) continue;
                float cur;
                Age.TryGetValue(p.playerID, out cur);
                bool within = !p.data.dead && p.gameObject.activeInHierarchy && Inside(p, radius) && !GfWhiteAlbum.IsCold(p);
                float next = Mathf.Clamp01(cur + (within ? ramp : -ramp) * dt);
                // An age that reaches zero loses its entry and stops feeding GfAgeFx.
                if (next <= 0f) { if (cur > 0f) Age.Remove(p.playerID); continue; }
                Age[p.playerID] = next;
                if (within) GfLog.Once("gd_age", "The Grateful Dead began aging a foe for the first time.");
                // Only the aged player's own client writes its move slow
                if (StandverseCards.Util.Players.IsLocal(p.data) && p.data.stats != null)
                {
                    float slow = next * Mathf.Clamp(GfCfg.GdMoveSlow.Value, 0f, 0.8f);
                    // Only raises fastSlow and never lowers it: age 0.5 with GdMoveSlow 0.4 gives
                    // 0.2, unless a stronger slow is already set.
                    if (p.data.stats.fastSlow < slow) p.data.stats.fastSlow = slow;
                }
                GfAgeFx.Feed(p, next);
            }
        }

        /// <summary>
        /// True when any living, active, unfrozen bearer on another team is within the radius,
        /// comparing squared distances.
        /// </summary>
        private static bool Inside(Player p, float radius)
        {
            Vector2 pos = p.transform.position;
            foreach (GfGratefulDead g in All)
            {
                Player o = g != null ? g.player : null;
                if (o == null || o == p || o.data == null || o.data.dead || !o.gameObject.activeInHierarchy) continue;
                if (o.teamID == p.teamID || TimeStop.IsFrozen(o)) continue;
                if (((Vector2)o.transform.position - pos).sqrMagnitude <= radius * radius) return true;
            }
            return false;
        }

        void LateUpdate()
        {
            if (player == null) return;
            bool show = BodyVisibility.Visible(player) && !TimeStop.IsFrozen(player);
            // Mist and ring are created on first use in world space, not as children of the
            // player, so OnDestroy has to destroy them.
            if (mist == null)
            {
                mist = GfSprites.Make("GdMist", GfSprites.Haze, Color.clear, 5);
                ring = GfSprites.Make("GdRing", Fx.RingSprite, Color.clear, 5);
            }
            mist.enabled = ring.enabled = show;
            if (!show) return;
            Gas();

            clock += Time.deltaTime;
            Vector2 pos = player.transform.position;
            float r = Mathf.Clamp(GfCfg.GdRadius.Value, 1f, 20f);
            mist.transform.position = new Vector3(pos.x, pos.y, 0f);
            mist.transform.rotation = Quaternion.Euler(0f, 0f, clock * 6f);
            mist.transform.localScale = new Vector3(r * 2.1f, r * 2.1f, 1f);
            mist.color = GfColors.A(GfColors.Aging, 0.07f + 0.02f * Mathf.Sin(clock * 0.9f));
            ring.transform.position = mist.transform.position;
            ring.transform.localScale = new Vector3(r * 2.08f, r * 2.08f, 1f);
            ring.color = GfColors.A(GfColors.Aging, 0.16f);

            // Every 0.4s a haze puff drifts from a random angle, between 0.6 units and 0.9 of the
            // radius from the bearer.
            if (Cine.Now < puffAt) return;
            puffAt = Cine.Now + 0.4f;
            float a = UnityEngine.Random.Range(0f, 2f * Mathf.PI);
            Vector2 at = pos + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * UnityEngine.Random.Range(0.6f, r * .9f);
            Fx.Drift(GfSprites.Haze, at, new Vector2(UnityEngine.Random.Range(-.4f, .4f), UnityEngine.Random.Range(.2f, .6f)),
                UnityEngine.Random.Range(.9f, 1.6f), GfColors.A(GfColors.Aging, .12f), 1.6f, UnityEngine.Random.Range(-20f, 20f), 6);
        }

        /// Plays the spirit's gas pose and a sound when an enemy starts aging,
        /// at most once every four seconds.
        private void Gas()
        {
            bool aging = false;
            PlayerManager pm = PlayerManager.instance;
            if (pm != null && pm.players != null)
                foreach (Player o in pm.players)
                    if (o != null && o != player && o.teamID != player.teamID && AgeOf(o) > .05f) { aging = true; break; }
            // Fires only when the state changes from no aging foe to some aging foe. Any opposing
            // foe aged above 0.05 counts, even one aged by another bearer. agingBefore only
            // updates while Gas runs, which is only while the bearer is shown.
            if (aging && !agingBefore && Cine.Now >= gasAt)
            {
                gasAt = Cine.Now + 4f;
                StandSpirit.Play(player, "gas", 1.4f);
                StandverseCards.Util.Sfx.Play("gf_age", 0.6f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
            }
            agingBefore = aging;
        }
        private bool agingBefore;
    }

    /// Grey haze and falling ash on an aged player; removed once it stops being fed.
    public class GfAgeFx : MonoBehaviour
    {
        private Player player;
        private SpriteRenderer haze;
        private float level;
        private float fedAt;
        private float ashAt;

        /// <summary>
        /// Adds the component on the first feed and reuses it afterwards; Tick calls this every
        /// frame for each aged player, and the fedAt stamp keeps it alive.
        /// </summary>
        internal static void Feed(Player p, float age)
        {
            GfAgeFx f = p.GetComponent<GfAgeFx>() ?? p.gameObject.AddComponent<GfAgeFx>();
            f.player = p; f.level = age; f.fedAt = Cine.Now;
        }

        void Update()
        {
            // Removes itself after 0.25s without a feed, once the age is nearly zero, or when the
            // player is gone.
            if (player == null || Cine.Now - fedAt > .25f || level <= .01f) { Destroy(this); return; }
            if (haze == null)
            {
                haze = GfSprites.Make("AgeHaze", Visuals.GlowSprite, Color.clear, 0, player.transform);
                BodyVisibility.SortWithBody(player, haze, true);
            }
            bool show = BodyVisibility.Visible(player);
            haze.enabled = show;
            if (!show) return;
            // The haze is a child of the player, so its scale is divided by the player's x scale
            // to keep its size tied to the player's radius in world units.
            float inv = 1f / Mathf.Max(.01f, player.transform.localScale.x);
            float rr = StandverseCards.Util.Players.Radius(player) * inv;
            haze.transform.localPosition = Vector3.zero;
            haze.transform.localScale = new Vector3(rr * 3.4f, rr * 3.4f, 1f);
            haze.color = new Color(.62f, .6f, .66f, .42f * level);

            if (Cine.Now < ashAt) return;
            // Ash falls more often as age rises: the interval is 0.5s at age 0, 0.34s at 0.5 and
            // 0.18s at 1.
            ashAt = Cine.Now + Mathf.Lerp(.5f, .18f, level);
            Vector2 pos = player.transform.position;
            Fx.Drift(GfSprites.Haze, pos + UnityEngine.Random.insideUnitCircle * StandverseCards.Util.Players.Radius(player),
                new Vector2(UnityEngine.Random.Range(-.5f, .5f), UnityEngine.Random.Range(-1.2f, -.4f)),
                UnityEngine.Random.Range(.1f, .16f), new Color(.78f, .76f, .8f, .7f), .8f, UnityEngine.Random.Range(-90f, 90f), 18);
        }

        /// <summary>
        /// Disabling the component or the player object ends the effect; a later feed adds a fresh
        /// component.
        /// </summary>
        void OnDisable() { Destroy(this); }
        void OnDestroy() { if (haze != null) Destroy(haze.gameObject); }
    }
}
