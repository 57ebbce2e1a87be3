using System;
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Sections.SteelBallRun;
using StandverseCards.Util;
using UnboundLib;
using UnityEngine;

namespace StandverseCards.Sections.OverHeaven
{
    /* D4C - Love Train. A brief, long-cooldown shield that cancels enemy hits. A
       cancelled hit is steered back at the player who swung it - the cancel is not
       an immunity. The Saint's Corpse sends part of every hit back at its dealer. */
    public class OhLoveTrainEffect : BlockTechnique, IOhReset
    {
        /// <summary>
        /// The gate starts when a point resolves, except at battle start; for six seconds after
        /// that no train can begin.
        /// </summary>
        private const float PointEndGateSeconds = 6.0f;

        private float readyAt;
        /// <summary>
        /// Starts at -10 so the 0.15 s grace in TakesBlock is closed before any train has begun.
        /// </summary>
        private float begunAt = -10f;
        private float lastBeam;
        private float lastPassiveBeam;

        private static readonly Dictionary<int, float> ActiveUntil = new Dictionary<int, float>();
        // Point-end gate: no Love Train starts for a while after a point resolves.
        private static float noTrainUntil = -1f;
        private static bool PointOver => Cine.Now < noTrainUntil;
        /// <summary>
        /// Past the cooldown, or within 0.15 s of a start, so the block that began a train still
        /// counts as one.
        /// </summary>
        internal bool TakesBlock => Alive && (Cine.Now >= readyAt || Cine.Now - begunAt < 0.15f);

        internal static bool IsActive(Player p)
        {
            float until;
            // The Count check skips the lookup when no shield is running anywhere.
            return p != null && ActiveUntil.Count > 0 && ActiveUntil.TryGetValue(p.playerID, out until) && Cine.Now < until;
        }

        internal static void EndAll(bool battleStart)
        {
            ActiveUntil.Clear();
            // At battle start the gate is lifted at once; a point end blocks new trains until six
            // seconds from now.
            noTrainUntil = battleStart ? -1f : Cine.Now + PointEndGateSeconds;
        }

        protected override void Awake()
        {
            base.Awake();
            OhReset.All.Add(this);
            OhGuard.Guards++;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            OhReset.All.Remove(this);
            OhGuard.Guards--;
            // The entry is keyed by player ID and outlives this component, so a stale ID would
            // otherwise read as shielded.
            if (player != null) ActiveUntil.Remove(player.playerID);
        }

        private void OnDisable() { if (player != null) ActiveUntil.Remove(player.playerID); }

        public void ResetPoint(bool battleStart)
        {
            if (player != null) ActiveUntil.Remove(player.playerID);
            // Only a new battle clears the cooldown; between points it keeps running.
            if (battleStart) readyAt = 0f;
        }

        // A time stop pauses the shield's timer: its end is pushed back by the frozen time.
        private void Update()
        {
            float until;
            if (player == null || ActiveUntil.Count == 0 || !ActiveUntil.TryGetValue(player.playerID, out until)) return;
            if (Cine.Now >= until || !TimeStop.IsFrozen(player)) return;
            // The frozen span is added to the end each frame, so time spent frozen does not count
            // against the shield.
            until += TimeStop.Shift(Time.deltaTime);
            ActiveUntil[player.playerID] = until;
            // The aura is re-shown with the lengthened remainder so it matches the moved end.
            OhAura.Show(player, OhAura.Style.Train, until - Cine.Now, OhColors.Light);
            OhLog.Once("lt_pause", "D4C Love Train's timer paused in a time stop.");
        }

