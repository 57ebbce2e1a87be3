/*
 * Whitesnake's kit: a disc shot that silences its target and heals the shooter on hit, and a fog
 * breath that burns, slows and melts enemy bullets. Register stores the gun kind in Kind.
 * SoWhitesnakeEffect, on the owner's machine, arms and rearms that kind and fires the fog on
 * block. Each effect follows the same pattern: the method runs locally, then sends the same
 * clamped arguments to the other machines by RPC. Every machine builds its own SoMeltFog and
 * orbiting disc, but only the owner's fog deals damage. Live, the static fog list, lets ClearOwner
 * remove every fog that belongs to a player.
 */
using System;
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Util;
using StandverseCards.Cutscene;
using StandverseCards.Weapons;

namespace StandverseCards.Sections.StoneOcean
{
	/// Whitesnake's Disc shot rips a disc out of its target when it hits:
	/// they are silenced for a moment and the thief heals.
	internal static class SoDiscRip
	{
		/// <summary>
		/// Stays -1 until Register runs. SoWhitesnakeEffect.Update and OnDestroy skip all gun work
		/// while it is negative, so Register has to run before any Whitesnake can arm.
		/// </summary>
		internal static int Kind = -1;

		internal static void Register()
		{
			Kind = StandGun.Register(new StandGun.Kind
			{
				Name = "Whitesnake Disc",
				DamageMult = Mathf.Clamp(SoCfg.WsDamageMult.Value, 0.5f, 3f),
				SpeedMult = 1.1f,
				Glow = new Color(0.82f, 0.74f, 1f, 0.75f),
				GlowSize = 1f,
				OnBullet = (bullet, owner) => SoBulletDisc.Attach(bullet),
				OnHit = (owner, target, point, bullet) =>
				{
					// A blocking target is fully spared: no silence, no heal and no visuals.
					if (SoNet.Blocking(target))
					{
						return;
					}
					Rip(owner, target, SoCfg.WsSilence.Value, SoCfg.WsHeal.Value);
					SoLog.Once("ws_hit", "Whitesnake Disc shot ripped a disc out of player " + target.playerID + ".");
				}
			});
		}

		/// Silences the target and heals the thief, here and on every other
		/// machine.
		internal static void Rip(Player thief, Player target, float silence, float heal)
		{
			if (thief == null || target == null)
			{
				return;
			}
			// Clamping happens once here and the clamped values are sent, so every machine applies
			// the same amounts. For example, silence 6 becomes 4 and heal -2 becomes 0.
			float seconds = Mathf.Clamp(silence, 0f, 4f);
			float hp = Mathf.Max(0f, heal);
			// Runs here first and then goes only to the other machines. Offline, the local call is
			// the only one.
			SoDiscRipRpc(thief.playerID, target.playerID, seconds, hp);
			if (Players.Networked)
			{
				NetworkingManager.RPC_Others(typeof(SoDiscRip), nameof(SoDiscRipRpc), thief.playerID,
					target.playerID, seconds, hp);
			}
		}

		[UnboundRPC]
		public static void SoDiscRipRpc(int thiefID, int targetID, float silence, float heal)
		{
			// Each machine resolves the IDs itself. The thief may come back null and is checked
			// before each use; a missing or dead target cancels everything.
			Player thief = Players.ById(thiefID);
			Player target = Players.ById(targetID);
			if (target == null || target.data == null || target.data.dead)
			{
				return;
			}
			try
			{
				// A zero silence skips the handler. A thrown exception is only logged, so the heal
				// and the visuals still run.
				if (silence > 0f && target.data.silenceHandler != null)
				{
					target.data.silenceHandler.RPCA_AddSilence(silence);
				}
			}
			catch (Exception ex)
			{
				SoLog.Warn("Disc silence", ex);
			}
			SoNet.HealLocal(thief, heal);
			SoFx.DiscRip(target.transform.position, thief);
			if (thief != null)
			{
				// The gesture points from the thief toward the target.
				StandSpirit.Play(thief, "disc_rip", 0.6f,
					(Vector2)target.transform.position - (Vector2)thief.transform.position, target);
			}
			// The marker above the target is given the silence length as one of its arguments.
			SoAttachFx.Show(target, "SV_SoDiscGone", SoFx.Tex("so_disc", Visuals.DotSprite),
				new Vector2(0f, 1.3f), 0.55f, new Color(1f, 1f, 1f, 0.75f),
				silence, 140f, 0.04f);
			// The heal ring shows only when a living thief actually gains health.
			if (thief != null && thief.data != null && !thief.data.dead && heal > 0f)
			{
				Fx.Ring(thief.transform.position, 0.3f, 2.2f, SoColors.A(SoColors.Snake, 0.8f), 0.3f);
			}
			// The pitch varies between 0.95 and 1.05 so repeated rips don't sound identical.
			Sfx.Play("so_rip", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
		}
	}

