/*
 * Simulates one spinning clacker on this machine. Spawn builds its sprites and adds it to a shared
 * static list, then each frame Update drives Tick, which moves it, bounces it off terrain, tests
 * enemy hits along the step and redraws it. Every machine runs its own copy of the same flight,
 * but only the copy whose isOwner flag is set deals damage and reports hits and catches through
 * PbClackerEffect. Those handlers call Remove by owner and clacker id on every machine. Non-owner
 * copies hide where they would hit or catch and wait up to 0.6 s for that removal, and OnDestroy
 * takes the instance out of the list and deletes its sprites.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Util;
using Visuals = StandverseCards.Util.Visuals;

namespace StandverseCards.Sections.PhantomBlood
{
    /// <summary>
    /// One thrown clacker in flight, mirrored on every client: a glowing spinning pair of balls on a cord, falling
    /// under gravity and bouncing off the terrain. Only the owner's copy deals damage; the others hide on a hit.
    /// A Boomerang clacker flies out and then homes back to the owner, whose copy reports the catch.
    /// </summary>
    public class PbClacker : MonoBehaviour
    {
        /// <summary>
        /// Extra distance beyond the target's radius that still counts as a hit against the step
        /// segment.
        /// </summary>
        private const float HitReach = 0.75f;
        /// <summary>
        /// Distance from the centre to each ball, so the balls sit 1.1 apart; Spawn also reuses it
        /// as the glow alpha.
        /// </summary>
        private const float Arm = 0.55f;
        /// <summary>
        /// Every live clacker on this machine; Remove and ClearAll search it, and OnDestroy takes
        /// each instance out again.
        /// </summary>
        private static readonly List<PbClacker> All = new List<PbClacker>();
        /// <summary>
        /// Enemy ids already struck on the outward leg, with hitBack for the return leg, so a
        /// boomerang can hit each enemy once per leg.
        /// </summary>
        private readonly HashSet<int> hitOut = new HashSet<int>();
        private readonly HashSet<int> hitBack = new HashSet<int>();
        private Player owner;
        private int ownerId;
        private int cid;
        private int bounces;
        /// <summary>
        /// hidden marks a non-owner copy that has stopped flying and is waiting to be removed.
        /// </summary>
        private bool isOwner, boomerang, returning, hidden;
        private Vector2 pos, vel;
        /// <summary>
        /// age counts seconds since Spawn, spin is the draw angle in degrees, trail counts down to
        /// the next spark emission, and hiddenFor times a hidden copy.
        /// </summary>
        private float age, life, spin, trail, hiddenFor;
        private SpriteRenderer ballA, ballB, cord, glowA, glowB;

        /// <summary>
        /// Speed is floored at 5 and life at 0.3 s, so a zero config value still gives a visible
        /// throw. PbClackerThrow passes a unit dir, so the start speed equals the configured value,
        /// and the closing Draw places the sprites before the first Update.
        /// </summary>
        internal static void Spawn(Player owner, int cid, Vector2 from, Vector2 dir, bool boomerang)
        {
            GameObject go = new GameObject("SV_PbClacker");
            PbClacker c = go.AddComponent<PbClacker>();
            c.owner = owner;
            c.ownerId = owner.playerID;
            c.cid = cid;
            c.isOwner = Util.Players.IsLocal(owner.data);
            c.boomerang = boomerang;
            c.pos = from;
            c.vel = dir * Mathf.Max(5f, PbCfg.CvSpeed.Value);
            c.life = Mathf.Max(0.3f, PbCfg.CvSeconds.Value);
            // Falls back to the shared dot sprite when the named sprite is not found.
            Sprite sp = Fx.Sprite("pb_clacker", 0.5f, 0.5f) ?? Visuals.DotSprite;
            c.cord = Fx.MakeSprite("SV_PbClackerCord", Fx.BeamSprite, PbColors.A(PbColors.RippleHot, 0.9f), 15, null);
            c.glowA = Fx.MakeSprite("SV_PbClackerGlow", Visuals.GlowSprite, PbColors.A(PbColors.Ripple, Arm), 15, null);
            c.glowB = Fx.MakeSprite("SV_PbClackerGlow", Visuals.GlowSprite, PbColors.A(PbColors.Ripple, Arm), 15, null);
            c.ballA = Fx.MakeSprite("SV_PbClackerBall", sp, Color.white, 16, null);
            c.ballB = Fx.MakeSprite("SV_PbClackerBall", sp, Color.white, 16, null);
            All.Add(c);
            c.Draw();
        }

        /// <summary>Retire one owner's clacker on this machine.</summary>
        internal static void Remove(int ownerId, int cid)
        {
            // Loops over a copy so the list can change while clackers are destroyed; both ids must
            // match because clacker ids are numbered per owner.
            foreach (PbClacker c in All.ToArray())
            {
                if (c != null && c.ownerId == ownerId && c.cid == cid)
                {
                    Destroy(c.gameObject);
                }
            }
        }

        /// <summary>Removes every clacker in flight.</summary>
        internal static void ClearAll()
        {
            foreach (PbClacker c in All.ToArray())
            {
                if (c != null)
                {
                    Destroy(c.gameObject);
                }
            }
            // Destroy takes effect at the end of the frame, so the list is emptied here at once
            // and the later OnDestroy calls find nothing to remove.
            All.Clear();
        }

        private void Update()
        {
            try
            {
                // A failing flight logs a warning and destroys the clacker rather than throwing
                // again every frame.
                Tick(Time.deltaTime);
            }
            catch (System.Exception ex)
            {
                PbLog.WarnOnce("clacker", "Clacker flight failed: " + ex.Message);
                Destroy(gameObject);
            }
        }

        private void Tick(float dt)
        {
            age += dt;
            // Plain clackers end at life, while boomerangs get up to 2.5 times life to come home;
            // for example, a life of 2 s gives a hard cap of 5 s.
            if (owner == null || (!boomerang && age >= life) || age >= life * 2.5f)
            {
                Burst(pos);
                return;
            }
            // A hidden copy neither moves nor hit-tests; it waits for the owner's hit or catch
            // message to remove it and destroys itself after 0.6 s otherwise.
            if (hidden)
            {
                hiddenFor += dt;
                if (hiddenFor > 0.6f)
                {
                    Destroy(gameObject);
                }
                return;
            }
            // The outward leg lasts at least 0.1 s before the boomerang turns home.
            if (boomerang && !returning && age >= Mathf.Max(0.1f, PbCfg.CbOut.Value))
            {
                returning = true;
            }
            Vector2 step;
            if (returning)
            {
                Vector2 to = (Vector2)owner.transform.position - pos;
                float dist = to.magnitude;
                // Coming within reach of the owner counts as a catch, and missing data also goes
                // through Catch. A dead owner simply drops the clacker.
                if (dist < Util.Players.Radius(owner) + 0.6f || owner.data == null || owner.data.dead)
                {
                    if (owner.data != null && owner.data.dead)
                    {
                        Destroy(gameObject);  // owner died mid-flight: nothing to catch it
                        return;
                    }
                    Catch();
                    return;
                }
                float rs = Mathf.Max(5f, PbCfg.CbReturnSpeed.Value);
                // Steers the velocity toward the owner at return speed, changing it by at most
                // rs*5 per second: with rs 20 that is 100 units/s per second, about 1.7 per 60 Hz
                // frame.
                vel = Vector2.MoveTowards(vel, to / dist * rs, rs * 5f * dt);
            }
            else
            {
                // Gravity pulls only on the outward leg; a negative config value counts as zero.
                vel += Vector2.down * Mathf.Max(0f, PbCfg.CvGravity.Value) * dt;
            }
            step = vel * dt;
            float len = step.magnitude;
            Vector2 hit, normal;
            // Terrain is cast only while outbound, and the ray reaches 0.25 past the step so
            // contact is found slightly early.
            if (!returning && len > 0.0001f && Technique.CastTerrainHit(pos, step / len, len + 0.25f, out hit, out normal))
            {
                bounces++;
                Fx.Sparks(hit, normal, 100f, 6, 4f, 10f, PbColors.RippleHot, 0.2f, 0.09f);
                // With CvBounces 2, the third terrain contact ends a plain clacker at the hit
                // point or sends a boomerang home.
                if (bounces > Mathf.Max(0, PbCfg.CvBounces.Value))
                {
                    if (!boomerang)
                    {
                        Burst(hit);
                        return;
                    }
                    returning = true;  // boomerang goes home off the terrain
                }
                else
                {
                    // Reflects the velocity with a 10% speed loss and lifts the clacker 0.3 off
                    // the surface; zeroing step keeps it in place for this frame.
                    vel = Vector2.Reflect(vel, normal) * 0.9f;
                    pos = hit + normal * 0.3f;
                    step = Vector2.zero;
                }
            }
            Vector2 nxt = pos + step;
            // A true result means the clacker was spent or hidden, so it must not move or redraw
            // this frame.
            if (CheckHits(pos, nxt))
            {
                return;
            }
            pos = nxt;
            // With a margin of 12 outside the map, an outbound boomerang turns home, a plain
            // clacker is destroyed without a burst, and a returning boomerang keeps flying.
            if (!MapBounds.Contains(pos, 12f))
            {
                if (boomerang && !returning)
                {
                    returning = true;  // left the map: head home
                }
                else if (!boomerang)
                {
                    Destroy(gameObject);
                    return;
                }
            }
            Draw();
        }

        /// <summary>Enemy-hit test along this step.</summary>
        private bool CheckHits(Vector2 a, Vector2 b)
        {
            HashSet<int> done = returning ? hitBack : hitOut;
            foreach (Player c in PbAim.Enemies(owner))
            {
                // Measures distance to the whole step segment, so a fast clacker cannot skip past
                // a target between frames.
                if (done.Contains(c.playerID) || Bullets.DistanceToSegment(c.transform.position, a, b) >
                    Util.Players.Radius(c) + HitReach)
                {
                    continue;
                }
                done.Add(c.playerID);
                // Every copy records the id, but only the owner's copy deals damage. A remote
                // plain clacker hides at once, while a remote boomerang keeps flying so its path
                // matches the owner's.
                if (isOwner)
                {
                    if (OwnerHit(c, b - a))
                    {
                        return true;  // clacker spent (boomerang stays in flight)
                    }
                }
                else if (!boomerang)
                {
                    hidden = true;  // the owner's copy decides the single hit
                    Show(false);
                    return true;
                }
            }
            return false;
        }

        private bool OwnerHit(Player target, Vector2 move)
        {
            // Falls back to the velocity direction when the step is too short to normalise.
            Vector2 dir = move.sqrMagnitude > 0.0001f ? move.normalized : vel.normalized;
            Gun gun = owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null;
            bool hamon = owner.GetComponent<PbHamonEffect>() != null;
            // The multipliers stack. For example, base 20 with scale 1, Hamon bonus 1.5, boomerang
            // 0.8 and vampire 2 gives 20*1.5*0.8*2 = 48; the vampire factor needs Hamon and is
            // floored at 1.
            float damage = Mathf.Max(0f, PbCfg.CvDamage.Value) * Technique.DamageScale(gun);
            if (hamon)
            {
                damage *= Mathf.Max(0f, PbCfg.CvHamonBonus.Value);
            }
            if (boomerang)
            {
                damage *= Mathf.Max(0f, PbCfg.CbDamage.Value);
            }
            if (hamon && PbVamp.SunWeak(target))
            {
                damage *= Mathf.Max(1f, PbCfg.HbVampire.Value);
            }
            // Blocking is read before the damage call; a blocking target still goes through Damage
            // but gets no knockback.
            bool blocked = PbAim.IsBlocking(target);
            PbAim.Damage(owner, target, dir, damage);
            if (!blocked)
            {
                // Tilts the knockback upward: dir (1,0) becomes about (0.94, 0.33) before it is
                // scaled by CvLaunch.
                PbNet.Launch(target, (dir + Vector2.up * 0.35f).normalized * Mathf.Max(0f, PbCfg.CvLaunch.Value));
            }
            bool gone = !boomerang;
            Vector2 at = target.transform.position;
            // Runs the hit handler here and on the other machines; when gone is set, each of them,
            // this one included, removes the clacker by owner and id.
            PbClackerEffect.PbClackerHit(ownerId, cid, target.playerID, at.x, at.y, gone);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(PbClackerEffect), "PbClackerHit",
                    ownerId, cid, target.playerID, at.x, at.y, gone);
            }
            PbLog.Once("clacker_hit", "Clacker hit player " + target.playerID + " for " + damage.ToString("0") +
                (blocked ? " (blocked)" : "") + ".");
            return gone;
        }

        /// <summary>Reached the owner: the owner's copy reports the catch, the other copies hide.</summary>
        private void Catch()
        {
            if (isOwner)
            {
                // The local call removes this clacker through Remove and refills Hamon, and the
                // RPC does the same on the other machines.
                PbClackerEffect.PbClackerCatch(ownerId, cid);
                if (Util.Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(PbClackerEffect), "PbClackerCatch", ownerId, cid);
                }
                PbLog.Once("catch", "Clacker Boomerang: caught the clackers (Hamon breath refilled).");
            }
            else
            {
                hidden = true;  // the owner's copy reports the catch
                Show(false);
            }
        }

        /// <summary>End of the line: a small puff, gone.</summary>
        private void Burst(Vector2 at)
        {
            Fx.Flash(at, 1.6f, PbColors.A(PbColors.Ripple, 0.7f), 0.12f);
            Fx.Sparks(at, Vector2.up, 360f, 6, 3f, 8f, PbColors.Steel, 0.25f, 0.09f);
            Destroy(gameObject);
        }

        private void Show(bool on)
        {
            foreach (SpriteRenderer sr in new[] { ballA, ballB, cord, glowA, glowB })
            {
                if (sr != null)
                {
                    sr.enabled = on;
                }
            }
        }

        private void Draw()
        {
            // Spin rate in degrees per second: 1100 on the way out and -1300 on the way home.
            spin += Time.deltaTime * (returning ? -1300f : 1100f);  // twirl the other way going home
            float a = spin * Mathf.Deg2Rad;
            Vector2 off = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * Arm;
            Vector2 p1 = pos + off, p2 = pos - off;
            Place(ballA, p1, 0.5f);
            Place(ballB, p2, 0.5f);
            // The glows are drawn larger (1.1) than the balls (0.5) at the same points.
            Place(glowA, p1, 1.1f);
            Place(glowB, p2, 1.1f);
            if (cord != null)
            {
                Fx.Stretch(cord, p1, p2, 0.08f);
            }
            // Emits a pair of sparks every 0.03 s, trailing opposite the velocity; boomerangs add
            // a ring on about 35% of emissions.
            trail -= Time.deltaTime;
            if (trail <= 0f)
            {
                trail = 0.03f;  // spark trail off both balls
                Fx.Spark(p1, -vel * 0.1f, 0.1f, PbColors.RippleHot, 0.2f, 14);
                Fx.Spark(p2, -vel * 0.1f, 0.1f, PbColors.Ripple, 0.2f, 14);
                if (boomerang && Random.value < 0.35f)
                {
                    Fx.Ring(pos, 0.3f, 1.4f, PbColors.A(PbColors.Ripple, 0.4f), 0.2f);
                }
            }
        }

        /// <summary>
        /// A null renderer is skipped, so drawing never throws on a missing sprite.
        /// </summary>
        private static void Place(SpriteRenderer sr, Vector2 at, float size)
        {
            if (sr == null)
            {
                return;
            }
            sr.transform.position = new Vector3(at.x, at.y, 0f);
            sr.transform.localScale = new Vector3(size, size, 1f);
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // The five sprite objects are destroyed together with the clacker.
            foreach (SpriteRenderer sr in new[] { ballA, ballB, cord, glowA, glowB })
            {
                if (sr != null)
                {
                    Destroy(sr.gameObject);
                }
            }
        }
    }
}
