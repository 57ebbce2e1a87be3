/*
 * Bastet's magnetism on screen and in flight. BzMagnetBullet sits on a bullet. After Init it turns
 * the bullet's velocity each frame toward the strongest magnetized player found by the shooter's
 * BzBastet, limited to an angle that grows with that player's stacks. While TimeStop or
 * BzKraftHold holds the bullet, it does not turn. BzMagnetFx sits on a magnetized player: Show
 * creates or refreshes it and adds one orbiting arc sprite per stack, and Update spins the arcs
 * until the expiry time, then the component destroys itself and its arcs.
 */
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.Bizarre
{
    /** Bastet's bullets: a live one curves toward the strongest magnetized foe. */
    public class BzMagnetBullet : MonoBehaviour
    {
        MoveTransform move;
        Player owner;
        BzBastet bastet;
        float spark;

        /// <summary>
        /// Must run before Update does anything. A null shooter leaves bastet null, so the bullet
        /// never bends.
        /// </summary>
        internal void Init(Player shooter)
        {
            owner = shooter;
            move = GetComponent<MoveTransform>();
            bastet = shooter != null ? shooter.GetComponent<BzBastet>() : null;
        }

        void Update()
        {
            if (move == null || owner == null || bastet == null) return;
            // Bullets that time stop or Kraft Work is holding keep their velocity untouched until
            // they are released.
            if (TimeStop.HeldMoves.Contains(move) || BzKraftHold.Hanging.Contains(move)) return;
            float dt = TimeHandler.deltaTime;
            if (dt <= 0f) return;
            Vector2 vel = (Vector2)move.velocity;
            // Speeds under 1 are skipped, since the squared check is against 1.
            if (vel.sqrMagnitude < 1f) return;

            int stacks;
            // The search range is never below 2, even if BaRange is set smaller.
            Player target = bastet.Strongest(transform.position, Mathf.Max(2f, BzCfg.BaRange.Value),
                out stacks);
            if (target == null) return;
            Vector2 want = (Vector2)target.transform.position - (Vector2)transform.position;
            if (want.sqrMagnitude < 0.01f) return;

            // Bend a capped angle this frame, scaled by stacks.
            float angle = Vector2.SignedAngle(vel, want);
            // For example, a TurnPerStack of 90, 2 stacks and a dt of 0.02 give a cap of 3.6°, so
            // a target 40° off turns 3.6° this frame. A negative config gives a cap of 0.
            float cap = Mathf.Max(0f, BzCfg.BaTurnPerStack.Value) * stacks * dt;
            float turn = Mathf.Clamp(angle, -cap, cap) * Mathf.Deg2Rad;
            float cs = Mathf.Cos(turn), sn = Mathf.Sin(turn);
            // Standard 2D rotation, so speed is unchanged and only direction moves. The z
            // component is carried over.
            move.velocity = new Vector3(vel.x * cs - vel.y * sn, vel.x * sn + vel.y * cs,
                move.velocity.z);

            // Throttles the trail to one spark per 0.05 s of game time while the bullet is
            // bending.
            spark -= dt;
            if (spark <= 0f)
            {
                spark = 0.05f;
                Fx.Spark(transform.position, Random.insideUnitCircle * 2f, 0.08f,
                    BzColors.A(BzColors.Magnet, 0.85f), 0.15f, 16);
                BzLog.Once("ba_bend", "Bastet: a bullet bent toward a magnetized foe for the first time.");
            }
        }
    }

    /** Magnet arcs orbiting a magnetized player: more of them as stacks rise. */
    public class BzMagnetFx : MonoBehaviour
    {
        readonly System.Collections.Generic.List<SpriteRenderer> arcs =
            new System.Collections.Generic.List<SpriteRenderer>();
        Player player;
        float until, clock, zap;
        int stacks;

        internal static void Show(Player p, int stacks, float seconds)
        {
            // Reuses an existing component, so repeat hits overwrite stacks and expiry rather than
            // adding a second effect. A shorter duration on a later call shortens it.
            BzMagnetFx fx = p.GetComponent<BzMagnetFx>() ?? p.gameObject.AddComponent<BzMagnetFx>();
            fx.player = p;
            fx.stacks = stacks;
            // Arcs are only ever added, never removed, when stacks drop. Update hides any arc at
            // an index of stacks or more.
            fx.until = Time.time + seconds;
            // One arc per stack; extras hide.
            while (fx.arcs.Count < stacks)
                fx.arcs.Add(BzSprites.Make("MagnetArc", Fx.RingSprite,
                    BzColors.A(BzColors.Magnet, 0.7f), 18, p.transform));
            Fx.Sparks(p.transform.position, Vector2.up, 360f, 6 + 2 * stacks, 3f, 8f,
                BzColors.A(BzColors.Magnet, 0.95f), 0.25f, 0.10f);
        }

        void Update()
        {
            // Ends the effect when the player is gone or time runs out. OnDestroy then removes the
            // arc objects.
            if (player == null || Time.time >= until)
            {
                Destroy(this);
                return;
            }
            clock += Time.deltaTime;
            bool show = BodyVisibility.Visible(player);
            // The arcs are children of the player transform. Dividing by the x scale, floored at
            // 0.01, keeps their size tied to Players.Radius regardless of the player's scale.
            float inv = 1f / Mathf.Max(0.01f, player.transform.localScale.x);
            float radius = Players.Radius(player) * inv;
            for (int i = 0; i < arcs.Count; i++)
            {
                SpriteRenderer sr = arcs[i];
                if (sr == null) continue;
                sr.enabled = show && i < stacks;
                // Each arc is wider than the one before and flattened to 45% height. For example,
                // arc 0 is 2.6 radii wide and arc 1 is 3.15 radii wide.
                float sz = radius * (2.6f + 0.55f * i);
                sr.transform.localScale = new Vector3(sz, sz * 0.45f, 1f);
                // Even-numbered arcs spin one way and odd-numbered arcs the other, at 90 + 50·i
                // degrees per second, each offset by 60·i degrees.
                sr.transform.localRotation = Quaternion.Euler(0f, 0f,
                    clock * (90f + 50f * i) * (i % 2 == 0 ? 1f : -1f) + i * 60f);
            }
            zap -= Time.deltaTime;
            // No zaps while the body is hidden. Otherwise it emits one spark every 0.12 s.
            if (!show || zap > 0f) return;
            zap = 0.12f;
            Fx.Spark((Vector2)player.transform.position
                + Random.insideUnitCircle * radius * 1.4f * player.transform.localScale.x,
                Random.insideUnitCircle * 4f, 0.10f,
                BzColors.A(Color.Lerp(BzColors.Magnet, Color.white, 0.4f), 0.95f), 0.12f, 19);
        }

        /// <summary>
        /// Disabling the component or its object ends the effect permanently instead of pausing it.
        /// </summary>
        void OnDisable() { Destroy(this); }

        void OnDestroy()
        {
            foreach (SpriteRenderer sr in arcs)
                if (sr != null) Destroy(sr.gameObject);
            arcs.Clear();
        }
    }
}
