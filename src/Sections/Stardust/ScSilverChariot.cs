/*
 * Silver Chariot, with two actions on the owner's client. A block opens a parry guard through
 * ScGuard, on a cooldown of its own. An air jump starts a StandRush of rapier hits and a dash in
 * the input or aim direction, then broadcasts ScChariotRpc so every client shows ScThrustFx
 * streaks. Both cooldowns shrink while the player is unarmored. RearmAll zeroes both cooldowns on
 * every instance in All.
 */
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.Stardust
{
    public class ScSilverChariot : ScAirJumpTechnique
    {
        /// <summary>
        /// a player holding the card with this name gets no lunge from the air jump.
        /// </summary>
        private const string KyberRapier = "Kyber Rapier";

        internal static readonly System.Collections.Generic.List<ScSilverChariot> All
            = new System.Collections.Generic.List<ScSilverChariot>();

        private float readyAt;
        private float parryReadyAt;
        /// <summary>
        /// starts at -10 so the first block is never caught by the 0.1 s guard.
        /// </summary>
        private float lastBlock = -10f; // block event self-guard

        protected override void Awake() { base.Awake(); All.Add(this); }

        // a block opens a short parry window around the player, on its own cooldown
        private Block boundBlock;

        protected override void Start()
        {
            base.Start();
            // the Block is kept so OnDestroy unsubscribes from the same object it subscribed to.
            boundBlock = data != null ? data.block : null;
            if (boundBlock != null) boundBlock.BlockAction += OnBlockAction;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (boundBlock != null) boundBlock.BlockAction -= OnBlockAction;
            boundBlock = null;
            All.Remove(this);
            // stops any dash still running and clears this player's guards, so neither outlives
            // the card.
            if (player != null) { ScMove.EndDash(player); ScGuard.ClearPlayer(player); }
        }

        private void OnDisable() { if (player != null) ScMove.EndDash(player); }

        internal static void RearmAll() { foreach (var s in All) if (s != null) { s.readyAt = 0f; s.parryReadyAt = 0f; } }

        private void OnBlockAction(BlockTrigger.BlockTriggerType trigger)
        {
            try
            {
                // a single block can raise the event more than once, so calls within 0.1 s of the
                // last one are dropped. The time is stamped before the owner check, so non-owner
                // copies are throttled too.
                if (Cine.Now - lastBlock < 0.1f) return;
                lastBlock = Cine.Now;
                if (!IsLocal || !Alive) return;
                if (TimeStop.IsFrozen(player) || Cine.Now < parryReadyAt) return;
                float cd = Mathf.Clamp(ScCfg.ScParryCooldown.Value, 0.5f, 7f);
                // the unarmored factor scales the cooldown down, e.g. 3 s with a factor of 0.5
                // gives 1.5 s.
                if (ScBuffs.Unarmored(player)) cd *= Mathf.Clamp(ScCfg.AoChariotCooldown.Value, 0.1f, 1f);
                parryReadyAt = Cine.Now + cd;
                float window = Mathf.Clamp(ScCfg.ScParrySeconds.Value, 0.2f, 4f);
                // both points are zero, so the parry is shaped only by the clamped radius and the
                // window length.
                ScGuard.Begin(player, ScGuard.Parry, Vector2.zero, Vector2.zero,
                    Mathf.Clamp(ScCfg.ScParryRadius.Value, 0.5f, 5f), 0f, window);
                ScLog.Once("sc_parry", $"Silver Chariot parried for the first time ({window:0.0}s).");
            }
            catch (System.Exception e) { ScLog.Warn("sc_parry", "Silver Chariot parry: " + e.Message); }
        }

        protected override void OnAirJump()
        {
            // each check returns before any cooldown is spent.
            if (CardGate.Has(player, KyberRapier)) return;
            if (Cine.Now < readyAt) return;
            if (ScMove.IsDashing(player)) return;
            float cd = Mathf.Clamp(ScCfg.ScCooldown.Value, 0.5f, 7f);
            if (ScBuffs.Unarmored(player)) cd *= Mathf.Clamp(ScCfg.AoChariotCooldown.Value, 0.1f, 1f);

            Vector2 dir = data.input.direction;
            // input shorter than 0.3 (0.09 squared) falls back to the aim direction.
            if (dir.sqrMagnitude < 0.09f) dir = AimOwner();
            dir.Normalize();

            float speed = Mathf.Max(5f, ScCfg.ScDashSpeed.Value);
            float dist = Mathf.Max(0.5f, ScCfg.ScDashDistance.Value);
            // the thrusts outlast the dash a little. Example: distance 6 at speed 20 gives 6 / 20
            // * 1.2 + 0.15 = 0.51 s, held to 0.2 to 1.5 s.
            float seconds = Mathf.Clamp(dist / speed * 1.2f + 0.15f, 0.2f, 1.5f);

            var spec = new RushSpec
            {
                Hits = Mathf.Clamp(ScCfg.ScHits.Value, 1, 40),
                Seconds = seconds,
                Damage = Mathf.Max(0f, ScCfg.ScDamage.Value),
                Length = 3.4f, Width = 1.4f, Knock = 1f,
                FinalKnock = Mathf.Max(0f, ScCfg.ScFinalKnock.Value),
                HitSound = "sc_rapier",
                FollowAim = false,
            };
            // if the rush does not start, no cooldown is set and no dash begins.
            if (!StandRush.Start(player, dir, spec)) return;

            readyAt = Cine.Now + cd;
            ScMove.StartDash(player, dir, speed, dist);
            // the local call comes first, since RPC_Others skips the sender. Only direction and
            // duration are sent; every client builds the visuals from them.
            ScChariotRpc(player.playerID, dir.x, dir.y, seconds);
            if (Players.Networked)
                UnboundLib.NetworkingManager.RPC_Others(typeof(ScSilverChariot), nameof(ScChariotRpc),
                    player.playerID, dir.x, dir.y, seconds);
            ScLog.Once("sc_lunge", $"Silver Chariot lunged for the first time ({spec.Hits} thrusts).");
        }

        // ------------------------------------------------------------ broadcast FX

        [UnboundLib.Networking.UnboundRPC]
        public static void ScChariotRpc(int playerID, float dx, float dy, float seconds)
        {
            var p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;
            // an existing component is reused, so a new lunge restarts the streaks instead of
            // stacking a second emitter.
            var fx = p.GetComponent<ScThrustFx>() ?? p.gameObject.AddComponent<ScThrustFx>();
            fx.Begin(new Vector2(dx, dy), seconds);
            Sfx.Play("sc_rapier", 0.9f, 1.1f, 0f);
        }
    }

    // rapier streaks along the Chariot's lunge for a moment after its dash jump
    public class ScThrustFx : MonoBehaviour
    {
        private Player player;
        private Vector2 dir;
        private float until;
        private float next;

        internal void Begin(Vector2 d, float seconds)
        {
            player = GetComponent<Player>();
            // a near-zero direction falls back to pointing right.
            dir = d.sqrMagnitude > 0.0001f ? d.normalized : Vector2.right;
            until = Cine.Now + Mathf.Clamp(seconds, 0.1f, 2f);
        }

        private void Update()
        {
            if (player == null || Cine.Now >= until) { Destroy(this); return; }
            if (Cine.Now < next || !BodyVisibility.Visible(player) || TimeStop.IsFrozen(player)) return;
            // a streak about every 0.035 s. It starts half a unit ahead, up to 0.7 units to either
            // side along the perpendicular, and is 2.4 to 3.4 units long.
            next = Cine.Now + 0.035f;
            Vector2 side = new Vector2(-dir.y, dir.x);
            Vector2 anchor = (Vector2)player.transform.position + dir * 0.5f + side * Random.Range(-0.7f, 0.7f);
            Vector2 end = anchor + dir * Random.Range(2.4f, 3.4f);
            Fx.Beam(anchor, end, 0.09f, ScColors.A(ScColors.Silver, 0.95f), 0.08f);
            if (Random.value < 0.4f) Fx.Star(end, 0.6f, ScColors.A(Color.white, 0.9f), 0.12f);
        }

        /// <summary>
        /// disabling removes the component outright rather than pausing it.
        /// </summary>
        private void OnDisable() { Destroy(this); }
    }
}
