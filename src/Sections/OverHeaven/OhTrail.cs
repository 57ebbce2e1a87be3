using System;
using HarmonyLib;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Sections.SteelBallRun;
using UnityEngine;

namespace StandverseCards.Sections.OverHeaven {
  /// <summary>A thin coloured tail behind a projectile: a small world spark left where it was a
  /// moment ago, in the trail's own tint. Removed with the bullet.</summary>
  public class OhTrail : MonoBehaviour {
    private Color color;
    private float every, next;
    private Vector3 last;

    internal static void Add(GameObject bullet, Color c, float every) {
      if (bullet == null) return;
      OhTrail trail = bullet.GetComponent<OhTrail>() ?? bullet.AddComponent<OhTrail>();
      trail.color = c;
      // One spark per interval, never faster than every 0.015 seconds.
      trail.every = Mathf.Max(0.015f, every);
      trail.last = bullet.transform.position;
    }

    private void Update() {
      // Timed on Cine.Now, the same clock the block cooldown uses.
      if (Cine.Now < next) return;
      next = Cine.Now + every;
      Vector3 p = transform.position;
      Vector2 d = (Vector2)(last - p);
      last = p;
      // 0.0004 is 0.02 units squared; a shorter step since the last spark leaves none.
      if (d.sqrMagnitude < 0.0004f) return; // not moving: nothing was left behind
      Fx.Spark(p, d.normalized * UnityEngine.Random.Range(1f, 3f)
                 + UnityEngine.Random.insideUnitCircle, 0.13f, OhColors.A(color, 0.85f), 0.28f);
    }
  }

  /// <summary>Gives a bullet a visible form: a spinning sprite, or an arrowhead pointing where it flies.</summary>
  public class OhSpinner : MonoBehaviour {
    private Transform art;
    private float spin;

    internal static void Add(GameObject bullet, string fxName, float degPerSec, float size) {
      Sprite sprite = Fx.Sprite(fxName);
      if (bullet == null || sprite == null) return;
      SpriteRenderer sr = Util.Visuals.MakeWorldSprite(
        "SV_OhSpinner", bullet.transform, sprite, Color.white, 0, 14);
      // Divides out the bullet's scale so the sprite appears size units wide whatever the bullet's
      // scale; the scale is taken to be at least 0.05.
      float s = size / Mathf.Max(0.05f, Mathf.Abs(bullet.transform.lossyScale.x));
      sr.transform.localPosition = Vector3.zero;
      sr.transform.localScale = new Vector3(s, s, 1f);
      OhSpinner sp = sr.gameObject.AddComponent<OhSpinner>();
      sp.art = sr.transform;
      sp.spin = degPerSec;
    }

