/*
 * Runs a Foo Fighters technique for one player and keeps two cooldowns. On the local machine,
 * dropping below a configured health fraction triggers a plankton heal, and blocking triggers a
 * magazine refill with a small heal. Each trigger calls its RPC locally and sends it to the other
 * clients, and every machine applies the heal, the effects and the Stand pose itself. A gun
 * binding adds a trail component and a finger-gun pose to each fired bullet, and a pulsing glow
 * follows the gun's muzzle. `OnDestroy` releases the binding, the muzzle sprite and the HUD claim.
 */
using System;
using TMPro;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Weapons;
using StandverseCards.Util;

namespace StandverseCards.Sections.StoneOcean
{
    /// <summary>
    /// Foo Fighters: below a health threshold the plankton patch the user's wounds (on a cooldown),
    /// and blocking drinks from a water shell — magazine refilled, small heal.
    /// </summary>
    public class SoFooFightersEffect : SoBlockTechnique<SoFooFightersEffect>
    {
        /// <summary>
        /// Tint for the weapon HUD claimed in `Started`.
        /// </summary>
        private static readonly Color Water = new Color(0.45f, 0.95f, 0.78f, 0.95f);

        /// <summary>
        /// `Cine.Now` time when the low-health heal is next allowed; `refillReady` is the same for
        /// the block refill.
        /// </summary>
        private float readyAt;
        private float refillReady;
        private SoGunBinding gunBinding;
        private WeaponHud hud;
        private SpriteRenderer muzzle;

        internal static void RearmAll()
        {
            // Setting both to 0 makes both abilities usable at once, because the checks compare
            // `Cine.Now < time`.
            SoRegistry<SoFooFightersEffect>.ForEach(e => { e.readyAt = 0f; e.refillReady = 0f; });
        }

        protected override void Started()
        {
            // The binding calls `OnBullet` for each fired bullet. `Update` re-binds it every 30th
            // frame.
            gunBinding = new SoGunBinding(OnBullet);
            gunBinding.Refresh(player);
            hud = WeaponKit.Claim(player, "Foo Fighters", 1, Water, 4, 1, this);
        }

