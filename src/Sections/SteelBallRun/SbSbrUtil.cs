using System.Collections.Generic;
using UnityEngine;
using StandverseCards.Core;

namespace StandverseCards.Sections.SteelBallRun
{
    //  small helpers shared by the Section spells.
    internal static class SbSbrUtil
    {
        //  nearest open point to start from: the clamped point itself if it is clear of terrain,
        //  else the first clear one going up, left, right, then down in half-unit steps (9 at most)
        internal static Vector2 OpenAir(Vector2 from, float r)
        {
            // Clamps to the map with a margin of 2; every candidate point below is clamped the
            // same way.
            Vector2 start = MapBounds.Clamp(from, 2f);
            // Clearance is the radius plus 5%, and never less than 0.4. For example, r = 1 needs
            // 1.05.
            float need = Mathf.Max(0.4f, r * 1.05f);
            if (!Technique.OverlapsTerrain(start, need)) { return start; }
            // Tries 18 rings out to 9 units. If none is clear, the clamped start is returned even
            // though it overlaps terrain.
            for (float lift = 0.5f; lift <= 9f; lift += 0.5f)
            {
                Vector2 up = MapBounds.Clamp(start + Vector2.up * lift, 2f);
                if (!Technique.OverlapsTerrain(up, need)) { return up; }
                Vector2 left = MapBounds.Clamp(start + Vector2.left * lift, 2f);
                Vector2 right = MapBounds.Clamp(start + Vector2.right * lift, 2f);
                if (!Technique.OverlapsTerrain(left, need)) { return left; }
                if (!Technique.OverlapsTerrain(right, need)) { return right; }
                Vector2 down = MapBounds.Clamp(start + Vector2.down * lift, 2f);
                if (!Technique.OverlapsTerrain(down, need)) { return down; }
            }
            return start;
        }

        internal static IEnumerable<Player> Enemies(Player owner)
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) { yield break; }
            foreach (Player p in pm.players)
            {
                if (SbAim.IsEnemy(owner, p)) { yield return p; }
            }
        }

        internal static SpriteRenderer Line(string name, Color color, int order, Transform parent = null)
        {
            return Fx.MakeSprite(name, Fx.BeamSprite, color, order, parent);
        }

        /// <summary>
        /// Counterclockwise rotation in degrees. For example, (1, 0) turned by 90 gives about (0,
        /// 1).
        /// </summary>
        internal static Vector2 Rotate(Vector2 v, float degrees)
        {
            float rad = degrees * Mathf.Deg2Rad;
            float cos = Mathf.Cos(rad);
            float sin = Mathf.Sin(rad);
            return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
        }
    }

    internal static class SbScary
    {
        //  the player carries the effect and has not evolved Scary Monsters
        internal static bool Hunting(Player p)
        {
            return p != null && p.GetComponent<SbScaryEffect>() != null && !StandRules.Evolved(p, "Scary Monsters");
        }

        //  the fastest foe within 30 units roughly along the heading, and faster than
        //  60% of the configured fast speed
        internal static Player Fastest(Player owner, Vector2 from, Vector2 heading)
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) { return null; }
            // The minimum speed counts the configured speed as at least 0.5. For example, a
            // configured speed of 10 requires more than 6.
            float need = Mathf.Max(0.5f, SbCfg.ScFastSpeed.Value) * 0.6f;
            Player best = null;
            float bestSpeed = need;
            foreach (Player p in pm.players)
            {
                if (!SbAim.IsEnemy(owner, p)) { continue; }
                Vector2 to = (Vector2)p.transform.position - from;
                float dist = to.magnitude;
                // A foe right on the point is skipped, which also keeps the division in the next
                // check away from zero.
                if (dist > 30f || dist < 0.01f) { continue; }
                // Needs a cosine of at least 0.34 to the heading, about 70 degrees either side.
                // This only holds if heading has unit length.
                if (Vector2.Dot(to / dist, heading) < 0.34f) { continue; }
                float sp = SbMotion.SpeedOf(p);
                // Starting at the minimum means a foe that is only as fast as the minimum never
                // counts, and null is returned if nobody beats it.
                if (sp <= bestSpeed) { continue; }
                best = p; bestSpeed = sp;
            }
            return best;
        }
    }
}
