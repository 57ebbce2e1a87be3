/*
 * Slides a foe sideways when the owner blocks. On the owner's client, OnBlock picks the nearest
 * foe in range and Clear finds a terrain-free slide, first away from the blocker, then toward.
 * JdSoShift, run locally and by RPC, moves the foe and that foe's bullets by the same dx and plays
 * effects. All feeds RearmAll; CrackFx is a separate static effect.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using UnboundLib.Utils;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using StandverseCards.Weapons;

namespace StandverseCards.Sections.JoJolands {
// Smooth Operators (Block): on block, the nearest foe in range slides sideways,
// clamped against terrain; their own bullets slide with them. Off once evolved.
public class JdSmoothOpsEffect : BlockTechnique {
    internal static readonly List<JdSmoothOpsEffect> All = new List<JdSmoothOpsEffect>();

    private float readyAt;
    /// <summary>
    /// Shared by all instances, so CrackFx plays at most once per 0.12 s overall.
    /// </summary>
    private static float lastCrack;

    protected override void Awake() {
        base.Awake();
        All.Add(this);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        All.Remove(this);
    }

    internal static void RearmAll() {
        foreach (JdSmoothOpsEffect s in All) {
            if (s != null) s.readyAt = 0f;
        }
    }

    internal bool Active => player != null && !StandRules.Evolved(player, "Smooth Operators");

    protected override void OnBlock() {
        // Only the owner's client decides; other clients just receive the shift.
        if (!IsLocal || !Alive || Cine.Now < readyAt || !Active || TimeStop.IsFrozen(player)) return;
        Player target = JdAim.Nearest(player, transform.position, Mathf.Clamp(JdCfg.SoRange.Value, 2f, 60f));
        if (target == null) return;
        float slide = Mathf.Clamp(JdCfg.SoSlide.Value, 0.5f, 10f);
        // Side is +1 when the foe is to the right. Exactly level gives 0, which becomes 1.
        float side = Mathf.Sign(target.transform.position.x - transform.position.x);
        if (side == 0f) side = 1f;
        // Away from the blocker first; the other way if there is no room.
        float dx = Clear(target, side, slide);
        // Slides shorter than 0.8 are treated as no room.
        if (Mathf.Abs(dx) < 0.8f) dx = Clear(target, -side, slide);
        if (Mathf.Abs(dx) < 0.8f) return;
        // The cooldown is set only after a slide succeeds; a block that finds nothing leaves the
        // technique ready.
        readyAt = Cine.Now + Mathf.Clamp(JdCfg.SoCooldown.Value, 0.5f, 7f);
        JdSoShift(player.playerID, target.playerID, dx);
        if (Players.Networked) NetworkingManager.RPC_Others(typeof(JdSmoothOpsEffect), nameof(JdSoShift), player.playerID, target.playerID, dx);
        JdLog.Once("so_slide", $"Smooth Operators: slid player {target.playerID} {dx:0.0} units for the first time.");
    }

    // The signed slide that keeps the body out of terrain, or 0 if none fits.
    private static float Clear(Player t, float dir, float slide) {
        Vector2 from = t.transform.position;
        float r = Players.Radius(t) * 0.9f;
        // Starts from the terrain cast's value, minus the shrunken radius and a 0.1 margin,
        // clamped to 0..slide. Example: a value of 2 with r 0.45 gives 1.45.
        float dist = Mathf.Clamp(Technique.CastTerrain(from, new Vector2(dir, 0f), slide + r, out Vector2 _) - r - 0.1f, 0f, slide);
        // Tries up to four distances, each 0.5 shorter, while above 0.5. From 1.45 it tests 1.45
        // and 0.95, then stops.
        for (int i = 0; i < 4 && dist > 0.5f; dist -= 0.5f, i++) {
            if (!Technique.OverlapsTerrain(from + new Vector2(dir * dist, 0f), r)) return dir * dist;
        }
        return 0f;
    }

    [UnboundRPC] public static void JdSoShift(int ownerID, int targetID, float dx) {
        Player owner = Players.ById(ownerID);
        Player t = Players.ById(targetID);
        if (t == null || t.data == null || t.data.dead) return;
        Vector2 from = t.transform.position;
        Vector2 shift = new Vector2(dx, 0f);
        // dx was checked on the owner's client; receiving clients apply it without their own
        // terrain test.
        StandverseCards.Core.Warp.MoveTo(t, from + shift);
        foreach (Bullets.Entry entry in Bullets.All()) {
            if (entry.Go == null || entry.Owner != t) continue;
            // Each bullet owned by the target moves by the same dx.
            entry.Go.transform.position += new Vector3(dx, 0f, 0f);
        }
        if (owner != null) StandSpirit.Play(owner, "slide", 0.6f, (Vector2)(t.transform.position - owner.transform.position), t);
        // A hidden target is still moved but gets no visuals.
        if (!BodyVisibility.Visible(t)) return;
        float r = Players.Radius(t);
        Vector2 feet = from + Vector2.down * r;
        for (int i = 0; i < 5; i++)
            Fx.Beam(feet + Vector2.up * (0.15f * i), feet + shift + Vector2.up * (0.15f * i), 0.05f, JdColors.A(JdColors.Robot, 0.5f - 0.08f * i), 0.25f);
        Fx.Ring(from + shift, 0.2f, r * 2.2f, JdColors.A(JdColors.Robot, 0.8f), 0.25f);
        Fx.Sparks(feet + shift, Vector2.up, 120f, 8, 2f, 6f, JdColors.A(JdColors.Robot, 0.85f), 0.3f, 0.08f);
        Sfx.Play("jd_slide", 0.8f, UnityEngine.Random.Range(0.95f, 1.05f));
    }

    internal static void CrackFx(Player victim) {
        if (Cine.Now - lastCrack < 0.12f || victim == null || !BodyVisibility.Visible(victim)) return;
        lastCrack = Cine.Now;
        Vector2 at = victim.transform.position;
        // The floor is the terrain hit within 8 units below, or the body's bottom if nothing is
        // hit.
        Vector2 floor = Technique.CastTerrainHit(at, Vector2.down, 8f, out Vector2 hit, out Vector2 _)
            ? hit : at + Vector2.down * Players.Radius(victim);
        Fx.Sparks(floor, Vector2.up, 150f, 9, 3f, 8f, JdColors.A(JdColors.Robot, 0.9f), 0.35f, 0.1f);
        Fx.Ring(floor, 0.1f, 1.2f, JdColors.A(JdColors.Robot, 0.7f), 0.2f);
        Fx.Beam(at, floor, 0.04f, JdColors.A(JdColors.Robot, 0.45f), 0.12f);
        Sfx.Play("jd_crack", 0.5f, UnityEngine.Random.Range(0.9f, 1.15f));
    }
}
}
