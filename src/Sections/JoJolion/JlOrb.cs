/*
 * Spawns and simulates homing orbs of two kinds, Bubble and Go Beyond, for a player. Launch runs
 * only on the owner's local machine. It gives the orb an id, builds the orb locally and sends
 * JlOrbSpawn to the other machines, so every machine runs its own copy keyed by owner id plus orb
 * id. Each frame, Step ages the orb, steers it, checks terrain unless the orb passes through
 * walls, checks enemy contact, then moves and draws it. Only the owner's copy applies damage; the
 * other copies hide and wait for JlOrbGone to remove them.
 */
using System;
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace StandverseCards.Sections.JoJolion
{
    // Soft & Wet orbs: homing bubbles and Go Beyond balls that pass through walls.
    public class JlOrb : MonoBehaviour
    {
        /// <summary>
        /// Per-machine id source; together with the owner id it picks out one orb across machines.
        /// </summary>
        static int counter;
        /// <summary>
        /// Registry of live orbs, filled in Create and emptied in OnDestroy; Remove and ClearAll
        /// loop over a copy of it.
        /// </summary>
        static readonly List<JlOrb> All = new List<JlOrb>();

        Player owner, target;
        int ownerId, id;
        JlOrbKind kind;
        /// <summary>
        /// done stops a second pop: OwnerHit sets it, and Expire then returns early.
        /// </summary>
        bool isOwner, hidden, homing, throughWalls, done;
        Vector2 pos, vel;
        /// <summary>
        /// hiddenFor counts time since a non-owner copy hid on contact; if no JlOrbGone removes it
        /// first, the copy destroys itself after 0.6 s.
        /// </summary>
        float age, life, radius, speed, turn, size, spin, hiddenFor, trailTimer, phase;
        Color color;
        SpriteRenderer body, glow;

        /// <summary>
        /// Returns -1 when the owner is missing, dead or not local, otherwise the new id; after id
        /// 900001 the counter resets and the next id is 1.
        /// </summary>
        internal static int Launch(Player owner, JlOrbKind kind, Vector2 from, Vector2 velocity, Player target)
        {
            if (owner == null || owner.data == null || owner.data.dead || !Players.IsLocal(owner.data)) { return -1; }
            if (counter > 900000) { counter = 0; }
            int id = ++counter;
            int tgt = target != null ? target.playerID : -1;
            // Builds the local copy first, then sends the same arguments to the others.
            JlOrbSpawn(owner.playerID, id, (int)kind, from.x, from.y, velocity.x, velocity.y, tgt);
            if (Players.Networked) { NetworkingManager.RPC_Others(typeof(JlOrb), nameof(JlOrbSpawn), owner.playerID, id, (int)kind, from.x, from.y, velocity.x, velocity.y, tgt); }
            return id;
        }

        [UnboundRPC]
        public static void JlOrbSpawn(int ownerID, int id, int kind, float x, float y, float vx, float vy, int targetID)
        {
            Player p = Players.ById(ownerID);
            if (p == null || p.data == null || p.data.dead) { return; }
            Create(p, id, kind == (int)JlOrbKind.GoBeyond ? JlOrbKind.GoBeyond : JlOrbKind.Bubble,
                new Vector2(x, y), new Vector2(vx, vy), Players.ById(targetID));
        }

        /// <summary>
        /// Preset must run before Build, because Build scales the size that Preset sets. Draw then
        /// places the orb at its start point before its first Update.
        /// </summary>
        static JlOrb Create(Player owner, int id, JlOrbKind kind, Vector2 from, Vector2 velocity, Player target)
        {
            GameObject go = new GameObject("SV_JlOrb");
            JlOrb o = go.AddComponent<JlOrb>();
            o.owner = owner; o.ownerId = owner.playerID; o.id = id; o.kind = kind; o.target = target;
            // Decided separately on each machine; only the true copy deals damage in Contact.
            o.isOwner = Players.IsLocal(owner.data);
            o.pos = from; o.vel = velocity;
            // A random offset so orbs launched together don't wobble and pulse in step.
            o.phase = UnityEngine.Random.value * 10f;
            o.Preset();
            o.Build();
            All.Add(o);
            o.Draw();
            // One shared rate limit for both orb sounds keeps a many-orb volley readable.
            LaunchSound(kind);
            JlLog.Once("orb_" + kind, $"{kind} launched for the first time (owner {owner.playerID}).");
            return o;
        }

        /// <summary>
        /// Starts at -10 so the first launch always plays.
        /// </summary>
        static float lastLaunchSound = -10f;

        // Bubbles make a soft pop; Go Beyond orbs use the "jl_beyond" sound.
        static void LaunchSound(JlOrbKind kind)
        {
            // Within 0.05 s only the first launch sounds; a five-orb volley in one frame plays one
            // sound.
            if (StandverseCards.Cutscene.Cine.Now - lastLaunchSound < 0.05f) { return; }
            lastLaunchSound = StandverseCards.Cutscene.Cine.Now;
            if (kind == JlOrbKind.Bubble)
            {
                Sfx.Play("jl_bubble", 0.35f, 0.7f);
            }
            else
            {
                Sfx.Play("jl_beyond", 0.45f, 1.1f);
            }
        }

        void Preset()
        {
            if (kind == JlOrbKind.Bubble)
            {
                life = 3.5f; radius = 0.6f; homing = true;
                // Bubble speed has a floor of 1 and Go Beyond a floor of 2, so a zero config value
                // still moves the orb.
                speed = Mathf.Max(1f, JlCfg.SwSpeed.Value); turn = 110f;
                size = 1.05f;
                color = JlColors.Bubble;
            }
            else
            {
                life = 3f; radius = 0.7f; homing = true; throughWalls = true;
                speed = Mathf.Max(2f, JlCfg.GbSpeed.Value); turn = 320f;
                size = 1.25f; spin = -720f;
                color = JlColors.BubblePink;
            }
            // A launch velocity under 0.1 in length is left as it is, and Steer later points it at
            // the target.
            if (homing && vel.sqrMagnitude > 0.01f) { vel = vel.normalized * speed; } // constant speed
        }

        void Build()
        {
            float scale = JlAim.Scale(owner);
            // Example: an aim scale of 2 clamps to 1.6, so a bubble's size is 1.05 × 1.6 = 1.68
            // and its glow is 2.1 times that.
            size *= Mathf.Clamp(scale, 0.8f, 1.6f);

            glow = Fx.MakeSprite("SV_JlOrbGlow", Visuals.GlowSprite, JlColors.A(color, 0.5f), 15, transform);
            glow.transform.localScale = Vector3.one * size * 2.1f;

            // If the named sprite is missing, the dot sprite is used.
            Sprite s = Fx.Sprite(kind == JlOrbKind.Bubble ? "jl_bubble" : "jl_beyond")
                ?? Visuals.DotSprite;
            body = Fx.MakeSprite("SV_JlOrbBody", s, Color.white, 16, transform);
            body.transform.localScale = Vector3.one * size;
        }

        internal static void ClearAll()
        {
            foreach (JlOrb o in All.ToArray()) { if (o != null) { Destroy(o.gameObject); } }
            All.Clear();
        }

        static void Remove(int ownerId, int id)
        {
            // Does nothing when no orb matches, for example when the orb has already expired.
            foreach (JlOrb o in All.ToArray()) { if (o != null && o.ownerId == ownerId && o.id == id) { Destroy(o.gameObject); } }
        }

        void OnDestroy() { All.Remove(this); }

        void Update()
        {
            // Any exception is logged once for this orb, and the orb is destroyed instead of
            // failing every frame.
            try { Step(); }
            catch (Exception ex) { JlLog.Warn("orb", "Orb update failed: " + ex.Message); Destroy(gameObject); }
        }

        void Step()
        {
            // An owner who is gone, dead or inactive removes the orb with no pop.
            if (owner == null || owner.data == null || owner.data.dead || !owner.gameObject.activeInHierarchy)
            { Destroy(gameObject); return; }
            float dt = Time.deltaTime;
            // Returns before age advances, so a frozen owner's orbs neither age, move nor redraw.
            if (TimeStop.IsFrozen(owner)) { return; }
            age += dt;
            if (hidden)
            {
                hiddenFor += dt;
                if (hiddenFor > 0.6f) { Destroy(gameObject); }
                return;
            }
            // Lifetime and terrain expiry happen on every machine's copy on its own, with no
            // network message.
            if (age >= life) { Expire(pos); return; }

            if (homing) { Steer(dt); }

            Vector2 from = pos;
            Vector2 to = pos + vel * dt;
            // Reach is the step length plus half the radius, so the orb pops just before it
            // touches a wall. Example: a step of 0.2 with radius 0.6 gives a reach of 0.5, and a
            // wall at 0.4 expires the orb at its old position.
            if (!throughWalls)
            {
                Vector2 seg = to - from;
                float d = seg.magnitude;
                float reach = d + radius * 0.5f;
                Vector2 hit;
                if (d > 0.0001f && Technique.CastTerrain(from, seg / d, reach, out hit) < reach - 0.001f)
                { Expire(from); return; }
            }

            // Tests the whole swept segment, so a fast orb can't pass a player between frames. On
            // contact the orb doesn't move.
            if (Contact(from, to)) { return; }

            pos = to;
            // Leaving the map bounds plus a margin of 12 removes the orb silently.
            if (!MapBounds.Contains(pos, 12f)) { Destroy(gameObject); return; }
            Draw();
        }

        void Steer(float dt)
        {
            // Retargets to the nearest enemy within 40 when the target is missing or no longer an
            // enemy.
            if (target == null || !JlAim.IsEnemy(owner, target)) { target = JlAim.Nearest(owner, pos, 40f); }
            if (target == null || dt <= 0f) { return; }
            Vector2 want = (Vector2)target.transform.position - pos;
            if (want.sqrMagnitude < 0.0001f) { return; }
            // Go Beyond turns harder the longer it flies.
            if (vel.sqrMagnitude < 0.01f) { vel = want.normalized * speed; }
            float diff = Vector2.SignedAngle(vel, want);
            // The turn per frame is capped. Example: Go Beyond with turn 320, dt 0.02 and age 1
            // turns up to 12.8°, while a Bubble with turn 110 turns 2.2°.
            float cap = turn * dt * (kind == JlOrbKind.Bubble ? 1f : 1f + age);
            float rad = Mathf.Clamp(diff, -cap, cap) * Mathf.Deg2Rad;
            float cos = Mathf.Cos(rad), sin = Mathf.Sin(rad);
            // Rotates vel by the capped angle, then resets its length to speed.
            vel = new Vector2(vel.x * cos - vel.y * sin, vel.x * sin + vel.y * cos).normalized * speed;
        }

        bool Contact(Vector2 from, Vector2 to)
        {
            PlayerManager mgr = PlayerManager.instance;
            if (mgr == null || mgr.players == null) { return false; }
            // The first enemy within the sum of the two radii of the segment takes the hit; an orb
            // hits at most one player.
            foreach (Player p in mgr.players)
            {
                if (!JlAim.IsEnemy(owner, p)) { continue; }
                if (Bullets.DistanceToSegment((Vector2)p.transform.position, from, to) > Players.Radius(p) + radius) { continue; }
                if (isOwner) { OwnerHit(p, to); }
                else { Hide(); }
                return true;
            }
            return false;
        }

        void Hide()
        {
            hidden = true;
            if (body != null) { body.enabled = false; }
            if (glow != null) { glow.enabled = false; }
        }

        void Expire(Vector2 at)
        {
            if (done) { return; }
            done = true;
            PopFx(kind, at, false);
            Destroy(gameObject);
        }

        void OwnerHit(Player t, Vector2 at)
        {
            // Set first, so a later Expire in the same frame won't add a second pop.
            done = true;
            // If the orb is nearly still, the knockback direction is the line from the orb to the
            // victim.
            Vector2 travel = vel.sqrMagnitude > 0.01f ? vel.normalized : ((Vector2)t.transform.position - pos).normalized;
            float dmg = JlAim.DamageScale(owner);
            if (kind == JlOrbKind.Bubble)
            {
                JlNet.Damage(owner, t, Mathf.Max(0f, JlCfg.SwDamage.Value) * dmg, travel, false);
                // A blocking victim still takes the Bubble damage but not the slow or the slip. Go
                // Beyond below applies slow, silence and slip even through a block.
                if (!JlAim.Blocking(t))
                {
                    JlNet.Status(t, Mathf.Max(0f, JlCfg.SwBubbleSlow.Value), 0f, 0f, 0f);
                    // Example: 2.5 slip seconds × 1.3 = 3.25, clamped to 3.
                    JlStatus.Send(t, JlStatus.Kind.Slip, Mathf.Clamp(JlCfg.SwSlipSeconds.Value * 1.3f, 0f, 3f), 0);
                }
            }
            else
            {
                JlNet.Damage(owner, t, Mathf.Max(0f, JlCfg.GbDamage.Value) * dmg, travel, true);
                JlNet.Status(t, Mathf.Max(0f, JlCfg.SwBubbleSlow.Value), 0f, Mathf.Max(0f, JlCfg.GbSilence.Value), 0f);
                JlStatus.Send(t, JlStatus.Kind.Slip, Mathf.Clamp(JlCfg.SwSlipSeconds.Value * 1.3f, 0f, 3f), 0);
            }
            // Destroys this orb and its copies elsewhere with the louder hit pop.
            JlOrbGone(ownerId, id, (int)kind, at.x, at.y);
            if (Players.Networked) { NetworkingManager.RPC_Others(typeof(JlOrb), nameof(JlOrbGone), ownerId, id, (int)kind, at.x, at.y); }
            JlLog.Once("orb_hit_" + kind, $"{kind} hit player {t.playerID} for the first time.");
        }

        [UnboundRPC]
        public static void JlOrbGone(int ownerID, int id, int kind, float x, float y)
        {
            Remove(ownerID, id);
            PopFx(kind == (int)JlOrbKind.GoBeyond ? JlOrbKind.GoBeyond : JlOrbKind.Bubble, new Vector2(x, y), true);
        }

        // Shared pop effect.
        internal static void PopAt(Vector2 at, bool beyond, float scale)
        {
            // Scale multiplies the ring and flash sizes; unlike PopFx, this sends no sparks.
            Color c = beyond ? JlColors.BubblePink : JlColors.Bubble;
            Fx.Ring(at, 0.4f * scale, 2.2f * scale, JlColors.A(c, 0.85f), 0.25f);
            Fx.Flash(at, 1.4f * scale, JlColors.A(Color.white, 0.5f), 0.12f);
            Sfx.Play(beyond ? "jl_beyond" : "jl_bubble", 0.5f, UnityEngine.Random.Range(0.8f, 0.95f));
        }

        static void PopFx(JlOrbKind kind, Vector2 at, bool hit)
        {
            bool beyond = kind == JlOrbKind.GoBeyond;
            Color c = beyond ? JlColors.BubblePink : JlColors.Bubble;
            Fx.Ring(at, 0.4f, beyond ? 3.2f : 2.2f, JlColors.A(c, 0.9f), 0.25f);
            Fx.Flash(at, beyond ? 2.6f : 1.6f, JlColors.A(Color.white, 0.7f), 0.14f);
            for (int i = 0; i < 8; i++)
            {
                // Eight sparks at 0°, 45° and so on up to 315° make a full circle, alternating the
                // orb colour and white.
                float ang = i * 45f * Mathf.Deg2Rad;
                Fx.Spark(at, new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * UnityEngine.Random.Range(4f, 9f),
                    0.12f, i % 2 == 0 ? c : Color.white, 0.3f, 17);
            }
            // A hit pop plays at volume 0.75, an expiry at 0.45.
            Sfx.Play(beyond ? "jl_beyond" : "jl_bubble", hit ? 0.75f : 0.45f, UnityEngine.Random.Range(0.9f, 1.15f));
        }

        void Draw()
        {
            transform.position = new Vector3(pos.x, pos.y, 0f);
            float t = age + phase;
            if (body != null)
            {
                float wobble = 1f + 0.07f * Mathf.Sin(t * 9f);
                // Stretching x by the wobble and dividing y by it keeps the area about the same
                // while the orb squashes.
                body.transform.localScale = new Vector3(size * wobble, size / wobble, 1f);
                // Only Go Beyond spins, at -720°/s; a bubble only sways ±10°.
                body.transform.rotation = Quaternion.Euler(0f, 0f, spin * age + 10f * Mathf.Sin(t * 2f));
            }
            if (glow != null)
            {
                Color c = color;
                // Glow alpha swings between 0.2 and 0.5.
                c.a = 0.35f + 0.15f * Mathf.Sin(t * 11f);
                glow.color = c;
            }
            trailTimer -= Time.deltaTime;
            if (trailTimer > 0f) { return; }
            // At most one trail spark per 0.04 s. Go Beyond always emits a sideways weaving spark,
            // and a bubble emits one 35% of the time.
            trailTimer = 0.04f;
            // A nearly still orb trails its sparks downward.
            Vector2 back = vel.sqrMagnitude > 0.01f ? -vel.normalized : Vector2.down;
            Vector2 side = new Vector2(-back.y, back.x);
            if (kind == JlOrbKind.GoBeyond)
            {
                Fx.Spark(pos + side * Mathf.Sin(t * 20f) * size * 0.5f, back * 5f,
                    0.12f, JlColors.A(JlColors.PaleGold, 0.9f), 0.22f, 17);
            }
            else if (UnityEngine.Random.value < 0.35f)
            {
                Fx.Spark(pos + UnityEngine.Random.insideUnitCircle * size * 0.4f, back * 1.5f,
                    0.07f, JlColors.A(Color.white, 0.7f), 0.3f, 17);
            }
        }
    }
}
