/*
 * Fires one solar beam from the local captain along their aim and plays its visuals on every
 * machine. FireBeam runs only on the owning client: it builds a segment starting just outside the
 * player's body, damages each enemy close enough to that segment, then draws the beam itself and
 * sends the same endpoints to the other clients through BtSolarBeam. BtSolarBeam only draws and
 * plays sound; it deals no damage.
 */
using StandverseCards.Cutscene;
using StandverseCards.Sections.PhantomBlood;
using StandverseCards.Util;
using StandverseCards.Core;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.BattleTendency
{
    /// <summary>
    /// Red Stone of Aja bearer effect: fires one solar beam from the captain toward their
    /// aim, damaging every enemy in the beam; sun-weak enemies take x HbVampire.
    /// </summary>
    public class BtRedStoneEffect : Technique
    {
        internal void FireBeam()
        {
            if (!IsLocal || !Alive) return;
            var dir = AimOwner();
            // The beam begins 0.2 units past the player's radius, so it starts at the body's edge
            // and not its center.
            var start = (Vector2)transform.position + dir * (Players.Radius(player) + 0.2f);
            // Length is floored at 4 and width at 0.2 whatever the config holds.
            var length = Mathf.Max(4f, BtCfg.RsLength.Value);
            var width = Mathf.Max(0.2f, BtCfg.RsWidth.Value);
            var end = start + dir * length;
            var scale = DamageScale(Gun);
            var hit = 0;
            foreach (var e in PbAim.Enemies(player))
            {
                // An enemy is hit when its center lies within half the width plus its own radius
                // of the segment; width 1 and radius 0.5 allow a distance up to 1.
                if (Bullets.DistanceToSegment(e.transform.position, start, end) > width * 0.5f + Players.Radius(e)) continue;
                // The sun-weak multiplier is floored at 1, so it can raise damage but never lower
                // it.
                var mult = PbVamp.SunWeak(e) ? Mathf.Max(1f, PbCfg.HbVampire.Value) : 1f;
                PbAim.Damage(player, e, dir,
                    Mathf.Max(0f, BtCfg.RsDamage.Value) * scale * mult);
                hit++;
            }
            // The beam is drawn locally here because RPC_Others sends only to the other clients.
            BtSolarBeam(player.playerID, start.x, start.y, end.x, end.y, width);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(BtRedStoneEffect), nameof(BtSolarBeam),
                    player.playerID, start.x, start.y, end.x, end.y, width);
            PbLog.Once("aja", string.Format("Red Stone of Aja: first solar beam ({0} enemy(ies) in it).", hit));
        }

        /// <summary>Everyone: a warm gold shaft from the bearer along the fired direction.</summary>
        [UnboundRPC]
        public static void BtSolarBeam(int playerID, float ax, float ay, float bx, float by, float width)
        {
            var a = new Vector2(ax, ay);
            var b = new Vector2(bx, by);
            var span = b - a;
            // Spans shorter than 0.1 units (squared 0.01) draw nothing, which also keeps a zero
            // vector from being normalized.
            if (span.sqrMagnitude < 0.01f) return;
            var unit = span.normalized;
            Core.Fx.Beam(a, b, width * 1.3f, PbColors.A(PbColors.Sun, 0.2f), 0.45f);
            Core.Fx.Beam(a, b, width, PbColors.A(Color.Lerp(PbColors.Aja, PbColors.Sun, 0.45f), 0.95f), 0.4f);
            Core.Fx.Beam(a, b, width * 0.4f, PbColors.A(Color.white, 0.95f), 0.32f);
            var spinSprite = Core.Fx.Sprite("bt_aja");
            if (spinSprite != null)
                Core.Fx.Spinner(spinSprite, a, 1.5f, Color.white, 0.45f, 260f, 16);
            Core.Fx.Flash(a, 3.2f, PbColors.A(PbColors.Aja, 0.9f), 0.2f);
            Core.Fx.Star(a, 4f, PbColors.RippleHot, 0.25f);
            var length = span.magnitude;
            // Fourteen sparks sit at the midpoints of fourteen equal slices, each given a random
            // sideways speed of up to 6 plus 4 along the beam.
            for (var i = 0; i < 14; i++)
                Core.Fx.Spark(a + unit * (length * (i + 0.5f) / 14f),
                    new Vector2(-unit.y, unit.x) * Random.Range(-6f, 6f) + unit * 4f,
                    0.13f, i % 2 == 0 ? PbColors.RippleHot : PbColors.Aja, 0.3f, 17);
            Core.Fx.Shake(unit * 1.2f);
            Sfx.Play("bt_solar", 0.85f, Random.Range(0.97f, 1.04f));
        }
    }
}
