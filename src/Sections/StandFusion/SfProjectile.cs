/*
 * Spawns scripted projectiles that every client simulates itself from the same kind, origin and
 * velocity, so only the launch and the end need messages. Launch takes an id from this client's
 * counter and runs SfProjRpc locally and on the other clients; the pair of owner ID and id names
 * one projectile on every client. Only the owner's client tests players, applies damage and, for a
 * shot that stops on a hit, sends SfProjEndRpc. Other clients handle only terrain, lifetime and
 * drawing. The static list of live projectiles lets ClearAll and the end RPC find them, and End
 * removes and destroys each one once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.StandFusion
{
    /// A deterministic projectile. Spawned identically on everyone (flight is
    /// pure math from the same origin and velocity); hits and endings are
    /// RPC'd by the shot's owner. Freezes during time stop like every other
    /// projectile.
    public class SfProjectile : MonoBehaviour
    {
        internal const int Knife = 0, Wave = 3;

        /// <summary>
        /// The list of live projectiles is shared by all instances on this client.
        /// </summary>
        private static readonly List<SfProjectile> All = new();
        /// <summary>
        /// The counter is local to each client, so an id is unique only together with the owner's
        /// player ID.
        /// </summary>
        private static int nextId = 1;

        private Player owner;
        private int ownerId, id, kind;
        private bool isOwner, pierceFoes, orient, ended;
        private Vector2 pos, vel;
        private float damage, age, life, radius, homing, size;
        private float sparkTimer, spin;
        /// <summary>
        /// Holds the IDs of players already hit, so a piercing wave damages each player at most
        /// once.
        /// </summary>
        private readonly HashSet<int> hitIds = new();
        private Color glowColor, trailColor;
        private SpriteRenderer body, glow;

        internal static void Launch(Player owner, int kind, Vector2 from, Vector2 velocity, float damage)
        {
            if (owner == null || owner.data == null)
            {
                return;
            }

            // The id is taken before either call, so the local copy and the remote copies store
            // the same pair.
            int id = nextId++;
            SfProjRpc(owner.playerID, id, kind, from.x, from.y, velocity.x, velocity.y, damage);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SfProjectile), nameof(SfProjRpc),
                    owner.playerID, id, kind, from.x, from.y, velocity.x, velocity.y, damage);
            }
        }

        internal static void ClearAll()
        {
            // Destroys every tracked projectile and then empties the list.
            foreach (SfProjectile p in All.ToArray())
            {
                if (p != null)
                {
                    Destroy(p.gameObject);
                }
            }

            All.Clear();
        }

        [UnboundRPC]
        public static void SfProjRpc(int ownerID, int pid, int kind, float x, float y,
            float vx, float vy, float damage)
        {
            Player owner = Players.ById(ownerID);
            // When the owner cannot be found on this client, no copy is spawned here, and a later
            // end RPC for it finds nothing.
            if (owner == null || owner.data == null)
            {
                return;
            }

            GameObject go = new("SV_SfProjectile");
            SfProjectile p = go.AddComponent<SfProjectile>();
            p.owner = owner;
            p.ownerId = ownerID;
            p.id = pid;
            p.kind = kind;
            // This flag picks the one client that runs player hit tests and sends end messages for
            // this projectile.
            p.isOwner = Players.IsLocal(owner.data);
            p.pos = new Vector2(x, y);
            // Velocity is set before Setup because the Wave lifetime is computed from its speed.
            p.vel = new Vector2(vx, vy);
            p.damage = damage;
            p.Setup();
            All.Add(p);
            go.transform.position = p.pos;
        }

        [UnboundRPC]
        public static void SfProjEndRpc(int ownerID, int pid, float x, float y)
        {
            // Searches the list linearly. A projectile that has already ended, or was never found,
            // is ignored.
            foreach (SfProjectile p in All)
            {
                if (p != null && p.ownerId == ownerID && p.id == pid && !p.ended)
                {
                    // The projectile snaps to the position the owner reported before the impact
                    // effect plays, so the sparks appear where the owner saw the hit.
                    p.pos = new Vector2(x, y);
                    p.End(true, false);
                    return;
                }
            }
        }

        private void Setup()
        {
            string sprite = "sf_knife";
            switch (kind)
            {
                case Knife:
                    sprite = "sf_knife";
                    size = 0.95f;
                    radius = 0.32f;
                    life = 1.8f;
                    // The knife turns toward a target at up to 160° per second; Steer applies
                    // this.
                    homing = 160f;
                    orient = true;
                    glowColor = SfColors.A(SfColors.Chrono, 0.55f);
                    trailColor = SfColors.A(SfColors.Gold, 0.85f);
                    break;
                case Wave:
                    sprite = "sf_wave";
                    size = 1.5f;
                    radius = 0.8f;
                    orient = true;
                    pierceFoes = true;
                    // Lifetime is range divided by speed: range 12 at speed 20 lives 0.6 s. Speed
                    // is floored at 5, so at most 30 / 5 = 6 s.
                    life = Mathf.Clamp(SfCfg.KrWaveRange.Value, 2f, 30f) / Mathf.Max(5f, vel.magnitude);
                    glowColor = SfColors.A(SfColors.Kyber, 0.65f);
                    trailColor = SfColors.A(new Color(0.8f, 0.92f, 1f), 0.8f);
                    break;
            }

            glow = Fx.MakeSprite("SV_SfProjGlow", Visuals.GlowSprite, glowColor, 14, transform);
            // The glow is drawn at 1.8 times the body's size.
            glow.transform.localScale = Vector3.one * size * 1.8f;
            // When the sprite is not found, a plain dot is shown instead.
            Sprite art = Fx.Sprite(sprite, 0.5f, 0.5f) ?? Visuals.DotSprite;
            body = Fx.MakeSprite("SV_SfProjBody", art, Color.white, 17, transform);
            body.transform.localScale = Vector3.one * size;
            Draw();
        }

        /// Frozen like other projectiles when the world stops, except the shot
        /// that opened the stop holds a few frames so the first frame of the
        /// pause still shows it leaving the barrel.
        private bool Held()
        {
            // When time is not stopped, or there is no owner, the projectile is never held.
            if (!TimeStop.Active || owner == null)
            {
                return false;
            }

            if (TimeStop.IsFrozen(owner))
            {
                return true;
            }

            // While its owner is starting a stop, the shot keeps flying until it is 0.12 s old,
            // then holds. Age counts only moving time.
            return TimeStop.IsStopping(owner) && age >= 0.12f;
        }

        private void Update()
        {
            if (ended)
            {
                return;
            }

            try
            {
                Step();
            }
            catch (Exception e)
            {
                SfLog.Warn("proj_step", "Projectile: " + e.Message);
                // When Step throws, the projectile ends without impact effects, so the same error
                // does not repeat every frame.
                End(false, false);
            }
        }

        private void Step()
        {
            if (Held())
            {
                // While held, the projectile is only redrawn; age does not advance, so its
                // lifetime pauses too.
                Draw();
                return;
            }

            float dt = TimeHandler.deltaTime;
            // With no game time passing, the projectile neither moves nor redraws.
            if (dt <= 0f)
            {
                return;
            }

            age += dt;
            // Running out of lifetime ends the projectile quietly, with no impact effect.
            if (age >= life)
            {
                End(false, false);
                return;
            }

            if (homing > 0f)
            {
                Steer(dt);
            }

            Vector2 next = pos + vel * dt;
            Vector2 delta = next - pos;
            float travel = delta.magnitude;
            // The terrain cast covers this frame's step plus 0.05 units. The minimum-travel check
            // avoids dividing by a zero length.
            if (travel > 0.0001f && Technique.CastTerrainHit(pos, delta / travel, travel + 0.05f,
                out Vector2 hitPoint, out _))
            {
                pos = hitPoint;
                End(true, false);
                return;
            }

            if (kind == Wave)
            {
                // A Wave erases bullets in a 0.75-radius capsule along its step. Every client does
                // this itself.
                Bullets.EraseInCapsule(pos, next, 0.75f, owner, SfColors.Kyber);
            }

            // Only the owner checks players. After a stopping hit the object is already ended, so
            // moving and drawing are skipped.
            if (isOwner && CheckPlayers(pos, next))
            {
                return;
            }

            pos = next;
            Draw();
            Trail();
        }

        private void Steer(float dt)
        {
            // At speeds below 1 there is no steering.
            if (vel.magnitude < 1f)
            {
                return;
            }

            Player target = SfAim.Nearest(owner, pos, 40f, false);
            // With no target found, the projectile flies straight this frame.
            if (target == null)
            {
                return;
            }

            Vector2 toTarget = (Vector2)target.transform.position - pos;
            // Velocity turns by the angle to the target, clamped to homing × dt degrees, and keeps
            // its speed. At 160 and dt 0.02 the turn is at most 3.2°, so a target 30° off gets
            // only 3.2° this frame.
            float turn = homing * dt;
            float ang = Mathf.Clamp(Vector2.SignedAngle(vel, toTarget), -turn, turn) * Mathf.Deg2Rad;
            float s = Mathf.Sin(ang), c = Mathf.Cos(ang);
            vel = new Vector2(vel.x * c - vel.y * s, vel.x * s + vel.y * c);
        }

        private bool CheckPlayers(Vector2 from, Vector2 to)
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null)
            {
                return false;
            }

            foreach (Player other in pm.players)
            {
                // Players that are not enemies of the owner, or have already been hit, are
                // skipped.
                if (!SfNet.IsEnemy(owner, other) || hitIds.Contains(other.playerID))
                {
                    continue;
                }

                // Tests the whole swept segment rather than one point, so a fast shot cannot pass
                // through a player between frames. It hits when the distance is within both radii
                // added together.
                float hitRadius = radius + Players.Radius(other);
                if (Bullets.DistanceToSegment(other.transform.position, from, to) > hitRadius)
                {
                    continue;
                }

                hitIds.Add(other.playerID);
                OnHitPlayer(other);
                if (!pierceFoes)
                {
                    // A stopping hit ends at the midpoint of this frame's step.
                    pos = Vector2.Lerp(from, to, 0.5f);
                    // Other clients are told where it ended. The owner ends its own copy directly
                    // below.
                    if (Players.Networked)
                    {
                        NetworkingManager.RPC_Others(typeof(SfProjectile), nameof(SfProjEndRpc),
                            ownerId, id, pos.x, pos.y);
                    }

                    End(true, true);
                    return true;
                }
            }

            return false;
        }

        private void OnHitPlayer(Player t)
        {
            // Damage and knockback point along the flight path. A near-zero velocity falls back to
            // straight down.
            Vector2 dir = vel.sqrMagnitude > 0.01f ? vel.normalized : Vector2.down;
            switch (kind)
            {
                case Knife:
                    // Knockback is applied only when SfNet.Damage returns true.
                    if (SfNet.Damage(owner, t, dir, damage))
                    {
                        SfNet.Launch(t, dir * 3f, 0.1f, false);
                    }

                    SfLog.Once("knife_hit", "Za Warudo Stopwatch: a knife hit an enemy for the first time.");
                    break;
                case Wave:
                    if (SfNet.Damage(owner, t, dir, damage))
                    {
                        SfNet.Launch(t, dir * 10f + Vector2.up * 4f, 0.3f, false);
                    }

                    SfLog.Once("wave_hit", "Kyber Rapier: the kyber wave hit an enemy for the first time.");
                    break;
            }
        }

        private void End(bool impact, bool byOwnerHit)
        {
            // Guards against ending twice, whether from a hit, the end RPC, terrain, lifetime or
            // an exception.
            if (ended)
            {
                return;
            }

            ended = true;
            All.Remove(this);
            if (impact)
            {
                ImpactFx();
            }

            Destroy(gameObject);
        }

        private void ImpactFx()
        {
            switch (kind)
            {
                case Knife:
                    // Knife sparks fly back against the motion in a 140° cone; Wave sparks fly
                    // forward in a 90° cone.
                    Fx.Sparks(pos, -vel, 140f, 6, 3f, 8f, SfColors.A(SfColors.Gold, 0.9f), 0.25f, 0.12f);
                    Fx.Star(pos, 0.9f, SfColors.A(Color.white, 0.9f), 0.15f);
                    break;
                case Wave:
                    Fx.Sparks(pos, vel, 90f, 8, 3f, 9f, SfColors.A(SfColors.Kyber, 0.9f), 0.25f, 0.12f);
                    break;
            }
        }

        private void Draw()
        {
            transform.position = new Vector3(pos.x, pos.y, 0f);
            if (body == null)
            {
                return;
            }

            // Oriented kinds face their velocity. Otherwise, or when nearly still, the body spins
            // 360° per second.
            if (orient && vel.sqrMagnitude > 0.01f)
            {
                body.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg);
            }
            else
            {
                spin += Time.deltaTime * 360f;
                body.transform.rotation = Quaternion.Euler(0f, 0f, spin);
            }
        }

        private void Trail()
        {
            sparkTimer -= Time.deltaTime;
            if (sparkTimer > 0f)
            {
                return;
            }

            // Wave trail sparks come every 0.015 s and knife sparks every 0.03 s. Each is placed
            // behind the projectile, scaled by its size.
            sparkTimer = kind == Wave ? 0.015f : 0.03f;
            Vector2 back = vel.sqrMagnitude > 0.01f ? -vel.normalized : Vector2.up;
            Fx.Spark(pos + back * size * 0.4f, back * 2f + UnityEngine.Random.insideUnitCircle,
                0.12f + size * 0.08f, trailColor, 0.25f, 16);
        }
    }
}
