/*
 * Gives a player a block-triggered ability: the first press plants a marker at their position, and
 * a later press teleports them back to it. The teleport is gated by a cooldown and opens a short
 * phase window. It also leaves a temporary copy at the departure point, which fires the owner's
 * gun at the nearest opponent. The owner's client decides what happens, applies it by calling the
 * RPC methods directly, and sends the same calls to the other clients. Presses arrive through
 * OnBlock or through the per-frame Update check, and frame stamps keep one press from being
 * handled twice. SbD4CFx tracks the spawned visuals in a static list, and SbPhaseFx animates the
 * phase on the owner.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Util;
using StandverseCards.Cutscene;
using StandverseCards.Sections.OverHeaven;

namespace StandverseCards.Sections.SteelBallRun
{
    // =================================================================================
    // == D4C.
    //  The first block plants a FLAG where you stand. Blocking again with it planted
    //  hops you to the flag (cooldown-gated), phases you for a moment and leaves a
    //  Double at the spot you left, which fires your gun at the nearest foe a few times.
    //  Under a Love Train that takes the block, the press belongs to the train instead.
    // =================================================================================
    public class SbD4CEffect : BlockTechnique
    {
        /// <summary>
        /// The length is clamped to 0–1.5 s. SbD4CHop uses it for both the phase state and the
        /// phase visual, so the two always match.
        /// </summary>
        internal static float PhaseSeconds => Mathf.Clamp(SbP7Cfg.D4Phase.Value, 0f, 1.5f);

        /// <summary>
        /// ResetAll and TakeOver set phaseUntil to 0, which ends the phase as soon as the clock is
        /// past 0.
        /// </summary>
        internal bool Phased => Cine.Now < phaseUntil;

        /// <summary>
        /// Holds every live instance so that ResetAll can reach them all. Awake adds to it and
        /// OnDestroy removes from it.
        /// </summary>
        private static readonly List<SbD4CEffect> AllD4C = new List<SbD4CEffect>();
        internal bool hasFlag;
        internal Vector2 flagPos;
        /// <summary>
        /// The earliest Cine.Now at which a hop may start. The owner sets it in FlagOrHop, and
        /// other clients set it in SbD4CHop.
        /// </summary>
        private float readyAt;
        private float doubleUntil;
        private float nextShot;
        private float phaseUntil;
        /// <summary>
        /// Both frame stamps start at -10 so the "within one frame" checks cannot match at startup:
        /// for example, frame 0 minus -10 is 10, which is greater than 1.
        /// </summary>
        private int blockFrame = -10;      // frame of the last plain vanilla block
        private int pressFrame = -10;      // frame of the last press handled between trains
        /// <summary>
        /// Only the owner's client ever sets this above zero, so the Double's shots run only there.
        /// </summary>
        private int shotsLeft;
        private Vector2 doublePos;

        protected override void Awake()
        {
            base.Awake();
            // The increment here pairs with the decrement in OnDestroy, so the two must stay
            // together.
            AllD4C.Add(this);
            SbGuard.Live++;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            AllD4C.Remove(this);
            SbGuard.Live--;
            SbD4CFx.ClearFor(player);
        }

        /// <summary>
        /// A disabled component loses its flag and any pending shots, so the next press plants a
        /// fresh flag.
        /// </summary>
        private void OnDisable() { Drop(); }

        private void Drop()
        {
            hasFlag = false;
            shotsLeft = 0;
            SbD4CFx.ClearFor(player);
        }

        /// <summary>
        /// With rearm set, the hop cooldown is cleared as well. All D4C visuals are removed at
        /// once.
        /// </summary>
        internal static void ResetAll(bool rearm)
        {
            foreach (var e in AllD4C)
            {
                if (e == null) continue;
                e.hasFlag = false;
                e.shotsLeft = 0;
                e.phaseUntil = 0f;
                if (rearm) e.readyAt = 0f;
            }
            SbD4CFx.ClearAll();
        }

        /// <summary>
        /// Places a flag without broadcasting it or showing a flag visual. It also clears the
        /// cooldown and the phase, so the next press with a free spot hops at once.
        /// </summary>
        internal void TakeOver(Vector2 flagAt)
        {
            readyAt = 0f;
            phaseUntil = 0f;
            hasFlag = true;
            flagPos = flagAt;
        }

        protected override void OnBlock()
        {
            // Remote copies never act on input here; they receive their state only through the
            // RPCs.
            if (!IsLocal || !Alive) return;
            // BetweenTrainsPress reads this stamp and skips a press that vanilla's block has
            // already reported.
            blockFrame = Time.frameCount;
            // Skips a press already handled by BetweenTrainsPress. For example, a press handled at
            // frame 100 followed by OnBlock at frame 101 gives 101 − 100 = 1, which is at most 1,
            // so it is skipped.
            if (TimeStop.IsFrozen(player) || Time.frameCount - pressFrame <= 1) return;
            // Under a Love Train that takes the block, the bump belongs to the engineer,
            // flag or no flag.
            var train = GetComponent<OhLoveTrainEffect>();
            if (train != null && train.TakesBlock) return;
            FlagOrHop();
        }

        /// <summary>
        /// Catches presses that OnBlock never sees because vanilla's block is cooling down. It runs
        /// only when an OhLoveTrainEffect is present and is not taking the block.
        /// </summary>
        private void BetweenTrainsPress()
        {
            var input = data.input;
            if (input == null || !input.shieldWasPressed) return;
            // Vanilla's block already fired this press.
            if (Time.frameCount - blockFrame <= 1 || Time.frameCount - pressFrame <= 1) return;
            // Only while vanilla's block is COOLING DOWN: once it's charged again, the
            // button belongs to plain blocking.
            var block = data.block;
            if (block == null || !block.IsOnCD() || block.counter <= 0f) return;
            if (data.isStunned || TimeStop.IsFrozen(player)) return;
            var train = GetComponent<OhLoveTrainEffect>();
            // Without a train component, D4C responds only through OnBlock.
            if (train == null || train.TakesBlock) return;
            // The press belongs to D4C (flag or hop — the hop is cooldown-gated inside).
            pressFrame = Time.frameCount;
            // If the flag is still planted after FlagOrHop, either the cooldown refused the hop or
            // the flag spot was blocked and the flag moved here. The log reports both as "kept the
            // flag".
            bool planted = hasFlag;
            FlagOrHop();
            Plugin.Log?.LogInfo("[STEEL BALL RUN] D4C under Love Train: a block press between trains (vanilla block cooling down) "
                + (planted ? (hasFlag ? "kept the flag (hop cooling down)" : "hopped to the flag") : "planted the flag") + ".");
        }

        /// <summary>
        /// Has three outcomes: plant a flag when there is none; do nothing while the cooldown runs;
        /// otherwise hop to a free spot, or move the flag here if no free spot exists.
        /// </summary>
        private void FlagOrHop()
        {
            if (!hasFlag)
            {
                Vector2 here = transform.position;
                // Calling the RPC method directly applies the change on this client, so every
                // client runs the same code path.
                SbD4CFlag(player.playerID, here.x, here.y);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(SbD4CEffect), nameof(SbD4CFlag), player.playerID, here.x, here.y);
                SbLog.Once("d4c_flag", "D4C: flag planted for the first time.");
                return;
            }

            if (Cine.Now < readyAt) return;

            Vector2 fromAt = transform.position;
            if (!FreeSpot(flagPos, out var toAt))
            {
                // Flag blocked right now — the press just moves the plant to here.
                SbD4CFlag(player.playerID, fromAt.x, fromAt.y);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(SbD4CEffect), nameof(SbD4CFlag), player.playerID, fromAt.x, fromAt.y);
                return;
            }

            // The cooldown is at least 0.5 s. It starts only when a hop actually happens, so
            // moving a blocked flag does not use it up.
            readyAt = Cine.Now + Mathf.Max(0.5f, SbCfg.D4Cooldown.Value);
            // The clamped length travels in the RPC so the Double's visual lasts as long as its
            // shots on every client.
            float dblSec = Mathf.Clamp(SbCfg.D4DoubleSeconds.Value, 0.3f, 4f);
            // This local call clears hasFlag, sets the phase and moves the player. It leaves
            // readyAt alone because the owner is local.
            SbD4CHop(player.playerID, fromAt.x, fromAt.y, toAt.x, toAt.y, dblSec);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbD4CEffect), nameof(SbD4CHop), player.playerID, fromAt.x, fromAt.y, toAt.x, toAt.y, dblSec);

            Warp.ScaleVelocity(player, 0.3f);
            // The Double's shots aim from here, just above the departure point, not from the
            // player's new position.
            doublePos = fromAt + Vector2.up * 0.1f;
            doubleUntil = Cine.Now + dblSec;
            // The configured count is clamped to 0–8, and the bonus from SbHoly is added on top.
            // For example, 3 + 1 gives 4 shots.
            shotsLeft = Mathf.Clamp(SbCfg.D4Shots.Value, 0, 8) + SbHoly.DoubleShots(player);
            nextShot = Cine.Now + 0.22f;
            SbLog.Once("d4c_hop", $"D4C: dimension hop {Vector2.Distance(fromAt, toAt):0.#} units; the Double fires {shotsLeft} shots.");
        }

        /// <summary>
        /// Tries the flag's own position, then one unit above it, then two units above. A spot is
        /// accepted when it lies within the map bounds using a −0.5 margin and clears the terrain
        /// at 90% of the player radius. For example, with a flag sunk into the floor, the hop lands
        /// one unit higher. On failure, spot is set back to the flag position.
        /// </summary>
        private bool FreeSpot(Vector2 at, out Vector2 spot)
        {
            float r = Players.Radius(player) * 0.9f;
            for (int rise = 0; rise <= 2; rise++)           // try the flag's spot, then one
            {                                                // and two units above it
                spot = at + Vector2.up * rise;
                if (MapBounds.Contains(spot, -0.5f) && !Technique.OverlapsTerrain(spot, r)) return true;
            }
            spot = at;
            return false;
        }

        private void Update()
        {
            // The Double fires — only on its owner's end, and only while the hop is live.
            if (!IsLocal) return;
            if (Alive) BetweenTrainsPress();
            if (shotsLeft <= 0) return;
            // Death or the end of the Double's lifetime discards any shots still left.
            if (!Alive || Cine.Now > doubleUntil) { shotsLeft = 0; return; }
            if (Cine.Now < nextShot || TimeStop.IsFrozen(player)) return;
            nextShot = Cine.Now + Mathf.Max(0.1f, SbCfg.D4ShotGap.Value);
            // The shot is counted before a target is found, so a shot with no foe in range, or one
            // that FireFrom refuses, is still used up.
            shotsLeft--;
            // The search radius is at least 5 units and is measured from the Double's position,
            // not the player's.
            Player foe = SbAim.Nearest(player, doublePos, Mathf.Max(5f, SbCfg.D4Range.Value));
            if (foe == null) return;
            Vector2 dir = ((Vector2)foe.transform.position - doublePos).normalized;
            Vector2 muzzle = Technique.Ahead(doublePos, dir, 0.6f);
            if (!SbMuzzle.FireFrom(player, muzzle, dir)) return; // no shot fired, no effect
            SbD4CShot(player.playerID, dir.x, dir.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbD4CEffect), nameof(SbD4CShot), player.playerID, dir.x, dir.y);
            SbLog.Once("d4c_shot", "D4C: the Double fired your gun for the first time.");
        }

        /// <summary>
        /// Runs on every client. Presses for an unknown or dead owner are ignored. The flag visual
        /// is shown even when the owner has no SbD4CEffect.
        /// </summary>
        [UnboundRPC]
        public static void SbD4CFlag(int ownerID, float x, float y)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead) return;
            var e = owner.GetComponent<SbD4CEffect>();
            if (e != null) { e.hasFlag = true; e.flagPos = new Vector2(x, y); }
            SbD4CFx.ShowFlag(owner, new Vector2(x, y));
        }

        [UnboundRPC]
        public static void SbD4CHop(int ownerID, float fx, float fy, float tx, float ty, float seconds)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead) return;
            var e = owner.GetComponent<SbD4CEffect>();
            if (e != null)
            {
                e.hasFlag = false;
                // The hop phases the owner for PhaseSeconds.
                e.phaseUntil = Cine.Now + PhaseSeconds;
                // The owner's client already set readyAt in FlagOrHop. Other clients copy the
                // cooldown here so their state matches.
                if (!Players.IsLocal(owner.data))
                    e.readyAt = Cine.Now + Mathf.Max(0.5f, SbCfg.D4Cooldown.Value);
            }
            Vector2 from = new Vector2(fx, fy), to = new Vector2(tx, ty);
            // Visibility is read before the move, so the check applies to the body at the moment
            // it leaves.
            bool shownVfx = BodyVisibility.Visible(owner);
            Warp.MoveTo(owner, to);
            SbD4CFlagFx.HopAway(owner);
            StandSpirit.Play(owner, "hop", 0.55f, to - from);
            // Only a visible body shows the slits, the Double and the phase.
            if (!shownVfx) return;
            SbD4CFx.Slit(from, SbAim.Scale(owner));
            SbD4CFx.Slit(to, SbAim.Scale(owner));
            SbD4CFx.ShowDouble(owner, from, seconds);
            SbD4CFx.ShowPhase(owner, PhaseSeconds);
            Sfx.Play("sb_hop", 0.9f, UnityEngine.Random.Range(0.96f, 1.04f));
        }

        /// <summary>
        /// Only spawns the muzzle flash on each client. The shot itself is fired by SbMuzzle on the
        /// owner's client.
        /// </summary>
        [UnboundRPC]
        public static void SbD4CShot(int ownerID, float dx, float dy)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null) return;
            SbD4CFx.DoubleShot(owner, new Vector2(dx, dy));
        }
    }

    // -----------------------------------------------------------------------------
    // The hop's slits and the Double left standing where the owner was.
    // -----------------------------------------------------------------------------
    public class SbD4CFx : MonoBehaviour
    {
        /// <summary>
        /// Make adds to this registry and OnDestroy removes from it. DoubleShot and ClearFor walk
        /// it to find the Doubles and visuals of a given owner.
        /// </summary>
        private static readonly List<SbD4CFx> All = new List<SbD4CFx>();
        private Player owner;
        private bool isDouble;
        private float life;
        private float age;
        private float sparkTimer;
        private Vector2 at;
        private Vector2 aim = Vector2.right;
        private SpriteRenderer body, stripe, halo;         // the Double: body + stripe + halo

        /// <summary>
        /// The flag is drawn by SbD4CFlagFx with an unlimited lifetime and is not added to All. It
        /// goes away through SbD4CFlagFx.Remove.
        /// </summary>
        internal static void ShowFlag(Player owner, Vector2 at)
        {
            SbD4CFlagFx.Show(owner, at, SbD4CFlagFx.Mode.Plant, float.MaxValue);
            Fx.Ring(at, 0.2f, 1.8f, SbColors.A(SbColors.Navy, 0.8f), 0.25f);
        }

        internal static void ShowDouble(Player owner, Vector2 at, float seconds)
        {
            var fx = Make(owner, at, true, seconds);
            // The size follows the player radius. For example, a radius of 1 gives r = 2.3, a body
            // scale of 2.3 and a halo scale of 4.6. The stripe is sized every frame in DrawDouble.
            float r = Players.Radius(owner) * 2.3f;
            fx.halo = Fx.MakeSprite("SV_SbDoubleHalo", Visuals.GlowSprite, SbColors.A(SbColors.Navy, 0.45f), 13, fx.transform);
            fx.halo.transform.localScale = Vector3.one * r * 2f;
            fx.body = Fx.MakeSprite("SV_SbDoubleBody", Visuals.DotSprite, SbColors.A(Color.white, 0.55f), 14, fx.transform);
            fx.body.transform.localScale = Vector3.one * r;
            fx.stripe = Fx.MakeSprite("SV_SbDoubleStripe", Fx.BeamSprite, SbColors.A(SbColors.FlagRed, 0.55f), 15, fx.transform);
        }

        /// <summary>The Double fired: a muzzle flash just ahead of it.</summary>
        internal static void DoubleShot(Player owner, Vector2 dir)
        {
            // Every live Double belonging to the owner flashes, including any left by earlier hops
            // that are still showing.
            foreach (var d in All)
            {
                if (d == null || !d.isDouble || d.owner != owner) continue;
                // A near-zero direction falls back to facing right.
                d.aim = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;
                Vector2 m = d.at + d.aim * 0.8f;
                Fx.Flash(m, 1.4f, SbColors.A(SbColors.PaleGold, 0.9f), 0.12f);
                Fx.Sparks(m, d.aim, 50f, 6, 6f, 14f, SbColors.Navy, 0.2f, 0.1f);
            }
        }

        /// <summary>
        /// The given life sets when Update destroys the object.
        /// </summary>
        private static SbD4CFx Make(Player owner, Vector2 at, bool isDouble, float life)
        {
            var go = new GameObject(isDouble ? "SV_SbD4CDouble" : "SV_SbD4CFlag");
            go.transform.position = new Vector3(at.x, at.y, 0f);
            var fx = go.AddComponent<SbD4CFx>();
            fx.owner = owner;
            fx.at = at;
            fx.isDouble = isDouble;
            fx.life = life;
            All.Add(fx);
            return fx;
        }

        internal static void Slit(Vector2 at, float s)
        {
            // Draws two vertical beams 0.24 units apart, white on the left and red on the right,
            // each 2.6·s tall; for example, s = 1 gives beams 2.6 units tall.
            float h = 2.6f * s;
            Fx.Beam(at + new Vector2(-0.12f, -h * 0.5f), at + new Vector2(-0.12f, h * 0.5f), 0.12f * s, SbColors.A(Color.white, 0.95f), 0.25f);
            Fx.Beam(at + new Vector2(0.12f, -h * 0.5f), at + new Vector2(0.12f, h * 0.5f), 0.12f * s, SbColors.A(SbColors.FlagRed, 0.9f), 0.25f);
            Fx.Flash(at, 2.8f * s, SbColors.A(SbColors.Navy, 0.8f), 0.2f);
            Fx.Sparks(at, Vector2.up, 360f, 10, 3f, 9f, SbColors.A(Color.white, 0.9f), 0.3f, 0.1f);
        }

        internal static void ShowPhase(Player owner, float seconds)
        {
            // An existing SbPhaseFx on the owner is reused, and Begin restarts its sweep.
            if (owner == null || seconds <= 0.01f) return;
            (owner.GetComponent<SbPhaseFx>() ?? owner.gameObject.AddComponent<SbPhaseFx>()).Begin(owner, seconds);
        }

        internal static void RemoveFlag(Player owner) { SbD4CFlagFx.Remove(owner); }

        internal static void ClearFor(Player owner)
        {
            // Loops over a copy of the list, so entries removed in OnDestroy cannot disturb the
            // loop. A null owner matches every entry.
            foreach (var f in All.ToArray())
                if (f != null && (owner == null || f.owner == owner)) Destroy(f.gameObject);
            SbD4CFlagFx.Remove(owner);               // the flag goes too
        }

        internal static void ClearAll() { ClearFor(null); }

        private void OnDestroy() { All.Remove(this); }

        private void Update()
        {
            age += Time.deltaTime;
            // The effect also ends as soon as its owner is gone or dead.
            if (owner == null || owner.data == null || owner.data.dead || age >= life) { Destroy(gameObject); return; }

            if (isDouble) DrawDouble();
        }

        private void DrawDouble()
        {
            // Fades in over 0.15 s and out over the last 0.25 s. For example, with life 2 and age
            // 1.9, fadeOut is 0.4, fadeIn is 1, and the product is 0.4. The flicker swings between
            // 0.6 and 1.0.
            float fadeIn = Mathf.Clamp01(age / 0.15f), fadeOut = Mathf.Clamp01((life - age) / 0.25f);
            float fade = fadeIn * fadeOut, flick = 0.8f + 0.2f * Mathf.Sin(age * 31f);
            body.color = SbColors.A(Color.white, 0.5f * fade * flick);
            halo.color = SbColors.A(SbColors.Navy, 0.45f * fade);
            // Reads back the body scale that ShowDouble set.
            float r = body.transform.localScale.x;
            // The stripe sweeps from −0.5r to +0.5r in height about 2.2 times per second.
            float roll = Mathf.Repeat(age * 2.2f, 1f) - 0.5f;
            Fx.Stretch(stripe, at + new Vector2(-r * 0.45f, roll * r), at + new Vector2(r * 0.45f, roll * r), 0.14f);
            stripe.color = SbColors.A(SbColors.FlagRed, 0.6f * fade);
            sparkTimer -= Time.deltaTime;
            if (sparkTimer <= 0f)
            {
                // Spawns at most one spark every 0.05 s, whatever the frame rate.
                sparkTimer = 0.05f;
                Fx.Spark(at + UnityEngine.Random.insideUnitCircle * r * 0.5f, Vector2.up * 2f, 0.09f, SbColors.A(Color.white, 0.8f * fade), 0.3f, 17);
            }
        }
    }

    // Two slits sweep across the owner for the phase's length.
    public class SbPhaseFx : MonoBehaviour
    {
        private Player player;
        private float until;
        private float life;
        private float clock;
        private UnityEngine.SpriteRenderer whiteSlit, redSlit, veil;

        /// <summary>
        /// The sprites are created in the first Update, so calling Begin again restarts the sweep
        /// while keeping the existing sprites.
        /// </summary>
        internal void Begin(Player p, float seconds)
        {
            player = p;
            life = seconds;
            clock = 0f;
            until = Cine.Now + seconds;
        }

        private void Update()
        {
            // The component removes itself once the phase window ends, or when the player is gone
            // or dead.
            if (player == null || Cine.Now >= until || player.data == null || player.data.dead)
            {
                Destroy(this);
                return;
            }
            if (whiteSlit == null)
            {
                whiteSlit = Fx.MakeSprite("SV_SbPhaseA", Fx.BeamSprite, SbColors.A(Color.white, 0.8f), 18);
                redSlit = Fx.MakeSprite("SV_SbPhaseB", Fx.BeamSprite, SbColors.A(SbColors.FlagRed, 0.75f), 18);
                veil = Fx.MakeSprite("SV_SbPhaseVeil", Visuals.GlowSprite, SbColors.A(SbColors.Navy, 0.35f), 12);
            }
            // A hidden body shows no slits.
            bool vis = BodyVisibility.Visible(player);
            whiteSlit.enabled = redSlit.enabled = veil.enabled = vis;
            if (!vis) return;
            // The clock only runs while the body is visible, but until follows Cine.Now. Time
            // spent hidden therefore cuts the end off the sweep.
            clock += Time.deltaTime;
            float t = Mathf.Clamp01(clock / Mathf.Max(0.05f, life));
            float rad = Players.Radius(player);
            Vector2 at = player.transform.position;
            // The white slit moves from −1.2·rad to +1.2·rad while the red one mirrors it, so the
            // two cross at t = 0.5.
            float slide = Mathf.Lerp(-rad * 1.2f, rad * 1.2f, t);
            Fx.Stretch(whiteSlit, at + new Vector2(slide - 0.1f, -rad * 1.4f), at + new Vector2(slide - 0.1f, rad * 1.4f), 0.09f);
            Fx.Stretch(redSlit, at + new Vector2(-slide + 0.1f, -rad * 1.4f), at + new Vector2(-slide + 0.1f, rad * 1.4f), 0.09f);
            float fade = 1f - t;
            whiteSlit.color = SbColors.A(Color.white, 0.75f * fade);
            redSlit.color = SbColors.A(SbColors.FlagRed, 0.7f * fade);
            veil.transform.position = new Vector3(at.x, at.y, 0f);
            veil.transform.localScale = Vector3.one * rad * 4f;
            veil.color = SbColors.A(SbColors.Navy, 0.35f * fade);
        }

        private void OnDisable() { Destroy(this); }

        /// <summary>
        /// The sprites are created without a parent, so they have to be destroyed here explicitly.
        /// </summary>
        private void OnDestroy()
        {
            if (whiteSlit != null) Destroy(whiteSlit.gameObject);
            if (redSlit != null) Destroy(redSlit.gameObject);
            if (veil != null) Destroy(veil.gameObject);
        }
    }
}
