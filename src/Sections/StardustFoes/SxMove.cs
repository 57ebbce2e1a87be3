using System;
using System.Collections.Generic;
using StandverseCards.Sections.StardustFoes;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.StardustFoes
{
  /// <summary>Motion control: Move-kind techniques own a living player's velocity for a bounded time, by bare
  /// flags the patches below read each physics step.</summary>
  internal static class SxMove
  {
    /// <summary>
    /// A player holds at most one entry of each kind, so a roll and a yank can coexist.
    /// </summary>
    internal const int KindRoll = 0, KindYank = 1;
    internal const float EdgeMargin = 1.2f;   // keep the rider this far from the map edge
    internal static int Active { get { return ByPlayer.Count; } }

    private sealed class Entry
    {
      public int Kind;
      public float Until;
      public Vector2 Dir;       // roll: the command being followed (steered, clamped at edges)
      public float Speed;       // roll: value/sec along Dir · yank: pull speed
      public float Steer;       // roll: max °/s the command turns toward the aim (0 = as given)
      public int TowardID = -1; // yank: the id of the player being pulled toward
    }

    private static readonly Dictionary<int, List<Entry>> ByPlayer = new Dictionary<int, List<Entry>>();

    private static Entry Set(Player p, int kind, float seconds)
    {
      if (p == null || seconds <= 0f) return null;
      if (!ByPlayer.TryGetValue(p.playerID, out List<Entry> list)) ByPlayer[p.playerID] = list = new List<Entry>();
      Entry e = list.Find(x => x.Kind == kind);
      if (e == null) list.Add(e = new Entry { Kind = kind });
      // Restarting can only lengthen an entry. Each call adds at most 4s from now, so an entry
      // never ends more than 4s ahead.
      e.Until = Mathf.Max(e.Until, Cine.Now + Mathf.Min(seconds, 4f));   // extend, capped at 4s per technique
      return e;
    }

    internal static void StartRoll(Player p, Vector2 dir, float speed, float seconds, float steer)
    {
      Entry e = Set(p, KindRoll, seconds);
      if (e == null) return;
      // A near-zero direction falls back to right, so the roll always has a unit heading.
      e.Dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;
      // The roll speed is floored at 4, so a roll always moves visibly.
      e.Speed = Mathf.Max(4f, speed);
      e.Steer = Mathf.Max(0f, steer);
    }

    /// <summary>The unit dir the roll's rider is following (Zero when not rolling).</summary>
    internal static Vector2 RollDir(Player p)
    {
      if (p == null || !ByPlayer.TryGetValue(p.playerID, out List<Entry> list)) return Vector2.zero;
      Entry e = Live(list, KindRoll, Cine.Now);
      return e != null ? e.Dir : Vector2.zero;
    }

    internal static void StartYank(Player p, Player toward, float speed, float seconds)
    {
      if (toward == null) return;
      Entry e = Set(p, KindYank, seconds);
      if (e == null) return;
      e.Speed = Mathf.Max(1f, speed);
      e.TowardID = toward.playerID;
    }

    internal static void End(Player p, int kind)
    {
      if (p == null || !ByPlayer.TryGetValue(p.playerID, out List<Entry> list)) return;
      list.RemoveAll(x => x.Kind == kind);
      if (list.Count == 0) ByPlayer.Remove(p.playerID);
    }

    /// <summary>Round teardown: controlled motion must never straddle a round boundary.</summary>
    internal static void ClearAll() { ByPlayer.Clear(); }

    private static Entry Live(List<Entry> list, int kind, float now)
    {
      foreach (Entry e in list) if (e.Kind == kind && now < e.Until) return e;
      return null;
    }

    /// <summary>One physics step of controlled motion for LOCAL players; true would skip the vanilla step.</summary>
    internal static bool Tick(CharacterData data, ref Vector2 v)
    {
      Player p = data.player;
      // Only the local side writes velocity; remote copies follow the network.
      if (p == null || !Players.IsLocal(data) || !ByPlayer.TryGetValue(p.playerID, out List<Entry> list))
        return false;
      if (data.dead)                                   // a player without control does not fly
      {
        // Dropping a dead player's entries keeps them from resuming motion if they revive.
        ByPlayer.Remove(p.playerID);
        return false;
      }
      float now = Cine.Now;
      // Expired entries are pruned here, so Active falls back to zero and the patches return to
      // two compares.
      list.RemoveAll(e => now >= e.Until);
      if (list.Count == 0) { ByPlayer.Remove(p.playerID); return false; }

      Entry roll = Live(list, KindRoll, now);
      if (roll != null)
      {
        if (roll.Steer > 0f)                            // the roll follows the player's aim while it lasts
        {
          Vector2 aim = SxAim.Aim(p);
          float want = Vector2.SignedAngle(roll.Dir, aim);
          // Example: a steer of 360°/s with a 0.02s step turns the roll at most 7.2° per step.
          float max = roll.Steer * Time.fixedDeltaTime;
          roll.Dir = SxAim.Rotate(roll.Dir, Mathf.Clamp(want, -max, max)).normalized;
        }
        v = KeepInside(p, roll.Dir * roll.Speed, ref roll.Dir);
        // The last step's velocity is scaled to 35% so the roll does not end at full speed.
        if (now + Time.fixedDeltaTime >= roll.Until) v *= 0.35f;
        return false;
      }
      Entry yank = Live(list, KindYank, now);
      if (yank != null)
      {
        Player toward = Players.ById(yank.TowardID);
        // Setting Until to 0 ends the yank; the next step prunes it.
        if (toward == null || toward.data == null || toward.data.dead) { yank.Until = 0f; return false; }
        Vector2 to = (Vector2)toward.transform.position - (Vector2)p.transform.position;
        // Within 1.6 units the pull counts as arrived, so the rider stops instead of overshooting
        // and jittering.
        if (to.magnitude < 1.6f)                       // arrived
        {
          yank.Until = 0f;
          return false;
        }
        v = to.normalized * yank.Speed + Vector2.up * 2f;     // the small lift keeps the pull off the ground
      }
      return false;
    }

    /// <summary>The motion stays on the map: the straight path is clipped to the current map bounds (the
    /// roll's direction is corrected, so following the player's aim cannot send it back out).</summary>
    private static Vector2 KeepInside(Player p, Vector2 v, ref Vector2 dir)
    {
      Rect b = MapBounds.Get();
      float m = Players.Radius(p) + EdgeMargin;
      // The look-ahead is two physics steps, so the rider stops before reaching the margin.
      Vector2 next = (Vector2)p.transform.position + v * (Time.fixedDeltaTime * 2f);
      Vector2 fixedDir = dir;
      // Only the component moving outward is zeroed, so motion along the edge or back inward
      // continues.
      if ((next.x < b.xMin + m && v.x < 0f) || (next.x > b.xMax - m && v.x > 0f)) { v.x = 0f; fixedDir.x = 0f; }
      if ((next.y < b.yMin + m && v.y < 0f) || (next.y > b.yMax - m && v.y > 0f)) { v.y = 0f; fixedDir.y = 0f; }
      // If both components were zeroed, dir is left unchanged instead of being normalized from
      // zero.
      if (fixedDir != dir && fixedDir.sqrMagnitude > 0.0001f) dir = fixedDir.normalized;
      return v;
    }

    internal static bool SkipGravity(CharacterData data)
    {
      Player p = data != null ? data.player : null;
      if (p == null || !Players.IsLocal(data) || !ByPlayer.TryGetValue(p.playerID, out List<Entry> list)) return false;
      float now = Cine.Now;
      // Any unexpired entry of either kind suspends gravity, even before Tick prunes it.
      foreach (Entry e in list) if (now < e.Until) return true;
      return false;
    }
  }

  /// <summary>Runs before a player's physics step: while a technique holds the wheel, it writes that step's
  /// velocity. Players not playing, not simulated or kinematic keep the vanilla physics; with nothing
  /// active this patch is two compares.</summary>
  [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
  internal static class SxVelocityPatch
  {
    private static bool Prefix(ref Vector2 ___velocity, bool ___simulated, bool ___isKinematic, CharacterData ___data)
    {
      if (SxMove.Active == 0 || ___data == null) return true;
      try
      {
        if (!___data.isPlaying || !___simulated || ___isKinematic) return true;
        // Tick never returns true, so the vanilla step always runs after the velocity is written.
        return !SxMove.Tick(___data, ref ___velocity);
      }
      catch (Exception e) { SxLog.Warn("vel", "Movement patch: " + e.Message); return true; }
    }
  }

  /// <summary>Gravity is added separately; skipping its add during a controlled motion keeps a rolling or
  /// tethered player on the path instead of drifting with the arc.</summary>
  [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
  internal static class SxGravityPatch
  {
    private static bool Prefix(CharacterData ___data)
    {
      if (SxMove.Active == 0 || ___data == null) return true;
      // On an error gravity applies as usual.
      try { return !SxMove.SkipGravity(___data); }
      catch (Exception e) { SxLog.Warn("grav", "Gravity patch: " + e.Message); return true; }
    }
  }
}
