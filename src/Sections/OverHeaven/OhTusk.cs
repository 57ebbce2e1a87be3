using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Sections.SteelBallRun;
using StandverseCards.Util;

namespace StandverseCards.Sections.OverHeaven
{
    // Infinite Rotation (Act 4): an unblockable spinning trap. Each landed
    // hit starts or stacks an entry in the shared OhRotations ledger.

    /// <summary>
    /// Infinite Rotation. Each hit that lands deals its damage unblockably,
    /// then starts or stacks a rotation entry on the target.
    /// </summary>
    internal static class OhTusk
    {
        /// <summary>
        /// Authority: start/stack the entry on the target on every client.
        /// </summary>
        internal static void StartRotation(Player owner, Player target, Vector2 point)
        {
            if (owner == null || !OhNet.Hittable(owner, target)) return;
            OhTuskEffect eff = owner.GetComponent<OhTuskEffect>();
            if (eff == null) return;

            // The next stack count is computed here and broadcast, so every client stores the same
            // number, capped at MaxStacks.
            int stacks = Mathf.Min(OhRotations.MaxStacks,
                                   OhRotations.StacksOn(owner.playerID, target.playerID) + 1);
            // The anchor is the target's position at the hit, not the hit point. The hit point is
            // used only for effects.
            Vector2 at = target.transform.position;
            // The local call runs first, then RPC_Others, so the author is never skipped and never
            // applied twice.
            OhTkSpin(owner.playerID, target.playerID, at.x, at.y, stacks, point.x, point.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(OhTusk), nameof(OhTkSpin),
                    owner.playerID, target.playerID, at.x, at.y, stacks, point.x, point.y);
            OhLog.Once("tusk_spin",
                string.Format("Tusk Act 4's Infinite Rotation caught player {0} ({1} stack(s)).",
                              target.playerID, stacks));
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void OhTkSpin(int ownerID, int targetID, float ax, float ay,
                                    int stacks, float hx, float hy)
        {
            Player owner = Players.ById(ownerID);
            Player t = Players.ById(targetID);
            if (owner == null || t == null || t.data == null || t.data.dead) return;
            OhRotations.Set(ownerID, targetID, new Vector2(ax, ay), stacks);
            StandFx.SpinLock(t, 1f, OhColors.Gold, 2.5f);
            Vector2 z = new Vector2(hx, hy);
            Sprite core = Fx.Sprite("oh_infinite", 0.5f, 0.5f);
            if (core != null)
            {
                Fx.Spinner(core, z, 4.6f, OhColors.A(Color.white, 0.9f), 0.55f, -1100f, 19);
                Fx.Spinner(core, z, 2.6f, OhColors.A(Color.white, 0.8f), 0.45f, 800f, 20);
            }
            Fx.Ring(z, 0.2f, 3.6f, OhColors.A(OhColors.Gold, 0.85f), 0.3f);
            Fx.Ring(z, 0.2f, 2.4f, OhColors.A(SbNailFx.Edge, 0.8f), 0.25f);
            Fx.Shake(Vector2.up * 1f);
            Sfx.Play("oh_nail", 0.9f, stacks > 1 ? 1.15f : 0.9f);
        }

        /// <summary>
        /// Landing rule (owner-authored): the hit's damage goes through
        /// unblockably (scaled by the block share when it pierced a block or
        /// guard), then the rotation starts or stacks, and a target in its own
        /// time stop may have that stop ended.
        /// </summary>
        internal static void Land(Player owner, Player target, float damage,
                                  Vector2 point, Vector2 vel, bool pierced)
        {
            if (owner == null || target == null) return;
            // Very small velocities fall back to the owner-to-target direction to avoid an
            // unstable normal.
            Vector2 dir = vel.sqrMagnitude > 0.01f
                ? vel.normalized
                : OhNet.DirTo(owner.transform.position, target.transform.position);
            // A pierced block or guard lets through only TkBlockShare (clamped to 0..1) of the
            // damage. An unpierced hit deals the full amount.
            float pierce = pierced
                ? Mathf.Clamp01(OhCfg.TkBlockShare.Value) : 1f;
            OhNet.Unblockable(owner, target, Mathf.Max(0f, damage) * pierce,
                              dir, false, true);
            if (pierced)
            {
                OhTuskEffect.OhTkPierce(target.playerID, point.x, point.y);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(OhTuskEffect), nameof(OhTuskEffect.OhTkPierce),
                        target.playerID, point.x, point.y);
                OhLog.Once("tusk_pierce",
                    "Tusk Act 4's Infinite Rotation went through a block or a guard.");
            }
            // Runs after the damage, so a lethal hit reaches OhTkSpin with a dead target, which
            // then records no entry.
            StartRotation(owner, target, point);
            // A whip-lash is faster than any time stop, so hitting a caster
            // mid-stop ends that stop.
            if (OhCfg.TkBreakStops.Value && TimeStop.IsStopping(target))
            {
                // Applied locally and sent to the others, so every client ends the caster's stop
                // together.
                OhTkBreakStop(target.playerID, point.x, point.y);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(OhTusk), nameof(OhTkBreakStop),
                        target.playerID, point.x, point.y);
                OhLog.Once("tusk_break_stop",
                    string.Format("Tusk Act 4's Infinite Rotation hit player {0} in their own time stop: the stop ended.",
                                  target.playerID));
            }
        }

        /// <summary>Every client: the caster's time stop ends.</summary>
        [UnboundLib.Networking.UnboundRPC]
        public static void OhTkBreakStop(int casterID, float x, float y)
        {
            TimeStop.SvTimeStopEnd(casterID);
            Vector2 z = new Vector2(x, y);
            Fx.Ring(z, 0.4f, 7f, OhColors.A(OhColors.Gold, 0.85f), 0.4f);
            Fx.Ring(z, 0.3f, 4.5f, OhColors.A(SbNailFx.Edge, 0.8f), 0.35f);
            Sprite core = Fx.Sprite("oh_infinite", 0.5f, 0.5f);
            if (core != null)
                Fx.Spinner(core, z, 6f, OhColors.A(Color.white, 0.8f), 0.5f, -1300f, 20);
            Fx.Shake(Vector2.up * 1.2f);
        }
    }
}
