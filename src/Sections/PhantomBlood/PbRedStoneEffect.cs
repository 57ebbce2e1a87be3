/*
 * FireBeam runs only on the owning client. It builds a segment along the aim, damages each enemy
 * whose body overlaps that segment, then draws the beam locally and relays the segment's endpoints
 * and width to the other clients through the PbSolarBeam RPC. Damage is decided in one place only.
 * The RPC carries nothing but geometry, so every client draws the same beam without repeating the
 * hits.
 */
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.PhantomBlood
{
    // Red Stone of Aja: a solar beam along the caster's aim that burns every foe
    // it crosses, harder against those weak to the sun.
    //
    // Appearance: a lance of crimson and gold light with a white-hot core, and a
    // spinning stone and flash where it is born.
    public class PbRedStoneEffect : Technique
    {
        /// <summary>
        /// Returns at once on a non-local or dead carrier, so other clients never deal this damage
        /// and see the beam only through the RPC.
        /// </summary>
        internal void FireBeam()
        {
            if (!IsLocal || !Alive)
                return;

            Vector2 dir = AimOwner();
            // Starts 0.2 past the carrier's body radius, so the beam begins outside the caster
            // rather than at its centre.
            Vector2 from = (Vector2)transform.position + dir * (Players.Radius(player) + 0.2f);
            // The config is floored: the length is at least 4 and the width at least 0.2.
            float length = Mathf.Max(4f, PbCfg.RsLength.Value);
            float width = Mathf.Max(0.2f, PbCfg.RsWidth.Value);

            // The carrier's gun scales the burn.
            float gun = DamageScale(Gun);

            Vector2 to = from + dir * length;

            int hurt = 0;
            foreach (Player e in PbAim.Enemies(player))
            {
                float gap = Bullets.DistanceToSegment(e.transform.position, from, to);
                // A foe counts as hit when the distance from its centre to the segment is within
                // half the beam width plus its own radius. For example, width 1 and radius 0.5
                // reach anything within 1.0 of the line.
                if (gap > width * 0.5f + Players.Radius(e))
                    continue;

                float damage = Mathf.Max(0f, PbCfg.RsDamage.Value) * gun;
                // The sun-weak multiplier is floored at 1, so the config can only raise the burn
                // on those foes, never lower it.
                if (PbVamp.SunWeak(e)) damage *= Mathf.Max(1f, PbCfg.HbVampire.Value);
                PbAim.Damage(player, e, dir, damage);
                hurt++;
            }

            // The beam is drawn here first and then sent with the same floats, so the caster and
            // the other clients draw an identical segment.
            PbSolarBeam(player.playerID, from.x, from.y, to.x, to.y, width);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(PbRedStoneEffect), nameof(PbSolarBeam),
                    player.playerID, from.x, from.y, to.x, to.y, width);

            PbLog.Once("aja", $"Red Stone of Aja: first solar beam ({hurt} enemy(ies) in it).");
        }

        // Local FX for every client; pure presentation.
        [UnboundRPC]
        public static void PbSolarBeam(int playerID, float ax, float ay, float bx, float by, float width)
        {
            Vector2 a = new Vector2(ax, ay);
            Vector2 b = new Vector2(bx, by);
            Vector2 delta = b - a;
            // Segments shorter than 0.1 are skipped, since normalizing them gives no usable
            // direction.
            if (delta.sqrMagnitude < 0.01f)
                return;
            Vector2 dir = delta.normalized;

            // Three layered beams are drawn: a faint outer glow at 1.3 times the width, the
            // coloured body at the full width, and a white core at 0.4 times the width.
            Fx.Beam(a, b, width * 1.3f, PbColors.A(PbColors.Sun, 0.2f), 0.45f);
            Fx.Beam(a, b, width, PbColors.A(Color.Lerp(PbColors.Aja, PbColors.Sun, 0.45f), 0.95f), 0.4f);
            Fx.Beam(a, b, width * 0.4f, PbColors.A(Color.white, 0.95f), 0.32f);

            Sprite aja = Fx.Sprite("pb_aja");
            if (aja != null)
                Fx.Spinner(aja, a, 1.5f, Color.white, 0.45f, 260f, 16);
            Fx.Flash(a, 3.2f, PbColors.A(PbColors.Aja, 0.9f), 0.2f);
            Fx.Star(a, 4f, PbColors.RippleHot, 0.25f);
            float length = delta.magnitude;
            // Fourteen sparks sit at the centres of equal slices of the beam. For length 14 they
            // fall at 0.5, 1.5 and so on up to 13.5, each pushed sideways at random and 4 forward.
            for (int i = 0; i < 14; i++)
                Fx.Spark(a + dir * (length * (i + 0.5f) / 14f),
                    new Vector2(-dir.y, dir.x) * Random.Range(-6f, 6f) + dir * 4f,
                    0.13f, i % 2 == 0 ? PbColors.RippleHot : PbColors.Aja, 0.3f, 17);

            Fx.Shake(dir * 1.2f);
            Sfx.Play("pb_solar", 0.85f, Random.Range(0.97f, 1.04f));
        }
    }
}
