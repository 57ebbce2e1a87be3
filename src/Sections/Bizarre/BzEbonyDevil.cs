/*
 * Counts grudges against enemy damage and spends them all on the next shot. OnDamaged adds one
 * grudge per qualifying hit, up to a capped count. OnBullet empties Grudge into the first bullet
 * of a frame and applies that same count to every other bullet fired in that frame. Update keeps
 * one orbiting orb per held grudge, and ResetAll zeroes every live instance through the static All
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>
    /// Ebony Devil stacks a grudge against whoever deals the owner damage. The grudges sit around them as small orbs, and the next shot spends them all:
    /// more damage, a bigger bullet and a brighter glow per grudge.
    /// </summary>
    public class BzEbonyDevil : MonoBehaviour
    {
        internal static readonly List<BzEbonyDevil> All = new List<BzEbonyDevil>();

        internal int Grudge;
        /// <summary>
        /// spent holds the count taken by the first bullet of frame spentFrame, so later pellets in
        /// that frame reuse it after Grudge is already zero.
        /// </summary>
        int spent, spentFrame = -1;
        Player player;
        readonly List<SpriteRenderer> orbs = new List<SpriteRenderer>();
        float clock;

        void Awake() { player = GetComponent<Player>(); All.Add(this); BzLive.Add(); }
        void OnDestroy()
        {
            All.Remove(this); BzLive.Remove();
            foreach (var o in orbs) if (o != null) Destroy(o.gameObject);
            orbs.Clear();
        }
        internal static void ResetAll() { foreach (var e in All) if (e != null) e.Grudge = 0; }

        /// <summary>A hit taken from another team's player (only a hurt worth it counts, up to the grudge cap).</summary>
        internal void OnDamaged(Player dealer, float lost)
        {
            // Ignores hits with no dealer, self-damage and damage from teammates.
            if (dealer == null || dealer == player || dealer.teamID == player.teamID) return;
            if (lost < Mathf.Max(0f, BzCfg.EdMinDamage.Value)) return;
            int cap = Mathf.Clamp(BzCfg.EdMaxGrudge.Value, 1, 10);
            // At the cap, which is clamped to 1..10, further hits add nothing and play no effects.
            if (Grudge >= cap) return;
            Grudge++;
            if (BodyVisibility.Visible(player))
            {
                Fx.Flash(player.transform.position, 1.6f, BzColors.A(BzColors.Grudge, 0.6f), 0.15f);
                if (dealer.gameObject.activeInHierarchy) Fx.Beam(dealer.transform.position, player.transform.position, 0.12f, BzColors.A(BzColors.Grudge, 0.45f), 0.2f);
            }
            // Each grudge raises the cue's volume by 0.08 and lowers its pitch by 0.05: at 3
            // grudges, volume is 0.59 and pitch is 1.05.
            Sfx.Play("bz_grudge", 0.35f + 0.08f * Grudge, 1.2f - 0.05f * Grudge);
            BzLog.Once("ed_grudge", "Ebony Devil gathered a grudge for the first time.");
        }

        /// <summary>A shot leaves: every grudge rides it (damage, size and glow).</summary>
        internal void OnBullet(GameObject bullet)
        {
            // One spend per trigger pull (a shotgun's pellets would otherwise all drain the orbs).
            if (spentFrame != Time.frameCount)
            {
                // With no grudge and no spend yet this frame, the bullet is left unchanged;
                // spentFrame stays unset, so a later bullet in the same frame can still spend a
                // grudge gained in between.
                if (Grudge <= 0) return;
                spent = Grudge; Grudge = 0; spentFrame = Time.frameCount;
                if (BodyVisibility.Visible(player))
                {
                    Fx.Ring(player.transform.position, 2.6f, 0.4f, BzColors.A(BzColors.Grudge, 0.85f), 0.2f);
                    Fx.Sparks(player.transform.position, Vector2.up, 360f, 6 + 2 * spent, 3f, 9f, BzColors.A(BzColors.Grudge, 0.95f), 0.3f, 0.12f);
                }
                Sfx.Play("bz_grudgeshot", 0.9f, 1.1f - 0.04f * spent);
                BzLog.Once("ed_spend", $"Ebony Devil spent a grudge on a shot for the first time ({spent} grudge).");
            }
            float perG = Mathf.Max(0f, BzCfg.EdPerGrudge.Value);
            var hit = bullet.GetComponent<ProjectileHit>();
            // Damage, scale and glow grow linearly with spent: with 3 grudges, EdPerGrudge 0.25
            // and EdSize 0.2, damage becomes ×1.75, scale ×1.6 and glow 1.35.
            if (hit != null) hit.damage *= (1f + perG * spent);
            float size = 1f + Mathf.Clamp(BzCfg.EdSize.Value, 0f, 0.5f) * spent;
            bullet.transform.localScale *= size;
            StandGun.AddGlow(bullet, BzColors.A(BzColors.Grudge, 0.8f), 0.9f + 0.15f * spent);
            if (bullet.GetComponent<BzGrudgeTrail>() == null) bullet.AddComponent<BzGrudgeTrail>();
        }

        void Update()
        {
            clock += Time.deltaTime;
            // Orbs are added as grudges grow but are kept when grudges are spent; the extras are
            // only disabled in the loop below.
            while (orbs.Count < Grudge)
                orbs.Add(BzSprites.Make("GrudgeOrb", Visuals.GlowSprite, BzColors.A(BzColors.Grudge, 0.85f), 18, transform));
            bool show = player != null && BodyVisibility.Visible(player);
            float inv = 1f / Mathf.Max(0.01f, transform.localScale.x);
            float r = (player != null ? Players.Radius(player) : 0.5f) * inv;
            for (int i = 0; i < orbs.Count; i++)
            {
                var o = orbs[i];
                if (o == null) continue;
                o.enabled = show && i < Grudge;
                if (!o.enabled) continue;
                // Spreads the shown orbs evenly, so 4 grudges sit 90 degrees apart, and spins them
                // at 2.4 radians per second; Max(1, Grudge) keeps the divisor above zero.
                float a = clock * 2.4f + i * Mathf.PI * 2f / Mathf.Max(1, Grudge);
                // Places the orbs on a circle of 1.9 body radii, centred 0.4 radii above the
                // player.
                o.transform.localPosition = new Vector3(Mathf.Cos(a) * r * 1.9f, Mathf.Sin(a) * r * 1.9f + r * 0.4f, 0f);
                float s = inv * (0.45f + 0.08f * Mathf.Sin(clock * 10f + i));
                o.transform.localScale = new Vector3(s, s, 1f);
            }
        }
    }

    /// <summary>A dark trail of sparks behind a grudge-spent bullet.</summary>
    public class BzGrudgeTrail : MonoBehaviour
    {
        float timer;
        void Update()
        {
            timer -= Time.deltaTime;
            if (timer > 0f) return;
            // One spark every 0.025 seconds, scattered around the bullet and drifting downward.
            timer = 0.025f;
            Fx.Spark((Vector2)transform.position + UnityEngine.Random.insideUnitCircle * 0.2f, UnityEngine.Random.insideUnitCircle * 1.5f + Vector2.down,
                0.14f, BzColors.A(UnityEngine.Random.value < 0.6f ? BzColors.Grudge : BzColors.Blood, 0.9f), 0.3f, 16);
        }
    }
}