        protected override void OnBlock()
        {
            // Only the owner's client starts a train; everyone else gets it through the RPC below.
            if (!IsLocal || !Alive || PointOver || Cine.Now < readyAt || TimeStop.IsFrozen(player)) return;
            // Worked case: a setting of 5 is clamped to 3, plus the SbHoly bonus for this player.
            float seconds = Mathf.Clamp(OhCfg.LtSeconds.Value, 0.5f, 3f) + SbHoly.F(player);
            // The cooldown is never shorter than the shield plus half a second, so a new train
            // cannot start while the last one still runs.
            readyAt = Cine.Now + Mathf.Max(seconds + 0.5f, OhCfg.LtCooldown.Value);
            begunAt = Cine.Now;

            // Applied locally first, because RPC_Others does not reach the sender.
            OhLtBegin(player.playerID, seconds);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(OhLoveTrainEffect), nameof(OhLtBegin), player.playerID, seconds);
            if (OhShots.StandKind >= 0) StandGun.Window(player, OhShots.StandKind, seconds);
            OhLog.Once("lt_begin", $"D4C Love Train began ({seconds:0.0}s).");
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void OhLtBegin(int playerID, float seconds)
        {
            Player p = Players.ById(playerID);
            // Each client re-checks death and the point gate, so a start that arrives after a
            // point ends is dropped.
            if (p == null || p.data == null || p.data.dead || PointOver) return;
            ActiveUntil[playerID] = Cine.Now + seconds;
            OhAura.Show(p, OhAura.Style.Train, seconds, OhColors.Light);
            Sfx.Play("oh_train", 1f, 1f, 0f);
            // The Stand plays the Love Train pose, else the time-stop pose, else it just flashes.
            if (!StandSpirit.Play(p, "love_train", 0.9f, default(Vector2), null) && !StandSpirit.Play(p, "timestop", 0.9f, default(Vector2), null))
            {
                StandSpirit spirit = StandSpirit.Of(p);
                if (spirit != null) spirit.Flash(1.6f);
            }
            if (BodyVisibility.Visible(p))
            {
                Vector2 at = p.transform.position;
                Fx.Flash(at, 6f, OhColors.A(OhColors.Light, 0.7f));
                Fx.Ring(at, 0.5f, 10f, OhColors.A(OhColors.Light, 0.8f));
            }
        }

        internal void Redirect(Player dealer, float amount, Vector2 at)
        {
            Fx.Star(at, 1.3f, OhColors.A(OhColors.Light, 0.95f));
            OhLog.Once("lt_absorb", "D4C Love Train cancelled a hit.");
            // The flash shows on every client; damage is dealt only by the owner's live client, so
            // a hit is returned once.
            if (!IsLocal || !Alive) return;

            // A cancelled hit is NOT finished: it is turned around at whoever swung it. If the
            // swinger can no longer be hit, the nearest opponent takes it instead.
            Player target = OhNet.Hittable(player, dealer) ? dealer
                               : OhNet.Nearest(player, transform.position, 500f);
            if (target == null) return;
            // Scaled by LtRedirect, then capped: a 40 hit at 0.5 with cap 15 returns 15.
            float damage = Mathf.Min(amount * Mathf.Max(0f, OhCfg.LtRedirect.Value),
                                     Mathf.Max(0f, OhCfg.LtRedirectCap.Value));
            if (damage <= 0f) return;
            OhNet.Unblockable(player, target, damage, OhNet.DirTo(transform.position, target.transform.position), true);

            // The visible beam is sent over the network, so everyone sees it, but the rate is
            // capped to stop a hit storm from spamming it.
            if (Cine.Now - lastBeam > 0.08f)
            {
                lastBeam = Cine.Now;
                OhLtRedirect(player.playerID, target.playerID);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(OhLoveTrainEffect), nameof(OhLtRedirect), player.playerID, target.playerID);
            }
            OhLog.Once("lt_redirect", $"D4C Love Train redirected {damage:0} damage as misfortune.");
        }

