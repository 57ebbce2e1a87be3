using System.Collections;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnityEngine;

namespace StandverseCards.Sections.Diamond
{
    /// <summary>
    /// Harvest — carry, then swarm.
    ///
    /// A block carries the owner: a wall ride when a surface is within
    /// reach, otherwise a ride over open ground, each on its own cooldown.
    ///
    /// Starting a reload sends a wasp swarm at the nearest foe in range: the
    /// wasps sting him over a few seconds for damage and can leave him drunk.
    /// </summary>
    public class DiHarvestEffect : BlockTechnique
    {
        /// <summary>
        /// Next time a reload may send a swarm.
        /// </summary>
        private float readyAt;
        /// <summary>
        /// Next time a block may start a carry. This is separate from the swarm cooldown.
        /// </summary>
        private float carryReady;
        /// <summary>
        /// Reload state from the last frame, used to spot the frame a reload begins.
        /// </summary>
        private bool wasReloading;

        internal static void RearmAll()
        {
            foreach (var c in Object.FindObjectsOfType<DiHarvestEffect>())
            {
                c.readyAt = 0f;
                c.carryReady = 0f;
                // Also ends any stings still running, so no damage from before the reset lands
                // after it.
                c.StopAllCoroutines();
            }
        }

        // -- carry: the block carries a haul ----------------------------------

