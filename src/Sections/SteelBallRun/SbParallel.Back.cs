/*
 * Counts a player's real gun shots and, on every Nth one, shows a short-lived Double behind the
 * nearest foe that fires the player's gun once. A Harmony postfix on Gun.Attack feeds OnFired.
 * Once the count is full, SbPwCrossEffect picks a standing spot, starts a delay timer and has
 * every client show the Double through SbPwCrossShow. When the timer ends, Update fires from that
 * spot and sends SbPwCrossShot so each client plays the report. Only the owning client counts,
 * picks and fires; the other clients only draw. SbPwCfg must bind its entries before any of this
 * reads them.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.SteelBallRun
{
	internal static class SbPwCfg
	{
		/// <summary>
		/// Section-name prefix for every entry bound below.
		/// </summary>
		internal const string S = "STEEL BALL RUN - ";

		internal static BepInEx.Configuration.ConfigEntry<float> PsCooldown, PsSeconds, PsHealth, PsSpeed;
		internal static BepInEx.Configuration.ConfigEntry<float> PsContact, PsContactEvery, PsRange, PsPullMin, PsPullMax, PsSponge, PsArm;
		internal static BepInEx.Configuration.ConfigEntry<float> NvHealth, NvSafe;
		internal static BepInEx.Configuration.ConfigEntry<int> NvCharges;
		internal static BepInEx.Configuration.ConfigEntry<int> CfEvery;
		internal static BepInEx.Configuration.ConfigEntry<float> CfRange, CfBehind, CfDelay;

		/// <summary>
		/// Reads or creates each entry. Crossfire values are clamped where they are read
		/// (EveryNthShot 1–12, Range 5–80, BehindDistance 1.5–10, ShotDelay 0.05–1), so the file
		/// may hold values outside those ranges.
		/// </summary>
		internal static void Bind(BepInEx.Configuration.ConfigFile c)
		{
			PsCooldown = c.Bind(S + "Another Worlds You", "Cooldown", 6f, "Seconds between clones (counted from the moment one is dragged out).");
			PsSeconds = c.Bind(S + "Another Worlds You", "Seconds", 4f, "How long a clone runs before it slips back into its own world.");
			PsHealth = c.Bind(S + "Another Worlds You", "CloneHealth", 100f, "Clone health (a cardless player). Bullets of your foes that touch it hit it.");
			PsSpeed = c.Bind(S + "Another Worlds You", "RunSpeed", 11f, "Clone run speed (a vanilla player runs about 11.6 units a second).");
			PsContact = c.Bind(S + "Another Worlds You", "ContactDamage", 20f, "Damage when the clone runs into one of your OTHER foes (blockable).");
			PsContactEvery = c.Bind(S + "Another Worlds You", "ContactEvery", 0.6f, "Seconds between contact hits on the same foe.");
			PsRange = c.Bind(S + "Another Worlds You", "AttractRange", 9f, "Within this range the clone and its original pull each other in.");
			PsPullMin = c.Bind(S + "Another Worlds You", "PullSpeedFar", 6f, "Pull speed at the edge of the range.");
			PsPullMax = c.Bind(S + "Another Worlds You", "PullSpeedNear", 24f, "Pull speed when they are about to touch (faster when closer).");
			PsSponge = c.Bind(S + "Another Worlds You", "SpongeDamage", 70f, "Damage to the original when the two meet and crumble (blockable).");
			PsArm = c.Bind(S + "Another Worlds You", "ArmSeconds", 0.35f, "The clone climbs out of the seam this long before it can pull or touch.");

			NvHealth = c.Bind(S + "Next Valentine", "HealthShare", 1f, "Share of max health the next you arrives with (1 = full health).");
			NvCharges = c.Bind(S + "Next Valentine", "SavesPerPoint", 1, "Killing blows cancelled per point (1-2).");
			NvSafe = c.Bind(S + "Next Valentine", "SafeSeconds", 0.7f, "Seconds the next you steps out (0.45-1.5): no damage taken, no shooting.");

			CfEvery = c.Bind(S + "Parallel Crossfire", "EveryNthShot", 4, "Every Nth real shot your Double steps out behind the foe and fires too.");
			CfRange = c.Bind(S + "Parallel Crossfire", "Range", 30f, "The foe must be this close to you.");
			CfBehind = c.Bind(S + "Parallel Crossfire", "BehindDistance", 4f, "How far behind the foe the Double steps out.");
			CfDelay = c.Bind(S + "Parallel Crossfire", "ShotDelay", 0.15f, "Seconds between the Double appearing and its shot.");
		}
	}

	/// <summary>
	/// Parallel Crossfire: every Nth real shot from your gun, your Double steps out
	/// behind a nearby foe and fires your gun once as well, so something is coming at
	/// the foe from both sides. One per player; owner side decides, everyone sees.
	/// </summary>
	public class SbPwCrossEffect : Technique
	{
		/// <summary>
		/// Number of live Crossfire components across all players; the Gun.Attack postfix does
		/// nothing while it is zero. Decrements are floored at 0.
		/// </summary>
		internal static int Live;
		const float RetryEvery = 0.1f;
		int shots;
		/// <summary>
		/// Time the pending Double shot goes off, or -1 when none is pending; while a shot is
		/// pending, new shots are not counted.
		/// </summary>
		float fireAt = -1f;
		/// <summary>
		/// The foe chosen at step-out, looked up again by ID when the shot fires.
		/// </summary>
		int foeID = -1;
		/// <summary>
		/// Earliest time Update may retry a step-out that found no foe or no spot.
		/// </summary>
		float nextTry;
		Vector2 spot;

		/// <summary>
		/// Shots per Double, clamped to 1–12; with the default of 4, the fourth counted shot
		/// triggers a step-out.
		/// </summary>
		static int Every => Mathf.Clamp(SbPwCfg.CfEvery.Value, 1, 12);

		protected override void Awake()
		{
			base.Awake();
			Live++;
		}

		/// <summary>
		/// Removes this player's Double together with the component.
		/// </summary>
		void OnDestroy()
		{
			Live = Mathf.Max(0, Live - 1);
			SbPwDouble.ClearFor(player);
		}

		/// <summary>
		/// Disabling drops any pending shot but keeps the count, so Update retries once the
		/// component is enabled again.
		/// </summary>
		void OnDisable() => fireAt = -1f;

		/// <summary>New lifetime with the (still living) holder: no count, no pending shot.</summary>
		internal void ResetPoint()
		{
			shots = 0;
			fireAt = -1f;
		}

		// -------------------------------------------------------------------------
		// Counting (called for every real shot of the holder)
		// -------------------------------------------------------------------------

		internal void OnFired()
		{
			// Only the owning client counts, and not while dead or while a shot is pending. The
			// count is capped at Every, so it stays full until a step-out succeeds instead of
			// growing.
			if (!IsLocal || !Alive || fireAt >= 0f) return;
			shots = Mathf.Min(shots + 1, Every);
			SbLog.Once("pw_cross_count", $"Parallel Crossfire: counting real shots ({shots}/{Every}).");
			if (shots >= Every) TryStepOut();
		}

		/// <summary>
		/// The retry time is set first, so every failed attempt (frozen, no foe in range, no open
		/// spot) waits RetryEvery before Update tries again. On success it clears the count,
		/// remembers the foe and schedules the shot. The Double is shown locally and on the other
		/// clients, aimed at the foe.
		/// </summary>
		void TryStepOut()
		{
			nextTry = Cine.Now + RetryEvery;
			if (TimeStop.IsFrozen(player)) return;
			Player foe = SbAim.Nearest(player, transform.position, Mathf.Clamp(SbPwCfg.CfRange.Value, 5f, 80f));
			if (foe == null || !FindSpot(foe, out spot)) return;
			shots = 0;
			foeID = foe.playerID;
			float delay = Mathf.Clamp(SbPwCfg.CfDelay.Value, 0.05f, 1f);
			fireAt = Cine.Now + delay;
			Vector2 aim = ((Vector2)foe.transform.position - spot).normalized;
			SbPwCrossShow(player.playerID, spot.x, spot.y, aim.x, aim.y, delay);
			if (Players.Networked)
				NetworkingManager.RPC_Others(typeof(SbPwCrossEffect), nameof(SbPwCrossShow),
					player.playerID, spot.x, spot.y, aim.x, aim.y, delay);
		}

		/// <summary>Open behind standing room; sides and above as fallbacks.</summary>
		bool FindSpot(Player foe, out Vector2 at)
		{
			Vector2 self = transform.position;
			Vector2 feet = foe.transform.position;
			Vector2 away = feet - self;
			// Direction from holder to foe. If the two nearly coincide (squared distance 0.01 or
			// less), it falls back to the right.
			away = away.sqrMagnitude > 0.01f ? away.normalized : Vector2.right;
			float behind = Mathf.Clamp(SbPwCfg.CfBehind.Value, 1.5f, 10f);
			// Clearance radius for the Double's body: the default collider radius 0.53 times
			// BaseScale, about 0.66.
			float R = SbPwBody.BaseScale * 0.53f;
			// Candidates in order are straight behind, 35° and 70° to either side, then straight
			// up. Each lies behind units from the foe and is lifted 0.3. The first that is inside
			// the map margin, clear of terrain and with a clear line to the foe wins. Example:
			// holder at (0,0), foe at (10,0), behind 4 gives (14, 0.3) first.
			foreach (Vector2 dir in new[] { away, SbRot(away, 35f), SbRot(away, -35f), SbRot(away, 70f), SbRot(away, -70f), Vector2.up })
			{
				Vector2 p = feet + dir * behind + Vector2.up * 0.3f;
				if (MapBounds.Contains(p, -1.5f) && !OverlapsTerrain(p, R) && SbAim.Clear(p, feet)) { at = p; return true; }
			}
			// No candidate passed; the caller does not use this position.
			at = feet;
			return false;
		}

		/// <summary>
		/// Rotates v counterclockwise by deg degrees with the 2D rotation matrix; rotating (1,0) by
		/// 90 gives (0,1).
		/// </summary>
		static Vector2 SbRot(Vector2 v, float deg)
		{
			float r = deg * Mathf.Deg2Rad;
			float cs = Mathf.Cos(r), sn = Mathf.Sin(r);
			return new Vector2(v.x * cs - v.y * sn, v.x * sn + v.y * cs);
		}

		void Update()
		{
			if (!IsLocal) return;
			if (fireAt < 0f)
			{
				// With no shot pending, a step-out is retried every RetryEvery seconds while the
				// count is full.
				if (shots >= Every && Alive && Cine.Now >= nextTry) TryStepOut();
				return;
			}
			if (Cine.Now < fireAt) return;
			// Death cancels the pending shot. A time stop only postpones it, so the shot goes off
			// once the holder is unfrozen.
			if (!Alive || TimeStop.IsFrozen(player)) { if (!Alive) fireAt = -1f; return; }
			fireAt = -1f;

			// Re-read the foe at the shot, not at the stepping.
			Player foe = Players.ById(foeID);
			// If the foe has left or is no longer an enemy, the direction is zero and the shot is
			// dropped; the Double still fades out on its own timer.
			Vector2 dir = foe != null && SbAim.IsEnemy(player, foe) ? ((Vector2)foe.transform.position - spot).normalized : Vector2.zero;
			if (dir == Vector2.zero) return;
			// The bullet starts 0.7 units ahead of the Double along the aim.
			Vector2 start = Ahead(spot, dir, 0.7f);
			// The report effects and the RPC go out only if the gun actually fired.
			if (!SbMuzzle.FireFrom(player, start, dir)) return;
			SbPwCrossShot(player.playerID, dir.x, dir.y);
			if (Players.Networked)
				NetworkingManager.RPC_Others(typeof(SbPwCrossEffect), nameof(SbPwCrossShot), player.playerID, dir.x, dir.y);
			SbLog.Once("pw_cross", "Parallel Crossfire: your Double fired your gun from behind the foe.");
		}

		// -------------------------------------------------------------------------
		// Networking
		// -------------------------------------------------------------------------

		[UnboundRPC]
		public static void SbPwCrossShow(int ownerID, float x, float y, float ax, float ay, float delay)
		{
			Player owner = Players.ById(ownerID);
			if (owner == null || owner.data == null || owner.data.dead) return;
			// The Double lingers 0.4 seconds past the shot delay, so with the default 0.15 delay
			// it lives 0.55 seconds. A dead owner gets no Double.
			SbPwDouble.Show(owner, new Vector2(x, y), new Vector2(ax, ay), delay + 0.4f);
			Sfx.Play("sb_hop", 0.55f, UnityEngine.Random.Range(1.15f, 1.25f));
		}

		[UnboundRPC]
		public static void SbPwCrossShot(int ownerID, float dx, float dy)
		{
			Player owner = Players.ById(ownerID);
			// Plays the report on this owner's Double on this client.
			if (owner != null) SbPwDouble.Shot(owner, new Vector2(dx, dy));
		}
	}

	/// <summary>The Crossfire Double: the player's own look with a navy ring, fading in
	/// and out, a short gun in hand. Owner emits.</summary>
	public class SbPwDouble : MonoBehaviour
	{
		/// <summary>
		/// Every Double on this client; Show clears first, so there is at most one per owner.
		/// </summary>
		static readonly List<SbPwDouble> All = new List<SbPwDouble>();

		Player owner;
		SbPwBody look;
		SpriteRenderer barrel, grip;
		Vector2 at, aim;
		float age, life;
		float recoil;

		/// <summary>
		/// Replaces any Double of this owner, builds its look without a health bar plus separate
		/// barrel and grip sprites, opens a seam at the spot, and draws once immediately.
		/// </summary>
		internal static void Show(Player owner, Vector2 at, Vector2 aim, float life)
		{
			ClearFor(owner);
			GameObject go = new GameObject("SV_SbPwDouble");
			SbPwDouble s = go.AddComponent<SbPwDouble>();
			s.owner = owner;
			s.at = at;
			s.aim = aim.sqrMagnitude > 0.0001f ? aim.normalized : Vector2.right;
			s.life = life;
			s.look = new SbPwBody(owner, go.transform, false);
			s.barrel = Fx.MakeSprite("SV_SbPwBarrel", Fx.BeamSprite, new Color(0.24f, 0.25f, 0.30f, 1f), 17);
			s.grip = Fx.MakeSprite("SV_SbPwGrip", Fx.BeamSprite, new Color(0.45f, 0.30f, 0.20f, 1f), 16);
			All.Add(s);
			SbPwFx.Seam(at, 1f);
			s.Draw();
		}

		/// <summary>Gun report at the Double: a pale gold flash and navy sparks.</summary>
		internal static void Shot(Player owner, Vector2 dir)
		{
			foreach (SbPwDouble s in All)
			{
				if (s == null || s.owner != owner) continue;
				// A zero direction keeps the old aim. Recoil starts at 1 and decays at 6 per
				// second, so the barrel kick lasts about 0.17 seconds.
				s.aim = dir.sqrMagnitude > 0.0001f ? dir.normalized : s.aim;
				s.recoil = 1f;
				Vector2 m = s.Muzzle();
				Fx.Flash(m, 1.3f, SbColors.A(SbColors.PaleGold, 0.85f), 0.12f);
				Fx.Sparks(m, s.aim, 50f, 6, 6f, 14f, SbColors.Navy, 0.2f, 0.1f);
			}
		}

		internal static void ClearFor(Player owner)
		{
			// A null owner clears every Double.
			foreach (SbPwDouble s in All.ToArray()) if (s != null && (owner == null || s.owner == owner)) Destroy(s.gameObject);
		}

		/// <summary>
		/// Muzzle point is 1.9 radii along the aim, or 1.2 units if the look is gone.
		/// </summary>
		Vector2 Muzzle() => at + aim * (look != null ? look.Radius * 1.9f : 1.2f);

		void Update()
		{
			age += Time.deltaTime;
			recoil = Mathf.Max(0f, recoil - Time.deltaTime * 6f);
			// Expiry ends with a smaller seam; a dead or missing owner removes the Double without
			// one.
			if (owner == null || owner.data == null || owner.data.dead || age >= life)
			{
				if (age >= life) SbPwFx.Seam(at, 0.7f);
				Destroy(gameObject);
				return;
			}
			Draw();
		}

		void Draw()
		{
			if (look == null) return;
			// Fades in over 0.12 s and out over the last 0.2 s, peaking at 0.8. Example: life 0.55
			// at age 0.06 gives 0.8 × 0.5 × 1 = 0.4.
			float fade = 0.8f * Mathf.Clamp01(age / 0.12f) * Mathf.Clamp01((life - age) / 0.2f);
			// Faces right when the aim's x is zero or positive, left otherwise.
			look.Draw(at, aim.x >= 0f ? 1f : -1f, 0f, true, fade, 0f, 1f);
			float R = look.Radius;
			// The barrel base sits 0.9 radii out and is pulled back 0.25 radii at full recoil.
			Vector2 m = at + aim * R * (0.9f - 0.25f * recoil);
			Fx.Stretch(barrel, m, m + aim * R, 0.16f * R);
			// The grip runs perpendicular to the aim. The sign flips with facing, so it hangs
			// below: aim (1,0) and aim (-1,0) both give (0,-1).
			Fx.Stretch(grip, m, m + new Vector2(-aim.y, aim.x) * (aim.x >= 0f ? -1f : 1f) * R * 0.45f, 0.2f * R);
			barrel.color = new Color(0.24f, 0.25f, 0.30f, fade);
			grip.color = new Color(0.45f, 0.30f, 0.20f, fade);
		}

		void OnDestroy()
		{
			All.Remove(this);
			look?.Destroy();
			if (barrel != null) Destroy(barrel.gameObject);
			if (grip != null) Destroy(grip.gameObject);
		}
	}

	/// <summary>
	/// Counts only attacks that returned true and were not forced, and only for players holding
	/// Crossfire. An exception is logged as a warning instead of leaving the postfix.
	/// </summary>
	[HarmonyPatch(typeof(Gun), "Attack")]
	internal static class SbPwCrossAttackPatch
	{
		static void Postfix(Gun __instance, bool __result, bool forceAttack)
		{
			if (SbPwCrossEffect.Live <= 0 || !__result || forceAttack || __instance == null || __instance.player == null) return;
			try
			{
				SbPwCrossEffect fx = __instance.player.GetComponent<SbPwCrossEffect>();
				if (fx != null) fx.OnFired();
			}
			catch (Exception e) { SbLog.Warn("pw_cross_attack", "Parallel Crossfire count: " + e.Message); }
		}
	}
}
