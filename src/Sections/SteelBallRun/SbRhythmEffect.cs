/*
 * Counts its player's landed hits and turns every Nth one into a pin bomb, stuck either on the
 * enemy that was hit or into the surface as a mine. OnLanded applies the filters and throttles,
 * then runs SbRhPin locally and sends it by RPC to the other clients so every client creates the
 * same pin. SbRhBoom removes a pin by id on a client and plays either a fizzle or an explosion.
 */
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.SteelBallRun;

public class SbRhythmEffect : MonoBehaviour
{
	internal static int Live;

	private Player player;

	/// <summary>
	/// Qualifying hits since the last ResetPoint.
	/// </summary>
	private int landed;

	/// <summary>
	/// Time.time of the last pin, used to space pins at least 0.15 s apart.
	/// </summary>
	private float lastPin;

	private void Awake()
	{
		player = GetComponent<Player>();
		Live++;
	}

	private void OnDestroy()
	{
		Live--;
		SbPin.EndFor(player);
	}

	internal bool Active
	{
		get
		{
			if (player != null)
			{
				return !Core.StandRules.Evolved(player, "Listen to My Rhythm");
			}
			return false;
		}
	}

	internal void ResetPoint()
	{
		landed = 0;
	}

	internal void OnLanded(Player target, Vector2 at, Vector2 normal, bool wasBlocked)
	{
		if (!Active || player.data == null || player.data.dead || StandverseCards.Core.TimeStop.IsFrozen(player))
		{
			return;
		}
		// Blocked hits and hits on non-enemies are ignored; a null target means a surface hit and
		// still counts.
		if (target != null && (wasBlocked || !SbAim.IsEnemy(player, target)))
		{
			return;
		}
		landed++;
		// landed is incremented before this check, so throttled hits still advance the count. With
		// RhEvery = 3 the 3rd, 6th and later multiples qualify, and only while fewer than RhMax
		// pins exist.
		if (landed % Mathf.Clamp(SbSbrCfg.RhEvery.Value, 1, 10) != 0 || Time.time - lastPin < 0.15f || SbPin.Count(player) >= Mathf.Clamp(SbSbrCfg.RhMax.Value, 1, 10))
		{
			return;
		}
		lastPin = Time.time;
		Vector2 dir = ((normal.sqrMagnitude > 0.01f) ? normal.normalized : Vector2.up);
		// On a foe the pin sits at the foe's position; otherwise it sits 0.25 off the surface
		// along the normal.
		Vector2 pinAt = ((!(target != null)) ? (at + dir * 0.25f) : (Vector2)target.transform.position);
		int id = SbOrb.ReserveIds(1);
		// -1 marks a mine; SbRhPin plays the throw animation only for targetID ≥ 0.
		int targetID = ((!(target != null)) ? (-1) : target.playerID);
		SbRhPin(player.playerID, id, targetID, pinAt.x, pinAt.y, dir.x, dir.y);
		if (Players.Networked)
		{
			NetworkingManager.RPC_Others(typeof(SbRhythmEffect), "SbRhPin", new object[7] { player.playerID, id, targetID, pinAt.x, pinAt.y, dir.x, dir.y });
		}
		SbLog.Once((target != null) ? "rh_pin_foe" : "rh_pin_mine", (target != null) ? $"Listen to My Rhythm: pin bomb stuck on player {targetID}." : "Listen to My Rhythm: pin bomb stuck in the ground as a mine.");
	}

	[UnboundRPC]
	public static void SbRhPin(int ownerID, int id, int targetID, float x, float y, float nx, float ny)
	{
		Player owner = Players.ById(ownerID);
		if (!(owner == null) && !(owner.data == null) && !owner.data.dead)
		{
			SbPin.Create(owner, id, Players.ById(targetID), new Vector2(x, y), new Vector2(nx, ny));
			Sfx.Play("sb_pin", 0.7f, Random.Range(0.95f, 1.1f));
			if (targetID >= 0)
			{
				StandverseCards.Core.StandSpirit.Play(owner, "throw", 0.3f, new Vector2(x, y) - (Vector2)owner.transform.position);
			}
		}
	}

	[UnboundRPC]
	public static void SbRhBoom(int ownerID, int id, float x, float y, bool fizzle)
	{
		// The pin is removed before any effects play, on every client that receives this call.
		SbPin.Remove(ownerID, id);
		Vector2 pos = new Vector2(x, y);
		if (fizzle)
		{
			StandverseCards.Core.Fx.Ring(pos, 0.8f, 0.2f, SbColors.A(SbPin.Pin, 0.6f), 0.2f);
			return;
		}
		StandverseCards.Core.Fx.Flash(pos, 3.4f, SbColors.A(new Color(1f, 0.7f, 0.2f), 0.8f), 0.2f);
		StandverseCards.Core.Fx.Ring(pos, 0.3f, 2.6f, SbColors.A(new Color(1f, 0.45f, 0.15f), 0.9f), 0.28f);
		StandverseCards.Core.Fx.Sparks(pos, Vector2.up, 360f, 18, 6f, 15f, SbColors.A(new Color(1f, 0.85f, 0.3f), 0.95f), 0.32f, 0.13f);
		StandverseCards.Core.Fx.Sparks(pos, Vector2.up, 360f, 8, 3f, 7f, SbColors.A(new Color(0.65f, 1f, 0.3f), 0.9f), 0.4f, 0.1f);
		StandverseCards.Core.Fx.Shake(Vector2.up * 0.6f);
		Sfx.Play("sb_pinboom", 0.85f, Random.Range(0.95f, 1.05f));
	}
}
