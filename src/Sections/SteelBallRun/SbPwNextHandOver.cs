/*
 * Spawns a short-lived corpse figure that is knocked sideways, tips toward the ground and crumbles
 * once it is one second old, and patches damage and input handling for a player carrying
 * SbPwNextEffect. Begin creates the object, registers it in the static All list and runs Init,
 * which picks the push direction, rest height, tint and sprites. Update then advances age,
 * re-poses the figure and fires one-time events in a fixed order, each guarded by its own flag.
 * ClearAll destroys every registered corpse. The Harmony prefix hands DoDamage to
 * SbPwNextEffect.Intercept, and the input postfix clears shooting for the local player while that
 * effect reports Arriving.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace StandverseCards.Sections.SteelBallRun;

public class SbPwNextHandOver : MonoBehaviour
{
	/// <summary>
	/// For the first 0.2 seconds of age, the owner's stand spirit is moved each frame to follow the
	/// corpse.
	/// </summary>
	private const float PinSeconds = 0.2f;

	/// <summary>
	/// Sideways slide distance in multiples of the radius; with r = 0.66 the corpse ends about 1.45
	/// units from where it started.
	/// </summary>
	private const float Knock = 2.2f;

	/// <summary>
	/// Age in seconds at which four fragments break off.
	/// </summary>
	private const float CrackAt = 0.75f;

	/// <summary>
	/// Age in seconds at which the corpse crumbles and destroys itself.
	/// </summary>
	private const float CrumbleAt = 1f;

	private Player owner;

	private Vector2 start;

	/// <summary>
	/// Spirit root position relative to the spawn point, captured once so the pinned spirit keeps
	/// the same placement relative to the moving corpse.
	/// </summary>
	private Vector2 spiritOffset;

	private float age;

	/// <summary>
	/// Seconds after spawn when the arrival ring plays at the owner; it also sets how long the
	/// phase effect lasts.
	/// </summary>
	private float arrive;

	/// <summary>
	/// Height the corpse eases down to while it slides.
	/// </summary>
	private float restY;

	private float dirX = 1f;

	private float r = 0.66f;

	private bool released;

	private bool phased;

	private bool ended;

	private bool cracked;

	private Color tint;

	private Transform root;

	private SpriteRenderer body;

	private SpriteRenderer rim;

	private SpriteRenderer legA;

	private SpriteRenderer legB;

	private readonly List<SpriteRenderer> face = new List<SpriteRenderer>();

	private readonly List<Color> faceColors = new List<Color>();

	private static readonly Color GreyBlue = new Color(0.56f, 0.63f, 0.8f, 1f);

	/// <summary>
	/// Registry of live corpses; entries are added in Begin and removed in OnDestroy.
	/// </summary>
	private static readonly List<SbPwNextHandOver> All = new List<SbPwNextHandOver>();

	/// <summary>
	/// Registers the component in All before Init runs, so ClearAll can reach a corpse as soon as
	/// it exists.
	/// </summary>
	internal static void Begin(Player who, Vector2 at, Vector2 hit, float arriveSeconds)
	{
		GameObject go = new GameObject("SV_SbPwNextCorpse");
		go.transform.position = new Vector3(at.x, at.y, 0f);
		SbPwNextHandOver corpse = go.AddComponent<SbPwNextHandOver>();
		All.Add(corpse);
		corpse.Init(who, at, hit, arriveSeconds);
	}

	internal static void ClearAll()
	{
		// Walks a copy because OnDestroy removes entries from All; the null check skips corpses
		// Unity has already destroyed.
		foreach (SbPwNextHandOver corpse in All.ToArray())
		{
			if (corpse != null)
			{
				Object.Destroy(corpse.gameObject);
			}
		}
		All.Clear();
	}

	private void Init(Player who, Vector2 at, Vector2 hit, float arriveSeconds)
	{
		owner = who;
		start = at;
		arrive = arriveSeconds;
		r = Players.Radius(who);
		// Uses the sign of hit.x when its horizontal part is more than 5% of the hit's length;
		// otherwise it pushes by side of x = 0. Example: hit (0.01, 1) is treated as vertical, so
		// at.x = -3 gives -1.
		dirX = ((!(Mathf.Abs(hit.x) > 0.05f * hit.magnitude)) ? ((at.x <= 0f) ? (-1f) : 1f) : Mathf.Sign(hit.x));
		Vector2 ground;
		Vector2 v;
		// Looks for ground up to r + 2.5 below; if found, the centre rests 0.95r above it,
		// slightly sunk in, and otherwise it only drops 0.25.
		bool grounded = Core.Technique.CastTerrainHit(at, Vector2.down, r + 2.5f, out ground, out v);
		restY = (grounded ? (ground.y + r * 0.95f) : (at.y - 0.25f));
		spiritOffset = Core.StandSpirit.RootOf(who) - at;
		Color skin = SbPwBody.SkinOf(who, out var _);
		// Mostly grey-blue, with 12% of the player's skin colour mixed in.
		tint = Color.Lerp(GreyBlue, skin, 0.12f);
		root = new GameObject("SV_SbPwCorpseRoot").transform;
		root.SetParent(transform, false);
		body = SbPwCopy.BodyCircle(who, root, 1f, tint);
		// If BodyCircle gives no body, a dark rim (2.1r, order 13) is drawn behind a dot body
		// (1.86r, order 14).
		if (body == null)
		{
			rim = Core.Fx.MakeSprite("SV_SbPwCorpseRim", Visuals.DotSprite, Color.Lerp(tint, Color.black, 0.45f), 13, root);
			rim.transform.localScale = Vector3.one * r * 2.1f;
			body = Core.Fx.MakeSprite("SV_SbPwCorpse", Visuals.DotSprite, tint, 14, root);
			body.transform.localScale = Vector3.one * r * 1.86f;
		}
		SbPwCopy.Face(who, root, 1f, face, faceColors);
		legA = MakeLeg("SV_SbPwCorpseLegA");
		legB = MakeLeg("SV_SbPwCorpseLegB");
		// Poses once here so the figure is already in place before the first Update.
		Pose();
	}

	private SpriteRenderer MakeLeg(string name)
	{
		// Legs take the body's sorting order and layer, so body must be set before MakeLeg is
		// called.
		SpriteRenderer leg = Core.Fx.MakeSprite(name, Core.Fx.BeamSprite, tint, body.sortingOrder, root);
		leg.sortingLayerID = body.sortingLayerID;
		return leg;
	}

	private void OnDestroy()
	{
		All.Remove(this);
	}

	private static float EaseOut(float k)
	{
		// Quadratic ease-out; k = 0.5 gives 0.75.
		return 1f - (1f - k) * (1f - k);
	}

	private void Update()
	{
		// If any of the renderers has been destroyed elsewhere, the whole corpse is removed.
		if (root == null || body == null || legA == null || legB == null)
		{
			Object.Destroy(gameObject);
			return;
		}
		age += Time.deltaTime;
		Pose();
		Vector2 pos = (Vector2)root.position;
		bool ownerAlive = owner != null && owner.data != null && !owner.data.dead;
		// Pinning ends after PinSeconds, and the next frame draws a single tether beam from the
		// corpse to the owner.
		if (ownerAlive && age < PinSeconds)
		{
			Core.StandSpirit.Relocate(owner, pos + spiritOffset);
		}
		else if (ownerAlive && !released)
		{
			released = true;
			Core.Fx.Beam(pos + Vector2.up * r * 1.2f, (Vector2)owner.transform.position + Vector2.up * r * 1.2f, 0.12f, SbColors.A(SbColors.Navy, 0.55f), 0.22f);
		}
		if (ownerAlive && !phased && age >= 0.3f)
		{
			phased = true;
			// The phase lasts until arrival, but at least 0.1 s; arrive = 0.35 gives 0.1.
			SbD4CFx.ShowPhase(owner, Mathf.Max(0.1f, arrive - 0.3f));
		}
		// The corpse is destroyed at age 1, so this ring only plays when arrive is below
		// CrumbleAt.
		if (ownerAlive && !ended && age >= arrive)
		{
			ended = true;
			Core.Fx.Ring((Vector2)owner.transform.position, 0.3f, r * 3.2f, SbColors.A(SbColors.Navy, 0.7f), 0.25f);
		}
		if (!cracked && age >= CrackAt)
		{
			cracked = true;
			for (int i = 0; i < 4; i++)
			{
				Core.Fx.Drift(SbPwFx.Bit, pos + Random.insideUnitCircle * r * 0.7f, new Vector2(Random.Range(-1.5f, 1.5f), -0.5f), r * 0.3f, SbColors.A(tint, 0.95f), 0.4f, Random.Range(-200f, 200f), 17);
			}
		}
		// Runs once age reaches 1 second, after the crack step, which needs 0.75.
		if (!(age < CrumbleAt))
		{
			SbPwFx.Crumble(pos, r, tint, 18);
			Sfx.Play("sb_sponge", 0.9f, 0.85f, 0f);
			Object.Destroy(gameObject);
		}
	}

	private void Pose()
	{
		// The slide eases over 0.32 s and the drop to restY over 0.36 s.
		float slide = EaseOut(Mathf.Clamp01(age / 0.32f));
		float tiltTime = Mathf.Clamp01(age / 0.42f);
		// Tilt overshoots to 1.06 at 0.336 s (80% of 0.42) and settles to 1 by 0.42 s, so the
		// rotation peaks near 87° and rests at 82°, leaning against the push.
		float tilt = ((!(tiltTime < 0.8f)) ? Mathf.Lerp(1.06f, 1f, (tiltTime - 0.8f) / 0.2f) : (EaseOut(tiltTime / 0.8f) * 1.06f));
		float y = Mathf.Lerp(start.y, restY, EaseOut(Mathf.Clamp01(age / 0.36f)));
		root.position = new Vector3(start.x + dirX * Knock * r * slide, y, 0f);
		root.rotation = Quaternion.Euler(0f, 0f, (0f - dirX) * 82f * tilt);
		// Flashes white during the first 0.1 s; at age 0.05 the flash is 0.5, which moves 40%
		// toward white.
		float flash = Mathf.Clamp01(1f - age / 0.1f);
		Color color = Color.Lerp(tint, Color.white, flash * 0.8f);
		body.color = color;
		if (rim != null)
		{
			rim.color = Color.Lerp(tint, Color.black, 0.45f);
		}
		for (int i = 0; i < face.Count; i++)
		{
			if (face[i] != null)
			{
				// Blends from the stored original colours each frame, so the 35% tint never
				// compounds.
				face[i].color = Color.Lerp(faceColors[i], tint, 0.35f);
			}
		}
		Leg(legA, new Vector2(-0.28f, -0.62f), new Vector2(-0.6f, -1.18f));
		Leg(legB, new Vector2(0.28f, -0.62f), new Vector2(0.55f, -1.22f));
		legA.color = (legB.color = color);
	}

	private void Leg(SpriteRenderer leg, Vector2 hip, Vector2 foot)
	{
		// Hip and foot are scaled by r in root space, so the legs turn and slide with the tilted
		// body.
		Vector2 hipAt = (Vector2)root.TransformPoint((Vector3)(hip * r));
		Vector2 footAt = (Vector2)root.TransformPoint((Vector3)(foot * r));
		Core.Fx.Stretch(leg, hipAt, footAt, 0.16f * r);
	}
}
[HarmonyPatch(typeof(HealthHandler), "DoDamage")]
internal static class SbPwNextPatch
{
	/// <summary>
	/// Priority 100 runs this prefix after prefixes with the default priority.
	/// </summary>
	[HarmonyPriority(100)]
	private static bool Prefix(HealthHandler __instance, CharacterData ___data, Vector2 damage, Player damagingPlayer, bool lethal, bool ignoreBlock, bool __runOriginal)
	{
		// An earlier prefix already skipped the original, so returning false keeps it skipped.
		if (!__runOriginal)
		{
			return false;
		}
		if (___data == null || __instance == null || __instance.isRespawning)
		{
			return true;
		}
		SbPwNextEffect effect = ___data.GetComponent<SbPwNextEffect>();
		if (effect == null)
		{
			return true;
		}
		try
		{
			// Intercept's result decides whether the original DoDamage runs; if it throws, damage
			// goes through normally.
			return effect.Intercept(damage, lethal, ignoreBlock, damagingPlayer);
		}
		catch (Exception ex)
		{
			SbLog.Warn("pw_next_patch", "Next Valentine: " + ex.Message);
			return true;
		}
	}
}
[HarmonyPatch(typeof(GeneralInput), "Update")]
internal static class SbPwNextInputPatch
{
	private static void Postfix(GeneralInput __instance, CharacterData ___data)
	{
		// Once Cine.Now passes ArrivalsUntil, the check is skipped for every player.
		if (!(Cine.Now >= SbPwNextEffect.ArrivalsUntil) && !(___data == null) && !(__instance == null))
		{
			try
			{
				if (Players.IsLocal(___data))
				{
					SbPwNextEffect effect = ___data.GetComponent<SbPwNextEffect>();
					if (!(effect == null) && effect.Arriving)
					{
						// Clears all three shoot flags after input is read, so the local player
						// cannot fire during the arrival.
						__instance.shootWasPressed = false;
						__instance.shootIsPressed = false;
						__instance.shootWasReleased = false;
					}
				}
			}
			catch (Exception ex)
			{
				SbLog.Warn("pw_next_input", "Next Valentine input: " + ex.Message);
			}
		}
	}
}
