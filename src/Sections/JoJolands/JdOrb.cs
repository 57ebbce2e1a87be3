/*
 * Flies a rain drop on a gravity arc until it expires, goes beyond the map bounds, or crosses an
 * enemy. Create builds the sprites and registers the drop in a static list, where it is matched by
 * owner ID and drop ID. Update advances it every frame. Only the owner's client applies damage and
 * knockback and then broadcasts JdOrbGone, which removes the matching drop on every client. Other
 * clients just hide their copy on contact and destroy it after 0.6 s. The owner's time stop pauses
 * the whole flight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace StandverseCards.Sections.JoJolands
{
    // ----------------------------------------------------------------
    // "Nice Rain": a rain drop thrown on a gravity-fed arc.
    // ----------------------------------------------------------------
    public class JdOrb : MonoBehaviour
    {
        /// <summary>
        /// Lets JdOrbGone find drops by owner and ID, and lets ClearAll destroy them all.
        /// </summary>
        private static readonly List<JdOrb> All = new List<JdOrb>();

        private static int counter;

        /// <summary>
        /// Returns the first of n consecutive IDs, treating n below 1 as 1. With the counter at 10,
        /// ReserveIds(3) returns 11 and leaves 13, reserving 11–13. Past 900000 the counter wraps
        /// to 0 and numbering restarts at 1.
        /// </summary>
        internal static int ReserveIds(int n)
        {
            if (counter > 900000) counter = 0;
            int start = counter + 1;
            counter += Mathf.Max(1, n);
            return start;
        }

        internal static JdOrb Create(Player owner, int id, Vector2 from, Vector2 velocity, Player target)
        {
            var go = new GameObject("SV_JdOrb");
            var orb = go.AddComponent<JdOrb>();
            orb.owner = owner;
            orb.ownerId = owner.playerID;
            orb.id = id;
            // Decides whether this client applies the hit or only hides the drop on contact.
            orb.isOwner = Util.Players.IsLocal(owner.data);
            orb.pos = from;
            orb.vel = velocity;
            // Random offset so that drops created together don't pulse their glow in step.
            orb.phase = UnityEngine.Random.value * 10f;
            // Drop flight: how long an unhit drop lasts, its hit radius, gravity, and size.
            orb.life = 1.1f;
            orb.radius = 0.42f;
            orb.gravity = 30f;
            orb.size = 0.75f;
            orb.color = JdColors.Rain;
            // Build must run before Draw, because Draw resizes and tints the sprites that Build
            // creates.
            orb.Build();
            All.Add(orb);
            orb.Draw();
            JdLog.Once("orb_RainDrop", string.Format("RainDrop launched for the first time (owner {0}).", owner.playerID));
            return orb;
        }

        private void Build()
        {
            // The size scale is clamped to 0.8–1.6, so base size 0.75 at scale 2 becomes 1.2. The
            // glow is then 2.1 times that.
            float mult = JdAim.Scale(owner);
            this.size *= Mathf.Clamp(mult, 0.8f, 1.6f);
            this.glow = Core.Fx.MakeSprite("SV_JdOrbGlow", Util.Visuals.GlowSprite, JdColors.A(color, 0.5f), 15, transform);
            glow.transform.localScale = Vector3.one * size * 2.1f;
            // Falls back to the plain dot sprite when the named lookup returns null.
            var sprite = Core.Fx.Sprite("jd_drop", 0.5f, 0.5f) ?? Util.Visuals.DotSprite;
            body = Core.Fx.MakeSprite("SV_JdOrbBody", sprite, Color.white, 16, transform);
            body.transform.localScale = Vector3.one * size;
        }

        internal static void ClearAll()
        {
            // Loops over a copy of the list. Clear then empties the list at once, since Unity
            // carries out Destroy later in the frame.
            foreach (JdOrb o in All.ToArray()) { if (o != null) Destroy(o.gameObject); }
            All.Clear();
        }

        private static void Remove(int ownerId, int id)
        {
            // Both owner and ID must match, and every match is destroyed.
            foreach (JdOrb o in All.ToArray())
                if (o != null && o.ownerId == ownerId && o.id == id) Destroy(o.gameObject);
        }

        private void OnDestroy() { All.Remove(this); }

        private void Update()
        {
            // An exception logs a warning and destroys the drop, so a broken drop cannot throw
            // again every frame.
            try { Step(); }
            catch (Exception e)
            {
                JdLog.Warn("orb", "Drop update failed: " + e.Message);
                Destroy(gameObject);
            }
        }

        private void Step()
        {
            // An owner who is missing, dead or inactive takes the drop with them, with no pop
            // effect.
            if (owner == null || owner.data == null || owner.data.dead || !owner.gameObject.activeInHierarchy)
            {
                Destroy(gameObject);
                return;
            }
            // Time Stop: while the owner is frozen the drop's arc, contact check,
            // and life expiry all wait.
            float dt = Time.deltaTime;
            // Returns before age advances, so a frozen drop does not use up its life.
            if (Core.TimeStop.IsFrozen(owner)) return;
            age += dt;
            // A drop hidden by a non-owner's contact waits 0.6 s for JdOrbGone, then removes
            // itself without a pop.
            if (hidden)
            {
                hiddenFor += dt;
                if (hiddenFor > 0.6f) Destroy(gameObject);
                return;
            }
            // Life is checked before moving, so an unhit drop pops after 1.1 s of unfrozen time.
            if (age >= life) { Expire(pos); return; }
            // Velocity takes gravity first and the position then uses the new velocity; at 60 fps
            // vy drops by 0.5 per frame.
            vel.y -= gravity * dt;
            Vector2 prev = pos;
            Vector2 next = pos + vel * dt;
            // On contact pos stays at the previous point, while the owner's hit reports the new
            // point b.
            if (Contact(prev, next)) return;
            pos = next;
            // A drop outside the map bounds, checked with a 12-unit margin, is destroyed without a
            // pop.
            if (!Core.MapBounds.Contains(pos, 12f)) { Destroy(gameObject); return; }
            Draw();
        }

        // Hit test along the segment the drop just moved through, so a fast drop
        // can't skip a body. The owning client decides and broadcasts removal.
        private bool Contact(Vector2 a, Vector2 b)
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return false;
            foreach (Player t in pm.players)
            {
                if (!JdAim.IsEnemy(owner, t)) continue;
                // A body of radius 1 is touched when the path passes within 1 + 0.42 = 1.42 of its
                // centre.
                if (Core.Bullets.DistanceToSegment((Vector2)t.transform.position, a, b) > Util.Players.Radius(t) + radius) continue;
                // Only the first matching enemy in the player list is handled in a frame.
                if (isOwner) OwnerHit(t, b);
                else
                {
                    // The drop is hidden rather than destroyed, and the owner's JdOrbGone later
                    // removes it and plays the hit pop.
                    hidden = true;
                    if (body != null) body.enabled = false;
                    if (glow != null) glow.enabled = false;
                }
                return true;
            }
            return false;
        }

        private void Expire(Vector2 at)
        {
            // done stops a second pop.
            if (done) return;
            done = true;
            PopFx(at, false);
            Destroy(gameObject);
        }

        private void OwnerHit(Player t, Vector2 at)
        {
            // Damage pushes downward. The knock is added to the target's velocity rather than
            // replacing it, and is skipped when the target blocks.
            done = true;
            float dmgScale = JdAim.DamageScale(owner);
            JdNet.Damage(owner, t, Mathf.Max(0f, JdCfg.NrDamage.Value) * dmgScale, Vector2.down);
            if (!JdAim.Blocking(t))
                JdNet.Knock(t, Vector2.down * Mathf.Max(0f, JdCfg.NrKnock.Value), false, 0.15f);
            // Called locally too, so the owner removes its own drop and plays the hit pop, as the
            // other clients do through the RPC.
            JdOrbGone(ownerId, id, at.x, at.y);
            if (Util.Players.Networked) NetworkingManager.RPC_Others(typeof(JdOrb), nameof(JdOrbGone), ownerId, id, at.x, at.y);
            JdLog.Once("orb_hit_RainDrop", string.Format("RainDrop hit player {0} for the first time.", t.playerID));
        }

        [UnboundRPC]
        public static void JdOrbGone(int ownerID, int id, float x, float y)
        {
            Remove(ownerID, id);
            PopFx(new Vector2(x, y), true);
        }

        private static void PopFx(Vector2 at, bool hit)
        {
            Core.Fx.Flash(at, hit ? 1.8f : 1.1f, JdColors.A(JdColors.Rain, 0.75f), 0.12f);
            Core.Fx.Sparks(at, Vector2.up, 140f, hit ? 8 : 5, 4f, 10f, JdColors.A(JdColors.Rain, 0.9f), 0.25f, 0.1f);
            // Only hits play a sound; expiry is silent.
            if (hit) Util.Sfx.Play("jd_rain", 0.6f, UnityEngine.Random.Range(0.9f, 1.1f));
        }

        private void Draw()
        {
            transform.position = new Vector3(pos.x, pos.y, 0f);
            float t = age + phase;
            if (body != null)
            {
                body.transform.rotation = Quaternion.identity;
                // Stretches with falling speed: at vy = -20 the height is size × 1.5, capped at
                // size × 1.7. A rising drop shrinks below 1.1, for example 0.7 at vy = 20.
                body.transform.localScale = new Vector3(size * 0.8f, size * (1.1f + Mathf.Min(0.6f, -vel.y * 0.02f)), 1f);
            }
            if (glow != null)
            {
                // The glow alpha pulses between 0.2 and 0.5, driven by age plus the random phase.
                var c = color; c.a = 0.35f + 0.15f * Mathf.Sin(t * 11f);
                glow.color = c;
            }
            trailTimer -= Time.deltaTime;
            if (trailTimer > 0f) return;
            // A trail segment is emitted at most every 0.02 s, pointing back along the motion, or
            // down when the drop is nearly still.
            trailTimer = 0.02f;
            Vector2 dir = vel.sqrMagnitude > 0.01f ? -vel.normalized : Vector2.down;
            Core.Fx.Beam(pos, pos + dir * 1.1f, 0.09f * size, JdColors.A(JdColors.Rain, 0.55f), 0.08f);
        }

        private Player owner;
        private int ownerId;
        private int id;
        private bool isOwner;
        /// <summary>
        /// Set on a non-owner's contact, after which Step only counts hiddenFor.
        /// </summary>
        private bool hidden;
        private bool done;
        private Vector2 pos;
        private Vector2 vel;
        private float age;
        private float life;
        private float radius;
        private float gravity;
        private float size;
        private float hiddenFor;
        private float trailTimer;
        private float phase;
        private Color color;
        private SpriteRenderer body;
        private SpriteRenderer glow;
    }
}