        // The Saint's Corpse: a slice of every hit the owner would have taken is sent back.
        internal void Passive(Player dealer, float amount, Vector2 at)
        {
            OhLog.Once("lt_passive", "The Saint's Corpse redirected part of a hit.");
            // Unlike Redirect, there is no nearest-opponent fallback: a dealer who cannot be hit
            // gets nothing back.
            if (!IsLocal || !Alive || !OhNet.Hittable(player, dealer)) return;
            // Only the cap limits the share; a part under 0.5 is dropped as too small to send.
            float part = Mathf.Min(amount, Mathf.Max(0f, OhCfg.LtRedirectCap.Value));
            if (part < 0.5f) return;
            OhNet.Unblockable(player, dealer, part, OhNet.DirTo(transform.position, dealer.transform.position), true);

            // One beam per burst - otherwise a multi-hit would spam the line.
            if (Cine.Now - lastPassiveBeam < 0.25f) return;
            lastPassiveBeam = Cine.Now;
            OhLtCorpse(player.playerID, dealer.playerID);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(OhLoveTrainEffect), nameof(OhLtCorpse), player.playerID, dealer.playerID);
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void OhLtCorpse(int playerID, int targetID)
        {
            Player p = Players.ById(playerID), target = Players.ById(targetID);
            if (p == null || target == null || !BodyVisibility.Visible(p)) return;
            Vector2 from = p.transform.position, to = target.transform.position;
            Fx.Beam(from, to, 0.06f, OhColors.A(OhColors.Light, 0.5f), 0.22f);
            Fx.Flash(to, 1.2f, OhColors.A(OhColors.Light, 0.5f), 0.15f);
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void OhLtRedirect(int playerID, int targetID)
        {
            Player p = Players.ById(playerID), target = Players.ById(targetID);
            if (p == null || target == null) return;
            // The beam and the star start on the owner's Stand spirit, not its body.
            Vector2 from = StandSpirit.PositionOf(p);
            Vector2 to = target.transform.position;
            Fx.Beam(from, to, 0.35f, OhColors.A(OhColors.Light, 0.75f), 0.3f);
            Fx.Beam(from, to, 0.12f, OhColors.A(Color.white, 0.95f), 0.25f);
            Fx.Flash(to, 2.6f, OhColors.A(OhColors.Light, 0.85f), 0.2f);
            Fx.Sparks(to, Vector2.down, 140f, 8, 4f, 10f, OhColors.A(OhColors.Light, 0.9f), 0.3f);
            Sfx.Play("oh_redirect", 0.8f, UnityEngine.Random.Range(0.95f, 1.08f));
        }
    }

    /* Tusk Act 4 - the rider's movement step, plus the pull of a rotation drag. */
    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class OhTuskMovePatch
    {
        private static void Prefix(PlayerVelocity __instance, CharacterData ___data, ref Vector2 ___velocity, out Vector2 __state)
        {
            __state = Vector2.zero;
            // Cheap exit on every physics step when no rider or drag exists.
            if (OhTuskEffect.Riders.Count == 0 && OhRotations.Count == 0) return;
            try
            {
                // Only the local player's own body is moved; the others come in over the network.
                if (___data == null || ___data.dead || ___data.player == null || !Players.IsLocal(___data)) return;
                if (TimeStop.IsFrozenLocal(___data)) return;

                if (OhTuskEffect.Riders.Count > 0 && OhTuskEffect.Riders.TryGetValue(__instance, out OhTuskEffect tusk) && tusk != null)
                {
                    tusk.SeeVelocity(___velocity);
                    tusk.RideTick(ref ___velocity);
                }

                /* Rotation: a dragged body is pulled toward its drag point. The pull is added
                   for this step only and taken back off in the Postfix. */
                if (OhRotations.Count > 0 && OhRotations.DragOf(___data.player, out Vector2 pull))
                {
                    Vector2 toward = pull - (Vector2)___data.player.transform.position;
                    // Within 0.4 units of the drag point no pull is applied, so the body does not
                    // jitter on top of it.
                    if (toward.sqrMagnitude >= 0.16f)
                    {
                        // The pull is kept in __state so the Postfix can take exactly this amount
                        // back off.
                        __state = toward.normalized * Mathf.Clamp(OhCfg.TkDrag.Value, 0f, 10f);
                        ___velocity += __state;
                    }
                }
            }
            catch (Exception ex) { OhLog.Warn("tusk_move", "Tusk Act 4 movement: " + ex); }
        }

        private static void Postfix(ref Vector2 ___velocity, Vector2 __state)
        {
            // Taking the pull back off keeps it from building up in the stored velocity over
            // frames.
            if (__state != Vector2.zero) ___velocity -= __state;
        }
    }
}
