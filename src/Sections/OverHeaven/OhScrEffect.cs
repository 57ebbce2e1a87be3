/*
 * On a local block, the nearest hittable player in range swaps places with the blocker, and the
 * blocker is armed with Over Heaven shots. OnBlock captures both positions and the clamped daze
 * and mirror times. It runs OhScrSwap here and sends the same RPC to the other clients, so each
 * client moves both players to the same points. OhScrSwap plays the visuals first, then teleports
 * both players, dazes the target and then mirrors it. The cooldown lives in readyAt and is cleared
 * at battle start through the OhReset list, which the component joins in Awake and leaves in
 * OnDestroy.
 */
using System;
using HarmonyLib;
using Photon.Pun;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Sections.SteelBallRun;
using StandverseCards.Sections.Stardust;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.OverHeaven {
  /// <summary>Silver Chariot Requiem: a block swaps places with the nearest enemy in range, which
  /// is then dazed and afterwards mirrored, and arms the blocker with empowered shots for a while.</summary>
  public class OhScrEffect : BlockTechnique, IOhReset {
    /// <summary>
    /// This is the Cine.Now time before which a block does nothing. 0 means ready.
    /// </summary>
    private float readyAt;

    protected override void Awake() {
      base.Awake();
      OhReset.All.Add(this);
    }

    protected override void OnDestroy() {
      base.OnDestroy();
      OhReset.All.Remove(this);
    }

    public void ResetPoint(bool battleStart) {
      // Only a battle start clears the cooldown; any other reset keeps it.
      if (battleStart) readyAt = 0f;
    }

    protected override void OnBlock() {
      if (!IsLocal || !Alive || Cine.Now < readyAt || TimeStop.IsFrozen(player)) return;
      // The search range is never below 2, whatever the config says.
      Player target = OhNet.Nearest(player, transform.position, Mathf.Max(2f, OhCfg.ScrRange.Value));
      if (target == null) return;
      // The cooldown is at least 1 second. It only starts once a target is found, so a block with
      // nobody in range costs nothing.
      readyAt = Cine.Now + Mathf.Max(1f, OhCfg.ScrCooldown.Value);
      // Positions are read here and sent as numbers, so every client swaps to the same points
      // rather than to its own view of them.
      Vector2 a = (Vector2)transform.position, b = (Vector2)target.transform.position;
      float daze = Mathf.Clamp(OhCfg.ScrDaze.Value, 0f, 2f);
      float mirror = Mathf.Clamp(OhCfg.ScrMirror.Value, 0f, 4f);
      OhScrSwap(player.playerID, target.playerID, a.x, a.y, b.x, b.y, daze, mirror);
      if (Players.Networked)
        NetworkingManager.RPC_Others(typeof(OhScrEffect), nameof(OhScrSwap),
                                     player.playerID, target.playerID,
                                     a.x, a.y, b.x, b.y, daze, mirror);
      // …and arm the user with empowered shots.
      if (OhShots.StandKind >= 0)
        StandGun.Arm(player, OhShots.StandKind, Mathf.Max(1, OhCfg.ScrShots.Value), 8f);
      OhLog.Once("scr_swap", $"Silver Chariot Requiem swapped souls with player {target.playerID}.");
    }

    [UnboundRPC]
    public static void OhScrSwap(int playerID, int targetID,
                                 float ax, float ay, float bx, float by,
                                 float daze, float mirror) {
      Player a = Players.ById(playerID), b = Players.ById(targetID);
      // If either player is missing or dead, nothing happens on this client, visuals included.
      if (a == null || b == null || a.data == null || b.data == null || a.data.dead || b.data.dead)
        return;
      Vector2 A = new Vector2(ax, ay), B = new Vector2(bx, by);
      // The silver beam starts from the stand spirit's position, not from the player.
      Vector2 ap0 = StandSpirit.PositionOf(a);
      try {
        Sfx.Play("oh_swap", 1f, 1f, 0f);
        Fx.Beam(ap0, B, 0.30f, OhColors.A(OhColors.Silver, 0.9f), 0.3f);
        Fx.Beam(A, B, 0.14f, OhColors.A(Color.white, 0.8f), 0.35f);
        for (int i = 0; i < 6; i++) {
          Vector2 j = UnityEngine.Random.insideUnitCircle * 0.6f;
          Fx.Drift(Util.Visuals.GlowSprite, A + j, (B - A) * 2.2f, 0.7f,
                   OhColors.A(OhColors.Silver, 0.7f), 0.45f, 0f);
          Fx.Drift(Util.Visuals.GlowSprite, B + j, (A - B) * 2.2f, 0.7f,
                   OhColors.A(OhColors.Gold, 0.6f), 0.45f, 0f);
        }
        Fx.Ring(A, 0.3f, 3f, OhColors.A(OhColors.Silver, 0.85f), 0.3f);
        Fx.Ring(B, 0.3f, 3f, OhColors.A(OhColors.Silver, 0.85f), 0.3f);
        if (!StandSpirit.Play(a, "soul_swap", 0.6f, A - B, b)) {
          StandSpirit soul = StandSpirit.Of(a);
          if (soul != null) soul.Flash(1.4f);
        }
      } catch (Exception e) { OhLog.Warn("scr_fx", "Soul Swap visual: " + e); }
      // Both players move only after the effects, so the beams and rings are drawn at the pre-swap
      // points.
      Warp.MoveTo(a, B);
      Warp.MoveTo(b, A);
      // Only the client that owns a player zeroes that player's velocity.
      if (Players.IsLocal(a.data)) Warp.ScaleVelocity(a, 0f);
      if (Players.IsLocal(b.data)) Warp.ScaleVelocity(b, 0f);
      if (daze > 0f) { OhLock.Set(b, daze); OhAura.Show(b, OhAura.Style.Daze, daze, OhColors.Silver); }
      if (mirror > 0f) {
        // The mirror runs from now for daze + mirror seconds, so it outlasts the daze by mirror
        // seconds. For example, daze 1 and mirror 3 give 4 s mirrored, with 3 s after the lock
        // ends.
        OhMirror.Set(b, daze + mirror);
        OhAura.Show(b, OhAura.Style.Mirror, daze + mirror, OhColors.Silver);
      }
    }
  }
}
