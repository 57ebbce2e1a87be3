/*
 * Runs a fishing-line technique and a helper that hides a player's body. The owner's client alone
 * decides what happens: Cast picks the line, OwnerTick sweeps the moving tip for foes and deals
 * damage ticks while one is held, and Release ends the hold. Each of those calls an RPC locally
 * and on other clients. The RPCs write the shared mode, timing and target fields, finding the
 * instance by owner ID through the static All list. LateUpdate then draws the line from that state
 * on every client. GfHiddenBody switches off a player's renderers and canvases and switches back
 * on the same ones when it is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Extensions;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnboundLib.Utils;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using StandverseCards.Util;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Weapons;
using StandverseCards.Cards;

namespace StandverseCards.Sections.GoldenWindFoes {
// GoldenWindFoes.cs — Golden Wind: the foes' techniques.

// ---------------------------------------------------------------------------
// Beach Boy: a line cast along the aim. The first foe it touches who is not
// blocking is hooked and reeled in, taking damage each tick, until the hold
// runs out, they block, or they get too far away. A miss reels back empty.
// ---------------------------------------------------------------------------
public class GfBeachBoy : Technique {
    /// <summary>
    /// Static registry that lets the static RPCs find an instance by owner ID through Of, and lets
    /// ResetAll reach every instance.
    /// </summary>
    internal static readonly List<GfBeachBoy> All = new List<GfBeachBoy>();

    /// <summary>
    /// Cycle: Idle, then Cast through the cast RPC, then Hooked or Back through the hook or release
    /// RPC, then Idle again once BackSeconds pass in Update.
    /// </summary>
    private enum Mode { Idle, Cast, Hooked, Back }
    private const int Segments = 12;
    private const float BackSeconds = 0.22f;

    private WeaponHud hud;
    private Mode mode = Mode.Idle;
    /// <summary>
    /// modeAt is when the current mode began and drives CastTip and the reel-back lerp. readyAt is
    /// the recast time, set by the cast RPC. nextTick is when the next hold damage is due.
    /// </summary>
    private float modeAt, hookUntil, readyAt, nextTick;
    private Vector2 hookPos, castDir = Vector2.right, backFrom;
    /// <summary>
    /// These defaults are overwritten by the cast and hook RPCs before they are read.
    /// </summary>
    private float castLen = 16f, hookSecs = 1.5f;
    /// <summary>
    /// -1 means nothing is held.
    /// </summary>
    private int targetId = -1;
    private readonly SpriteRenderer[] seg = new SpriteRenderer[Segments];
    private SpriteRenderer hook, bob;
    /// <summary>
    /// The sprites are made lazily by Build; ShowLine does nothing until then.
    /// </summary>
    private bool built;
    private Vector2 tipPrev;   // the cast's tip at the previous owner tick

    protected override void Awake() {
        base.Awake();
        All.Add(this);
        // Paired with the GfLive.Remove in OnDestroy.
        GfLive.Add();
    }

    private void Start() {
        // The HUD is claimed under the same name that OnDestroy releases.
        hud = WeaponKit.Claim(player, "Beach Boy", 3, GfColors.Reel, 0, 0, this);
        hud.AutoHide(false);
    }

    private void OnDestroy() {
        All.Remove(this);
        GfLive.Remove();
        WeaponKit.Release(player, "Beach Boy");
        FreeTarget();
        // Destroys the line, hook and float sprites that Build created.
        for (int i = 0; i < Segments; i++) if (seg[i] != null) Destroy(seg[i].gameObject);
        if (hook != null) Destroy(hook.gameObject);
        if (bob != null) Destroy(bob.gameObject);
    }

    /// <summary>
    /// Drops any hold and hides the line when disabled; readyAt is left alone, so the cooldown
    /// still runs.
    /// </summary>
    private void OnDisable() { FreeTarget(); mode = Mode.Idle; ShowLine(false); }

    // A new battle: free any held traveller, re-arm the cast. When battleStart
    // is false the cooldown is preserved.
    internal static void ResetAll(bool battleStart) {
        // Iterates a copy, so the list can change during the loop without breaking the
        // enumeration.
        foreach (GfBeachBoy b in All.ToArray()) {
            if (b == null) continue;
            b.FreeTarget();
            b.mode = Mode.Idle;
            // A readyAt of zero lets the next press cast at once.
            if (battleStart) b.readyAt = 0f;
        }
    }

    private void FreeTarget() {
        var t = Players.ById(targetId);
        if (t != null) GfMove.End(t, GfMove.KindReel);   // the vacate reel, in case still held
        targetId = -1;
    }

    private void Update() {
        float now = Cine.Now;
        // Only the owner's client starts a cast. It must be idle, off cooldown, not frozen, and
        // the trigger must be free; shootWasPressed fires once per press.
        if (IsLocal && Alive && mode == Mode.Idle && now >= readyAt && data.input != null
            && data.input.shootWasPressed && WeaponKit.TriggerFree(player) && !TimeStop.IsFrozen(player)) Cast();
        // Other clients never run OwnerTick; they only follow the RPCs.
        if (IsLocal) OwnerTick(now);
        // Runs on every client, so the return to Idle after 0.22 s needs no RPC.
        if (mode == Mode.Back && now - modeAt >= BackSeconds) mode = Mode.Idle;
    }

    // The aim input, lowered slightly against the gun's bullet drop; the
    // owner's aim when there is no usable input.
    private Vector2 LineAim() {
        Vector2 d = data.input != null ? data.input.aimDirection : Vector2.zero;
        if (d.sqrMagnitude < 0.01f) return AimOwner();
        Gun g = data.weaponHandler != null ? data.weaponHandler.gun : null;
        // Bullet drop is clamped to a speed of 1..100, and no gun counts as 1. Aim (1,0) at speed
        // 1 becomes (1,-0.13), about (0.991,-0.129) once normalized; at speed 10 only 0.013 is
        // taken off.
        d -= Vector2.up * (0.13f / Mathf.Clamp(g != null ? g.projectileSpeed : 1f, 1f, 100));
        // Falls back to the owner's aim if the subtraction nearly cancels the vector.
        return d.sqrMagnitude > 0.0001f ? d.normalized : AimOwner();
    }

    private void Cast() {
        Vector2 dir = LineAim();
        float range = Mathf.Clamp(GfCfg.BbRange.Value, 3f, 40f);
        float secs = Mathf.Clamp(GfCfg.BbCastSeconds.Value, 0.1f, 1f);
        tipPrev = Tip();
        // Aimed from the body, cast from the rod's tip.
        Vector2 line = (Vector2)transform.position + dir * range - tipPrev;
        float len = line.magnitude;
        line = len > 0.01f ? line / len : dir;
        // The length is at least 1, so a target point sitting on the tip still casts.
        len = Mathf.Max(1f, len);
        // The finished direction and length are sent, so receiving clients do not recompute the
        // aim themselves.
        GfBbCastRpc(player.playerID, line.x, line.y, len, secs);
        if (Players.Networked) NetworkingManager.RPC_Others(typeof(GfBeachBoy), nameof(GfBbCastRpc), player.playerID, line.x, line.y, len, secs);
        GfLog.Once("bb_cast", $"Beach Boy: first cast ({len:0.0}u in {secs:0.00}s, line {line.x:0.00},{line.y:0.00}, aim {dir.x:0.00},{dir.y:0.00}, rod tip {tipPrev.x:0.0},{tipPrev.y:0.0}).");
    }

    private void OwnerTick(float now) {
        if (mode == Mode.Cast) {
            Vector2 np = CastTip(now);
            // SWEEP sampling: every foe the rod crossed since the last frame —
            // segment to segment, so a fast cast cannot hop over one.
            float r = Mathf.Clamp(GfCfg.BbHookRadius.Value, 0.2f, 2f);
            foreach (Player f in GfAim.Enemies(player)) {
                // Tests the distance from each foe to the segment the tip moved along this frame,
                // widened by the foe's radius.
                if (Bullets.DistanceToSegment(f.transform.position, tipPrev, np) > r + Players.Radius(f)) continue;
                // A blocking foe is passed over and the next foe is tested.
                if (GfNet.BlockingNow(f)) continue;
                float sec = Mathf.Clamp(GfCfg.BbHookSeconds.Value, 0.25f, 4f);
                GfBbHookRpc(player.playerID, f.playerID, sec);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(GfBeachBoy), nameof(GfBbHookRpc), player.playerID, f.playerID, sec);
                // The first damage tick comes 0.05 s after the hook.
                nextTick = now + 0.05f;
                GfLog.Once("bb_hook", "Beach Boy hooked a foe for the first time.");
                // Returns without advancing tipPrev; the hook RPC has already switched the mode.
                return;
            }
            tipPrev = np;
            // Nobody caught by the end of the cast counts as a miss, reason 0, which the release
            // RPC plays at a higher pitch.
            if (now - modeAt >= castSecs) Release(0);
            return;
        }
        if (mode != Mode.Hooked) return;
        var t = Players.ById(targetId);
        int why = -1;
        // Release reasons: 0 is a miss, 1 means the hold ended (owner or target gone or dead, or
        // time up), 2 means the target blocked, 3 means the target was out of line range. Reasons
        // 2 and 3 show sparks on release.
        if (!Alive || t == null || t.data == null || t.data.dead || !t.gameObject.activeInHierarchy) why = 1;
        else if (now >= hookUntil) why = 1;
        else if (GfNet.BlockingNow(t)) why = 2;
        else if (Vector2.Distance(t.transform.position, transform.position) > Mathf.Clamp(GfCfg.BbMaxLine.Value, 5f, 60f)) why = 3;
        if (why >= 0) { Release(why); return; }
        // While the owner is frozen, damage pauses but the release checks above still run.
        if (now < nextTick || TimeStop.IsFrozen(player)) return;
        nextTick = now + Mathf.Clamp(GfCfg.BbTickEvery.Value, 0.1f, 1f);
        Vector2 dir = GfNet.DirTo(t.transform.position, transform.position);
        // Damage per tick is the config value, floored at 0 and scaled by DamageScale(Gun).
        GfNet.Damage(t, player, -dir, Mathf.Max(0f, GfCfg.BbTickDamage.Value) * DamageScale(Gun));
    }

    private void Release(int reason) {
        GfBbReleaseRpc(player.playerID, reason);
        if (Players.Networked) NetworkingManager.RPC_Others(typeof(GfBeachBoy), nameof(GfBbReleaseRpc), player.playerID, reason);
        if (reason == 2) GfLog.Once("bb_escape", "Beach Boy: a hooked foe blocked free for the first time.");
    }

    /// <summary>
    /// Every client runs this, the owner directly and the others by RPC; an unknown owner is
    /// ignored.
    /// </summary>
    [UnboundRPC] public static void GfBbCastRpc(int ownerID, float dx, float dy, float length, float seconds) {
        GfBeachBoy b = Of(ownerID); if (b == null) return;
        b.mode = Mode.Cast; b.modeAt = Cine.Now;
        b.castDir = new Vector2(dx, dy).normalized;
        // The floor of 0.05 keeps CastTip from dividing by zero.
        b.castLen = length; b.castSecs = Mathf.Max(0.05f, seconds);
        // The cooldown starts at cast time, so time spent casting and holding counts toward it.
        b.readyAt = Cine.Now + Mathf.Clamp(GfCfg.BbRecast.Value, 0.2f, 4f);
        StandSpirit.Play(b.player, "cast", 0.45f, b.castDir);
        Sfx.Play("gf_cast", 0.8f, UnityEngine.Random.Range(0.95f, 1.05f));
    }

    [UnboundRPC] public static void GfBbHookRpc(int ownerID, int targetID, float seconds) {
        GfBeachBoy b = Of(ownerID); var t = Players.ById(targetID);
        // If the target is missing or dead, the RPC is ignored and the mode stays Cast.
        if (b == null || t == null || t.data == null || t.data.dead) return;
        b.mode = Mode.Hooked; b.modeAt = Cine.Now; b.targetId = targetID;
        b.hookSecs = seconds; b.hookUntil = Cine.Now + seconds;
        GfMove.StartReel(t, ownerID, seconds, Mathf.Clamp(GfCfg.BbReelSpeed.Value, 0f, 30f));
        StandSpirit.Play(b.player, "reel", seconds, GfNet.DirTo(b.player.transform.position, t.transform.position), t);
        Fx.Sparks(t.transform.position, Vector2.up, 360, 8, 2f, 6f, GfColors.A(GfColors.Line, .9f), .3f, .09f);
        Sfx.Play("gf_hook", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f));
    }

    [UnboundRPC] public static void GfBbReleaseRpc(int ownerID, int reason) {
        GfBeachBoy b = Of(ownerID); if (b == null) return;
        // The sparks must be read before FreeTarget clears targetId below.
        if (reason == 2 || reason == 3) {
            var hurt = Players.ById(b.targetId);
            if (hurt != null) Fx.Sparks(hurt.transform.position, Vector2.up, 360, 6, 3f, 7f, GfColors.A(Color.white, .85f), .2f, .08f);
        }
        // The reel-back starts from hookPos, the last position LateUpdate drew.
        b.backFrom = b.hookPos; b.FreeTarget();
        b.mode = Mode.Back; b.modeAt = Cine.Now;
        var sp = StandSpirit.Of(b.player);
        // Cancels the Stand only if it is playing the reel pose.
        if (sp != null && StandSpirit.IsPlaying(b.player, "reel")) sp.Cancel();
        Sfx.Play("gf_reel", 0.6f, reason == 0 ? 1.15f : 1f);
    }

    /// <summary>
    /// Linear search that returns the first instance matching the owner.
    /// </summary>
    private static GfBeachBoy Of(int ownerID) {
        foreach (var c in All) if (c != null && c.player != null && c.player.playerID == ownerID) return c;
        return null;
    }

    private Vector2 Tip() => StandSpirit.FrontOf(player);

    private Vector2 CastTip(float now) {
        // Ease-out: at u=0.5, e=0.75, so halfway through the cast the tip has covered 75% of
        // castLen.
        float u = Mathf.Clamp01((now - modeAt) / castSecs);
        float e = 1f - (1f - u) * (1f - u);
        return Tip() + castDir * castLen * e;
    }

    private void LateUpdate() {
        if (player == null) return;
        // A hidden body also hides the line.
        bool vis = BodyVisibility.Visible(player);
        KeepHold();
        UpdateHud(vis);
        if (!vis) { ShowLine(false); return; }
        Build();
        float now = Cine.Now;
        Vector2 tipAt = Tip();
        float sag;
        switch (mode) {
            case Mode.Cast:
                hookPos = CastTip(now);
                sag = 0.6f;
                break;
            case Mode.Hooked:
                var held = Players.ById(targetId);
                if (held != null) hookPos = held.transform.position;
                sag = 0.08f;
                break;
            case Mode.Back:
                // Over BackSeconds, the hook slides from backFrom to 0.7 below the tip.
                hookPos = Vector2.Lerp(backFrom, tipAt + Vector2.down * 0.7f, Mathf.Clamp01((now - modeAt) / BackSeconds));
                sag = 0.4f;
                break;
            default:
                // When idle, the hook hangs 0.75 below the tip and sways 0.08 sideways, eased
                // toward that point at 10 × deltaTime per frame.
                hookPos = Vector2.Lerp(hookPos, tipAt + new Vector2(0.08f * Mathf.Sin(now * 1.7f), -0.75f), Mathf.Clamp01(Time.deltaTime * 10f));
                sag = 0.05f;
                break;
        }
        ShowLine(true);
        Vector2 prev = tipAt;
        for (int i = 0; i < Segments; i++) {
            float k = (i + 1f) / Segments;
            // The sag is parabolic, sag·4k(1−k), and peaks at the midpoint; while casting, with
            // sag 0.6, the middle sits 0.6 below the straight line.
            Vector2 p = Vector2.Lerp(tipAt, hookPos, k) + Vector2.down * (sag * 4f * k * (1f - k));
            Fx.Stretch(seg[i], prev, p, 0.045f);
            prev = p;
        }
        // Takes the direction from the sagged point at 92% along the line to the hook, so the hook
        // follows the curve.
        Vector2 dirTip = hookPos - (Vector2.Lerp(tipAt, hookPos, 0.92f) + Vector2.down * (sag * 4f * 0.92f * 0.08f));
        // 57.29578 converts radians to degrees. A degenerate direction falls back to -90, which
        // the +90 below turns into 0.
        float ang = dirTip.sqrMagnitude > 1e-5f ? Mathf.Atan2(dirTip.y, dirTip.x) * 57.29578f : -90f;
        hook.transform.position = new Vector3(hookPos.x, hookPos.y, 0f);
        hook.transform.rotation = Quaternion.Euler(0f, 0f, ang + 90f);
        float bobSize = mode == Mode.Hooked ? 0.3f : 0.18f;
        Vector2 at2 = mode == Mode.Hooked ? Vector2.Lerp(tipAt, hookPos, 0.55f) + Vector2.down * (sag * 4f * 0.55f * 0.45f)
            : hookPos + Vector2.up * 0.32f;
        bob.transform.position = new Vector3(at2.x, at2.y, 0f);
        bob.transform.localScale = new Vector3(bobSize * 2.2f, bobSize * 2.2f, 1f);
    }

    // While idle or reeling back, the Stand keeps its hold pose.
    private void KeepHold() {
        var sp = StandSpirit.Of(player);
        if (sp == null) return;
        if (mode == Mode.Cast || mode == Mode.Hooked) return;
        if (sp.Posing || StandSpirit.IsPlaying(player, "hold")) return;
        // The hold pose is replayed whenever it ends and nothing else is posing.
        StandSpirit.Play(player, "hold", 30f, default);
    }

    private void UpdateHud(bool vis) {
        if (hud == null) return;
        float now = Cine.Now;
        if (mode == Mode.Hooked) {
            // While hooked, the fill is the fraction of the hold still left; hookSecs is floored
            // at 0.1.
            hud.Show(vis && Alive).Mode(3).Fill(Mathf.Clamp01((hookUntil - now) / Mathf.Max(0.1f, hookSecs))).Tint(GfColors.Coral).Pulse(true);
        } else {
            float cd = Mathf.Clamp(GfCfg.BbRecast.Value, 0.2f, 4f);
            // Example: with a cooldown of 2 and 0.5 s left, fill is 0.75. Casting and reeling back
            // show a fixed 0.15.
            float fill = mode == Mode.Idle ? Mathf.Clamp01(1f - (readyAt - now) / cd) : 0.15f;
            hud.Show(vis && Alive).Mode(3).Fill(fill).Tint(GfColors.Reel).Pulse(false);
        }
    }

    /// <summary>
    /// Set by the cast RPC; CastTip and OwnerTick read it.
    /// </summary>
    private float castSecs = 0.3f;

    private void Build() {
        if (built) return;
        built = true;
        for (int i = 0; i < Segments; i++)
            seg[i] = GfSprites.Make("BbLine", Fx.BeamSprite, GfColors.A(GfColors.Line, 0.85f), 17);
        hook = GfSprites.Make("BbHook", GfSprites.Hook, Color.white, 18);
        hook.transform.localScale = new Vector3(0.42f, 0.42f, 1f);
        bob = GfSprites.Make("BbFloat", GfSprites.Float, Color.white, 18);
    }

    private void ShowLine(bool on) {
        if (!built) return;
        for (int i = 0; i < Segments; i++) { if (seg[i] != null) seg[i].enabled = on; }
        if (hook != null) hook.enabled = on;
        if (bob != null) bob.enabled = on;
    }
}
public class GfHiddenBody : MonoBehaviour {
    private static readonly List<GfHiddenBody> All = new List<GfHiddenBody>();
    private readonly List<Renderer> renderers = new List<Renderer>();
    private readonly List<Canvas> canvases = new List<Canvas>();
    private Player player;

    internal static void Hide(Player p) {
        // A second Hide does nothing while one is active, so already-disabled renderers are never
        // recorded.
        if (p == null || p.GetComponent<GfHiddenBody>() != null) return;
        var h = p.gameObject.AddComponent<GfHiddenBody>();
        h.player = p; h.Apply();
    }
    internal static void Show(Player p) {
        var h = p != null ? p.GetComponent<GfHiddenBody>() : null;
        // Destroying the component restores the body in OnDestroy.
        if (h != null) Destroy(h);
    }
    internal static void ClearAll() {
        foreach (var h in All.ToArray()) if (h != null) Destroy(h);
        // Destroy is deferred, so the list is cleared here as well; the later OnDestroy calls then
        // remove nothing.
        All.Clear();
    }
    private void Awake() { All.Add(this); }
    private void Apply() {
        foreach (var root in Roots()) {
            foreach (var r in root.GetComponentsInChildren<Renderer>(true))
                if (r != null && r.enabled && !BodyVisibility.IsModVisual(r)) { r.enabled = false; renderers.Add(r); }
            foreach (var c in root.GetComponentsInChildren<Canvas>(true))
                if (c != null && c.enabled) { c.enabled = false; canvases.Add(c); }
        }
    }
    private IEnumerable<Transform> Roots() {
        yield return transform;
        var gun = player != null && player.data != null && player.data.weaponHandler != null ? player.data.weaponHandler.gun : null;
        if (gun != null) yield return gun.transform;
        // Also hides objects carrying an Unparent whose parent is this body; this scans the whole
        // scene once per Hide.
        foreach (var up in FindObjectsOfType<Unparent>())
            if (up != null && up.parent == transform) yield return up.transform;
    }
    private void LateUpdate() {
        // Switches off each frame any recorded renderer that was switched back on in the meantime.
        foreach (var r in renderers) if (r != null && r.enabled) r.enabled = false;
    }
    /// <summary>
    /// Disabling removes the component, which restores everything.
    /// </summary>
    private void OnDisable() { Destroy(this); }
    private void OnDestroy() {
        All.Remove(this);
        foreach (var r in renderers) if (r != null) r.enabled = true;
        foreach (var c in canvases) if (c != null) c.enabled = true;
        renderers.Clear();
        canvases.Clear();
    }
}
}
