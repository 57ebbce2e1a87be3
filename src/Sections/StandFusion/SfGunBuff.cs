/*
 * Keeps timed per-player multipliers for bullet damage, fire rate and speed, and gives fired
 * bullets homing and a custom look. Send applies a change on this client and relays it through an
 * RPC, so every client holds the same entries in one static dictionary keyed by player ID. Mult
 * multiplies together a player's live entries for one stat and drops expired ones as it goes.
 * ApplyToBullet scales a new bullet's damage and force by those products, and the cooldown patch
 * divides by the fire-rate product. SfHoming steers a bullet toward enemies in a forward cone each
 * frame, and SfSkin draws a sprite, a glow and a spark trail on it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Sections.Stardust;
using StandverseCards.Util;

namespace StandverseCards.Sections.StandFusion
{
    internal static class SfGunBuff
    {
        /// <summary>
        /// Stat codes are plain ints so they can travel through the RPC. SfGunBuffRpc rejects
        /// anything outside Damage..Speed, so a new stat must extend that range.
        /// </summary>
        internal const int Damage = 0;
        internal const int FireRate = 1;
        internal const int Speed = 2;

        // --- gun stat changes ---
        // The one mechanism for "the rounds this player fires change". The gun patches hook the
        // shared gun code, so everything fired through the game's own weapon gun is affected
        // automatically, once, with no per-effect edits. Stat changes stack multiplicatively and
        // run down in real time.
        private sealed class Entry { public string Key; public int Stat; public float Mult; public float Until; }

        /// <summary>
        /// Holds each player's entries, shared by every player and kept across rounds until
        /// ClearAll. Entries are pruned only in Mult and Clear, so a list can still hold expired
        /// entries.
        /// </summary>
        private static readonly Dictionary<int, List<Entry>> ByPlayer = new Dictionary<int, List<Entry>>();

        /// <summary>
        /// Patches read this as a cheap gate and skip all work when it is zero.
        /// </summary>
        internal static int Count { get { return ByPlayer.Count; } }

        /// <summary>Change a player's next rounds: damage, fire rate or speed.</summary>
        internal static void Send(Player p, string key, int stat, float mult, float seconds)
        {
            // Zero or negative multipliers and durations are dropped here, before anything is
            // sent.
            if (p == null || mult <= 0f || seconds <= 0f) return;
            // The change is applied on this client first and then relayed. A null key becomes an
            // empty string so keys compare the same on every client.
            SfGunBuffRpc(p.playerID, key ?? "", stat, mult, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SfGunBuff), nameof(SfGunBuffRpc),
                    p.playerID, key ?? "", stat, mult, seconds);
        }

        /// <summary>
        /// Runs on every client. An entry with the same key and stat replaces the old one, so
        /// sending one effect again refreshes it, while different keys stack: Damage x2 under key A
        /// and x1.5 under key B give x3.
        /// </summary>
        [UnboundRPC]
        public static void SfGunBuffRpc(int playerID, string key, int stat, float mult, float seconds)
        {
            if (stat < Damage || stat > Speed) return;
            List<Entry> list;
            if (!ByPlayer.TryGetValue(playerID, out list)) ByPlayer[playerID] = list = new List<Entry>();
            list.RemoveAll(delegate (Entry e) { return e.Key == key && e.Stat == stat; });
            // The multiplier is clamped to 0.2..4 and the duration to 0.05..6 seconds, so x10 for
            // 20 s becomes x4 for 6 s. Until uses Cine.Now, the same clock that Mult and Has
            // compare against.
            list.Add(new Entry { Key = key, Stat = stat, Mult = Mathf.Clamp(mult, 0.2f, 4f), Until = Cine.Now + Mathf.Clamp(seconds, 0.05f, 6f) });
            // The message shows the multiplier and seconds as received, before clamping.
            SfLog.Once("gunbuff_" + key + "_" + stat, $"Gun stat change '{key}' (stat {stat}, x{mult:0.##}, {seconds:0.#}s) applied for the first time.");
        }

        /// <summary>Total multiplier of one stat over a player's live stat changes.</summary>
        internal static float Mult(Player p, int stat)
        {
            List<Entry> list;
            // No player, or no entries for the player, gives the neutral multiplier 1.
            if (p == null || !ByPlayer.TryGetValue(p.playerID, out list)) return 1f;
            float now = Cine.Now;
            float result = 1f;
            // The loop walks backward so that RemoveAt does not skip the next entry. Reading any
            // stat therefore also prunes the player's expired entries.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                Entry e = list[i];
                // An entry counts as expired from the moment now reaches Until.
                if (now >= e.Until) { list.RemoveAt(i); continue; }
                if (e.Stat == stat) result *= e.Mult;
            }
            // An emptied list is removed so Count can fall back to zero and the patches return to
            // their early exit.
            if (list.Count == 0) ByPlayer.Remove(p.playerID);
            return result;
        }

        internal static bool Has(Player p, string key)
        {
            List<Entry> list;
            if (p == null || !ByPlayer.TryGetValue(p.playerID, out list)) return false;
            float now = Cine.Now;
            // Checks expiry but, unlike Mult, removes nothing.
            foreach (Entry e in list) if (e.Key == key && now < e.Until) return true;
            return false;
        }

        /// <summary>Drop one effect's entries early (the rounds went away).</summary>
        internal static void Clear(Player p, string key)
        {
            List<Entry> list;
            if (p == null || !ByPlayer.TryGetValue(p.playerID, out list)) return;
            // Removes every stat under this key, whether expired or not. This acts only on this
            // client's dictionary; nothing is relayed.
            list.RemoveAll(delegate (Entry e) { return e.Key == key; });
            if (list.Count == 0) ByPlayer.Remove(p.playerID);
        }

        internal static void ClearAll() { ByPlayer.Clear(); }

        /// <summary>Write the damage and speed stat changes onto a bullet's projectile, the way the game's
        /// own gun does when its stats are applied.</summary>
        internal static void ApplyToBullet(Player owner, GameObject bullet)
        {
            // Keeps the cost of each shot to a count check when no player has any entries.
            if (ByPlayer.Count == 0 || owner == null || bullet == null) return;
            float dmg = Mult(owner, Damage);
            float spd = Mult(owner, Speed);
            // The exact comparison with 1 skips the component lookup when no live change touches
            // the stat. Speed scales localForce: x1.5 on a force of 100 gives 150.
            if (dmg != 1f)
            {
                ProjectileHit hit = bullet.GetComponent<ProjectileHit>();
                if (hit != null) hit.damage *= dmg;
            }
            if (spd != 1f)
            {
                MoveTransform move = bullet.GetComponent<MoveTransform>();
                if (move != null) move.localForce *= spd;
            }
        }
    }

    // --- bullet behaviours ---
    // Shared by the weapon gun and the fusion stand patches.

    /// <summary>Guides a bullet toward the nearest enemy inside a cone ahead of its heading.</summary>
    public class SfHoming : MonoBehaviour
    {
        private MoveTransform move;
        private Player owner;
        private Player target;
        private float turn;
        private float range;
        /// <summary>
        /// Cosine of half the cone, so Find can test the cone with a dot product instead of
        /// computing angles.
        /// </summary>
        private float cos;
        /// <summary>
        /// Countdown in seconds until Find picks a target again.
        /// </summary>
        private float retarget;

        internal static void Attach(GameObject bullet, Player shooter, float degPerSec, float range, float cone)
        {
            // A bullet gets one homing component; later Attach calls are ignored, so the first
            // caller's settings stay.
            if (bullet == null || shooter == null || bullet.GetComponent<SfHoming>() != null) return;
            SfHoming h = bullet.AddComponent<SfHoming>();
            h.owner = shooter;
            h.move = bullet.GetComponent<MoveTransform>();
            h.turn = Mathf.Max(0f, degPerSec);
            h.range = Mathf.Max(1f, range);
            // The half-angle is clamped to 1..180 degrees. A cone of 60 gives a half-angle of 30
            // and a cosine near 0.866; a cone of 360 gives cos 180 = -1, so every direction
            // passes.
            h.cos = Mathf.Cos(Mathf.Clamp(cone * 0.5f, 1f, 180f) * Mathf.Deg2Rad);
        }

        private void Update()
        {
            // Bullets held by time stop do not turn.
            if (move == null || owner == null || TimeStop.HeldMoves.Contains(move)) return;
            float dt = TimeHandler.deltaTime;
            if (dt <= 0f) return;
            Vector2 v = move.velocity;
            float speed = v.magnitude;
            // Nearly still bullets keep their heading; speed also turns the velocity into a unit
            // heading for Find.
            if (speed < 1f) return;
            retarget -= dt;
            // The target is picked again every 0.1 s, or at once if it is gone or dead, so a
            // closer enemy entering the cone can take over.
            if (retarget <= 0f || target == null || target.data == null || target.data.dead)
            {
                retarget = 0.1f;
                target = Find(v / speed);
            }
            if (target == null) return;
            Vector2 want = (Vector2)target.transform.position - (Vector2)transform.position;
            // Skips the turn when the bullet sits on the target, where the angle has no meaning.
            if (want.sqrMagnitude < 0.01f) return;
            // Turn the heading toward the target at a capped angular speed (constant speed throughout).
            float step = Mathf.Clamp(Vector2.SignedAngle(v, want), -turn * dt, turn * dt) * Mathf.Deg2Rad;
            float c = Mathf.Cos(step); float s = Mathf.Sin(step);
            // Rotates the velocity by step radians without changing its length; at 180 deg/s and
            // dt 0.02 a frame turns at most 3.6 degrees. The z component is kept.
            move.velocity = new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, move.velocity.z);
        }

        private Player Find(Vector2 heading)
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return null;
            Vector2 at = transform.position;
            Player best = null;
            // Starting at range squared makes range the outer limit, and each closer enemy
            // tightens it, so the nearest enemy in the cone wins.
            float bestD = range * range;
            foreach (Player p in pm.players)
            {
                if (!SfNet.IsEnemy(owner, p)) continue;
                Vector2 to = (Vector2)p.transform.position - at;
                float d = to.sqrMagnitude;
                // Skips enemies that are too far, practically on top of the bullet (which would
                // divide by zero) or outside the cone. The heading is unit length, so the dot
                // product is the cosine of the angle.
                if (d > bestD || d < 0.0001f || Vector2.Dot(to / Mathf.Sqrt(d), heading) < cos) continue;
                best = p; bestD = d;
            }
            return best;
        }
    }

    /// <summary>A bullet's look: a detailed sprite over a color glow, with a sparkle trail.</summary>
    public class SfSkin : MonoBehaviour
    {
        private SpriteRenderer body;
        private SpriteRenderer glow;
        private MoveTransform move;
        private float size;
        private float clock;
        private float sparkTimer;
        private float sparkEvery;
        private bool orient;
        private Color trail;

        internal static void Attach(GameObject bullet, string fx, Color glowColor, float size,
            bool orient, Color trailColor, float sparkEvery = 0.03f)
        {
            if (bullet == null || bullet.GetComponent<SfSkin>() != null) return;
            SfSkin s = bullet.AddComponent<SfSkin>();
            s.move = bullet.GetComponent<MoveTransform>();
            s.size = size; s.orient = orient; s.trail = trailColor; s.sparkEvery = sparkEvery;
            // Glow first so the sprite reads on top of it.
            s.glow = Fx.MakeSprite("SV_SfSkinGlow", Visuals.GlowSprite, SfColors.A(glowColor, Mathf.Min(0.6f, glowColor.a)), 15, bullet.transform);
            // An empty or missing fx name, or a sprite that cannot be loaded, leaves only the
            // glow.
            Sprite sp = string.IsNullOrEmpty(fx) ? null : Fx.Sprite(fx, 0.5f, 0.5f);
            if (sp != null) s.body = Fx.MakeSprite("SV_SfSkinBody", sp, Color.white, 17, bullet.transform);
            s.glow.transform.localPosition = Vector3.zero;
            if (s.body != null) s.body.transform.localPosition = Vector3.zero;
            s.LateUpdate();   // first frame placed before the first render
        }

        private void LateUpdate()
        {
            if (glow == null) return;
            clock += Time.deltaTime;
            Vector2 v = move == null ? Vector2.right : (Vector2)move.velocity;
            // Children are scaled by the inverse of the bullet's world x scale so the skin keeps
            // its size: a bullet at scale 2 with size 1 gets local scale 0.5. The floor of 0.001
            // avoids dividing by zero.
            float lossy = 1f / Mathf.Max(0.001f, Mathf.Abs(transform.lossyScale.x));
            if (body != null)
            {
                float ang = v.sqrMagnitude > 0.01f ? Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg : 0f;
                // Oriented skins face the direction of travel; the others spin at 540 degrees per
                // second.
                body.transform.rotation = Quaternion.Euler(0f, 0f, orient ? ang : clock * 540f);
                body.transform.localScale = new Vector3(size * lossy, size * lossy, 1f);
            }
            // The glow never spins, it only pulses.
            glow.transform.rotation = Quaternion.identity;
            // The glow is 1.6 times the body size and pulses by 12% at 18 radians per second.
            float pulse = size * 1.6f * lossy * (1f + 0.12f * Mathf.Sin(clock * 18f));
            glow.transform.localScale = new Vector3(pulse, pulse, 1f);
            // No sparks for a fully transparent trail color or for a bullet held by time stop.
            if (trail.a <= 0f || (move != null && TimeStop.HeldMoves.Contains(move))) return;
            sparkTimer -= Time.deltaTime;
            if (sparkTimer > 0f) return;
            // The timer is reset rather than accumulated, so a long frame emits one spark, not a
            // burst.
            sparkTimer = sparkEvery;
            // Sparks scatter behind the bullet, away from its heading.
            Vector2 back = v.sqrMagnitude > 0.01f ? -v.normalized : Vector2.left;
            Fx.Spark((Vector2)transform.position + back * 0.25f, back * 2.5f + UnityEngine.Random.insideUnitCircle * 1.5f, 0.18f * size + 0.06f, trail, 0.3f, 16);
        }
    }
}
