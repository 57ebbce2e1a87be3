/*
 * Goes through the PlayerManager's players to reset effects on each player. One method removes a
 * set of effect components from every player. The other calls Rearm on each SbScaryEffect it
 * finds. Both methods skip null players and return at once when there is no player list.
 */
using HarmonyLib;
using InControl;
using System;
using StandverseCards.Util;
using StandverseCards.Core;
using UnboundLib;
using Photon.Pun;
using UnboundLib.Cards;
using UnityEngine;


namespace StandverseCards.Sections.SteelBallRun
{
    internal static class SbPlayerFx
    {
        /// <summary>
        /// Removes each effect component type listed below from every player, wherever it is
        /// present.
        /// </summary>
        internal static void ClearAll()
        {
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null)
            {
                return;
            }

            foreach (var player in pm.players)
            {
                if (player == null)
                {
                    continue;
                }

                var visual = player.GetComponent<SbDrillVisual>();
                if (visual != null)
                {
                    // Object.Destroy takes effect after the current frame, so the component can
                    // still be found until then.
                    UnityEngine.Object.Destroy(visual);
                }
                var age = player.GetComponent<SbAgeFx>();
                if (age != null)
                {
                    UnityEngine.Object.Destroy(age);
                }
                var dino = player.GetComponent<SbDinoFx>();
                if (dino != null)
                {
                    UnityEngine.Object.Destroy(dino);
                }
                var phase = player.GetComponent<SbPhaseFx>();
                if (phase != null)
                {
                    UnityEngine.Object.Destroy(phase);
                }
                var raptor = player.GetComponent<SbRaptorFx>();
                if (raptor != null)
                {
                    UnityEngine.Object.Destroy(raptor);
                }
            }
        }

        /// <summary>
        /// Calls Rearm on each player that has an SbScaryEffect. Players without one are skipped.
        /// </summary>
        internal static void RearmScary()
        {
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null)
            {
                return;
            }

            foreach (var player in pm.players)
            {
                // A null player gives null here, so the Rearm call below is skipped for it.
                var scary = player != null ? player.GetComponent<SbScaryEffect>() : null;
                if (scary != null)
                {
                    scary.Rearm();
                }
            }
        }
    }
}
