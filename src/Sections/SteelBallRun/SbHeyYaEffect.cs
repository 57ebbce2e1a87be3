using System;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Util;
using StandverseCards.Core;
using StandverseCards.Cards;
using StandverseCards.Cutscene;
using StandverseCards.Sections.OverHeaven;

namespace StandverseCards.Sections.SteelBallRun
{
    /// <summary>Hey Ya!: some hits only graze, at random, and a graze makes the next shot lucky.
    /// An evolved form turns it off.</summary>
    public class SbHeyYaEffect : MonoBehaviour
    {
        private Player player;

        private void Awake()
        {
            player = GetComponent<Player>();
            // Each live Hey Ya! counts up the shared guard here and counts it down in OnDestroy,
            // so the two must stay paired.
            SbGuard.Live++;
        }

        private void OnDestroy()
        {
            SbGuard.Live--;
            // A lucky charge does not outlive its Hey Ya!.
            if (player != null && SbLucky.Kind >= 0)
                StandGun.Disarm(player, SbLucky.Kind);
        }

        /// <summary>
        /// Dead once the player is gone or its evolved form is active, and then no hit grazes.
        /// </summary>
        private bool Live => player != null && !StandRules.Evolved(player, "Hey Ya!");

        internal bool Grazes(Vector2 damage, Vector2 position)
        {
            if (!Live)
                return false;
            // Each hit grazes at random, so a real hit can still land.
            float chance = Mathf.Clamp01(SbP7Cfg.HyChance.Value);
            if (chance <= 0f)
                return false;
            // A pure function of the hit, not Random.value, so both peers agree whether it grazed.
            return SbRoll.Of(damage.x, damage.y, position.x, position.y, player.playerID * 131 + 17) < chance;
        }

        /// <summary>The hit only grazed: the next shot is lucky. The lucky charge is granted on the
        /// victim's own peer only; the feedback plays wherever this runs.</summary>
        internal void OnGraze(Vector2 at)
        {
            if (player == null || player.data == null)
                return;
            // Only the victim's own peer arms the lucky charge, so it is granted once and not once
            // per peer.
            if (Players.IsLocal(player.data))
                SbLucky.Arm(player, 6f);
            SbLog.Once("hy_graze", "Hey Ya!: a hit only grazed; next shot is lucky.");
            // The cheer plays at most once every 0.3 seconds, however many grazes land in that
            // time.
            if (Cine.Now - lastCheer > 0.3f)
            {
                lastCheer = Cine.Now;
                StandSpirit.Play(player, "cheer", 0.6f);
            }
            // The flash at the body, seen only while the body is visible.
            if (!BodyVisibility.Visible(player))
                return;
            Vector2 pos = player.transform.position;
            Vector2 toHit = at - pos;
            // Falls back to straight up when the hit lands within 0.1 units of the centre, where
            // the direction would be meaningless.
            Vector2 outward = toHit.sqrMagnitude > 0.01f ? toHit.normalized : Vector2.up;
            // A glint on the side where the hit was deflected.
            Vector2 side = new Vector2(-outward.y, outward.x);
            float r = Players.Radius(player);
            Fx.Beam(pos + outward * r * 1.1f - side * 0.6f, pos + outward * r * 1.1f + side * 0.6f, 0.08f, SbColors.A(SbColors.Lucky, 0.85f), 0.18f);
            Fx.Star(pos + outward * r * 1.2f, 1.1f, SbColors.A(SbColors.Lucky, 0.9f), 0.3f);
            Fx.Sparks(pos + outward * r, side, 40f, 5, 4f, 9f, SbColors.A(SbColors.Lucky, 0.85f), 0.2f, 0.08f);
            Sfx.Play("sb_luck", 0.6f, UnityEngine.Random.Range(0.96f, 1.08f));
        }

        /// <summary>
        /// Starts far in the past so the very first graze always cheers.
        /// </summary>
        private float lastCheer = -10f;
    }
}
