using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using StandverseCards.Core;

namespace StandverseCards.Sections.StoneOcean
{
    // ============================================================ motion

    /// <summary>
    /// Per-player movement state for Stone Free (zip-line + flight) and Stone
    /// Ocean (cage). Read by SoVelocityPatch (velocity), SoGravityPatch
    /// (gravity) and SoNoJumpPatch (jump).
    /// </summary>
    internal static class SoMotion
    {
        internal sealed class State
        {
            public bool Zip;
            public Vector2 ZipDir;
            public float ZipSpeed;
            public float ZipLeft;
            public float ZipUntil;
            public float FlipUntil, FlipAccel;
            public float CageUntil;
            public Rect Cage;
            public float NoJumpUntil;
            public bool Active(float now) { return Zip || now < FlipUntil || now < CageUntil || now < NoJumpUntil; }

            // Origin of the timed effects, for release by ReleaseBy.
            public int SourceID = -1, FlipSource = -1, CageSource = -1, NoJumpSource = -1;
        }

        private static readonly Dictionary<int, State> States = new Dictionary<int, State>();

        // Players whose Stone Free zip just finished this frame — used by the
        // wall-ride's handoff so the hang only starts on genuine arrival.
        private static readonly HashSet<int> Arrived = new HashSet<int>();

        /// <summary>Number of players with a motion state; at 0 every patch passes
        /// straight through.</summary>
        internal static int Count { get { return States.Count; } }

        internal static bool TakeArrival(Player p)
        {
            // This consumes the flag, so one arrival can start at most one hang.
            return p != null && Arrived.Remove(p.playerID);
        }

        private static State Get(Player p)
        {
            State s;
            // A state is created lazily on first use. Removal happens in Tick, Release or
            // ClearAll.
            if (!States.TryGetValue(p.playerID, out s))
            {
                States[p.playerID] = s = new State();
            }
            // Safety cleanup for API replacements/copies that disable or
            // destroy the player without a normal Stone Ocean OnDestroy.
            if (p.gameObject.GetComponent<SoMotionMarker>() == null)
                p.gameObject.AddComponent<SoMotionMarker>();
            return s;
        }

        internal static bool TryGet(CharacterData data, out State s)
        {
            s = null;
            // The Count check is a fast path, so a lookup is skipped while no one has any motion
            // state.
            return data != null && data.player != null && States.Count > 0 &&
                States.TryGetValue(data.player.playerID, out s);
        }

        internal static void StartZip(Player p, Vector2 dir, float speed, float distance)
        {
            if (p == null || p.data == null || !Players.IsLocal(p.data)) return;
            var s = Get(p);
            s.Zip = true;
            s.ZipDir = dir.normalized;
            // The 5 floor keeps the distance/speed division finite and makes a zero or negative
            // configured speed still move the player.
            s.ZipSpeed = Mathf.Max(5f, speed);
            s.ZipLeft = Mathf.Max(0f, distance);
            // The timer is a backstop in case the distance is never used up, for example when the
            // player is blocked. Travel time plus 0.1s, clamped to 0.05–0.7s: 12 units at speed 40
            // gives 0.4s.
            s.ZipUntil = Cine.Now + Mathf.Clamp(distance / s.ZipSpeed + 0.1f, 0.05f, 0.7f);
            // Responsiveness: set the zip velocity right away so the zip is instant.
            if (SoNet.VelocityField != null && p.data.playerVel != null)
                SoNet.VelocityField.SetValue(p.data.playerVel, s.ZipDir * s.ZipSpeed);
        }

        internal static void StartFlip(Player p, float seconds, float accel, int sourceID)
        {
            if (p == null || p.data == null || !Players.IsLocal(p.data)) return;
            var s = Get(p);
            s.FlipUntil = Cine.Now + Mathf.Clamp(seconds, 0.1f, 4f);
            s.FlipAccel = Mathf.Clamp(accel, 0f, 200f);
            s.FlipSource = sourceID;
        }

        internal static void StartCage(Player p, Rect box, float seconds, int sourceID)
        {
            if (p == null || p.data == null || !Players.IsLocal(p.data)) return;
            var s = Get(p);
            s.Cage = box;
            s.CageUntil = Cine.Now + Mathf.Clamp(seconds, 0.1f, 4f);
            s.CageSource = sourceID;
        }

