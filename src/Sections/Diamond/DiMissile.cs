/*
 * Simulates the section's projectiles on each machine and keeps the copies in step over the
 * network. Spawn runs only on the caster's machine: it picks an id, then runs DiMsSpawn locally
 * and by RPC, so each copy runs Setup and Tick from the same start values. Each frame Tick ages,
 * steers, moves and wall-tests a shot, but only the copy on the caster's machine tests player hits
 * and rules through End or DiMsBounce, which also run locally and by RPC. Other machines hide a
 * shot that meets a wall or leaves the map, then wait for the owner's end, or destroy it 0.6
 * seconds past its life. The static list All holds every live copy for lookups, and OnDestroy
 * removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.Diamond
{
    /// <summary>
    /// Every shot of the section in one simulator: restored shards, rifle rounds,
    /// the tank, the air bubbles, touch-bomb mines, footprints and darts. Its owner
    /// rules on hits and on ending; everyone else shows the shot the owner reports.
    /// </summary>
    public class DiMissile : MonoBehaviour
    {
        /// <summary>
        /// Registry of live shots on this machine, filled by DiMsSpawn and emptied by OnDestroy; it
        /// includes hidden shots and shots of all owners.
        /// </summary>
        private static readonly List<DiMissile> All = new List<DiMissile>();
        /// <summary>
        /// Per-machine counter, pre-incremented in Spawn, so the first id is 1 and the failure
        /// value -1 never matches a real shot.
        /// </summary>
        private static int nextId;

        internal Player Owner;
        internal int OwnerId;
        internal int Id;        // assigned by the owner; shots are matched by owner and id together
        internal DiMissileKind Kind;

        internal Vector2 Pos;
        /// <summary>
        /// Unit heading; spawn and setup fall back to Vector2.right when the given vector is near
        /// zero.
        /// </summary>
        internal Vector2 Dir;
        private Player target;
        /// <summary>
        /// True only on the caster's machine; every hit, end and bounce decision is gated on it.
        /// </summary>
        private bool isOwner;
        private bool hidden;          // hit a wall or left the map on a machine that is not the owner's
        private bool leftFoot;
        private int bounces;
        /// <summary>
        /// speed is units per second, turn is degrees per second, life and age are seconds, hitR is
        /// added to the player's radius, pausedUntil is a Cine.Now time, and fxTimer and stepLeft
        /// pace the trail effects.
        /// </summary>
        private float speed, turn, life, age, hitR, pausedUntil, fxTimer, stepLeft;
        private SpriteRenderer body, glow;

        /// Spawn a shot (owner's machine only). It appears locally and via RPC for
        /// everyone else; returns the id.
        internal static int Spawn(Player owner, DiMissileKind kind, Player aimAt, Vector2 origin, Vector2 dir)
        {
            // Only the caster's own machine may start a shot; anywhere else the call does nothing
            // and returns -1.
            if (owner == null || owner.data == null || !Players.IsLocal(owner.data)) return -1;

            var id = ++nextId;
            // A near-zero direction becomes Vector2.right so the shot never starts with a NaN
            // heading.
            var d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;
            var tid = aimAt != null ? aimAt.playerID : -1;

            // The local copy is built directly rather than waiting for a round trip, and the
            // others get the same arguments, so every machine starts from identical values.
            DiMsSpawn(owner.playerID, id, (int)kind, tid, origin.x, origin.y, d.x, d.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DiMissile),
                nameof(DiMsSpawn), owner.playerID, id, (int)kind, tid, origin.x, origin.y, d.x, d.y);
            return id;
        }

        /// <summary>
        /// Hidden shots are left out, so a shot another machine has already lost to a wall or the
        /// map edge is not counted as live.
        /// </summary>
        internal static List<DiMissile> Of(Player owner, DiMissileKind kind)
        {
            var list = new List<DiMissile>();
            if (owner == null) return list;
            foreach (var m in All)
                if (m != null && m.OwnerId == owner.playerID && m.Kind == kind && !m.hidden) list.Add(m);
            return list;
        }

        internal static int Count(Player owner, DiMissileKind kind) => Of(owner, kind).Count;

        /// <summary>
        /// Runs the end locally (which destroys this object) and sends it to the others; fx 0 is
        /// used for walls, the map edge and most expiries, 1 for hits and blasts, and 2 when a
        /// blocking player stops the shot.
        /// </summary>
        internal void End(int fx)
        {
            DiMsEnd(OwnerId, Id, Pos.x, Pos.y, fx);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DiMissile), nameof(DiMsEnd), OwnerId, Id, Pos.x, Pos.y, fx);
        }

        internal static void ClearAll()
        {
            // Iterates a copy of the registry; Destroy is deferred, so the list is cleared
            // explicitly and Of and Count see no shots at once.
            foreach (var m in All.ToArray())
                if (m != null) UnityEngine.Object.Destroy(m.gameObject);
            All.Clear();
        }

        /// <summary>Every rival shot within the radius of the point is ended. Owner-decided, so everyone agrees.</summary>
        internal static int EndEnemiesNear(Player protect, Vector2 at, float radius)
        {
            if (protect == null) return 0;
            int n = 0;
            // Iterates a copy because End runs DiMsEnd, which destroys shots while the loop is
            // still going.
            foreach (var m in All.ToArray())
            {
                // Hidden shots, shots without an owner, the protected player's own shots and
                // teammates' shots are all spared; each remaining shot inside the radius is ended
                // with the blocked effect.
                if (m == null || m.hidden || m.Owner == null || m.Owner == protect) continue;
                if (m.Owner.teamID == protect.teamID) continue;
                if (Vector2.Distance(m.Pos, at) > radius) continue;
                m.End(2);
                n++;
            }
            return n;
        }

        /// <summary>Every rival tank within the radius of the point freezes in the air for the given
        /// seconds; released, each carries on exactly as it did before the freeze.</summary>
        internal static int PinTanks(Player protect, Vector2 at, float radius, float seconds)
        {
            int n = 0;
            foreach (var m in All)
            {
                if (m == null || m.hidden || m.Kind != DiMissileKind.Tank) continue;
                if (m.Owner == null || protect == null || m.Owner == protect) continue;
                if (m.Owner.teamID == protect.teamID) continue;
                if (Vector2.Distance(m.Pos, at) > radius) continue;
                // Max keeps a longer pin already in force from being cut short by a shorter one.
                m.pausedUntil = Mathf.Max(m.pausedUntil, Cine.Now + seconds);
                // Tick keeps adding to age while paused, so life grows by the same amount: a tank
                // with life 6 pinned at age 2 for 1.5 seconds gets life 7.5 and resumes at age 3.5
                // with the same 4 seconds left.
                m.life += seconds;   // frozen, not consumed: it carries on exactly as it was when released
                Fx.Ring(m.Pos, 1.6f, 0.2f, DiColors.A(DiColors.Moss, 0.9f), 0.3f);
                n++;
            }
            return n;
        }

        // ---- RPCs ----------------------------------------------------------------

        [UnboundRPC]
        public static void DiMsSpawn(int ownerID, int id, int kind, int targetID,
            float x, float y, float dx, float dy)
        {
            // Runs on every machine, the caster's included; a shot whose owner cannot be found is
            // dropped here.
            var owner = Players.ById(ownerID);
            if (owner == null || owner.data == null) return;

            var go = new GameObject("SV_DiMissile");
            var m = go.AddComponent<DiMissile>();
            m.Owner = owner;
            m.OwnerId = ownerID;
            m.Id = id;
            // An out-of-range kind from the wire is clamped to the nearest end of the seven kinds
            // rather than left undefined.
            m.Kind = (DiMissileKind)Mathf.Clamp(kind, 0, 6);
            m.target = Players.ById(targetID);
            // Each machine works out locally whether it is the owner, so the same message makes
            // one owner copy and several follower copies.
            m.isOwner = Players.IsLocal(owner.data);
            m.Pos = new Vector2(x, y);
            m.Dir = new Vector2(dx, dy).sqrMagnitude > 0.0001f ? new Vector2(dx, dy).normalized : Vector2.right;
            // Setup must run before the shot is registered, because it fills in the speed, life
            // and sprites that Tick and Draw use.
            m.Setup();
            All.Add(m);
        }

        [UnboundRPC]
        public static void DiMsEnd(int ownerID, int id, float x, float y, int fx)
        {
            // A copy is iterated because Destroy is requested inside the loop; every shot matching
            // owner and id is ended, so duplicates are cleared together.
            foreach (var m in All.ToArray())
            {
                if (m == null || m.OwnerId != ownerID || m.Id != id) continue;
                // The position is snapped to the spot the owner reported, so the end effect
                // appears where the owner ruled even if this copy had drifted or was hidden.
                m.Pos = new Vector2(x, y);
                m.EndFx(fx);
                UnityEngine.Object.Destroy(m.gameObject);
            }
        }

        /// A tank that met a blocking player turns about and pauses briefly before trying again.
        [UnboundRPC]
        public static void DiMsBounce(int ownerID, int id, float x, float y, float dx, float dy)
        {
            // Unlike PinTanks, this pause does not extend life, so a bounced tank uses up 0.35
            // seconds of its remaining time while it waits.
            foreach (var m in All)
            {
                if (m == null || m.OwnerId != ownerID || m.Id != id) continue;
                m.Pos = new Vector2(x, y);
                m.Dir = new Vector2(dx, dy).normalized;
                m.pausedUntil = Cine.Now + 0.35f;
                Fx.Sparks(m.Pos, m.Dir, 120f, 8, 4f, 9f, DiColors.A(DiColors.Blast, 0.9f), 0.25f, 0.12f);
                Sfx.Play("di_sha", 0.5f, 1.3f, 0f);
            }
        }

        // ---- setup & identity --------------------------------------------------

        private void Setup()
        {
            // Sets the flight values and the two sprites for each kind; the configured values are
            // floored or clamped so that a zero or negative setting cannot stop or reverse a shot.
            switch (Kind)
            {
                case DiMissileKind.Shard:
                    speed = Mathf.Max(5f, DiCfg.CdShardSpeed.Value);
                    turn = 540f; life = 2.5f; hitR = 0.35f;
                    // A missing art sprite falls back to a built-in sprite through the
                    // null-coalescing operator.
                    body = Fx.MakeSprite("SV_DiShard", Fx.Sprite("di_shard", 0.5f, 0.5f) ?? Visuals.StarSprite, Color.white, 17);
                    glow = Fx.MakeSprite("SV_DiShardGlow", Visuals.GlowSprite, DiColors.A(DiColors.Pink, 0.6f), 16);
                    Sfx.Play("di_shard", 0.5f, UnityEngine.Random.Range(0.95f, 1.15f));
                    break;

                case DiMissileKind.Tank:
                    speed = Mathf.Max(2f, DiCfg.ShaSpeed.Value);
                    turn = Mathf.Max(0f, DiCfg.ShaTurn.Value);
                    life = Mathf.Max(1f, DiCfg.ShaLife.Value);
                    hitR = 0.5f;
                    body = Fx.MakeSprite("SV_DiTank", Fx.Sprite("di_tank", 0.5f, 0.5f) ?? Visuals.DotSprite, Color.white, 17);
                    glow = Fx.MakeSprite("SV_DiTankGlow", Visuals.GlowSprite, DiColors.A(DiColors.Blast, 0.55f), 16);
                    Sfx.Play("di_sha", 0.8f, 1f);
                    break;

                case DiMissileKind.Bubble:
                    speed = Mathf.Max(1f, DiCfg.ScSpeed.Value);
                    turn = Mathf.Max(0f, DiCfg.ScTurn.Value);
                    life = Mathf.Max(1f, DiCfg.ScLife.Value);
                    hitR = 0.55f;
                    body = Fx.MakeSprite("SV_DiBubble", Fx.Sprite("di_bubble", 0.5f, 0.5f) ?? Visuals.GlowSprite,
                        new Color(1f, 1f, 1f, 0.85f), 17);
                    glow = Fx.MakeSprite("SV_DiBubbleGlow", Visuals.GlowSprite, DiColors.A(DiColors.Lilac, 0.35f), 16);
                    Sfx.Play("di_bubble", 0.45f, UnityEngine.Random.Range(0.9f, 1.2f));
                    break;

                case DiMissileKind.Mine:
                    speed = 0f; turn = 0f;
                    // A mine has no speed, so its hit test in CheckHits reduces to the distance
                    // from a fixed point, with hitR acting as the trigger radius.
                    life = Mathf.Clamp(DiCfg.KqMineSeconds.Value, 0.5f, 10f);
                    hitR = Mathf.Max(0.2f, DiCfg.KqMineTrigger.Value);
                    body = Fx.MakeSprite("SV_DiMine", Fx.Sprite("di_bomb", 0.5f, 0.5f) ?? Visuals.StarSprite, Color.white, 17);
                    glow = Fx.MakeSprite("SV_DiMineGlow", Fx.RingSprite, DiColors.A(DiColors.Lilac, 0.5f), 16);
                    Sfx.Play("di_plant", 0.6f, 0.9f);
                    break;

                case DiMissileKind.Footprints:
                {
                    // The footprints chase their target at the target's own running pace.
                    float run = Mathf.Max(3f, DiCfg.HsBaseRun.Value);
                    if (target != null && target.data != null && target.data.stats != null)
                        run *= Mathf.Clamp(target.data.stats.movementSpeed, 0.3f, 3f);
                    speed = Mathf.Clamp(run * Mathf.Max(0.5f, DiCfg.HsSpeedMult.Value), 4f, 40f);
                    turn = 540f; life = Mathf.Clamp(DiCfg.HsChaseLife.Value, 0.5f, 10f); hitR = 0.4f;
                    body = Fx.MakeSprite("SV_DiHsHead", Fx.Sprite("di_foot", 0.5f, 0.5f) ?? Visuals.DotSprite, DiColors.A(DiColors.Highway, 1f), 17);
                    glow = Fx.MakeSprite("SV_DiHsGlow", Visuals.GlowSprite, DiColors.A(DiColors.Highway, 0.45f), 16);
                    Sfx.Play("di_steps", 0.6f, 1f);
                    break;
                }

                case DiMissileKind.Dart:
                    speed = Mathf.Max(5f, DiCfg.RtSpeed.Value);
                    // Life is set so the dart can cover 1.4 times the range: a range of 20 at
                    // speed 25 gives 1.12 seconds and 28 units, and never less than 0.3 seconds.
                    turn = 0f; life = Mathf.Max(0.3f, DiCfg.RtRange.Value * 1.4f / speed); hitR = 0.25f;
                    body = Fx.MakeSprite("SV_DiDart", Fx.Sprite("di_dart", 0.5f, 0.5f) ?? Fx.BeamSprite, Color.white, 17);
                    glow = Fx.MakeSprite("SV_DiDartGlow", Visuals.GlowSprite, DiColors.A(DiColors.Melt, 0.45f), 16);
                    Sfx.Play("di_dart", 0.55f, UnityEngine.Random.Range(0.95f, 1.1f));
                    // This runs in Setup, so the turret kick plays on every machine that spawns
                    // the dart, not only on the owner's.
                    DiRattTurret.Kick(OwnerId, Dir);
                    break;

                default:
                    speed = Mathf.Max(5f, DiCfg.BcSpeed.Value);
                    // A rifle round lives just long enough to cover its range: a range of 15 at
                    // speed 30 gives 0.5 seconds, floored at 0.2.
                    turn = 0f; life = Mathf.Max(0.2f, DiCfg.BcRange.Value / speed); hitR = 0.22f;
                    body = Fx.MakeSprite("SV_DiRound", Fx.BeamSprite, new Color(1f, 0.95f, 0.6f, 1f), 17);
                    glow = Fx.MakeSprite("SV_DiRoundGlow", Visuals.GlowSprite, DiColors.A(DiColors.Olive, 0.5f), 16);
                    break;
            }
            // Draws once with zero time so the sprites sit at the spawn point before the first
            // Tick; a zero dt also advances no trail timers.
            Draw(0f);
        }

        /// <summary>
        /// Only these three kinds test terrain; tanks, bubbles, mines and footprints pass through
        /// walls.
        /// </summary>
        private bool StopsAtWalls => Kind == DiMissileKind.Shard || Kind == DiMissileKind.Rifle || Kind == DiMissileKind.Dart;
        /// <summary>
        /// Rifle rounds and darts fly straight, and mines stay still.
        /// </summary>
        private bool Homing => Kind == DiMissileKind.Shard || Kind == DiMissileKind.Tank || Kind == DiMissileKind.Bubble
            || Kind == DiMissileKind.Footprints;

        // ---- simulation ----------------------------------------------------------

        private void Update()
        {
            try { Tick(); }
            catch (Exception e) { DiLog.Warn("missile", "Missile update: " + e.Message); UnityEngine.Object.Destroy(gameObject); }
        }

        private void Tick()
        {
            if (Owner == null) { UnityEngine.Object.Destroy(gameObject); return; }
            // While the owner is frozen by the time stop the shot does not age, move or redraw, so
            // it keeps all of its remaining life.
            if (TimeStop.Active && TimeStop.IsFrozen(Owner)) return;

            var dt = Time.deltaTime;
            age += dt;

            // Expiry is tested before movement, so a shot whose time has run out never takes a
            // further step.
            if (age >= life)
            {
                // The owner ends the shot where it got to; elsewhere it is cleared a little
                // later in case the owner's end never arrives.
                if (isOwner && !hidden) End((Kind == DiMissileKind.Tank || Kind == DiMissileKind.Bubble) ? 1 : 0);
                else if (age >= life + 0.6f) UnityEngine.Object.Destroy(gameObject);
                return;
            }

            // A hidden shot, or one paused by a bounce or a pin, only keeps aging and redrawing;
            // it neither moves nor tests hits.
            if (hidden || Cine.Now < pausedUntil) { Draw(dt); return; }

            if (Homing) Steer(dt);

            // A shard starts at half speed and rises to 1.15 times speed over its first 0.25
            // seconds: at age 0.1 the factor is 0.5 + 0.65 × 0.4 = 0.76.
            float spd = speed * (Kind == DiMissileKind.Shard ? Mathf.Lerp(0.5f, 1.15f, Mathf.Clamp01(age / 0.25f)) : 1f);
            var p0 = Pos;
            var p1 = Pos + Dir * spd * dt;
            if (Kind == DiMissileKind.Bubble)
                p1 += new Vector2(0f, Mathf.Sin(age * 5f + Id) * 0.6f * dt);   // the wobble of a bubble

            if (StopsAtWalls)
            {
                Vector2 hit, nrm;
                // The cast covers exactly this frame's step, so a fast shot cannot tunnel through
                // a thin wall between frames.
                if (Technique.CastTerrainHit(p0, Dir, (p1 - p0).magnitude, out hit, out nrm))
                {
                    // A dart bounces once off the first wall it meets.
                    if (Kind == DiMissileKind.Dart && bounces < 1 && nrm.sqrMagnitude > 0.01f)
                    {
                        bounces++;
                        Dir = Vector2.Reflect(Dir, nrm.normalized).normalized;
                        // The shot is set 0.06 units off the wall along the normal so the next
                        // cast does not begin inside the surface it just left.
                        Pos = hit + nrm.normalized * 0.06f;
                        Fx.Sparks(Pos, nrm, 70f, 3, 3f, 7f, DiColors.A(DiColors.Melt, 0.85f), 0.18f, 0.08f);
                        Draw(dt);
                        return;
                    }

                    Pos = hit;
                    if (isOwner) End(0);
                    else Hide();
                    return;
                }
            }

            // Only the caster's machine rules on hits, so nobody is hit twice over.
            if (isOwner && CheckHits(p0, p1)) return;

            Pos = p1;
            // Leaving the map area checked with a margin of 12 ends the shot on the owner's
            // machine and hides it elsewhere.
            if (!MapBounds.Contains(Pos, 12f))
            {
                if (isOwner) End(0); else Hide();
                return;
            }
            Draw(dt);
        }

        private void Steer(float dt)
        {
            // Footprints chase only their own target; the rest pick the nearest enemy
            // whenever theirs is missing or no longer an enemy.
            if (Kind == DiMissileKind.Footprints)
            {
                // A footprint trail whose target is no longer an enemy stops steering and runs
                // straight on.
                if (!DiAim.IsEnemy(Owner, target)) return;
            }
            else if (target == null || !DiAim.IsEnemy(Owner, target))
                target = DiAim.Nearest(Owner, Pos, 30f, false);
            if (target == null) return;

            float gate = Kind == DiMissileKind.Shard ? 0.06f
                : Kind == DiMissileKind.Footprints ? 0.05f
                : 0.15f;
            // No turning happens during the first moments of flight, so the shot leaves in its
            // launch direction before it homes.
            if (age < gate) return;

            var to = (Vector2)target.transform.position - Pos;
            if (to.sqrMagnitude < 0.0001f) return;

            float cur = Mathf.Atan2(Dir.y, Dir.x) * Mathf.Rad2Deg;
            float want = Mathf.Atan2(to.y, to.x) * Mathf.Rad2Deg;
            // MoveTowardsAngle takes the short way round and limits the turn per frame: at 540
            // degrees per second and a dt of 0.016 that is 8.64 degrees, and a turn from -170 to
            // 170 goes through 180, 20 degrees the short way.
            float next = Mathf.MoveTowardsAngle(cur, want, turn * dt);
            Dir = new Vector2(Mathf.Cos(next * Mathf.Deg2Rad), Mathf.Sin(next * Mathf.Deg2Rad));
        }

        private bool CheckHits(Vector2 p0, Vector2 p1)
        {
            // Tests this frame's whole segment, so a shot passing through a player between frames
            // still counts; the first enemy found in reach decides the result.
            foreach (var e in DiAim.Enemies(Owner))
                if (Bullets.DistanceToSegment(e.transform.position, p0, p1) <= Players.Radius(e) + hitR)
                {
                    // The contact point is taken as the middle of the step, and blasts and end
                    // effects use it.
                    Pos = Vector2.Lerp(p0, p1, 0.5f);
                    return Contact(e);
                }
            return false;
        }

        /// <summary>On their caster's machine only. Returns true when the shot is done or has backed off.</summary>
        private bool Contact(Player t)
        {
            // The owner's scale multiplies every damage value below.
            float scale = DiAim.Scale(Owner);

            switch (Kind)
            {
                case DiMissileKind.Shard:
                    if (DiAim.Blocking(t)) { End(2); return true; }
                    DiNet.Damage(Owner, t, Dir, Mathf.Max(0f, DiCfg.CdShardDamage.Value) * scale);
                    DiNet.Nudge(t, Dir * 3f);
                    DiLog.Once("shard_hit", "Crazy Diamond: a restored shard hit player " + t.playerID + ".");
                    End(1);
                    return true;

                // A blocked tank backs off, turns about and tries again.
                case DiMissileKind.Tank:
                    if (DiAim.Blocking(t))
                    {
                        // The bounce heads back along the path with an upward lift: a heading of
                        // (1, 0) becomes (-1, 0.6) normalized, about (-0.857, 0.514), after the
                        // tank first steps back 0.8 units.
                        var back = (-Dir + Vector2.up * 0.6f).normalized;
                        Pos -= Dir * 0.8f;
                        // The bounce is applied locally and sent to the others, so each copy
                        // reverses and pauses at the same spot.
                        DiMsBounce(OwnerId, Id, Pos.x, Pos.y, back.x, back.y);
                        if (Players.Networked) NetworkingManager.RPC_Others(typeof(DiMissile),
                            nameof(DiMsBounce), OwnerId, Id, Pos.x, Pos.y, back.x, back.y);
                        DiLog.Once("sha_block", "Sheer Heart Attack was blocked and bounced back to try again.");
                        return true;
                    }
                    DiBlast.Explode(Owner, Pos, DiCfg.ShaRadius.Value, DiCfg.ShaDamage.Value * scale,
                        DiCfg.ShaKnock.Value, false, DiBlast.Style.Tank);
                    DiLog.Once("sha_hit", "Sheer Heart Attack exploded on player " + t.playerID + ".");
                    End(1);
                    return true;

                // Bubbles and mines do not test for blocking; they explode on any enemy they
                // touch.
                case DiMissileKind.Bubble:
                    DiBlast.Explode(Owner, Pos, DiCfg.ScRadius.Value, DiCfg.ScDamage.Value * scale,
                        9f, false, DiBlast.Style.Bubble);
                    DiLog.Once("cat_hit", "Stray Cat: an air bubble bomb touched player " + t.playerID + ".");
                    End(1);
                    return true;

                case DiMissileKind.Mine:
                    DiBlast.Explode(Owner, Pos, DiCfg.KqMineRadius.Value, Mathf.Max(0f, DiCfg.KqMineDamage.Value) * scale,
                        DiCfg.KqKnock.Value * 0.8f, false, DiBlast.Style.Bomb);
                    DiLog.Once("kq_mine_hit", "Killer Queen: a touch bomb went off under player " + t.playerID + ".");
                    End(1);
                    return true;

                // Footprints catch only their own target; anyone else is passed by.
                case DiMissileKind.Footprints:
                {
                    // Returning false lets Tick carry the trail on through a player who is not its
                    // target.
                    if (t != target) return false;
                    bool blocked = DiAim.Blocking(t);
                    // The effect is looked up before End runs, and Caught is told whether the
                    // target was blocking.
                    var fx = Owner.GetComponent<DiHighwayStarEffect>();
                    End(blocked ? 2 : 1);
                    if (fx != null) fx.Caught(t, blocked);
                    return true;
                }

                case DiMissileKind.Dart:
                    if (DiAim.Blocking(t)) { End(2); return true; }
                    DiNet.Damage(Owner, t, Dir, Mathf.Max(0f, DiCfg.RtDamage.Value) * scale);
                    DiRattEffect.Melt(Owner, t);
                    DiLog.Once("ratt_hit", "Ratt: a melting dart hit player " + t.playerID + ".");
                    End(1);
                    return true;

                default: // rifle round
                    if (DiAim.Blocking(t)) { End(2); return true; }
                    DiNet.Damage(Owner, t, Dir, Mathf.Max(0f, DiCfg.BcDamage.Value) * scale);
                    DiLog.Once("bc_hit", "Bad Company: a soldier round hit player " + t.playerID + ".");
                    End(1);
                    return true;
            }
        }

        /// Detonate in flight (owner only).
        internal void Detonate()
        {
            if (!isOwner || hidden) return;
            float scale = DiAim.Scale(Owner);

            if (Kind == DiMissileKind.Mine)
            {
                DiBlast.Explode(Owner, Pos, DiCfg.KqMineRadius.Value, Mathf.Max(0f, DiCfg.KqMineDamage.Value) * scale,
                    DiCfg.KqKnock.Value * 0.8f, false, DiBlast.Style.Bomb);
            }
            else if (Kind == DiMissileKind.Tank)
            {
                DiBlast.Explode(Owner, Pos, DiCfg.ShaRadius.Value, DiCfg.ShaDamage.Value * scale,
                    DiCfg.ShaKnock.Value, false, DiBlast.Style.Tank);
            }
            else
            {
                DiBlast.Explode(Owner, Pos, DiCfg.ScRadius.Value, DiCfg.ScDamage.Value * scale,
                    9f, false, DiBlast.Style.Bubble);
            }
            End(1);
        }

        /// <summary>
        /// A hidden shot stays in the registry and keeps aging, but Of, EndEnemiesNear and PinTanks
        /// skip it and it draws nothing.
        /// </summary>
        private void Hide()
        {
            hidden = true;
            if (body != null) body.enabled = false;
            if (glow != null) glow.enabled = false;
        }

        private void Draw(float dt)
        {
            if (body == null) return;
            float deg = Mathf.Atan2(Dir.y, Dir.x) * Mathf.Rad2Deg;
            body.transform.position = new Vector3(Pos.x, Pos.y, 0f);
            glow.transform.position = new Vector3(Pos.x, Pos.y, 0f);
            // fxTimer counts down each frame, and each trail below resets it to its own interval
            // when it reaches zero.
            fxTimer -= dt;

            switch (Kind)
            {
                case DiMissileKind.Shard:
                    // The 90-degree offset turns the sprite so its up axis follows the heading.
                    body.transform.rotation = Quaternion.Euler(0f, 0f, deg - 90f);
                    body.transform.localScale = Vector3.one * 0.75f;
                    glow.transform.localScale = Vector3.one * 1.3f;
                    if (fxTimer <= 0f)
                    {
                        fxTimer = 0.03f;
                        Fx.Spark(Pos - Dir * 0.3f, -Dir * 3f + UnityEngine.Random.insideUnitCircle * 2f, 0.1f,
                            DiColors.A(DiColors.Diamond, 0.9f), 0.25f, 16);
                    }
                    break;

                case DiMissileKind.Tank:
                    body.transform.rotation = Quaternion.identity;
                    // The tank is never rotated; only its horizontal scale flips with the sign of
                    // its heading, and the glow pulses between 1.15 and 1.65.
                    body.transform.localScale = new Vector3(Dir.x >= 0f ? 1.1f : -1.1f, 1.1f, 1f);
                    glow.transform.localScale = Vector3.one * (1.4f + 0.25f * Mathf.Sin(age * 18f));
                    if (fxTimer <= 0f)
                    {
                        fxTimer = 0.05f;   // a heavy machine leaving a trail of smoke
                        Fx.Spark(Pos - Dir * 0.5f, -Dir * 2f + Vector2.up, 0.12f,
                            DiColors.A(new Color(0.6f, 0.55f, 0.5f), 0.7f), 0.35f, 15);
                    }
                    break;

                case DiMissileKind.Bubble:
                {
                    float pulse = 1f + 0.08f * Mathf.Sin(age * 9f + Id);   // it pulses like a living thing
                    // Stretching one axis by the pulse and squeezing the other by the same factor
                    // keeps the bubble's apparent size roughly steady.
                    body.transform.localScale = new Vector3(0.95f * pulse, 0.95f / pulse, 1f);
                    glow.transform.localScale = Vector3.one * 1.5f;
                    break;
                }

                case DiMissileKind.Mine:
                {
                    float left = life - age;
                    float pulse = 0.5f + 0.5f * Mathf.Sin(age * (left < 1.2f ? 22f : 9f));   // frantic near the end
                    body.transform.rotation = Quaternion.identity;
                    body.transform.localScale = Vector3.one * (0.55f + 0.06f * pulse);
                    // The glow's scale is derived from twice the trigger radius, so it grows and
                    // shrinks with the mine's trigger setting.
                    glow.transform.localScale = Vector3.one * (hitR * 2f + 0.25f * pulse);
                    glow.color = DiColors.A(DiColors.Lilac, 0.25f + 0.35f * pulse);
                    break;
                }

                case DiMissileKind.Footprints:
                    body.transform.rotation = Quaternion.Euler(0f, 0f, deg - 90f);
                    body.transform.localScale = Vector3.one * 0.42f;
                    glow.transform.localScale = Vector3.one * 1.1f;
                    // stepLeft counts distance covered rather than time: at speed 10 a track
                    // appears about every 0.038 seconds; the dt check keeps the zero-time draw in
                    // Setup from leaving a print.
                    stepLeft -= speed * dt;
                    if (stepLeft <= 0f && dt > 0f)
                    {
                        // A track every 0.38 units of ground covered, feet alternating either
                        // side of the shot's own line.
                        stepLeft = 0.38f;
                        leftFoot = !leftFoot;
                        var side = new Vector2(-Dir.y, Dir.x) * (leftFoot ? 0.13f : -0.13f);
                        var ft = Fx.Sprite("di_foot", 0.5f, 0.5f);
                        // Without the foot art, a plain spark marks each step in its place.
                        if (ft != null) Fx.Spawn(ft, Pos + side, deg - 90f, 0.36f, 0.32f, DiColors.A(DiColors.Highway, 0.9f), 0.7f, 15);
                        else Fx.Spark(Pos + side, Vector2.zero, 0.12f, DiColors.A(DiColors.Highway, 0.9f), 0.6f, 15);
                    }
                    break;

                case DiMissileKind.Dart:
                    // drawn slightly behind the shot's own position, along its direction
                    body.transform.position = new Vector3(Pos.x - Dir.x * 0.2f, Pos.y - Dir.y * 0.2f, 0f);
                    body.transform.rotation = Quaternion.Euler(0f, 0f, deg);
                    body.transform.localScale = Vector3.one * 0.62f;
                    glow.transform.localScale = Vector3.one * 0.5f;
                    if (fxTimer <= 0f)
                    {
                        fxTimer = 0.04f;
                        Fx.Spark(Pos - Dir * 0.4f, -Dir * 2f + Vector2.down, 0.08f, DiColors.A(DiColors.Melt, 0.8f), 0.25f, 15);
                    }
                    break;

                default: // rifle round — a yellow streak
                    // The streak is stretched from 0.55 units behind the shot up to its position.
                    Fx.Stretch(body, Pos - Dir * 0.55f, Pos, 0.09f);
                    glow.transform.localScale = Vector3.one * 0.45f;
                    break;
            }
        }

        private void EndFx(int fx)
        {
            // The blocked ending gives only white sparks back along the path, whatever the kind.
            if (fx == 2)
            {
                Fx.Sparks(Pos, -Dir, 120f, 6, 4f, 9f, new Color(1f, 1f, 1f, 0.9f), 0.2f, 0.12f);
                return;
            }

            switch (Kind)
            {
                case DiMissileKind.Shard:
                    // A hit (fx 1) gives a larger flash, twice the sparks and a sound; a wall or
                    // expiry end gives the smaller version.
                    Fx.Flash(Pos, fx == 1 ? 1.8f : 1f, DiColors.A(DiColors.Pink, 0.9f), 0.15f);
                    Fx.Sparks(Pos, -Dir, 140f, fx == 1 ? 8 : 4, 4f, 10f, DiColors.A(DiColors.Diamond, 0.95f), 0.25f, 0.1f);
                    if (fx == 1) Sfx.Play("di_shard", 0.6f, 1.3f);
                    break;

                case DiMissileKind.Rifle:
                    Fx.Flash(Pos, 0.6f, DiColors.A(DiColors.Olive, 0.8f), 0.08f);
                    break;

                case DiMissileKind.Dart:
                    Fx.Flash(Pos, fx == 1 ? 1.1f : 0.6f, DiColors.A(DiColors.Melt, 0.85f), 0.12f);
                    if (fx == 1) Fx.Sparks(Pos, Vector2.down, 120f, 6, 2f, 6f, DiColors.A(DiColors.Melt, 0.9f), 0.35f, 0.12f);
                    break;

                case DiMissileKind.Footprints:
                    Fx.Ring(Pos, 0.2f, 1.6f, DiColors.A(DiColors.Highway, 0.85f), 0.25f);
                    break;

                default: // tank, bubble, mine
                    // Only an fx 0 end flashes here: mines that expire, which end with 0, flash,
                    // while tanks and bubbles, which end with 1 whether they explode or expire, do
                    // not.
                    if (fx == 0)
                        Fx.Flash(Pos, 1.2f, DiColors.A(Kind == DiMissileKind.Tank ? DiColors.Blast : DiColors.Lilac, 0.6f), 0.15f);
                    break;
            }
        }

        private void OnDestroy()
        {
            // Removing the shot from All keeps later lookups and RPC matches from finding a
            // destroyed shot; the two sprite objects are destroyed along with it.
            All.Remove(this);
            if (body != null) UnityEngine.Object.Destroy(body.gameObject);
            if (glow != null) UnityEngine.Object.Destroy(glow.gameObject);
        }
    }
}
