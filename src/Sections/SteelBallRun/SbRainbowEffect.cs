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

/// <summary>
/// Air jump starts a hover on rain that cuts enemies nearby while the hover lasts.
/// </summary>
public class SbRainbowEffect : SbAirJumpTechnique, ISbReset
{
	private float readyAt;

	private float rainUntil;

	private float cutTimer;

	private float bodyUntil;

	private bool hovering;

	internal bool RainBody => Cine.Now < bodyUntil;

	protected override void Awake()
	{
		base.Awake();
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
	/// Disabling ends any hover so it cannot resume; the cooldown is kept.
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
			// Only a battle start clears the cooldown; other resets keep it running.
			readyAt = 0f;
		}
	}

	protected override void OnAirJump()
	{
		if (!(Cine.Now < readyAt) && !Core.StandRules.Evolved(player, "Catch the Rainbow"))
		{
			// Hover lasts 0.2 to 4 s and the cooldown at least 0.5 s, whatever the config says.
			float num = Mathf.Clamp(SbP7Cfg.CrHover.Value, 0.2f, 4f);
			readyAt = Cine.Now + Mathf.Max(0.5f, SbP7Cfg.CrCooldown.Value);
			rainUntil = Cine.Now + num;
			hovering = true;
			// First cut lands 0.1 s into the hover.
			cutTimer = 0.1f;
			SbHold.Start(player, SbHold.Hover, num, default(Vector2));
			// Leaves at least one jump so the hover can be ended by jumping.
			data.currentJumps = Mathf.Max(data.currentJumps, 1);
			// Runs locally first, then on the others, so every client shows the rain for the same
			// duration.
			SbCrRain(player.playerID, num);
			if (Players.Networked)
			{
				NetworkingManager.RPC_Others(typeof(SbRainbowEffect), "SbCrRain", new object[2] { player.playerID, num });
			}
			SbLog.Once("cr_rain", $"Catch the Rainbow: standing on the rain ({num:0.0}s).");
		}
	}

	protected override void Jumped()
	{
		if (hovering && !(player == null) && Players.IsLocal(data))
		{
			hovering = false;
			SbHold.Stop(player);
		}
	}

	protected override void Update()
	{
		base.Update();
		// Cuts are counted only on the owner's client; the others just show visuals.
		if (!IsLocal || Cine.Now >= rainUntil)
		{
			return;
		}
		if (!Alive)
		{
			rainUntil = 0f;
			return;
		}
		if (StandverseCards.Core.TimeStop.IsFrozen(player))
		{
			return;
		}
		cutTimer -= Time.deltaTime;
		if (cutTimer > 0f)
		{
			return;
		}
		// Adds rather than resets, so a long frame does not stretch the interval; clamped to 0.05
		// to 2 s.
		cutTimer += Mathf.Clamp(SbP7Cfg.CrCutEvery.Value, 0.05f, 2f);
		float num = Mathf.Clamp(SbP7Cfg.CrRadius.Value, 1f, 12f);
		float num2 = Mathf.Max(0f, SbP7Cfg.CrCut.Value) * SbAim.DamageScale(player);
		PlayerManager instance = PlayerManager.instance;
		if (instance == null || instance.players == null)
		{
			return;
		}
		Vector2 val = (Vector2)transform.position;
		foreach (Player foe in instance.players)
		{
			if (!SbAim.IsEnemy(player, foe))
			{
				continue;
			}
			Vector2 val2 = (Vector2)foe.transform.position - val;
			// Reach includes the foe's radius; a foe sitting on the centre is pushed down instead
			// of along a zero vector.
			if (!(val2.magnitude > num + Players.Radius(foe)))
			{
				Vector2 normal = (val2.sqrMagnitude > 0.01f ? (-val2) : Vector2.down);
				SbNet.Damage(player, foe, num2, normal, false);
				SbLog.Once("cr_cut", $"Catch the Rainbow: the hanging rain cut player {foe.playerID} ({num2:0.#}).");
			}
		}
	}

	[UnboundRPC]
	public static void SbCrRain(int ownerID, float seconds)
	{
		Player val = Players.ById(ownerID);
		if (!(val == null) && !(val.data == null) && !val.data.dead)
		{
			SbRainbowEffect component = val.GetComponent<SbRainbowEffect>();
			if (component != null)
			{
				component.bodyUntil = Cine.Now + seconds;
			}
			StandverseCards.Core.StandSpirit.Play(val, "rain", seconds);
			SbRainFx.Show(val, Mathf.Clamp(SbP7Cfg.CrRadius.Value, 1f, 12f), seconds);
			Sfx.Play("sb_rain", 0.75f, Random.Range(0.96f, 1.04f));
		}
	}
}
/// <summary>
/// Rain drops and a glow step that follow the owner; at most one per owner.
/// </summary>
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
		SbRainFx[] array = Object.FindObjectsOfType<SbRainFx>();
		foreach (SbRainFx val in array)
		{
			if (val != null && val.owner == owner)
			{
				Object.Destroy(val.gameObject);
			}
		}
		GameObject val2 = new GameObject("SV_SbRain");
		SbRainFx component = val2.AddComponent<SbRainFx>();
		component.owner = owner;
		component.life = seconds;
		component.radius = radius;
		// Seeded per player and tenth of a second so drops vary between hovers.
		System.Random random = new System.Random(owner.playerID * 7919 + Mathf.RoundToInt(Cine.Now * 10f));
		Sprite val3 = Core.Fx.Sprite("sb_drop");
		if (val3 == null)
		{
			val3 = Visuals.DotSprite;
		}
		for (int j = 0; j < Drops; j++)
		{
			float num = (float)random.NextDouble() * (float)Math.PI * 2f;
			// Square root keeps drops evenly spread over the disc; the vertical axis is squashed
			// to 0.8.
			float num2 = Mathf.Sqrt((float)random.NextDouble()) * radius;
			component.offsets.Add(new Vector2(Mathf.Cos(num) * num2, Mathf.Sin(num) * num2 * 0.8f));
			component.drops.Add(Core.Fx.MakeSprite("SV_SbRainDrop", val3, SbColors.A(SbColors.RainBow, 0f), 14, val2.transform));
		}
		component.step = Core.Fx.MakeSprite("SV_SbRainStep", Visuals.GlowSprite, SbColors.A(SbColors.RainBow, 0f), 12, val2.transform);
	}

	private void Update()
	{
		age += Time.deltaTime;
		if (owner == null || owner.data == null || owner.data.dead || !(age < life + 0.25f))
		{
			Object.Destroy(gameObject);
			return;
		}
		bool flag = Core.BodyVisibility.Visible(owner);
		Vector2 val = (Vector2)owner.transform.position;
		float num = Mathf.Clamp01(age / 0.15f);
		// Fades in over 0.15 s and out over the 0.25 s after life ends, as drops fall 30 units per
		// second.
		float num2 = Mathf.Clamp01((life + 0.25f - age) / 0.25f);
		float num3 = num * num2;
		for (int i = 0; i < drops.Count; i++)
		{
			SpriteRenderer val2 = drops[i];
			val2.enabled = flag;
			if (flag)
			{
				Vector2 val3 = offsets[i];
				float num4 = Mathf.Max(0f, age - life) * 30f;
				val2.transform.position = new Vector3(val.x + val3.x, val.y + val3.y - num4, 0f);
				float num5 = 0.85f + 0.15f * Mathf.Sin(age * 3f + i);
				val2.transform.localScale = new Vector3(0.28f, 0.42f, 1f) * num5;
				val2.color = SbColors.A(SbColors.RainBow, 0.75f * num3);
			}
		}
		step.enabled = flag;
		if (flag)
		{
			float num6 = Players.Radius(owner);
			step.transform.position = new Vector3(val.x, val.y - num6 * 1.05f, 0f);
			step.transform.localScale = new Vector3(num6 * 3.2f, num6 * 0.9f, 1f);
			step.color = SbColors.A(SbColors.RainBow, 0.4f * num3);
		}
	}
}