	/// A spinning disc carried by a Whitesnake Disc bullet, held at a
	/// constant size whatever the bullet's scale.
	public class SoBulletDisc : MonoBehaviour
	{
		/// <summary>
		/// The disc sprite, a child of the bullet; it stays null if Attach never ran.
		/// </summary>
		private SpriteRenderer sr;

		internal static void Attach(GameObject bullet)
		{
			// The duplicate check means a bullet carries at most one disc even if OnBullet fires
			// twice.
			if (bullet == null || bullet.GetComponent<SoBulletDisc>() != null)
			{
				return;
			}
			SoBulletDisc m = bullet.AddComponent<SoBulletDisc>();
			// Because the sprite is parented to the bullet, it inherits the bullet's scale, which
			// Update cancels out.
			m.sr = StandverseCards.Core.Fx.MakeSprite("SV_SoBulletDisc", SoFx.Tex("so_disc", Visuals.DotSprite),
				Color.white, 17, bullet.transform);
		}

		private void Update()
		{
			if (sr == null)
			{
				return;
			}
			float scale = Mathf.Abs(transform.lossyScale.x);
			// Dividing by the bullet's scale keeps the disc at 0.75 world units. A bullet scaled
			// 1.5 gives 0.5 locally. The 0.05 floor caps the local scale at 15 and avoids dividing
			// by zero.
			float inv = 0.75f / Mathf.Max(0.05f, scale);
			sr.transform.localScale = new Vector3(inv, inv, 1f);
			// Spins by 720 degrees per unit of Cine.Now.
			sr.transform.rotation = Quaternion.Euler(0f, 0f, Cine.Now * 720f);
		}
	}

	/// Whitesnake's whole move: a disc shot loaded on its own clock and a
	/// melting-fog breath fired off the block. Only the card's owner runs
	/// it; everyone else receives the breath and the orbiting disc over RPC.
	/// Once the disc shot is spent, the next one loads after the interval.
	/// With Memory Disc the disc shot is unloaded and stays down.
	public class SoWhitesnakeEffect : SoBlockTechnique<SoWhitesnakeEffect>
	{
		/// <summary>
		/// The Cine.Now time before which no new disc shot may load. It starts at 0, so the first
		/// one loads at once.
		/// </summary>
		private float nextArm;
		/// <summary>
		/// The Cine.Now time before which blocking breathes no fog.
		/// </summary>
		private float fogReady;
		/// <summary>
		/// What this component last armed. It is compared with StandGun.IsArmed to tell when the
		/// shot was fired.
		/// </summary>
		private bool armed;
		/// <summary>
		/// A visual that exists separately on each machine. ShowOrbit creates and destroys it, and
		/// SpinOrbit moves it.
		/// </summary>
		private GameObject orbit;

		/// <summary>
		/// Zeroes both timers so the shot and fog are ready at once. It removes the orbit only on
		/// this machine and sends no RPC.
		/// </summary>
		internal static void ResetAll()
		{
			SoRegistry<SoWhitesnakeEffect>.ForEach(e =>
			{
				e.nextArm = 0f;
				e.fogReady = 0f;
				e.armed = false;
				e.ShowOrbit(false);
			});
		}

