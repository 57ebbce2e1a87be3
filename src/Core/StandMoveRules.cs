/*
 * Gives a Stand owner two timed movement modes and keeps a registry of Stand cards. StandMove
 * starts wall riding or riding for the local player and repeats the same start on the other
 * clients by RPC, so each client attaches or reuses a StandMover on that player. The mover
 * registers itself in StandMove.Active under the player's PlayerVelocity. A Harmony prefix on
 * PlayerVelocity.FixedUpdate then lets the local mover rewrite the private velocity field before
 * the game's own step, while Update handles expiry, jump input and visuals on every client.
 * StandRules records base Stands and upgrades and answers pick, form, depth and theme questions
 * from each player's current cards.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnboundLib;
using UnboundLib.Extensions;
using UnboundLib.Networking;
using UnboundLib.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace StandverseCards.Core
{
    /// <summary>
    /// Movement a Stand adds to its owner: wall riding (cling to walls and crawl along
    /// them, jump kicks off) and riding (glide over open ground at a held height).
    /// Started locally and mirrored to the other clients by RPC.
    /// </summary>
    internal static class StandMove
    {
        /// <summary>
        /// Values of StandMover.Kind; they are sent as a plain int through the SvMoveBegin RPC, so
        /// every client must agree on them.
        /// </summary>
        internal const int None = 0;
        internal const int Wall = 1;
        internal const int Riding = 2;

        /// <summary>
        /// Fails without side effects when CanStart rejects the owner. The duration is clamped to
        /// 0.1–30 s, so 45 becomes 30 and 0 becomes 0.1. Reach and JumpKick travel in the shared
        /// reachOrAccel and kickOrHeight slots that StandMover reads according to the mode.
        /// </summary>
        internal static bool WallRide(Player owner, float seconds, WallRideSpec spec = null)
        {
            spec = spec ?? new WallRideSpec();
            if (!CanStart(owner))
            {
                return false;
            }
            float duration = Mathf.Clamp(seconds, 0.1f, 30f);
            // RPC_Others skips this client, so the local mover has to be started here before the
            // broadcast carries the identical arguments.
            Begin(owner.playerID, Wall, duration, spec.Speed, spec.Reach, spec.JumpKick, spec.Stick, spec.Ceilings, spec.Clip ?? "");
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(StandMove), "SvMoveBegin", new object[] { owner.playerID, Wall, duration, spec.Speed, spec.Reach, spec.JumpKick, spec.Stick, spec.Ceilings, spec.Clip ?? "" });
            }
            StandLog.Once("move_wall", string.Format("Stand wall ride started for the first time ({0:0.0}s, speed {1:0.0}).", duration, spec.Speed));
            return true;
        }

        /// <summary>
        /// Riding reuses the wall parameter slots, with Accel in reachOrAccel, Height in
        /// kickOrHeight, and stick and ceilings forced off.
        /// </summary>
        internal static bool Ride(Player owner, float seconds, RideSpec spec = null)
        {
            spec = spec ?? new RideSpec();
            if (!CanStart(owner))
            {
                return false;
            }
            float duration = Mathf.Clamp(seconds, 0.1f, 30f);
            // A non-empty Mount wins over Clip. Mount "X" gives "mount:X", which StandMover
            // recognises by that prefix to show a mount rather than play a clip.
            string look = string.IsNullOrEmpty(spec.Mount) ? (spec.Clip ?? "") : "mount:" + spec.Mount;
            Begin(owner.playerID, Riding, duration, spec.Speed, spec.Accel, spec.Height, false, false, look);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(StandMove), "SvMoveBegin", new object[] { owner.playerID, Riding, duration, spec.Speed, spec.Accel, spec.Height, false, false, look });
            }
            StandLog.Once("move_ride", string.Format("Stand ride started for the first time ({0:0.0}s, speed {1:0.0}, {2}).", duration, spec.Speed, look));
            return true;
        }

        /// <summary>
        /// Only the controlling client may stop the movement. It ends its own mover directly and
        /// then asks the others to do the same.
        /// </summary>
        internal static void Stop(Player owner)
        {
            if (owner == null || !Util.Players.IsLocal(owner.data))
            {
                return;
            }
            SvMoveEnd(owner.playerID);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(StandMove), "SvMoveEnd", new object[] { owner.playerID });
            }
        }

        internal static bool IsWallRiding(Player p)
        {
            return ModeOf(p) == Wall;
        }

        internal static bool IsRiding(Player p)
        {
            return ModeOf(p) == Riding;
        }

        /// <summary>
        /// Returns false with an upward normal unless the mover is in wall mode and currently
        /// counts as touching a surface.
        /// </summary>
        internal static bool Surface(Player p, out Vector2 normal)
        {
            normal = Vector2.up;
            StandMover mover = p != null ? p.GetComponent<StandMover>() : null;
            if (mover == null || mover.Kind != Wall || !mover.OnSurface)
            {
                return false;
            }
            normal = mover.Normal;
            return true;
        }

        /// <summary>
        /// An expired timer reads as None even before Update has reset Kind.
        /// </summary>
        internal static int ModeOf(Player p)
        {
            StandMover mover = p != null ? p.GetComponent<StandMover>() : null;
            if (mover == null || !mover.Running)
            {
                return None;
            }
            return mover.Kind;
        }

        /// <summary>
        /// Ends movers on this client only, without any RPC. Clearing Active afterwards also drops
        /// entries that End could not remove because the mover lacked CharacterData.
        /// </summary>
        internal static void ResetAllLocal()
        {
            foreach (StandMover mover in UnityEngine.Object.FindObjectsOfType<StandMover>())
            {
                mover.End();
            }
            Active.Clear();
        }

        /// <summary>
        /// Movement starts only on the owner's own client, and never for a dead or time-frozen
        /// player.
        /// </summary>
        private static bool CanStart(Player owner)
        {
            return owner != null && owner.data != null && !owner.data.dead && Util.Players.IsLocal(owner.data) && !TimeStop.IsFrozen(owner);
        }

        /// <summary>
        /// RPC entry on remote clients; a failure is logged rather than thrown out of the RPC
        /// handler.
        /// </summary>
        [UnboundRPC]
        public static void SvMoveBegin(int playerID, int kind, float seconds, float speed, float reachOrAccel, float kickOrHeight, bool stick, bool ceilings, string look)
        {
            try
            {
                Begin(playerID, kind, seconds, speed, reachOrAccel, kickOrHeight, stick, ceilings, look);
            }
            catch (Exception ex)
            {
                StandLog.Warn("move_begin", "Stand move begin failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Also called directly by Stop for the local player; an unknown id or a player without a
        /// mover is ignored.
        /// </summary>
        [UnboundRPC]
        public static void SvMoveEnd(int playerID)
        {
            Player player = Util.Players.ById(playerID);
            StandMover mover = player != null ? player.GetComponent<StandMover>() : null;
            if (mover != null)
            {
                mover.End();
            }
        }

        /// <summary>
        /// Adds the component on first use and reuses it afterwards, so starting again replaces the
        /// running mode, timer and parameters.
        /// </summary>
        private static void Begin(int playerID, int kind, float seconds, float speed, float reachOrAccel, float kickOrHeight, bool stick, bool ceilings, string look)
        {
            Player player = Util.Players.ById(playerID);
            if (player == null)
            {
                return;
            }
            StandMover mover = player.GetComponent<StandMover>() ?? player.gameObject.AddComponent<StandMover>();
            mover.Begin(kind, seconds, speed, reachOrAccel, kickOrHeight, stick, ceilings, look ?? "");
        }

        /// <summary>Nearest wall (or ceiling, if allowed) around a point; floors are ignored.</summary>
        internal static bool FindSurface(Vector2 centre, float range, bool ceilings, out Vector2 normal, out float distance)
        {
            normal = Vector2.zero;
            distance = range;
            bool found = false;
            // Keeps the nearest acceptable hit across all probe directions. The best distance
            // starts at range, so only casts that come back shorter count. A hit is rejected if
            // its normal is near zero length or faces upward with y at least 0.7, which marks a
            // floor. A downward-facing ceiling normal with y at most -0.7 is accepted only when
            // ceilings is true. Example: a hit at 0.9 with normal (-1,0) beats a later hit at 1.2.
            for (int i = 0; i < Probe.Length; i++)
            {
                Vector2 hitNormal;
                float hit = Technique.CastTerrain(centre, Probe[i], range, out hitNormal);
                if (hit >= distance || hitNormal.sqrMagnitude < 0.01f || hitNormal.y >= 0.7f)
                {
                    continue;
                }
                if (hitNormal.y <= -0.7f && !ceilings)
                {
                    continue;
                }
                distance = hit;
                normal = hitNormal.normalized;
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Handle to PlayerVelocity's private velocity; Tick reads and writes it. The patch does
        /// nothing when the field lookup returned null.
        /// </summary>
        internal static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");

        /// <summary>
        /// Filled by StandMover.Begin and emptied by End. The FixedUpdate prefix looks movers up
        /// here, and an empty map lets it exit at once.
        /// </summary>
        internal static readonly Dictionary<PlayerVelocity, StandMover> Active = new Dictionary<PlayerVelocity, StandMover>();

        /// <summary>
        /// Eight unit directions: both sides, up, four diagonals (0.7071 is 1/√2) and down.
        /// </summary>
        private static readonly Vector2[] Probe = new Vector2[]
        {
            new Vector2(1f, 0f),
            new Vector2(-1f, 0f),
            new Vector2(0f, 1f),
            new Vector2(0.7071f, 0.7071f),
            new Vector2(-0.7071f, 0.7071f),
            new Vector2(0.7071f, -0.7071f),
            new Vector2(-0.7071f, -0.7071f),
            new Vector2(0f, -1f)
        };
    }

    /// <summary>
    /// Per-player movement state. Update runs every frame on each client for expiry, visuals and
    /// jump capture. Tick runs in the fixed step and changes velocity only for the owner.
    /// </summary>
    public class StandMover : MonoBehaviour
    {
        internal int Kind;
        internal bool OnSurface;
        internal Vector2 Normal = Vector2.right;

        private Player player;
        private CharacterData data;
        /// <summary>
        /// Absolute end time on the Cutscene.Cine.Now clock, which Running compares against.
        /// </summary>
        private float until;
        private float speed;
        /// <summary>
        /// Holds the reach beyond the body radius in wall mode and the horizontal acceleration per
        /// second in riding.
        /// </summary>
        private float reachOrAccel;
        /// <summary>
        /// Holds the jump kick strength in wall mode and the hover height above ground in riding.
        /// </summary>
        private float kickOrHeight;
        /// <summary>
        /// Surface grabs are suppressed until this time after a jump kick, so the kick is not
        /// pulled straight back to the wall.
        /// </summary>
        private float noGrabUntil;
        private float nextSpark;
        private float nextClip;
        private bool stick;
        private bool ceilings;
        /// <summary>
        /// Set from per-frame input in Update and consumed in the fixed step, so a press between
        /// two physics steps is not lost.
        /// </summary>
        private bool jumpQueued;
        private bool clipOn;
        private Vector2 lastPos;
        /// <summary>
        /// Starts far in the past so the 0.12 s grace period in UpdateWall cannot mark a fresh
        /// mover as on a surface.
        /// </summary>
        private float lastSurfaceAt = -10f;
        private string look = "";

        internal bool Running
        {
            get { return Kind != StandMove.None && Cutscene.Cine.Now < until; }
        }

        /// <summary>
        /// Clears per-run flags and registers with Active so Tick starts running. Riding shows its
        /// look immediately, while wall mode plays its clip only once UpdateWall finds a surface.
        /// </summary>
        internal void Begin(int kind, float seconds, float speedValue, float reachOrAccelValue, float kickOrHeightValue, bool stickValue, bool ceilingsValue, string lookValue)
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            Kind = kind;
            until = Cutscene.Cine.Now + seconds;
            speed = speedValue;
            reachOrAccel = reachOrAccelValue;
            kickOrHeight = kickOrHeightValue;
            stick = stickValue;
            ceilings = ceilingsValue;
            look = lookValue ?? "";
            OnSurface = false;
            jumpQueued = false;
            nextClip = 0f;
            clipOn = false;
            if (data != null && data.playerVel != null)
            {
                StandMove.Active[data.playerVel] = this;
            }
            if (kind == StandMove.Riding)
            {
                StartRideLook(seconds);
            }
        }

        /// <summary>
        /// Returns early once Kind is None, so the repeated calls from OnDisable, OnDestroy, Update
        /// and RPCs are harmless. The clip and mount are stopped before Kind is reset, because the
        /// mount check reads Kind and look.
        /// </summary>
        internal void End()
        {
            if (Kind == StandMove.None)
            {
                return;
            }
            if (clipOn)
            {
                StopClip();
            }
            if (Kind == StandMove.Riding && look.StartsWith("mount:"))
            {
                Stands.StandMount.Hide(player);
            }
            Kind = StandMove.None;
            OnSurface = false;
            if (data != null && data.playerVel != null)
            {
                StandMove.Active.Remove(data.playerVel);
            }
        }

        private void OnDisable()
        {
            End();
        }

        private void OnDestroy()
        {
            End();
        }

        /// <summary>
        /// Substring(6) strips the six-character "mount:" prefix. A mount is shown for the whole
        /// duration; otherwise a named clip plays, and clipOn records whether it started so End
        /// knows to cancel it.
        /// </summary>
        private void StartRideLook(float seconds)
        {
            if (look.StartsWith("mount:"))
            {
                Stands.StandMount.Show(player, look.Substring(6), seconds);
                return;
            }
            if (look.Length > 0)
            {
                clipOn = StandSpirit.Play(player, look, seconds, default(Vector2), null);
            }
        }

        /// <summary>
        /// Cancels the spirit only while it is still playing this mover's look, so a different clip
        /// started since then keeps running.
        /// </summary>
        private void StopClip()
        {
            clipOn = false;
            StandSpirit spirit = StandSpirit.Of(player);
            if (spirit != null && StandSpirit.IsPlaying(player, look))
            {
                spirit.Cancel();
            }
        }

        private void Update()
        {
            try
            {
                if (Kind == StandMove.None)
                {
                    return;
                }
                // Expiry, missing data or death ends the mover here; an exception also ends it, so
                // a failing mover cannot keep steering the player.
                if (!Running || data == null || data.dead)
                {
                    End();
                    return;
                }
                if (Kind == StandMove.Wall)
                {
                    UpdateWall();
                }
                // jumpWasPressed holds only for the frame it happened, so it is latched until
                // WallVelocity consumes it.
                if (Util.Players.IsLocal(data) && data.input != null && data.input.jumpWasPressed)
                {
                    jumpQueued = true;
                }
            }
            catch (Exception ex)
            {
                StandLog.Warn("mover_update", "Stand mover update failed: " + ex.Message);
                End();
            }
        }

        /// <summary>
        /// Runs on every client to keep OnSurface, Normal and the effects current. OnSurface stays
        /// true for 0.12 s after the last hit: found at 5.00 and lost at 5.05 still counts, but by
        /// 5.13 it does not. During noGrabUntil no search runs at all.
        /// </summary>
        private void UpdateWall()
        {
            float radius = Util.Players.Radius(player);
            Vector2 normal = Vector2.zero;
            float distance;
            bool found = Cutscene.Cine.Now >= noGrabUntil && StandMove.FindSurface(transform.position, radius + reachOrAccel, ceilings, out normal, out distance);
            if (found)
            {
                Normal = normal;
                lastSurfaceAt = Cutscene.Cine.Now;
            }
            OnSurface = found || Cutscene.Cine.Now - lastSurfaceAt < 0.12f;

            StandSpirit spirit = StandSpirit.Of(player);
            if (spirit != null)
            {
                spirit.SetWall(Normal);
            }

            // While the player is on a surface, the clip is rechecked every 0.25 s and restarted
            // for the remaining time, at least 0.1 s, if it stopped.
            if (OnSurface && look.Length > 0 && Cutscene.Cine.Now >= nextClip)
            {
                nextClip = Cutscene.Cine.Now + 0.25f;
                if (!StandSpirit.IsPlaying(player, look))
                {
                    clipOn = StandSpirit.Play(player, look, Mathf.Max(0.1f, until - Cutscene.Cine.Now), default(Vector2), null);
                }
            }
            else if (!OnSurface && clipOn)
            {
                // Resetting nextClip lets the clip restart on the first frame the player touches a
                // surface again.
                StopClip();
                nextClip = 0f;
            }

            // Every 0.12 s, while the player is visible, compares the current position with the
            // previous sample. Movement above 0.02 units (squared 0.0004) emits sparks at the body
            // edge facing the wall, aimed against the motion and pushed out along the normal.
            if (OnSurface && Cutscene.Cine.Now >= nextSpark && BodyVisibility.Visible(player))
            {
                Vector2 moved = (Vector2)transform.position - lastPos;
                lastPos = transform.position;
                nextSpark = Cutscene.Cine.Now + 0.12f;
                if (moved.sqrMagnitude > 0.0004f)
                {
                    Vector2 contact = (Vector2)transform.position - Normal * radius;
                    Color theme = StandRules.Theme(player);
                    Fx.Sparks(contact, -moved.normalized + Normal * 0.6f, 50f, 2, 2f, 5f, new Color(theme.r, theme.g, theme.b, 0.7f), 0.18f, 0.08f);
                }
            }
        }

        /// <summary>
        /// Called from the FixedUpdate prefix, before the game applies its own step. Time is scaled
        /// by TimeHandler.timeScale with negatives treated as 0, so a zero step leaves velocity
        /// alone. Input longer than 1 is normalised, so (1,1) becomes about (0.707,0.707).
        /// </summary>
        internal void Tick(PlayerVelocity pv)
        {
            if (!Running || data == null || data.dead || !data.isPlaying || !Util.Players.IsLocal(data))
            {
                return;
            }
            if (TimeStop.IsFrozen(player) || data.isStunned)
            {
                return;
            }
            float dt = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            if (dt <= 0f)
            {
                return;
            }
            Vector2 velocity = (Vector2)StandMove.VelocityField.GetValue(pv);
            Vector2 move = data.input != null ? (Vector2)data.input.direction : Vector2.zero;
            if (move.sqrMagnitude > 1f)
            {
                move.Normalize();
            }
            if (Kind == StandMove.Wall)
            {
                velocity = WallVelocity(velocity, move, dt);
            }
            else if (Kind == StandMove.Riding)
            {
                velocity = RideVelocity(velocity, move, dt);
            }
            StandMove.VelocityField.SetValue(pv, velocity);
        }

        /// <summary>
        /// During the no-grab window, velocity passes through so a kick keeps its momentum. Without
        /// a surface, a queued jump is dropped so it cannot fire on the next grab. A jump adds
        /// normal × kick and blocks grabbing for 0.3 s.
        /// </summary>
        private Vector2 WallVelocity(Vector2 v, Vector2 move, float dt)
        {
            float radius = Util.Players.Radius(player);
            if (Cutscene.Cine.Now < noGrabUntil)
            {
                return v;
            }
            Vector2 normal;
            float distance;
            if (!StandMove.FindSurface(transform.position, radius + reachOrAccel, ceilings, out normal, out distance))
            {
                jumpQueued = false;
                return v;
            }
            if (jumpQueued)
            {
                jumpQueued = false;
                noGrabUntil = Cutscene.Cine.Now + 0.3f;
                return v + normal * kickOrHeight;
            }
            // The tangent is the normal rotated a quarter turn. For a wall on the right, normal
            // (-1,0) gives tangent (0,-1), so pressing up produces crawl = -speed and moves the
            // player upward. Stick mode removes the crawl entirely.
            Vector2 tangent = new Vector2(-normal.y, normal.x);
            float crawl = stick ? 0f : Vector2.Dot(move, tangent) * speed;
            float gap = distance - radius;
            // Replaces the incoming velocity. The pull toward the wall is clamp(gap·12+1.5, -6,
            // 8), with radius 0.5 assumed in these examples: a distance of 0.7 gives gap 0.2 and a
            // pull of 3.9, while 0.3 gives -0.9, which pushes away. Rest is at gap -0.125.
            Vector2 result = tangent * crawl - normal * Mathf.Clamp(gap * 12f + 1.5f, -6f, 8f);
            // Resetting sinceGrounded keeps the player treated as freshly grounded while clinging.
            data.sinceGrounded = 0f;
            return result + Vector2.up * (20f * dt);
        }

        /// <summary>
        /// Horizontal speed eases toward input × speed at reachOrAccel per second; with accel 40
        /// and dt 0.02 it changes by 0.8 per step. The hover applies only for a positive height and
        /// when v.y is below 2, so a stronger upward launch is left intact.
        /// </summary>
        private Vector2 RideVelocity(Vector2 v, Vector2 move, float dt)
        {
            v.x = Mathf.MoveTowards(v.x, move.x * speed, reachOrAccel * dt);
            if (kickOrHeight > 0f && v.y < 2f)
            {
                float radius = Util.Players.Radius(player);
                Vector2 groundNormal;
                // The ray reaches 0.8 past the target height, and only ground whose normal has y
                // above 0.5 counts. With radius 0.5 and height 1.5, ground at 1.5 gives offset
                // 0.5, so v.y is 7 plus 20·dt; ground at 2.5 gives -7, which clamps to -6.
                float ground = Technique.CastTerrain(transform.position, Vector2.down, radius + kickOrHeight + 0.8f, out groundNormal);
                if (ground < radius + kickOrHeight + 0.8f && groundNormal.y > 0.5f)
                {
                    float offset = radius + kickOrHeight - ground;
                    v.y = Mathf.Clamp(offset * 14f, -6f, 9f) + 20f * dt;
                    data.sinceGrounded = 0f;
                }
            }
            return v;
        }
    }

    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class StandMovePatch
    {
        /// <summary>
        /// Runs before every PlayerVelocity.FixedUpdate. Failures are logged instead of thrown, so
        /// the game's physics step still runs.
        /// </summary>
        private static void Prefix(PlayerVelocity __instance)
        {
            if (StandMove.Active.Count == 0 || __instance == null || StandMove.VelocityField == null)
            {
                return;
            }
            try
            {
                StandMover mover;
                if (StandMove.Active.TryGetValue(__instance, out mover) && mover != null)
                {
                    mover.Tick(__instance);
                }
            }
            catch (Exception ex)
            {
                StandLog.Warn("move_tick", "Stand move tick failed: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Registry of Stand cards: base Stands, their upgrades and what each upgrade needs,
    /// plus pick rules, current form and theme colour of a player.
    /// </summary>
    internal static class StandRules
    {
        /// <summary>
        /// Optional hook that supplies an extra form; its result counts only when it names a
        /// registered Stand.
        /// </summary>
        internal static Func<Player, string> ExtraForm;

        /// <summary>
        /// Cap on Stand cards of any kind, bases and upgrades alike, checked only when a base card
        /// is offered. Allowed treats a value below 1 as 1.
        /// </summary>
        internal static int MaxStandCards = 4;

        private static readonly Dictionary<string, Entry> ByTitle = new Dictionary<string, Entry>();
        /// <summary>
        /// Cleared on every registration, because any new entry can change an ancestor set.
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> AncestorCache = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// Titles of which a player may hold only one; owning any of them blocks the others in the
        /// set.
        /// </summary>
        private static readonly HashSet<string> OverHeavenTitles = new HashSet<string>();

        internal static void OverHeaven(params string[] titles)
        {
            if (titles == null)
            {
                return;
            }
            foreach (string title in titles)
            {
                if (!string.IsNullOrEmpty(title))
                {
                    OverHeavenTitles.Add(title);
                }
            }
        }

        /// <summary>
        /// Re-registering a title replaces the old entry and logs once for that title.
        /// </summary>
        internal static void Base(string title, Color theme)
        {
            if (string.IsNullOrEmpty(title))
            {
                return;
            }
            if (ByTitle.ContainsKey(title))
            {
                StandLog.Once("dup_" + title, "'" + title + "' was registered twice; the last registration wins.");
            }
            ByTitle[title] = new Entry { Title = title, IsBase = true, Tint = theme, HasTint = true };
            AncestorCache.Clear();
        }

        /// <summary>
        /// Needs lists alternatives: Allowed accepts any one of them, while Depth, RootOf and Theme
        /// follow only Needs[0]. Null or empty needs are ignored without logging. Without a tint,
        /// HasTint stays false so Theme keeps walking toward the base.
        /// </summary>
        internal static void Upgrade(string title, string[] needs, Color? tint = null)
        {
            if (string.IsNullOrEmpty(title) || needs == null || needs.Length == 0)
            {
                return;
            }
            if (ByTitle.ContainsKey(title))
            {
                StandLog.Once("dup_" + title, "'" + title + "' was registered twice; the last registration wins.");
            }
            ByTitle[title] = new Entry
            {
                Title = title,
                IsBase = false,
                Needs = needs,
                Tint = tint ?? Color.white,
                HasTint = tint.HasValue
            };
            AncestorCache.Clear();
        }

        internal static void Upgrade(string title, string need, Color? tint = null)
        {
            Upgrade(title, new string[] { need }, tint);
        }

        internal static bool IsStand(string title)
        {
            return title != null && ByTitle.ContainsKey(title);
        }

        internal static bool IsBase(string title)
        {
            Entry entry;
            return title != null && ByTitle.TryGetValue(title, out entry) && entry.IsBase;
        }

        internal static bool IsUpgrade(string title)
        {
            Entry entry;
            return title != null && ByTitle.TryGetValue(title, out entry) && !entry.IsBase;
        }

        /// <summary>
        /// Cards not in the registry, and null arguments, are always allowed. A base needs room
        /// under the cap; for example, with a cap of 4, holding 4 Stand cards blocks further bases.
        /// An upgrade needs any one of its Needs, so needs {A,B} with B held passes, and an
        /// over-Heaven title is refused once any over-Heaven card is held.
        /// </summary>
        internal static bool Allowed(CardInfo card, Player p)
        {
            Entry entry;
            if (card == null || p == null || !ByTitle.TryGetValue(card.cardName, out entry))
            {
                return true;
            }
            if (entry.IsBase)
            {
                return StandCards(p) < Mathf.Max(1, MaxStandCards);
            }
            if (OverHeavenTitles.Contains(entry.Title) && OwnsOverHeaven(p))
            {
                return false;
            }
            foreach (string need in entry.Needs)
            {
                if (CardGate.Has(p, need))
                {
                    return true;
                }
            }
            return false;
        }

        internal static bool Owns(Player p, string title)
        {
            return CardGate.Has(p, title);
        }

        /// <summary>
        /// Returns the first base card in the player's card order.
        /// </summary>
        internal static string StandOf(Player p)
        {
            if (p == null || p.data == null || p.data.currentCards == null)
            {
                return null;
            }
            foreach (CardInfo card in p.data.currentCards)
            {
                if (card != null && IsBase(card.cardName))
                {
                    return card.cardName;
                }
            }
            return null;
        }

        internal static bool HasStand(Player p)
        {
            return StandOf(p) != null;
        }

        /// <summary>
        /// Returns the first holder in PlayerManager order.
        /// </summary>
        internal static Player OwnerOf(string title)
        {
            PlayerManager manager = PlayerManager.instance;
            if (manager == null || manager.players == null)
            {
                return null;
            }
            foreach (Player player in manager.players)
            {
                if (player != null && CardGate.Has(player, title))
                {
                    return player;
                }
            }
            return null;
        }

        /// <summary>
        /// True only when a held upgrade has this title anywhere in its full ancestor set, so
        /// holding just the base gives false.
        /// </summary>
        internal static bool Evolved(Player p, string title)
        {
            if (p == null || p.data == null || p.data.currentCards == null || title == null)
            {
                return false;
            }
            foreach (CardInfo card in p.data.currentCards)
            {
                if (card != null && IsUpgrade(card.cardName) && Ancestors(card.cardName).Contains(title))
                {
                    return true;
                }
            }
            return false;
        }

        internal static string ExtraFormOf(Player p)
        {
            if (ExtraForm == null || p == null)
            {
                return null;
            }
            try
            {
                string form = ExtraForm(p);
                return IsStand(form) ? form : null;
            }
            catch (Exception ex)
            {
                StandLog.Once("extra_form", "Extra Stand form lookup failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>The deepest Stand form the player holds.</summary>
        internal static string Form(Player p)
        {
            // The highest Depth wins, and ties go to the later card because of >=. The extra form
            // is consulted only when the player already holds a Stand card, and it also wins ties.
            if (p == null || p.data == null || p.data.currentCards == null)
            {
                return null;
            }
            string form = null;
            int depth = -1;
            foreach (CardInfo card in p.data.currentCards)
            {
                if (card != null && IsStand(card.cardName))
                {
                    int cardDepth = Depth(card.cardName);
                    if (cardDepth >= depth)
                    {
                        form = card.cardName;
                        depth = cardDepth;
                    }
                }
            }
            string extra = form != null ? ExtraFormOf(p) : null;
            if (extra != null && Depth(extra) >= depth)
            {
                form = extra;
            }
            return form;
        }

        /// <summary>
        /// Counts Needs[0] links until a base, an unregistered title or 16 steps; the limit ends
        /// cyclic chains. With base A, B needing A and C needing {B,X}, Depth(C) is 2. Unregistered
        /// titles give -1.
        /// </summary>
        internal static int Depth(string title)
        {
            if (!IsStand(title))
            {
                return -1;
            }
            int depth = 0;
            string current = title;
            for (int i = 0; i < 16; i++)
            {
                Entry entry;
                if (!ByTitle.TryGetValue(current, out entry) || entry.IsBase || entry.Needs.Length == 0)
                {
                    break;
                }
                current = entry.Needs[0];
                depth++;
            }
            return depth;
        }

        /// <summary>
        /// Follows Needs[0] to the base. It returns the title itself for a base, and the first
        /// unregistered name if the chain leaves the registry.
        /// </summary>
        internal static string RootOf(string title)
        {
            string current = title;
            for (int i = 0; i < 16; i++)
            {
                Entry entry;
                if (current == null || !ByTitle.TryGetValue(current, out entry) || entry.IsBase || entry.Needs.Length == 0)
                {
                    return current;
                }
                current = entry.Needs[0];
            }
            return current;
        }

        /// <summary>
        /// Returns the first explicit tint on the way from the current form toward its base, so an
        /// untinted C under a tinted B takes B's colour. With no form or no tint it falls back to
        /// pale blue.
        /// </summary>
        internal static Color Theme(Player p)
        {
            string current = Form(p);
            for (int i = 0; i < 16 && current != null; i++)
            {
                Entry entry;
                if (!ByTitle.TryGetValue(current, out entry))
                {
                    break;
                }
                if (entry.HasTint)
                {
                    return entry.Tint;
                }
                if (entry.IsBase || entry.Needs.Length == 0)
                {
                    break;
                }
                current = entry.Needs[0];
            }
            return new Color(0.75f, 0.8f, 1f, 1f);
        }

        /// <summary>
        /// Registered card names joined by '|' in card order, duplicates included; for example
        /// "A|B". Empty when none are held.
        /// </summary>
        internal static string Signature(Player p)
        {
            if (p == null || p.data == null || p.data.currentCards == null || ByTitle.Count == 0)
            {
                return "";
            }
            StringBuilder builder = null;
            foreach (CardInfo card in p.data.currentCards)
            {
                if (card != null && ByTitle.ContainsKey(card.cardName))
                {
                    if (builder == null)
                    {
                        builder = new StringBuilder();
                    }
                    else
                    {
                        builder.Append('|');
                    }
                    builder.Append(card.cardName);
                }
            }
            return builder == null ? "" : builder.ToString();
        }

        /// <summary>
        /// Counts base and upgrade cards, each copy separately.
        /// </summary>
        internal static int StandCards(Player p)
        {
            if (p == null || p.data == null || p.data.currentCards == null)
            {
                return 0;
            }
            int count = 0;
            foreach (CardInfo card in p.data.currentCards)
            {
                if (card != null && ByTitle.ContainsKey(card.cardName))
                {
                    count++;
                }
            }
            return count;
        }

        private static bool OwnsOverHeaven(Player p)
        {
            if (p.data == null || p.data.currentCards == null)
            {
                return false;
            }
            foreach (CardInfo card in p.data.currentCards)
            {
                if (card != null && OverHeavenTitles.Contains(card.cardName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Depth-first walk over every need, not only the first. Add returning false stops cycles
        /// and repeats, and bases are collected but not expanded. The title itself is excluded
        /// unless a cycle returns to it, and results stay cached until the next registration.
        /// </summary>
        private static HashSet<string> Ancestors(string title)
        {
            HashSet<string> ancestors;
            if (AncestorCache.TryGetValue(title, out ancestors))
            {
                return ancestors;
            }
            ancestors = new HashSet<string>();
            Stack<string> pending = new Stack<string>();
            pending.Push(title);
            while (pending.Count > 0)
            {
                Entry entry;
                if (ByTitle.TryGetValue(pending.Pop(), out entry) && !entry.IsBase)
                {
                    foreach (string need in entry.Needs)
                    {
                        if (need != null && ancestors.Add(need))
                        {
                            pending.Push(need);
                        }
                    }
                }
            }
            AncestorCache[title] = ancestors;
            return ancestors;
        }

        private sealed class Entry
        {
            public string Title;
            public bool IsBase;
            public bool HasTint;
            /// <summary>
            /// An empty default makes Needs.Length 0 for bases, which ends the chain walks.
            /// </summary>
            public string[] Needs = new string[0];
            public Color Tint = Color.white;
        }
    }

    /// <summary>
    /// Settings for a rush; each field keeps the default shown unless the caller sets it. OnHit
    /// takes two players and an int, and OnEnd takes one player.
    /// </summary>
    internal sealed class RushSpec
    {
        public int Hits = 10;
        public float Seconds = 1.2f;
        public float Damage = 5f;
        public bool ScaleWithGun = true;
        public float Length = 2.8f;
        public float Width = 1.8f;
        public float Knock = 1.5f;
        public float FinalKnock = 14f;
        public bool FollowAim = true;
        public bool Unblockable;
        public string HitSound;
        public System.Action<Player, Player, int> OnHit;
        public System.Action<Player> OnEnd;
    }
}
