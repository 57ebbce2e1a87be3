/*
 * Implements the virus techniques: a block punch that damages the nearest enemy and releases a
 * cloud at it, and a recharging capsule loaded into the next shot. The abstract base holds the
 * shared flow. Subclasses supply whether it is active, the recharge time, and whether clouds use
 * the feedback settings. Arming in Update parks the recharge clock at float.MaxValue. The capsule
 * bullet's spawn callback then restarts that clock for every virus user on the owner. A capsule
 * hit calls Burst, which marks the bullet so it bursts only once. ReleaseCloud then spawns the
 * cloud here and by RPC on the other clients.
 */
using System;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.GoldenWind
{
    /// <summary>
    /// Shared by the virus techniques: a capsule punch on block at the nearest enemy
    /// in range, and, once recharged, arming the next shot with a virus capsule.
    /// </summary>
    public abstract class GwVirusUser : GwBlockTechnique
    {
        /// <summary>
        /// The Cine.Now time from which Update may arm a capsule. It is 0 after a point reset, so
        /// arming happens at once, and float.MaxValue while a loaded capsule has not been fired.
        /// </summary>
        internal float nextReady;

        protected abstract bool Active { get; }
        internal abstract float RechargeSeconds { get; }
        internal abstract bool IsFeedback { get; }

        private bool Frozen
        {
            // True while a time stop freezes this player; arming waits until it ends.
            get { return TimeStop.IsFrozen(player); }
        }

        protected override void OnBlock()
        {
            if (!Active || !CanAct || !Ready) return;
            // Range is clamped to 1–10 whatever the config says; a setting of 15 gives 10.
            float range = Mathf.Clamp(GwCfg.PhPunchRange.Value, 1f, 10f);
            Vector2 from = (Vector2)player.transform.position;
            Player target = GwAim.Nearest(player, from, range, true, default(Vector2), -2f, false);
            // With no enemy in range, a faint ring shows the miss and no cooldown is spent.
            if (target == null)
            {
                Fx.Ring(StandSpirit.PositionOf(player), 0.3f, 1.2f, GwColors.A(GwColors.Virus, 0.5f), 0.2f);
                return;
            }
            StartCooldown(GwCfg.PhPunchCooldown.Value);
            Vector2 at = (Vector2)target.transform.position;
            // Negative config damage becomes 0 before scaling; for example 20 with a scale of 1.5
            // gives 30.
            float damage = Mathf.Max(0f, GwCfg.PhPunchDamage.Value) * GwOwn.Scale(player);
            GwNet.Hit(player, target, at - from, damage);
            // The visual strike is played locally and sent to others, while the damage itself went
            // through GwNet.Hit once from this client.
            GwPunchRpc(player.playerID, target.playerID);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GwVirusUser), "GwPunchRpc",
                    new object[] { player.playerID, target.playerID });
            // The cloud centres on the target's position as read before the hit.
            GwPurpleHaze.ReleaseCloud(player, at, IsFeedback);
            GwLog.Once("ph_punch", "Purple Haze capsule punch on player " + target.playerID
                + " (feedback " + IsFeedback + ").");
        }

        [UnboundRPC]
        public static void GwPunchRpc(int ownerID, int targetID)
        {
            Player owner = Players.ById(ownerID);
            Player target = Players.ById(targetID);
            // A dead owner shows no punch; this RPC only plays visuals and sound.
            if (owner == null || target == null || owner.data == null || owner.data.dead) return;
            try
            {
                StandSpirit spirit = StandSpirit.Of(owner);
                // The owner may have no spirit; the sparks and sound still play.
                if (spirit != null) spirit.StrikeAt(target, 0.36f);
                Vector2 at = (Vector2)target.transform.position;
                Fx.Sparks(at, (at - (Vector2)owner.transform.position).normalized, 80f, 8, 5f, 11f,
                          GwColors.A(new Color(0.85f, 1f, 0.9f), 0.85f), 0.22f, 0.07f);
                Sfx.Play("gw_capsule", 0.7f, 0.85f);
            }
            catch (Exception ex) { GwLog.Warn("Capsule punch", ex); }
        }

        private void Update()
        {
            // Only the local owner arms. A CapsuleKind below 0 means the kind was never
            // registered. Inactive, dead or frozen users, or ones still recharging, wait.
            if (!IsLocal || GwPurpleHaze.CapsuleKind < 0 || !Alive || Frozen || !Active
                || Cine.Now < nextReady) return;
            // If a capsule is already loaded, possibly by another virus user on the same player,
            // this user leaves it and its clock alone.
            if (StandGun.IsArmed(player, GwPurpleHaze.CapsuleKind)) return;
            StandGun.Arm(player, GwPurpleHaze.CapsuleKind, 1, 60f);
            // While the clock is parked at float.MaxValue, this Update never arms again until
            // OnCapsuleBullet sets a real time.
            nextReady = float.MaxValue;     // the capsule shot itself restarts the clock
            string name = GetType().Name;
            GwLog.Once("ph_arm_" + name, name + ": next shot carries a virus capsule (player "
                + player.playerID + ").");
        }

        internal override void ResetForPoint()
        {
            base.ResetForPoint();
            // Clearing the clock lets the first capsule arm right away in each new point.
            nextReady = 0f;
        }
    }

    /// <summary>
    /// Purple Haze: once recharged, the next shot carries a virus capsule. Its hit
    /// bursts into a cloud that damages and slows; the capsule punch on block does
    /// the same at the target.
    /// </summary>
    public class GwPurpleHaze : GwVirusUser
    {
        /// <summary>
        /// The index returned by StandGun.Register, or -1 until RegisterKind has run.
        /// </summary>
        internal static int CapsuleKind = -1;
        /// <summary>
        /// Counts up on this client for each cloud released; the value travels with the cloud RPC
        /// as its id.
        /// </summary>
        private static int nextCloud = 1;

        protected override bool Active
        {
            // Plain Purple Haze stops acting once the player has the evolved form.
            get { return !StandRules.Evolved(player, "Purple Haze"); }
        }

        internal override float RechargeSeconds
        {
            // The recharge never goes below half a second, even if configured lower.
            get { return Mathf.Max(0.5f, GwCfg.PhRecharge.Value); }
        }

        internal override bool IsFeedback { get { return false; } }

        internal static void RegisterKind()
        {
            // Stores the registered kind's index. Hit handling and arming compare bullets against
            // this index.
            CapsuleKind = StandGun.Register(new StandGun.Kind
            {
                Name = "Virus Capsule",
                DamageMult = 1.1f,
                Glow = GwColors.A(GwColors.Virus, 0.8f),
                GlowSize = 1f,
                OnBullet = OnCapsuleBullet,
            });
        }

        private static void OnCapsuleBullet(GameObject bullet, Player owner)
        {
            if (bullet == null) return;
            // Every instance that sees the capsule bullet adds the marker component. Only the
            // local owner's instance goes on to restart the clocks.
            bullet.AddComponent<GwCapsuleBullet>();
            if (owner == null || owner.data == null || !Players.IsLocal(owner.data)) return;
            // the recharge clock starts at the trigger pull, not at the bullet's landing
            foreach (var u in owner.GetComponents<GwVirusUser>())
                if (u != null) u.nextReady = Cine.Now + u.RechargeSeconds;
        }

        internal static void Burst(Player owner, GameObject bullet,
                                   Vector2 point, Vector2 normal)
        {
            if (bullet == null || bullet.GetComponent<GwCapsuleBurst>() != null) return;
            // The marker makes any later hit on the same bullet return above, so a capsule
            // releases at most one cloud.
            bullet.AddComponent<GwCapsuleBurst>();     // one burst per capsule, whichever copy hits first
            bool feedback = owner.GetComponent<GwPurpleHazeFeedback>() != null;
            // If the owner has the feedback technique, the feedback settings are used. If the
            // owner has neither technique, no cloud is released.
            if (!feedback && owner.GetComponent<GwPurpleHaze>() == null) return;
            // burst ON the surface: a little off the wall along the hit normal, so
            // the bubble's floor sits flat against the hit instead of buried in it
            Vector2 n = normal.sqrMagnitude > 0.01f ? normal.normalized : Vector2.up;
            ReleaseCloud(owner, point + n * 0.4f, feedback);
        }

        internal static void ReleaseCloud(Player owner, Vector2 at, bool feedback)
        {
            // Radius is clamped to 0.5–8 and duration to 0.5–4 seconds. A configured 6 seconds
            // becomes 4.
            float radius = Mathf.Clamp(
                feedback ? GwCfg.PfbRadius.Value : GwCfg.PhRadius.Value, 0.5f, 8f);
            float seconds = Mathf.Clamp(
                feedback ? GwCfg.PfbSeconds.Value : GwCfg.PhSeconds.Value, 0.5f, 4f);
            // Post-increment, so the first cloud from this client gets id 1.
            int id = nextCloud++;
            // Spawned here directly and on the other clients through the RPC, with the same
            // arguments.
            GwVirusCloudRpc(owner.playerID, id, at.x, at.y, radius, seconds, feedback);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GwPurpleHaze), "GwVirusCloudRpc",
                    new object[] { owner.playerID, id, at.x, at.y, radius, seconds, feedback });
            GwLog.Once("ph_burst", "Virus capsule burst into a cloud (player " + owner.playerID
                + ", feedback " + feedback + ", radius " + radius.ToString("0.#") + ").");
        }

        // ------------------------------------------------------------- RPCs

        [UnboundRPC]
        public static void GwVirusCloudRpc(int ownerID, int id, float x, float y,
                                           float radius, float seconds, bool feedback)
        {
            Player owner = Players.ById(ownerID);
            // Every client spawns the cloud itself. An unknown owner means no cloud on that
            // client.
            if (owner == null || owner.data == null) return;
            try { GwVirusCloud.Spawn(owner, new Vector2(x, y), radius, seconds, feedback); }
            catch (Exception ex) { GwLog.Warn("Virus cloud", ex); }
        }

        [UnboundRPC]
        public static void GwVirusHitRpc(int ownerID, int targetID, float damage, float slow)
        {
            Player target = Players.ById(targetID);
            // Dead or unknown targets are ignored, so a late tick does nothing.
            if (target == null || target.data == null || target.data.dead) return;
            try
            {
                // Damage is passed as an upward vector whose length is the amount. The owner
                // lookup may come back null if that player is gone.
                if (damage > 0f && target.data.healthHandler != null)
                    target.data.healthHandler.TakeDamage(
                        Vector2.up * damage, target.transform.position, null,
                        Players.ById(ownerID), true, true);
                if (slow > 0f && target.data.stats != null)
                    target.data.stats.RPCA_AddSlow(Mathf.Clamp(slow, 0f, 0.9f), false);
                GwAura.Show(target, "virus", GwColors.Virus, 0.7f, 2f);
                GwFx.Scatter(GwSprites.Spore, target.transform.position,
                             3, 2.5f, 0.3f, GwColors.A(GwColors.Toxic, 0.85f), 0.5f);
            }
            catch (Exception ex) { GwLog.Warn("Virus tick", ex); }
        }
    }
}