        internal static void StartNoJump(Player p, float seconds, int sourceID)
        {
            if (p == null || p.data == null || !Players.IsLocal(p.data)) return;
            var s = Get(p);
            // Max keeps a longer no-jump already in effect, but the source is still overwritten.
            // ReleaseBy on the newest source therefore clears the whole window.
            s.NoJumpUntil = Mathf.Max(s.NoJumpUntil, Cine.Now + Mathf.Clamp(seconds, 0.1f, 4f));
            s.NoJumpSource = sourceID;
        }

        internal static bool Caged(Player p)
        {
            State s;
            return p != null && States.TryGetValue(p.playerID, out s) && Cine.Now < s.CageUntil;
        }

        internal static void EndZip(Player p)
        {
            State s;
            if (p != null && States.TryGetValue(p.playerID, out s)) s.Zip = false;
        }

        internal static void EndFlip(Player p)
        {
            State s;
            if (p != null && States.TryGetValue(p.playerID, out s)) s.FlipUntil = 0f;
        }

        /// <summary>Releases every state originating from one source player.
        /// Caged victims are released too.</summary>
        internal static void ReleaseBy(int sourceID)
        {
            foreach (var kv in States)
            {
                // Each timed effect is matched by its own source, so one player releasing touches
                // only the effects it caused.
                if (kv.Value.FlipSource == sourceID) kv.Value.FlipUntil = 0f;
                if (kv.Value.CageSource == sourceID) kv.Value.CageUntil = 0f;
                if (kv.Value.NoJumpSource == sourceID) kv.Value.NoJumpUntil = 0f;
                // Zip has no source of its own; it is always self-started, so the key is the
                // source.
                if (kv.Key == sourceID) kv.Value.Zip = false;
            }
        }

        internal static void Release(Player p)
        {
            if (p != null) States.Remove(p.playerID);
        }

        internal static void ClearAll()
        {
            States.Clear();
            Arrived.Clear();
        }

        /// <summary>Applies zip/flight/cage to a player's velocity. Called from
        /// the prefix of PlayerVelocity.FixedUpdate.</summary>
        internal static void Tick(CharacterData data, ref Vector2 velocity)
        {
            State s;
            if (!TryGet(data, out s)) return;
            var p = data.player;
            float now = Cine.Now;
            if (data.dead || !data.isPlaying || !Players.IsLocal(data) || !s.Active(now))
            { if (!s.Active(now) || data.dead) States.Remove(p.playerID); return; }
            // The player stays frozen under time stop, and the state stays in place so it resumes
            // once time runs again.
            if (TimeStop.IsFrozen(p)) return;

            // Time is scaled by the game's time scale, so slow motion slows the zip and the climb.
            // A zero time scale skips the whole tick, which avoids dividing by dt in the zip step.
            float dt = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            if (dt <= 0f) return;

            if (s.Zip)
            {
                if (s.ZipLeft <= 0.01f || now >= s.ZipUntil || data.isStunned)
                {
                    // Arrival counts only when the zip ran out of distance or nearly did (0.35 or
                    // less left) and was not cut short by a stun. A zip ended by its timer far
                    // from the wall therefore never starts the hang.
                    if (s.ZipLeft <= 0.35f && !data.isStunned) Arrived.Add(p.playerID);
                    // Cap the leftover speed along the zip direction.
                    float along = Vector2.Dot(velocity, s.ZipDir);
                    float cap = s.ZipSpeed * 0.25f;
                    // Only the component along the zip direction is trimmed, to a quarter of the
                    // zip speed. Sideways speed is kept, so a player who steers during the zip
                    // keeps that input.
                    if (along > cap) velocity -= s.ZipDir * (along - cap);
                    s.Zip = false;
                }
                else
                {
                    float step = s.ZipSpeed * dt;
                    // Clamping the last step to ZipLeft/dt lands the zip on the remaining distance
                    // instead of overshooting it. Example: ZipSpeed 40 and dt 0.02 give a step of
                    // 0.8; with 0.3 left the speed becomes 15, which covers exactly 0.3.
                    float v = step > s.ZipLeft ? s.ZipLeft / dt : s.ZipSpeed;
                    velocity = s.ZipDir * v;
                    s.ZipLeft -= v * dt;
                }
            }

            if (now < s.FlipUntil)
            {
                // Hold against gravity with a gentle climb; counters fall.
                velocity += Vector2.up * (20f + s.FlipAccel) * dt;
                if (velocity.y > 18f) velocity.y = 18f;
            }

            if (now < s.CageUntil)
                Confine(p, s.Cage, ref velocity, dt);
        }

