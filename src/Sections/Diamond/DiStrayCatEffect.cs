/*
 * Runs Stray Cat: each shot may release an air bubble missile, and a block detonates all of the
 * player's bubbles. The effect subscribes to the current gun's projectile event and checks every
 * 30 frames whether the gun object has changed, moving the subscription if so. Bubbles are limited
 * by a per-shot interval and a cap on how many can be out at once.
 */
namespace StandverseCards.Sections.Diamond
{
    using System; using System.Collections; using System.Collections.Generic; using System.Linq; using System.Reflection; using BepInEx; using HarmonyLib; using UnboundLib; using UnboundLib.Cards; using UnboundLib.GameModes; using UnityEngine; using UnityEngine.UI; using TMPro; using StandverseCards.Core; using StandverseCards.Util; using StandverseCards.Cutscene;
    /// <summary>Stray Cat: shots release air bubbles toward the nearest target; a block pops every live bubble.</summary>
    public class DiStrayCatEffect : BlockTechnique
    {
        private float nextBubble; private Gun boundGun;
        /// <summary>
        /// Clearing nextBubble lets the next shot release a bubble immediately.
        /// </summary>
        internal static void ResetAll() { foreach (var s in FindObjectsOfType<DiStrayCatEffect>()) s.nextBubble = 0f; }
        protected override void Started() { Bind(); }
        private void Update() { if (Time.frameCount % 30 == 0) Bind(); }
        private void Bind()
        {
            // Unsubscribes from the old gun before subscribing to the new one, so the handler is
            // never attached twice.
            var gun = Gun; if (gun == boundGun) return; Unbind(); boundGun = gun;
            if (boundGun != null) boundGun.ShootPojectileAction += OnShoot;
        }
        private void Unbind() { if (boundGun != null) boundGun.ShootPojectileAction -= OnShoot; boundGun = null; }
        protected override void OnDestroy() { base.OnDestroy(); Unbind(); }
        private void OnShoot(GameObject bullet)
        {
            try
            {
                // nextBubble spaces bubbles at least 0.1 s apart, and the count check below caps
                // live bubbles at ScMax, never below 1.
                if (!IsLocal || !Alive || Cine.Now < nextBubble || !DiAim.CanAct(player)) return;
                if (DiMissile.Count(player, DiMissileKind.Bubble) >= Mathf.Max(1, DiCfg.ScMax.Value)) return;
                nextBubble = Cine.Now + Mathf.Max(0.1f, DiCfg.ScEvery.Value);
                Vector2 origin = StandSpirit.PositionOf(player);
                Player target = DiAim.Nearest(player, origin, 40f, false);
                // With no target within 40 units, the bubble follows the owner's aim instead.
                Vector2 dir = target != null ? ((((Vector2)target.transform.position) - origin).normalized) : AimOwner();
                DiMissile.Spawn(player, DiMissileKind.Bubble, target, origin, dir);
                DiLog.Once("cat", "Stray Cat: first air bubble released by a shot.");
            }
            catch (Exception e) { DiLog.Warn("cat_shoot", "Stray Cat shot: " + e.Message); }
        }
        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || TimeStop.IsFrozen(player)) return;
            var live = DiMissile.Of(player, DiMissileKind.Bubble); if (live.Count == 0) return;
            // The click runs locally and is sent to the other clients by RPC, with -1 as its
            // second argument in both calls.
            DiKillerQueenEffect.DiKqClick(player.playerID, -1);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DiKillerQueenEffect), nameof(DiKillerQueenEffect.DiKqClick), player.playerID, -1);
            foreach (var m in live) m.Detonate();
            DiLog.Once("cat_pop", "Stray Cat: block popped " + live.Count + " bubble(s) for the first time.");
        }
    }
}