    private void LateUpdate() {
      if (art == null) return;
      // A non-zero spin makes a spinner; zero makes an arrowhead that points along the flight.
      if (spin != 0f) { art.Rotate(0f, 0f, -spin * Time.deltaTime); return; }
      // The arrowhead follows the shaft it is pinned to.
      MoveTransform m = art.parent != null ? art.parent.GetComponent<MoveTransform>() : null;
      // Below 0.1 units/s the arrowhead keeps its last angle.
      if (m == null || ((Vector2)m.velocity).sqrMagnitude < 0.01f) return;
      art.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(m.velocity.y, m.velocity.x) * Mathf.Rad2Deg);
    }
  }

  /// <summary>Rotation's Infinite Shot: golden arms whirling around the bullet, an ice-tinted core
  /// spinning the other way within them, sparks peeling off while it moves, and a round glow.
  /// Created with the bullet, removed with it.</summary>
  public class OhInfiniteShot : MonoBehaviour {
    private SpriteRenderer arms, inner, glow;
    private RayCastTrail trail;
    private float clock, spark;
    private Vector3 last;

    // RayCastTrail's spawn time, kept fresh while a cinematic holds the shot still so its ray
    // does not reach back across the pause and hit the shooter.
    private static readonly AccessTools.FieldRef<RayCastTrail, float> TrailSpawnTime = TrailRef();

    private static AccessTools.FieldRef<RayCastTrail, float> TrailRef() {
      try {
        return AccessTools.FieldRefAccess<RayCastTrail, float>("timeAtSpawn");
      } catch (Exception e) {
        OhLog.Warn("infinite_trail_ref",
                   "Infinite Rotation: no RayCastTrail.timeAtSpawn (" + e.Message
                     + "); a nail held by a cinematic can hit its shooter.");
        // With no field reference, the reset of the spawn time is simply skipped.
        return null;
      }
    }

    internal static void Attach(GameObject bullet) {
      // Only one per bullet; a second call does nothing.
      if (bullet == null || bullet.GetComponent<OhInfiniteShot>() != null) return;
      OhInfiniteShot s = bullet.AddComponent<OhInfiniteShot>();
      Sprite ring = Fx.Sprite("oh_infinite") ?? Fx.RingSprite;
      // The sprites are made on their own, not as children of the bullet, so OnDestroy removes
      // them.
      s.glow = Fx.MakeSprite("SV_OhInfGlow", Util.Visuals.GlowSprite, OhColors.A(OhColors.Gold, 0.35f), 14);
      s.arms = Fx.MakeSprite("SV_OhInfArms", ring, Color.white, 15);
      s.inner = Fx.MakeSprite("SV_OhInfInner",
                              Fx.Sprite("sb_nailspin") ?? Fx.RingSprite,
                              OhColors.A(SbNailFx.Ice, 0.8f), 16);
      s.last = bullet.transform.position;
      s.trail = bullet.GetComponent<RayCastTrail>();
      s.Place();
    }

    private void LateUpdate() { Place(); }

    private void Place() {
      if (arms == null) return;
      Vector3 p = transform.position;
      Vector2 step = (Vector2)(p - last);
      last = p;
      // Below 0.001 units of movement in a frame the shot counts as held still.
      bool moved = step.sqrMagnitude > 0.000001f;
      // While the shot stands still, its ray's start time is reset so the trail does not
      // stretch from where it stopped.
      if (!moved && trail != null && TrailSpawnTime != null) {
        TrailSpawnTime(trail) = Time.time;
      }
      // The spin clock only runs while the shot moves, so a held nail freezes its whirl too.
      if (moved) clock += Time.deltaTime;
      float breathe = 1f + 0.08f * Mathf.Sin(clock * 14f);
      arms.transform.position = new Vector3(p.x, p.y, 0f);
      arms.transform.rotation = Quaternion.Euler(0f, 0f, -clock * 1080f);
      arms.transform.localScale = Vector3.one * 2.6f * breathe;
      arms.color = OhColors.A(Color.white, 0.85f);
      inner.transform.position = arms.transform.position;
      inner.transform.rotation = Quaternion.Euler(0f, 0f, clock * 1400f);
      inner.transform.localScale = Vector3.one * 1.3f;
      glow.transform.position = arms.transform.position;
      glow.transform.localScale = Vector3.one * 4.2f;

      // While moving, sparks peel off both sides of the arms.
      spark -= Time.deltaTime;
      // At most one pair of sparks every 0.025 seconds, and none while still.
      if (spark > 0f || !moved) return;
      spark = 0.025f;
      float a = clock * 18f;
      Vector2 side = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
      Fx.Spark((Vector2)p + side * 1.2f,
               new Vector2(-side.y, side.x) * 7f - step.normalized * 2f,
               0.12f, OhColors.A(OhColors.Gold, 0.9f), 0.30f);
      Fx.Spark((Vector2)p - side * 0.8f, new Vector2(side.y, -side.x) * 6f,
               0.10f, OhColors.A(SbNailFx.Edge, 0.85f), 0.25f);
    }

    /// <summary>
    /// The sprites are not the bullet's children, so they are shown and hidden here along with it.
    /// </summary>
    private void OnDisable() { SetArt(false); }
    private void OnEnable() { SetArt(true); }

    private void SetArt(bool on) {
      if (arms != null) arms.enabled = on;
      if (inner != null) inner.enabled = on;
      if (glow != null) glow.enabled = on;
    }

    private void OnDestroy() {
      if (arms != null) Destroy(arms.gameObject);
      if (inner != null) Destroy(inner.gameObject);
      if (glow != null) Destroy(glow.gameObject);
    }
  }
}