        private static void Confine(Player p, Rect box, ref Vector2 v, float dt)
        {
            // The margin is capped at 40% of the smaller side, so a box narrower than the player
            // still keeps minX < maxX and minY < maxY.
            float r = Mathf.Min(Players.Radius(p), Mathf.Min(box.width, box.height) * 0.4f);
            float minX = box.xMin + r, maxX = box.xMax - r;
            float minY = box.yMin + r, maxY = box.yMax - r;

            // Only snap pathological/outside positions; tiny corrections would
            // create visible jitter every frame.
            Vector2 pos = p.transform.position;
            // The 0.6 tolerance outside the inner bounds lets normal bouncing happen without
            // teleports.
            if (pos.x < minX - 0.6f || pos.x > maxX + 0.6f || pos.y < minY - 0.6f || pos.y > maxY + 0.6f)
            {
                var clamped = new Vector2(Mathf.Clamp(pos.x, minX, maxX), Mathf.Clamp(pos.y, minY, maxY));
                p.transform.position = new Vector3(clamped.x, clamped.y, p.transform.position.z);
                pos = clamped;
            }

            Vector2 predicted = pos + v * dt;
            // Outward velocity is reflected at 30% and capped at 4, which gives a soft rebound off
            // the cage wall instead of a hard stop.
            if (predicted.x > maxX && v.x > 0f) v.x = Mathf.Max(-4f, -v.x * 0.3f);
            if (predicted.x < minX && v.x < 0f) v.x = Mathf.Min(4f, -v.x * 0.3f);
            if (predicted.y > maxY && v.y > 0f) v.y = Mathf.Max(-3f, -v.y * 0.2f);
            // The floor absorbs the fall completely, so a caged player rests on the cage bottom
            // without bouncing.
            if (predicted.y < minY && v.y < 0f) v.y = 0f;
        }

        /// <summary>True while flying — the natural-gravity skip decision.</summary>
        internal static bool SkipGravity(CharacterData data)
        {
            State s;
            if (!TryGet(data, out s)) return false;
            float now = Cine.Now;
            return s.Zip || now < s.FlipUntil;
        }

        internal static bool NoJump(CharacterData data)
        {
            State s;
            return TryGet(data, out s) && Cine.Now < s.NoJumpUntil;
        }
    }

    // Prefixes: a postfix would lose to the base continuous rigidbody
    // integration and make the motion pulse. With no active state they
    // immediately pass through, so the patches cost next to nothing.
    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class SoVelocityPatch
    {
        [HarmonyPriority(Priority.Low)]
        static void Prefix(CharacterData ___data, ref Vector2 ___velocity)
        {
            if (SoMotion.Count == 0) return;
            try { SoMotion.Tick(___data, ref ___velocity); }
            catch (Exception e) { SoLog.Warn("Movement override", e); SoMotion.ClearAll(); }
        }
    }

    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class SoGravityPatch
    {
        static bool Prefix(CharacterData ___data)
        {
            if (SoMotion.Count == 0) return true;
            // On error gravity runs normally, so an exception can only cost the flight, never
            // leave a player floating.
            try { return !SoMotion.SkipGravity(___data); } catch { return true; }
        }
    }

    // Suppresses jump input while a no-jump state is active.
    [HarmonyPatch(typeof(GeneralInput), "Update")]
    internal static class SoNoJumpPatch
    {
        static void Postfix(GeneralInput __instance, CharacterData ___data)
        {
            if (SoMotion.Count == 0 || __instance == null) return;
            try
            {
                if (!SoMotion.NoJump(___data)) return;
                // This runs as a postfix, after the input has been read, so the flags are cleared
                // before anything later in the frame uses them.
                __instance.jumpWasPressed = false;
                __instance.jumpIsPressed = false;
            }
            catch { }
        }
    }

    // ============================================================ facades

