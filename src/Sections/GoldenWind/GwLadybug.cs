/*
 * When one of the holder's bullets hits, OnBulletHit checks a per-holder cooldown and works out
 * the heal from config and copy count. It runs GwLadybugFly locally and sends it to the other
 * peers, so every peer spawns its own GwLadybugFlyer. Each flyer follows a curved path from the
 * hit point to the owner's current position over Duration seconds. On arrival every peer plays the
 * ring and sound, but only the peer where the owner is local applies the heal, so it lands once.
 */
using System;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Cards;
using StandverseCards.Util;
namespace StandverseCards.Sections.GoldenWind
{
	/// <summary>
	/// Ladybug Brooch: when the holder's bullet hits an enemy, a ladybug flies
	/// from the hit point back to the holder, healing them on arrival.
	/// The fly-home is replicated; the heal is the holder's side.
	/// </summary>
	public class GwLadybug : MonoBehaviour
	{
		/// <summary>
		/// Cine.Now time before which further hits are ignored. It is kept per component, so each
		/// holder has a separate cooldown.
		/// </summary>
		float nextAt;

		internal static void OnBulletHit(Player owner, Player target, Vector2 point)
		{
			var gw = owner.GetComponent<GwLadybug>();
			if (gw == null || owner.data.dead || Cine.Now < gw.nextAt || TimeStop.IsFrozen(owner)) return;
			// The gap is clamped to at least 0.05 s, so a zero or negative config value still
			// rate-limits.
			gw.nextAt = Cine.Now + Mathf.Max(0.05f, GwCfg.LbGap.Value);
			var n = Copies.Capped<GwLadybug>(owner, GwCfg.LbMaxCopies.Value);
			// The first copy gives LbHeal and each further copy adds LbHealPerCopy; n comes from
			// Copies.Capped with LbMaxCopies. Example: 10 + 5 × (3 − 1) = 20. A negative total
			// becomes 0.
			var heal = Mathf.Max(0f, GwCfg.LbHeal.Value + GwCfg.LbHealPerCopy.Value * (n - 1));
			// The sender runs the flyer directly because RPC_Others skips it; together the two
			// calls give one flyer per peer.
			GwLadybugFly(owner.playerID, point.x, point.y, heal);
			if (Players.Networked) NetworkingManager.RPC_Others(typeof(GwLadybug), "GwLadybugFly",
				owner.playerID, point.x, point.y, heal);
			GwLog.Once("ladybug", string.Format("Ladybug Brooch: a ladybug flies home to player {0} ({1:0} heal, {2} copies).",
				owner.playerID, heal, n));
		}

		[UnboundRPC]
		public static void GwLadybugFly(int ownerID, float x, float y, float heal)
		{
			var p = Players.ById(ownerID);
			// If the owner is missing or dead on this peer, no flyer is made and no heal happens.
			if (p == null || p.data == null || p.data.dead) return;
			var go = new GameObject("SV_GwLadybugFlyer");
			GwTransient.Add(go);
			go.AddComponent<GwLadybugFlyer>().Init(p, new Vector2(x, y), heal);
		}
	}

	/// <summary>A small arc over to the holder that heals on arrival.</summary>
	public class GwLadybugFlyer : MonoBehaviour
	{
		const float Duration = 0.55f;
		Player owner;
		Vector2 from, side;
		float age, heal, nextSpark;
		SpriteRenderer bug, glow;

		internal void Init(Player p, Vector2 at, float amount)
		{
			owner = p;
			from = at;
			heal = amount;
			// This offset is added to the path's midpoint, bowing the arc 1.5–2.6 units up and up
			// to 1.5 sideways. It is rolled on each peer, so arcs can differ between peers.
			side = new Vector2(UnityEngine.Random.Range(-1.5f, 1.5f), UnityEngine.Random.Range(1.5f, 2.6f));
			glow = Fx.MakeSprite("SV_GwLadybugGlow", Visuals.GlowSprite, GwColors.A(GwColors.Gold, 0.5f), 15, transform);
			bug = Fx.MakeSprite("SV_GwLadybug", GwSprites.LadybugBug, Color.white, 16, transform);
			glow.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
			transform.position = at;
			Fx.Flash(at, 1f, GwColors.A(GwColors.Gold, 0.8f), 0.14f);
		}

		void Update()
		{
			// If the owner dies or vanishes mid-flight, the flyer is removed and no heal is
			// applied.
			if (owner == null || owner.data == null || owner.data.dead) { Destroy(gameObject); return; }
			age += Time.deltaTime;
			var t = Mathf.Clamp01(age / Duration);
			// The endpoint is re-read each frame, so the bug follows a moving owner.
			var to = (Vector2)owner.transform.position;
			var mid = (from + to) * 0.5f + side;
			var a = Vector2.Lerp(from, mid, t);
			var b = Vector2.Lerp(mid, to, t);
			// This is a quadratic Bezier built from nested lerps. At t = 0.5, pos = 0.25·from +
			// 0.5·mid + 0.25·to.
			var pos = Vector2.Lerp(a, b, t);
			var tangent = b - a;
			transform.position = pos;
			// Subtracting 90° turns the sprite's local up axis onto the travel direction b − a.
			if (tangent.sqrMagnitude > 0.0001f)
				bug.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(tangent.y, tangent.x) * Mathf.Rad2Deg - 90f);
			// The wings flutter; a gold trail goes with it.
			var flutter = 1f + 0.18f * Mathf.Sin(age * 60f);
			bug.transform.localScale = new Vector3(0.42f * flutter, 0.42f, 1f);
			if (Cine.Now >= nextSpark)
			{
				// This emits at most one spark per 0.03 s, thrown backwards along the path.
				nextSpark = Cine.Now + 0.03f;
				Fx.Spark(pos, -tangent.normalized * 2f, 0.08f, GwColors.A(GwColors.PaleGold, 0.9f), 0.25f, 17);
			}
			// Arrival happens once t reaches 1, after Duration seconds.
			if (t < 1f) return;
			try
			{
				// Only the owner's local peer heals; the others only show the effects.
				if (Players.IsLocal(owner.data)) GwNet.Heal(owner, heal);
				Fx.Ring(to, 0.2f, 1.4f, GwColors.A(GwColors.Gold, 0.75f), 0.25f);
				Sfx.Play("gw_ladybug", 0.5f, UnityEngine.Random.Range(0.95f, 1.15f));
			}
			catch (Exception e) { GwLog.Warn("Ladybug arrival", e); }
			// The flyer is destroyed even if the arrival effects threw.
			Destroy(gameObject);
		}
	}
}
