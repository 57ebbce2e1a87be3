using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnityEngine;

namespace StandverseCards.Sections.Diamond
{
    /// <summary>
    /// Enigma — fold.  When a foe blocks one of the owner's shots, that foe
    /// is folded for a short while (at most once per foe per cooldown): the
    /// owner's stand plays its "fold" pose toward him, and where he is
    /// visible a flash goes off and white pages are drawn in on him.
    /// </summary>
    public class DiEnigmaEffect : DiOnHit
    {
        /// <summary>
        /// Next time each foe may be folded again, keyed by player ID. A foe missing from the map
        /// can be folded at once.
        /// </summary>
        private readonly Dictionary<int, float> nextFor = new Dictionary<int, float>();

        /// <summary>
        /// Clears every instance's per-foe waits, so a fold can fire at once again on any foe.
        /// </summary>
        internal static void ResetAll()
        {
            foreach (var c in Object.FindObjectsOfType<DiEnigmaEffect>())
                c.nextFor.Clear();
        }

        internal override void OnBulletHit(Player target, Vector2 point, ProjectileHit bullet)
        {
        }

        internal override void OnBulletBlocked(Player target, Vector2 point, ProjectileHit bullet)
        {
            if (StandRules.Evolved(player, "Enigma") || target == null) return;
            // Still inside this foe's wait: ignore the block. Other foes are tracked apart.
            if (nextFor.TryGetValue(target.playerID, out float until) && Cine.Now < until) return;
            // The per-foe wait is stamped before the fold runs, with a floor of 0.5s, so a zero or
            // negative setting cannot allow a fold on every block.
            nextFor[target.playerID] = Cine.Now + Mathf.Max(0.5f, DiCfg.EnPerFoe.Value);
            float secs = Mathf.Clamp(DiCfg.EnSeconds.Value, 0.1f, 2.5f);
            // Run locally first, then on the other clients with the same values, so the status and
            // visuals match everywhere.
            DiEnFold(player.playerID, target.playerID, secs);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiEnigmaEffect), nameof(DiEnFold), player.playerID, target.playerID, secs);
            DiLog.Once("enigma", $"Enigma: first fold (player {target.playerID} blocked a shot, {secs:0.0}s).");
        }

        // -- the fold ---------------------------------------------------------

        [UnboundLib.Networking.UnboundRPC]
        public static void DiEnFold(int ownerID, int targetID, float seconds)
        {
            var foe = Players.ById(targetID);
            // Every client checks for itself: a foe who is unknown or already dead there gets
            // nothing.
            if (foe == null || foe.data == null || foe.data.dead) return;
            // the fold status
            DiStatus.Apply(foe, DiStatus.Kind.Fold, ownerID, seconds, 1f);
            // the stand's pose, then flash and pages
            var owner = Players.ById(ownerID);
            if (owner != null)
                StandSpirit.Play(owner, "fold", Mathf.Max(0.5f, seconds), foe.transform.position - owner.transform.position, foe);
            // The status and pose still apply when the foe is hidden. Only the flash, pages and
            // sound are skipped.
            if (!BodyVisibility.Visible(foe)) return;
            var at = (Vector2)foe.transform.position;
            Fx.Flash(at, 2.4f, DiColors.A(DiColors.Enigma, 0.7f), 0.15f);
            var page = Fx.Sprite("di_page");
            for (int i = 0; i < 5; i++)
            {
                // Five pages spaced 72° apart start 1.6 units out. A velocity of three times the
                // offset covers about 1.2 of those units in 0.4s.
                float ang = i * 72f * Mathf.Deg2Rad;
                var from = at + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * 1.6f;
                if (page != null)
                    Fx.Drift(page, from, (at - from) * 3f, 0.40f, DiColors.A(new Color(1f, 0.95f, 0.98f), 0.9f),
                        0.30f, 300f, 18);
            }
            Sfx.Play("di_fold", 0.8f);
        }
    }
}
