using System.Linq;
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Cutscene;

namespace StandverseCards.Sections.StoneOcean
{
    // ==================== Dolphin Street (block) ====================

    /// <summary>
    /// Green Dolphin Street: prison bars slam down around the nearest foe in
    /// block range, trapping them in place. Stacking makes the cage last
    /// longer.
    /// </summary>
    public class SoDolphinEffect : SoBlockTechnique<SoDolphinEffect>
    {
        // Internal cage cooldown.
        internal float readyAt;

        /// <summary>Clears the cage cooldown of every copy.</summary>
        internal static void RearmAll()
        {
            // Setting readyAt to 0 puts every copy below Cine.Now, so each one can cage on its
            // very next block.
            SoRegistry<SoDolphinEffect>.ForEach(e => e.readyAt = 0f);
        }

        protected override void OnBlock()
        {
            // Only the owning, living client runs the cage; remote copies of the same card do
            // nothing.
            if (!IsLocal || !Alive) return;
            // With the Stone Ocean combo the seeking-string cage takes over, so this block does
            // nothing.
            if (Has("Stone Ocean")) return;

            // Frozen time or still cooling down: skip.
            if (TimeStop.IsFrozen(player) || Cine.Now < readyAt) return;

            // Reach is floored at 2 so a tiny or negative setting still finds adjacent foes.
            var reach = Mathf.Max(2f, SoCfg.GdRange.Value);
            var target = SoNet.Nearest(player, (Vector2)transform.position, reach, false);
            // With no foe in range the cooldown is left alone, so a missed block doesn't waste it.
            if (target == null) return;

            // The cooldown starts only once a target is found, and is floored at 0.5 s so blocks
            // can't chain cages.
            readyAt = Cine.Now + Mathf.Max(0.5f, SoCfg.GdCooldown.Value);
            // A blocking foe takes no damage but is still caged.
            if (!SoNet.Blocking(target))
            {
                SoNet.Damage(player, target, Vector2.down, Mathf.Max(0f, SoCfg.GdDamage.Value) * SoNet.Scale(player));
            }
            // The duration counts this player's copies when the block happens, so picking up a new
            // copy counts on the next cage.
            SoCage.Begin(player, target, Seconds(player), false);
            SoLog.Once("dolphin", $"Green Dolphin Street caged player {target.playerID} for the first time.");
        }

        /// <summary>
        /// Cage duration for this player's copy count — stacking deepens the cell.
        /// </summary>
        internal static float Seconds(Player p)
        {
            var copies = Copies.Capped<SoDolphinEffect>(p, SoCfg.GdMaxCopies.Value);
            // The first copy gives the base time; each further copy adds the per-copy time. Base
            // 1.5, per copy 0.5, 3 copies: 1.5 + 0.5 × 2 = 2.5 s.
            var seconds = SoCfg.GdSeconds.Value + Mathf.Max(0f, SoCfg.GdSecondsPerCopy.Value) * (copies - 1);
            // Held to 0.2–4 s so no stack can lock a foe for good.
            return Mathf.Clamp(seconds, 0.2f, 4f);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Cages this player started are freed when the effect goes away, so no foe is left
            // stuck; any error is swallowed so teardown can finish.
            try { if (player != null) SoCage.ReleaseBy(player.playerID); }
            catch { }
        }
    }
}
