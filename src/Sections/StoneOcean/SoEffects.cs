/*
 * Two bullet-driven Stand techniques. Each binds to its owner's gun through SoGunBinding, counts
 * shots with its own SoShotCounter, and on every Nth shot throws a disc through SoDiscs.Throw.
 * Stand Disc throws along the aim from just in front of the player, and does nothing while the
 * player also has Memory Disc. Memory Disc throws from the Stand, falls back to the player when
 * terrain is in between, and passes the nearest foe as the target. Both rebind on every 30th
 * frame, and on destroy they release the binding and call SoDiscProjectile.ClearOwner for the
 * player's ID.
 */
using System;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.StoneOcean
{
    /// <summary>
    /// Counts distinct shooting frames and reports every Nth one. Each technique owns its own
    /// instance, so their counts are independent.
    /// </summary>
    internal sealed class SoShotCounter
    {
        private int shots;
        /// <summary>
        /// Starts at -1 so the very first call, even on frame 0, is counted.
        /// </summary>
        private int frame = -1;

        // Once per real shot (a shotgun counts as one).
        internal bool Count(int every)
        {
            // Any further bullets in the same frame, such as the pellets of a shotgun, return
            // false without advancing the count.
            if (Time.frameCount == frame)
                return false;
            frame = Time.frameCount;
            // With every = 3, calls on three separate frames bring shots to 1, 2, 3, and only the
            // third returns true and resets. An every of 0 or less is treated as 1, so every shot
            // fires.
            if (++shots < Mathf.Max(1, every))
                return false;
            shots = 0;
            return true;
        }

        /// <summary>
        /// Leaves frame untouched, so another bullet in the same frame as a reset is still ignored.
        /// </summary>
        internal void Reset() { shots = 0; }
    }

    // Stand Disc: every N shots a disc flies out and back in the aim direction.
    public class SoStandDiscEffect : SoTechnique<SoStandDiscEffect>
    {
        private readonly SoShotCounter counter = new SoShotCounter();
        private SoGunBinding gunBinding;

        internal static void ResetAll() { SoRegistry<SoStandDiscEffect>.ForEach(e => e.counter.Reset()); }

        private void Start()
        {
            gunBinding = new SoGunBinding(OnBullet);
            gunBinding.Refresh(player);
        }

        private void Update()
        {
            // The null check skips the refresh if Start has not created a binding.
            if (Time.frameCount % 30 == 0 && gunBinding != null)
                gunBinding.Refresh(player);
        }

        private void OnBullet(GameObject bullet)
        {
            try
            {
                // These checks run before the counter, so shots fired while frozen, dead, or while
                // Memory Disc is held do not advance the count.
                if (!IsLocal || !Alive || Has("Memory Disc") || TimeStop.IsFrozen(player))
                    return;
                if (!counter.Count(SoCfg.SdEvery.Value))
                    return;
                Vector2 origin = transform.position;
                Vector2 aim = AimOwner();
                // The spawn point is offset by the player's radius plus 0.4 along the aim; a
                // player of radius 1 throws from 1.4 units ahead.
                Vector2 from = Technique.Ahead(origin, aim, Players.Radius(player) + 0.4f);
                SoDiscs.Throw(player, from, aim, null, false);
                SoLog.Once("standdisc", "Stand Disc flung for the first time.");
            }
            catch (Exception e)
            {
                SoLog.Warn("Stand Disc", e);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (gunBinding != null)
                gunBinding.Release();
            // Exceptions from clearing are swallowed, so teardown still completes.
            try { if (player != null) SoDiscProjectile.ClearOwner(player.playerID); } catch { }
        }
    }

    // Memory Disc: every N shots the Stand hurls a disc that homes on the nearest foe.
    public class SoMemoryDiscEffect : SoTechnique<SoMemoryDiscEffect>
    {
        private readonly SoShotCounter counter = new SoShotCounter();
        private SoGunBinding gunBinding;

        internal static void ResetAll() { SoRegistry<SoMemoryDiscEffect>.ForEach(e => e.counter.Reset()); }

        private void Start()
        {
            gunBinding = new SoGunBinding(OnBullet);
            gunBinding.Refresh(player);
        }

        private void Update()
        {
            if (Time.frameCount % 30 == 0 && gunBinding != null)
                gunBinding.Refresh(player);
        }

        private void OnBullet(GameObject bullet)
        {
            try
            {
                if (!IsLocal || !Alive || TimeStop.IsFrozen(player))
                    return;
                if (!counter.Count(SoCfg.MdEvery.Value))
                    return;
                Vector2 origin = transform.position;
                Vector2 from = StandSpirit.PositionOf(player);

                // Don't spawn the disc through terrain: a Stand behind a wall throws from the player instead.
                Vector2 toDisc = from - origin;
                // A Stand closer than 0.1 units (squared 0.01) skips the cast, which also avoids
                // normalizing a near-zero vector.
                if (toDisc.sqrMagnitude > 0.01f &&
                    Technique.CastTerrainHit(origin, toDisc.normalized, toDisc.magnitude, out _, out _)) {
                    from = origin;
                }

                // With MdRange set to 1, the seek range is still 3. The target may be null, and
                // the disc is still thrown.
                Player target = SoNet.Nearest(player, from, Mathf.Max(3f, SoCfg.MdRange.Value), false);
                SoDiscs.Throw(player, from, AimOwner(), target, true);
                SoLog.Once("memorydisc", "Memory Disc hurled (target "
                    + (target != null ? target.playerID.ToString() : "none") + ").");
            }
            catch (Exception e)
            {
                SoLog.Warn("Memory Disc", e);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (gunBinding != null)
                gunBinding.Release();
            try { if (player != null) SoDiscProjectile.ClearOwner(player.playerID); } catch { }
        }
    }
}
