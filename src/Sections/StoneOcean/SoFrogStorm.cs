/*
 * Drops a fixed number of frogs over one target, spaced evenly across the storm's length, and
 * moves each frog itself under gravity. A frog ends when it meets the target (judged only on the
 * owner's machine), hits terrain or falls below the map. A hit goes to OwnerHit, which deals
 * damage locally and sends the slow and splash to every machine through
 * SoFrogRainEffect.SoFrogHitRpc. Init has to run before the first Update, since Update reads the
 * random generator and the target without checking them.
 */
using System;
using System.Collections.Generic;
using UnboundLib;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.StoneOcean
{
	/// A rain of poison frogs dropped over one target. The frogs fall under
	/// gravity and splash on terrain; only the owner's machine judges a hit,
	/// which damages and slows the target.
	public class SoFrogStorm : MonoBehaviour
	{
		private sealed class Frog
		{
			public SpriteRenderer Sr;
			public Vector2 Pos;
			public Vector2 Vel;
			public float Spin;
			public bool Done;
		}

		private Player owner;
		private Player target;
		private System.Random rng;
		private int left;
		private float seconds;
		private float age;
		private float nextDrop;
		private float interval;
		private bool isOwner;
		private Sprite sprite;
		private readonly List<Frog> frogs = new List<Frog>();

		internal void Init(Player o, Player t, int seed, int count, float secs)
		{
			owner = o;
			target = t;
			rng = new System.Random(seed);
			// At least one frog is dropped. The spacing is the length divided by the count, so 3
			// seconds and 6 frogs drop one every 0.5 seconds.
			left = Mathf.Max(1, count);
			seconds = secs;
			interval = secs / left;
			isOwner = Players.IsLocal(o.data);
			sprite = SoFx.Tex("so_frog", Visuals.DotSprite);
		}

		private float R(float min, float max)
		{
			return min + (float)rng.NextDouble() * (max - min);
		}

		private void Update()
		{
			float dt = Time.deltaTime;
			age += dt;
			bool targetUp = target != null && target.data != null && !target.data.dead
				&& target.gameObject.activeInHierarchy;
			// Drops wait while the target is down. nextDrop moves forward by a fixed step, so if
			// several drops are overdue they come one per frame.
			if (left > 0 && age >= nextDrop && targetUp)
			{
				nextDrop += interval;
				left--;
				Vector2 over = target.transform.position;
				Frog drop = new Frog
				{
					Pos = over + new Vector2(R(-1.8f, 1.8f), R(8f, 10f)),
					Vel = new Vector2(R(-1.5f, 1.5f), -R(10f, 14f)),
					Spin = R(-400f, 400f),
					Sr = Fx.MakeSprite("SV_SoFrog", sprite, Color.white, 17, null)
				};
				drop.Sr.transform.localScale = new Vector3(0.85f, 0.85f, 1f);
				frogs.Add(drop);
			}
			foreach (Frog frog in frogs)
			{
				if (frog.Done)
				{
					continue;
				}
				frog.Vel += Vector2.down * 22f * dt;
				Vector2 next = frog.Pos + frog.Vel * dt;
				// Tests the whole segment of this frame's step, so a fast frog can't pass through
				// the target between frames.
				if (targetUp && isOwner
					&& Bullets.DistanceToSegment(target.transform.position, frog.Pos, next) < Players.Radius(target) + 0.4f)
				{
					frog.Done = true;
					OwnerHit(next);
				}
				else
				{
					Vector2 hit, normal;
					// The terrain cast covers the step plus 0.01.
					if (Technique.CastTerrainHit(frog.Pos, (next - frog.Pos).normalized,
						(next - frog.Pos).magnitude + 0.01f, out hit, out normal))
					{
						frog.Done = true;
						Fx.Sparks(hit, Vector2.up, 120f, 4, 2f, 5f, SoColors.A(SoColors.Frog, 0.9f), 0.25f, 0.1f);
					}
				}
				frog.Pos = next;
				if (frog.Sr != null)
				{
					frog.Sr.transform.position = frog.Pos;
					frog.Sr.transform.rotation = Quaternion.Euler(0f, 0f, frog.Spin * age);
					if (frog.Done)
					{
						Destroy(frog.Sr.gameObject);
					}
				}
				// Frogs more than 5 units below the map are retired even without a hit.
				if (frog.Pos.y < MapBounds.Get().yMin - 5f)
				{
					frog.Done = true;
				}
			}
			// The storm ends when its drops are over, or its target is down, and every frog is
			// done. Otherwise it ends 3 seconds after its length, whatever state the frogs are in.
			if (((left <= 0 || !targetUp) && frogs.TrueForAll(f => f.Done)) || age > seconds + 3f)
			{
				Destroy(gameObject);
			}
		}

		private void OwnerHit(Vector2 at)
		{
			float slowAmount = Mathf.Clamp(SoCfg.FrSlow.Value, 0f, 0.9f);
			bool blocked = SoNet.Blocking(target);
			if (!blocked)
			{
				SoNet.Damage(owner, target, Vector2.down, Mathf.Max(0f, SoCfg.FrDamage.Value) * SoNet.Scale(owner));
			}
			// A blocked frog sends a slow of 0, so the splash still shows everywhere but nothing
			// is slowed.
			float sent = blocked ? 0f : slowAmount;
			SoFrogRainEffect.SoFrogHitRpc(target.playerID, at.x, at.y, sent);
			if (Players.Networked)
			{
				NetworkingManager.RPC_Others(typeof(SoFrogRainEffect), nameof(SoFrogRainEffect.SoFrogHitRpc),
					target.playerID, at.x, at.y, sent);
			}
			SoLog.Once("frog_hit", "A poison frog landed on player " + target.playerID + ".");
		}

		private void OnDestroy()
		{
			foreach (Frog frog in frogs)
			{
				if (frog.Sr != null)
				{
					Destroy(frog.Sr.gameObject);
				}
			}
		}
	}
}
