/*
 * Runs a set of networked effects for one group of foes: orb volleys that every client replays
 * from a shared seed, movement overrides such as freeze, hang, swim and reel, and Harmony hooks on
 * bullets and damage. For orbs, the caster picks a volley id and seed and runs the spawn RPC
 * locally and on other clients. Only the caster's copy of an orb applies hits, and it then
 * broadcasts a removal keyed by owner, volley and index. GfLive.Count gates the Harmony hooks, and
 * GfMove keeps per-player timed entries that the local client applies each physics step.
 */
using StandverseCards.Core;
using StandverseCards.Util;
using System;
using System.Collections.Generic;
using UnboundLib;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWindFoes
{
    /// <summary>
    /// One flying projectile of a volley; the same orb exists on every client and is matched across
    /// clients by owner id, volley number and index.
    /// </summary>
    public class GfOrb : MonoBehaviour
    {
        internal const int FlagChill = 1;
        internal const int FlagBleed = 2;
        internal const int FlagHoming = 4;

        /// <summary>
        /// Every live orb on this client, so the removal RPC and ClearAll can find orbs; OnDestroy
        /// takes each orb out again.
        /// </summary>
        private static readonly List<GfOrb> All = new List<GfOrb>();
        /// <summary>
        /// Counts per client, so two owners can produce the same volley number; the removal key
        /// also includes the owner id to keep them apart.
        /// </summary>
        private static int nextVolley = 1;

        private Player owner;
        private Player target;
        private int ownerId;
        private int volley;
        private int index;
        private int flags;
        private GfOrbKind kind;
        private bool isOwner;
        private bool hidden;
        private Vector2 pos;
        private Vector2 dir;
        private float speed;
        private float damage;
        private float flown;
        private float life;
        private float radius;
        private float hiddenFor;
        private float trailTimer;
        private float spin;
        private SpriteRenderer body;
        private SpriteRenderer glow;

        /// <summary>
        /// Called on the caster's side; the shared seed makes each client's spread and speed jitter
        /// come out the same.
        /// </summary>
        internal static void Volley(Player owner, GfOrbKind kind, Vector2 origin, Vector2 aim,
            int count, float spreadDeg, float speed, float damage, Player target, int flags)
        {
            if (owner == null || count <= 0) return;
            int volley = nextVolley++;
            int seed = UnityEngine.Random.Range(1, int.MaxValue);
            int targetId = target != null ? target.playerID : -1;
            // A near-zero aim has no usable direction, so the volley falls back to firing right
            // instead of normalizing a zero vector.
            Vector2 dir = aim.sqrMagnitude > 0.0001f ? aim.normalized : Vector2.right;
            // Runs the RPC body directly for the local client, then sends the same arguments to
            // the others, so all clients spawn from identical inputs.
            GfOrbVolleyRpc(owner.playerID, volley, (int)kind, seed, origin.x, origin.y,
                dir.x, dir.y, count, spreadDeg, speed, damage, targetId, flags);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(GfOrb), nameof(GfOrbVolleyRpc),
                    new object[] { owner.playerID, volley, (int)kind, seed, origin.x, origin.y,
                        dir.x, dir.y, count, spreadDeg, speed, damage, targetId, flags });
            }
        }

        /// <summary>
        /// Iterates a copy because destroying orbs triggers OnDestroy, which removes them from All;
        /// the final Clear also drops null entries.
        /// </summary>
        internal static void ClearAll()
        {
            foreach (var orb in All.ToArray())
                if (orb != null) Destroy(orb.gameObject);
            All.Clear();
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void GfOrbVolleyRpc(int ownerID, int volley, int kind, int seed,
            float ox, float oy, float dx, float dy, int count, float spread,
            float speed, float damage, int targetID, int flags)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null) return;
            var rng = new System.Random(seed);
            // Kind is clamped to 1..3 and count to 1..24, so out-of-range values from the network
            // still produce a valid volley.
            GfOrbKind k = (GfOrbKind)Mathf.Clamp(kind, 1, 3);
            float baseAngle = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
            int n = Mathf.Clamp(count, 1, 24);
            Vector2 from = new Vector2(ox, oy);
            for (int i = 0; i < n; i++)
            {
                // Spreads the orbs evenly across the fan: with n=3 and spread 30, t is 0, 0.5 and
                // 1, giving base-15, base and base+15 degrees; a single orb sits at the centre.
                float t = n == 1 ? 0.5f : i / (float)(n - 1);
                // The jitter term adds up to plus or minus 0.075 times min(spread, 60): for spread
                // 30 that is about 2.25 degrees either way, drawn from the seeded generator.
                float angle = baseAngle + (t - 0.5f) * spread +
                    ((float)rng.NextDouble() - 0.5f) * Mathf.Min(spread, 60f) * 0.15f;
                // Speed has a floor of 4 and is then scaled by 0.9 to 1.1, so a requested speed of
                // 20 gives 18 to 22.
                float s = Mathf.Max(4f, speed) * (0.9f + 0.2f * (float)rng.NextDouble());
                Vector2 d = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
                Spawn(owner, volley, i, k, from, d, s, damage, Players.ById(targetID), flags);
            }
            // The flash and sound use UnityEngine.Random for pitch, so only the orbs, not the
            // cosmetic pitch, match between clients.
            Fx.Flash(from, 1.4f, GfColors.A(Glow(k), 0.8f), 0.14f);
            Sfx.Play(k == GfOrbKind.Slug ? "gf_release" : (k == GfOrbKind.Ice ? "gf_shatter" : "gf_razor"),
                0.75f, UnityEngine.Random.Range(0.95f, 1.1f));
        }

        /// <summary>
        /// Removes the orb with this key and plays its impact effect; a blocked hit shows only
        /// white sparks.
        /// </summary>
        [UnboundLib.Networking.UnboundRPC]
        public static void GfOrbGoneRpc(int ownerID, int volley, int index, float x, float y, bool blocked)
        {
            // Razor is the fallback colour when no matching orb is left on this client, for
            // example after it already timed out here.
            GfOrbKind kind = GfOrbKind.Razor;
            foreach (var orb in All.ToArray())
            {
                if (orb == null || orb.ownerId != ownerID || orb.volley != volley || orb.index != index) continue;
                kind = orb.kind;
                Destroy(orb.gameObject);
            }
            Vector2 at = new Vector2(x, y);
            if (blocked)
            {
                Fx.Sparks(at, Vector2.up, 360f, 5, 4f, 9f, GfColors.A(Color.white, 0.9f), 0.18f, 0.09f);
                return;
            }
            Fx.Flash(at, 1.2f, GfColors.A(Glow(kind), 0.9f), 0.12f);
            Fx.Sparks(at, Vector2.up, 360f, 4, 4f, 10f, GfColors.A(Glow(kind), 0.9f), 0.2f, 0.1f);
        }

        private static Color Glow(GfOrbKind k)
        {
            return k == GfOrbKind.Slug ? GfColors.Kraft : (k == GfOrbKind.Ice ? GfColors.Ice : GfColors.Blood);
        }

        /// <summary>
        /// Razor orbs live 1.1s with radius 0.32 and spin 900 degrees per second; slug and ice orbs
        /// live 1.6s with radius 0.26 and face their flight direction.
        /// </summary>
        private static void Spawn(Player owner, int volley, int index, GfOrbKind kind,
            Vector2 from, Vector2 dir, float speed, float damage, Player target, int flags)
        {
            var go = new GameObject("SV_GfOrb");
            var orb = go.AddComponent<GfOrb>();
            orb.owner = owner;
            orb.ownerId = owner.playerID;
            orb.volley = volley;
            orb.index = index;
            orb.kind = kind;
            // Only the client that is local to the owner marks its copy as the owner copy, which
            // makes it the only copy allowed to apply damage.
            orb.isOwner = Players.IsLocal(owner.data);
            orb.pos = from;
            orb.dir = dir;
            orb.speed = speed;
            orb.damage = damage;
            orb.target = target;
            orb.flags = flags;
            orb.life = kind == GfOrbKind.Razor ? 1.1f : 1.6f;
            orb.radius = kind == GfOrbKind.Razor ? 0.32f : 0.26f;
            orb.spin = kind == GfOrbKind.Razor ? 900f : 0f;
            Color glow = Glow(kind);
            orb.glow = GfSprites.Make("OrbGlow", Visuals.GlowSprite, GfColors.A(glow, 0.5f), 15, go.transform);
            Sprite body = kind == GfOrbKind.Slug ? GfSprites.Slug : (kind == GfOrbKind.Ice ? GfSprites.IceShard : GfSprites.Razor);
            orb.body = GfSprites.Make("OrbBody", body, Color.white, 17, go.transform);
            float s = kind == GfOrbKind.Slug ? 0.5f : (kind == GfOrbKind.Razor ? 0.7f : 0.8f);
            orb.body.transform.localScale = new Vector3(s, s, 1f);
            orb.glow.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
            All.Add(orb);
            // Draws once at spawn so the orb shows at its start point before its first Update.
            orb.Draw(0f);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            if (owner == null) { Destroy(gameObject); return; }
            // A non-owner copy that touched an enemy stays invisible while it waits for the
            // owner's removal RPC; if none arrives within 0.6s it removes itself.
            if (hidden)
            {
                hiddenFor += dt;
                if (hiddenFor > 0.6f) Destroy(gameObject);
                return;
            }
            // While the owner is frozen by time stop, the orb is redrawn but neither moves nor
            // ages.
            if (TimeStop.Active && TimeStop.IsFrozen(owner)) { Draw(0f); return; }
            flown += dt;
            if (flown >= life)
            {
                Fx.Flash(pos, 0.7f, GfColors.A(Glow(kind), 0.55f), 0.12f);
                Destroy(gameObject);
                return;
            }
            Steer(dt);
            Vector2 from = pos;
            Vector2 to = pos + dir * speed * dt;
            // Checks the whole step segment against terrain before enemies, so a wall between the
            // orb and a player stops the orb first.
            if (Technique.CastTerrainHit(from, dir, speed * dt, out Vector2 wallPoint, out _))
            {
                Fx.Sparks(wallPoint, -dir, 120f, 4, 3f, 8f, GfColors.A(Glow(kind), 0.9f), 0.18f, 0.09f);
                Destroy(gameObject);
                return;
            }
            // Tests the swept segment from the old to the new position, so a fast orb cannot skip
            // past a player between frames; only the first enemy found is handled.
            foreach (Player enemy in GfAim.Enemies(owner))
            {
                if (Bullets.DistanceToSegment(enemy.transform.position, from, to) > Players.Radius(enemy) + radius) continue;
                // The owner copy resolves the hit; other copies hide and wait, so damage is
                // applied once no matter how many clients see contact.
                if (isOwner) OwnerHit(enemy, to);
                else
                {
                    hidden = true;
                    if (body != null) body.enabled = false;
                    if (glow != null) glow.enabled = false;
                }
                return;
            }
            pos = to;
            // Removes orbs more than 8 units outside the map bounds so stray shots do not fly on
            // for their whole life.
            if (!MapBounds.Contains(pos, 8f)) { Destroy(gameObject); return; }
            Draw(dt);
            Trail(dt);
        }

        /// <summary>
        /// Homing only applies with the homing flag and after 0.06s of flight, so a volley fans out
        /// before curving.
        /// </summary>
        private void Steer(float dt)
        {
            if ((flags & FlagHoming) == 0 || flown < 0.06f) return;
            if (target == null || target.data == null || target.data.dead || !target.gameObject.activeInHierarchy) return;
            Vector2 toward = (Vector2)target.transform.position - pos;
            if (toward.sqrMagnitude < 0.01f) return;
            float current = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            float goal = Mathf.Atan2(toward.y, toward.x) * Mathf.Rad2Deg;
            // Turns at most 360 degrees per second: at 60 frames per second that is 6 degrees per
            // frame toward the target.
            float turn = Mathf.MoveTowardsAngle(current, goal, 360f * dt);
            dir = new Vector2(Mathf.Cos(turn * Mathf.Deg2Rad), Mathf.Sin(turn * Mathf.Deg2Rad));
        }

        /// <summary>
        /// A block stops damage and status effects but still removes the orb everywhere, passing
        /// the blocked flag so clients show block sparks.
        /// </summary>
        private void OwnerHit(Player t, Vector2 at)
        {
            bool blocked = GfNet.Blocking(t);
            if (!blocked)
            {
                GfNet.Damage(t, owner, dir, damage);
                if ((flags & FlagChill) != 0) GfWhiteAlbum.Chill(owner, t);
                // Bleed receives 80% of the orb's damage, so a 10-damage orb passes 8.
                if ((flags & FlagBleed) != 0) GfBleed.Apply(owner, t, damage * 0.8f, 1.5f);
                GfLog.Once("orb_hit_" + kind, $"{kind} hit an enemy for the first time ({damage:0.0} damage).");
            }
            // Runs locally, then on others, so every client destroys the same orb by its key.
            GfOrbGoneRpc(ownerId, volley, index, at.x, at.y, blocked);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GfOrb), nameof(GfOrbGoneRpc),
                    new object[] { ownerId, volley, index, at.x, at.y, blocked });
        }

        private void Draw(float dt)
        {
            transform.position = new Vector3(pos.x, pos.y, 0f);
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            if (body != null)
            {
                // Spinning orbs rotate by spin times dt each frame; others are set to the flight
                // angle, so Draw(0f) leaves a spinner's rotation unchanged.
                if (spin != 0f) body.transform.Rotate(0f, 0f, spin * dt);
                else body.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            }
        }

        /// <summary>
        /// Emits one trail spark every 0.035s, roughly 28 per second, independent of frame rate.
        /// </summary>
        private void Trail(float dt)
        {
            trailTimer -= dt;
            if (trailTimer > 0f) return;
            trailTimer = 0.035f;
            Fx.Spark(pos - dir * 0.25f, -dir * 2f, 0.09f,
                GfColors.A(Color.Lerp(Glow(kind), Color.white, 0.4f), 0.7f), 0.16f, 16);
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }
    }

    /// <summary>
    /// Counter that turns the Harmony hooks below on and off; Remove never lets it go below zero,
    /// so extra removals leave it at 0.
    /// </summary>
    internal static class GfLive
    {
        internal static int Count;
        internal static void Add() { Count++; }
        internal static void Remove() { Count = Mathf.Max(0, Count - 1); }
    }

    /// <summary>
    /// Runs after a gun sets up a projectile's stats, so components and damage changes apply to
    /// each new bullet.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class GfBulletSetupPatch
    {
        /// <summary>
        /// Does nothing while GfLive.Count is zero, so other bullets pay only the cost of one
        /// check.
        /// </summary>
        private static void Postfix(Gun __instance, GameObject obj)
        {
            if (GfLive.Count == 0 || obj == null || __instance == null) return;
            var shooter = __instance.player;
            if (shooter == null) return;
            try
            {
                GameObject go = shooter.gameObject;
                if (go.GetComponent<GfKraftWork>() != null || go.GetComponent<GfFixedFooting>() != null)
                    GfKraftHold.OnBullet(obj, shooter);
                var camo = go.GetComponent<GfIronCamouflage>();
                if (camo != null) camo.OnBullet(obj);
                // Damage weakening happens only on the shooter's local client, the one that
                // controls the bullet's hit.
                if (shooter.data != null && Players.IsLocal(shooter.data))
                {
                    // The two multipliers combine by product: 0.5 and 0.8 give 0.4, and damage is
                    // scaled by 0.4; values under 0.999 count as weakened.
                    float weaken = GfGratefulDead.DamageMult(shooter) * GfShrink.DamageMult(shooter);
                    if (weaken < 0.999f)
                    {
                        var hit = obj.GetComponent<ProjectileHit>();
                        // The clamp keeps at least 5% of the damage, so a product of 0.01 still
                        // leaves x0.05.
                        if (hit != null) hit.damage *= Mathf.Clamp(weaken, 0.05f, 1f);
                        GfLog.Once("weak_shot", $"An aged or shrunk shooter's bullet was weakened for the first time (x{weaken:0.00}).");
                    }
                }
            }
            catch (Exception ex) { GfLog.Warn("bullet_setup", "Bullet setup: " + ex); }
        }
    }

    /// <summary>
    /// Runs after a bullet hit is processed, so on-hit effects fire for hits on players.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class GfBulletHitPatch
    {
        private static void Postfix(ProjectileHit __instance, bool ___hasControl,
            Vector2 hitPoint, int viewID, bool wasBlocked)
        {
            if (GfLive.Count == 0 || __instance == null) return;
            try
            {
                // A view id of -1 means the hit had no networked object, so no target is looked
                // up.
                var view = viewID != -1 ? Photon.Pun.PhotonView.Find(viewID) : null;
                var target = view != null ? view.GetComponent<Player>() : null;
                if (target == null) return;
                // Only the client that controls the bullet continues, so on-hit effects fire once
                // per hit; blocked hits are ignored.
                if (!___hasControl || wasBlocked) return;
                Player shooter = __instance.ownPlayer;
                if (!GfNet.IsEnemy(shooter, target) || GfNet.Blocking(target)) return;
                // An ambush shot is recognized by a GfAmbushShot component on the projectile
                // itself.
                bool ambush = __instance.GetComponent<GfAmbushShot>() != null;
                GameObject go = shooter.gameObject;
                GfMetallica metal = go.GetComponent<GfMetallica>();
                if (metal != null) metal.OnHit(shooter, target, hitPoint, ambush);
                if (ambush) GfIronCamouflage.OnAmbushHit(shooter, target, hitPoint);
                if (go.GetComponent<GfWhiteAlbum>() != null) GfWhiteAlbum.Chill(shooter, target);
                var green = go.GetComponent<GfGreenDay>();
                if (green != null) green.OnHit(target);
                var feet = go.GetComponent<GfLittleFeet>();
                if (feet != null) feet.OnHit(target, hitPoint);
            }
            catch (Exception ex) { GfLog.Warn("bullet_hit", "Bullet hit: " + ex); }
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class GfDamagePatch
    {
        /// <summary>
        /// Harmony passes __state from the prefix to the postfix, so the health before the damage
        /// call is kept for comparison.
        /// </summary>
        private static void Prefix(CharacterData ___data, out float __state)
        {
            __state = ___data != null ? ___data.health : 0f;
        }

        private static void Postfix(CharacterData ___data, float __state)
        {
            if (GfLive.Count == 0 || ___data == null || ___data.player == null) return;
            // Continues only when health actually fell; a call that changed nothing or healed does
            // not trigger the damage reactions.
            if (__state - ___data.health <= 0f) return;
            try
            {
                GameObject go = ___data.player.gameObject;
                var camo = go.GetComponent<GfIronCamouflage>();
                if (camo != null) camo.OnDamaged();
                var big = go.GetComponent<GfNotoriousBig>();
                if (big != null) big.OnDamaged();
            }
            catch (Exception ex) { GfLog.Warn("damage", "Damage hook: " + ex); }
        }
    }

    /// <summary>
    /// Per-player timed movement overrides, keyed by player id, with at most one entry per kind in
    /// each player's list.
    /// </summary>
    internal static class GfMove
    {
        private sealed class Entry
        {
            public int Kind;
            /// <summary>
            /// The player id that caused the entry; hang and swim use the affected player's own id,
            /// and ClearFrom removes entries by this value.
            /// </summary>
            public int Source;
            public float Until;
            public Vector2 Dir;
            public float Speed;
        }

        private static readonly Dictionary<int, List<Entry>> ByPlayer = new Dictionary<int, List<Entry>>();
        /// <summary>
        /// Scratch list reused by Prune, because a dictionary cannot have keys removed while it is
        /// being enumerated.
        /// </summary>
        private static readonly List<int> Empty = new List<int>();

        internal const int KindHang = 1;
        internal const int KindFreeze = 2;
        internal const int KindReel = 3;
        internal const int KindSwim = 4;

        /// <summary>
        /// Counts players with a list, including lists whose entries have expired but have not yet
        /// been pruned by Tick.
        /// </summary>
        internal static int Active => ByPlayer.Count;

        private static void Set(Player p, int kind, int source, float seconds, Vector2 dir, float speed)
        {
            if (p == null || seconds <= 0f) return;
            List<Entry> list;
            if (!ByPlayer.TryGetValue(p.playerID, out list)) ByPlayer[p.playerID] = list = new List<Entry>();
            var entry = list.Find(x => x.Kind == kind);
            if (entry == null) list.Add(entry = new Entry { Kind = kind });
            entry.Source = source;
            // Durations are capped at 4s and can only be extended: with now 10 and an existing
            // Until of 11, asking for 6s gives min(6,4), so Until becomes 14.
            entry.Until = Mathf.Max(entry.Until, Cutscene.Cine.Now + Mathf.Min(seconds, 4f));
            entry.Dir = dir;
            entry.Speed = speed;
        }

        internal static void StartHang(Player p, float seconds)
        {
            Set(p, KindHang, p != null ? p.playerID : -1, seconds, Vector2.zero, 0f);
        }

        internal static void Freeze(Player p, int source, float seconds)
        {
            Set(p, KindFreeze, source, seconds, Vector2.zero, 0f);
        }

        internal static void StartReel(Player p, int source, float seconds, float speed)
        {
            Set(p, KindReel, source, seconds, Vector2.zero, speed);
        }

        internal static void StartSwim(Player p, float seconds)
        {
            Set(p, KindSwim, p != null ? p.playerID : -1, seconds, Vector2.zero, 0f);
        }

        /// <summary>
        /// Changes the direction and speed of an existing swim entry without extending it; with no
        /// swim entry it does nothing.
        /// </summary>
        internal static void SetSwim(Player p, Vector2 dir, float speed)
        {
            List<Entry> list;
            if (p == null || !ByPlayer.TryGetValue(p.playerID, out list)) return;
            var entry = list.Find(x => x.Kind == KindSwim);
            if (entry == null) return;
            entry.Dir = dir;
            entry.Speed = speed;
        }

        /// <summary>
        /// Counts only entries that have not expired, without removing expired ones.
        /// </summary>
        internal static bool Has(Player p, int kind)
        {
            List<Entry> list;
            if (p == null || !ByPlayer.TryGetValue(p.playerID, out list)) return false;
            float now = Cutscene.Cine.Now;
            foreach (var e in list)
                if (e.Kind == kind && now < e.Until) return true;
            return false;
        }

        internal static void End(Player p, int kind)
        {
            List<Entry> list;
            if (p == null || !ByPlayer.TryGetValue(p.playerID, out list)) return;
            list.RemoveAll(e => e.Kind == kind);
            if (list.Count == 0) ByPlayer.Remove(p.playerID);
        }

        internal static void ClearPlayer(Player p)
        {
            if (p != null) ByPlayer.Remove(p.playerID);
        }

        /// <summary>
        /// Removes every entry caused by one source across all players, then drops the players left
        /// with empty lists.
        /// </summary>
        internal static void ClearFrom(int source)
        {
            foreach (var pair in ByPlayer) pair.Value.RemoveAll(e => e.Source == source);
            Prune();
        }

        internal static void ClearAll()
        {
            ByPlayer.Clear();
        }

        private static void Prune()
        {
            Empty.Clear();
            foreach (var pair in ByPlayer) if (pair.Value.Count == 0) Empty.Add(pair.Key);
            foreach (int id in Empty) ByPlayer.Remove(id);
        }

        private static Entry Live(List<Entry> list, int kind, float now)
        {
            foreach (var e in list)
                if (e.Kind == kind && now < e.Until) return e;
            return null;
        }

        /// <summary>
        /// Applies the overrides for the local player each physics step. Priority runs freeze, then
        /// hang, then swim, then reel, and it returns true only when it has zeroed the velocity.
        /// </summary>
        internal static bool Tick(CharacterData data, ref Vector2 v)
        {
            Player p = data.player;
            List<Entry> list;
            if (p == null || !Players.IsLocal(data) || !ByPlayer.TryGetValue(p.playerID, out list)) return false;
            // A dead player loses all overrides so they do not carry over.
            if (data.dead) { ByPlayer.Remove(p.playerID); return false; }

            float now = Cutscene.Cine.Now;
            // Expired entries are removed here, which is the main place lists shrink over time.
            list.RemoveAll(e => now >= e.Until);
            if (list.Count == 0) { ByPlayer.Remove(p.playerID); return false; }

            if (Live(list, KindFreeze, now) != null)
            {
                v = Vector2.zero;
                GfLog.Once("frozen", $"A freeze held a local player for the first time (player {p.playerID}).");
                return true;
            }
            if (Live(list, KindHang, now) != null)
            {
                v = Vector2.zero;
                return true;
            }
            // The step time follows the game time scale, floored at zero so a negative scale
            // cannot reverse movement.
            float dt = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            Entry swim = Live(list, KindSwim, now);
            if (swim != null)
            {
                Vector2 goal = swim.Dir * swim.Speed;
                Rect map0 = Core.MapBounds.Get();
                Vector2 from = p.transform.position;
                // Near the map edges the swim goal loses its outward part: 2 units at the sides
                // and bottom, 3 at the top.
                if ((from.x < map0.xMin + 2f && goal.x < 0f) ||
                    (from.x > map0.xMax - 2f && goal.x > 0f)) goal.x = 0f;
                if ((from.y < map0.yMin + 2f && goal.y < 0f) ||
                    (from.y > map0.yMax - 3f && goal.y > 0f)) goal.y = 0f;
                // Eases velocity toward the swim goal at 90 units per second squared and adds a
                // small upward push to counter gravity.
                v = Vector2.MoveTowards(v, goal, 90f * dt) + Vector2.up * (20f * dt);
                data.sinceGrounded = 0f;
                return false;
            }
            Entry reel = Live(list, KindReel, now);
            if (reel != null)
            {
                // Blocking within the last 0.3s, or blocking now, breaks the reel and removes its
                // entry.
                if (data.block != null && (data.block.sinceBlock < 0.3f || data.block.IsBlocking()))
                { list.Remove(reel); return false; }
                Player caster = Players.ById(reel.Source);
                if (caster == null || caster.data == null || caster.data.dead) return false;
                Vector2 dir = (Vector2)caster.transform.position - (Vector2)p.transform.position;
                // The pull stops within 1.6 units of the caster so the target is not pulled onto
                // the caster's position.
                if (dir.magnitude < 1.6f) return false;
                v = dir.normalized * reel.Speed + Vector2.up * (20f * dt);
                data.sinceGrounded = 0f;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Any unexpired entry of any kind turns off gravity for the local player, not only freeze
        /// or hang.
        /// </summary>
        internal static bool SkipGravity(CharacterData data)
        {
            Player p = data != null ? data.player : null;
            List<Entry> list;
            if (p == null || !Players.IsLocal(data) || !ByPlayer.TryGetValue(p.playerID, out list)) return false;
            float now = Cutscene.Cine.Now;
            foreach (var e in list) if (now < e.Until) return true;
            return false;
        }

        /// <summary>
        /// Only an unexpired freeze locks input, and never for a dead player.
        /// </summary>
        internal static bool InputLocked(CharacterData data)
        {
            Player p = data != null ? data.player : null;
            List<Entry> list;
            if (p == null || !Players.IsLocal(data) || !ByPlayer.TryGetValue(p.playerID, out list)) return false;
            return Live(list, KindFreeze, Cutscene.Cine.Now) != null && !data.dead;
        }
    }

    public static class GfStatusNet
    {
        /// <summary>
        /// Applies the freeze on this client first, then sends it to the other clients.
        /// </summary>
        internal static void Freeze(Player source, Player target, float seconds)
        {
            if (source == null || target == null) return;
            GfFreezeRpc(source.playerID, target.playerID, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GfStatusNet), nameof(GfFreezeRpc),
                    new object[] { source.playerID, target.playerID, seconds });
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void GfFreezeRpc(int sourceID, int targetID, float seconds)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead) return;
            // Durations from the network are clamped to 0.1 to 2s before they reach GfMove, which
            // has its own 4s cap.
            float s = Mathf.Clamp(seconds, 0.1f, 2f);
            GfMove.Freeze(target, sourceID, s);
            // The target's client also zeroes the stored velocity through a reflected field; a
            // failure there is ignored so the freeze still applies.
            if (Players.IsLocal(target.data) && GfNet.VelocityField != null && target.data.playerVel != null)
            { try { GfNet.VelocityField.SetValue(target.data.playerVel, Vector2.zero); } catch { } }
            GfIceBlockFx.Show(target, s);
            Player source = Players.ById(sourceID);
            // The source's spirit animation plays only when a different player froze the target.
            if (source != null && source != target)
                Core.StandSpirit.Play(source, "freeze", 0.5f,
                    GfNet.DirTo(source.transform.position, target.transform.position), target);
            Sfx.Play("gf_freeze", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f));
            GfLog.Once("freeze_rpc", $"White Album froze a foe solid for the first time ({s:0.0}s).");
        }
    }
}
