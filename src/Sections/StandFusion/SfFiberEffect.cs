/*
 * On block, casts along the user's aim up to the first terrain and takes the nearest enemy within
 * a narrow band of that line. If it finds one, it damages them, yanks them toward the user, slows
 * them and heals the user. If it finds none, Stone Free's string zip gets the wall first;
 * otherwise the user may dash toward it. Teardown ends any dash this component started.
 */
using Photon.Pun;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Sections.StoneOcean;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.StandFusion
{
    // Life Fiber String: block wires the first foe on the user's aim line.
    // They are yanked in, the fibre drains life for the user, and they are
    // slowed.
    public class SfFiberEffect : SfTechnique
    {
        protected override bool UsesBlock => true;

        /// <summary>
        /// Both OnDestroy and OnDisable end the dash, so a pull started in OnBlock does not keep
        /// running after the component is removed or disabled.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            SfMove.EndDash(player);
        }

        private void OnDisable() => SfMove.EndDash(player);

        protected override void OnBlock()
        {
            if (!CanAct || !Ready) { return; }
            if (StandRules.Evolved(player, "Life Fiber String")) { return; }
            Vector2 aim = AimOwner();
            Vector2 from = SfAim.SpiritOrigin(player);
            float range = Mathf.Clamp(SfCfg.LfRange.Value, 2f, 40f);
            // The terrain distance becomes the search limit, so enemies behind a wall are never
            // picked.
            float wall = Technique.CastTerrain(from, aim, range, out _);
            Player foe = FirstInLine(from, aim, wall, 1.1f);
            // The cooldown starts before the outcome is known, so a hit, a wall pull and a total
            // miss all cost the same cooldown, clamped to 0.5..7 seconds.
            readyAt = Cine.Now + Mathf.Clamp(SfCfg.LfCooldown.Value, 0.5f, 7f);

            if (foe != null)
            {
                Vector2 target = foe.transform.position;
                SfFx.Line(from, target, SfColors.IFiber, 0.14f, 0.35f);
                SfFx.Line(from + Vector2.up * 0.12f, target + Vector2.up * 0.12f, SfColors.IFiberBlue, 0.07f, 0.3f);

                float damage = Mathf.Max(0f, SfCfg.LfDamage.Value) * Scale;
                // Yank, slow and heal run only when SfNet.Damage reports success. The lines, sound
                // and spirit strike still play when it does not.
                if (SfNet.Damage(player, foe, aim, damage))
                {
                    Vector2 pull = (Vector2)player.transform.position - target;
                    // The pull points from the foe to the user. When the two are within 0.1 units,
                    // that direction is unstable, so it falls back to the reverse of the aim.
                    SfNet.Launch(foe, (pull.sqrMagnitude > 0.01f ? pull.normalized : -aim)
                        * Mathf.Max(0f, SfCfg.LfYank.Value) + Vector2.up * 4f, 0.45f, true);
                    SfNet.Slow(foe, Mathf.Clamp(SfCfg.LfSlow.Value, 0f, 0.9f));
                    // The heal is a share of the damage dealt: 20 damage with a drain of 0.5 heals
                    // 10.
                    SfNet.Heal(player, damage * Mathf.Clamp01(SfCfg.LfDrain.Value));
                    SfLog.Once("lf_stitch", $"Life Fiber String stitched an enemy for the first time" +
                        $" ({damage:0} damage, drained {damage * Mathf.Clamp01(SfCfg.LfDrain.Value):0}).");
                }
                Sfx.Play("sf_string", 0.8f, 1f, 0f);
                var spirit = StandSpirit.Of(player);
                if (spirit != null) { spirit.Strike(target, 0.3f); }
                return;
            }

            // No foe: the hook grabs the wall and the user is pulled to it.
            Vector2 hit = from + aim * wall;
            SfFx.Line(from, hit, SfColors.IFiber, 0.12f, 0.3f);
            Sfx.Play("sf_string", 0.7f, 1.1f, 0f);

            // Stone Free's string zip takes the wall when the user has it.
            var stoneFree = player.GetComponent<SoStoneFreeEffect>();
            // Stone Free's zip gets the first chance. Otherwise the dash needs the wall to sit
            // short of full range and more than 1.5 away, and it stops 1.1 short of it, so a wall
            // at 8 gives a 6.9 dash.
            if (stoneFree != null && stoneFree.LashFor(aim, range))
            {
                SfLog.Once("lf_zip", "Life Fiber String: no foe in line, Stone Free's string zip " +
                    "(and hang) took the wall.");
            }
            else if (wall < range - 0.05f && wall > 1.5f)
            {
                // Dash to just short of the wall.
                SfMove.StartDash(player, aim, 38f, wall - 1.1f);
                SfLog.Once("lf_pull", "Life Fiber String pulled its user to a wall for the first time.");
            }
        }

        // Nearest enemy inside a swept width along the shot line.
        private Player FirstInLine(Vector2 from, Vector2 dir, float maxDist, float width)
        {
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null) { return null; }
            Player hit = null;
            // best starts at the wall distance and shrinks with each accepted enemy, so the
            // candidate nearest along the line wins.
            float best = maxDist;
            foreach (Player other in pm.players)
            {
                if (!SfNet.IsEnemy(player, other)) { continue; }
                Vector2 rel = (Vector2)other.transform.position - from;
                float along = Vector2.Dot(rel, dir);
                if (along < 0f || along > best) { continue; }
                // The check uses the perpendicular offset from the line. With dir (1,0), a foe at
                // (5,1) of radius 0.5 is 1 off the line, within 1.1 + 0.5, so it is accepted.
                if ((rel - dir * along).magnitude > width + Players.Radius(other)) { continue; }
                hit = other;
                best = along;
            }
            return hit;
        }
    }
}
