using UnityEngine;

namespace StandverseCards.Sections.Diamond
{
    /// <summary>
    /// Echoes Act 1 — a bullet from the holder turns toward the nearest foe in range that carries the
    /// holder's glyph (<see cref="DiGlyph.Carries"/>) or heavy mark, at a capped turn rate.
    /// </summary>
    public class DiEchoHoming : MonoBehaviour
    {
        private MoveTransform move;
        private Player owner;
        private Player target;
        private float retarget;

        internal void Init(Player shooter)
        {
            owner = shooter;
            move = GetComponent<MoveTransform>();
        }

        private void Update()
        {
            if (move == null || owner == null) return;
            float dt = TimeHandler.deltaTime;
            // A zero deltaTime would give a zero turn budget anyway; returning early also keeps
            // the retarget timer from counting.
            if (dt <= 0f) return; // a paused bullet does not turn
            retarget -= dt;
            if (retarget <= 0f)
            {
                // The foe scan runs every 0.12 s rather than every frame. Between scans the bullet
                // keeps steering at the cached target.
                retarget = 0.12f;
                target = Marked();
            }
            if (target == null) return;
            Vector2 velocity = move.velocity;
            // Very slow bullets are not steered, which avoids rotating a near-zero vector.
            if (velocity.sqrMagnitude < 1f) return;
            Vector2 toward = (Vector2)target.transform.position - (Vector2)transform.position;
            if (toward.sqrMagnitude < 0.01f) return;
            float error = Vector2.SignedAngle(velocity, toward);
            float budget = Mathf.Max(0f, DiCfg.E1HomingTurn.Value) * dt;
            // The turn per frame is capped at E1HomingTurn degrees per second. Example: 180°/s at
            // dt 0.02 allows 3.6° even if the error is 40°.
            float turn = Mathf.Clamp(error, -budget, budget) * Mathf.Deg2Rad;
            float c = Mathf.Cos(turn), s = Mathf.Sin(turn);
            // This is a 2D rotation of the velocity: speed is kept and only the direction changes.
            move.velocity = new Vector3(velocity.x * c - velocity.y * s, velocity.x * s + velocity.y * c, move.velocity.z);
        }

        private Player Marked()
        {
            Player pick = null;
            // Range is at least 1 unit and is squared, so distances are compared without taking
            // square roots.
            float limit = Mathf.Max(1f, DiCfg.E1HomingRange.Value);
            limit *= limit;
            foreach (Player foe in DiAim.Enemies(owner))
            {
                // Any of YOUR marks steers: a glyph of yours, or your FREEZE's heavy.
                if (!(DiGlyph.Carries(foe, owner.playerID) || DiHeavy.IsHeavyFrom(foe, owner.playerID))) continue;
                float d = ((Vector2)foe.transform.position - (Vector2)transform.position).sqrMagnitude;
                if (d > limit) continue;
                // Shrinking the limit to each hit leaves the nearest marked foe as the final pick.
                limit = d;
                pick = foe;
            }
            if (pick != null) DiLog.Once("echo_homing", "Echoes: a bullet homed in on a stuck sound for the first time.");
            return pick;
        }
    }
}
