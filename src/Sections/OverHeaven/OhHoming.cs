using System;
using HarmonyLib;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using UnityEngine;

namespace StandverseCards.Sections.OverHeaven {
  /// <summary>A bullet that steers towards the nearest player that its owner may hit, at a capped
  /// turning speed and only after a short delay. Added to Gold Experience Requiem and
  /// The World Over Heaven shots.</summary>
  public class OhHoming : MonoBehaviour {
    private Player owner;
    private MoveTransform move;
    private Player target;
    private float turn, range, delay, age, retarget;

    /// <summary>
    /// A second call on the same bullet reuses its component and overwrites the settings.
    /// </summary>
    internal static void Add(GameObject bullet, Player owner, float turnDegPerSec,
                             float range, float delay) {
      if (bullet == null || owner == null) return;
      OhHoming homing = bullet.GetComponent<OhHoming>() ?? bullet.AddComponent<OhHoming>();
      homing.owner = owner;
      homing.turn = Mathf.Max(0f, turnDegPerSec);
      // Range is held to at least 1 unit and the turn rate to 0 or more; a turn rate of 0 keeps
      // the search running but never steers.
      homing.range = Mathf.Max(1f, range);
      homing.delay = Mathf.Max(0f, delay);
    }

    private void Start() { move = GetComponent<MoveTransform>(); }

    private void Update() {
      try {
        if (move == null || owner == null) return;
        float dt = Time.deltaTime;
        age += dt;
        if (age < delay || dt <= 0f) return;
        // A bullet held by a time stop keeps its heading.
        if (TimeStop.HeldMoves.Count > 0 && TimeStop.HeldMoves.Contains(move)) return;
        // Search again every 0.1 seconds, or at once when the target is lost or dies.
        if (Cine.Now >= retarget || target == null || target.data == null || target.data.dead) {
          retarget = Cine.Now + 0.1f;
          target = OhNet.Nearest(owner, transform.position, range);
        }
        if (target == null) return;
        Vector2 v = move.velocity;
        if (v.sqrMagnitude < 0.25f) return;  // too slow for a heading to mean anything
        Vector2 want = (Vector2)target.transform.position - (Vector2)transform.position;
        if (want.sqrMagnitude < 0.01f) return;
        // The turn per frame is capped at turn×dt: at 40°/s and 60 fps the heading moves at most
        // about 0.67°.
        float a = Mathf.Clamp(Vector2.SignedAngle(v, want), -turn * dt, turn * dt) * Mathf.Deg2Rad;
        float cos = Mathf.Cos(a), sin = Mathf.Sin(a);
        // Speed is kept; only the heading turns, as a 2D rotation of the velocity.
        move.velocity = new Vector3(v.x * cos - v.y * sin, v.x * sin + v.y * cos, move.velocity.z);
      } catch (Exception e) {
        OhLog.Warn("homing", "Homing: " + e);
        // Any error stops this bullet's homing for good, rather than logging every frame.
        enabled = false;
      }
    }
  }
}
