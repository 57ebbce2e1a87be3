/*
 * Turns an air jump into a timed hover on rain that periodically damages enemies near the owner.
 * OnAirJump sets a cooldown and a rain window and starts the hold. It then runs SbCrRain locally
 * and sends it by RPC to the other clients. Update, on the owner's client only, counts down
 * cutTimer and damages every enemy within reach at each tick. SbCrRain sets bodyUntil, which is
 * exposed as RainBody, and starts SbRainFx, which follows the owner drawing drops and a glow
 * underfoot, then fades them and lets the drops fall.
 */
using System;
using System.Collections.Generic;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace StandverseCards.Sections.SteelBallRun;

public class SbRainbowEffect : SbAirJumpTechnique, ISbReset
{
	/// <summary>
	/// Earliest Cine.Now at which the next rain may start; it is only cleared on a battle-start
	/// reset.
	/// </summary>
	private float readyAt;

	/// <summary>
	/// End of the damage window on the owner's client.
	/// </summary>
	private float rainUntil;

	/// <summary>
	/// Counts down to the next damage tick.
	/// </summary>
	private float cutTimer;

	/// <summary>
	/// Set by SbCrRain on every client, including this one.
	/// </summary>
	private float bodyUntil;

	private bool hovering;

	internal bool RainBody => Cine.Now < bodyUntil;

	protected override void Awake()
	{
		base.Awake();
		// Paired with the decrement in OnDestroy.
		SbGuard.Live++;
	}

	protected override void Start()
	{
		base.Start();
		SbResets.All.Add(this);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		SbResets.All.Remove(this);
		SbGuard.Live--;
		if (player != null)
		{
			SbHold.Stop(player);
		}
	}

	/// <summary>
	/// Cancels any rain in progress but keeps the cooldown.
	/// </summary>
	private void OnDisable()
	{
		rainUntil = 0f;
		bodyUntil = 0f;
		hovering = false;
	}

	public void ResetPoint(bool battleStart)
	{
		rainUntil = 0f;
		bodyUntil = 0f;
		hovering = false;
		if (battleStart)
		{
			// Only a battle start clears the cooldown; other resets keep it.
			readyAt = 0f;
		}
	}

	protected override void OnAirJump()
	{
		// Skipped during the cooldown or once the stand has evolved past this ability.
		if (!(Cine.Now < readyAt) && !Core.StandRules.Evolved(player, "Catch the Rainbow"))
		{
			// Hover is clamped to 0.2–4 s, and the cooldown is at least 0.5 s.
			float hoverSeconds = Mathf.Clamp(SbP7Cfg.CrHover.Value, 0.2f, 4f);
			readyAt = Cine.Now + Mathf.Max(0.5f, SbP7Cfg.CrCooldown.Value);
			rainUntil = Cine.Now + hoverSeconds;
			hovering = true;
			// The first cut lands 0.1 s after the rain starts.
			cutTimer = 0.1f;
			SbHold.Start(player, SbHold.Hover, hoverSeconds, default(Vector2));
			data.currentJumps = Mathf.Max(data.currentJumps, 1);
			// Called directly here and sent only to the others, so this client runs it exactly
			// once.
			SbCrRain(player.playerID, hoverSeconds);
			if (Players.Networked)
			{
				NetworkingManager.RPC_Others(typeof(SbRainbowEffect), "SbCrRain", new object[2] { player.playerID, hoverSeconds });
			}
			SbLog.Once("cr_rain", $"Catch the Rainbow: standing on the rain ({hoverSeconds:0.0}s).");
		}
	}

	protected override void Jumped()
	{
		if (hovering && !(player == null) && Players.IsLocal(data))
		{
			// Jumping ends the hover, but rainUntil stays set, so cuts continue until the window
			// closes.
			hovering = false;
			SbHold.Stop(player);
		}
	}

	protected override void Update()
	{
		base.Update();
		// Damage is dealt only by the owner's local client.
		if (!IsLocal || Cine.Now >= rainUntil)
		{
			return;
		}
		if (!Alive)
		{
			rainUntil = 0f;
			return;
		}
		// Returns before the timer is decremented, so the cadence pauses while frozen.
		if (StandverseCards.Core.TimeStop.IsFrozen(player))
		{
			return;
		}
		cutTimer -= Time.deltaTime;
		if (cutTimer > 0f)
		{
			return;
		}
		// Adds the interval instead of setting it, which keeps the rhythm: a timer of -0.02 with a
		// 0.5 interval becomes 0.48.
		cutTimer += Mathf.Clamp(SbP7Cfg.CrCutEvery.Value, 0.05f, 2f);
		float reach = Mathf.Clamp(SbP7Cfg.CrRadius.Value, 1f, 12f);
		float damage = Mathf.Max(0f, SbP7Cfg.CrCut.Value) * SbAim.DamageScale(player);
		PlayerManager instance = PlayerManager.instance;
		if (instance == null || instance.players == null)
		{
			return;
		}
		Vector2 center = (Vector2)transform.position;
		foreach (Player foe in instance.players)
		{
			if (!SbAim.IsEnemy(player, foe))
			{
				continue;
			}
			Vector2 toFoe = (Vector2)foe.transform.position - center;
			// Reach is measured to the edge of the foe's body by adding its radius.
			if (!(toFoe.magnitude > reach + Players.Radius(foe)))
			{
				// The hit normal points from the foe back toward the owner, falling back to down
				// when the two nearly overlap (under 0.1 units).
				Vector2 normal = (toFoe.sqrMagnitude > 0.01f ? (-toFoe) : Vector2.down);
				SbNet.Damage(player, foe, damage, normal, false);
				SbLog.Once("cr_cut", $"Catch the Rainbow: the hanging rain cut player {foe.playerID} ({damage:0.#}).");
			}
		}
	}

