/*
 * Runs an enemy clone of a hit player. The clone chases the owner's nearest enemy, is pulled
 * toward its original, hurts foes it touches, absorbs enemy bullets and crumbles when it ends.
 * Each clone registers in Live, and Of finds the unfinished clone for a given original. Only the
 * owner's machine simulates physics, contact and damage, and it reports position through
 * SbPwSelfEffect.SbPwPos about every 0.08 s. Other machines glide toward those reports. Every
 * ending goes through End, which broadcasts SbPwEnd so each machine runs Finish with the same
 * position and reason. Two Harmony patches hook in: one spawns clones on projectile hits, and one
 * bends the original's velocity toward its clone.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;
using UnboundLib;

namespace StandverseCards.Sections.SteelBallRun
{
    public class SbPwClone : MonoBehaviour
    {
        /// <summary>
        /// End reasons travel through the SbPwEnd RPC into Finish and choose its effects: a fade
        /// plays a seam, and the other three crumble the body, with Sponge also crumbling the
        /// original and Blocked adding a ring.
        /// </summary>
        internal const int EndFade = 0;
        internal const int EndSponge = 1;
        internal const int EndBlocked = 2;
        internal const int EndShot = 3;

        /// <summary>
        /// Clones join this list in Spawn and leave it in OnDestroy; Of, EndFor, ClearAll and the
        /// pull patch all search it.
        /// </summary>
        internal static readonly List<SbPwClone> Live = new List<SbPwClone>();
        private Player owner;
        private Player original;
        private bool isOwner;
        private bool grounded;
        private bool attracted;
        private bool finished;
        /// <summary>
        /// Starting at -10 lets the 0.35 s jump gate in Simulate pass on the very first frame.
        /// </summary>
        private float lastJump = -10f;
        private float facing = 1f;
        private Vector2 pos;
        private Vector2 vel;
        /// <summary>
        /// Last state reported by the owner; non-owner copies extrapolate remotePos by remoteVel
        /// and glide toward it.
        /// </summary>
        private Vector2 remotePos;
        private Vector2 remoteVel;
        private float born;
        /// <summary>
        /// Lifetime end; Update pushes it forward while time stop freezes the owner, so a frozen
        /// clone does not age.
        /// </summary>
        private float until;
        private float lastRemote;
        private float hp;
        private float maxHp;
        private float sendTimer;
        private float step;
        private float flash;
        private SbPwBody look;
        private SpriteRenderer tether;
        /// <summary>
        /// Maps a foe's playerID to the time its next contact hit is allowed.
        /// </summary>
        private readonly Dictionary<int, float> contactReady = new Dictionary<int, float>();

        internal int OwnerID { get { return owner != null ? owner.playerID : -1; } }
        internal int OriginalID { get { return original != null ? original.playerID : -1; } }
        internal Vector2 Position { get { return pos; } }
        internal float Radius { get { return look != null ? look.Radius : 0.66f; } }
        /// <summary>
        /// Sets a grace period after birth during which the clone neither pulls nor touches; PsArm
        /// is clamped to 0–1.5 s, so a setting of 2 gives 1.5 s.
        /// </summary>
        internal bool Armed { get { return !finished && Cine.Now >= born + Mathf.Clamp(SbPwCfg.PsArm.Value, 0f, 1.5f); } }

        internal static SbPwClone Of(int originalID)
        {
            foreach (SbPwClone clone in Live)
                if (clone != null && !clone.finished && clone.OriginalID == originalID) return clone;
            return null;
        }

        /// <summary>
        /// Runs on every machine through the SbPwSpawn RPC, so all copies start from the same
        /// point, lifetime and health.
        /// </summary>
        internal static void Spawn(Player owner, Player original, Vector2 at, float seconds, float hp)
        {
            // An earlier unfinished clone of the same original is destroyed with no effects, so
            // each original has at most one live clone after this.
            SbPwClone old = Of(original.playerID);
            if (old != null) Destroy(old.gameObject);

            GameObject holder = new GameObject("SV_SbPwClone");
            holder.transform.position = new Vector3(at.x, at.y, 0f);
            SbPwClone clone = holder.AddComponent<SbPwClone>();
            clone.owner = owner;
            clone.original = original;
            // Only the machine that controls the owner simulates, applies bullet damage and
            // decides endings.
            clone.isOwner = Players.IsLocal(owner.data);
            clone.pos = at;
            clone.remotePos = at;
            // lastRemote starts at birth, so the 1.2 s silence timeout on non-owner copies counts
            // from spawn.
            clone.born = clone.lastRemote = Cine.Now;
            clone.until = Cine.Now + seconds;
            clone.hp = clone.maxHp = hp;
            // The clone faces the original: original at x=3 and clone at x=5 gives dx=-2 and
            // facing -1; dx=0 gives Sign 1 and faces right.
            float dx = ((Vector2)original.transform.position - at).x;
            clone.facing = Mathf.Sign(dx) >= 0f ? 1f : -1f;

            clone.look = new SbPwBody(original, holder.transform, true);
            clone.tether = Fx.MakeSprite("SV_SbPwTether", Fx.BeamSprite, SbColors.A(SbColors.Navy, 0f), 12, null);
            Live.Add(clone);
            SbPwFx.Seam(at, 1f);
            // The first draw uses opacity 0 and full health, which places the body before the
            // fade-in in Draw begins.
            clone.look.Draw(at, clone.facing, 0f, false, 0f, 0f, 1f);
        }

        /// <summary>
        /// A negative ownerID ends every clone. The loop walks a copy of Live so the list can
        /// change while clones are destroyed.
        /// </summary>
        internal static void EndFor(int ownerID, bool fx)
        {
            foreach (SbPwClone clone in new List<SbPwClone>(Live))
                if (clone != null && (ownerID < 0 || clone.OwnerID == ownerID))
                {
                    if (fx) SbPwFx.Crumble(clone.pos, clone.Radius, clone.look != null ? clone.look.Skin : Color.grey, 6);
                    Destroy(clone.gameObject);
                }
        }

        internal static void ClearAll()
        {
            foreach (SbPwClone clone in new List<SbPwClone>(Live))
                if (clone != null) Destroy(clone.gameObject);
            // Empties Live at once instead of waiting for each OnDestroy.
            Live.Clear();
        }

        /// <summary>
        /// Fed by SbPwPos on non-owner machines; each report also resets the silence timer checked
        /// in Update.
        /// </summary>
        internal void Remote(Vector2 at, Vector2 v)
        {
            remotePos = at;
            remoteVel = v;
            lastRemote = Cine.Now;
        }

        /// <summary>
        /// Runs once per clone on each machine; the finished flag ignores repeats. Effects sit in a
        /// try block, so a failing effect still reaches Destroy.
        /// </summary>
        internal void Finish(Vector2 at, int reason)
        {
            if (finished) return;
            finished = true;
            pos = at;
            Color skin = look != null ? look.Skin : Color.grey;
            try
            {
                if (reason == EndFade) SbPwFx.Seam(pos, 0.8f);
                else
                {
                    SbPwFx.Crumble(pos, Radius, skin, reason == EndShot ? 10 : 16);
                    Sfx.Play("sb_sponge", reason == EndShot ? 0.6f : 0.95f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
                }
                // On Sponge the original crumbles too, and the camera shakes along the direction
                // from the clone to the original.
                if (reason == EndSponge && original != null && original.gameObject.activeInHierarchy)
                {
                    Vector2 mine = original.transform.position;
                    SbPwFx.Crumble(mine, Players.Radius(original) * 0.8f, skin, 10);
                    Fx.Shake((mine - pos).normalized * 0.6f);
                }
                if (reason == EndBlocked)
                    Fx.Ring(pos, 0.4f, 2.6f, SbColors.A(Color.white, 0.75f), 0.22f);
            }
            catch (Exception ex) { SbLog.Warn("pw_end", "Clone end fx: " + ex.Message); }
            Destroy(gameObject);
        }

        /// <summary>
        /// Single cleanup point for every way a clone goes away: it leaves the list and frees its
        /// body and tether.
        /// </summary>
        private void OnDestroy()
        {
            Live.Remove(this);
            if (look != null) look.Destroy();
            if (tether != null) Destroy(tether.gameObject);
        }

        private void Update()
        {
            if (finished) return;
            float dt = Time.deltaTime;
            // A missing, dead or inactive owner or original removes the clone locally with a small
            // crumble and no broadcast.
            bool ownerGone = owner == null || owner.data == null || owner.data.dead
                             || !owner.gameObject.activeInHierarchy;
            bool origGone = original == null || original.data == null || original.data.dead
                            || !original.gameObject.activeInHierarchy;
            // Non-owner copies also give up after 1.2 s without a position report.
            if (ownerGone || origGone || (!isOwner && Cine.Now - lastRemote > 1.2f))
            {
                SbPwFx.Crumble(pos, Radius, look != null ? look.Skin : Color.grey, 6);
                Destroy(gameObject);
                return;
            }

            bool frozen = TimeStop.IsFrozen(owner);
            if (frozen) until += TimeStop.Shift(dt);
            // The owner broadcasts the fade. Other copies wait 0.4 s longer for that RPC and then
            // fade on their own.
            if (Cine.Now >= until)
            {
                if (isOwner) End(EndFade);
                else if (Cine.Now >= until + 0.4f) Finish(pos, EndFade);
                return;
            }

            if (!frozen)
            {
                if (isOwner) Simulate(dt);
                else
                {
                    remotePos += remoteVel * dt;
                    // Frame-rate-independent smoothing: at dt=1/60 the factor is 1-e^(-0.233)≈0.21
                    // of the remaining gap per frame.
                    pos = Vector2.Lerp(pos, remotePos, 1f - Mathf.Exp(-14f * dt));
                }
            }
            // A frozen clone stands still but keeps reporting, so remote copies do not crumble.
            else if (isOwner) Send(dt, Vector2.zero);
            // Simulate can end the clone through End and Finish, which sets finished.
            if (finished) return;

            // Bullets are erased on every machine so they vanish everywhere, but only the owner
            // subtracts health.
            EatBullets(dt);
            if (finished) return;
            Draw(dt);
        }

        /// <summary>
        /// Calls SbPwEnd directly as well as by RPC, because RPC_Others does not reach this
        /// machine.
        /// </summary>
        private void End(int reason)
        {
            if (finished || owner == null) return;
            int ownerID = owner.playerID;
            int originalID = OriginalID;
            Vector2 at = pos;
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SbPwSelfEffect), nameof(SbPwSelfEffect.SbPwEnd),
                    ownerID, originalID, at.x, at.y, reason);
            SbPwSelfEffect.SbPwEnd(ownerID, originalID, at.x, at.y, reason);
        }

        /// <summary>
        /// Owner-only step: steer toward the owner's nearest enemy within 500, apply gravity and
        /// the pull, move, maybe jump, check bounds and contact, then report state.
        /// </summary>
        private void Simulate(float dt)
        {
            float r = Radius;
            Player foe = SbAim.Nearest(owner, pos, 500f);
            float range = Mathf.Clamp(SbPwCfg.PsRange.Value, 1f, 30f);
            Vector2 toOriginal = (Vector2)original.transform.position - pos;
            float dist = toOriginal.magnitude;
            // Attraction needs the clone armed, within range (PsRange clamped to 1–30) and the
            // original counted as the owner's enemy.
            attracted = Armed && dist < range && SbAim.IsEnemy(owner, original);

            float want = foe != null ? foe.transform.position.x - pos.x : 0f;
            // A 0.3-unit dead zone stops the clone from jittering when it lines up with its
            // target; run speed is clamped to 2–30.
            float targetVx = Mathf.Abs(want) > 0.3f
                ? Mathf.Sign(want) * Mathf.Clamp(SbPwCfg.PsSpeed.Value, 2f, 30f) : 0f;
            vel.x = Mathf.MoveTowards(vel.x, targetVx, Accel * dt);
            // Gravity drops to a quarter while attracted so the pull can lift the clone; fall
            // speed is capped at 60.
            vel.y -= Gravity * (attracted ? 0.25f : 1f) * dt;
            vel.y = Mathf.Max(vel.y, -60f);

            bool hitWall;
            if (attracted)
            {
                // weight is 1 at contact and 0 at range. With range 10 and dist 4, weight is 0.6,
                // strength is min+0.6·(max-min) and the blend rate is 3+9·0.6=8.4 per second.
                float weight = 1f - Mathf.Clamp01(dist / range);
                float min = Mathf.Max(0f, SbPwCfg.PsPullMin.Value);
                float max = Mathf.Max(0f, SbPwCfg.PsPullMax.Value);
                float strength = Mathf.Lerp(min, max, weight);
                vel = Vector2.Lerp(vel, toOriginal.normalized * strength, 1f - Mathf.Exp(-(3f + 9f * weight) * dt));
                SbLog.Once("pw_attract", string.Format(
                    "Another World's You: the clone and its original attract each other ({0:0.#} units).", dist));
            }
            hitWall = MoveAndCollide(dt, r);
            if (Mathf.Abs(vel.x) > 0.5f) facing = Mathf.Sign(vel.x);

            // Grounded jumps fire on a wall hit while running, a ledge ahead when the foe is no
            // more than 3 below, or a foe at least 2.5 above within 7 across. Airborne wall jumps
            // need 0.6 s since the last jump and use the lower speed of 17.2.
            if (!attracted && Cine.Now - lastJump > 0.35f && foe != null)
            {
                float lift = foe.transform.position.y - pos.y;
                bool ledge = grounded && targetVx != 0f && !GroundAhead(r, Mathf.Sign(targetVx)) && lift > -3f;
                bool platform = grounded && lift > 2.5f && Mathf.Abs(want) < 7f;
                bool wall = hitWall && targetVx != 0f;
                if ((grounded && (wall || ledge || platform))
                    || (!grounded && wall && Cine.Now - lastJump > 0.6f))
                {
                    vel.y = wall && !grounded ? 17.2f : JumpSpeed;
                    lastJump = Cine.Now;
                    grounded = false;
                }
            }
            // Leaving the map bounds ends the clone with the Shot reason.
            if (!MapBounds.Contains(pos, 1.5f)) { End(EndShot); return; }
            Touch(r);
            if (finished) return;

            Send(dt, vel);
        }

        /// <summary>
        /// Throttles reports to one RPC per 0.08 s; nothing is sent unless the game is networked.
        /// </summary>
        private void Send(float dt, Vector2 v)
        {
            sendTimer -= dt;
            if (sendTimer <= 0f && Players.Networked)
            {
                sendTimer = 0.08f;
                NetworkingManager.RPC_Others(typeof(SbPwSelfEffect), nameof(SbPwSelfEffect.SbPwPos),
                    owner.playerID, OriginalID, pos.x, pos.y, v.x, v.y);
            }
        }

        private const float Gravity = 45f;
        private const float JumpSpeed = 21.5f;
        private const float Accel = 70f;

        /// <summary>
        /// Splits the move into substeps no longer than 0.4r, from 1 to 12: r=0.66 gives a cap of
        /// 0.264, so a 1.0 move takes ceil(3.79)=4 steps. X then Y is tested per step with a body
        /// of 0.92r.
        /// </summary>
        private bool MoveAndCollide(float dt, float r)
        {
            bool hitWall = false;
            float body = r * 0.92f;
            Vector2 move = vel * dt;
            float cap = r * 0.4f;
            int steps = Mathf.Clamp(Mathf.CeilToInt(move.magnitude / cap), 1, 12);
            Vector2 delta = move / steps;
            bool floor = false;
            for (int i = 0; i < steps; i++)
            {
                if (delta.x != 0f)
                {
                    Vector2 next = new Vector2(pos.x + delta.x, pos.y);
                    // When grounded, a blocked sideways step is retried 0.35 higher so the clone
                    // climbs small bumps.
                    if (!Technique.OverlapsTerrain(next, body)) pos = next;
                    else if (grounded && !Technique.OverlapsTerrain(next + Vector2.up * 0.35f, body))
                        pos = next + Vector2.up * 0.35f;
                    else { hitWall = true; vel.x = 0f; delta.x = 0f; }
                }
                if (delta.y != 0f)
                {
                    Vector2 next = new Vector2(pos.x, pos.y + delta.y);
                    if (!Technique.OverlapsTerrain(next, body)) pos = next;
                    else
                    {
                        if (delta.y < 0f) floor = true;
                        vel.y = 0f;
                        delta.y = 0f;
                    }
                }
            }
            // Grounded means the clone landed this frame, or a probe 0.12 below overlaps terrain
            // while it is not rising.
            grounded = floor || (vel.y <= 0.01f && Technique.OverlapsTerrain(pos + Vector2.down * 0.12f, body));
            return hitWall;
        }

        /// <summary>
        /// Casts downward from a point 1.6r ahead and counts ground when the cast distance falls
        /// short of reach (r+3.5).
        /// </summary>
        private bool GroundAhead(float r, float dir)
        {
            Vector2 feet = pos + new Vector2(dir * r * 1.6f, 0f);
            float reach = r + 3.5f;
            Vector2 hit;
            return Technique.CastTerrain(feet, Vector2.down, reach, out hit) < reach - 0.001f;
        }

        /// <summary>
        /// Touching the original ends the clone. Other enemies take repeated contact damage,
        /// limited per foe by contactReady.
        /// </summary>
        private void Touch(float r)
        {
            if (!Armed) return;
            float now = Cine.Now;
            if (SbAim.IsEnemy(owner, original)
                && Vector2.Distance(original.transform.position, pos) <= r + Players.Radius(original) + 0.1f)
            {
                // A blocking original takes no damage or knockback, but the meeting still ends the
                // clone as Blocked.
                bool blocked = SbAim.Blocking(original);
                Vector2 dir = ((Vector2)original.transform.position - pos).normalized;
                if (!blocked)
                {
                    float cost = Mathf.Max(0f, SbPwCfg.PsSponge.Value) * SbAim.DamageScale(owner);
                    SbNet.Damage(owner, original, cost, dir, false);
                    SbNet.Knock(original, dir * 8f + Vector2.up * 5f, false, 0.2f);
                    SbLog.Once("pw_sponge", string.Format(
                        "Another World's You: the two met and crumbled into Menger sponge ({0:0} damage).", cost));
                }
                else SbLog.Once("pw_sponge_block", "Another World's You: the original blocked the meeting.");
                End(blocked ? EndBlocked : EndSponge);
                return;
            }

            // PsContactEvery is clamped to 0.1–3 s. A foe missing from contactReady reads 0, so
            // its first touch hits at once.
            float cadence = Mathf.Clamp(SbPwCfg.PsContactEvery.Value, 0.1f, 3f);
            foreach (Player foe in SbMoreAim.Enemies(owner))
            {
                if (foe == original) continue;
                if (Vector2.Distance(foe.transform.position, pos) > r + Players.Radius(foe)) continue;
                float ready;
                contactReady.TryGetValue(foe.playerID, out ready);
                if (now < ready) continue;
                contactReady[foe.playerID] = now + cadence;
                Vector2 dir = ((Vector2)foe.transform.position - pos).normalized;
                SbNet.Damage(owner, foe, Mathf.Max(0f, SbPwCfg.PsContact.Value) * SbAim.DamageScale(owner), dir, false);
                SbNet.Knock(foe, dir * 6f + Vector2.up * 3f, false, 0.15f);
                SbLog.Once("pw_contact", "Another World's You: the clone ran into another foe.");
            }
        }

        /// <summary>
        /// Tests each enemy bullet along the segment it covered this frame, so fast bullets cannot
        /// pass through; the hit radius adds 0.15.
        /// </summary>
        private void EatBullets(float dt)
        {
            float r = Radius + 0.15f;
            foreach (Bullets.Entry b in Bullets.All())
            {
                if (b.Go == null || !Bullets.IsEnemyOf(b, owner)) continue;
                Vector2 now = b.Go.transform.position;
                Vector2 prev = b.Move != null ? now - (Vector2)b.Move.velocity * dt : now;
                if (Bullets.DistanceToSegment(pos, prev, now) > r) continue;
                // A bullet with no hit component deals 0 but is still erased.
                float damage = b.Hit != null ? Mathf.Max(0f, b.Hit.damage * b.Hit.dealDamageMultiplierr) : 0f;
                Bullets.Erase(b, SbColors.A(look != null ? look.Skin : Color.white, 0.8f));
                flash = 1f;
                if (isOwner)
                {
                    hp -= damage;
                    SbLog.Once("pw_shot", string.Format("Another World's You: a bullet hit the clone ({0:0}).", damage));
                    // Returns right after End so no more bullets are processed once the clone is
                    // finishing.
                    if (hp <= 0f) { End(EndShot); return; }
                }
            }
        }

        /// <summary>
        /// Opacity fades in over 0.25 s and out over the last 0.3 s: at age 0.1 it is 0.4.
        /// Non-owner copies treat the clone as grounded when reported vertical speed is under 1.5.
        /// </summary>
        private void Draw(float dt)
        {
            if (look == null) return;
            flash = Mathf.Max(0f, flash - dt * 6f);
            Vector2 v = isOwner ? vel : remoteVel;
            if (!isOwner && Mathf.Abs(v.x) > 0.5f) facing = Mathf.Sign(v.x);
            bool g = isOwner ? grounded : Mathf.Abs(v.y) < 1.5f;
            // The walk cycle advances with horizontal speed, capped at 20.
            step += dt * Mathf.Clamp(Mathf.Abs(v.x), 0f, 20f) * 1.6f;
            float age = Cine.Now - born;
            float left = until - Cine.Now;
            float opacity = Mathf.Clamp01(age / 0.25f) * Mathf.Clamp01(left / 0.3f);
            look.Draw(pos, facing, step, g, opacity, flash, maxHp > 0f ? hp / maxHp : 1f);

            // The tether shows while the clone is armed and within range of an active original.
            bool pulling = Armed && original != null && original.gameObject.activeInHierarchy
                           && Vector2.Distance(original.transform.position, pos)
                              < Mathf.Clamp(SbPwCfg.PsRange.Value, 1f, 30f);
            if (tether == null) return;
            if (!pulling) { tether.enabled = false; return; }

            Vector2 target = original.transform.position;
            float near = 1f - Mathf.Clamp01(Vector2.Distance(target, pos)
                                            / Mathf.Clamp(SbPwCfg.PsRange.Value, 1f, 30f));
            // The tether hides whenever the original's body is not visible.
            tether.enabled = BodyVisibility.Visible(original);
            Fx.Stretch(tether, pos, target, 0.05f + 0.08f * near);
            tether.color = SbColors.A(SbColors.Navy, (0.25f + 0.5f * near) * opacity * (0.75f + 0.25f * Mathf.Sin(Cine.Now * 18f)));
            if (UnityEngine.Random.value < 0.25f + 0.5f * near)
                Fx.Spark(Vector2.Lerp(pos, target, UnityEngine.Random.value),
                    UnityEngine.Random.insideUnitCircle * 1.5f, 0.08f, SbColors.A(Color.white, 0.7f), 0.25f, 17);
        }

        /// <summary>
        /// Called each physics step by SbPwPullPatch on the machine that controls the original. It
        /// blends the original's velocity toward its clone with a rate of 10+20·weight, stronger
        /// than the clone's own pull.
        /// </summary>
        internal static bool Pull(CharacterData data, ref Vector2 v)
        {
            Player player = data.player;
            if (player == null || data.dead || !Players.IsLocal(data) || TimeStop.IsFrozen(player)) return false;
            SbPwClone clone = Of(player.playerID);
            if (clone == null || !clone.Armed || clone.owner == null || !SbAim.IsEnemy(clone.owner, player)) return false;
            float range = Mathf.Clamp(SbPwCfg.PsRange.Value, 1f, 30f);
            Vector2 toClone = clone.pos - (Vector2)player.transform.position;
            float dist = toClone.magnitude;
            // Outside range there is no pull, and below 0.05 the divide by dist is skipped.
            if (dist >= range || dist < 0.05f) return false;
            float weight = 1f - dist / range;
            float min = Mathf.Max(0f, SbPwCfg.PsPullMin.Value);
            float max = Mathf.Max(0f, SbPwCfg.PsPullMax.Value);
            float strength = Mathf.Lerp(min, max, weight);
            v = Vector2.Lerp(v, toClone / dist * strength, 1f - Mathf.Exp(-(10f + 20f * weight) * Time.fixedDeltaTime));
            return true;
        }
    }

    /// <summary>
    /// After a projectile hit, the shooter's effect tries to spawn a clone of the enemy it hit.
    /// </summary>
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class SbPwHitPatch
    {
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, int viewID, bool wasBlocked)
        {
            // Needs live effects, control of the projectile, an unblocked hit and a real target
            // view; TrySpawn then also requires the shooter to be local.
            if (SbPwSelfEffect.Live <= 0 || !___hasControl || wasBlocked || viewID == -1 || __instance == null) return;
            try
            {
                Player owner = __instance.ownPlayer;
                SbPwSelfEffect effect = owner != null ? owner.GetComponent<SbPwSelfEffect>() : null;
                if (effect == null) return;
                PhotonView view = PhotonView.Find(viewID);
                Player hit = view != null ? view.GetComponent<Player>() : null;
                if (!SbAim.IsEnemy(owner, hit)) return;
                effect.TrySpawn(hit);
            }
            catch (Exception ex) { SbLog.Warn("pw_hit", "Parallel clone hit hook: " + ex.Message); }
        }
    }

    /// <summary>
    /// Runs before PlayerVelocity.FixedUpdate so the pull changes velocity before it is applied;
    /// skipped when there are no clones or the body is not simulated or is kinematic.
    /// </summary>
    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class SbPwPullPatch
    {
        private static void Prefix(ref Vector2 ___velocity, bool ___simulated, bool ___isKinematic, CharacterData ___data)
        {
            if (SbPwClone.Live.Count == 0 || ___data == null || !___simulated || ___isKinematic) return;
            try
            {
                if (SbPwClone.Pull(___data, ref ___velocity))
                    SbLog.Once("pw_pull", "Another World's You: the original is pulled toward its parallel self.");
            }
            catch (Exception ex) { SbLog.Warn("pw_pull", "Parallel pull: " + ex.Message); }
        }
    }
}
