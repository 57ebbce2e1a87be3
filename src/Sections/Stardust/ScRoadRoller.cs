using System.Collections.Generic;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.Stardust
{
    /// <summary>
    /// Road Roller: air jumping drops a roller onto the nearest enemy in range, or ahead
    /// along the aim when nobody is close, on a cooldown.
    /// </summary>
    public class ScRoadRoller : ScAirJumpTechnique
    {
        /// <summary>
        /// Cine.Now time at which the next air jump may drop a roller; zero means ready now.
        /// </summary>
        private float readyAt;

        /// <summary>Every Road Roller on this machine.</summary>
        internal static readonly List<ScRoadRoller> All = new List<ScRoadRoller>();

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
        }

        /// <summary>Clear the cooldown on every Road Roller so the next air jump drops
        /// a roller.</summary>
        internal static void RearmAll()
        {
            foreach (ScRoadRoller r in All) if (r != null) r.readyAt = 0f;
        }

        protected override void OnAirJump()
        {
            // While the time-stop merge owns the roller, the air jump drops nothing here.
            if (ScTheWorld.RollerMerged(player))
                return;
            float now = Cine.Now;
            if (now < readyAt) return;
            // The cooldown starts before the drop is sent, so it is kept between half a second and
            // seven seconds whatever the config holds.
            readyAt = now + Mathf.Clamp(ScCfg.RrCooldown.Value, 0.5f, 7f);
            Vector2 origin = transform.position;
            Player target = ScAim.Nearest(player, origin,
                Mathf.Max(3f, ScCfg.RrRange.Value), false);
            Vector2 at = target != null ? (Vector2)target.transform.position
                                        : origin + AimOwner() * 8f;
            ScRoller.Drop(player, at);
            ScLog.Once("rr_drop",
                "Road Roller dropped for the first time (target " + (target != null ? target.playerID.ToString() : "aim") + ").");
        }
    }
}