        private void OnBullet(GameObject bullet)
        {
            try
            {
                // The check keeps a bullet from getting a second trail.
                if (bullet != null && bullet.GetComponent<SoPlanktonTrail>() == null)
                    bullet.AddComponent<SoPlanktonTrail>();
                // Bumps the muzzle glow to 0.75, and `DrawMuzzle` eases it back toward about 0.42,
                // giving a shot flash.
                if (muzzle != null) muzzle.transform.localScale = Vector3.one * 0.75f;
                var spirit = StandSpirit.Of(player);
                // The pose plays only when the spirit isn't posing and none of these four
                // animations is running, so it never cuts them off.
                if (spirit != null && !spirit.Posing && !StandSpirit.IsPlaying(player, "finger_gun") && !StandSpirit.IsPlaying(player, "seal") && !StandSpirit.IsPlaying(player, "drink") && !StandSpirit.IsPlaying(player, "summon"))
                    StandSpirit.Play(player, "finger_gun", 0.4f, bullet != null ? (Vector2)bullet.transform.forward : Vector2.right);
            }
            catch (Exception e) { SoLog.Warn("Plankton trail", e); }
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive) return;
            if (StandRules.Evolved(player, "Foo Fighters")) return;
            if (TimeStop.IsFrozen(player) || Cine.Now < refillReady) return;
            // The cooldown, at least 0.5 s, is set before the RPC, so a repeated block inside the
            // window does nothing.
            refillReady = Cine.Now + Mathf.Max(0.5f, SoCfg.FfRefillCooldown.Value);
            float heal = Mathf.Max(0f, SoCfg.FfRefillHeal.Value);
            SoRefillRpc(player.playerID, heal);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SoFooFightersEffect), nameof(SoRefillRpc), new object[] { player.playerID, heal });
            SoLog.Once("ff_refill", "Foo Fighters drank water: plankton refilled for the first time.");
        }

        private void Update()
        {
            // Re-binds the gun every 30th frame.
            if (Time.frameCount % 30 == 0 && gunBinding != null) gunBinding.Refresh(player);
            // The HUD and the muzzle glow update on every machine; the heal logic below runs only
            // for the local player.
            bool vis = Alive && BodyVisibility.Visible(player);
            if (hud != null) hud.Show(vis);
            DrawMuzzle(vis);
            if (!IsLocal || Cine.Now < readyAt || !SoNet.CanAct(player)) return;
            if (StandRules.Evolved(player, "Foo Fighters")) return;
            float max = Mathf.Max(1f, data.maxHealth);
            // The `max` floor of 1 avoids dividing by zero. Example: 30/100 = 0.3 is below a
            // threshold of 0.35, so the heal fires.
            if (data.health / max >= Mathf.Clamp01(SoCfg.FfThreshold.Value)) return;
            // The cooldown is at least 1 s.
            readyAt = Cine.Now + Mathf.Max(1f, SoCfg.FfCooldown.Value);
            float heal = Mathf.Max(0f, SoCfg.FfHeal.Value);
            SoPlanktonRpc(player.playerID, heal);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SoFooFightersEffect), nameof(SoPlanktonRpc), new object[] { player.playerID, heal });
            SoLog.Once("plankton", $"Foo Fighters plankton patched the wounds (+{heal:0}).");
        }

        private void DrawMuzzle(bool vis)
        {
            Gun gun = Gun;
            Transform shoot = gun != null ? gun.shootPosition : null;
            // The sprite is created lazily, the first time the player is visible with a shoot
            // position.
            if (muzzle == null)
            {
                if (!vis || shoot == null) return;
                muzzle = Fx.MakeSprite("SV_SoPlanktonMuzzle", Visuals.GlowSprite, SoColors.A(SoColors.Plankton, 0.5f), 18);
            }
            bool show = vis && shoot != null;
            if (muzzle.gameObject.activeSelf != show) muzzle.gameObject.SetActive(show);
            if (!show) return;
            muzzle.transform.position = shoot.position;
            float target = 0.42f + 0.04f * Mathf.Sin(Cine.Now * 5f);
            // Frame-rate independent easing: at 60 fps it closes about 15% of the gap each frame.
            float sx = Mathf.Lerp(muzzle.transform.localScale.x, target, 1f - Mathf.Exp(-10f * Time.deltaTime));
            muzzle.transform.localScale = new Vector3(sx, sx, 1f);
            // Roughly an 8% chance per frame of a stray spark.
            if (UnityEngine.Random.value < 0.08f)
                Fx.Spark((Vector2)shoot.position + UnityEngine.Random.insideUnitCircle * 0.12f, UnityEngine.Random.insideUnitCircle * 0.6f, 0.06f, SoColors.A(SoColors.Plankton, 0.8f), 0.35f, 18);
        }

        private void OnDisable()
        {
            if (muzzle != null) muzzle.gameObject.SetActive(false);
        }

        [UnboundRPC]
        public static void SoPlanktonRpc(int playerID, float heal)
        {
            var target = Players.ById(playerID);
            if (target == null) return;
            SoNet.HealLocal(target, heal);
            SoFx.Plankton(target.transform.position, 18);
            // If the seal animation doesn't start, the spirit flashes instead.
            if (!StandSpirit.Play(target, "seal", 0.7f)) { var sp2 = StandSpirit.Of(target); if (sp2 != null) sp2.Flash(0.8f); }
            Sfx.Play("so_plankton", 0.85f, 1f);
        }

        [UnboundRPC]
        public static void SoRefillRpc(int playerID, float heal)
        {
            var target = Players.ById(playerID);
            // Dead or unknown players are skipped, so they get neither a refill nor a heal.
            if (target == null || target.data == null || target.data.dead) return;
            try
            {
                Gun gun = target.data.weaponHandler != null ? target.data.weaponHandler.gun : null;
                GunAmmo ammo = gun != null ? gun.GetComponentInChildren<GunAmmo>() : null;
                // Any exception here is logged, and the heal below still runs.
                if (ammo != null) ammo.ReloadAmmo(true);
            }
            catch (Exception e) { SoLog.Warn("Plankton refill", e); }
            SoNet.HealLocal(target, heal);
            SoFx.Plankton(target.transform.position, 10);
            StandSpirit.Play(target, "drink", 0.6f);
            Sfx.Play("so_refill", 0.8f, UnityEngine.Random.Range(0.95f, 1.05f));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (gunBinding != null) gunBinding.Release();
            if (muzzle != null) UnityEngine.Object.Destroy(muzzle.gameObject);
            // Exceptions from releasing the HUD claim are swallowed so the rest of destruction
            // isn't interrupted.
            try { WeaponKit.Release(player, "Foo Fighters"); } catch { }
        }
    }

    /// <summary>One plankton bullet's trailer: a stream of little green pellets dropping behind it.</summary>
    public class SoPlanktonTrail : MonoBehaviour
    {
        private float next;
        private void Update()
        {
            // Drops one pellet every 0.045 s of `Cine.Now` for as long as the bullet exists.
            if (Cine.Now < next) return;
            next = Cine.Now + 0.045f;
            Fx.Spark((Vector2)transform.position + UnityEngine.Random.insideUnitCircle * 0.15f,
                UnityEngine.Random.insideUnitCircle * 1.2f, UnityEngine.Random.Range(0.08f, 0.15f),
                SoColors.A(SoColors.Plankton, 0.85f), 0.35f, 15);
        }
    }
}
