/*
 * Registers two StandGun shot kinds and keeps their ids, which stay -1 if registration never ran
 * or StandGun had no room. The stand kind's three hooks each read the owner's card at call time,
 * so one kind serves six cards. SetupBullet scales damage and speed, adds glow, trail and homing,
 * and for Tusk Act 4 adds wall piercing and the muzzle effects. BulletHit adds Love Train's extra
 * damage, and BulletHitFx picks the hit effect. IsTuskNail lets the hit patch find nails, whose
 * damage is landed there and not in BulletHit.
 */
using System;
using StandverseCards.Core;
using StandverseCards.Sections.SteelBallRun;
using StandverseCards.Sections.Stardust;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.OverHeaven {
  /// <summary>The shared parts of OVER HEAVEN's empowered shots: the two StandGun kinds
  /// registered here and what each card adds to its shots.</summary>
  internal static class OhShots {
    internal static int ArrowKind = -1;
    internal static int StandKind = -1;

    internal static void Register() {
      // Both multipliers are floored at 0.1, so a zero or negative config still leaves the arrow
      // some damage and speed.
      ArrowKind = StandGun.Register(new StandGun.Kind {
        Name = "Stand Arrow",
        DamageMult = Mathf.Max(0.1f, OhCfg.ArShotDamage.Value),
        SpeedMult = Mathf.Max(0.1f, OhCfg.ArShotSpeed.Value),
        Glow = OhColors.A(OhColors.Gold, 0.85f), GlowSize = 1.1f,
        OnBullet = (b, o) => { OhTrail.Add(b, OhColors.Gold, 0.035f);
                               OhSpinner.Add(b, "oh_arrowhead", 0f, 1.1f); },
        OnHitFx = (o, t, at) => {
          Fx.Star(at, 1.6f, OhColors.Gold, 0.30f);
          Fx.Ring(at, 0.3f, 2.4f, OhColors.A(OhColors.Gold, 0.8f), 0.25f);
          Sfx.Play("oh_arrow", 0.6f, UnityEngine.Random.Range(0.95f, 1.08f));
        },
      });
      StandKind = StandGun.Register(new StandGun.Kind {
        Name = "Over Heaven",
        OnBullet = SetupBullet,
        OnHit = BulletHit,
        OnHitFx = BulletHitFx,
      });
      // With a negative id, IsTuskNail is always false and Silver Chariot Requiem skips arming the
      // blocker.
      if (ArrowKind < 0 || StandKind < 0)
        OhLog.Warn("kinds", $"StandGun had no room for OVER HEAVEN's shot kinds (arrow {ArrowKind}, stand {StandKind}); empowered shots are off.");
    }

    /// <summary>Whether a bullet is an Over Heaven shot fired by a Tusk Act 4 holder.</summary>
    internal static bool IsTuskNail(GameObject bullet, Player owner) =>
      StandKind >= 0 && bullet != null && owner != null
        && StandGun.KindOf(bullet) == StandKind
        && ModeOf(owner) == OhMode.Rotation;

    /// <summary>Which of this player's cards makes its shots special (they hold at most one).</summary>
    internal static OhMode ModeOf(Player p) {
      // A missing player, player data or card list gives None.
      if (p == null || p.data == null || p.data.currentCards == null) return OhMode.None;
      // Cards are checked in list order and the first matching name wins. Other cards are skipped.
      foreach (CardInfo c in p.data.currentCards) {
        if (c == null) continue;
        switch (c.cardName) {
          case "Gold Experience Requiem": return OhMode.Requiem;
          case "Silver Chariot Requiem": return OhMode.Rapier;
          case "The World Over Heaven": return OhMode.Overwrite;
          case "Made in Heaven": return OhMode.Heaven;
          case "Tusk Act 4": return OhMode.Rotation;
          case "D4C Love Train": return OhMode.Misfortune;
        }
      }
      return OhMode.None;
    }

    internal static Color ColorOf(OhMode m) {
      switch (m) {
        case OhMode.Requiem: return OhColors.Gold;
        case OhMode.Rapier: return OhColors.Silver;
        case OhMode.Overwrite: return OhColors.Heaven;
        case OhMode.Heaven: return OhColors.Sky;
        // Rotation's tint uses the same index, 4, that Dress and Muzzle get below.
        case OhMode.Rotation: return SbNailFx.Tint(4);
        case OhMode.Misfortune: return OhColors.Light;
        default: return Color.white;
      }
    }

    /// <summary>Rotation's shots go through walls.</summary>
    private static void PierceWalls(GameObject bullet) {
      RayCastTrail r = bullet.GetComponent<RayCastTrail>();
      // The ray's mask is swapped for its ignore-walls mask. A bullet without a RayCastTrail is
      // left as it is.
      if (r != null) r.mask = r.ignoreWallsMask;
    }

    private static void Damage(GameObject b, float mult) {
      ProjectileHit h = b.GetComponent<ProjectileHit>();
      // A negative multiplier is clamped to 0, so damage never turns negative. For example, 20
      // damage × 1.5 gives 30.
      if (h != null) h.damage *= Mathf.Max(0f, mult);
    }

    private static void Speed(GameObject b, float mult) {
      MoveTransform m = b.GetComponent<MoveTransform>();
      // The floor of 0.05 keeps the bullet moving even at a zero config.
      if (m != null) m.localForce *= Mathf.Max(0.05f, mult);
    }

    private static void SetupBullet(GameObject b, Player owner) {
      // The mode is read when the bullet is fired, so a card change afterwards does not alter this
      // bullet's setup.
      OhMode mode = ModeOf(owner);
      Color c = ColorOf(mode);
      switch (mode) {
        case OhMode.Requiem:
          Damage(b, OhCfg.GerShotDamage.Value);
          StandGun.AddGlow(b, OhColors.A(c, 0.9f), 1.2f);
          OhTrail.Add(b, c, 0.035f);
          OhHoming.Add(b, owner, OhCfg.GerHoming.Value, 40f, 0.08f);
          break;
        case OhMode.Rapier:
          Damage(b, OhCfg.ScrShotDamage.Value);
          Speed(b, OhCfg.ScrShotSpeed.Value);
          StandGun.AddGlow(b, OhColors.A(c, 0.85f), 1.0f);
          OhTrail.Add(b, c, 0.025f);
          break;
        case OhMode.Overwrite:
          Damage(b, OhCfg.TwShotDamage.Value);
          // The knife look is added only when the owner also holds The World.
          if (CardGate.Has(owner, "The World"))
            ScTheWorld.DressKnife(b);
          StandGun.AddGlow(b, OhColors.A(c, 0.9f), 1.2f);
          OhTrail.Add(b, c, 0.04f);
          OhHoming.Add(b, owner, OhCfg.TwHoming.Value, 45f, 0.05f);
          break;
        case OhMode.Heaven:
          Speed(b, OhCfg.MhBulletSpeed.Value);
          StandGun.AddGlow(b, OhColors.A(c, 0.75f), 0.9f);
          OhTrail.Add(b, c, 0.025f);
          break;
        case OhMode.Rotation:
          Damage(b, OhCfg.TkShotDamage.Value);
          PierceWalls(b);
          Unstoppable.TagBullet(b, OhCfg.TkCollapseDomains.Value);
          OhInfiniteSeek.Add(b, owner);
          StandGun.AddGlow(b, OhColors.A(OhColors.Gold, 0.6f), 1.8f);
          OhTrail.Add(b, OhColors.Gold, 0.025f);
          SbNailFx.Dress(b, 4);
          OhInfiniteShot.Attach(b);
          {
            // The muzzle point is the gun's shoot position. Without a gun or shoot position, it
            // falls back to the bullet's position, facing right.
            Gun gun = owner.data != null && owner.data.weaponHandler != null
                        ? owner.data.weaponHandler.gun : null;
            Transform sp = gun != null ? gun.shootPosition : null;
            Vector2 at = sp != null ? (Vector2)sp.position : (Vector2)b.transform.position;
            Vector2 dir = sp != null ? (Vector2)sp.forward : Vector2.right;
            SbNailFx.Muzzle(owner, at, dir, 4);
            OhTuskEffect.OnInfiniteShot(owner, at, dir);
            // Only the shooter's own client runs this.
            if (owner.data != null && Players.IsLocal(owner.data))
              OhCine.OnInfiniteShot(owner, at);
          }
          break;
        case OhMode.Misfortune:
          Damage(b, OhCfg.LtShotDamage.Value);
          StandGun.AddGlow(b, OhColors.A(c, 0.85f), 1.1f);
          OhTrail.Add(b, c, 0.04f);
          break;
      }
      // This logs once per mode, keyed as "shot_" plus the mode's name.
      OhLog.Once("shot_" + mode, $"Empowered {mode} shot set up for the first time.");
    }

    // ---- a bullet of the second kind hit someone ----

    private static void BulletHit(Player owner, Player target, Vector2 point, GameObject bullet) {
      OhMode mode = ModeOf(owner);
      // A Rotation nail's damage is landed by the hit patch through OhTusk.Land, so nothing more
      // is added here.
      if (mode == OhMode.Rotation) return;
      if (mode == OhMode.Misfortune) {
        Gun gun = owner.data != null && owner.data.weaponHandler != null
                    ? owner.data.weaponHandler.gun : null;
        // The extra damage is LtMisfortune times the gun's damage scale, e.g. 10 × 1.5 = 15, and
        // is pushed downward.
        OhNet.Unblockable(owner, target, OhCfg.LtMisfortune.Value * Technique.DamageScale(gun),
                          Vector2.down, false, false);
      }
    }

    private static void BulletHitFx(Player owner, Player target, Vector2 at) {
      OhMode mode = ModeOf(owner);
      Color c = ColorOf(mode);
      // Rotation and Misfortune get their own sparks; every other mode gets a flash and a ring in
      // its colour.
      if (mode == OhMode.Rotation) {
        Fx.Sparks(at, Vector2.up, 360f, 6, 6f, 12f, OhColors.A(OhColors.Gold, 0.85f), 0.25f, 0.1f);
        Sfx.Play("oh_nail", 0.7f, UnityEngine.Random.Range(0.95f, 1.1f));
      } else if (mode == OhMode.Misfortune) {
        Fx.Star(at, 1.5f, OhColors.A(c, 0.95f), 0.3f);
        Fx.Sparks(at, Vector2.down, 120f, 6, 4f, 9f, OhColors.A(c, 0.9f), 0.3f, 0.1f);
      } else {
        Fx.Flash(at, 1.6f, OhColors.A(c, 0.8f), 0.14f);
        Fx.Ring(at, 0.2f, 1.8f, OhColors.A(c, 0.7f), 0.2f);
      }
    }
  }
}
