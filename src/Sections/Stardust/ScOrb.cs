/*
 * Fires volleys of homing or straight projectiles that look the same on every client. Volley takes
 * a volley number and a random seed, then runs ScOrbVolleyRpc locally and sends the same arguments
 * to the other clients. Each client rebuilds the same directions and speeds from that seed and
 * spawns one ScOrb per shot, and each orb moves itself in Update. Only the owner's copy applies
 * damage. It then calls ScOrbGoneRpc everywhere, which finds the orb by owner id, volley and
 * index, destroys it and plays the impact. Live orbs are tracked in the static All list.
 */
using System;
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.Stardust
{
    public class ScOrb : MonoBehaviour
    {
        /// <summary>
        /// Bit flags combined into flags; OwnerHit tests each bit on its own.
        /// </summary>
        internal const int FlagBurn = 1;
        internal const int FlagBind = 2;

        private Player owner;
        private Player target;
        private int ownerId;
        private int volley;
        private int index;
        private int flags;
        private ScOrbKind kind;
        private bool isOwner;
        private bool hidden;

        private Vector2 pos;
        private Vector2 dir;
        private float speed;
        private float damage;
        private float flown;
        private float life;
        private float turn;
        private float radius;
        private float hiddenFor;
        private float trailTimer;
        private float clock;

        private SpriteRenderer body;
        private SpriteRenderer glow;

        /// <summary>
        /// Every live orb; ScOrbGoneRpc searches it to match orbs and ClearAll empties it.
        /// </summary>
        private static readonly List<ScOrb> All = new List<ScOrb>();
        private static int nextVolley = 1;

        internal static void Volley(Player owner, ScOrbKind kind, Vector2 origin, Vector2 aim, int count,
            float spreadDeg, float speed, float damage, Player target, int flags)
        {
            if (owner == null || count <= 0) { return; }
            // The volley number comes from the owner's counter and travels in the RPC, so all
            // clients tag this volley's orbs with the same number.
            int volley = nextVolley++;
            // Shared seed; drawn from 1 up, so it is never 0.
            int seed = UnityEngine.Random.Range(1, int.MaxValue);
            int targetId = target != null ? target.playerID : -1;
            // A near-zero aim falls back to firing right.
            Vector2 dir = aim.sqrMagnitude > 0.0001f ? aim.normalized : Vector2.right;

            // The local call comes first, so the firing client sees its orbs without waiting on
            // the network.
            ScOrbVolleyRpc(owner.playerID, volley, (int)kind, seed, origin.x, origin.y, dir.x, dir.y,
                count, spreadDeg, speed, damage, targetId, flags);

            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(ScOrb), nameof(ScOrbVolleyRpc), owner.playerID, volley,
                    (int)kind, seed, origin.x, origin.y, dir.x, dir.y, count, spreadDeg, speed, damage, targetId, flags);
            }
        }

        internal static void ClearAll()
        {
            // Walks a copy, because each destroyed orb's OnDestroy removes itself from All.
            foreach (var orb in All.ToArray())
            {
                if (orb != null) { UnityEngine.Object.Destroy(orb.gameObject); }
            }
            // Destroy takes effect after the current frame, so the list is emptied now and
            // ScOrbGoneRpc cannot match orbs that are already dying.
            All.Clear();
        }

        [UnboundRPC]
        public static void ScOrbVolleyRpc(int ownerID, int volley, int kind, int seed, float ox, float oy,
            float dx, float dy, int count, float spread, float speed, float damage, int targetID, int flags)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null) { return; }

            var rng = new System.Random(seed);
            // Kind values outside 0..2 are clamped into that range.
            var k = (ScOrbKind)Mathf.Clamp(kind, 0, 2);
            float aimDeg = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
            // At most 24 and at least 1 orb per volley, whatever count arrives.
            int n = Mathf.Clamp(count, 1, 24);
            var from = new Vector2(ox, oy);

            for (int i = 0; i < n; i++)
            {
                // Spreads the orbs evenly across the spread angle, with a small seeded jitter.
                // Example: 3 orbs, spread 30, aim 0 gives t of 0, 0.5 and 1, so the angles are
                // -15, 0 and 15, each plus up to 2.25 either way. A single orb takes t 0.5 and
                // flies straight down the aim.
                float t = n == 1 ? 0.5f : i / (float)(n - 1);
                float deg = aimDeg + (t - 0.5f) * spread + ((float)rng.NextDouble() - 0.5f) * spread * 0.15f;
                // Speed is floored at 4, then scaled by 0.9 to 1.1; speed 10 gives 9 to 11. The
                // rng is drawn for the angle and then the speed of each orb in turn, and that
                // order must match on every client to keep orbs in sync.
                float s = Mathf.Max(4f, speed) * (0.9f + 0.2f * (float)rng.NextDouble());
                var d = new Vector2(Mathf.Cos(deg * Mathf.Deg2Rad), Mathf.Sin(deg * Mathf.Deg2Rad));
                Spawn(owner, volley, i, k, from, d, s, damage, Players.ById(targetID), flags);
            }

            Fx.Flash(from, 1.6f, ScColors.A(Glow(k), 0.85f), 0.15f);
            Sfx.Play(k == ScOrbKind.Knife ? "sc_knife" : k == ScOrbKind.Emerald ? "sc_emerald" : "sc_flame",
                0.8f, UnityEngine.Random.Range(0.95f, 1.08f));
        }

        /// <summary>
        /// Removes the orb with this owner, volley and index on this client and plays its impact.
        /// If no orb matches, the effect uses Emerald's look.
        /// </summary>
        [UnboundRPC]
        public static void ScOrbGoneRpc(int ownerID, int volley, int index, float x, float y, bool blocked)
        {
            ScOrbKind kind = ScOrbKind.Emerald;
            foreach (var orb in All.ToArray())
            {
                if (orb == null || orb.ownerId != ownerID || orb.volley != volley || orb.index != index) { continue; }
                kind = orb.kind;
                UnityEngine.Object.Destroy(orb.gameObject);
            }

            var at = new Vector2(x, y);
            // A blocked hit shows only white sparks, with no flash in the kind's color.
            if (blocked)
            {
                Fx.Sparks(at, Vector2.up, 360f, 5, 4f, 9f, ScColors.A(Color.white, 0.9f), 0.18f, 0.09f);
                return;
            }
            Fx.Flash(at, kind == ScOrbKind.Ankh ? 2.2f : 1.3f, ScColors.A(Glow(kind), 0.9f), 0.14f);
            Fx.Sparks(at, Vector2.up, 360f, kind == ScOrbKind.Ankh ? 8 : 4, 4f, 10f, ScColors.A(Glow(kind), 0.9f), 0.22f, 0.1f);
        }

        private static Color Glow(ScOrbKind k)
        {
            switch (k)
            {
                case ScOrbKind.Knife: return ScColors.Gold;
                case ScOrbKind.Emerald: return ScColors.Emerald;
                default: return ScColors.Flame;
            }
        }

        /// <summary>
        /// Builds one orb and sets its stats by kind. An Ankh lives 2.2 seconds, turns toward its
        /// target at up to 420 degrees per second and has radius 0.45. Other kinds live 1.4 seconds
        /// and fly straight, with radius 0.3 for a Knife and 0.28 otherwise.
        /// </summary>
        private static void Spawn(Player owner, int volley, int index, ScOrbKind kind, Vector2 from, Vector2 dir,
            float speed, float damage, Player target, int flags)
        {
            var go = new GameObject("SV_ScOrb");
            var orb = go.AddComponent<ScOrb>();
            orb.owner = owner;
            orb.ownerId = owner.playerID;
            orb.volley = volley;
            orb.index = index;
            orb.kind = kind;
            // Only the copy on the owner's own client deals damage; copies on other clients just
            // hide when they touch someone.
            orb.isOwner = Players.IsLocal(owner.data);
            orb.pos = from;
            orb.dir = dir;
            orb.speed = speed;
            orb.damage = damage;
            orb.target = target;
            orb.flags = flags;
            orb.life = kind == ScOrbKind.Ankh ? 2.2f : 1.4f;
            orb.turn = kind == ScOrbKind.Ankh ? 420f : 0f;
            orb.radius = kind == ScOrbKind.Ankh ? 0.45f : kind == ScOrbKind.Knife ? 0.3f : 0.28f;
            // Offsets each orb's clock by its index, so a volley's orbs wobble and pulse out of
            // step.
            orb.clock = index * 0.37f;

            var glowColor = Glow(kind);
            orb.glow = ScSprites.Make("OrbGlow", Visuals.GlowSprite, ScColors.A(glowColor, 0.6f), 15, go.transform);
            var sprite = kind == ScOrbKind.Knife ? ScSprites.Knife : kind == ScOrbKind.Emerald ? ScSprites.Emerald : ScSprites.Ankh;
            orb.body = ScSprites.Make("OrbBody", sprite,
                kind == ScOrbKind.Emerald && Fx.Sprite("sc_emerald", 0.5f, 0.5f) == null ? glowColor : Color.white, 17, go.transform);
            // Body scale is 0.95 for an Ankh, 1.05 for a Knife and 0.6 for an Emerald. A Knife
            // whose "sc_knife" sprite is missing is drawn squashed to 0.18 high.
            float s = kind == ScOrbKind.Ankh ? 0.95f : kind != ScOrbKind.Knife ? 0.6f : 1.05f;
            orb.body.transform.localScale = new Vector3(s, kind == ScOrbKind.Knife && Fx.Sprite("sc_knife", 0.5f, 0.5f) == null ? 0.18f : s, 1f);
            float gl = kind == ScOrbKind.Ankh ? 1.5f : 0.9f;
            orb.glow.transform.localScale = new Vector3(gl, gl, 1f);

            All.Add(orb);
            // Places the object at its start point before the first frame.
            orb.Draw();
        }

        /// <summary>
        /// Per frame the checks run in this order: owner gone, hidden and waiting, held by ScTime,
        /// lifetime, steering, terrain, enemies, then map bounds. Each check can end the frame
        /// early.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;
            if (owner == null) { Destroy(gameObject); return; }

            // A hidden copy on another client waits up to 0.6 seconds for the owner's
            // ScOrbGoneRpc, then removes itself anyway.
            if (hidden)
            {
                hiddenFor += dt;
                if (hiddenFor > 0.6f) { Destroy(gameObject); }
                return;
            }

            // While held, the orb only redraws: flown and clock stop, so its lifetime does not run
            // out during the hold.
            if (ScTime.Held(owner, flown, 0.12f))
            {
                Draw();
                return;
            }

            flown += dt;
            clock += dt;
            if (flown >= life)
            {
                Fx.Flash(pos, 0.8f, ScColors.A(Glow(kind), 0.6f), 0.12f);
                Destroy(gameObject);
                return;
            }

            Steer(dt);
            var from = pos;
            var next = pos + dir * speed * dt;

            // Terrain is tested along this frame's step before the orb moves, so it cannot tunnel
            // through thin walls.
            if (Technique.CastTerrainHit(from, dir, speed * dt, out var at, out _))
            {
                Fx.Sparks(at, -dir, 120f, 4, 3f, 8f, ScColors.A(Glow(kind), 0.9f), 0.18f, 0.09f);
                Destroy(gameObject);
                return;
            }

            var manager = PlayerManager.instance;
            if (manager != null && manager.players != null)
            {
                foreach (var player in manager.players)
                {
                    // Enemies are checked in the player list's order, and the first one hit ends
                    // the frame.
                    if (!ScNet.IsEnemy(owner, player)) { continue; }
                    // A swept test: the enemy counts as hit if this frame's path passes within the
                    // player's radius plus the orb's. Example: a Knife against a player of radius
                    // 1 hits when the path comes within 1.3.
                    if (Bullets.DistanceToSegment(player.transform.position, from, next) > Players.Radius(player) + radius)
                    {
                        continue;
                    }

                    // pos is not moved forward. OwnerHit's local ScOrbGoneRpc destroys this orb on
                    // the same frame.
                    if (isOwner) { OwnerHit(player, next); return; }

                    hidden = true;
                    if (body != null) { body.enabled = false; }
                    if (glow != null) { glow.enabled = false; }
                    return;
                }
            }

            pos = next;
            // An orb more than 8 units outside the map bounds is removed.
            if (!MapBounds.Contains(pos, 8f))
            {
                Destroy(gameObject);
                return;
            }

            Draw();
            Trail(dt);
        }

        /// <summary>
        /// Only kinds with a turn rate home in, and only after 0.08 seconds of flight, toward a
        /// living, active target. The direction turns toward the target by at most turn times dt
        /// degrees; at 420 and 60 frames per second that is 7 degrees per frame.
        /// </summary>
        private void Steer(float dt)
        {
            if (turn <= 0f || flown < 0.08f) { return; }
            if (target == null || target.data == null || target.data.dead || !target.gameObject.activeInHierarchy) { return; }

            var to = (Vector2)target.transform.position - pos;
            if (to.sqrMagnitude < 0.01f) { return; }

            float current = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            float desired = Mathf.Atan2(to.y, to.x) * Mathf.Rad2Deg;
            float next = Mathf.MoveTowardsAngle(current, desired, turn * dt);
            dir = new Vector2(Mathf.Cos(next * Mathf.Deg2Rad), Mathf.Sin(next * Mathf.Deg2Rad));
        }

        /// <summary>
        /// On the owner's client, resolves a hit and tells every client to remove the orb. If ScNet
        /// reports the target blocking, no damage or effects are applied. Otherwise the orb deals
        /// damage and knocks back 3 for a Knife, 2 for an Emerald and nothing for an Ankh, then
        /// adds burn and bind when their flag bits are set.
        /// </summary>
        private void OwnerHit(Player t, Vector2 at)
        {
            bool guarded = ScNet.Blocking(t);
            if (!guarded)
            {
                ScNet.Damage(t, owner, dir, damage);
                float knock = kind == ScOrbKind.Knife ? 3f : kind == ScOrbKind.Emerald ? 2f : 0f;
                if (knock > 0f) { ScNet.Launch(t, dir * knock, 0f, false, false); }
                if ((flags & FlagBurn) != 0) { ScBurn.Apply(owner, t, damage, 1.5f); }
                // Bind lasts at least 0.1 seconds, whatever the config says.
                if ((flags & FlagBind) != 0) { ScBind.Apply(owner, t, Mathf.Max(0.1f, ScCfg.CsBindSeconds.Value)); }
                ScLog.Once("orb_hit_" + kind, string.Format("{0} hit an enemy for the first time ({1:0.0} damage).", kind, damage));
            }

            // The local call destroys this orb on the owner's client; the RPC does the same on the
            // others.
            ScOrbGoneRpc(ownerId, volley, index, at.x, at.y, guarded);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(ScOrb), nameof(ScOrbGoneRpc), ownerId, volley, index, at.x, at.y, guarded);
            }
        }

        private void Draw()
        {
            transform.position = new Vector3(pos.x, pos.y, 0f);
            float a = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            if (body != null)
            {
                // An Ankh sways 12 degrees either way instead of facing its flight direction.
                body.transform.rotation = Quaternion.Euler(0f, 0f, kind == ScOrbKind.Ankh ? 12f * Mathf.Sin(clock * 9f) : a);
            }
            if (glow != null)
            {
                // Sets the glow scale every frame, taking over from the value set in Spawn; the
                // glow pulses by 12 percent.
                float pulse = (kind == ScOrbKind.Ankh ? 1.5f : 0.9f) * (1f + 0.12f * Mathf.Sin(clock * 22f));
                glow.transform.localScale = new Vector3(pulse, pulse, 1f);
            }
        }

        private void Trail(float dt)
        {
            trailTimer -= dt;
            if (trailTimer > 0f) { return; }
            // An Ankh emits flame sparks every 0.02 seconds; other kinds emit a fainter, lighter
            // spark every 0.04 seconds.
            trailTimer = kind == ScOrbKind.Ankh ? 0.02f : 0.04f;

            var c = Glow(kind);
            if (kind == ScOrbKind.Ankh)
            {
                Fx.Spark(pos - dir * 0.3f, -dir * 3f + new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(1f, 3f)),
                    0.2f, ScColors.A(UnityEngine.Random.value < 0.5f ? ScColors.Flame : ScColors.Ember, 0.9f), 0.3f, 16);
            }
            else
            {
                Fx.Spark(pos - dir * 0.25f, -dir * 2f, 0.1f, ScColors.A(Color.Lerp(c, Color.white, 0.4f), 0.7f), 0.18f, 16);
            }
        }

        /// <summary>
        /// Keeps All limited to orbs that still exist.
        /// </summary>
        private void OnDestroy()
        {
            All.Remove(this);
        }
    }
}