	/// <summary>
	/// Runs on every client, so bodyUntil, the spirit animation, visuals and sound appear
	/// everywhere.
	/// </summary>
	[UnboundRPC]
	public static void SbCrRain(int ownerID, float seconds)
	{
		Player owner = Players.ById(ownerID);
		if (!(owner == null) && !(owner.data == null) && !owner.data.dead)
		{
			SbRainbowEffect effect = owner.GetComponent<SbRainbowEffect>();
			if (effect != null)
			{
				effect.bodyUntil = Cine.Now + seconds;
			}
			StandverseCards.Core.StandSpirit.Play(owner, "rain", seconds);
			SbRainFx.Show(owner, Mathf.Clamp(SbP7Cfg.CrRadius.Value, 1f, 12f), seconds);
			Sfx.Play("sb_rain", 0.75f, Random.Range(0.96f, 1.04f));
		}
	}
}
public class SbRainFx : MonoBehaviour
{
	private const int Drops = 26;

	private Player owner;

	private float life;

	private float age;

	private float radius;

	private readonly List<SpriteRenderer> drops = new List<SpriteRenderer>();

	private readonly List<Vector2> offsets = new List<Vector2>();

	private SpriteRenderer step;

	internal static void Show(Player owner, float radius, float seconds)
	{
		// Any earlier rain belonging to the same owner is replaced rather than stacked.
		foreach (SbRainFx old in Object.FindObjectsOfType<SbRainFx>())
		{
			if (old != null && old.owner == owner)
			{
				Object.Destroy(old.gameObject);
			}
		}
		GameObject go = new GameObject("SV_SbRain");
		SbRainFx fx = go.AddComponent<SbRainFx>();
		fx.owner = owner;
		fx.life = seconds;
		fx.radius = radius;
		// Seeded from the player id and Cine.Now in tenths of a second, so a given owner and time
		// give the same layout.
		System.Random random = new System.Random(owner.playerID * 7919 + Mathf.RoundToInt(Cine.Now * 10f));
		Sprite dropSprite = Core.Fx.Sprite("sb_drop");
		if (dropSprite == null)
		{
			dropSprite = Visuals.DotSprite;
		}
		for (int j = 0; j < Drops; j++)
		{
			float angle = (float)random.NextDouble() * (float)Math.PI * 2f;
			// The square root spreads the drops evenly over the area, and the vertical spread is
			// squashed to an 0.8 ellipse.
			float distance = Mathf.Sqrt((float)random.NextDouble()) * radius;
			fx.offsets.Add(new Vector2(Mathf.Cos(angle) * distance, Mathf.Sin(angle) * distance * 0.8f));
			// Drops start fully transparent; Update sets their alpha.
			fx.drops.Add(Core.Fx.MakeSprite("SV_SbRainDrop", dropSprite, SbColors.A(SbColors.RainBow, 0f), 14, go.transform));
		}
		fx.step = Core.Fx.MakeSprite("SV_SbRainStep", Visuals.GlowSprite, SbColors.A(SbColors.RainBow, 0f), 12, go.transform);
	}

	private void Update()
	{
		age += Time.deltaTime;
		// The effect lives life + 0.25 s, the extra quarter second being the fade-out.
		if (owner == null || owner.data == null || owner.data.dead || !(age < life + 0.25f))
		{
			Object.Destroy(gameObject);
			return;
		}
		bool visible = Core.BodyVisibility.Visible(owner);
		Vector2 pos = (Vector2)owner.transform.position;
		float fadeIn = Mathf.Clamp01(age / 0.15f);
		// With life = 2, at age 2.1 fadeOut is 0.15 / 0.25 = 0.6.
		float fadeOut = Mathf.Clamp01((life + 0.25f - age) / 0.25f);
		float alpha = fadeIn * fadeOut;
		for (int i = 0; i < drops.Count; i++)
		{
			SpriteRenderer drop = drops[i];
			drop.enabled = visible;
			if (visible)
			{
				Vector2 offset = offsets[i];
				// After the hover ends, the drops fall at 30 units per second while they fade.
				float fall = Mathf.Max(0f, age - life) * 30f;
				drop.transform.position = new Vector3(pos.x + offset.x, pos.y + offset.y - fall, 0f);
				// Adding i offsets each drop's pulse so they do not throb in step.
				float pulse = 0.85f + 0.15f * Mathf.Sin(age * 3f + i);
				drop.transform.localScale = new Vector3(0.28f, 0.42f, 1f) * pulse;
				drop.color = SbColors.A(SbColors.RainBow, 0.75f * alpha);
			}
		}
		step.enabled = visible;
		if (visible)
		{
			float bodyRadius = Players.Radius(owner);
			// The glow sits just below the body as the thing being stood on.
			step.transform.position = new Vector3(pos.x, pos.y - bodyRadius * 1.05f, 0f);
			step.transform.localScale = new Vector3(bodyRadius * 3.2f, bodyRadius * 0.9f, 1f);
			step.color = SbColors.A(SbColors.RainBow, 0.4f * alpha);
		}
	}
}
