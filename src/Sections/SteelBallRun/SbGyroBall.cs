/*
 * Simulates a thrown, spinning ball on every client, with the owning client deciding everything
 * that matters. Launch runs only on the owner's local client. It picks an id and spawns the ball
 * through SbGyroSpawn, both locally and on the other clients, so every copy in the static All list
 * shares the same owner id and ball id. Each Update moves the ball out under gravity and then
 * steers it home. Only the owning client tests enemies and surfaces, deals damage and decides each
 * bounce and the catch. It broadcasts these as SbGyroTurn and SbGyroCaught, which reset or remove
 * the matching copy everywhere, while other clients park their copy at a surface or at the owner
 * until the decision arrives.
 */
namespace StandverseCards.Sections.SteelBallRun
{
    using StandverseCards.Core;
    using StandverseCards.Util;
    using System.Collections.Generic;
    using Photon.Pun;
    using UnboundLib;
    using UnboundLib.Networking;
    using UnityEngine;

    /// <summary>Gyro Zeppeli's Steel Ball: thrown, it spins out, bounces off surfaces and on to nearby
    /// enemies, then flies back to whoever threw it — and everyone it passes gets spun.</summary>
    public class SbGyroBall : MonoBehaviour
    {
        /// <summary>
        /// Every live ball on this client. Find, Out, ClearAll and RemoveOwner search it,
        /// SbGyroSpawn adds to it and OnDestroy takes entries out.
        /// </summary>
        private static readonly List<SbGyroBall> All = new List<SbGyroBall>();
        /// <summary>
        /// Shared buffer for RaycastNonAlloc in CastMap. Hits beyond the sixteenth in one cast are
        /// dropped, and the contents are only meaningful inside a single CastMap call.
        /// </summary>
        private static readonly RaycastHit2D[] RayHits = new RaycastHit2D[16];

        /// <summary>
        /// The ball's own hit radius. It is added to a player's radius in foe tests and in the
        /// catch distance.
        /// </summary>
        private const float Radius = 0.42f;
        /// <summary>
        /// Subtracted from vertical velocity on the outbound leg only; the homing leg ignores it.
        /// </summary>
        private const float Gravity = 5f;
        // Extra reach, beyond the owner's body radius and the ball's own, within which the returning
        // ball is caught.
        private const float CatchExtra = 0.35f;
        // If the owner never reaches out, the Steel Ball is not lost; this forces the catch after this long.
        private const float MaxReturnSeconds = 3.5f;
        // How long a client that does not own the throw holds the ball at a surface before sending it
        // home itself, when the owner's turn has not arrived.
        private const float WaitSeconds = 0.35f;
        // Effect codes — every client draws the same one when a turn arrives.
        private const int FxNone = 0, FxFoe = 1, FxRipple = 2, FxBox = 3;

        /// <summary>
        /// Per-client id source; an id only identifies a ball together with the owner id it is
        /// paired with in Find.
        /// </summary>
        private static int counter;

        private Player owner;          // who threw it
        private int ownerId;
        private int id;
        private bool isOwner;          // this client owns the throw
        private int bounces;           // bounces left before it heads home
        private bool back;             // heading back to the owner
        private bool waiting;          // hit a surface; waiting for the owning client's turn
        private bool hitFoe;           // the Spin hit a body on the way out
        private bool hidden;           // reached the owner on this client; waiting for the catch
        private bool gone;
        private Vector2 pos;
        private Vector2 vel;
        private float legAge;          // seconds on the current leg (or since the hit, while waiting)
        /// <summary>
        /// Seconds spent parked at a surface on a client that does not own the throw, compared
        /// against WaitSeconds.
        /// </summary>
        private float waitAge;
        /// <summary>
        /// Total unfrozen time since spawn. It drives the spin, ring flutter, glow pulse and trail
        /// wobble in Draw.
        /// </summary>
        private float clock;
        /// <summary>
        /// Countdown until the next trail spark in Draw.
        /// </summary>
        private float trailTimer;
        /// <summary>
        /// Player ids already struck on the current leg, so one pass cannot hit the same player
        /// twice. Home and SbGyroTurn clear it.
        /// </summary>
        private readonly HashSet<int> legHits = new HashSet<int>();
        private SpriteRenderer body;
        private SpriteRenderer ring;
        private SpriteRenderer glow;

        /// <summary>
        /// The configured speed is clamped to 8–80 units per second. It sets the speed of every
        /// bounce leg chosen in OwnerTurn.
        /// </summary>
        internal static float ThrowSpeed => Mathf.Clamp(SbGyroCfg.ThrowSpeed.Value, 8f, 80f);

        private static float ReturnSpeed => Mathf.Clamp(SbGyroCfg.ReturnSpeed.Value, 8f, 90f);

