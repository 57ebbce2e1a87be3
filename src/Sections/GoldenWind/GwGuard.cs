using System;
using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using Sonigon;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cards;
using StandverseCards.Util;
namespace StandverseCards.Sections.GoldenWind
{
	/// <summary>
	/// Checks enemy bullets hitting a holder: the frog takes the hit, or the
	/// bullet bounces off a soft body. When handled, the original hit is stopped.
	/// </summary>
	[HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
	internal static class GwGuardPatch
	{
		[HarmonyPriority(600)]
		static bool Prefix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint, int viewID, ref bool wasBlocked, bool __runOriginal)
		{
			// Bullets marked unstoppable always go through to the original hit, before any other
			// check.
			if (Unstoppable.Is(__instance)) return true;
			// If a higher-priority prefix has already cancelled the hit, it stays cancelled.
			if (!__runOriginal) return false;
			// Guards do nothing outside their live window, and hits that are already blocked pass
			// through.
			if (!GwGuard.Live || __instance == null || viewID == -1 || wasBlocked) return true;
			try
			{
				var view = PhotonView.Find(viewID);
				var target = view != null ? view.GetComponent<Player>() : null;
				if (target == null || !GwGuard.Handle(__instance, target, hitPoint, ___hasControl)) return true;
				// Marks the hit as blocked for any later patches and then skips the original
				// damage.
				wasBlocked = true;
				return false;
			}
			catch (Exception e) { GwLog.Warn("Bullet guard", e); return true; }
		}
	}

	/// <summary>Spice Girl: a soft body takes reduced knockback.</summary>
	[HarmonyPatch(typeof(HealthHandler), "TakeForce")]
	internal static class GwSoftForcePatch
	{
		static void Prefix(HealthHandler __instance, ref Vector2 force)
		{
			if (!GwGuard.Live || __instance == null) return;
			try
			{
				var sg = __instance.GetComponent<GwSpiceGirl>();
				// The multiplier is clamped to 0..1, so a soft body can only reduce knockback.
				if (sg != null && sg.Soft) force = force * Mathf.Clamp(GwCfg.SgKnock.Value, 0f, 1f);
			}
			catch (Exception e) { GwLog.Warn("Soft knockback", e); }
		}
	}

	internal static class GwGuard
	{
		static float liveUntil = -1f;
		internal static readonly FieldInfo TrailLastPos = AccessTools.Field(typeof(RayCastTrail), "lastPos");

		/// <summary>
		/// Keeps the latest end time, plus one second of grace so hits still in flight are covered.
		/// </summary>
		internal static void Note(float until) { liveUntil = Mathf.Max(liveUntil, until + 1f); }
		internal static bool Live { get { return Cutscene.Cine.Now < liveUntil; } }

		internal static bool Enemy(Player victim, Player dealer)
		{
			// Self-hits and teammates' bullets are never guarded against.
			return victim != null && dealer != null && dealer != victim && dealer.teamID != victim.teamID;
		}

		/// <summary>True when the victim absorbed the hit; the caller stops the original.</summary>
		internal static bool Handle(ProjectileHit hit, Player target, Vector2 point, bool hasControl)
		{
			var shooter = hit.ownPlayer;
			if (target == null || target.data == null || target.data.dead || !Enemy(target, shooter)) return false;
			var gw = target.GetComponent<GwGoldExperience>();
			// The frog comes before the soft body, so one hit spends the frog and is not also
			// bounced.
			if (gw != null && gw.FrogUp)
			{
				gw.SpendFrog(shooter, hit.damage * hit.dealDamageMultiplierr, point, hasControl);
				UnityEngine.Object.Destroy(hit.gameObject);
				return true;
			}
			var sg = target.GetComponent<GwSpiceGirl>();
			if (sg != null && sg.Soft)
			{
				Bounce(hit, target, shooter, point);
				return true;
			}
			return false;
		}

		/// <summary>Send the bullet back off the soft body at no less than a minimum speed.</summary>
		static void Bounce(ProjectileHit hit, Player target, Player shooter, Vector2 point)
		{
			var move = hit.GetComponent<MoveTransform>();
			var tp = (Vector2)target.transform.position;
			var vel = move != null ? (Vector2)move.velocity : Vector2.zero;
			// Toward the living shooter first, else opposite the travel, else
			// outward through the hit point.
			Vector2 dir;
			if (shooter != null && shooter.data != null && !shooter.data.dead) dir = (Vector2)shooter.transform.position - tp;
			else dir = -vel;
			if (dir.sqrMagnitude < 0.0001f) dir = (point - tp).sqrMagnitude > 0.0001f ? point - tp : Vector2.up;
			// Slow bullets are sent back at 25 or more, so they can't drop straight onto the
			// holder.
			var speed = Mathf.Max(vel.magnitude, 25f);
			// Aim higher to make up for the drop under gravity.
			if (move != null && move.gravity > 0f)
			{
				// t is the rough flight time; the lift of half g t² is capped at 0.6 of the
				// distance to keep the aim from going too high.
				var t = dir.magnitude / speed;
				dir.y += Mathf.Min(0.5f * move.gravity * Mathf.Max(0.1f, move.multiplier) * t * t, dir.magnitude * 0.6f);
			}
			dir.Normalize();
			// The bullet is moved just outside the holder's radius so it doesn't hit them again at
			// once.
			var pos = tp + dir * (Players.Radius(target) + 0.45f);
			hit.transform.position = new Vector3(pos.x, pos.y, hit.transform.position.z);
			if (move != null) move.velocity = new Vector3(dir.x * speed, dir.y * speed, move.velocity.z);
			// The reflect factor ranges from 0 to 2, so a bounced bullet can deal anything from no
			// damage up to double.
			hit.damage *= Mathf.Clamp(GwCfg.SgReflect.Value, 0f, 2f);
			// A ray is a line cast from where it started, so the flipped ray misses and
			// snaps back next frame unless it starts where the bullet is.
			var ray = hit.GetComponent<RayCastTrail>();
			if (ray != null)
			{
				if (TrailLastPos != null) TrailLastPos.SetValue(ray, (Vector3)pos);
				var rig = target.GetComponent<Rigidbody2D>();
				// For 0.3 s the ray ignores the holder's body, so the ray that has just been
				// turned back doesn't hit them again.
				if (rig != null) ray.IgnoreRigFor(rig, 0.3f);
				ray.WasBlocked();
			}
			GwSpiceGirl.BounceFx(target, pos, dir);
			GwLog.Once("sg_bounce", string.Format("Spice Girl: a bullet bounced off soft player {0}.", target.playerID));
		}
	}
}
