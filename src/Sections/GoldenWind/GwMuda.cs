/*
 * Pressing Block while able and off cooldown builds a RushSpec from clamped config and starts
 * StandRush in the aimed direction. The cooldown, spirit flash and log run only if the rush
 * actually started. The hit callback counts landed hits for this press; the first hit and every
 * Nth one call Overload. Overload applies the slow through GwOverloadRpc, locally and on the other
 * peers, and each peer adds the slow and shows the aura and ring.
 */
using System;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Cards;
using StandverseCards.Util;
namespace StandverseCards.Sections.GoldenWind
{
	/// <summary>
	/// MUDA card: press Block for a burst of rapid forward strikes in the aimed
	/// direction; the first hit and every few hits after slow the struck player.
	/// </summary>
	public class GwMuda : GwBlockTechnique
	{
		protected override void OnBlock()
		{
			if (!CanAct || !Ready) return;
			// Clamped to at least 1 so the modulo below never divides by zero.
			var every = Mathf.Max(1, GwCfg.MuOverloadEvery.Value);
			// The delegate captures this counter, so each press starts at zero. With every = 3,
			// hits 1, 3, 6, 9… overload.
			var landed = 0;
			var maxHits = Mathf.Clamp(GwCfg.MuHits.Value, 1, 40);
			var spec = new RushSpec
			{
				Hits = maxHits,
				Seconds = Mathf.Clamp(GwCfg.MuSeconds.Value, 0.2f, 4f),
				Damage = Mathf.Max(0f, GwCfg.MuDamage.Value),
				Length = 3f,
				Width = 2.2f,
				Knock = 1.2f,
				FinalKnock = Mathf.Max(0f, GwCfg.MuFinalKnock.Value),
				HitSound = "gw_muda",
				OnHit = delegate (Player o, Player t, int i)
				{
					landed++;
					if (landed == 1 || landed % every == 0) Overload(t);
				},
			};
			// If the rush fails to start, no cooldown is spent.
			if (!StandRush.Start(player, AimOwner(), spec)) return;
			StartCooldown(GwCfg.MuCooldown.Value);
			var spirit = StandSpirit.Of(player);
			if (spirit != null) spirit.Flash(1.2f);
			GwLog.Once("muda", string.Format("Muda Muda Muda barrage started (player {0}).", player.playerID));
		}

		static void Overload(Player t)
		{
			if (t == null) return;
			// The slow is capped at 0.9, and the same value is sent to every peer.
			var slow = Mathf.Clamp(GwCfg.MuSlow.Value, 0f, 0.9f);
			GwOverloadRpc(t.playerID, slow);
			if (Players.Networked) NetworkingManager.RPC_Others(typeof(GwMuda), "GwOverloadRpc", t.playerID, slow);
			GwLog.Once("muda_overload", string.Format("Sensory overload on player {0} (slow {1:0.##}).", t.playerID, slow));
		}

		[UnboundRPC]
		public static void GwOverloadRpc(int targetID, float slow)
		{
			var t = Players.ById(targetID);
			if (t == null || t.data == null || t.data.dead) return;
			try
			{
				// A zero slow skips the stat change but still shows the aura.
				if (slow > 0f && t.data.stats != null) t.data.stats.RPCA_AddSlow(slow, false);
				GwAura.Show(t, "overload", GwColors.Gold, 1.6f, 2.4f);
				Fx.Ring(t.transform.position, 2.8f, 0.4f, GwColors.A(GwColors.PaleGold, 0.8f), 0.35f);
			}
			catch (Exception e) { GwLog.Warn("Overload", e); }
		}
	}
}
