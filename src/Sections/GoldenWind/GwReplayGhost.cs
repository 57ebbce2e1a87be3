/*
 * Plays back a recorded path and shot list as a ghost that glides along the path and fires bolts.
 * Spawn parses the path and shots from semicolon-separated text, builds the ghost's sprites, and
 * adds it to a static list. Running, Stop and EndBolt look ghosts up in that list by owner and id.
 * Each frame, a tape clock advances by the replay speed, cues whose time has come are fired, bolts
 * move under gravity, and the ghost is placed at the interpolated path point. When the tape and
 * cues are spent, or Stop is called, the ghost fades out and destroys itself once its last bolt is
 * gone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.GoldenWind
{
    /// <summary>
    /// One aid's replay ghost: a translucent copy of the owner that walks the recorded
    /// path once, re-firing the recorded shots as bolts, damage and all. Bolts keep
    /// flying after the path has ended; the ghost goes once they are all gone.
    ///
    /// Every instance simulates. Only on the owner's screen do bolts look for enemies;
    /// a hit is then passed to everyone else through
    /// <see cref="GwMoodyBlues.GwReplayBoltEnd"/>.
    /// </summary>
    public class GwReplayGhost : MonoBehaviour
    {
        /// <summary>
        /// Every live ghost on this client; OnDestroy removes each one.
        /// </summary>
        private static readonly List<GwReplayGhost> All = new List<GwReplayGhost>();
        /// <summary>
        /// Seconds a bolt may fly before it ends without landing.
        /// </summary>
        private const float BoltLife = 1.2f;
        /// <summary>
        /// Used as the fade-out time and also as the extra reach added to an enemy's radius in
        /// OwnerHit.
        /// </summary>
        private const float Fade = 0.3f;

        /// <summary>
        /// Positions sampled step tape-seconds apart; At interpolates between them.
        /// </summary>
        private readonly List<Vector2> path = new List<Vector2>();
        /// <summary>
        /// Sorted by T after parsing, so Update can fire them in order with a single index.
        /// </summary>
        private readonly List<Cue> cues = new List<Cue>();
        private readonly List<Bolt> bolts = new List<Bolt>();

        /// <summary>
        /// T is the tape time of the shot, From its origin, and Dir a unit direction.
        /// </summary>
        private struct Cue { public float T; public Vector2 From, Dir; }
        private sealed class Bolt
        {
            /// <summary>
            /// Matches bolts across clients in EndBolt; every client numbers its bolts in the same
            /// order.
            /// </summary>
            public int Index;
            public Vector2 Pos;
            public Vector2 Vel;
            public float Age;
            public bool Dead;
            public SpriteRenderer Glow;
            public SpriteRenderer Core;
        }

        private Player owner;
        private int ownerId;
        private int id;
        private int fired;          // cues fired this pass
        private bool isOwner;
        private bool done;          // the path ended (or the aid released)
        private float step;
        /// <summary>
        /// Tape seconds played per real second.
        /// </summary>
        private float speed;
        private float damage;
        private float boltSpeed;
        private float boltGravity;
        private float boltLift;
        private float clock;        // tape time
        /// <summary>
        /// Real seconds this ghost has run, not counting time spent frozen.
        /// </summary>
        private float age;
        /// <summary>
        /// Tape length of the path; Update treats the path as over once the clock reaches it.
        /// </summary>
        private float length;
        /// <summary>
        /// The age at which done was set, the start of the fade-out.
        /// </summary>
        private float doneAge;
        private float nextTrail;
        private float nextGhostTrail;

        private SpriteRenderer body, core, dial, halo;

        internal static void Spawn(Player owner, int id, string pathStr, string shotStr,
                                   float step, float speed, float damage,
                                   float boltSpeed, float boltGravity, float boltLift)
        {
            var go = new GameObject("SV_GwReplayGhost");
            GwTransient.Add(go);
            var g = go.AddComponent<GwReplayGhost>();
            g.owner = owner;
            g.ownerId = owner.playerID;
            g.id = id;
            // Only the owner's client tests bolts against enemies. The others just simulate flight
            // until told a bolt ended.
            g.isOwner = Players.IsLocal(owner.data);
            // The clamps keep the tape and bolts usable: step at least 0.02, speed at least 0.1,
            // gravity not negative, and lift within 0–40.
            g.step = Mathf.Max(0.02f, step);
            g.speed = Mathf.Max(0.1f, speed);
            g.damage = damage;
            g.boltSpeed = boltSpeed;
            g.boltGravity = Mathf.Max(0f, boltGravity);
            g.boltLift = Mathf.Clamp(boltLift, 0f, 40f);
            g.Parse(pathStr, shotStr);
            g.Build();
            All.Add(g);

            // The appearing flourish: a lash from her spirit to where the path begins.
            Vector2 start = g.path.Count > 0 ? g.path[0] : (Vector2)owner.transform.position;
            GwFx.Lash(StandSpirit.PositionOf(owner), start, GwColors.Replay, GwColors.Digital, 0.10f, Fade);
            Fx.Flash(start, 2.4f, GwColors.A(GwColors.Replay, 0.85f), 0.25f);
            Fx.Ring(start, 2.6f, Fade, GwColors.A(GwColors.Digital, 0.85f), Fade);
            // The spirit animates for the replay's real duration plus 0.2 seconds, within 0.4–3. A
            // length of 2 at speed 1.5 gives about 1.53 seconds.
            StandSpirit.Play(owner, "replay", Mathf.Clamp(g.length / g.speed + 0.2f, 0.4f, 3f));
            Sfx.Play("gw_rewind", 0.85f);
        }

        internal int Id { get { return id; } }
        internal static GwReplayGhost Running(int ownerID)
        {
            // The first ghost of that owner that is still playing, or null.
            return All.Find(delegate(GwReplayGhost x)
            { return x != null && x.ownerId == ownerID && !x.done; });
        }

        internal static void Stop(int ownerID, int id)
        {
            GwReplayGhost g = All.Find(delegate(GwReplayGhost x)
            { return x != null && x.ownerId == ownerID && x.id == id; });
            if (g == null || g.done) return;
            g.done = true;
            g.doneAge = g.age;
            // With every cue counted as fired, the done test in Update is bypassed, and the ghost
            // fades from the current age.
            g.fired = g.cues.Count;   // nothing more is played, but live bolts still land
        }

        internal static void EndBolt(int ownerID, int id, int bolt, Vector2 at, bool landed)
        {
            GwReplayGhost g = All.Find(delegate(GwReplayGhost x)
            { return x != null && x.ownerId == ownerID && x.id == id; });
            if (g == null) return;
            Bolt b = g.bolts.Find(delegate(Bolt x) { return x.Index == bolt; });
            // A ghost that is gone, or a bolt that already ended, is ignored. A repeat notice for
            // the same bolt changes nothing.
            if (b != null && !b.Dead) g.Kill(b, at, landed);
        }

        // --------------------------------------------------------------- build

        private void Parse(string pathStr, string shotStr)
        {
            // The path is "x,y" pairs joined by ';'; "1.5,2;3,4" gives two points. A null string
            // or an unreadable part adds nothing.
            foreach (string part in (pathStr ?? "").Split(';'))
            {
                string[] xy = part.Split(',');
                float x, y;
                if (xy.Length < 2 || !P(xy[0], out x) || !P(xy[1], out y)) continue;
                path.Add(new Vector2(x, y));
            }
            // Each shot is "t,fx,fy,dx,dy", meaning tape time, origin and direction; parts with
            // fewer fields or bad numbers are dropped.
            foreach (string part in (shotStr ?? "").Split(';'))
            {
                string[] f = part.Split(',');
                float t, fx, fy, dx, dy;
                if (f.Length < 5 || !P(f[0], out t) || !P(f[1], out fx) || !P(f[2], out fy)
                    || !P(f[3], out dx) || !P(f[4], out dy)) continue;
                var dir = new Vector2(dx, dy);
                // A zero direction has no heading to normalize, so that shot is dropped.
                if (dir.sqrMagnitude < 0.0001f) continue;
                cues.Add(new Cue { T = t, From = new Vector2(fx, fy), Dir = dir.normalized });
            }
            cues.Sort(delegate(Cue a, Cue b) { return a.T.CompareTo(b.T); });
            // Tape length is the number of gaps times step. Eleven samples at 0.1 give 1.0; an
            // empty or one-point path gives the floor of 0.1.
            length = Mathf.Max(0.1f, (path.Count - 1) * step);
        }

        private static bool P(string s, out float v)
        {
            // Parsing with the invariant culture reads '.' as the decimal point on every client,
            // whatever the local settings.
            return float.TryParse(s, System.Globalization.NumberStyles.Float,
                                  System.Globalization.CultureInfo.InvariantCulture, out v);
        }

        private void Build()
        {
            Transform t = transform;
            // The four layers start transparent; Draw sets their colour and size each frame.
            halo = Fx.MakeSprite("SV_GwGhostHalo", Visuals.GlowSprite, Color.clear, 11, t);
            body = Fx.MakeSprite("SV_GwGhostBody", Visuals.GlowSprite, Color.clear, 12, t);
            core = Fx.MakeSprite("SV_GwGhostCore", Visuals.DotSprite, Color.clear, 13, t);
            dial = Fx.MakeSprite("SV_GwGhostDial", Fx.RingSprite, Color.clear, 14, t);
            if (path.Count > 0) t.position = path[0];
        }

        /// <summary>Where the path stands <paramref name="tape"/> deep, interpolated
        /// between the <see cref="step"/>-spaced samples so fast replays stay smooth.</summary>
        private Vector2 At(float tape)
        {
            if (path.Count == 0) return (Vector2)transform.position;
            // For example, step 0.1 and tape 0.25 give f 2.5, halfway between samples 2 and 3.
            // Past the end, f clamps to the last sample.
            float f = Mathf.Clamp(tape / step, 0f, path.Count - 1);
            // Capping at Count-2 keeps i+1 in range at the very end. A one-point path gives -1 and
            // returns that point.
            int i = Mathf.Min(path.Count - 2, Mathf.FloorToInt(f));
            if (i < 0) return path[0];
            return Vector2.Lerp(path[i], path[i + 1], f - i);
        }

        // -------------------------------------------------------------- flight

        private void Update()
        {
            // The ghost ends at once if its owner is gone or dead, or no longer has Moody Blues;
            // OnDestroy clears its bolts.
            if (owner == null || owner.data == null || owner.data.dead
                || owner.GetComponent<GwMoodyBlues>() == null)
            { Destroy(gameObject); return; }
            // A time stop pauses everything here, including bolts, the clock and the fade.
            if (TimeStop.IsFrozen(owner)) return;
            float dt = Time.deltaTime;
            age += dt;

            if (!done)
            {
                // One frame may pass several cue times, so the loop fires each one it reaches.
                // Cues timed after the path ends still fire, with the ghost held at the last
                // point.
                clock += dt * speed;
                while (fired < cues.Count && cues[fired].T <= clock) Fire(cues[fired++]);
                if (clock >= length && fired >= cues.Count)
                {
                    done = true;
                    doneAge = age;
                    Fx.Ring(transform.position, 0.4f, 2.2f, GwColors.A(GwColors.Replay, 0.7f), Fade);
                }
            }

            // Move only flags bolts as dead; they are removed afterwards, so the list never
            // changes while being walked.
            for (int i = bolts.Count - 1; i >= 0; i--) Move(bolts[i], dt);
            bolts.RemoveAll(delegate(Bolt b) { return b.Dead; });

            // The ghost stays until the fade is over and every bolt has ended, even if the path
            // finished earlier.
            if (done && age - doneAge >= Fade && bolts.Count == 0)
            { Destroy(gameObject); return; }
            Draw();
        }

        private void Fire(Cue c)
        {
            // Update passes cues[fired++], so fired is already incremented here and the first bolt
            // gets Index 1. Velocity adds lift to the aimed speed: direction (1,0), speed 20 and
            // lift 5 give (20,5).
            var b = new Bolt
            {
                Index = fired,
                Pos = c.From,
                Vel = c.Dir * boltSpeed + Vector2.up * boltLift,
                Glow = Fx.MakeSprite("SV_GwReplayBoltGlow", Fx.BeamSprite,
                                     GwColors.A(GwColors.Replay, 0.55f), 15, null),
                Core = Fx.MakeSprite("SV_GwReplayBolt", Fx.BeamSprite,
                                     GwColors.A(Color.white, 0.95f), 16, null),
            };
            // Bolt sprites have no parent, so they are tracked separately and destroyed in Kill or
            // OnDestroy.
            GwTransient.Add(b.Glow.gameObject);
            GwTransient.Add(b.Core.gameObject);
            bolts.Add(b);
            Fx.Flash(c.From, 0.9f, GwColors.A(GwColors.Digital, 0.85f), 0.12f);
            // A brief beam joins the ghost to the shot's origin.
            Fx.Beam(transform.position, c.From, 0.08f, GwColors.A(GwColors.Replay, 0.6f), 0.1f);
            Sfx.Play("gw_replay", 0.4f, UnityEngine.Random.Range(0.95f, 1.1f));
        }

        private void Move(Bolt b, float dt)
        {
            if (b.Dead) return;
            b.Age += dt;
            // Gravity is added before the step, so this frame's distance already includes it.
            b.Vel += Vector2.down * boltGravity * dt;
            float run = b.Vel.magnitude * dt;
            Vector2 dir = b.Vel.sqrMagnitude > 0.0001f ? b.Vel.normalized : Vector2.right;

            // Old bolts, and bolts more than the margin outside the map, end at their current spot
            // without landing.
            if (b.Age >= BoltLife || !MapBounds.Contains(b.Pos, 4f)) { Kill(b, b.Pos, false); return; }

            // OwnerHit returns true only after it has already ended the bolt, so nothing further
            // is done to it.
            if (isOwner && OwnerHit(b, dir, run)) return;
            float hit = Technique.CastTerrain(b.Pos, dir, run, out Vector2 normal);
            // A terrain hit shorter than this frame's travel ends the bolt at the contact point.
            if (hit < run - 0.001f) { Kill(b, b.Pos + dir * hit, false); return; }

            b.Pos += dir * run;
            Vector2 tail = b.Pos - dir * 0.9f;
            Fx.Stretch(b.Glow, tail, b.Pos, 0.32f);
            Fx.Stretch(b.Core, tail + dir * 0.35f, b.Pos, 0.10f);
            // nextTrail is shared by all of this ghost's bolts, so together they drop at most one
            // spark every 0.03 seconds.
            if (Cine.Now >= nextTrail)
            {
                nextTrail = Cine.Now + 0.03f;
                Fx.Spark(b.Pos, -dir * 2f, 0.07f, GwColors.A(GwColors.Digital, 0.8f), 0.20f, 17);
            }
        }

        /// <summary>The bolt reaches a visible enemy on the owner's screen: one hit,
        /// then the bolt ends here and everyone else hears
        /// <see cref="GwMoodyBlues.GwReplayBoltEnd"/>. True when it hit.</summary>
        private bool OwnerHit(Bolt b, Vector2 dir, float len)
        {
            // The test segment stops at terrain, so enemies behind a wall are not reached.
            float seg = Technique.CastTerrain(b.Pos, dir, len, out Vector2 _);
            var to = b.Pos + dir * Mathf.Min(len, seg);
            foreach (var e in GwAim.Enemies(owner))
            {
                if (!BodyVisibility.Visible(e)) continue;
                // The reach is Fade plus 0.8 of the enemy's radius; a radius of 1 gives 1.1. The
                // first enemy in range takes the hit, and the loop ends there.
                if (Bullets.DistanceToSegment(e.transform.position, b.Pos, to)
                    > Fade + Players.Radius(e) * 0.8f) continue;
                // The value returned by GwNet.Hit decides whether the end is shown as landed.
                bool dealt = GwNet.Hit(owner, e, dir, damage);

                Vector2 at = (Vector2)e.transform.position;
                Kill(b, at, dealt);
                GwMoodyBlues.GwReplayBoltEnd(ownerId, id, b.Index, at.x, at.y, dealt);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(GwMoodyBlues), "GwReplayBoltEnd",
                        new object[] { ownerId, id, b.Index, at.x, at.y, dealt });
                GwLog.Once("mb_hit",
                    "Moody Blues replay bolt hit player " + e.playerID
                    + " (landed " + dealt + ", " + damage.ToString("0") + " dmg).");
                return true;
            }
            return false;
        }

        private void Kill(Bolt b, Vector2 at, bool landed)
        {
            b.Dead = true;
            if (b.Glow != null) Destroy(b.Glow.gameObject);
            if (b.Core != null) Destroy(b.Core.gameObject);
            // A landed end gives a larger flash in the digital colour and seven sparks, against
            // three for a miss.
            Fx.Flash(at, landed ? 1.5f : 0.8f,
                     GwColors.A(landed ? GwColors.Digital : GwColors.Replay, 0.8f), 0.14f);
            Fx.Sparks(at, -b.Vel, 120f, landed ? 7 : 3, 3f, 8f,
                      GwColors.A(GwColors.Replay, 0.9f), 0.2f, 0.08f);
        }

        // ------------------------------------------------------------ drawing

        private void Draw()
        {
            Vector2 here = At(clock);
            Vector2 before = (Vector2)transform.position;
            transform.position = here;

            // Alpha rises over the first 0.15 seconds and falls over Fade after done. Halfway
            // through a 0.3-second fade gives 0.5.
            float run = done ? Mathf.Clamp01(1f - (age - doneAge) / Fade) : Mathf.Clamp01(age / 0.15f);
            // A fast flicker between 0.7 and 1.0 of the body's alpha.
            float wink = 0.85f + 0.15f * Mathf.Sin(age * 37f);
            float r = owner != null ? Players.Radius(owner) * 2.2f : 1.4f;

            halo.transform.localScale = new Vector3(r * 1.9f, r * 1.9f, 1f);
            halo.color = GwColors.A(GwColors.Replay, 0.22f * run);
            body.transform.localScale = new Vector3(r * 1.05f, r * 1.25f, 1f);
            body.color = GwColors.A(GwColors.Replay, 0.6f * run * wink);
            core.transform.localScale = new Vector3(r * 0.35f, r * 0.35f, 1f);
            core.color = GwColors.A(GwColors.Digital, 0.85f * run);
            dial.transform.localScale = new Vector3(r * 1.4f, r * 1.4f, 1f);
            // The dial turns one full turn per second at speed 1, clockwise, faster as speed
            // rises.
            dial.transform.rotation = Quaternion.Euler(0f, 0f, -age * 360f * speed);
            dial.color = GwColors.A(GwColors.Digital, 0.7f * run);

            // Trail puffs appear only while the path is still playing. They come at most every
            // 0.05 seconds, and only if the ghost moved more than 0.02 units this frame.
            if (done || Cine.Now < nextGhostTrail || (here - before).sqrMagnitude < 0.0004f) return;
            nextGhostTrail = Cine.Now + 0.05f;
            Fx.Drift(Visuals.GlowSprite, before, Vector2.zero, r * 0.9f,
                     GwColors.A(GwColors.Replay, 0.25f), 0.25f, 0f, 11);
        }

        private void OnDestroy()
        {
            // The bolt sprites were made without a parent, so they are destroyed here along with
            // the ghost.
            All.Remove(this);
            foreach (var b in bolts)
            {
                if (b.Glow != null) Destroy(b.Glow.gameObject);
                if (b.Core != null) Destroy(b.Core.gameObject);
            }
        }
    }
}