        /// <summary>
        /// Outbound leg duration is range divided by throw speed; for example, range 20 at speed 40
        /// gives 0.5 s before the ball turns home. legAge resets on each turn, so every bounce leg
        /// gets the full time.
        /// </summary>
        private static float OutSeconds => Mathf.Clamp(SbGyroCfg.Range.Value, 4f, 40f) / ThrowSpeed;

        internal static void Launch(Player owner, Vector2 from, Vector2 velocity, int bounces)
        {
            // Only the live owner's own client may start a throw; calls on any other client return
            // silently, so each throw is created once.
            if (owner == null || owner.data == null || owner.data.dead || !Util.Players.IsLocal(owner.data))
            {
                return;
            }

            // Wraps the id source so it stays small; older balls keep their ids.
            if (counter > 900000)
            {
                counter = 0;
            }

            int id = ++counter;
            // Spawns locally first, then sends identical arguments to everyone else, so all copies
            // share ownerId and id for later turn and catch messages.
            SbGyroSpawn(owner.playerID, id, from.x, from.y, velocity.x, velocity.y, bounces);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SbGyroBall), nameof(SbGyroSpawn),
                    new object[] { owner.playerID, id, from.x, from.y, velocity.x, velocity.y, bounces });
            }
        }

        [UnboundRPC]
        public static void SbGyroSpawn(int ownerID, int id, float x, float y, float vx, float vy, int bounces)
        {
            // Runs on every client. A client that cannot find the owner, or sees them dead, builds
            // no ball, and later turn and catch messages find nothing there.
            Player owner = Util.Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead)
            {
                return;
            }

            var gameObject = new GameObject("SV_SbGyroBall");
            var ball = gameObject.AddComponent<SbGyroBall>();
            ball.owner = owner;
            ball.ownerId = ownerID;
            ball.id = id;
            // A negative bounce count is floored to zero, which means the first turn sends the
            // ball home.
            ball.bounces = Mathf.Max(0, bounces);
            // Decided per client: exactly the owner's own client sees true and runs the hit, turn
            // and catch logic.
            ball.isOwner = Util.Players.IsLocal(owner.data);
            ball.pos = new Vector2(x, y);
            ball.vel = new Vector2(vx, vy);
            ball.Build();
            All.Add(ball);
            // Build must come first so the sprites exist; Draw then moves the new object from the
            // origin to the launch point before its first frame.
            ball.Draw();
            Sfx.Play("sb_throw", 0.75f, Random.Range(1.05f, 1.15f));
            SbLog.Once("gyro_spawn", $"Gyro Zeppeli: a Steel Ball flies for the first time (owner {ownerID}).");
        }

        /// <summary>
        /// Counts this owner's balls that are still in flight. Balls flagged gone but not yet
        /// destroyed are excluded.
        /// </summary>
        internal static int Out(Player owner)
        {
            int count = 0;
            foreach (SbGyroBall ball in All)
            {
                if (ball != null && !ball.gone && ball.owner == owner)
                {
                    count++;
                }
            }

            return count;
        }

        internal static void ClearAll()
        {
            // Iterates over a copy because OnDestroy removes entries from All. The list is also
            // cleared at once, since Destroy only takes effect later.
            foreach (SbGyroBall ball in All.ToArray())
            {
                if (ball != null)
                {
                    Object.Destroy(ball.gameObject);
                }
            }

            All.Clear();
        }

        /// <summary>
        /// Unlike ClearAll, this leaves the list alone; the entries drop out through OnDestroy when
        /// Unity destroys them.
        /// </summary>
        internal static void RemoveOwner(Player owner)
        {
            foreach (SbGyroBall ball in All.ToArray())
            {
                if (ball != null && ball.owner == owner)
                {
                    Object.Destroy(ball.gameObject);
                }
            }
        }

        private static SbGyroBall Find(int ownerID, int id)
        {
            foreach (SbGyroBall ball in All)
            {
                // Skips gone balls, so a message arriving for a ball already caught or removed
                // does nothing to it.
                if (ball != null && !ball.gone && ball.ownerId == ownerID && ball.id == id)
                {
                    return ball;
                }
            }

            return null;
        }

        private void OnDestroy()
        {
            All.Remove(this);
            gone = true;
        }

        private void Build()
        {
            // The scale is clamped to 0.8–1.6. The glow and body are sized from it once here,
            // while the ring's scale is rewritten every frame in Draw.
            float scale = Mathf.Clamp(SbAim.Scale(this.owner), 0.8f, 1.6f);
            this.glow = Fx.MakeSprite("SV_SbGyroGlow", Visuals.GlowSprite, SbColors.A(SbColors.SpinGreen, 0.4f),
                15, this.transform);
            this.glow.transform.localScale = Vector3.one * 1.7f * scale;
            // Falls back to the plain dot sprite when the "sb_ball" sprite lookup yields null.
            this.body = Fx.MakeSprite("SV_SbGyroBody", Fx.Sprite("sb_ball", 0.5f, 0.5f) ?? Visuals.DotSprite, Color.white,
                17, this.transform);
            this.body.transform.localScale = Vector3.one * 0.8f * scale;
            this.ring = Fx.MakeSprite("SV_SbGyroRing", Fx.RingSprite, SbColors.A(SbColors.SpinGreen, 0.8f),
                16, this.transform);
        }

        private void Update()
        {
            // Any exception is logged and ends the ball, so a fault does not repeat every frame.
            try
            {
                this.Step();
                if (!this.gone)
                {
                    this.Draw();
                }
            }
            catch (System.Exception exception)
            {
                SbLog.Warn("gyro_ball", "Steel Ball update failed: " + exception.Message);
                this.Gone();
            }
        }

        private void Gone()
        {
            // gone is set before Destroy because destruction is deferred until the frame ends;
            // until then the flag keeps the ball out of Out and Find and stops Update from drawing
            // it.
            this.gone = true;
            Object.Destroy(this.gameObject);
        }

        private void Step()
        {
            // Each client ends its own copy when the owner dies or is deactivated; no message is
            // sent for this.
            if (this.owner == null || this.owner.data == null || this.owner.data.dead
                || !this.owner.gameObject.activeInHierarchy)
            {
                this.Gone();
                return;
            }

            float dt = Time.deltaTime;
            // While the owner is time-frozen, the ball holds still and legAge and clock stop, so
            // the leg timeouts pause too.
            if (TimeStop.IsFrozen(this.owner))
            {
                return;
            }

            this.legAge += dt;
            this.clock += dt;
            if (this.back)
            {
                this.StepHome(dt);
            }
            else
            {
                this.StepOut(dt);
            }
        }

        private void StepOut(float dt)
        {
            if (this.waiting)
            {
                // The owning client's turn for this surface has not come yet. Wait the beat out,
                // then send the ball home.
                this.waitAge += dt;
                // Sends the ball home on this client's own clock. A later SbGyroTurn from the
                // owner still overrides the position and velocity.
                if (this.waitAge >= WaitSeconds)
                {
                    this.Home();
                }

                return;
            }

            // Reaching OutSeconds ends the leg on every client independently, with no message.
            if (this.legAge >= OutSeconds)
            {
                this.Home();
                return;
            }

            // Gravity is applied to the velocity before the step is built, so this frame's segment
            // already curves.
            this.vel.y -= Gravity * dt;
            Vector2 a = this.pos;
            Vector2 b = this.pos + (this.vel * dt);

            // Only the owning client checks its own walk, and it deals the damage.
            if (this.isOwner)
            {
                // A foe anywhere along the step is taken before any surface, even a surface nearer
                // along the step.
                Player foe = this.FoeOn(a, b);
                if (foe != null)
                {
                    // Closest gives the point on this frame's step nearest the foe's centre, and
                    // the turn starts from there.
                    this.OwnerHitFoe(foe, Closest(foe.transform.position, a, b));
                    // pos is not advanced here because the local SbGyroTurn call inside OwnerTurn
                    // has already set the new position and velocity.
                    return;
                }
            }

            if (CastMap(a, b, out RaycastHit2D hit))
            {
                // Sits the ball 0.05 off the surface along its normal, so the next cast does not
                // start inside the collider.
                this.pos = hit.point + (hit.normal * 0.05f);
                if (this.isOwner)
                {
                    this.OwnerHitSurface(hit);
                }
                else
                {
                    // A non-owning client parks here. The owner's SbGyroTurn clears waiting, and
                    // if it does not come within WaitSeconds, StepOut sends the ball home.
                    this.waiting = true;
                    this.waitAge = 0f;
                }

                return;
            }

            this.pos = b;
            // Leaving the area that MapBounds.Contains accepts, with a margin of 12, ends the
            // outbound leg.
            if (!MapBounds.Contains(this.pos, 12f))
            {
                this.Home();
            }
        }

        private void StepHome(float dt)
        {
            Vector2 target = this.owner.transform.position;
            Vector2 toward = target - this.pos;
            float distance = toward.magnitude;

            // Steer toward the owner, never slower than half the return speed.
            float speed = ReturnSpeed;
            Vector2 want = distance > 0.001f ? (toward / distance) * speed : Vector2.zero;
            // Frame-rate independent smoothing toward the desired velocity. At 60 fps, 1 −
            // e^(−7·0.0167) ≈ 0.11, so about 11% of the gap closes each frame.
            this.vel = Vector2.Lerp(this.vel, want, 1f - Mathf.Exp(-7f * dt));
            // Comparing squared magnitudes avoids a square root. For example, with ReturnSpeed 30,
            // any speed under 15 is reset to exactly 15 along the line to the owner, or straight
            // up when the ball sits on the owner.
            if (this.vel.sqrMagnitude < speed * speed * 0.25f)
            {
                this.vel = (distance > 0.001f ? toward / distance : Vector2.up) * speed * 0.5f;
            }

            Vector2 a = this.pos;
            Vector2 b = this.pos + (this.vel * dt);
            // The catch distance. For example, a player radius of 1 gives 1 + 0.42 + 0.35 = 1.77.
            float size = Util.Players.Radius(this.owner) + Radius + CatchExtra;

            // The owner's own client decides when the ball is back. Every other client just holds it
            // at the owner until the catch arrives.
            bool met = Bullets.DistanceToSegment(target, a, b) <= size;
            if (this.isOwner)
            {
                Player foe = this.FoeOn(a, b);
                if (foe != null)
                {
                    // The clip does not stop the ball; legHits stops the same player being clipped
                    // again on this leg. At most one player is clipped per frame.
                    this.OwnerClip(foe);
                }

                // legAge was reset by Home or SbGyroTurn, so the forced catch comes
                // MaxReturnSeconds after the return leg began.
                if (met || this.legAge >= MaxReturnSeconds)
                {
                    this.OwnerCatch();
                    return;
                }
            }
            else if (met || this.hidden)
            {
                // Once the ball has met the owner, hidden keeps it parked on them each frame until
                // SbGyroCaught removes it or SbGyroTurn unhides it. Five seconds into the leg, it
                // removes itself.
                this.Hide();
                this.pos = target;
                if (this.legAge >= 5f)
                {
                    this.Gone();
                }

                return;
            }

            this.pos = b;
        }

        // Back to the owner from wherever it landed.
        private void Home()
        {
            // Resetting legAge starts the return-leg clocks. Clearing legHits lets the returning
            // ball clip players it already hit on the way out.
            this.back = true;
            this.waiting = false;
            this.legAge = 0f;
            this.legHits.Clear();
        }

        // An enemy the ball has not already passed through on this leg.
        private Player FoeOn(Vector2 a, Vector2 b)
        {
            // Returns the first qualifying player in the manager's list order, not the nearest
            // one.
            PlayerManager manager = PlayerManager.instance;
            if (manager == null || manager.players == null)
            {
                return null;
            }

            foreach (Player player in manager.players)
            {
                if (!SbAim.IsEnemy(this.owner, player) || this.legHits.Contains(player.playerID))
                {
                    continue;
                }

                if (Bullets.DistanceToSegment(player.transform.position, a, b)
                    <= Util.Players.Radius(player) + Radius)
                {
                    return player;
                }
            }

            return null;
        }

        /// <summary>
        /// Projects p onto segment ab with the parameter clamped to [0,1]. For example, a=(0,0),
        /// b=(4,0), p=(1,3) gives t=4/16=0.25, so the result is (1,0). A zero-length segment
        /// returns a.
        /// </summary>
        private static Vector2 Closest(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float lengthSquared = ab.sqrMagnitude;
            if (lengthSquared < 1e-8f)
            {
                return a;
            }

            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / lengthSquared);
            return a + (ab * t);
        }

        // The nearest map surface a move from a to b passes into. Triggers, players, projectiles and
        // guns are not surfaces and are skipped.
        private static bool CastMap(Vector2 a, Vector2 b, out RaycastHit2D best)
        {
            best = default(RaycastHit2D);
            Vector2 delta = b - a;
            float distance = delta.magnitude;
            if (distance < 0.0001f)
            {
                return false;
            }

            // The cast reaches 0.21 past the step, so a surface just ahead of the ball already
            // counts.
            int count = Physics2D.RaycastNonAlloc(a, delta / distance, RayHits,
                distance + 0.21f, Technique.TerrainMask);
            float nearest = float.MaxValue;
            for (int i = 0; i < count; i++)
            {
                RaycastHit2D hit = RayHits[i];
                Collider2D c = hit.collider;
                // Hits at distance zero come from a cast that starts inside a collider and are
                // skipped. The other checks keep only the nearest solid, non-player,
                // non-projectile, non-gun hit.
                if (c == null || c.isTrigger || hit.distance <= 0f || hit.distance >= nearest
                    || c.GetComponentInParent<Player>() != null
                    || c.GetComponentInParent<ProjectileHit>() != null
                    || Technique.IsGun(c))
                {
                    continue;
                }

                nearest = hit.distance;
                best = hit;
            }

            return nearest < float.MaxValue;
        }

        // ---- Walking the ball -----------------------------------------------------------------

        private void OwnerHitFoe(Player t, Vector2 at)
        {
            this.legHits.Add(t.playerID);
            // Pushes along the ball's heading, or from the ball toward the target when the ball is
            // nearly still.
            Vector2 from = this.vel.sqrMagnitude > 0.01f
                ? this.vel.normalized
                : ((Vector2)t.transform.position - this.pos).normalized;
            // Damage is dealt even through a block; only the lock, knock and twirl below depend on
            // blocking.
            SbNet.Damage(this.owner, t, Mathf.Max(0f, SbGyroCfg.Damage.Value) * SbAim.DamageScale(this.owner),
                from, false);

            // A blocking target still triggers the turn, but hitFoe stays false, so the catch gets
            // no hit bonus from it.
            if (!SbAim.Blocking(t))
            {
                // Unblocked, the Spin locks the target up, knocks it away and sets it twirling.
                this.hitFoe = true;
                // The lock lasts 0–2 s, and the twirl runs 0.3 s past it.
                float time = Mathf.Clamp(SbGyroCfg.SpinLock.Value, 0f, 2f);
                SbNet.Status(t, 0f, time, 0f, 0f);
                SbNet.Knock(t, from * Mathf.Max(0f, SbGyroCfg.SpinKnock.Value) + Vector2.up * 4f, false, 0.3f);
                SbGyroTwirl.Send(t, time + 0.3f);
            }

            // The turn's normal points from the target's centre to the contact point. If they
            // coincide, it falls back to the reverse of the push.
            Vector2 around = at - (Vector2)t.transform.position;
            this.OwnerTurn(at, from, around.sqrMagnitude > 0.0001f ? around.normalized : -from, FxFoe, t);
            SbLog.Once("gyro_hit", $"Gyro Zeppeli: the Spin hit player {t.playerID}.");
        }

        private void OwnerHitSurface(RaycastHit2D hit)
        {
            Vector2 dir = this.vel.sqrMagnitude > 0.01f ? this.vel.normalized : Vector2.down;

            // A networked, dynamic map box is flung and spun. Any other surface ripples instead.
            NetworkPhysicsObject box = hit.collider.GetComponentInParent<NetworkPhysicsObject>();
            PhotonView view = box != null ? box.GetComponent<PhotonView>() : null;
            Rigidbody2D body = box != null ? box.GetComponent<Rigidbody2D>() : null;
            // Only a body that has both a PhotonView and a dynamic Rigidbody2D is flung; kinematic
            // or static boxes ripple like any other surface.
            if (view != null && body != null && body.bodyType == RigidbodyType2D.Dynamic)
            {
                Vector2 around = hit.point - body.worldCenterOfMass;
                // The sign of the 2D cross product of lever arm and heading picks the spin
                // direction. For example, arm (1,0) with heading (0,−1) gives −1.
                float sense = around.x * dir.y - around.y * dir.x >= 0f ? 1f : -1f;
                Vector2 fling = dir * Mathf.Clamp(SbGyroCfg.BoxFling.Value, 0f, 60f) + Vector2.up * 5f;
                float spin = Mathf.Clamp(SbGyroCfg.BoxSpin.Value, 0f, 3000f) * sense;
                // Applied locally, then sent to the others; inside SbGyroBox only the view's owner
                // actually moves the body.
                SbGyroBox(view.ViewID, fling.x, fling.y, spin);
                if (Util.Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(SbGyroBall), nameof(SbGyroBox),
                        new object[] { view.ViewID, fling.x, fling.y, spin });
                }

                // A box hit replaces the ripple, so it deals no area damage.
                this.OwnerTurn(this.pos, dir, hit.normal, FxBox, null);
                SbLog.Once("gyro_box", "Gyro Zeppeli: the Spin flung a map box for the first time.");
                return;
            }

            this.Ripple(hit.point, hit.normal);
            this.OwnerTurn(this.pos, dir, hit.normal, FxRipple, null);
        }

        // The surface the Steel Ball spun against throws every enemy within its reach.
        private void Ripple(Vector2 at, Vector2 normal)
        {
            PlayerManager manager = PlayerManager.instance;
            if (manager == null || manager.players == null)
            {
                return;
            }

            float reach = Mathf.Clamp(SbGyroCfg.RippleRadius.Value, 0f, 12f);
            float damage = Mathf.Max(0f, SbGyroCfg.RippleDamage.Value) * SbAim.DamageScale(this.owner);
            // Line of sight is tested from 0.3 off the surface, so the surface itself does not
            // block the check.
            Vector2 over = at + (normal * 0.3f);
            foreach (Player player in manager.players)
            {
                if (!SbAim.IsEnemy(this.owner, player))
                {
                    continue;
                }

                Vector2 toward = (Vector2)player.transform.position - at;
                // Reach is measured to the edge of the player's body, not its centre.
                if (toward.magnitude > reach + Util.Players.Radius(player)
                    || !SbAim.Clear(over, player.transform.position))
                {
                    continue;
                }

                // Damage applies through blocks; the knock does not. The knock combines a pop
                // along the normal with 4 units away from the contact point.
                SbNet.Damage(this.owner, player, damage, normal, false);
                if (!SbAim.Blocking(player))
                {
                    SbNet.Knock(player, normal * Mathf.Max(0f, SbGyroCfg.RipplePop.Value)
                        + (toward.sqrMagnitude > 0.01f ? toward.normalized : normal) * 4f, false, 0.4f);
                }

                SbLog.Once("gyro_ripple", $"Gyro Zeppeli: the spinning surface threw player {player.playerID}.");
            }
        }

        private void OwnerTurn(Vector2 at, Vector2 dir, Vector2 normal, int fx, Player from)
        {
            // With bounces left, the ball ricochets and uses one up; at zero, this turn sends it
            // home.
            bool home = this.bounces <= 0;
            int bounces = this.bounces;
            Vector2 velocity;
            if (!home)
            {
                bounces--;
                // The player just struck is excluded, so a ricochet moves on to someone else.
                Player next = this.NextFoe(at, from);
                if (next != null)
                {
                    // A bounce ricochets at the nearest enemy in reach; with none, it reflects off
                    // the surface.
                    velocity = (((Vector2)next.transform.position - at).normalized) * ThrowSpeed;
                }
                else
                {
                    // For example, heading (1,−1)/√2 against a floor normal (0,1) reflects to
                    // (1,1)/√2. Without a usable normal, the ball reverses.
                    Vector2 fold = normal.sqrMagnitude > 0.01f ? Vector2.Reflect(dir, normal.normalized) : -dir;
                    velocity = fold.normalized * ThrowSpeed;
                }
            }
            else
            {
                Vector2 home0 = this.owner.transform.position;
                Vector2 around = home0 - at;
                Vector2 away = normal.sqrMagnitude > 0.01f ? normal.normalized : -dir;
                Vector2 toward = around.sqrMagnitude > 0.01f ? around.normalized : Vector2.up;
                // The return leg starts off the surface before curving in. For example,
                // ReturnSpeed 30 gives 18 along the normal plus 12 toward the owner, and StepHome
                // steers from there.
                velocity = (away * ReturnSpeed * 0.6f) + (toward * ReturnSpeed * 0.4f);
            }

            // The local call applies the same state change the other clients receive, and it snaps
            // their copies to this position.
            SbGyroTurn(this.ownerId, this.id, at.x, at.y, velocity.x, velocity.y, home, bounces, fx, normal.x, normal.y);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SbGyroBall), nameof(SbGyroTurn),
                    new object[] { this.ownerId, this.id, at.x, at.y, velocity.x, velocity.y,
                        home, bounces, fx, normal.x, normal.y });
            }

            // Must follow the SbGyroTurn call, which clears legHits; re-adding the struck player
            // keeps the new leg from hitting them at once.
            if (from != null)
            {
                this.legHits.Add(from.playerID);
            }
        }

        private Player NextFoe(Vector2 at, Player exclude)
        {
            PlayerManager manager = PlayerManager.instance;
            if (manager == null || manager.players == null)
            {
                return null;
            }

            float reach = Mathf.Clamp(SbGyroCfg.RicochetRange.Value, 2f, 40f);
            float best = reach * reach;
            Player pick = null;
            foreach (Player player in manager.players)
            {
                if (player == exclude || !SbAim.IsEnemy(this.owner, player))
                {
                    continue;
                }

                float d = ((Vector2)player.transform.position - at).sqrMagnitude;
                if (d <= best && SbAim.Clear(at, player.transform.position))
                {
                    best = d;
                    pick = player;
                }
            }

            return pick;
        }

        // The returning ball spins through someone on its way back.
        private void OwnerClip(Player t)
        {
            this.legHits.Add(t.playerID);
            Vector2 from = this.vel.sqrMagnitude > 0.01f ? this.vel.normalized : Vector2.up;
            // The return hit deals a clamped share of the throw damage. For example, Damage 40
            // with ReturnShare 0.5 and scale 1 deals 20.
            SbNet.Damage(this.owner, t, Mathf.Max(0f, SbGyroCfg.Damage.Value)
                * Mathf.Clamp01(SbGyroCfg.ReturnShare.Value) * SbAim.DamageScale(this.owner), from, false);
            if (!SbAim.Blocking(t))
            {
                SbNet.Knock(t, from * 5f, false, 0.3f);
            }

            Vector2 at = t.transform.position;
            // Effects are shown by a local call plus a message to the others.
            SbGyroClip(at.x, at.y);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SbGyroBall), nameof(SbGyroClip), new object[] { at.x, at.y });
            }
        }

        // The owner catches their own Steel Ball. Healing applies only with SbZeppeliHealingEffect,
        // with a bonus when the ball hit someone on the way out; the block refund always applies.
        private void OwnerCatch()
        {
            float heal = 0f;
            // The healing component is checked only on the owner's client; the result travels to
            // every client as a plain value.
            if (this.owner.GetComponent<SbZeppeliHealingEffect>() != null)
            {
                heal = Mathf.Max(0f, SbGyroCfg.CatchHeal.Value) + (this.hitFoe ? Mathf.Max(0f, SbGyroCfg.HitHeal.Value) : 0f);
            }

            float refund = Mathf.Clamp01(SbGyroCfg.CatchRefund.Value);
            // The local call ends this ball through Gone, which is why StepHome returns straight
            // after.
            SbGyroCaught(this.ownerId, this.id, heal, refund);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SbGyroBall), nameof(SbGyroCaught),
                    new object[] { this.ownerId, this.id, heal, refund });
            }
        }

        // ---- Network --------------------------------------------------------------------------

        // A ball arrived somewhere: everyone steers it to the same place along the same line.
        [UnboundRPC]
        public static void SbGyroTurn(int ownerID, int id, float x, float y, float vx, float vy,
            bool home, int bounces, int fx, float nx, float ny)
        {
            Vector2 at = new Vector2(x, y);
            // The effects play even when no matching ball is found on this client.
            SbGyroBall ball = Find(ownerID, id);
            if (ball != null)
            {
                ball.pos = at;
                ball.vel = new Vector2(vx, vy);
                ball.bounces = bounces;
                ball.back = home;
                ball.waiting = false;
                ball.legAge = 0f;
                ball.legHits.Clear();
                // Clears a hidden state left over from waiting at the owner, so a ball sent out
                // again becomes visible.
                ball.Unhide();
            }

            Vector2 normal = new Vector2(nx, ny);
            if (fx == FxFoe)
            {
                FoeFx(at);
            }
            else if (fx == FxRipple)
            {
                RippleFx(at, normal.sqrMagnitude > 0.01f ? normal.normalized : Vector2.up);
            }
            else if (fx == FxBox)
            {
                BoxFx(at);
            }
        }

        [UnboundRPC]
        public static void SbGyroCaught(int ownerID, int id, float heal, float refund)
        {
            // The ball is removed before the owner checks, so it disappears even when the owner is
            // already dead.
            SbGyroBall ball = Find(ownerID, id);
            if (ball != null)
            {
                ball.Gone();
            }

            Player owner = Util.Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead)
            {
                return;
            }

            try
            {
                // Every client applies the heal and refund to its own copy of the owner.
                if (heal > 0f && owner.data.healthHandler != null)
                {
                    owner.data.healthHandler.Heal(heal);
                }

                // Refund a share of the block cooldown, capped at a full cooldown.
                Block block = owner.data.block;
                if (refund > 0f && block != null)
                {
                    // For example, cooldown 4, counter 1 and refund 0.25 give min(4, 1 + 1) = 2.
                    block.counter = Mathf.Min(block.Cooldown(), block.counter + (refund * block.Cooldown()));
                }
            }
            catch (System.Exception exception)
            {
                SbLog.Warn("gyro_catch", "Steel Ball catch failed: " + exception.Message);
            }

            // No flash, ring or sound plays for an owner whose body is not visible.
            if (!BodyVisibility.Visible(owner))
            {
                return;
            }

            Vector2 at = owner.transform.position;
            Fx.Flash(at, 1.4f, SbColors.A(SbColors.Steel, 0.8f), 0.12f);
            Fx.Ring(at, 0.4f, Util.Players.Radius(owner) * 2.2f,
                SbColors.A(heal > 0f ? SbColors.Gold : SbColors.SpinGreen, 0.75f), 0.25f);
            Sfx.Play("sb_spin", 0.45f, 1.45f);
        }

        // A map box the Steel Ball spun up: its motion is applied by whichever client owns it.
        [UnboundRPC]
        public static void SbGyroBox(int viewID, float vx, float vy, float spin)
        {
            PhotonView view = PhotonView.Find(viewID);
            if (view == null)
            {
                return;
            }

            Rigidbody2D body = view.GetComponent<Rigidbody2D>();
            if (body == null)
            {
                return;
            }

            // Only the client that owns the PhotonView writes the motion, keeping a quarter of the
            // body's existing velocity. The spin effect below plays on every client that finds the
            // view.
            if (view.IsMine && body.bodyType == RigidbodyType2D.Dynamic)
            {
                body.WakeUp();
                body.velocity = new Vector2(vx, vy) + (body.velocity * 0.25f);
                body.angularVelocity = spin;
            }

            Fx.Spinner(Fx.RingSprite, body.worldCenterOfMass, 2.4f,
                SbColors.A(SbColors.SpinGreen, 0.7f), 0.5f, spin, 16);
        }

        [UnboundRPC]
        public static void SbGyroClip(float x, float y)
        {
            Vector2 at = new Vector2(x, y);
            Fx.Flash(at, 1.3f, SbColors.A(SbColors.Steel, 0.85f), 0.12f);
            Fx.Sparks(at, Vector2.up, 360f, 6, 4f, 10f, SbColors.SpinGreen, 0.22f, 0.1f);
            Sfx.Play("sb_spin", 0.5f, 1.3f);
        }

        // ---- Drawing --------------------------------------------------------------------------

        private static void FoeFx(Vector2 at)
        {
            Fx.Flash(at, 2.4f, SbColors.A(SbColors.SpinGreen, 0.9f), 0.18f);
            for (int i = 0; i < 3; i++)
            {
                // Three rings, each drawn with larger sizes and lower alpha (0.8, 0.6, 0.4) than
                // the one before.
                Fx.Ring(at, 0.2f + (i * 0.3f), 1.6f + (i * 0.9f),
                    SbColors.A(SbColors.SpinGreen, 0.8f - (i * 0.2f)), 0.22f + (i * 0.06f));
            }

            Fx.Sparks(at, Vector2.up, 360f, 10, 5f, 14f, SbColors.Steel, 0.3f, 0.12f);
            Sfx.Play("sb_spin", 0.85f, Random.Range(0.95f, 1.05f));
            Fx.Shake(Vector2.up * 0.6f);
        }

        private static void RippleFx(Vector2 at, Vector2 n)
        {
            // across is the surface tangent: the normal rotated a quarter turn. The sparks
            // alternate between its two sides, flung out in proportion to the ripple radius and
            // kicked along the normal.
            Vector2 across = new Vector2(n.y, -n.x);
            float reach = Mathf.Clamp(SbGyroCfg.RippleRadius.Value, 0f, 12f);
            Fx.Spinner(Fx.RingSprite, at, 1.8f, SbColors.A(SbColors.SpinGreen, 0.8f), 0.45f, 900f, 16);
            Fx.Ring(at, 0.3f, reach * 0.9f, SbColors.A(SbColors.Steel, 0.55f), 0.35f);
            for (int i = 0; i < 12; i++)
            {
                float side = i % 2 == 0 ? 1f : -1f;
                float far = Random.Range(0.6f, 1f);
                Fx.Spark(at + (across * side * 0.2f),
                    across * side * reach * 3f * far + (n * Random.Range(2f, 6f)),
                    0.12f, SbColors.A(i % 3 == 0 ? SbColors.Steel : SbColors.SpinGreen, 0.9f),
                    0.30f, 17);
            }

            Sfx.Play("sb_wreck", 0.55f, 0.8f);
            Fx.Shake(n * 0.7f);
        }

        private static void BoxFx(Vector2 at)
        {
            Fx.Flash(at, 2f, SbColors.A(SbColors.SpinGreen, 0.85f), 0.15f);
            Fx.Sparks(at, Vector2.up, 360f, 10, 5f, 12f, SbColors.Steel, 0.3f, 0.12f);
            Sfx.Play("sb_wreck", 0.7f, 1.1f);
        }

        // On clients that do not own the throw, a ball that has reached its owner is hidden while
        // the catch is on its way.
        private void Hide()
        {
            // Calling this again has no effect; Unhide mirrors it.
            if (this.hidden)
            {
                return;
            }

            this.hidden = true;
            if (this.body != null)
            {
                this.body.enabled = false;
            }
            if (this.ring != null)
            {
                this.ring.enabled = false;
            }
            if (this.glow != null)
            {
                this.glow.enabled = false;
            }
        }

        private void Unhide()
        {
            if (!this.hidden)
            {
                return;
            }

            this.hidden = false;
            if (this.body != null)
            {
                this.body.enabled = true;
            }
            if (this.ring != null)
            {
                this.ring.enabled = true;
            }
            if (this.glow != null)
            {
                this.glow.enabled = true;
            }
        }

        private void Draw()
        {
            // The position updates even while hidden, so Unhide reveals the ball in the right
            // place.
            this.transform.position = new Vector3(this.pos.x, this.pos.y, 0f);
            if (this.hidden)
            {
                return;
            }

            // The Ball spins endlessly, not just while it flies.
            if (this.body != null)
            {
                this.body.transform.rotation = Quaternion.Euler(0f, 0f, -this.clock * 1100f);
            }

            if (this.ring != null)
            {
                // The ring pulses its size by ±15% and is squashed to 45% of its height.
                float flutter = 1.25f * (1f + (0.15f * Mathf.Sin(this.clock * 25f)));
                this.ring.transform.localScale = new Vector3(flutter, flutter * 0.45f, 1f);
                this.ring.transform.rotation = Quaternion.Euler(0f, 0f, this.clock * 600f);
            }

            if (this.glow != null)
            {
                this.glow.color = SbColors.A(SbColors.SpinGreen,
                    0.30f + (0.12f * Mathf.Sin(this.clock * 11f)));
            }

            // A trail spark is emitted every 0.03 s, wobbling sideways across the heading and
            // drifting backward from it.
            this.trailTimer -= Time.deltaTime;
            if (this.trailTimer > 0f)
            {
                return;
            }

            this.trailTimer = 0.03f;
            Vector2 forward = this.vel.sqrMagnitude > 0.01f ? this.vel.normalized : Vector2.right;
            Vector2 across = new Vector2(-forward.y, forward.x);
            Fx.Spark(this.pos + (across * Mathf.Sin(this.clock * 30f) * 0.3f),
                (-forward * 3f) + across * (Mathf.Cos(this.clock * 30f) * 3f),
                0.1f, SbColors.A(SbColors.SpinGreen, 0.85f), 0.22f, 17);
        }
    }
}