    /// <summary>
    /// Stone Free delivery. The string lashes ahead, damages and yanks a foe
    /// to the user, or zips the user along the string toward a wall.
    /// </summary>
    internal static class SoLash
    {
        internal enum Mode { Yank, Cage }
        internal const int FxMiss = 0, FxFoe = 1, FxWall = 2;

        /// <summary>Casts the lash: terrain first (no reach through walls), then
        /// the nearest enemy whose body crosses the line. Returns the effect.</summary>
        internal static int Fire(Player owner, Vector2 aim, float range, Mode mode, Player seek)
        {
            Vector2 from = owner.transform.position;
            Vector2 muzzle = StandSpirit.FrontOf(owner);
            // If the user stands tight against a wall, the Stand's front spot
            // is inside the wall — start the string from the user instead.
            Vector2 toM = muzzle - from;
            // A cast from the user to the Stand's front spot that hits terrain means that spot is
            // inside the wall.
            if (toM.sqrMagnitude > 0.01f && Technique.CastTerrainHit(from, toM.normalized, toM.magnitude,
                out _, out _)) muzzle = from;
            Vector2 dir = aim.sqrMagnitude > 0.0001f ? aim.normalized : Vector2.right;
            // A sought target retargets the lash at its body.
            if (seek != null)
            {
                // The direction comes from the user's body, not from the muzzle, so terrain casts
                // and enemy checks share one origin.
                Vector2 to = (Vector2)seek.transform.position - from;
                dir = to.normalized;
            }

            Vector2 end;
            float hit = Technique.CastTerrain(from, dir, range, out end);
            Vector2 wall = from + dir * hit;

            Player target = seek;
            if (target == null)
            {
                float best = float.MaxValue;
                foreach (Player pl in PlayerManager.instance.players)
                {
                    if (!SoNet.IsEnemy(owner, pl)) continue;
                    Vector2 tp = pl.transform.position;
                    // An enemy counts if its centre is within its radius plus 0.5 of the segment
                    // up to the terrain hit. Enemies behind the wall are never picked.
                    if (Bullets.DistanceToSegment(tp, from, wall) > Players.Radius(pl) + 0.5f) continue;
                    // The nearest along the lash wins, measured by projection on the direction,
                    // not by straight distance.
                    float t = Vector2.Dot(tp - from, dir);
                    if (t < best) { best = t; target = pl; }
                }
            }

            int fx = FxMiss;
            int targetID = -1;
            if (target != null)
            {
                wall = target.transform.position;
                fx = FxFoe;
                targetID = target.playerID;
                CatchFoe(owner, target, dir, mode);
            }
            else if (hit < range - 0.05f)
            {
                fx = FxWall;
                // The pull stops one radius plus 0.6 short of the wall. Example: a wall 10 away
                // and radius 0.5 give a zip of 8.9.
                float pull = Mathf.Max(0f, Vector2.Distance(from, wall) - Players.Radius(owner) - 0.6f);
                SoMotion.StartZip(owner, (wall - from).normalized, SoCfg.SfZipSpeed.Value, pull);
                SoLog.Once("zip", "Stone Free string zip toward a wall (" + pull.ToString("0.0") + " units).");
            }

            // The Stand strikes and the string plays — locally, and for any
            // remote player in the world (identical on every screen).
            SoLashFx(owner.playerID, muzzle.x, muzzle.y, wall.x, wall.y, targetID, fx, (int)mode);
            // Each client draws the effect itself from these values, so one RPC keeps every screen
            // showing the same lash.
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SoLash), "SoLashFx",
                    new object[] { owner.playerID, muzzle.x, muzzle.y, wall.x, wall.y, targetID, fx, (int)mode });
            return fx;
        }

        private static void CatchFoe(Player owner, Player t, Vector2 dir, Mode mode)
        {
            bool blocked = SoNet.Blocking(t);
            if (mode == Mode.Cage)
            {
                // Cage mode: merged lash — damage, then the cage.
                if (!blocked) SoNet.Damage(owner, t, dir, Mathf.Max(0f, SoCfg.SoDamage.Value) * SoNet.Scale(owner));
                SoCage.Begin(owner, t, SoCfg.SoCageSeconds.Value, true);
                SoLog.Once("ocean_cage", "Stone Ocean lash caged player " + t.playerID + ".");
                return;
            }
            if (blocked) return;
            SoNet.Damage(owner, t, dir, Mathf.Max(0f, SoCfg.SfDamage.Value) * SoNet.Scale(owner));
            Vector2 pull = (Vector2)owner.transform.position - (Vector2)t.transform.position;
            // A foe sitting on the user falls back to the reverse lash direction, so the pull
            // still has a direction.
            Vector2 dir2 = pull.sqrMagnitude > 0.01f ? pull.normalized : -dir;
            // Yank the foe toward the user along the string, capped by distance.
            float yank = Mathf.Min(Mathf.Max(5f, SoCfg.SfYank.Value), 6f + pull.magnitude * 3f);
            SoNet.Launch(t, dir2 * yank + Vector2.up * 5f,
                0.45f);
            SoLog.Once("yank", "Stone Free string yanked player " + t.playerID + ".");
        }

        [UnboundRPC]
        public static void SoLashFx(int ownerID, float ox, float oy, float ex, float ey,
            int targetID, int fx, int mode)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null) return;
            Vector2 from = new Vector2(ox, oy);
            Vector2 to = new Vector2(ex, ey);
            Player target = Players.ById(targetID);

            // A zip to a wall plays the "zip" pose; a lash plays the "lash"
            // pose. Either falls back to the plain strike if it does not play.
            bool posed = fx == FxWall
                ? StandSpirit.PlayAt(owner, "zip", 0.5f, to)
                : StandSpirit.Play(owner, "lash", 0.42f, to - from, target);
            var stand = StandSpirit.Of(owner);
            if (!posed && stand != null) stand.Strike(to);

            SoTether.Show(owner, target, to, fx == FxFoe ? 0.35f : 0.25f);
            Sfx.Play("so_lash", 0.85f, UnityEngine.Random.Range(0.95f, 1.08f));
            if (fx == FxFoe)
            {
                // Impact flash and a kinetic ripple only on the actual target.
                Fx.Flash(to, 2f, SoColors.A(SoColors.StringHot, 0.9f), 0.16f);
                Fx.Ring(to, 0.2f, 1.8f, SoColors.A(SoColors.String, 0.9f), 0.25f);
            }
            else if (fx == FxWall)
            {
                Sfx.Play("so_zip", 0.7f, 1f);
                Fx.Sparks(to, from - to, 90f, 6, 4f, 9f, SoColors.StringHot, 0.2f);
            }
            if (mode == (int)Mode.Cage)
                SoLog.Once("ocean_fx", "Stone Ocean merged lash drawn.");
        }
    }

    /// <summary>
    /// The visible string: from the Stand's front to the lash point (or the
    /// caught foe) while it extends, holds, then retracts. Update re-fits it
    /// every frame.
    /// </summary>
    public class SoTether : MonoBehaviour
    {
        private Player owner;
        private Player target;
        private Vector2 point;
        private float life;
        private float age;
        private SpriteRenderer sheath;
        private SpriteRenderer core;

        internal static void Show(Player owner, Player target, Vector2 point, float seconds)
        {
            var go = new GameObject("SV_SoTether");
            var t = go.AddComponent<SoTether>();
            t.owner = owner;
            t.target = target;
            t.point = point;
            t.life = seconds;
            t.sheath = Fx.MakeSprite("SV_SoTetherSheath", Fx.BeamSprite, SoColors.A(SoColors.String, 0.5f), 15, go.transform);
            t.core = Fx.MakeSprite("SV_SoTetherCore", Fx.BeamSprite, SoColors.StringHot, 16, go.transform);
            SoFx.Track(go);
            t.Place();
            SoFx.StringLine(StandSpirit.FrontOf(owner), point, 0.12f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // The string is removed early if its owner leaves, so it never follows a missing user.
            if (age >= life || owner == null || !owner.gameObject.activeInHierarchy)
            { Destroy(gameObject); return; }
            Place();
        }

        private void Place()
        {
            Vector2 from = StandSpirit.FrontOf(owner);
            // A target that dies or is disabled mid-lash leaves the string on the last lash point.
            Vector2 to = target != null && target.gameObject.activeInHierarchy
                ? (Vector2)target.transform.position : point;
            // The 0.05 floor guards against dividing by a zero life.
            float t = Mathf.Clamp01(age / Mathf.Max(0.05f, life));
            // Extend, hold, retract to the Stand.
            float col = t < 0.25f ? t / 0.25f : (t > 0.75f ? 1f - (t - 0.75f) / 0.25f : 1f);
            Vector2 head = Vector2.Lerp(from, to, Mathf.Clamp01(col));
            Fx.Stretch(sheath, from, head, 0.34f);
            Fx.Stretch(core, from, head, 0.1f);
            // The string stays fully opaque until 30% of its life, then fades to 0.3 alpha at the
            // end.
            float a = Mathf.Clamp01(1.3f - t);
            sheath.color = SoColors.A(SoColors.String, 0.5f * a);
            core.color = SoColors.A(SoColors.StringHot, a);
        }
    }

    // ============================================================ effect tags

    /// <summary>
    /// Stone Free. Block: with a foe close, the Stand rushes it; otherwise the
    /// string lashes, yanking a foe or zipping the user to a wall to hang there.
    /// </summary>
    public class SoStoneFreeEffect : SoBlockTechnique<SoStoneFreeEffect>
    {
        internal float readyAt = 0f;

        // Wall-ride handoff after a zip to a wall.
        private bool hangPending;
        private float hangUntil;

        internal static void RearmAll()
        {
            SoRegistry<SoStoneFreeEffect>.ForEach(e => { e.readyAt = 0f; e.hangPending = false; });
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive) return;
            // Stone Ocean supersedes the request entirely: no lash, no rush.
            if (Has("Stone Ocean")) return;
            if (TimeStop.IsFrozen(player) || Cine.Now < readyAt) return;
            // A second rush mid-rush would stack gun-locks and scale surprises.
            if (StandRush.IsRushing(player)) return;
            Player near = SoNet.Nearest(player, transform.position,
                Mathf.Max(0.5f, SoCfg.SfCloseRange.Value) + Players.Radius(player), true);
            if (StandRules.Evolved(player, "Stone Free"))
            {
                // Evolved: rush only, and the cooldown starts only when a rush
                // actually begins.
                if (near != null && Rush(near))
                    readyAt = Cine.Now + Mathf.Max(0.5f, SoCfg.SfCooldown.Value);
                return;
            }
            // In normal form the cooldown is taken before the choice, so a failed rush that falls
            // through to the lash uses the same charge.
            readyAt = Cine.Now + Mathf.Max(0.5f, SoCfg.SfCooldown.Value);

            if (near != null && Rush(near))
                return;                                   // the rush IS the action

            // Otherwise lash the string; reaching a wall zips the user there.
            if (SoLash.Fire(player, AimOwner(), Mathf.Max(2f, SoCfg.SfRange.Value), SoLash.Mode.Yank, null)
                == SoLash.FxWall && SoCfg.SfHangSeconds.Value > 0.05f)
            {
                // Hang by the string once the zip arrives at the wall.
                hangPending = true;
                // The hang request expires 0.9s after the lash. The zip time is capped at 0.7s, so
                // the timer outlasts any zip that arrives.
                hangUntil = Cine.Now + 0.9f;
            }
            SoLog.Once("stonefree", "Stone Free lashed its string for the first time.");
        }

        /// <summary>Called when this card is used to boost another request.</summary>
        internal bool LashFor(Vector2 aim, float range)
        {
            if (!IsLocal || !Alive || Has("Stone Ocean") || TimeStop.IsFrozen(player) ||
                StandRush.IsRushing(player)) return false;
            // An upgrade's range is raised to at least this card's own range; it is never
            // shortened.
            if (SoLash.Fire(player, aim, Mathf.Max(range, Mathf.Max(2f, SoCfg.SfRange.Value)),
                SoLash.Mode.Yank, null) == SoLash.FxWall && SoCfg.SfHangSeconds.Value > 0.05f)
            {
                hangPending = true;
                hangUntil = Cine.Now + 0.9f;
            }
            SoLog.Once("stonefree_upgrade", "Stone Free lashed its string for an upgrade's block (superset).");
            return true;
        }

        private bool Rush(Player foe)
        {
            Vector2 dir = (Vector2)foe.transform.position - (Vector2)transform.position;
            // A short close-range rush; the final strike knocks the foe away.
            bool ok = StandRush.Start(player, dir.sqrMagnitude > 0.01f ? dir.normalized : AimOwner(),
                new RushSpec
                {
                    Hits = Mathf.Clamp(SoCfg.SfRushHits.Value, 1, 20),
                    Seconds = Mathf.Clamp(SoCfg.SfRushSeconds.Value, 0.2f, 2f),
                    Damage = Mathf.Max(0f, SoCfg.SfRushDamage.Value),
                    Length = 3.4f, Width = 2.2f, Knock = 1.5f,
                    FinalKnock = Mathf.Clamp(SoCfg.SfRushKnock.Value, 0f, 40f),
                    HitSound = "so_ora"
                });
            if (ok) SoLog.Once("sf_rush", "Stone Free ORA rush on player " + foe.playerID + " (close range).");
            return ok;
        }

        // Wall-ride once a zip to a wall has arrived.
        private void Update()
        {
            if (!hangPending || !IsLocal) return;
            if (Cine.Now > hangUntil || !Alive) { hangPending = false; return; }
            // The hang waits for Tick to flag a real arrival. A zip that was stunned or timed out
            // clears only through the expiry above.
            if (!SoMotion.TakeArrival(player)) return;
            hangPending = false;
            if (TimeStop.IsFrozen(player)) return;
            // Hang by the string on whatever face the Stand landed against.
            if (StandMove.WallRide(player, Mathf.Clamp(SoCfg.SfHangSeconds.Value, 0.1f, 4f),
                new WallRideSpec { Speed = 6f, Reach = 1.15f, JumpKick = 11f, Ceilings = true, Clip = "wallride" }))
                SoLog.Once("sf_hang", "Stone Free: hanging by the string after a zip.");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SoMotion.EndZip(player);
        }
    }

    /// <summary>
    /// Stone Ocean. Block: the Stand fires the merged cage lash. While a player
    /// is caged, bullets hitting it deal bonus damage.
    /// </summary>
    public class SoStoneOceanEffect : SoBlockTechnique<SoStoneOceanEffect>
    {
        internal float readyAt = 0f;

        internal static void RearmAll()
        {
            SoRegistry<SoStoneOceanEffect>.ForEach(e => e.readyAt = 0f);
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || TimeStop.IsFrozen(player) || Cine.Now < readyAt) return;
            // The cooldown starts even when nothing is in range, so a missed lash still uses the
            // charge.
            readyAt = Cine.Now + Mathf.Max(0.5f, SoCfg.SoCooldown.Value);
            float range = Mathf.Max(2f, SoCfg.SoRange.Value);
            // Seeking starts from the Stand's front, while the lash itself is cast from the user.
            Player foe = SoNet.Nearest(player, StandSpirit.FrontOf(player), range, true);
            SoLash.Fire(player, AimOwner(), range, SoLash.Mode.Cage, foe);
            SoLog.Once("stoneocean", "Stone Ocean merged lash fired (seeking " +
                (foe != null ? "player " + foe.playerID : "nothing") + ").");
        }

        /// <summary>Caged-victim bullet hook: adds bonus damage for a bullet
        /// that hit a caged player.</summary>
        internal void OnBulletHit(Player target, Vector2 point, float bulletDamage)
        {
            // Bonus damage is a multiple of the bullet's damage. Example: 50 damage with a 0.4
            // setting adds 20.
            if (!SoCage.IsCaged(target) || bulletDamage <= 0f) return;
            float bonus = bulletDamage * Mathf.Max(0f, SoCfg.SoCagedBonus.Value);
            if (bonus <= 0f) return;
            SoNet.Damage(player, target, (Vector2)target.transform.position - point, bonus);
            SoLog.Once("ocean_bonus", "Stone Ocean: bullet on a caged foe dealt +" + bonus.ToString("0") + " bonus damage.");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SoMotion.EndZip(player);
            // Release the cages we own everywhere.
            try { if (player != null) SoCage.ReleaseBy(player.playerID); } catch { }
        }
    }

    /// <summary>
    /// Component added to player GameObjects that get a motion state. It
    /// releases that state when the player object is disabled.
    /// </summary>
    public class SoMotionMarker : MonoBehaviour
    {
        private void OnDisable()
        {
            // This runs on every disable, such as a round reset, so its state never survives into
            // the player's next life.
            try { SoMotion.Release(GetComponent<Player>()); } catch { }
        }
    }
}
