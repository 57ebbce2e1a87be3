/*
 * Simulates and draws steel balls, homing satellites and crawling spin holes, each a MonoBehaviour
 * kept in a static registry that the query helpers scan. The casting client calls Launch, which
 * reserves an id, builds its own copy through SbOrbSpawn and Create, and sends the same spawn call
 * to the other clients. Every client then advances its copy in Update. Ballistic orbs fall and
 * home, while crawlers fly as a nail until they land and then follow terrain normals toward a
 * target's footing. On contact only the owner applies effects and broadcasts SbOrbGone; other
 * clients hide their copy until that event removes it.
 */
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.SteelBallRun
{
    // A live orb. Motion and damage are decided on the casting client; every
    // other client receives only spawn/gone events and runs the same travel
    // simulation visually. Crawl steps are micro-steps (<=0.3 units) and the
    // anchor lifts 0.12 before every lookup.
    public class SbOrb : MonoBehaviour
    {
        /// <summary>
        /// Every orb alive on this client. Create adds to it and OnDestroy removes from it, so
        /// entries can be briefly stale between a Destroy call and the end of the frame.
        /// </summary>
        private static readonly List<SbOrb> All = new List<SbOrb>();
        /// <summary>
        /// Last id handed out by ReserveIds on this client. Ids are only unique per owner, which is
        /// why lookups pair them with the owner's player id.
        /// </summary>
        private static int counter;
        /// <summary>
        /// Height the crawl anchor is raised along the normal before each terrain cast, so the cast
        /// starts clear of the surface it stands on.
        /// </summary>
        private const float Lift = 0.12f;
        /// <summary>
        /// Longest single crawl move; it is also the minimum distance off a floor's level that
        /// keeps a crawler moving when it is on the target's row.
        /// </summary>
        private const float SubStep = 0.3f;
        private const float Level = 0.5f;
        /// <summary>
        /// Seconds after a corner or landing during which ChooseWay will not reverse the crawl.
        /// </summary>
        private const float CornerCommit = 0.35f;
        /// <summary>
        /// Seconds after a reversal during which a further reversal halts the crawler instead of
        /// flipping it.
        /// </summary>
        private const float TurnBackGap = 0.8f;
        /// <summary>
        /// Reach of the wall check in ChooseWay; Preset also reuses it as the visual size of a
        /// hole.
        /// </summary>
        private const float WallAhead = 1.2f;
        private const float NailFlightSpeed = 42f;
        private const float NailFlightSeconds = 0.9f;
        /// <summary>
        /// Minimum spacing between scar spinners left by a moving hole; Preset also uses it as the
        /// wreck ball's hit radius.
        /// </summary>
        private const float ScarGap = 0.55f;
        // Probe directions for finding a player's footing.
        private static readonly Vector2[] FootProbe =
        {
            Vector2.down, Vector2.left, Vector2.right, Vector2.up,
            new Vector2(-0.7071f, -0.7071f), new Vector2(0.7071f, -0.7071f),
            new Vector2(-0.7071f, 0.7071f), new Vector2(0.7071f, 0.7071f)
        };
        /// <summary>
        /// Owner is the casting player; target is re-picked whenever it is missing or no longer an
        /// enemy.
        /// </summary>
        private Player owner;
        private Player target;
        private int ownerId, id;
        private SbOrbKind kind;
        /// <summary>
        /// isOwner marks the copy that decides hits; hidden marks a non-owner copy waiting for the
        /// owner's gone event; done marks an orb that has expired or hit and must not be counted or
        /// hit again.
        /// </summary>
        private bool isOwner, hidden, homing, done;
        /// <summary>
        /// n is the surface normal a crawler stands on, and sense (+1 or -1) picks which way along
        /// Tangent(n) it moves.
        /// </summary>
        private Vector2 pos, vel, n = Vector2.up;
        private float sense = 1f;
        private float age, life, radius, speed, turn, gravity, size, spin, hiddenFor, trailTimer, phase;
        /// <summary>
        /// Start well in the past so the corner hold and turn-back gap do not block the first
        /// decisions.
        /// </summary>
        private float cornerAt = -10f, turnedBackAt = -10f;
        private Color color;
        private SpriteRenderer body, glow, swirl, nailArt;
        private Transform disc;
        private bool crawler, flying, moving;
        /// <summary>
        /// nextFoot is the age at which the target's footing is next re-probed.
        /// </summary>
        private float crawlSpeed, flightLeft, nextFoot;
        private Vector2 lastScar;
        private bool scarred;
        private Vector2 foot;

        /// <summary>
        /// Time of the last launch sound, shared by every orb so bursts are throttled.
        /// </summary>
        private static float lastLaunchSound;

        /// <summary>
        /// Entry point on the casting client: returns the new orb id, or -1 when the owner is
        /// missing, dead or not local. The local copy is created directly and the same arguments go
        /// to the other clients, so all copies start from identical position, velocity and target.
        /// </summary>
        internal static int Launch(Player owner, SbOrbKind kind, Vector2 from,
            Vector2 velocity, Player target)
        {
            if (owner == null || owner.data == null || owner.data.dead
                || !Players.IsLocal(owner.data))
                return -1;
            int id = NewId(owner);
            // -1 stands for no target; Players.ById on receivers then yields the value the orb
            // treats as missing, and ChooseWay or Steer picks the nearest enemy.
            int tid = target != null ? target.playerID : -1;
            SbOrbSpawn(owner.playerID, id, (int)kind, from.x, from.y, velocity.x,
                velocity.y, tid);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SbOrb), nameof(SbOrbSpawn),
                    owner.playerID, id, (int)kind, from.x, from.y, velocity.x,
                    velocity.y, tid);
            return id;
        }

        /// <summary>
        /// The owner argument plays no part in the result; ids come from the shared counter.
        /// </summary>
        internal static int NewId(Player owner)
        {
            return ReserveIds(1);
        }

        /// <summary>
        /// Reserves a block of n consecutive ids and returns the first. With counter at 5 and n =
        /// 3, it returns 6 and leaves counter at 8, covering 6, 7 and 8. Values of n below 1 still
        /// consume one id. Past 900000 numbering restarts at 1.
        /// </summary>
        internal static int ReserveIds(int n)
        {
            if (counter > 900000) counter = 0;
            int first = counter + 1;
            counter += Mathf.Max(1, n);
            return first;
        }

        /// <summary>
        /// Runs on every client, the caster included, and skips the spawn when the owner is unknown
        /// or dead there. A spin hole also triggers the tusk's hole clip at the spawn point.
        /// </summary>
        [UnboundRPC]
        public static void SbOrbSpawn(int ownerID, int id, int kind, float x,
            float y, float vx, float vy, int targetID)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead) return;
            Create(owner, id, (SbOrbKind)kind, new Vector2(x, y),
                new Vector2(vx, vy), Players.ById(targetID));
            if (kind == (int)SbOrbKind.SpinHole)
                SbTusk.HoleClip(owner, new Vector2(x, y));
        }

        /// <summary>
        /// Preset must run before Build, because Build reads size, color, crawler and flying.
        /// Registering before Draw lets the first frame place the sprites at the spawn point.
        /// </summary>
        internal static SbOrb Create(Player owner, int id, SbOrbKind kind,
            Vector2 from, Vector2 velocity, Player target)
        {
            GameObject go = new GameObject("SV_SbOrb");
            SbOrb orb = go.AddComponent<SbOrb>();
            orb.owner = owner;
            orb.ownerId = owner.playerID;
            orb.id = id;
            orb.kind = kind;
            orb.target = target;
            // Only the caster's copy is the owner copy; every other copy only hides on contact.
            orb.isOwner = Players.IsLocal(owner.data);
            orb.pos = from;
            orb.vel = velocity;
            // A random phase keeps the glow pulse and trail wiggle of simultaneous orbs out of
            // step.
            orb.phase = UnityEngine.Random.value * 10f;
            orb.Preset();
            orb.Build();
            All.Add(orb);
            orb.Draw();
            LaunchSound(kind);
            SbLog.Once("orb_" + kind, string.Format(
                "{0} launched for the first time (owner {1}).", kind,
                owner.playerID));
            return orb;
        }

        /// <summary>
        /// Skips satellites entirely and any launch within 0.05 seconds of the previous sounded
        /// one, so a burst of spawns plays one sound.
        /// </summary>
        private static void LaunchSound(SbOrbKind kind)
        {
            // A satellite fan would play eight starts at once.
            if (kind == SbOrbKind.Satellite
                || Time.time - lastLaunchSound < 0.05f) return;
            lastLaunchSound = Time.time;
            if (kind == SbOrbKind.WreckBall)
                Sfx.Play("sb_throw", 0.8f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
            else
                Sfx.Play("sb_drill", 0.35f, 0.8f, 0f);
        }

        /// <summary>
        /// Sets lifetime, hit radius, motion model and look per kind from config values clamped to
        /// fixed ranges. A spin ride with a void time of 2 seconds lives 2.4 seconds, of which at
        /// most 0.9 are nail flight.
        /// </summary>
        private void Preset()
        {
            switch (kind)
            {
                case SbOrbKind.WreckBall:
                    life = 1.6f; radius = ScarGap; gravity = 12f; size = 0.95f;
                    spin = 900f; color = SbColors.Steel;
                    break;
                case SbOrbKind.Satellite:
                    life = 1.3f; radius = 0.32f; homing = true; speed = 17f;
                    turn = 600f; size = 0.42f; spin = 1200f;
                    color = SbColors.Bubble;
                    break;
                case SbOrbKind.SpinRide:
                    life = Mathf.Clamp(SbSbrCfg.T3VoidSeconds.Value, 0.5f, 4f) + 0.4f;
                    radius = 0.6f; crawler = true; flying = true;
                    crawlSpeed = Mathf.Clamp(SbSbrCfg.T3RideSpeed.Value, 4f, 40f);
                    flightLeft = NailFlightSeconds; size = 1.6f; spin = 900f;
                    color = SbColors.Gold;
                    // The ride's launch velocity only gives direction; its speed is fixed at
                    // NailFlightSpeed, with a rightward fallback for a zero vector.
                    vel = (vel.sqrMagnitude > 0.0001f ? vel.normalized : Vector2.right)
                        * NailFlightSpeed;
                    break;
                default: // holes crawl along the terrain
                    life = Mathf.Clamp(SbCfg.T2CrawlSeconds.Value, 0.5f, 8f);
                    radius = 0.6f; crawler = true;
                    crawlSpeed = HoleCrawlSpeed(owner);
                    size = WallAhead; spin = 760f;
                    color = SbNailFx.Tint(Mathf.Max(2, SbTusk.NailTier(owner)));
                    // Holes spawn on a surface: the launch velocity is read as that surface's
                    // normal and then cleared, so the crawl starts from rest.
                    n = vel.sqrMagnitude > 0.0001f ? vel.normalized : Vector2.up;
                    vel = Vector2.zero;
                    break;
            }
            // Homing orbs travel at a constant speed; a near-zero launch velocity is left for
            // Steer to aim on its first frame.
            if (homing && vel.sqrMagnitude > 0.01f) vel = vel.normalized * speed;
        }

        private void Build()
        {
            // The aim scale is clamped to 0.8 to 1.6, so a scale of 2 turns a 0.95 wreck ball into
            // 1.52 units.
            float aim = SbAim.Scale(owner);
            size *= Mathf.Clamp(aim, 0.8f, 1.6f);
            glow = Fx.MakeSprite("SV_SbOrbGlow", Visuals.GlowSprite,
                SbColors.A(color, 0.5f), 15, transform);
            glow.transform.localScale = Vector3.one * size * 2.1f;
            Sprite art = Fx.Sprite(SpriteName(), 0.5f, 0.5f)
                ?? Visuals.DotSprite;
            if (!crawler)
            {
                body = Fx.MakeSprite("SV_SbOrbBody", art, Color.white, 16,
                    transform);
                body.transform.localScale = Vector3.one * size;
                return;
            }
            // Crawlers put body and swirl under a separate disc so DrawCrawler can tilt and
            // flatten the hole against its surface without distorting the glow.
            disc = new GameObject("SV_SbOrbDisc").transform;
            disc.SetParent(transform, false);
            body = Fx.MakeSprite("SV_SbOrbBody", art, Color.white, 16, disc);
            body.transform.localScale = Vector3.one * size;
            Sprite whorl = Fx.Sprite("sb_nailspin", 0.5f, 0.5f);
            if (whorl != null)
            {
                swirl = Fx.MakeSprite("SV_SbOrbSwirl", whorl,
                    SbColors.A(kind == SbOrbKind.SpinRide ? SbColors.Gold
                        : SbNailFx.Ice, 0.8f), 17, disc);
                swirl.transform.localScale = Vector3.one * size * 0.72f;
            }
            // Riding nail: a sliver that flips as it flies; the hole shows on landing.
            if (flying)
            {
                nailArt = Fx.MakeSprite("SV_SbOrbNail",
                    Fx.Sprite("sb_nail", 0.5f, 0.5f) ?? Visuals.StarSprite,
                    Color.white, 18, transform);
                nailArt.transform.localScale = Vector3.one * 0.7f;
                // A riding nail starts as the flying sliver; Land switches the hole sprites on.
                SetHoleVisible(false);
            }
        }

        /// <summary>
        /// The nail sprite shows only while the hole is off and the copy is not hidden, so hiding
        /// during flight never reveals it.
        /// </summary>
        private void SetHoleVisible(bool on)
        {
            if (body != null) body.enabled = on;
            if (swirl != null) swirl.enabled = on;
            if (nailArt != null) nailArt.enabled = !on && !hidden;
        }

        private string SpriteName()
        {
            switch (kind)
            {
                case SbOrbKind.WreckBall: return "sb_ball";
                case SbOrbKind.Satellite: return "sb_ball";
                default: return "sb_hole";
            }
        }

        /// <summary>
        /// Counts live orbs of one kind for an owner; done orbs are excluded even before their
        /// object is destroyed.
        /// </summary>
        internal static int Count(Player owner, SbOrbKind kind)
        {
            int n = 0;
            foreach (SbOrb o in All)
                if (o != null && !o.done && o.owner == owner && o.kind == kind) n++;
            return n;
        }

        /// <summary>
        /// Iterates a copy because destruction removes entries from All, then clears the list at
        /// once so no query sees the orbs before they are gone.
        /// </summary>
        internal static void ClearAll()
        {
            foreach (SbOrb o in All.ToArray())
                if (o != null) Object.Destroy(o.gameObject);
            All.Clear();
        }

        /// <summary>
        /// Matches both owner and id, since different clients number their orbs independently.
        /// </summary>
        internal static void Remove(int ownerId, int id)
        {
            foreach (SbOrb o in All.ToArray())
                if (o != null && o.ownerId == ownerId && o.id == id)
                    Object.Destroy(o.gameObject);
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        /// <summary>
        /// Reports where an owner's orb is, failing for done or hidden orbs and for unknown ids.
        /// </summary>
        internal static bool TryPos(Player owner, int id, out Vector2 at)
        {
            foreach (SbOrb o in All)
                if (o != null && !o.done && !o.hidden && o.owner == owner
                    && o.id == id)
                {
                    at = o.pos;
                    return true;
                }
            at = Vector2.zero;
            return false;
        }

        // Tier 3 crawls 1.3x.
        internal static float HoleCrawlSpeed(Player owner)
        {
            // The crawl speed config is clamped to 1 to 30; at 10 a tier 3 owner crawls at 13
            // units per second.
            return Mathf.Clamp(SbCfg.T2CrawlSpeed.Value, 1f, 30f)
                * (SbTusk.Tier(owner) >= 3 ? 1.3f : 1f);
        }

        /// <summary>
        /// Returns the id of the owner's closest hole within range, or -1. With act2Only only spin
        /// holes count; otherwise spin rides qualify too. An orb exactly at the range, or tied with
        /// the best so far, still wins because only strictly farther ones are skipped.
        /// </summary>
        internal static int NearestHole(Player owner, Vector2 at, float range,
            bool act2Only = false)
        {
            int best = -1;
            float bestD = range * range;
            foreach (SbOrb o in All)
            {
                if (o == null || o.done || o.hidden || o.owner != owner) continue;
                if (o.kind != SbOrbKind.SpinHole && !(!act2Only
                    && o.kind == SbOrbKind.SpinRide)) continue;
                float d = (o.pos - at).sqrMagnitude;
                if (d > bestD) continue;
                bestD = d;
                best = o.id;
            }
            return best;
        }

        // Nearest live hole ahead of an aim, within the given cone.
        internal static bool HoleToward(Player owner, Vector2 at, Vector2 dir,
            float reach, float minCos, out Vector2 hole)
        {
            // dir should be unit length so the dot against the unit offset reads as a cosine;
            // minCos 0.7 accepts holes within about 45 degrees of the aim.
            hole = Vector2.zero;
            float bestD = reach * reach;
            bool any = false;
            foreach (SbOrb o in All)
            {
                if (o == null || o.done || o.hidden || o.owner != owner) continue;
                if (o.kind != SbOrbKind.SpinHole && o.kind != SbOrbKind.SpinRide)
                    continue;
                Vector2 v = o.pos - at;
                float d = v.sqrMagnitude;
                // A hole at the aim origin is skipped, which also keeps the division below from
                // using a zero length.
                if (d > bestD || d < 0.0001f) continue;
                if (Vector2.Dot(v / Mathf.Sqrt(d), dir) < minCos) continue;
                bestD = d;
                hole = o.pos;
                any = true;
            }
            return any;
        }

        /// <summary>
        /// An exception destroys the orb, so a failing orb is removed rather than failing again
        /// every frame.
        /// </summary>
        private void Update()
        {
            try
            {
                Step();
            }
            catch (System.Exception e)
            {
                SbLog.Warn("orb", "Orb update failed: " + e.Message);
                Destroy(gameObject);
            }
        }

        private void Step()
        {
            // An orb does not outlive its owner: a missing, dead or deactivated owner removes it
            // on every client.
            if (owner == null || owner.data == null || owner.data.dead
                || !owner.gameObject.activeInHierarchy)
            {
                Destroy(gameObject);
                return;
            }
            float dt = Time.deltaTime;
            // A time stop pauses flight and lifetime meanwhile.
            if (TimeStop.IsFrozen(owner)) return;
            age += dt;
            // A hidden copy waits up to 0.6 seconds for the owner's gone event, then removes
            // itself if that event never arrived.
            if (hidden)
            {
                hiddenFor += dt;
                if (hiddenFor > 0.6f) Destroy(gameObject);
                return;
            }
            if (age >= life)
            {
                Expire(pos);
                return;
            }
            if (crawler)
            {
                StepCrawler(dt);
                return;
            }
            if (homing) Steer(dt);
            // Gravity is zero for satellites, so only the wreck ball arcs.
            vel.y -= gravity * dt;
            Vector2 a = pos;
            Vector2 b = pos + vel * dt;
            Vector2 d = b - a;
            float dist = d.magnitude;
            // The terrain cast reaches half the hit radius past this frame's move. At a speed of
            // 20 and a 0.02 second frame the move is 0.4, so a wreck ball with radius 0.55 casts
            // 0.675 and expires on any hit nearer than that.
            float contactRange = dist + radius * 0.5f;
            Vector2 blockedAt;
            if (dist > 0.0001f && Technique.CastTerrain(a, d / dist, contactRange, out blockedAt)
                < contactRange - 0.001f)
            {
                // Expires at the pre-move position, so the pop shows in front of the wall rather
                // than inside it.
                Expire(a);
                return;
            }
            // Player contact is tested over the whole frame's segment before the position
            // advances, so fast orbs cannot pass through a player.
            if (Contact(a, b)) return;
            pos = b;
            // Leaving the map area plus a 12 unit margin removes the orb silently, without the
            // expiry effects.
            if (!MapBounds.Contains(pos, 12f))
            {
                Destroy(gameObject);
                return;
            }
            Draw();
        }

        /// <summary>
        /// Rotates the normal a quarter turn clockwise: a floor normal of (0, 1) gives (1, 0), so
        /// sense +1 on a floor crawls right.
        /// </summary>
        private static Vector2 Tangent(Vector2 normal)
        {
            return new Vector2(normal.y, -normal.x);
        }

        private void StepCrawler(float dt)
        {
            Vector2 prev = pos;
            // While flying as a nail the crawler moves in a straight line with no gravity and
            // lands on the first terrain it meets.
            if (flying)
            {
                Vector2 b = pos + vel * dt;
                Vector2 d = b - prev;
                float dist = d.magnitude;
                Vector2 stopAt, stopN;
                if (dist > 0.0001f
                    && Technique.CastTerrainHit(prev, d / dist, dist,
                        out stopAt, out stopN))
                {
                    // A player between the start point and the surface is checked first, so a nail
                    // that hits someone never lands.
                    if (Contact(prev, stopAt)) return;
                    Land(stopAt, stopN);
                    Draw();
                    return;
                }
                if (Contact(prev, b)) return;
                pos = b;
                flightLeft -= dt;
                // Unlike the ballistic path, an exhausted flight or out-of-bounds nail expires
                // with its effects.
                if (flightLeft <= 0f || !MapBounds.Contains(pos, 12f))
                {
                    Expire(pos);
                    return;
                }
                Draw();
                return;
            }
            ChooseWay();
            // A crawl that runs out of surface ends the orb; a halted crawler keeps living until
            // its lifetime ends.
            if (moving && !Crawl(crawlSpeed * dt))
            {
                Expire(pos);
                return;
            }
            // Contact uses the straight segment from the frame's start to its end, not the path
            // around corners.
            if (Contact(prev, pos)) return;
            if (!MapBounds.Contains(pos, 12f))
            {
                Destroy(gameObject);
                return;
            }
            Draw();
        }

        // Plants the orb on the surface it hit, oriented by that surface's
        // own normal.
        private void Land(Vector2 at, Vector2 normal)
        {
            flying = false;
            pos = at;
            n = normal.sqrMagnitude > 0.0001f ? normal.normalized : Vector2.up;
            vel = Vector2.zero;
            // Counting the landing as a corner stops ChooseWay from reversing during the first
            // CornerCommit seconds on the new surface.
            cornerAt = age;
            SetHoleVisible(true);
            // Hidden copies skip the impact effect.
            if (!hidden) SbNailFx.Impact(at, 3);
            SbLog.Once("orb_land_" + kind, string.Format(
                "{0}: the fingernail landed at ({1:0.#},{2:0.#}); its hole "
                + "crawls from there.", kind, at.x, at.y));
        }

        // Probes around the player; the shortest hit wins.
        private static Vector2 FootOf(Player t)
        {
            // With no terrain within 3.5 units in any probe direction the footing is the player's
            // own position. Each hit shrinks the reach, so later probes win only when strictly
            // closer.
            Vector2 origin = t.transform.position;
            Vector2 foot = origin;
            float best = 3.5f;
            for (int i = 0; i < FootProbe.Length; i++)
            {
                Vector2 hit;
                float reach = Technique.CastTerrain(origin, FootProbe[i], best, out hit);
                if (reach >= best) continue;
                best = reach;
                foot = origin + FootProbe[i] * reach;
            }
            return foot;
        }

        // Picks the crawl direction toward the target's footing; turning back
        // is rate-limited.
        private void ChooseWay()
        {
            // Crawlers search for a new enemy within 45 units; with none the hole stops but keeps
            // aging.
            if (target == null || !SbAim.IsEnemy(owner, target))
                target = SbAim.Nearest(owner, pos, 45f);
            moving = target != null;
            if (!moving) return;
            // The footing is re-probed at most every 0.15 seconds of orb age rather than every
            // frame.
            if (age >= nextFoot)
            {
                nextFoot = age + 0.15f;
                foot = FootOf(target);
            }
            Vector2 to = foot - pos;
            // On a wall whose face points away from the footing, the current way and moving state
            // are kept, so the hole keeps climbing toward an edge.
            if (Mathf.Abs(n.y) <= 0.5f && Vector2.Dot(to, n) < -0.3f) return;
            // The footing's offset along the crawl line decides the way; within 0.5 units either
            // side the target counts as on this row.
            float planAlong = Vector2.Dot(to, Tangent(n));
            float sign;
            if (Mathf.Abs(planAlong) < 0.5f)
            {
                // On the target's own row.
                if (Mathf.Abs(n.y) > 0.5f)
                {
                    // On a floor or ceiling: keep going only while the foot is
                    // off this level and a wall lies ahead.
                    Vector2 endHit;
                    // A crawler on a floor directly under or over the footing stops when the
                    // footing is within SubStep of its level. Otherwise it continues only if a
                    // wall within WallAhead could carry it toward the footing.
                    moving = Mathf.Abs(Vector2.Dot(to, n)) > SubStep
                        && Technique.CastTerrain(pos + n * Lift, Tangent(n) * sense,
                            WallAhead, out endHit) < WallAhead;
                }
                return;
            }
            sign = Mathf.Sign(planAlong);
            if (sign == sense) return;
            // Hold the way for a moment after taking a corner.
            if (age - cornerAt < CornerCommit) return;
            // A second reversal inside TurnBackGap halts instead of flipping. If the way flipped
            // at age 1.0, a flip wanted at 1.5 stops the hole, and from 1.8 onward the flip goes
            // through.
            if (age - turnedBackAt < TurnBackGap) { moving = false; return; }
            sense = sign;
            turnedBackAt = age;
        }

        // Steps along the surface in micro-steps; false when it runs out of
        // surface.
        private bool Crawl(float dist)
        {
            // At most eight micro-steps run per frame, so one frame covers at most 2.4 units and
            // any remaining distance is dropped. A crawl speed of 20 over a 0.2 second frame asks
            // for 4 units but gets 2.4.
            int safe = 0;
            while (dist > 0.0001f && safe++ < 8)
            {
                float step = Mathf.Min(dist, SubStep);
                dist -= step;
                Vector2 along = Tangent(n) * sense;
                Vector2 hit;
                Vector2 hitNormal;
                // A wall ahead: climb onto it.
                if (Technique.CastTerrainHit(pos + n * Lift, along, step + Lift,
                    out hit, out hitNormal)
                    && Vector2.Dot(hitNormal.normalized, n) < 0.85f)
                {
                    // Passing the old normal as the away direction sends the crawler up the wall,
                    // away from the floor it left. The step's distance is spent without advancing
                    // along.
                    Turn(hit, hitNormal, n);
                    continue;
                }
                Vector2 next = pos + along * step;
                // Ground under the next step: follow it, taking its normal.
                if (Technique.CastTerrainHit(next + n * Lift, -n, 0.47f, out hit,
                    out hitNormal))
                {
                    Vector2 corner = hitNormal.normalized;
                    if (Vector2.Dot(corner, n) < 0.9999f)
                    {
                        n = corner;
                        // After a slope change the sense is recomputed so motion along the new
                        // tangent keeps the same heading as before.
                        float side = Mathf.Sign(Vector2.Dot(Tangent(n), along));
                        sense = side != 0f ? side : sense;
                    }
                    pos = hit;
                    continue;
                }
                // Nothing under the next step: wrap around the edge onto its
                // far side; with nothing there the crawl ends.
                if (Technique.CastTerrainHit(next - n * 0.2f, -along, step + 0.4f, out hit,
                    out hitNormal)
                    && Vector2.Dot(hitNormal.normalized, n) < 0.85f)
                {
                    // Away is the old normal reversed, so the crawler heads down the far face,
                    // wrapping around the edge.
                    Turn(hit, hitNormal, -n);
                    continue;
                }
                return false;
            }
            return true;
        }

        // Moves the anchor onto a new surface, heading away from the old one.
        private void Turn(Vector2 at, Vector2 normal, Vector2 away)
        {
            pos = at;
            n = normal.normalized;
            // Sense follows whichever way along the new tangent points toward away; a
            // perpendicular result keeps the old sense.
            float s = Mathf.Sign(Vector2.Dot(Tangent(n), away));
            sense = s != 0f ? s : sense;
            cornerAt = age;
        }

        /// <summary>
        /// Turns the velocity toward the target's position at a limited rate while keeping speed
        /// constant.
        /// </summary>
        private void Steer(float dt)
        {
            if (target == null || !SbAim.IsEnemy(owner, target))
                target = SbAim.Nearest(owner, pos, 40f);
            if (target == null || dt <= 0f) return;
            Vector2 want = (Vector2)target.transform.position - pos;
            if (want.sqrMagnitude < 0.0001f) return;
            if (vel.sqrMagnitude < 0.01f) vel = want.normalized * speed;
            // The turn limit grows with age: at 600 degrees per second base, an age of 0.5 and a
            // 0.016 second frame, the velocity may turn 14.4 degrees this frame.
            float maxStep = turn * dt * (1f + age);
            float ang = Vector2.SignedAngle(vel, want);
            float step = Mathf.Clamp(ang, -maxStep, maxStep) * Mathf.Deg2Rad;
            float c = Mathf.Cos(step), s = Mathf.Sin(step);
            // Rotates the velocity by the clamped angle with a 2D rotation, then restores the
            // fixed speed.
            vel = new Vector2(vel.x * c - vel.y * s, vel.x * s + vel.y * c).normalized
                * speed;
        }

        /// <summary>
        /// Checks enemies against the segment a to b, padding each player's radius by the orb's.
        /// The first enemy found ends the check. The owner copy applies the hit; any other copy
        /// hides and waits for the owner's verdict. Either way the caller stops moving the orb.
        /// </summary>
        private bool Contact(Vector2 a, Vector2 b)
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return false;
            foreach (Player p in pm.players)
            {
                if (!SbAim.IsEnemy(owner, p)) continue;
                float r = Players.Radius(p);
                if (Bullets.DistanceToSegment(p.transform.position, a, b) > r + radius)
                    continue;
                if (isOwner) OwnerHit(p, b);
                else Hide();
                return true;
            }
            return false;
        }

        private void Hide()
        {
            hidden = true;
            if (body != null) body.enabled = false;
            if (glow != null) glow.enabled = false;
            if (swirl != null) swirl.enabled = false;
            if (nailArt != null) nailArt.enabled = false;
        }

        /// <summary>
        /// The done guard keeps a second expiry from replaying effects. Expiry is not sent to other
        /// clients; each copy reaches it through its own simulation.
        /// </summary>
        private void Expire(Vector2 at)
        {
            if (done) return;
            done = true;
            // An expiring wreck ball still releases up to eight satellites, but only from the
            // owner, aimed at the nearest enemy within 12 units.
            if (isOwner && kind == SbOrbKind.WreckBall)
                SbSpin.Satellites(owner, at, SbAim.Nearest(owner, at, 12f),
                    Mathf.Clamp(SbCfg.WbSatellites.Value, 0, 8));
            PopFx(kind, at, false);
            Destroy(gameObject);
        }

        /// <summary>
        /// Applies the kind's effects to the struck player, then removes the orb everywhere through
        /// SbOrbGone, which also plays the hit effects. Marking done first keeps Count, TryPos and
        /// hole searches from seeing it meanwhile.
        /// </summary>
        private void OwnerHit(Player t, Vector2 at)
        {
            done = true;
            // Stationary crawlers have no velocity, so damage and knockback point from the orb
            // toward the player instead.
            Vector2 dir = vel.sqrMagnitude > 0.01f
                ? vel.normalized : ((Vector2)t.transform.position - pos).normalized;
            float dm = SbAim.DamageScale(owner);
            switch (kind)
            {
                case SbOrbKind.WreckBall:
                    float wreck = SbSpin.WreckMult(owner);
                    SbNet.Damage(owner, t, Mathf.Max(0f, SbCfg.WbDamage.Value) * dm
                        * wreck, dir, false);
                    // A blocking target still takes damage and triggers satellites but is not
                    // knocked back.
                    if (!SbAim.Blocking(t)) SbNet.Knock(t, dir * 8f, false, 0.3f);
                    SbSpin.Satellites(owner, at, t, Mathf.Clamp(
                        SbCfg.WbSatellites.Value, 0, 8));
                    break;
                case SbOrbKind.Satellite:
                    SbNet.Damage(owner, t, Mathf.Max(0f, SbCfg.WbSatDamage.Value) * dm
                        * SbSpin.WreckMult(owner), dir, false);
                    if (!SbAim.Blocking(t))
                        SbNet.Status(t, Mathf.Max(0f, SbCfg.WbSlow.Value), 0f, 0f,
                            Mathf.Max(0f, SbCfg.WbBlockLock.Value));
                    break;
                default: // a hole delivering the spin nail's edge
                    float damage = SbTusk.Tier(owner) >= 3
                        ? SbCfg.T3HoleDamage.Value : SbCfg.T2HoleDamage.Value;
                    SbNet.Damage(owner, t, Mathf.Max(0f, damage) * dm, dir, false);
                    // Blocking also cancels the nail-landed event, the slow and the drill visual
                    // on the target.
                    if (!SbAim.Blocking(t))
                    {
                        SbTusk.RaiseNailLanded(owner);
                        SbNet.Status(t, Mathf.Clamp(SbP7Cfg.T2PinSlow.Value, 0f, 2f),
                            0f, 0f, 0f);
                        Color flash = kind == SbOrbKind.SpinRide ? SbColors.Gold
                            : SbNailFx.Tint(Mathf.Max(2, SbTusk.NailTier(owner)));
                        SbDrillVisual.SbDrillFxRpc(t.playerID, 0.7f, flash.r,
                            flash.g, flash.b);
                        // The drill visual runs locally and on other clients by the same call, so
                        // all clients show it on the struck player.
                        if (Players.Networked)
                            NetworkingManager.RPC_Others(typeof(SbDrillVisual),
                                nameof(SbDrillVisual.SbDrillFxRpc), t.playerID,
                                0.7f, flash.r, flash.g, flash.b);
                    }
                    break;
            }
            // Called directly as well as broadcast, so the owner's own copy is destroyed by the
            // same path as everyone else's.
            SbOrbGone(ownerId, id, (int)kind, at.x, at.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SbOrb), nameof(SbOrbGone),
                    ownerId, id, (int)kind, at.x, at.y);
            SbLog.Once("orb_hit_" + kind, string.Format(
                "{0} hit player {1} for the first time.", kind, t.playerID));
        }

        /// <summary>
        /// Runs on every client: destroys the matching orb if present and plays the hit version of
        /// its pop effect.
        /// </summary>
        [UnboundRPC]
        public static void SbOrbGone(int ownerID, int id, int kind, float x,
            float y)
        {
            Remove(ownerID, id);
            PopFx((SbOrbKind)kind, new Vector2(x, y), true);
        }

        /// <summary>
        /// The hit flag enlarges the wreck flash and louder sound and adds a screen shake; for
        /// holes it intensifies the impact and adds the drill sound. Satellites look the same
        /// either way.
        /// </summary>
        private static void PopFx(SbOrbKind kind, Vector2 at, bool hit)
        {
            switch (kind)
            {
                case SbOrbKind.WreckBall:
                    Fx.Flash(at, hit ? 2.6f : 1.8f,
                        SbColors.A(SbColors.Steel, 0.9f), 0.18f);
                    Fx.Ring(at, 0.3f, 2.6f, SbColors.A(SbColors.Bubble, 0.8f),
                        0.25f);
                    Fx.Sparks(at, Vector2.up, 360f, 12, 5f, 13f, SbColors.Steel,
                        0.3f, 0.12f);
                    Sfx.Play("sb_wreck", hit ? 0.85f : 0.6f,
                        UnityEngine.Random.Range(0.95f, 1.08f), 0f);
                    if (hit) Fx.Shake(Vector2.up * 0.8f);
                    break;
                case SbOrbKind.Satellite:
                    Fx.Flash(at, 1.1f, SbColors.A(SbColors.Bubble, 0.8f), 0.12f);
                    Fx.Sparks(at, Vector2.up, 360f, 4, 4f, 9f, SbColors.Bubble,
                        0.2f, 0.08f);
                    break;
                default:
                    Fx.Ring(at, 1.6f, 0.2f, SbColors.A(SbNailFx.Edge, 0.85f), 0.25f);
                    SbNailFx.Impact(at, hit ? 3 : 2);
                    if (hit) Sfx.Play("sb_drill", 0.7f, 1.1f, 0f);
                    break;
            }
        }

        /// <summary>
        /// Positions and animates a ballistic orb and emits trail sparks about every 0.04 seconds.
        /// Trail sparks stream opposite the velocity, or downward when nearly still.
        /// </summary>
        private void Draw()
        {
            if (crawler)
            {
                DrawCrawler();
                return;
            }
            transform.position = new Vector3(pos.x, pos.y, 0f);
            float t = age + phase;
            if (body != null)
                body.transform.rotation = Quaternion.Euler(0f, 0f, -spin * age);
            if (swirl != null)
                swirl.transform.rotation = Quaternion.Euler(0f, 0f, spin * 1.6f * age);
            if (glow != null)
            {
                Color g = color;
                // The glow alpha pulses between 0.2 and 0.5.
                g.a = 0.35f + 0.15f * Mathf.Sin(t * 11f);
                glow.color = g;
            }
            trailTimer -= Time.deltaTime;
            if (trailTimer > 0f) return;
            trailTimer = 0.04f;
            Vector2 back = vel.sqrMagnitude > 0.01f ? -vel.normalized : Vector2.down;
            Vector2 side = new Vector2(-back.y, back.x);
            switch (kind)
            {
                case SbOrbKind.WreckBall:
                case SbOrbKind.Satellite:
                    Fx.Spark(pos, back * 3f + side * Mathf.Sin(t * 30f) * 2f,
                        0.1f, SbColors.A(color, 0.8f), 0.18f, 17);
                    break;
                default:
                    // Hole kinds that draw here emit sparks from a point circling the center at
                    // size times 0.8, moving tangentially and inward.
                    float ang = t * 9f;
                    Fx.Spark(pos + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * size * 0.8f,
                        new Vector2(-Mathf.Sin(ang), Mathf.Cos(ang)) * 4f
                        - new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * 3f,
                        0.11f, SbColors.A(kind == SbOrbKind.SpinRide
                            ? SbColors.Gold : SbNailFx.Edge, 0.85f), 0.25f, 17);
                    break;
            }
        }

        // Draws the flying nail, or the hole on its surface with its scars
        // and dust.
        private void DrawCrawler()
        {
            float t = age + phase;
            if (flying)
            {
                transform.position = new Vector3(pos.x, pos.y, 0f);
                if (nailArt != null)
                {
                    // The cosine sets the apparent width and the side shown, making the nail look
                    // like it tumbles: at its peaks the sliver is full height, and at zero
                    // crossings it thins to 30 percent and flips.
                    float flip = Mathf.Cos(age * 40f);
                    nailArt.transform.rotation = Quaternion.Euler(0f, 0f,
                        Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg);
                    nailArt.transform.localScale = new Vector3(0.7f,
                        0.7f * (0.3f + 0.7f * Mathf.Abs(flip)), 1f);
                    nailArt.flipY = flip < 0f;
                }
                if (glow != null) glow.color = SbColors.A(SbNailFx.Edge, 0.35f);
                trailTimer -= Time.deltaTime;
                if (trailTimer > 0f) return;
                trailTimer = 0.03f;
                Vector2 back = vel.sqrMagnitude > 0.01f
                    ? -vel.normalized : Vector2.left;
                float w = t * 30f;
                Vector2 side = new Vector2(-back.y, back.x);
                Fx.Spark(pos + side * Mathf.Sin(w) * 0.18f,
                    back * 3f + side * Mathf.Cos(w) * 3f, 0.1f,
                    SbColors.A(SbNailFx.Edge, 0.85f), 0.2f, 17);
                return;
            }
            // Holes sit 0.04 units off the surface along its normal so they draw above it.
            Vector2 at = pos + n * 0.04f;
            transform.position = new Vector3(at.x, at.y, 0f);
            if (disc != null)
            {
                // Rotating by the normal's angle minus 90 degrees points the disc's up along n,
                // and squashing it to 0.62 tall makes the hole read as lying on the surface.
                disc.rotation = Quaternion.Euler(0f, 0f,
                    Mathf.Atan2(n.y, n.x) * Mathf.Rad2Deg - 90f);
                disc.localScale = new Vector3(1f, 0.62f, 1f);
            }
            if (body != null)
                body.transform.localRotation = Quaternion.Euler(0f, 0f, -spin * age);
            if (swirl != null)
                swirl.transform.localRotation = Quaternion.Euler(0f, 0f, spin * 1.6f * age);
            if (glow != null)
            {
                Color g = color;
                g.a = 0.35f + 0.15f * Mathf.Sin(t * 11f);
                glow.color = g;
                glow.transform.localScale = new Vector3(size * 2.1f,
                    size * 1.5f, 1f);
            }
            // While moving, a fading scar spinner is left once the hole is at least ScarGap from
            // the previous one, so scars are evenly spaced rather than per frame.
            if (moving && !(scarred && (at - lastScar).sqrMagnitude < ScarGap * ScarGap))
            {
                scarred = true;
                lastScar = at;
                Color hue = kind == SbOrbKind.SpinRide ? SbColors.Gold
                    : SbNailFx.Edge;
                Fx.Spinner(Fx.Sprite("sb_nailspin", 0.5f, 0.5f) ?? Fx.RingSprite, at,
                    size * 0.85f, SbColors.A(hue, 0.6f), 0.5f,
                    -620f * sense, 15);
            }
            trailTimer -= Time.deltaTime;
            if (trailTimer > 0f) return;
            // On a halt only a slow dust.
            trailTimer = moving ? 0.035f : 0.07f;
            // Dust rises along the normal with a sideways wobble; a second spark behind the hole
            // appears only while it moves.
            Vector2 tang = Tangent(n) * sense;
            float tp = t * 12f;
            Vector2 dust = n * UnityEngine.Random.Range(3f, 6f)
                + tang * Mathf.Sin(tp) * 3f;
            Color c = kind == SbOrbKind.SpinRide ? SbColors.Gold : SbNailFx.Edge;
            Fx.Spark(at + tang * Mathf.Cos(tp) * size * 0.35f, dust,
                0.1f, SbColors.A(c, 0.85f), 0.24f, 17);
            if (moving)
                Fx.Spark(at - tang * size * 0.45f,
                    -tang * 1.5f + n * 1f, 0.12f,
                    SbColors.A(color, 0.7f), 0.3f, 17);
        }
    }
}
