using System;
using System.Collections.Generic;
using StandverseCards.Sections.StardustFoes;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.StardustFoes
{
  /// <summary>The Sun: a heat source above the arena that burns every enemy in its direct light for true
  /// damage each second, and fires a telegraphed heat beam at the nearest foe in the sun.</summary>
  public class SxSun : Technique
  {
    internal static readonly List<SxSun> All = new List<SxSun>();
    private readonly Dictionary<int, bool> lastLit = new Dictionary<int, bool>();
    /// <summary>
    /// Static and keyed by playerID: the heal patch checks it on every peer, filled by SxSuLitRpc.
    /// </summary>
    private static readonly HashSet<int> Sunlit = new HashSet<int>();   // client-side, for the VFX layer
    private float heatTick;
    private float beamAt, fireAt;
    private Vector2 beamFrom, beamTo;
    private bool aiming;
    /// <summary>
    /// Far in the past, so the first Hang call treats the sun as not yet shown.
    /// </summary>
    private float hangAt = -100f;
    private const float HeatEvery = 1f;   // seconds between heat ticks

    protected override void Awake()
    {
      base.Awake();
      All.Add(this);
      SxLive.Add();
      // The first beam can come no sooner than two seconds after the stand appears.
      beamAt = Cine.Now + 2f;
    }

    /// <summary>A dead owner's body is switched off, so Update no longer clears the burning flags.</summary>
    private void OnDisable()
    {
      if (IsLocal) Unlight();
    }

    private void OnDestroy()
    {
      All.Remove(this);
      SxLive.Remove();
      // Only the last Sun leaving clears the burning set, because another owner's Sun may still be
      // lighting players.
      if (All.Count == 0) Sunlit.Clear();
    }

    /// <summary>A new round starts the Sun's bookkeeping cleanly: the burning set, the beam cadence and the
    /// sun's appearance belong to rounds, not to the stand.</summary>
    internal static void ResetAll()
    {
      Sunlit.Clear();
      foreach (SxSun s in All)
      {
        if (s == null) continue;
        s.lastLit.Clear();
        s.aiming = false;
        s.beamAt = Cine.Now + 2f;
        s.hangAt = -100f;
      }
    }

    /// <summary>
    /// The Count check spares a hash lookup on every heal while nobody burns.
    /// </summary>
    internal static bool Burning(Player p) { return p != null && Sunlit.Count > 0 && Sunlit.Contains(p.playerID); }

    /// <summary>The sun sits high above the arena, centered, a configured fraction of the map's height below
    /// its top.</summary>
    internal static Vector2 SunPos()
    {
      Rect b = MapBounds.Get();
      // The fraction is clamped to 0.05–0.5. Example: a map 20 high with yMax 10 and a value of
      // 0.2 places the sun at y = 6.
      return new Vector2(b.center.x, b.yMax - b.height * Mathf.Clamp(SxCfg.SuHeight.Value, 0.05f, 0.5f));
    }

    /// <summary>True when nothing solid stands between the player and the sun — direct light.</summary>
    private static bool InSun(Player t, Vector2 sun)
    {
      // The ray starts a little above the player's center, at 0.6 of the radius, so ground under
      // the feet does not shade them.
      Vector2 from = (Vector2)t.transform.position + Vector2.up * Players.Radius(t) * 0.6f;
      Vector2 to = sun - from;
      float d = to.magnitude;
      // A player within 0.5 of the sun gives no usable ray and counts as not lit.
      if (d <= 0.5f) return false;
      // The player is lit only when the terrain cast reaches the full distance; the 0.001 absorbs
      // float error.
      return CastTerrain(from, to / d, d, out Vector2 _) >= d - 0.001f;
    }

    /// <summary>A Stone Mask holder is a vampire, unless they also hold the Red Stone of Aja.</summary>
    internal static bool IsVampire(Player p)
    {
      return CardGate.Has(p, "Stone Mask") && !CardGate.Has(p, "Red Stone of Aja");
    }

    // ------------------------------------------------------------ owner tick

    private void Update()
    {
      if (data == null || player == null) return;
      // Hang runs on every peer, before the local and alive checks, so the sun's visual stays up
      // everywhere.
      Hang();
      if (!IsLocal || !Alive || StandRules.Evolved(player, "The Sun"))
      {
        if (IsLocal) Unlight();
        return;
      }
      if (TimeStop.IsFrozen(player)) return;              // frozen beams do not advance
      Vector2 sun = SunPos();

      heatTick -= Time.deltaTime;
      // The tick is reset instead of carried over, so a long frame gives at most one heat tick.
      if (heatTick <= 0f) { heatTick = HeatEvery; Heat(sun); }

      if (aiming)
      {
        // While aiming, no new target is picked; the beam fires at the telegraphed line even if
        // the target moves.
        if (Cine.Now >= fireAt) Fire();
        return;
      }
      if (Cine.Now < beamAt) return;

      // The beam goes for the nearest foe in the sun, with a visible telegraph and a fixed cadence.
      Player pick = null;
      float best = float.MaxValue;
      foreach (Player e in SxAim.Enemies(player))
      {
        if (!InSun(e, sun)) continue;
        float dd = ((Vector2)e.transform.position - (Vector2)transform.position).sqrMagnitude;
        if (dd < best) { best = dd; pick = e; }
      }
      // With nobody in the sun, beamAt is left as it is, so the beam fires as soon as someone
      // steps into the light.
      if (pick == null) return;
      float telegraph = Mathf.Clamp(SxCfg.SuTelegraph.Value, 0.1f, 2f);
      // The cadence is clamped to 1–7 seconds and counted from the start of the aim, so the
      // telegraph is part of it.
      beamAt = Cine.Now + Mathf.Clamp(SxCfg.SuBeamEvery.Value, 1f, 7f);
      beamFrom = sun;
      Vector2 off = (Vector2)pick.transform.position - sun;
      Vector2 dir = off.normalized;
      // The beam stops at the first terrain it meets, with its length capped at 80.
      float hitFloor = CastTerrain(sun, dir, 80f, out Vector2 _);
      beamTo = sun + dir * Mathf.Min(hitFloor, 80f);
      aiming = true;
      fireAt = Cine.Now + telegraph;
      // Called locally as well as sent to others, so the owner sees the telegraph without a
      // network round trip.
      SxSuAimRpc(player.playerID, beamFrom.x, beamFrom.y, beamTo.x, beamTo.y, telegraph);
      if (Players.Networked) NetworkingManager.RPC_Others(typeof(SxSun), nameof(SxSuAimRpc),
        new object[] { player.playerID, beamFrom.x, beamFrom.y, beamTo.x, beamTo.y, telegraph });
    }

    /// <summary>Clears the burning flag on every player this Sun marked, once it stops shining.</summary>
    private void Unlight()
    {
      if (lastLit.Count == 0) return;
      foreach (KeyValuePair<int, bool> kv in lastLit)
      {
        if (!kv.Value) continue;
        SxSuLitRpc(kv.Key, false);
        if (Players.Networked) NetworkingManager.RPC_Others(typeof(SxSun), nameof(SxSuLitRpc),
          new object[] { kv.Key, false });
      }
      lastLit.Clear();
    }

    private void Heat(Vector2 sun)
    {
      float baseH = Mathf.Max(0f, SxCfg.SuHeat.Value) * SxNet.Scale(player);
      foreach (Player e in SxAim.Enemies(player))
      {
        bool inSun = InSun(e, sun);
        bool vampire = IsVampire(e);
        // A lit-state RPC goes out only when the state changes, or the first time a player is
        // seen, and not every tick.
        if (!lastLit.TryGetValue(e.playerID, out bool was) || was != (inSun && vampire))
        {
          // Only a vampire in the sun is marked burning; other players take heat but keep
          // regenerating.
          lastLit[e.playerID] = inSun && vampire;
          SxSuLitRpc(e.playerID, inSun && vampire);
          if (Players.Networked) NetworkingManager.RPC_Others(typeof(SxSun), nameof(SxSuLitRpc),
            new object[] { e.playerID, inSun && vampire });
        }
        if (!inSun || baseH <= 0f) continue;
        // A vampire burns harder, and healing cannot close that wound — scale the owner's heat.
        float h = vampire ? Mathf.Clamp(SxCfg.SuVampire.Value, 1f, 6f) : 1f;
        SxNet.TrueDamage(e, player, Vector2.down, baseH * h * 1f);
        SxLog.Once(vampire ? "su_vamp" : "su_heat", vampire ? "The Sun burned a Stone Mask vampire for the first time (double heat, no regen)." : "The Sun's heat burned a foe in the open for the first time.");
      }
    }

    private void Fire()
    {
      aiming = false;
      float width = Mathf.Clamp(SxCfg.SuBeamWidth.Value, 0.2f, 3f);
      float dmg = Mathf.Max(0f, SxCfg.SuBeamDamage.Value) * SxNet.Scale(player);
      bool any = false;
      foreach (Player e in SxAim.Enemies(player))
      {
        // A player is hit when the distance from their center to the beam segment is within half
        // the width plus their radius.
        if (Bullets.DistanceToSegment(e.transform.position, beamFrom, beamTo) > width * 0.5f + Players.Radius(e)) continue;
        SxNet.Damage(e, player, beamTo - beamFrom, dmg);
        any = true;
      }
      SxSuBeamRpc(player.playerID, beamFrom.x, beamFrom.y, beamTo.x, beamTo.y, width, any);
      if (Players.Networked) NetworkingManager.RPC_Others(typeof(SxSun), nameof(SxSuBeamRpc),
        new object[] { player.playerID, beamFrom.x, beamFrom.y, beamTo.x, beamTo.y, width, any });
      SxLog.Once("su_beam", "The Sun fired its first heat beam.");
      if (any) SxLog.Once("su_beam_hit", "The Sun's heat beam hit a foe for the first time.");
    }

    /// <summary>Keeps the sun hanging over the arena: it is played again unless it is already showing
    /// (refreshed after 20 seconds) or a summon is playing.</summary>
    private void Hang()
    {
      // A dead owner, an inactive owner or an evolved Sun stops the visual from being replayed.
      if (data.dead || !player.gameObject.activeInHierarchy || StandRules.Evolved(player, "The Sun")) return;
      if ((StandSpirit.IsPlaying(player, "hang") && Cine.Now - hangAt < 20f)
          || StandSpirit.IsPlaying(player, "summon")) return;
      // hangAt moves only when playing succeeds, so a failed play is tried again on the next
      // frame.
      if (!StandSpirit.PlayAt(player, "hang", 30f, SunPos())) return;
      hangAt = Cine.Now;
      SxLog.Once("su_hang", "The Sun rose over the arena for the first time.");
    }

    // ------------------------------------------------------------ VFX layer

    [UnboundRPC] public static void SxSuLitRpc(int targetID, bool burning)
    {
      if (burning) Sunlit.Add(targetID); else Sunlit.Remove(targetID);
    }

    /// <summary>The telegraph is long and visible: a thin amber warning beam, a ring where it lands and a
    /// glow at the sun.</summary>
    [UnboundRPC] public static void SxSuAimRpc(int ownerID, float ax, float ay, float bx, float by, float telegraph)
    {
      Players.ById(ownerID);
      Vector2 a = new Vector2(ax, ay), b = new Vector2(bx, by);
      // The telegraph length is clamped again on receipt, so a remote value cannot stretch the
      // warning past 2 seconds.
      float tele = Mathf.Clamp(telegraph, 0.1f, 2f);
      Fx.Beam(a, b, 0.06f, SxColors.A(SxColors.Sun, 0.45f), tele);
      Fx.Ring(b, 1.6f, 0.4f, SxColors.A(SxColors.Sun, 0.5f), tele);
      Fx.Flash(a, 4.5f, SxColors.A(SxColors.Sun, 0.35f), tele);
      Sfx.Play("sx_sunaim", 0.6f, 1f);
    }

    /// <summary>A focused pillar of light: a wide beam plus a tight hot core over it, a flash and sparks at
    /// the impact, and a little shake on a hit.</summary>
    [UnboundRPC] public static void SxSuBeamRpc(int ownerID, float ax, float ay, float bx, float by, float width, bool hit)
    {
      Vector2 a = new Vector2(ax, ay), b = new Vector2(bx, by);
      float w = Mathf.Clamp(width, 0.2f, 3f);
      Fx.Beam(a, b, w, SxColors.A(SxColors.Sun, 0.7f), 0.25f);                 // the heat
      Fx.Beam(a, b, w * 0.4f, SxColors.A(SxColors.SunCore, 0.7f), 0.2f);        // its white-hot core
      Fx.Flash(b, 1.8f, SxColors.A(SxColors.Sun, 0.6f), 0.2f);                  // the impact
      Fx.Sparks(b, (a - b).normalized, 120f, 10, 3f, 9f, SxColors.A(SxColors.Sun, 0.85f), 0.35f, 0.12f);
      if (hit) Fx.Shake((b - a).normalized * 0.4f);
      Sfx.Play("sx_sunbeam", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f));
    }
  }

  /// <summary>A vampire burning in the sun does not regenerate: small trickle heals are refused while it
  /// burns.</summary>
  [HarmonyLib.HarmonyPatch(typeof(HealthHandler), "Heal")]
  internal static class SxSunHealPatch
  {
    private const float TrickleMax = 1f;

    private static bool Prefix(HealthHandler __instance, float healAmount)
    {
      // Only heals above 0 and up to 1 are candidates; larger heals always pass, even for a
      // burning vampire.
      if (SxSun.All.Count == 0 || __instance == null || healAmount <= 0f || healAmount > TrickleMax) return true;
      try
      {
        if (!SxSun.Burning(__instance.GetComponent<Player>())) return true;
        SxLog.Once("su_noregen", "The Sun stopped a vampire's regeneration for the first time.");
        // Returning false skips HealthHandler.Heal entirely for this trickle.
        return false;
      }
      catch (Exception e) { SxLog.Warn("sun_heal", "Sun heal block: " + e.Message); return true; }
    }
  }
}
