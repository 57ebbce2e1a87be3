/*
 * Periodically arms one golden shot of OhShots.ArrowKind on the local player's gun through
 * StandGun, and starts the next cooldown when that shot stops being armed. Update runs only for
 * the local, living owner, and armedSeen remembers whether the shot was armed on an earlier frame,
 * so a change from armed to unarmed counts as the shot being fired. Joining OhReset.All lets
 * ResetPoint delay the next arming. Each arming calls OhArrowReady here and, in networked play, on
 * the other clients, which draws a star and a ring at the muzzle.
 */
using System;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.OverHeaven
{
    // Stand Arrow: every so often arms one golden shot on the gun (StandGun). The
    // cooldown restarts once that armed shot has been fired; a visible effect marks
    // each arming. Owning the arrow combo disables it.
    public class OhArrowEffect : Technique, IOhReset
    {
        private float nextAt;
        private bool armedSeen;

        protected override void Awake()
        {
            base.Awake();
            // OnDestroy removes this entry again, so the reset list does not keep a destroyed
            // effect.
            OhReset.All.Add(this);
        }

        private void OnDestroy()
        {
            OhReset.All.Remove(this);
            if (player != null && OhShots.ArrowKind >= 0)
            {
                StandGun.Disarm(player, OhShots.ArrowKind);
            }
        }

        public void ResetPoint(bool battleStart)
        {
            armedSeen = false;
            // battleStart is ignored: every reset forgets the armed state and puts the next arming
            // 0.5 s away.
            nextAt = Cine.Now + 0.5f;
        }

        private void Update()
        {
            // One error must never disable re-arming forever.
            try
            {
                if (!IsLocal || !Alive || OhShots.ArrowKind < 0)
                {
                    return;
                }
                if (OhNames.OwnsArrowCombo(player))
                {
                    if (armedSeen)
                    {
                        StandGun.Disarm(player, OhShots.ArrowKind);
                    }
                    // Clearing armedSeen means Disarm runs only on the first frame the combo is
                    // seen, not on every frame.
                    armedSeen = false;
                    return;
                }
                if (TimeStop.IsFrozen(player))
                {
                    return;
                }
                if (StandGun.IsArmed(player, OhShots.ArrowKind))
                {
                    armedSeen = true;
                    return;
                }
                if (armedSeen)
                {
                    // The armed shot just fired: start the cooldown from this moment.
                    armedSeen = false;
                    // The floor keeps the cooldown at least 0.5 s: ArEvery 0.2 gives 0.5 s, and
                    // ArEvery 8 gives 8 s.
                    nextAt = Cine.Now + Mathf.Max(0.5f, OhCfg.ArEvery.Value);
                    return;
                }
                if (Cine.Now < nextAt)
                {
                    return;
                }
                StandGun.Arm(player, OhShots.ArrowKind, 1, 30f);
                armedSeen = true;
                // The direct call draws the effect on this client, and RPC_Others repeats it only
                // on the other clients.
                OhArrowReady(player.playerID);
                if (Players.Networked)
                {
                    UnboundLib.NetworkingManager.RPC_Others(typeof(OhArrowEffect), nameof(OhArrowReady), player.playerID);
                }
                OhLog.Once("arrow", "Stand Arrow armed a golden arrow shot.");
            }
            catch (Exception e)
            {
                OhLog.Warn("arrow", "Stand Arrow: " + e);
            }
        }

        // -------------------------------------------------------------- VFX

        [UnboundRPC]
        public static void OhArrowReady(int playerID)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead || !BodyVisibility.Visible(p))
            {
                return;
            }
            Gun g = p.data.weaponHandler != null ? p.data.weaponHandler.gun : null;
            // Uses the body position when the player has no gun or the gun has no shoot position.
            Vector2 at = g != null && g.shootPosition != null
                ? (Vector2)g.shootPosition.position
                : (Vector2)p.transform.position;
            Fx.Star(at, 1.2f, OhColors.Gold, 0.35f);
            Fx.Ring(at, 0.20f, 1.4f, OhColors.A(OhColors.Gold, 0.7f), 0.25f);
            // The sound plays only on the client where this player is local.
            if (Players.IsLocal(p.data))
            {
                Sfx.Play("oh_arrow", 0.35f, 1.25f);
            }
        }
    }
}