        protected override void OnBlock()
        {
            // Only the owner's own client decides. Other clients just get the flourish through
            // DiHvCarry.
            if (!IsLocal || !Alive || Cine.Now < carryReady) return;
            if (StandRules.Evolved(player, "Harvest")) return;
            if (TimeStop.IsFrozen(player) || data.isStunned) return;
            float secs = Mathf.Clamp(DiCfg.HvCarrySeconds.Value, 0.3f, 4f);
            var pr = Players.Radius(player);
            // a surface within reach means a wall ride instead of the
            // open-ground ride
            bool wall = StandMove.FindSurface(transform.position, pr + 0.7f, false, out _, out _);
            // A wall ride runs at 65% of the set speed and is kept within 4–20. Open ground is
            // kept within 6–30.
            float speed = Mathf.Clamp(DiCfg.HvCarrySpeed.Value * (wall ? 0.65f : 1f),
                wall ? 4f : 6f, wall ? 20f : 30f);
            bool held = wall
                ? StandMove.WallRide(player, secs, new WallRideSpec
                  {
                      Speed = speed,
                      Clip = "wallride"
                  })
                : StandMove.Ride(player, secs, new RideSpec
                  {
                      Speed = speed,
                      Height = 0.85f,
                      Clip = "ride"
                  });
            // When the ride does not take hold, no cooldown is spent and nothing is shown.
            if (!held) return;
            carryReady = Cine.Now + Mathf.Max(0.5f, DiCfg.HvCarryCooldown.Value);
            DiHvCarry(player.playerID, wall);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiHarvestEffect), nameof(DiHvCarry), player.playerID, wall);
            DiLog.Once(wall ? "harvest_climb" : "harvest_carry", wall ? "Harvest: first wall climb." : "Harvest: first carry.");
        }

        // -- swarm: reload into sting -----------------------------------------

        private void Update()
        {
            if (!IsLocal) return;
            var gun = Gun;
            bool reloading = gun != null && gun.isReloading;
            bool startedReload = reloading && !wasReloading;
            // This must update before the early returns below. Otherwise a reload that starts
            // during a cooldown would be seen as starting later.
            wasReloading = reloading;
            if (!startedReload || !Alive || Cine.Now < readyAt) return;
            if (StandRules.Evolved(player, "Harvest") || !DiAim.CanAct(player)) return;

            var origin = StandSpirit.PositionOf(player);
            var foe = DiAim.Nearest(player, origin, Mathf.Max(2f, DiCfg.HvRange.Value), false);
            // With no foe in range the cooldown is not spent, but this reload is used up. Only the
            // next reload can send a swarm.
            if (foe == null) return;
            readyAt = Cine.Now + Mathf.Max(0.5f, DiCfg.HvCooldown.Value);
            float seconds = Mathf.Clamp(DiCfg.HvSeconds.Value, 0.3f, 4f);
            float drunk = Mathf.Clamp(DiCfg.HvDrunkSeconds.Value, 0f, 4f);
            DiHvSwarm(player.playerID, foe.playerID, origin.x, origin.y, seconds, drunk);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiHarvestEffect), nameof(DiHvSwarm),
                    player.playerID, foe.playerID, origin.x, origin.y, seconds, drunk);
            // Damage is dealt only by the owner's coroutine. Remote clients get the visuals and
            // the drunk status alone.
            StartCoroutine(Stings(foe, seconds));
            DiLog.Once("harvest", $"Harvest: first swarm sent at player {foe.playerID}.");
        }

        private IEnumerator Stings(Player foe, float secs)
        {
            int n = Mathf.Clamp(DiCfg.HvStings.Value, 1, 30);
            // let the wasps arrive before the first sting lands
            yield return new WaitForSeconds(0.3f);
            // Stings spread evenly over the window, e.g. 2s with 8 stings means one every 0.25s.
            // The first sting lands at 0.3s.
            float wait = secs / n;
            for (int i = 0; i < n; i++)
            {
                if (!Alive || !DiAim.IsEnemy(player, foe)) yield break;                     // the owner fell: the wasps scatter
                // Measured from the owner's body, not the swarm origin. The range is widened to
                // 1.6× the targeting range, so a short step back does not end it.
                if (Vector2.Distance(foe.transform.position, transform.position) >
                    Mathf.Max(2f, DiCfg.HvRange.Value) * 1.6f) yield break;                 // the foe walked out of range
                if (!TimeStop.IsFrozen(player))     // no stings while time is stopped
                    DiNet.Damage(player, foe, Vector2.up, Mathf.Max(0f, DiCfg.HvStingDamage.Value) * DiAim.Scale(player));
                yield return new WaitForSeconds(wait);
            }
        }

        // -- synchronized bodies ----------------------------------------------

        [UnboundLib.Networking.UnboundRPC]
        public static void DiHvSwarm(int ownerID, int targetID, float ox, float oy, float seconds, float drunk)
        {
            var foe = Players.ById(targetID);
            if (foe == null || foe.data == null || foe.data.dead) return;
            var owner = Players.ById(ownerID);
            // the stand plays its "sting" pose toward the foe; without the
            // pose it just flashes
            if (owner != null && !StandSpirit.Play(owner, "sting", seconds + 0.3f, foe.transform.position - owner.transform.position, foe))
            {
                var os = StandSpirit.Of(owner);
                if (os != null) os.Flash(0.7f);
            }
            var go = new GameObject("SV_DiSwarm");
            var fx = go.AddComponent<DiSwarmFx>();
            // The visible speck count is clamped to 4–16 and does not follow the sting count
            // exactly.
            fx.Init(foe, new Vector2(ox, oy), seconds + 0.3f, Mathf.Clamp(DiCfg.HvStings.Value, 4, 16));
            if (drunk > 0f)
                DiStatus.Apply(foe, DiStatus.Kind.Drunk, ownerID, drunk + 0.3f,
                    Mathf.Clamp(DiCfg.HvDrunkSway.Value, 0f, 200f));
            Sfx.Play("di_swarm", 0.8f);
        }

        // -- carry flourish: sand sparks drawn in to the owner's feet ---------

        [UnboundLib.Networking.UnboundRPC]
        public static void DiHvCarry(int ownerID, bool wall)
        {
            var owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead || !BodyVisibility.Visible(owner)) return;
            var at = (Vector2)owner.transform.position;
            float r = Players.Radius(owner);
            for (int i = 0; i < 10; i++)
            {
                // Ten sparks start 2.2 units away and are pulled toward the owner's feet, which
                // sit one radius below the centre.
                var from = at + Random.insideUnitCircle.normalized * 2.2f;
                Fx.Spark(from, (at - Vector2.up * r - from) * 4f, 0.12f, DiColors.A(DiColors.Amber, 0.9f),
                    0.25f, 18);
            }
            Sfx.Play("di_swarm", 0.6f, 1.2f);
        }
    }
}