		protected override void OnBlock()
		{
			if (!IsLocal || !Alive)
			{
				return;
			}
			// A frozen or cooling-down block does nothing and does not restart the cooldown.
			if (TimeStop.IsFrozen(player) || Cine.Now < fogReady)
			{
				return;
			}
			// The cooldown is stamped before sending and floored at 0.5 seconds.
			fogReady = Cine.Now + Mathf.Max(0.5f, SoCfg.WsFogCooldown.Value);
			Vector2 aim = AimOwner();
			Vector2 centre = Technique.Ahead(transform.position, aim, Mathf.Clamp(SoCfg.WsFogAhead.Value, 0f, 8f));
			// Config values are clamped before they go over the network: radius 1–10, life 0.3–4
			// seconds, damage at least 0, slow 0–0.9.
			float radius = Mathf.Clamp(SoCfg.WsFogRadius.Value, 1f, 10f);
			float seconds = Mathf.Clamp(SoCfg.WsFogSeconds.Value, 0.3f, 4f);
			float dps = Mathf.Max(0f, SoCfg.WsFogDamage.Value);
			float slow = Mathf.Clamp(SoCfg.WsFogSlow.Value, 0f, 0.9f);
			SoMeltFog.SoFogRpc(player.playerID, centre.x, centre.y, radius, seconds, dps, slow);
			if (Players.Networked)
			{
				NetworkingManager.RPC_Others(typeof(SoMeltFog), nameof(SoMeltFog.SoFogRpc),
					player.playerID, centre.x, centre.y, radius, seconds, dps, slow);
			}
			SoLog.Once("ws_fog", "Whitesnake breathed its melting fog for the first time.");
		}

		/// With Memory Disc the disc shot stands down.
		private bool StoodDown
		{
			get { return Has("Memory Disc"); }
		}

		private void Update()
		{
			try
			{
				// Runs before the IsLocal check, because every machine shows the orbit.
				SpinOrbit();
				if (!IsLocal || SoDiscRip.Kind < 0)
				{
					return;
				}
				// With Memory Disc, a loaded shot is unloaded once and no new one is armed.
				if (StoodDown)
				{
					if (armed)
					{
						Disarm();
					}
					return;
				}
				bool loaded = StandGun.IsArmed(player, SoDiscRip.Kind);
				// Armed here but no longer loaded means the shot was spent. The interval then
				// starts; for example, interval 3 and firing at time 10 sets the next load at 13.
				if (armed && !loaded)
				{
					armed = false;
					nextArm = Cine.Now + Mathf.Max(0.5f, SoCfg.WsInterval.Value);
					SendOrbit(false);
				}
				// SoNet.CanAct has to pass as well, so a delayed load happens on the first frame
				// it allows.
				if (!armed && Cine.Now >= nextArm && SoNet.CanAct(player))
				{
					StandGun.Arm(player, SoDiscRip.Kind, 1, 30f);
					armed = true;
					SendOrbit(true);
					SoLog.Once("ws_arm", "Whitesnake readied a Disc shot for the first time.");
				}
			}
			catch (Exception ex)
			{
				SoLog.Warn("Whitesnake", ex);
			}
		}

		private void Disarm()
		{
			StandGun.Disarm(player, SoDiscRip.Kind);
			armed = false;
			SendOrbit(false);
		}

		private void SendOrbit(bool on)
		{
			SoDiscReadyRpc(player.playerID, on);
			if (Players.Networked)
			{
				NetworkingManager.RPC_Others(typeof(SoWhitesnakeEffect), nameof(SoDiscReadyRpc), player.playerID, on);
			}
		}

		[UnboundRPC]
		public static void SoDiscReadyRpc(int playerID, bool on)
		{
			Player p = Players.ById(playerID);
			// If the player has no Whitesnake component on this machine, the message is ignored.
			SoWhitesnakeEffect fx = p != null ? p.GetComponent<SoWhitesnakeEffect>() : null;
			if (fx != null)
			{
				fx.ShowOrbit(on);
			}
		}

