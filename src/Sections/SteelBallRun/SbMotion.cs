/*
 * Keeps a smoothed movement speed for every player, keyed by playerID, and other code reads it
 * through SpeedOf. Tick runs once per frame: it divides the distance moved since the last frame by
 * deltaTime, limits that value and rejects spikes, then eases the stored speed toward it. Entries
 * are added the first time a player is seen and are removed only by Clear.
 */
using HarmonyLib;
using InControl;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace StandverseCards.Sections.SteelBallRun
{
    internal static class SbMotion
    {
        private sealed class Track
        {
            public Vector2 Last;
            public float Speed;
            public bool Has;
        }

        /// <summary>
        /// Static state that lasts between frames and between rounds until Clear is called.
        /// </summary>
        private static readonly Dictionary<int, Track> Tracks = new Dictionary<int, Track>();

        internal static void Tick()
        {
            var pm = PlayerManager.instance;
            var dt = Time.deltaTime;
            // Returns when deltaTime is zero or less (for example while paused), which also avoids
            // dividing by zero further down.
            if (pm == null || pm.players == null || dt <= 0f)
            {
                return;
            }

            foreach (var player in pm.players)
            {
                if (player == null)
                {
                    continue;
                }

                Track track;
                if (!Tracks.TryGetValue(player.playerID, out track))
                {
                    Tracks[player.playerID] = track = new Track();
                }

                var pos = (Vector2)player.transform.position;
                // On a player's first sighting, or while the player is dead or inactive, the
                // position is re-anchored and the speed set to 0. This keeps a respawn teleport
                // from being measured as movement.
                if (!track.Has || player.data == null || player.data.dead || !player.gameObject.activeInHierarchy)
                {
                    track.Last = pos;
                    track.Speed = 0f;
                    track.Has = true;
                    continue;
                }

                // Example: moving 0.5 units in 0.02 s gives 25 units/s. The value is capped at 80,
                // and anything above 60 is treated as a jump, so the previous speed is kept
                // instead.
                var raw = Mathf.Min(80f, (pos - track.Last).magnitude / dt);
                if (raw > 60f)
                {
                    raw = track.Speed;
                }

                // The blend factor 1-exp(-12·dt) is about 0.21 at dt 0.02, so about 21% of the gap
                // closes each frame. The rate stays about the same over time whatever the frame
                // rate.
                track.Speed = Mathf.Lerp(track.Speed, raw, 1f - Mathf.Exp(-12f * dt));
                track.Last = pos;
            }
        }

        /// <summary>
        /// Returns 0 for a null player or one that Tick has not seen yet.
        /// </summary>
        internal static float SpeedOf(Player p)
        {
            Track track;
            return p != null && Tracks.TryGetValue(p.playerID, out track) ? track.Speed : 0f;
        }

        internal static void Clear()
        {
            Tracks.Clear();
        }
    }
}
