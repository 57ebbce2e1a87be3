/*
 * A static list keeps every live sprout, keyed by owner player ID and an id. This lets the
 * replicated calls Exists, Remove and LashFx find the same sprout on any peer. Spawn builds and
 * registers a sprout. Update ages it, marks it dying when its owner is lost or dead, its life runs
 * out, or its wither time passes, then destroys it Fade seconds later; OnDestroy unregisters it.
 * Only the owner's local peer runs OwnerTick, which picks a target, hits, heals on a landed hit
 * and broadcasts the lash through GwGoldExperience.GwSproutLash. Draw recomputes every renderer
 * from age, punch and fade each frame.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Cards;
using StandverseCards.Util;
namespace StandverseCards.Sections.GoldenWind
{
	/// <summary>
	/// Gold Experience's sprout: a gold shoot that grows from the surface,
	/// sways slightly, then lashes at enemies in range. Built from renderer parts.
	/// </summary>
	public class GwSprout : MonoBehaviour
	{
		/// <summary>
		/// Seconds for the stem to reach full length. Spawn also uses it as the delay before the
		/// first lash.
		/// </summary>
		const float Grow = 0.25f;
		/// <summary>
		/// Seconds between Die and destruction, over which alpha falls to 0.
		/// </summary>
		const float Fade = 0.3f;
		const float StemLength = 0.55f;
		/// <summary>
		/// Shared by all sprouts of all owners; entries stay until OnDestroy.
		/// </summary>
		static readonly List<GwSprout> All = new List<GwSprout>();

		Player owner; int ownerId; int id; int lashes;
		bool isOwner; bool dying;
		Vector2 basePos, normal;
		/// <summary>
		/// A witherAt of −1 means no wither is scheduled, which is why Update checks for a value
		/// above 0.
		/// </summary>
		float age, life, nextLash, dieAge, punch, witherAt = -1f;
		SpriteRenderer glow, stem, flower, leafL, leafR;

		/// <summary>
		/// The tip moves linearly out along the normal during Grow. Example: at age 0.125 it sits
		/// 0.275 of the 0.55 length.
		/// </summary>
		Vector2 Tip => basePos + normal * StemLength * Mathf.Clamp01(age / Grow);

		internal static bool Exists(int ownerID, int id)
		{
			return All.Exists(delegate (GwSprout s)
			{
				// Dying sprouts count as gone here, though they stay in All while fading.
				return s != null && s.ownerId == ownerID && s.id == id && !s.dying;
			});
		}

		internal static void Spawn(Player owner, int id, Vector2 at, Vector2 n)
		{
			var go = new GameObject("SV_GwSprout");
			go.transform.position = at;
			GwTransient.Add(go);
			var s = go.AddComponent<GwSprout>();
			s.owner = owner;
			s.ownerId = owner.playerID;
			s.id = id;
			// Decides whether this peer runs the lash logic or only the visuals.
			s.isOwner = Players.IsLocal(owner.data);
			s.basePos = at;
			// A near-zero normal falls back to straight up.
			s.normal = n.sqrMagnitude > 0.01f ? n.normalized : Vector2.up;
			s.life = Mathf.Clamp(GwCfg.GeLife.Value, 0.5f, 10f);
			s.nextLash = Cine.Now + Grow;
			s.Build();
			All.Add(s);
			Fx.Flash(at, 1.2f, GwColors.A(GwColors.Gold, 0.8f), 0.18f);
			GwFx.Scatter(GwSprites.Leaf, at, 4, 3f, 0.22f, GwColors.A(GwColors.Leaf, 0.9f), 0.5f);
			Sfx.Play("gw_sprout", 0.45f, UnityEngine.Random.Range(0.95f, 1.15f));
		}

		internal static void Remove(int ownerID, int id)
		{
			// This loops over a snapshot and kills every match, including ones already dying,
			// since Die ignores repeat calls.
			var all = All.ToArray();
			foreach (var s in all)
				if (s != null && s.ownerId == ownerID && s.id == id) s.Die();
		}

		/// <summary>Replicated lash visuals - runs everywhere, remote peers included.</summary>
		internal static void LashFx(int ownerID, int id, Player target, int lashNo, bool landed)
		{
			// This lookup includes dying sprouts, so a late lash still draws.
			var s = All.Find(delegate (GwSprout x) { return x != null && x.ownerId == ownerID && x.id == id; });
			if (s == null || target == null) return;
			// Max keeps the count from ever going down. Remote peers thus track the owner's lash
			// number, even if calls arrive out of order.
			s.lashes = Mathf.Max(s.lashes, lashNo);
			// Punch decays at 4 per second in Update, about 0.25 s, and enlarges the flower by up
			// to 0.35 in Draw.
			s.punch = 1f;
			var tip = s.Tip;
			var at = (Vector2)target.transform.position;
			// A vine snaps out of the sprout toward the target.
			try
			{
				GwFx.Vine(tip, at, GwColors.Leaf, 0.14f, 0.24f, 8, 0.35f);
				Fx.Flash(at, 1.4f, GwColors.A(GwColors.Gold, 0.85f), 0.16f);
				GwFx.Scatter(GwSprites.Leaf, at, landed ? 6 : 3, 5f, 0.24f, GwColors.A(GwColors.Leaf, 0.95f), 0.45f);
				Sfx.Play("gw_lash", 0.7f, UnityEngine.Random.Range(0.92f, 1.1f));
				if (landed && s.owner != null)
				{
					var home = (Vector2)s.owner.transform.position;
					Fx.Ring(home, Fade, 1.8f, GwColors.A(GwColors.Leaf, 0.7f), Fade);
					for (var i = 0; i < 4; i++)
					{
						Fx.Drift(GwSprites.Leaf, home + UnityEngine.Random.insideUnitCircle * 0.6f,
							Vector2.up * UnityEngine.Random.Range(2f, 4f), 0.22f,
							GwColors.A(GwColors.PaleGold, 0.9f), 0.6f);
					}
				}
			}
			catch (Exception e) { GwLog.Warn("Sprout lash fx", e); }
			// After the final lash, the sprout withers 0.35 s later, leaving time for the vine
			// effect.
			if (lashNo >= Mathf.Max(1, GwCfg.GeLashes.Value)) s.witherAt = Cine.Now + 0.35f;
		}

		void Build()
		{
			var t = transform;
			// Every part starts clear; Draw sets the real colours and transforms straight away.
			glow = Fx.MakeSprite("SV_GwSproutGlow", Visuals.GlowSprite, Color.clear, 12, t);
			stem = Fx.MakeSprite("SV_GwSproutStem", Fx.BeamSprite, Color.clear, 13, t);
			leafL = Fx.MakeSprite("SV_GwSproutLeaf", GwSprites.Leaf, Color.clear, 14, t);
			leafR = Fx.MakeSprite("SV_GwSproutLeaf", GwSprites.Leaf, Color.clear, 14, t);
			flower = Fx.MakeSprite("SV_GwSproutFlower", GwSprites.Flower, Color.clear, 15, t);
			Draw();
		}

		void Update()
		{
			var dt = Time.deltaTime;
			age += dt;
			punch = Mathf.Max(0f, punch - dt * 4f);
			if (!dying)
			{
				// Any of these starts the fade instead of destroying at once; a dying sprout keeps
				// drawing.
				if (owner == null || owner.data == null || owner.data.dead
					|| owner.GetComponent<GwGoldExperience>() == null
					|| age >= life
					|| (witherAt > 0f && Cine.Now >= witherAt)) Die();
			}
			if (dying && age - dieAge >= Fade)
			{
				Destroy(gameObject);
				return;
			}
			if (isOwner && !dying) OwnerTick();
			Draw();
		}

		void OwnerTick()
		{
			// No lash while cooling down, after the lash limit, or while the owner is frozen.
			if (Cine.Now < nextLash || lashes >= Mathf.Max(1, GwCfg.GeLashes.Value) || TimeStop.IsFrozen(owner)) return;
			var tip = Tip;
			var target = GwAim.Nearest(owner, tip, Mathf.Max(0.5f, GwCfg.GeRange.Value), true);
			// With no target in range, it retries in 0.1 s without using up a lash.
			if (target == null) { nextLash = Cine.Now + 0.1f; return; }
			// Incremented before sending, so lash numbers start at 1 and match the limit check in
			// LashFx.
			lashes++;
			nextLash = Cine.Now + Mathf.Max(0.2f, GwCfg.GeLashCooldown.Value);
			var dir = (Vector2)target.transform.position - tip;
			var landed = GwNet.Hit(owner, target, dir, Mathf.Max(0f, GwCfg.GeDamage.Value) * GwOwn.Scale(owner));
			// Heals only on a landed hit, and only on this owner peer.
			if (landed) GwNet.Heal(owner, Mathf.Max(0f, GwCfg.GeHeal.Value));
			// The local call plus RPC_Others give every peer the lash, including this one.
			GwGoldExperience.GwSproutLash(ownerId, id, target.playerID, lashes, landed);
			if (Players.Networked)
				NetworkingManager.RPC_Others(typeof(GwGoldExperience), "GwSproutLash",
					ownerId, id, target.playerID, lashes, landed);
			GwLog.Once("ge_lash", string.Format("Gold Experience sprout lashed player {0} (landed {1}).",
				target.playerID, landed));
		}

		void Die()
		{
			if (dying) return;
			dying = true;
			// The fade in Update and Draw is measured from this age.
			dieAge = age;
		}

		void Draw()
		{
			var g = Mathf.Clamp01(age / Grow);
			// Smoothstep eases the growth. Example: g = 0.25 becomes 0.15625, while g = 0.5 stays
			// 0.5.
			g = g * g * (3f - 2f * g); // grows out of the ground
			var fade = dying ? Mathf.Clamp01(1f - (age - dieAge) / Fade) : 1f;
			var baseAngle = Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg;
			// Adding id shifts the phase, so an owner's sprouts sway ±9° out of step.
			var sway = Mathf.Sin(age * 3.1f + id) * 9f;
			var tip = Tip;
			glow.transform.position = basePos;
			var pulse = (1.3f + 0.15f * Mathf.Sin(age * 5f)) * g;
			glow.transform.localScale = new Vector3(pulse, pulse, 1f);
			glow.color = GwColors.A(GwColors.Gold, 0.35f * fade);
			// Skips the stretch while the stem is under 0.02 units long.
			if ((tip - basePos).sqrMagnitude > 0.0004f) Fx.Stretch(stem, basePos, tip, 0.11f);
			stem.color = GwColors.A(GwColors.Vine, 0.95f * fade);
			// Both leaves sit 45% of the way up, angled ±55° off the normal.
			var mid = Vector2.Lerp(basePos, tip, 0.45f);
			PlaceLeaf(leafL, mid, baseAngle + 55f + sway, g, fade);
			PlaceLeaf(leafR, mid, baseAngle - 55f + sway, g, fade);
			flower.transform.position = tip;
			flower.transform.rotation = Quaternion.Euler(0f, 0f, baseAngle - 90f + sway + age * 20f);
			// While dying, the flower also shrinks toward 60% of its size as fade reaches 0.
			var fs = (0.75f + 0.08f * Mathf.Sin(age * 6f) + 0.35f * punch) * g
				* (dying ? 0.6f + 0.4f * fade : 1f);
			flower.transform.localScale = new Vector3(fs, fs, 1f);
			flower.color = new Color(1f, 1f, 1f, fade);
		}

		static void PlaceLeaf(SpriteRenderer sr, Vector2 at, float angle, float g, float fade)
		{
			sr.transform.position = at;
			// The −90° lines the sprite's up axis with the given angle.
			sr.transform.rotation = Quaternion.Euler(0f, 0f, angle - 90f);
			var w = 0.32f * g;
			sr.transform.localScale = new Vector3(w, w, 1f);
			sr.color = new Color(1f, 1f, 1f, fade);
		}

		void OnDestroy() { All.Remove(this); }
	}
}