		private void ShowOrbit(bool on)
		{
			// Turning off destroys the orbit; turning on when it already exists does nothing.
			if (!on)
			{
				if (orbit != null)
				{
					Destroy(orbit);
				}
				orbit = null;
				return;
			}
			if (orbit != null)
			{
				return;
			}
			// Not parented to the player; SpinOrbit positions it every frame in world space.
			orbit = new GameObject("SV_SoDiscOrbit");
			Fx.MakeSprite("SV_SoDiscOrbitGlow", Visuals.GlowSprite,
				SoColors.A(SoColors.Snake, 0.55f), 15, orbit.transform).transform.localScale = new Vector3(1.1f, 1.1f, 1f);
			Fx.MakeSprite("SV_SoDiscOrbitDisc", SoFx.Tex("so_disc", Visuals.DotSprite),
				Color.white, 16, orbit.transform).transform.localScale = new Vector3(0.6f, 0.6f, 1f);
			Fx.Ring(StandSpirit.PositionOf(player), 0.2f, 1.6f, SoColors.A(SoColors.Snake, 0.8f), 0.25f);
		}

		private void SpinOrbit()
		{
			if (orbit == null)
			{
				return;
			}
			// Hidden while the player is dead or not visible.
			bool visible = Alive && BodyVisibility.Visible(player);
			// SetActive is called only when visibility changes.
			if (orbit.activeSelf != visible)
			{
				orbit.SetActive(visible);
			}
			if (!visible)
			{
				return;
			}
			Vector2 centre = StandSpirit.PositionOf(player);
			float a = Cine.Now * 4f;
			// Traces an ellipse 0.7 wide and 0.28 tall at four radians per unit of Cine.Now,
			// centred on the stand spirit.
			orbit.transform.position = centre + new Vector2(Mathf.Cos(a), Mathf.Sin(a) * 0.4f) * 0.7f;
			orbit.transform.rotation = Quaternion.Euler(0f, 0f, Cine.Now * 600f);
		}

		/// <summary>
		/// Hides the orbit so it doesn't hang in place. Once the component is enabled again,
		/// SpinOrbit turns it back on if the player is visible.
		/// </summary>
		private void OnDisable()
		{
			if (orbit != null)
			{
				orbit.SetActive(false);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (orbit != null)
			{
				Destroy(orbit);
			}
			// Each cleanup step has its own try, so a failed disarm still clears the fog.
			try
			{
				// Only the owner's machine armed the gun, so only it disarms.
				if (player != null && IsLocal && SoDiscRip.Kind >= 0)
				{
					StandGun.Disarm(player, SoDiscRip.Kind);
				}
			}
			catch { }
			try
			{
				if (player != null)
				{
					// Runs on every machine, removing this player's fogs wherever they were built.
					SoMeltFog.ClearOwner(player.playerID);
				}
			}
			catch { }
		}
	}

	/// Whitesnake's breath: a cloud that burns and slows enemies standing in
	/// it and melts enemy bullets flying through it. Only the owner's
	/// machine deals its damage.
	public class SoMeltFog : MonoBehaviour
	{
		/// <summary>
		/// Both slow and damage repeat every 0.25 seconds. Draw also reuses this value as the blob
		/// jitter size and as the chance per frame of a droplet.
		/// </summary>
		private const float Tick = 0.25f;

		/// <summary>
		/// Every living fog. Init adds to it and OnDestroy removes from it; ClearOwner searches it.
		/// </summary>
		private static readonly List<SoMeltFog> Live = new List<SoMeltFog>();

		private Player owner;
		private int ownerID;
		private Vector2 centre;
		private float radius;
		private float life;
		private float age;
		private float dps;
		private float slow;
		/// <summary>
		/// Both next-times start at 0, so the first unfrozen frame slows and damages at once.
		/// </summary>
		private float nextTick;
		private float nextSlow;
		private readonly List<SpriteRenderer> blobs = new List<SpriteRenderer>();
		private readonly List<Vector2> blobOff = new List<Vector2>();
		/// <summary>
		/// Decided once in Init; only the owner's copy calls Damage.
		/// </summary>
		private bool isOwner;

