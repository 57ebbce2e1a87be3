/*
 * Steers a bullet toward an enemy by rotating its velocity each frame. Add reuses an existing
 * instance, so calling it again only replaces the owner. Start caches the bullet's MoveTransform.
 * Update picks a target at most every 0.1 s of Cine.Now, or sooner if the target is lost or dead,
 * then turns the velocity without changing its speed. Any exception is logged and disables the
 * component.
 */
using System;
using StandverseCards.Cutscene;
using UnityEngine;

namespace StandverseCards.Sections.OverHeaven
{
    /// <summary>
    /// Infinite Rotation's homing: the bullet bends its own velocity toward the nearest enemy,
    /// but only as far as its remaining turn rate allows. Close to the target it aims straight at it.
    /// </summary>
    public class OhInfiniteSeek : MonoBehaviour
    {
        private Player owner;
        private Player target;
        private MoveTransform move;
        /// <summary>
        /// Cine.Now time of the next target search; it starts at 0, so the first Update searches at
        /// once.
        /// </summary>
        private float retarget;

        internal static void Add(GameObject bullet, Player owner)
        {
            if (bullet == null || owner == null) return;
            OhInfiniteSeek script = bullet.GetComponent<OhInfiniteSeek>() ?? bullet.AddComponent<OhInfiniteSeek>();
            script.owner = owner;
        }

        private void Start() { this.move = this.GetComponent<MoveTransform>(); }

        private void Update()
        {
            try
            {
                float dt = Time.deltaTime;
                if (this.move == null || this.owner == null || dt <= 0f) return;
                if (Cine.Now >= this.retarget || this.target == null || this.target.data == null || this.target.data.dead)
                {
                    this.retarget = Cine.Now + 0.1f;
                    this.target = OhNet.Nearest(this.owner, (Vector2)this.transform.position, 200f);
                }
                if (this.target == null) return;
                Vector2 cur = this.move.velocity;
                float speed = cur.magnitude;
                if (speed < 0.5f) return;
                Vector2 want = (Vector2)this.target.transform.position - (Vector2)this.transform.position;
                float dist = want.magnitude;
                if (dist < 0.05f) return;
                Vector2 next;
                // Within 3.5 units the velocity points straight at the target, at the current
                // speed.
                if (dist < 3.5f) next = want / dist * speed;
                else
                {
                    // This frame's turn limit in degrees, for example a setting of 720 at dt 0.02
                    // gives 14.4.
                    float cap = Mathf.Clamp(OhCfg.TkSeekTurn.Value, 0f, 3600f) * dt;
                    float delta = Mathf.Clamp(Vector2.SignedAngle(cur, want), -cap, cap) * Mathf.Deg2Rad;
                    float s = Mathf.Sin(delta), c = Mathf.Cos(delta);
                    // A 2D rotation of cur by delta radians, which keeps its length.
                    next = new Vector2(cur.x * c - cur.y * s, cur.x * s + cur.y * c);
                }
                // Only x and y change; z is copied from the current velocity.
                this.move.velocity = new Vector3(next.x, next.y, this.move.velocity.z);
            }
            catch (Exception e) { OhLog.Warn("infinite_seek", "Infinite Rotation homing: " + e); this.enabled = false; }
        }
    }
}
