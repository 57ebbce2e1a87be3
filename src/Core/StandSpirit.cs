using System;
using System.Collections.Generic;
using StandverseCards.Cutscene;
using StandverseCards.Stands;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Core
{
    /// <summary>
    /// A player's Stand, drawn in the world: a translucent figure in the card's theme that
    /// hovers beside its owner and, when posed, strikes toward a point, rushes, gestures on
    /// activation and plays scripted clips. It is only shown where the owner's body is visible.
    /// <para>
    /// When a design's sprites load, the Stand is that designed figure; otherwise a procedural
    /// glow silhouette, tinted to the theme, is built at runtime. Each instance owns its own
    /// objects; nothing is shared between players.
    /// </para>
    /// </summary>
    public class StandSpirit : MonoBehaviour
    {
        private static Sprite silhouette;

        private Player player;
        private CharacterData data;
        private GameObject root;
        private Color theme = new Color(0.75f, 0.80f, 1f, 1f);
        private Color tint;
        private Color lastWispColor;
        private bool tintOverride;
        private bool manualHidden;
        private bool snap = true;
        private bool sortedFront;
        private bool contactDone;

        // The Stand's own state: where it is, what it is doing.
        private Vector2 pos;
        private Vector2 poseTarget;
        private Vector2 poseDir = Vector2.right;
        private float clock;
        private Pose pose = Pose.Idle;
        private float poseClock;
        private float poseLen;
        private float facing = 1f;
        private float scale = 1f;
        private float flashAt = -10f;
        private float flashStrength = 1f;
        private float nextStreak;
        private float nextSort;

        // Script-driven clips played by a designed figure, and where they anchor it
        private int clipIndex = -1;
        private int clipAnchor;
        private Vector2 clipDir = Vector2.right;
        private bool clipFront;
        private bool clipHasDir;
        private Vector2 ownerVel;
        private Vector2 lastOwner;
        private Player targetPlayer;
        private bool chasing;
        private Vector2 wallNormal = Vector2.right;

        // Designed figure (StandDesigns): when a design's sprites load, the Stand is the
        // designed modular figure (see StandFigure/StandPoser) and the glow body never
        // builds. Null = legacy glow fallback
        private StandDesign design;
        private string designAtlas;
        private StandFigure figure;
        private bool designDirty = true;
        private float fsX = 1f;
        private float fsY = 1f;

        // Follow spring velocity: drives the designed figure's drag and wind-back
        private Vector2 vel;

        // Legacy glow parts (children of the root, so they follow its scale): halo, body,
        // aura core and heart, then arms and fists for the strike/rush silhouette.
        private static readonly int[] LegacyOffsets = { 0, 1, 2, 3, 4, 4, 5, 5 };
        private SpriteRenderer halo, body, core, heart, armL, armR, fistL, fistR;
        private SpriteRenderer[] legacyParts;
        private ParticleSystem wisps;
        private Vector2 handL, handR;
        private bool switching;

        private static readonly List<StandSpirit> All = new List<StandSpirit>();

        private enum Pose { Idle, Strike, Rush, Gesture, Clip }
        private const float Tau = 6.2831855f;
        private static bool hooked;

        // Where a clip places the figure
        private const int AnchorFront = 1;
        private const int AnchorOwner = 2;
        private const int AnchorSaddle = 3;
        private const int AnchorTarget = 4;
        private const int AnchorWall = 5;

        /// <summary>The player's Stand instance, or null when they have none (or have left).</summary>
        internal static StandSpirit Of(Player p)
        {
            return p != null ? p.GetComponent<StandSpirit>() : null;
        }

        /// <summary>
        /// Where to aim at a player's Stand: its chest. Falls back to a point above the
        /// body's center when the Stand is not shown.
        /// </summary>
        internal static Vector2 PositionOf(Player p)
        {
            StandSpirit s = Of(p);
            if (s != null && s.root != null && s.root.activeSelf)
            {
                return s.Position;
            }

            return p != null ? (Vector2)p.transform.position + Vector2.up * 0.9f : Vector2.zero;
        }

        /// <summary>
        /// The point a Stand-born shot leaves from: the tip of the posed fist, or just ahead
        /// of the Stand when it is relaxed. Falls back to just above the player's body when
        /// the Stand is hidden.
        /// </summary>
        internal static Vector2 FrontOf(Player p)
        {
            StandSpirit s = Of(p);
            if (s != null && s.root != null && s.root.activeSelf)
            {
                return s.Front;
            }

            return p != null ? (Vector2)p.transform.position + Vector2.up * 0.4f : Vector2.zero;
        }

        /// <summary>
        /// True while this player's Stand is performing exactly this clip.
        /// </summary>
        internal static bool IsPlaying(Player p, string clip)
        {
            StandSpirit s = Of(p);
            // Bounds are checked because a design switch can leave clipIndex pointing into a
            // shorter clip list.
            return s != null && s.pose == Pose.Clip && s.design != null
                && s.clipIndex >= 0 && s.clipIndex < s.design.ClipList.Length
                && s.design.ClipList[s.clipIndex].Name == clip;
        }

        internal static bool Play(Player p, string clip, float seconds,
            Vector2 direction = default(Vector2), Player target = null)
        {
            StandSpirit s = Of(p);
            return s != null && s.PlayClip(clip, seconds, direction, target);
        }

        /// <summary>
        /// Plays a clip aimed from the owner toward a world spot and makes that spot the
        /// clip's target, so a clip anchored on its target goes there.
        /// </summary>
        internal static bool PlayAt(Player p, string clip, float seconds, Vector2 worldPoint)
        {
            StandSpirit s = Of(p);
            if (s == null)
            {
                return false;
            }

            Vector2 at = p.transform.position;
            bool played = s.PlayClip(clip, seconds, worldPoint - at, null);
            if (played)
            {
                // Overrides the 3-unit default target PlayClip sets, so a target-anchored clip
                // goes to the exact spot.
                s.poseTarget = worldPoint;
            }

            return played;
        }

        /// <summary>
        /// The Stand's anchored position. Deliberately not <see cref="Position"/>
        /// (its chest offset swings with the figure's sway).
        /// </summary>
        internal static Vector2 RootOf(Player p)
        {
            StandSpirit s = Of(p);
            if (s != null && s.root != null && s.root.activeSelf)
            {
                return s.pos;
            }

            return p != null ? (Vector2)p.transform.position : Vector2.zero;
        }

        /// <summary>
        /// Moves the Stand's anchor to a world spot without animating anything; the follow
        /// spring then carries it back toward where it belongs.
        /// </summary>
        internal static void Relocate(Player p, Vector2 worldPoint)
        {
            StandSpirit s = Of(p);
            if (s != null)
            {
                s.pos = worldPoint;
                // Clearing snap keeps the next frame from pulling the Stand straight back to its
                // target; it glides back instead.
                s.snap = false;
            }
        }

        /// <summary>Where the Stand is, at chest height.</summary>
        internal Vector2 Position
        {
            get
            {
                if (figure == null)
                {
                    return pos + Vector2.up * 0.35f * scale;
                }

                // the chest, where StandOrbs hover and Stand-born shots leave from
                Vector2 ch = figure.P.BakePoint(design.Style.ChestX, design.Style.ChestY);
                // The chest point is in figure units and is mirrored and stretched like the root,
                // including the breathing scale.
                return pos + new Vector2(facing * ch.x * fsX, ch.y * fsY);
            }
        }

        /// <summary>
        /// The projectile origin: while the Stand strikes, rushes or plays a clip, the tip
        /// of its fist; otherwise a point just ahead of its chest.
        /// </summary>
        internal Vector2 Front
        {
            get
            {
                bool posed = pose == Pose.Strike || pose == Pose.Rush || pose == Pose.Clip;
                if (!posed)
                {
                    return Position + new Vector2(facing * 0.55f * scale, -0.1f * scale);
                }

                // the projectile leaves the fist the mode fires from, on the figure too
                if (figure != null)
                {
                    // Fist 0 is always used for the figure, whichever way it faces.
                    Vector2 tip = figure.P.FistTip(0);
                    return pos + new Vector2(facing * tip.x * fsX, tip.y * fsY);
                }

                // The legacy lead fist is the right one when facing right, matching PlaceArms.
                return facing >= 0f ? handR : handL;
            }
        }

        /// <summary>True while the Stand is posing for effect (strike, scripted rush or clip).</summary>
        internal bool Posing { get { return pose == Pose.Strike || pose == Pose.Rush || (pose == Pose.Clip && clipFront); } }

        /// <summary>Re-tints the Stand to a new theme; its design is looked up again next frame.</summary>
        internal Color Theme
        {
            get { return theme; }
            set { theme = value; designDirty = true; }
        }

        /// <summary>
        /// Overrides the Stand's tint until <see cref="ResetTint"/>, for a card's own scripted
        /// beats. Nothing restores the card theme except that reset.
        /// </summary>
        internal void SetTint(Color c)
        {
            tint = c;
            tintOverride = true;
        }

        internal void ResetTint()
        {
            tintOverride = false;
        }

        internal void Show()
        {
            manualHidden = false;
        }

        internal void Hide()
        {
            manualHidden = true;
        }

        /// <summary>Brief bright flash, the Stand's acknowledgement that its owner just called it.</summary>
        internal void Flash(float strength = 1f)
        {
            flashAt = Cine.Now;
            flashStrength = Mathf.Clamp(strength, 0.1f, 2f);
            if (Visible())
            {
                Fx.Ring(Position, 0.4f * scale, 3f * scale, Lit(0.5f, 0.8f), 0.3f);
            }

            // accepting a command is felt - the figure's gesture plays on activation
            // (never over a posed silhouette)
            if (figure != null && pose == Pose.Idle && design.Gesture != null)
            {
                // The gesture time is kept to at least 0.1 s so a zero style value still plays a
                // visible gesture.
                Begin(Pose.Gesture, Mathf.Max(0.1f, design.Style.GestureTime));
            }
        }

        /// <summary>Fires a visible strike toward a point (MoveMode.Strike).</summary>
        internal void Strike(Vector2 worldPoint, float seconds = 0.35f)
        {
            Begin(Pose.Strike, Mathf.Clamp(seconds, 0.12f, 3f));
            poseTarget = worldPoint;
            contactDone = false;
        }

        /// <summary>
        /// Strikes a player and keeps tracking them for the whole strike, so the Stand's fist
        /// stays on even a target that keeps moving.
        /// </summary>
        internal void StrikeAt(Player target, float seconds = 0.35f)
        {
            // Without a target, it strikes wherever the last pose aimed.
            Strike(target != null ? (Vector2)target.transform.position : poseTarget, seconds);
            // Set after Strike, because Begin clears targetPlayer.
            targetPlayer = target;
        }

        /// <summary>
        /// Rushes ahead of its owner along a direction (MoveMode.Rush) for the given time.
        /// </summary>
        internal void Rush(Vector2 direction, float seconds)
        {
            Begin(Pose.Rush, Mathf.Clamp(seconds, 0.1f, 5f));
            SetRushDirection(direction);
        }

        /// <summary>
        /// A rush that hunts its target down instead of running a fixed direction: the Stand
        /// heads at the player and keeps re-aiming at them while the rush lasts.
        /// </summary>
        internal void Chase(Player target, float seconds)
        {
            if (target == null)
            {
                return;
            }

            Begin(Pose.Rush, Mathf.Clamp(seconds, 0.1f, 5f));
            targetPlayer = target;
            chasing = true;
            // The heading is taken from the owner, not the Stand, matching how TrackTarget
            // re-aims.
            Vector2 heading = (Vector2)target.transform.position - (Vector2)player.transform.position;
            SetRushDirection(heading);
        }

        internal void SetRushDirection(Vector2 direction)
        {
            poseDir = direction.sqrMagnitude > 0.0001f ? direction.normalized : Vector2.right;
        }

        internal bool PlayClip(string clip, float seconds, Vector2 direction, Player target)
        {
            // a figure with its own clip wins - the Stand switches to one that has it
            int found = figure != null && design != null ? design.ClipIndex(clip) : -1;
            // The switching guard stops recursion, since Build inside SwitchFor plays "summon"
            // through PlayClip.
            if (found < 0 && !switching && SwitchFor(clip))
            {
                // SwitchFor returns true only when a figure was built, so the design is non-null
                // here.
                found = design.ClipIndex(clip);
            }

            // This also covers a switch that found a design but could not build it, for example
            // while the Stand is hidden.
            if (figure == null || design == null)
            {
                // no designed Stand to clip: keep the old reaction on the "system" clips
                if (clip == "summon" || clip == "timestop")
                {
                    Flash(1.2f);
                }

                return false;
            }

            if (found < 0)
            {
                StandLog.Once("clip_missing_" + design.Key + "_" + clip,
                    "Stand figure '" + design.Key + "' has no clip '" + clip + "'.");
                return false;
            }

            StandClipDef def = design.ClipList[found];
            // Begin clears clipIndex and the target, so clip state must be set after it, not
            // before.
            Begin(Pose.Clip, Mathf.Clamp(seconds, 0.1f, 30f));
            clipIndex = found;
            clipAnchor = def.Anchor;
            clipFront = def.Front;
            clipHasDir = direction.sqrMagnitude > 0.0001f;
            if (clipHasDir)
            {
                clipDir = direction.normalized;
            }

            targetPlayer = target;
            poseTarget = target != null ? (Vector2)target.transform.position
                : (Vector2)player.transform.position + clipDir * 3f;
            StandLog.Once("clip_" + clip, string.Format("Stand clip '{0}' played for the first time ({1}, {2:0.00}s).",
                clip, design.Key, seconds));
            return true;
        }

        /// <summary>
        /// The wall normal a wall-anchored clip hugs (the Stand leans out to the owner's
        /// side of it).
        /// </summary>
        internal void SetWall(Vector2 normal)
        {
            if (normal.sqrMagnitude > 0.01f)
            {
                wallNormal = normal.normalized;
            }
        }

        internal void Cancel()
        {
            pose = Pose.Idle;
            poseClock = 0f;
            // nextSort 0 forces a re-sort on the next frame, so the Stand drops back behind the
            // body at once.
            nextSort = 0f;
            clipIndex = -1;
            targetPlayer = null;
            chasing = false;
        }

        /// <summary>
        /// Every new pose drops the previous target and chase; callers that need a target set it
        /// after Begin.
        /// </summary>
        private void Begin(Pose p, float seconds)
        {
            pose = p;
            poseClock = 0f;
            poseLen = seconds;
            nextSort = 0f;
            clipIndex = -1;
            targetPlayer = null;
            chasing = false;
        }

        /// <summary>
        /// Stands down immediately (round reset, rematch): no pose, no targets, back on the
        /// default idle, hide/flash/tint reset, placed beside its owner next frame instead of
        /// gliding in from wherever it was.
        /// </summary>
        internal static void ResetAll()
        {
            foreach (StandSpirit spirit in All)
            {
                if (spirit == null)
                {
                    continue;
                }

                spirit.Cancel();
                spirit.manualHidden = false;
                spirit.tintOverride = false;
                spirit.flashAt = -10f;
                spirit.snap = true;
            }

            try { StandMove.ResetAllLocal(); }
            catch (Exception e) { StandLog.Warn("reset_move", "Stand move reset: " + e.Message); }

            // Stand machinery the round reset must release too: spin locks and mounts
            try
            {
                foreach (StandSpinLock c in UnityEngine.Object.FindObjectsOfType<StandSpinLock>())
                {
                    c.Release();
                }

                foreach (StandverseCards.Stands.StandMount m
                    in UnityEngine.Object.FindObjectsOfType<StandverseCards.Stands.StandMount>())
                {
                    StandverseCards.Stands.StandMount.Hide(m.GetComponent<Player>());
                }
            }
            catch (Exception e) { StandLog.Warn("reset_fx", "Stand v2 visuals reset: " + e.Message); }
        }

        private void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            All.Add(this);
            // The static event is subscribed once for all instances and never removed; the handler
            // looks up the caster's Stand itself.
            if (!hooked)
            {
                hooked = true;
                TimeStop.Began += OnTimeStopBegan;
            }
        }

        private static void OnTimeStopBegan(Player caster)
        {
            try
            {
                StandSpirit s = Of(caster);
                // Only designed figures react; the legacy fallback is left alone here.
                if (s != null && s.figure != null)
                {
                    // the caster's Stand plays its time-stop clip
                    s.PlayClip("timestop", 0.9f, default(Vector2), null);
                }
            }
            catch (Exception e) { StandLog.Warn("spirit_ts_clip", "Stand time-stop clip failed: " + e.Message); }
        }

        private void OnEnable()
        {
            // re-enabled: appear beside the owner instead of gliding in
            snap = true;
        }

        private void OnDisable()
        {
            // drop any pose so nothing resumes when the Stand is shown again
            pose = Pose.Idle;
            poseClock = 0f;
            clipIndex = -1;
            targetPlayer = null;
            chasing = false;
            if (root != null)
            {
                root.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
            Teardown();
        }

        private bool Visible()
        {
            float opacity = StandCore.SpiritOpacity != null ? StandCore.SpiritOpacity.Value : 1f;
            // Any of these conditions hides the whole Stand; an opacity of 0.01 or less counts as
            // switched off.
            return !manualHidden && opacity > 0.01f && player != null && data != null && !data.dead
                && player.gameObject.activeInHierarchy && BodyVisibility.Visible(player);
        }

        /// <summary>The Stand's active renderers, or null while it is not shown.</summary>
        internal Renderer[] StopLookRenderers()
        {
            return root != null && root.activeInHierarchy ? root.GetComponentsInChildren<Renderer>(false) : null;
        }

        private void LateUpdate()
        {
            try
            {
                // Cleared before resolving, so Build can set it again when the art fails to load
                // and the lookup retries next frame.
                if (designDirty)
                {
                    designDirty = false;
                    ResolveDesign();
                }

                bool show = Visible();
                // The root is built lazily, only once the Stand is first visible, and again after
                // every teardown.
                if (root == null)
                {
                    if (show)
                    {
                        Build();
                    }
                    else
                    {
                        return;
                    }
                }

                if (root.activeSelf != show)
                {
                    root.SetActive(show);
                    if (show)
                    {
                        // Reappearing places the Stand beside its owner instead of gliding in from
                        // where it was hidden.
                        snap = true;
                    }
                }

                if (!show)
                {
                    return;
                }

                bool frozen = TimeStop.IsStopFrozen(player);
                // While time is stopped for this player, clock and poses stall and the follow step
                // is skipped (dt 0).
                float dt = frozen ? 0f : Time.deltaTime;
                clock += dt;

                if (pose != Pose.Idle)
                {
                    poseClock += dt;
                    if (poseClock >= poseLen)
                    {
                        // Cancel, not Begin, so an ended pose also releases its target and chase.
                        Cancel();
                    }
                }

                TrackTarget();
                if (figure != null)
                {
                    AnimateFigure(dt);
                }
                else
                {
                    Animate(dt, frozen);
                }
            }
            catch (Exception e)
            {
                // appearance must never take the game down with it
                StandLog.Warn("spirit", "Stand spirit update failed: " + e);
            }
        }

        /// <summary>
        /// Keeps the pose aiming at the locked target's actual position, and drops the
        /// target when it is gone (dead or inactive), ending a chase. Nothing to do
        /// without a target.
        /// </summary>
        private void TrackTarget()
        {
            if (targetPlayer == null)
            {
                return;
            }

            // A vanished target ends a chase at once; a strike or clip keeps going toward the last
            // known spot.
            if (targetPlayer.data == null || targetPlayer.data.dead || !targetPlayer.gameObject.activeInHierarchy)
            {
                targetPlayer = null;
                if (chasing)
                {
                    Cancel();
                }

                return;
            }

            Vector2 at = targetPlayer.transform.position;
            poseTarget = at;
            if (chasing)
            {
                // a chaser re-aims as it goes, so it lands on top of the target, not where they were
                Vector2 toward = at - (Vector2)player.transform.position;
                if (toward.sqrMagnitude > 0.0001f)
                {
                    poseDir = toward.normalized;
                }
            }
        }

        /// <summary>
        /// Switches the Stand to a figure design that has the given clip. A fresh
        /// build only happens on an actual switch, not per clip.
        /// </summary>
        private bool SwitchFor(string clip)
        {
            StandDesign fresh;
            string atlas;
            try
            {
                if (!StandDesigns.ResolveWithClip(player, clip, out fresh, out atlas))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                StandLog.Warn("design_switch", "Stand figure switch failed: " + e.Message);
                return false;
            }

            // Tears down and rebuilds only on a real change; the same design and atlas keep the
            // current figure.
            if (!ReferenceEquals(fresh, design) || atlas != designAtlas)
            {
                design = fresh;
                designAtlas = atlas;
                Teardown();
                switching = true;
                try { if (Visible()) { Build(); } }
                finally { switching = false; }

                StandLog.Once("figure_switch_" + fresh.Key, string.Format(
                    "Stand figure switched to '{0}' for its clip '{1}' (player {2}).",
                    fresh.Key, clip, player.playerID));
            }

            // A hidden Stand does not build, so this reports false even though the design was
            // switched.
            return figure != null;
        }

        /// <summary>
        /// Looks up the designed Stand for this player; on a change, a teardown lets the
        /// next build create the new figure.
        /// </summary>
        private void ResolveDesign()
        {
            StandDesign found = null;
            string atlas = null;
            try { StandDesigns.Resolve(player, out found, out atlas); }
            catch (Exception e) { StandLog.Warn("design_resolve", "Stand design lookup failed: " + e.Message); }

            if (ReferenceEquals(found, design) && atlas == designAtlas)
            {
                return;
            }

            design = found;
            designAtlas = atlas;
            Teardown();
        }

        private void Teardown()
        {
            if (root != null)
            {
                Destroy(root);
            }

            root = null;
            figure = null;
            legacyParts = null;
            wisps = null;
            snap = true;
            // a Stand still mid-clip loses its model: end the clip
            if (pose == Pose.Clip)
            {
                Cancel();
            }
        }

        private void Build()
        {
            root = new GameObject("SV_StandSpirit");
            nextSort = 0f;
            snap = true;

            // StandDesigns: the designed figure, when its sprites loaded -
            // the glow below is only the never-fails fallback. Missing art is marked and
            // the design looked up again.
            if (design != null)
            {
                Sprite[] layers;
                Sprite[] accents;
                if (design.TryGetSprites(designAtlas, out layers, out accents))
                {
                    figure = new StandFigure(design, root.transform, layers, accents);
                    StandLog.Once("figure_" + design.Key, string.Format(
                        "Stand figure '{0}' shown for the first time ({1} parts, art {2}).",
                        design.Key, design.Count, designAtlas));
                    // the moment the Stand shows itself it plays its summon clip,
                    // but not over whatever pose the card already gave it
                    if (pose == Pose.Idle)
                    {
                        PlayClip("summon", 0.8f, default(Vector2), null);
                    }

                    return;
                }

                // Marks the art missing so the next lookup picks something else; the glow fallback
                // then stands in for this frame.
                StandDesigns.MarkMissing(designAtlas);
                designDirty = true;
            }

            BuildLegacy();
        }

        /// <summary>Follows the owner, hands the pose to the figure's poser, wears the theme.</summary>
        private void AnimateFigure(float dt)
        {
            float now = Cine.Now;
            StandStyleDef style = design.Style;
            scale = Mathf.Clamp(Mathf.Abs(player.transform.lossyScale.x), 0.7f, 2.2f);
            float size = scale * style.Size;
            Vector2 own = (Vector2)player.transform.position;
            if (snap)
            {
                // After a snap, lastOwner is stale, so a delta taken from it would read as a huge
                // jump.
                ownerVel = Vector2.zero;
            }
            else if (dt > 0f)
            {
                // Owner velocity comes from the position delta, not physics, and is smoothed; it
                // is skipped while frozen (dt 0) to avoid dividing by zero.
                ownerVel = Vector2.Lerp(ownerVel, (own - lastOwner) / dt, 1f - Mathf.Exp(-10f * dt));
            }

            lastOwner = own;
            Vector2 aim = AimVisual();
            bool inClip = pose == Pose.Clip && clipIndex >= 0;
            int anchor = inClip ? clipAnchor : -1;
            Vector2 dir = inClip ? (clipHasDir ? clipDir : aim) : poseDir;
            if (anchor == AnchorTarget && targetPlayer != null)
            {
                Vector2 toTarget = poseTarget - own;
                if (toTarget.sqrMagnitude > 0.0001f)
                {
                    dir = toTarget.normalized;
                }
            }

            float turn = 0f;
            if (anchor == AnchorWall)
            {
                // face the way the owner moves along the wall, lean out from it
                Vector2 n = wallNormal;
                // The tangent (n.y, -n.x) runs along the wall; facing only flips past a 0.5 dead
                // zone so small jitters in speed do not make it flicker.
                float along = Vector2.Dot(ownerVel, new Vector2(n.y, -n.x));
                if (along > 0.5f)
                {
                    facing = 1f;
                }
                else if (along < -0.5f)
                {
                    facing = -1f;
                }

                // Rotates the figure so its up matches the wall normal, mirrored by facing. A
                // floor normal (0,1) gives 0 degrees.
                turn = Mathf.Atan2(n.y, n.x * facing) * Mathf.Rad2Deg - 90f;
            }
            else if (pose == Pose.Rush)
            {
                facing = poseDir.x >= 0f ? 1f : -1f;
            }
            else if (pose == Pose.Strike)
            {
                facing = poseTarget.x >= own.x ? 1f : -1f;
            }
            else if (inClip && (clipHasDir || anchor == AnchorTarget) && anchor != AnchorSaddle)
            {
                if (Mathf.Abs(dir.x) > 0.05f)
                {
                    facing = dir.x >= 0f ? 1f : -1f;
                }
            }
            else if (Mathf.Abs(aim.x) > 0.15f)
            {
                facing = aim.x >= 0f ? 1f : -1f;
            }

            // idle: hover beside the owner, bobbing and drifting
            float bob = Mathf.Sin(clock * Tau * style.BobHz) * style.Bob;
            float drift = Mathf.Sin(clock * Tau * style.DriftHz) * style.Drift;
            Vector2 idleAt = own + new Vector2(facing * style.IdleOffsetX + drift, style.IdleOffsetY + bob) * scale;
            Vector2 target = idleAt;

            float u = poseLen > 0f ? Mathf.Clamp01(poseClock / poseLen) : 1f;
            if (pose == Pose.Strike)
            {
                float windup = Mathf.Clamp(style.Windup, 0f, 0.3f);
                float reach = StandPoser.StrikeEnv(u, windup);
                float wind = StandPoser.WindupEnv(u, windup);
                Vector2 toward = poseTarget - idleAt;
                float dist = toward.magnitude;
                // The lunge stops Reach x size short of the target, so the fist arrives at the
                // target and the body does not land on it. Within 0.1 it stays put, which also
                // avoids dividing by a near-zero distance.
                Vector2 lunge = dist > 0.1f
                    ? toward - toward / dist * Mathf.Min(dist, design.Reach * size)
                    : Vector2.zero;
                Vector2 pull = dist > 0.1f ? toward / dist * (style.WindupPull * size) : Vector2.zero;
                target = idleAt + lunge * reach - pull * wind;
                // Contact effects fire once per strike, at 40% of its length; contactDone is
                // cleared only by Strike.
                if (!contactDone && u >= 0.4f)
                {
                    contactDone = true;
                    Fx.Flash(poseTarget, 1.3f * scale, Lit(0.6f, 0.9f), 0.14f);
                    Fx.Ring(poseTarget, 0.2f, 1.6f * scale, Lit(0.3f, 0.8f), 0.22f);
                }
            }
            else if (pose == Pose.Rush)
            {
                float shake = 0.04f * scale;
                // Jitter is a deterministic function of poseClock, so it stops while time is
                // frozen; the legacy path uses random jitter instead.
                Vector2 jitter = new Vector2(shake * Mathf.Sin(poseClock * 57f), shake * Mathf.Cos(poseClock * 43f));
                if (chasing)
                {
                    // A chaser holds itself 0.9 of its reach back along its heading, so it ends up
                    // striking range away from the target rather than inside it.
                    target = poseTarget - poseDir * (design.Reach * size * 0.9f) + Vector2.up * style.RushOffsetY * scale + jitter;
                }
                else
                {
                    target = own + poseDir * style.RushOffsetX * scale + Vector2.up * style.RushOffsetY * scale + jitter;
                }
            }
            else if (inClip)
            {
                switch (anchor)
                {
                    case AnchorFront:
                        target = own + dir * style.RushOffsetX * scale + Vector2.up * style.RushOffsetY * scale;
                        break;
                    case AnchorOwner:
                        target = own + Vector2.up * 0.1f * scale;
                        break;
                    case AnchorSaddle:
                        // Subtracting the offset puts the figure behind and below the owner's
                        // facing side, scaled by figure size rather than raw scale.
                        target = own - new Vector2(facing * style.SaddleX, style.SaddleY) * size;
                        break;
                    case AnchorTarget:
                        target = poseTarget;
                        break;
                    case AnchorWall:
                        // The figure's feet go to the wall surface: step back from the owner's
                        // centre by its radius, then out along the normal by the foot height.
                        target = own - wallNormal * Players.Radius(player) + wallNormal * (style.Foot * size);
                        break;
                }
            }

            Vector2 before = pos;
            // A snap places the figure at its target and clears velocity and the poser's state, so
            // nothing swings in from an old position.
            if (snap)
            {
                pos = target;
                vel = Vector2.zero;
                figure.P.Reset();
            }
            else if (dt > 0f)
            {
                // Anchor 0 means the clip places nothing, so it follows as loosely as idle; every
                // posed or anchored state uses the tighter FollowPose rate.
                float k = pose == Pose.Idle || pose == Pose.Gesture || (inClip && anchor == StandClipDef.AnchorIdle) ? style.Follow : style.FollowPose;
                // Exponential smoothing that does not depend on frame rate: with k = 10 and dt =
                // 1/60, each frame covers about 15% of the remaining gap.
                pos = Vector2.Lerp(pos, target, 1f - Mathf.Exp(-k * dt));
                // Velocity is measured after the move and smoothed again, so a sudden jump in
                // target shows up as drag on the figure instead of a one-frame spike.
                vel = Vector2.Lerp(vel, (pos - before) / dt, 1f - Mathf.Exp(-8f * dt));
            }

            snap = false;
            float breathe = 1f + style.Breathe * Mathf.Sin(clock * Tau * 0.49f);
            fsX = size * breathe;
            fsY = size / breathe;
            Transform t = root.transform;
            t.position = new Vector3(pos.x, pos.y, 0f);
            t.localScale = new Vector3(facing * fsX, fsY, 1f);

            StandPoser poser = figure.P;
            poser.T = clock;
            poser.Dt = dt;
            // Maps the pose to the poser's integer code: 0 idle, 1 strike, 2 rush, 3 gesture, 4
            // clip. Keep this mapping in step with StandPoser.
            poser.Pose = pose == Pose.Strike ? StandPoser.Strike : pose == Pose.Rush ? StandPoser.Rush : pose == Pose.Gesture ? StandPoser.Gesture : inClip ? StandPoser.Clip : StandPoser.Idle;
            poser.ClipIndex = inClip ? clipIndex : -1;
            poser.Turn = turn;
            poser.U = u;
            poser.PoseTime = poseClock;
            poser.PoseLen = poseLen;
            poser.Aim = new Vector2(aim.x * facing, aim.y);
            // The target goes into the figure's local units: divided by size and mirrored by
            // facing, matching the root's scale flip.
            poser.Target = new Vector2((poseTarget.x - pos.x) / size * facing, (poseTarget.y - pos.y) / size);
            Vector2 rushDir = inClip ? dir : poseDir;
            poser.RushDir = new Vector2(rushDir.x * facing, rushDir.y);
            poser.Vel = new Vector2(vel.x / size * facing, vel.y / size);
            poser.Solve();

            Color c = tintOverride ? tint : theme;
            float master = Mathf.Clamp01(StandCore.SpiritOpacity != null ? StandCore.SpiritOpacity.Value : 1f);
            // Flash fades linearly over 0.25 s from flashAt. The default flashAt of -10 means no
            // flash on the first frame.
            float flash = Mathf.Clamp01(1f - (now - flashAt) / 0.25f) * flashStrength;
            bool posing = Posing;
            float alpha = (posing ? style.AlphaPose : style.Alpha) * master;
            float glow = ((posing ? style.GlowPose : style.Glow) + 0.45f * flash) * master;
            figure.Apply(alpha, Color.Lerp(c, Color.white, Mathf.Clamp01(0.25f + 0.4f * flash)), glow,
                1f + 0.12f * flash, Color.Lerp(c, Color.white, 0.55f), master);

            // Re-sort at most once a second, but at once when the posing state flips, so a strike
            // is never drawn behind the body.
            if (now >= nextSort || sortedFront != posing)
            {
                nextSort = now + 1f;
                sortedFront = posing;
                figure.Sort(player, posing);
            }
        }

        /// <summary>The owner's aim: the gun's shooting direction, else the aim direction, else right.</summary>
        private Vector2 AimVisual()
        {
            Gun gun = data != null && data.weaponHandler != null ? data.weaponHandler.gun : null;
            Vector2 aim = gun != null && gun.shootPosition != null ? (Vector2)gun.shootPosition.forward : Vector2.zero;
            if (aim.sqrMagnitude < 0.01f && data != null)
            {
                aim = (Vector2)data.aimDirection;
            }

            return aim.sqrMagnitude < 0.01f ? Vector2.right : aim.normalized;
        }

        /// <summary>The current tint, whitened, at the given alpha.</summary>
        private Color Lit(float whiten, float alpha)
        {
            Color c = Color.Lerp(tintOverride ? tint : theme, Color.white, whiten);
            c.a = alpha;
            return c;
        }

        private void BuildLegacy()
        {
            // halo (larger, dimmer, behind) + body + aura core + breathing heart
            halo = Part("SV_StandHalo", Visuals.GlowSprite);
            body = Part("SV_StandBody", Silhouette);
            core = Part("SV_StandCore", Silhouette);
            heart = Part("SV_StandHeart", Visuals.GlowSprite);
            armL = Part("SV_StandArm", Fx.BeamSprite);
            armR = Part("SV_StandArm", Fx.BeamSprite);
            fistL = Part("SV_StandFist", Visuals.GlowSprite);
            fistR = Part("SV_StandFist", Visuals.GlowSprite);
            legacyParts = new[] { halo, body, core, heart, armL, armR, fistL, fistR };

            halo.transform.localPosition = new Vector3(0f, 0.1f, 0f);
            halo.transform.localScale = new Vector3(2.3f, 3.3f, 1f);
            body.transform.localScale = new Vector3(1.3f, 1.25f, 1f);
            core.transform.localPosition = new Vector3(0f, 0.1f, 0f);
            core.transform.localScale = new Vector3(0.62f, 1f, 1f);
            heart.transform.localPosition = new Vector3(0f, 0.45f, 0f);

            // feet-level wisps under the figure
            wisps = Visuals.MakeEmitter(root.transform, "SV_StandWisps", theme, theme, 0.3f, 1.1f, 0.18f, 0.42f, 0.8f, 16f, 25f);
            if (wisps != null)
            {
                wisps.transform.localPosition = new Vector3(0f, -1.05f, 0f);
                wisps.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                wisps.Play();
            }
            // the first Colorize call always tints the new emitter
            lastWispColor = Color.clear;
        }

        private SpriteRenderer Part(string name, Sprite sprite)
        {
            return Visuals.MakeWorldSprite(name, root.transform, sprite, Color.clear, 0, 0);
        }

        /// <summary>Follows the owner, takes its pose, wears the theme.</summary>
        private void Animate(float dt, bool frozen)
        {
            float now = Cine.Now;
            scale = Mathf.Clamp(Mathf.Abs(player.transform.lossyScale.x), 0.7f, 2.2f);
            Vector2 own = (Vector2)player.transform.position;
            Vector2 aim = AimVisual();

            if (pose == Pose.Rush)
            {
                facing = poseDir.x >= 0f ? 1f : -1f;
            }
            else if (pose == Pose.Strike)
            {
                facing = poseTarget.x >= own.x ? 1f : -1f;
            }
            else if (Mathf.Abs(aim.x) > 0.15f)
            {
                facing = aim.x >= 0f ? 1f : -1f;
            }

            // idle: hover beside the owner, bobbing and drifting
            float bob = Mathf.Sin(clock * 2.4f) * 0.10f;
            float drift = Mathf.Sin(clock * 1.3f) * 0.05f;
            // The legacy Stand hovers on the side opposite its facing, behind the owner.
            Vector2 idleAt = own + new Vector2(-facing * 0.85f + drift, 0.7f + bob) * scale;
            Vector2 target = idleAt;

            float u = poseLen > 0f ? Mathf.Clamp01(poseClock / poseLen) : 1f;
            if (pose == Pose.Strike)
            {
                // Reach curve: ease out to full over 0–40%, hold until 60%, ease back over the
                // last 40%. For example, u = 0.2 gives 0.75.
                float reach = u < 0.4f ? Ease(u / 0.4f) : (u < 0.6f ? 1f : 1f - Ease((u - 0.6f) / 0.4f));
                Vector2 toward = poseTarget - idleAt;
                Vector2 lunge = toward.sqrMagnitude > 0.01f
                    ? toward - toward.normalized * Mathf.Min(toward.magnitude, 1.1f * scale)
                    : Vector2.zero;
                target = idleAt + lunge * reach;
                if (!contactDone && u >= 0.4f)
                {
                    contactDone = true;
                    // strike feedback at the target: one flash and one compact ring
                    Fx.Flash(poseTarget, 1.3f * scale, Lit(0.6f, 0.9f), 0.14f);
                    Fx.Ring(poseTarget, 0.2f, 1.6f * scale, Lit(0.3f, 0.8f), 0.22f);
                }
            }
            else if (pose == Pose.Rush)
            {
                Vector2 jitter = UnityEngine.Random.insideUnitCircle * 0.06f * scale;
                target = own + poseDir * 0.95f * scale + Vector2.up * 0.2f * scale + jitter;
            }

            bool posing = pose == Pose.Strike || pose == Pose.Rush;
            if (snap)
            {
                pos = target;
            }
            else if (dt > 0f)
            {
                // Posed states follow at 22 against 10 at idle, so strikes and rushes feel
                // snappier.
                float k = pose == Pose.Idle || pose == Pose.Gesture ? 10f : 22f;
                pos = Vector2.Lerp(pos, target, 1f - Mathf.Exp(-k * dt));
            }

            snap = false;
            root.transform.position = new Vector3(pos.x, pos.y, 0f);
            float breathe = 1f + 0.04f * Mathf.Sin(clock * 3.1f);
            root.transform.localScale = new Vector3(scale * breathe, scale / breathe, 1f);

            PlaceArms(u);
            if (pose == Pose.Rush && !frozen)
            {
                Streaks(now);
            }

            Colorize(now, frozen);

            // arms/streaks behind the body at idle, in front while posing
            if (now >= nextSort || sortedFront != posing)
            {
                Sort();
            }
        }

        private void PlaceArms(float u)
        {
            Vector2 shL = new Vector2(-0.42f, 0.5f);
            Vector2 shR = new Vector2(0.42f, 0.5f);
            Vector2 restL = new Vector2(-0.55f, -0.15f);
            Vector2 restR = new Vector2(0.55f, -0.15f);
            Vector2 hL = restL;
            Vector2 hR = restR;

            if (pose == Pose.Strike)
            {
                // raise the lead arm, drive the fist out, hold, retract
                float reach = u < 0.4f ? Ease(u / 0.4f) : (u < 0.6f ? 1f : 1f - Ease((u - 0.6f) / 0.4f));
                Vector2 strikeLocal = ToLocal(poseTarget);
                if (facing >= 0f)
                {
                    hR = Vector2.Lerp(restR, strikeLocal, reach);
                }
                else
                {
                    hL = Vector2.Lerp(restL, strikeLocal, reach);
                }
            }
            else if (pose == Pose.Rush)
            {
                // both arms lead through, chopping left/right
                Vector2 d = poseDir;
                Vector2 side = new Vector2(-d.y, d.x);
                float chop = poseClock * 14f;
                // Abs of sin and cos are a quarter period apart, so one fist is out while the
                // other is back; 14 per second gives 7 punches per fist.
                float cL = Mathf.Abs(Mathf.Sin(chop * Mathf.PI));
                float cR = Mathf.Abs(Mathf.Cos(chop * Mathf.PI));
                hL = shL + d * (0.35f + 0.85f * cL) + side * 0.15f;
                hR = shR + d * (0.35f + 0.85f * cR) - side * 0.15f;
            }

            Arm(armL, fistL, shL, hL);
            Arm(armR, fistR, shR, hR);
            handL = ToWorld(hL);
            handR = ToWorld(hR);
        }

        private static void Arm(SpriteRenderer arm, SpriteRenderer fist, Vector2 from, Vector2 to)
        {
            Vector2 d = to - from;
            // A minimum length keeps the arm sprite from collapsing to zero scale when the hand
            // sits on the shoulder.
            float len = Mathf.Max(0.05f, d.magnitude);
            arm.transform.localPosition = new Vector3(from.x, from.y, 0f);
            arm.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
            arm.transform.localScale = new Vector3(len, 0.32f, 1f);
            fist.transform.localPosition = new Vector3(to.x, to.y, 0f);
            fist.transform.localScale = new Vector3(0.42f, 0.42f, 1f);
        }

        private void Streaks(float now)
        {
            if (now < nextStreak)
            {
                return;
            }

            // Rush streaks are capped at 32 per second, whatever the frame rate.
            nextStreak = now + 1f / 32f;
            StandFx.RushStreak(pos + poseDir * 0.4f * scale, poseDir, scale, Lit(0.45f, 0.85f));
        }

        /// <summary>Wears the theme; whitened and brighter while flashing; wisps pause while frozen.</summary>
        private void Colorize(float now, bool frozen)
        {
            Color c = tintOverride ? tint : theme;
            // the master opacity setting
            float master = Mathf.Clamp01(StandCore.SpiritOpacity != null ? StandCore.SpiritOpacity.Value : 1f);
            float flash = Mathf.Clamp01(1f - (now - flashAt) / 0.25f) * flashStrength;
            // Two out-of-step sines make the heart flicker unevenly; the flicker stops while
            // frozen.
            float pulse = frozen ? 0f : 0.12f * Mathf.Sin(clock * 9f) + 0.06f * Mathf.Sin(clock * 23f);
            bool posing = pose == Pose.Strike || pose == Pose.Rush;

            Set(halo, c, 0f, (0.12f + 0.2f * flash) * master, flash);
            Set(body, c, 0f, (0.38f + 0.2f * flash) * master, flash);
            Set(core, c, 0.45f, (0.45f + 0.2f * flash) * master, flash);
            Set(heart, c, 0.7f, (0.55f + pulse + 0.3f * flash) * master, flash);
            Set(armL, c, 0.15f, ((posing ? 0.55f : 0.32f) + 0.2f * flash) * master, flash);
            Set(armR, c, 0.15f, ((posing ? 0.55f : 0.32f) + 0.2f * flash) * master, flash);
            Set(fistL, c, 0.5f, ((posing ? 0.85f : 0.5f) + 0.2f * flash) * master, flash);
            Set(fistR, c, 0.5f, ((posing ? 0.85f : 0.5f) + 0.2f * flash) * master, flash);
            heart.transform.localScale = Vector3.one * (0.55f + 0.06f * Mathf.Sin(clock * 5f) + 0.25f * flash);

            if (wisps != null)
            {
                if (frozen && wisps.isPlaying)
                {
                    wisps.Pause();
                }
                else if (!frozen && !wisps.isPlaying)
                {
                    wisps.Play();
                }

                // retint the particles only when the colour changes
                if (c != lastWispColor)
                {
                    lastWispColor = c;
                    ParticleSystem.MainModule m = wisps.main;
                    m.startColor = new ParticleSystem.MinMaxGradient(
                        new Color(c.r, c.g, c.b, 0.45f * master),
                        new Color(Mathf.Lerp(c.r, 1f, 0.5f), Mathf.Lerp(c.g, 1f, 0.5f), Mathf.Lerp(c.b, 1f, 0.5f), 0.3f * master));
                }
            }
        }

        private static void Set(SpriteRenderer sr, Color c, float whiten, float alpha, float flash)
        {
            Color tinted = Color.Lerp(c, Color.white, Mathf.Clamp01(whiten + 0.6f * flash));
            tinted.a = Mathf.Clamp01(alpha);
            sr.color = tinted;
        }

        private void Sort()
        {
            nextSort = Cine.Now + 1f;
            sortedFront = pose == Pose.Strike || pose == Pose.Rush;
            // behind the body only while wandering; in front the instant it poses, so it never fights it
            BodyVisibility.SortWithBody(player, body, !sortedFront);

            int layer = body.sortingOrder;
            // Behind the body, parts sit 6 below it. The offsets reach only up to 5, so every part
            // stays under the body's order.
            int behind = sortedFront ? layer : layer - 6;
            for (int i = 0; i < legacyParts.Length; i++)
            {
                legacyParts[i].sortingLayerID = body.sortingLayerID;
                // LegacyOffsets lines up with legacyParts: halo lowest, arms and fists drawn on
                // top.
                legacyParts[i].sortingOrder = behind + LegacyOffsets[i];
            }

            ParticleSystemRenderer wispRenderer = wisps != null ? wisps.GetComponent<ParticleSystemRenderer>() : null;
            if (wispRenderer != null)
            {
                wispRenderer.sortingLayerID = body.sortingLayerID;
                wispRenderer.sortingOrder = behind;
            }
        }

        /// <summary>World points to local figure coordinates (Stand-relative, unit = owner size).</summary>
        private Vector2 ToLocal(Vector2 world)
        {
            // Guards against a zero scale, though scale is clamped to at least 0.7 elsewhere.
            return (world - pos) / Mathf.Max(0.01f, scale);
        }

        private Vector2 ToWorld(Vector2 local)
        {
            return pos + local * scale;
        }

        private static float Ease(float x)
        {
            // Quadratic ease-out: f(0) = 0, f(1) = 1, f(0.5) = 0.75.
            return 1f - (1f - x) * (1f - x);
        }

        /// <summary>
        /// A translucent humanoid: rounded head, tapered body.
        /// A soft edge fades the border; the figure is white and gets tinted per card.
        /// </summary>
        private static Sprite Silhouette
        {
            get
            {
                // Built once and shared by every legacy Stand; only the per-renderer colour
                // differs between players.
                if (silhouette != null)
                {
                    return silhouette;
                }

                int w = 64;
                int h = 128;
                Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.filterMode = FilterMode.Bilinear;
                for (int y = 0; y < h; y++)
                {
                    // v goes from the feet (0) to the head (1)
                    float v = (y + 0.5f) / h;
                    // Half-width of the silhouette at height v: below 0.74 it widens as a power
                    // curve toward the shoulders (0 at the feet, 0.42 at v = 0.74); above it a
                    // half-ellipse rounds the head back to 0 at v = 1.
                    float edge = v >= 0.74f ? 0.42f * Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow((v - 0.74f) / 0.26f, 2f)))
                        : 0.42f * Mathf.Pow(v / 0.74f, 1.6f);
                    for (int x = 0; x < w; x++)
                    {
                        float u = Mathf.Abs((x + 0.5f) / w - 0.5f);
                        // The fade band grows with the width, so narrow parts like the neck and
                        // feet stay soft instead of turning into hard slivers.
                        float soft = 0.06f + 0.25f * edge;
                        float alpha = Mathf.Clamp01((edge - u) / soft);
                        // Smoothstep on the linear edge fade, so the border has no visible kink
                        // where alpha reaches 0 or 1.
                        alpha = alpha * alpha * (3f - 2f * alpha);
                        // brighter toward the center line (a core glow, not a wall)
                        alpha *= 0.7f + 0.3f * (1f - u / Mathf.Max(0.001f, edge));
                        // dimmer toward the feet; a shadowy base rather than legs on the ground
                        alpha *= Mathf.Clamp01(v / 0.25f);
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(alpha)));
                    }
                }

                tex.Apply();
                // 64 pixels per unit makes the 64x128 texture one unit wide and two tall, pivoted
                // at its centre.
                silhouette = Sprite.Create(tex, new Rect(0f, 0f, w, h), new Vector2(0.5f, 0.5f), 64f);
                silhouette.name = "SV_StandSilhouette";
                return silhouette;
            }
        }
    }
}