		[UnboundRPC]
		public static void SoFogRpc(int ownerID, float x, float y, float radius, float seconds, float dps, float slow)
		{
			Player owner = Players.ById(ownerID);
			if (owner == null)
			{
				return;
			}
			GameObject go = new GameObject("SV_SoMeltFog");
			go.AddComponent<SoMeltFog>().Init(owner, new Vector2(x, y), radius, seconds, dps, slow);
			SoFx.Track(go);
			// Where the spirit cannot play the gesture, it flashes instead.
			if (!StandSpirit.Play(owner, "fog", 0.8f,
				new Vector2(x, y) - (Vector2)owner.transform.position, null))
			{
				StandSpirit spirit = StandSpirit.Of(owner);
				if (spirit != null)
				{
					spirit.Flash(1f);
				}
			}
			Sfx.Play("so_fog", 0.85f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
		}

		internal static void ClearOwner(int ownerID)
		{
			// Loops over a copy of Live, because OnDestroy removes entries from it.
			foreach (SoMeltFog fog in Live.ToArray())
			{
				if (fog != null && fog.ownerID == ownerID)
				{
					Destroy(fog.gameObject);
				}
			}
		}

		private void Init(Player o, Vector2 c, float r, float secs, float damagePerSecond, float slowAmount)
		{
			owner = o;
			ownerID = o.playerID;
			centre = c;
			radius = r;
			life = secs;
			dps = damagePerSecond;
			slow = slowAmount;
			isOwner = Players.IsLocal(o.data);
			transform.position = c;
			Live.Add(this);

			// A few soft, slowly drifting blobs; local decoration, seeded so
			// it at least looks the same on every machine.
			System.Random r2 = new System.Random(ownerID * 7919 + Mathf.RoundToInt(c.x * 13f + c.y * 7f));
			Sprite blob = SoFx.Tex("so_fog", Visuals.GlowSprite);
			// Nine blobs, each offset up to 0.62 of the radius on a flattened circle and sized
			// 0.75–1.2 times the radius.
			for (int i = 0; i < 9; i++)
			{
				float angle = (float)r2.NextDouble() * Mathf.PI * 2f;
				float dist = (float)r2.NextDouble() * r * 0.62f;
				// Blobs start fully transparent, and Draw fades them in.
				SpriteRenderer sr = Fx.MakeSprite("SV_SoFogBlob", blob, SoColors.A(SoColors.Fog, 0f),
					13, transform);
				float s = r * (0.75f + 0.45f * (float)r2.NextDouble());
				sr.transform.localScale = new Vector3(s, s * 0.8f, 1f);
				blobs.Add(sr);
				blobOff.Add(new Vector2(Mathf.Cos(angle), Mathf.Sin(angle) * 0.7f) * dist);
			}
			Fx.Ring(c, 0.5f, r * 2f, SoColors.A(SoColors.Fog, 0.45f), 0.4f);
		}

		private void Update()
		{
			try
			{
				age += Time.deltaTime;
				// Age advances even during a time stop, so a frozen fog still runs out on
				// schedule.
				if (age >= life || owner == null)
				{
					Destroy(gameObject);
					return;
				}
				// Drawing comes before the freeze check, so the cloud stays visible while it is
				// frozen.
				Draw();
				// The puddle holds still under the time stop: it stops
				// burning, melting and slowing until the time restarts.
				if (TimeStop.IsFrozen(owner))
				{
					return;
				}
				Melt();

				// Slows refresh at a clock every machine shares; damage is
				// only dealt by the owner's machine.
				float now = Cine.Now;
				if (now >= nextSlow)
				{
					nextSlow = now + Tick;
					Slow();
				}
				// Damage needs positive dps and the owner's machine; slow runs on every machine.
				if (isOwner && dps > 0f && now >= nextTick)
				{
					nextTick = now + Tick;
					Damage();
				}
			}
			catch (Exception ex)
			{
				SoLog.Warn("Melting fog", ex);
			}
		}

		private void Draw()
		{
			// Fades in over 0.3 seconds and out over the last 0.5. With life 2, age 0.15 and age
			// 1.75 both give 0.5.
			float fade = Mathf.Clamp01(age / 0.3f) * Mathf.Clamp01((life - age) / 0.5f);
			for (int i = 0; i < blobs.Count; i++)
			{
				SpriteRenderer sr = blobs[i];
				if (sr == null)
				{
					continue;
				}
				Vector2 jitter = new Vector2(Mathf.Sin(age * 0.9f + i * 1.7f),
											 Mathf.Cos(age * 0.7f + i)) * Tick;
				// Each blob sinks 0.15 units per second and wobbles within ±Tick.
				sr.transform.localPosition = blobOff[i] + jitter + Vector2.down * age * 0.15f;
				// Every third blob takes the snake colour; the others take the fog colour.
				sr.color = SoColors.A(i % 3 == 0 ? SoColors.Snake : SoColors.Fog, 0.22f * fade);
			}
			if (UnityEngine.Random.value < Tick)
			{
				Vector2 p = centre + UnityEngine.Random.insideUnitCircle * radius * 0.8f;
				Fx.Drift(Visuals.DotSprite, p, new Vector2(0f, -UnityEngine.Random.Range(1.5f, 3f)),
					0.12f, SoColors.A(SoColors.Snake, 0.6f * fade), 0.5f, 0f, 14);
			}
		}

		private bool Inside(Vector2 p, float pad)
		{
			// Squared distances avoid a square root. The padding widens the radius, so a body
			// whose edge touches the cloud counts.
			return (p - centre).sqrMagnitude <= (radius + pad) * (radius + pad);
		}

		private void Melt()
		{
			int destroyed = 0;
			foreach (Bullets.Entry b in Bullets.AllNoCopy())
			{
				if (b.Go == null || !Bullets.IsEnemyOf(b, owner))
				{
					continue;
				}
				// A bullet's centre has to be inside, with no padding; the erase happens on every
				// machine.
				if (Inside(b.Go.transform.position, 0f))
				{
					Bullets.Erase(b, SoColors.A(SoColors.Fog, 0.7f));
					destroyed++;
				}
			}
			if (destroyed > 0)
			{
				SoLog.Once("fog_melt", "Whitesnake's fog melted " + destroyed + " enemy bullet(s).");
			}
		}

		private void Slow()
		{
			if (slow <= 0f)
			{
				return;
			}
			PlayerManager pm = PlayerManager.instance;
			if (pm == null || pm.players == null)
			{
				return;
			}
			foreach (Player p in pm.players)
			{
				// The player's radius is used as padding, so touching the edge of the cloud is
				// enough.
				if (!SoNet.IsEnemy(owner, p) || !Inside(p.transform.position, Players.Radius(p)))
				{
					continue;
				}
				try
				{
					if (p.data.stats != null)
					{
						// A failure is logged for that player alone, and the others are still
						// slowed.
						p.data.stats.RPCA_AddSlow(slow, false);
					}
				}
				catch (Exception ex)
				{
					SoLog.Warn("Fog slow", ex);
				}
				Fx.Spark(p.transform.position + (Vector3)(UnityEngine.Random.insideUnitCircle * 0.4f),
					Vector2.down * 2f, 0.12f, SoColors.A(SoColors.Snake, 0.7f), 0.4f, 17);
			}
		}

		private void Damage()
		{
			PlayerManager pm = PlayerManager.instance;
			if (pm == null || pm.players == null || !SoNet.CanAct(owner))
			{
				return;
			}
			foreach (Player p in pm.players)
			{
				// A blocking enemy takes no damage but, in Slow, is still slowed.
				if (!SoNet.IsEnemy(owner, p) || SoNet.Blocking(p)
					|| !Inside(p.transform.position, Players.Radius(p)))
				{
					continue;
				}
				// Each tick deals dps × 0.25 × the owner's scale. With dps 8 and scale 1, that is
				// 2 per tick, or 8 per second. The push points away from the centre.
				SoNet.Damage(owner, p, (Vector2)p.transform.position - centre, dps * Tick * SoNet.Scale(owner));
				SoLog.Once("fog_tick", "Whitesnake's fog melted player " + p.playerID + " for the first time.");
			}
		}

		private void OnDestroy()
		{
			Live.Remove(this);
		}
	}
}
