/*
 * Runs In a Silent Way's block technique. The owner throws a fan of sounds, and the SbIwThrow RPC
 * creates matching SbSound objects on every client, keyed by the owner and by ids reserved in
 * advance. Each sound slides while it slows down, sticks when it meets terrain or drops below a
 * speed limit, and expires once its lifetime runs out. Only the owner's copy checks for contact
 * with enemies. When it touches one, it applies damage by kind and broadcasts SbIwGone, so every
 * client removes that sound and shows its pop. A static list of live sounds supports the per-owner
 * cap, removal by id and cleanup, and SbBurnFx adds sparks only.
 */
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace StandverseCards.Sections.SteelBallRun
{
    // AUDIO MAN's move: a silvery sound that keeps moving awhile before settling.
    // It sets off: a cutting one cuts, a burning one burns, a huge booming one explodes.
    // Replaced once In a Silent Way has evolved.

    public class SbSilentWayEffect : BlockTechnique
    {
        /// <summary>
        /// This cooldown uses Time.time, not the Cine clock.
        /// </summary>
        float readyAt;

        internal void Rearm() { readyAt = 0f; }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Destroying the technique also removes all of its owner's sounds still out.
            SbSound.EndFor(player);
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Time.time < readyAt || TimeStop.IsFrozen(player) || data.isStunned) return;
            // The block does nothing, and no cooldown starts, once the evolved form exists.
            if (StandRules.Evolved(player, "In a Silent Way")) return;   // the evolved stand has taken over

            readyAt = Time.time + Mathf.Max(0.5f, SbSbrCfg.IwCooldown.Value);
            // The count is 1–6 from config plus a bonus from SbHoly.F; for example, 3 with F = 0.5
            // gives 3 + 1 = 4 sounds.
            int n = Mathf.Clamp(SbSbrCfg.IwSounds.Value, 1, 6) + Mathf.RoundToInt(2f * SbHoly.F(player));
            Vector2 aim = AimOwner();
            // The fan starts just outside the body, at the radius plus 0.3 units along the aim.
            Vector2 from = (Vector2)transform.position + aim * (Players.Radius(player) + 0.3f);
            // Sound i gets the id firstId + i on every client, which lets SbIwGone find the same
            // sound everywhere.
            int firstId = SbOrb.ReserveIds(n);
            SbIwThrow(player.playerID, firstId, n, from.x, from.y, aim.x, aim.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbSilentWayEffect), "SbIwThrow",
                player.playerID, firstId, n, from.x, from.y, aim.x, aim.y);
            SbLog.Once("iw_throw", "In a Silent Way: " + n + " solid sounds thrown.");
        }

        [UnboundRPC]
        public static void SbIwThrow(int ownerID, int firstId, int n, float x, float y, float ax, float ay)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead) return;
            Vector2 aim = new Vector2(ax, ay);
            if (aim.sqrMagnitude < 0.0001f) aim = Vector2.right;
            aim = aim.normalized;
            StandSpirit.Play(owner, "throw", 0.4f, aim);
            for (int i = 0; i < n; i++)
            {
                // Spreads the sounds 16 degrees apart around the aim; n = 3 gives −16, 0 and 16
                // degrees, while n = 4 gives −24, −8, 8 and 24 degrees. Each sound starts at 21
                // units per second.
                Vector2 dir = SbSbrUtil.Rotate(aim, (i - (n - 1) * 0.5f) * 16f);
                // The kinds cycle cut, burn, boom, cut, and so on.
                SbSound.Create(owner, firstId + i, i % 3, new Vector2(x, y), dir * 21f);
            }
            Sfx.Play("sb_sound", 0.8f, UnityEngine.Random.Range(0.95f, 1.05f));
        }

        // A sound has gone off: every screen removes it and shows the pop.
        [UnboundRPC]
        public static void SbIwGone(int ownerID, int id, int kind, float x, float y, int targetID)
        {
            // The owner also calls this directly, and that removes its own copy.
            SbSound.Remove(ownerID, id);
            SbSound.PopFx(kind, new Vector2(x, y));
            Player target = Players.ById(targetID);
            // The burning sparks appear only for a burn sound that found its target.
            if (kind == SbSound.Burn && target != null) SbBurnFx.On(target, 1.6f);
        }
    }

    // A travelling sound. Everyone stands where it is; the owner decides what it sets off.
    public class SbSound : MonoBehaviour
    {
        internal const int Cut = 0, Burn = 1, Boom = 2;

        /// <summary>
        /// Holds every live sound on this client, from all owners; OnDestroy removes entries.
        /// </summary>
        static readonly List<SbSound> All = new List<SbSound>();
        static readonly string[] SpriteNames = { "sb_snd_cut", "sb_snd_burn", "sb_snd_boom" };
        static readonly Color[] Tints = { new Color(0.55f, 0.85f, 1f, 1f), new Color(1f, 0.55f, 0.2f, 1f), new Color(1f, 0.85f, 0.25f, 1f) };

        Player owner;
        int ownerId, id, kind;
        bool isOwner, stuck, done;
        Vector2 pos, vel;
        float age, life, wobble;
        SpriteRenderer glyph, glow;

        internal static void Create(Player owner, int id, int kind, Vector2 from, Vector2 velocity)
        {
            // Too many out already: the oldest one goes first, never this one.
            int max = Mathf.Clamp(SbSbrCfg.IwMax.Value, 1, 12), count = 0; SbSound oldest = null;
            foreach (SbSound other in All)
            {
                if (other == null || other.owner != owner) continue;
                count++;
                if (oldest == null || other.id < oldest.id) oldest = other;
            }
            if (count >= max && oldest != null) Destroy(oldest.gameObject);

            GameObject go = new GameObject("SV_SbSound");
            SbSound s = go.AddComponent<SbSound>();
            s.owner = owner; s.ownerId = owner.playerID; s.id = id; s.kind = Mathf.Clamp(kind, 0, 2);
            // Only the client that owns the player runs Contact and decides hits.
            s.isOwner = Players.IsLocal(owner.data);
            s.pos = from; s.vel = velocity;
            // The lifetime is clamped to 0.5–12 seconds, and the wobble phase is random per
            // client, so the pulsing differs slightly between screens.
            s.life = Mathf.Clamp(SbSbrCfg.IwLife.Value, 0.5f, 12f); s.wobble = UnityEngine.Random.value * 6f;
            // The sprites are parented to the sound's object, so destroying it takes them along.
            s.glow = Fx.MakeSprite("SV_SbSoundGlow", Visuals.GlowSprite, SbColors.A(Tints[s.kind], 0.45f), 14, go.transform);
            s.glyph = Fx.MakeSprite("SV_SbSoundGlyph", Fx.Sprite(SpriteNames[s.kind], 0.5f, 0.5f) ?? Visuals.StarSprite,
                                    Color.white, 16, go.transform);
            All.Add(s);
            // Drawing at once keeps the first frame from showing default sizes and positions.
            s.Draw();
        }

        internal static void Remove(int ownerId, int id)
        {
            // The loop walks a copy, so changes that OnDestroy makes to the list cannot disturb
            // it.
            foreach (SbSound s in All.ToArray())
                if (s != null && s.ownerId == ownerId && s.id == id) Destroy(s.gameObject);
        }

        /// <summary>
        /// A null owner removes every sound.
        /// </summary>
        internal static void EndFor(Player owner)
        {
            foreach (SbSound s in All.ToArray())
                if (s != null && (owner == null || s.owner == owner)) Destroy(s.gameObject);
        }

        /// <summary>
        /// Clearing the list also drops entries whose objects were already destroyed.
        /// </summary>
        internal static void ClearAll() { EndFor(null); All.Clear(); }

        void OnDestroy() { All.Remove(this); }

        void Update()
        {
            if (owner == null || owner.data == null || owner.data.dead || !owner.gameObject.activeInHierarchy)
            { Destroy(gameObject); return; }
            // time-stopped: the sound holds still and sets nothing off.
            if (TimeStop.IsFrozen(owner)) return;
            float dt = Time.deltaTime;
            age += dt;
            // An expiring sound leaves a fading ring and sets nothing off.
            if (age >= life)
            {
                Fx.Ring(pos, 0.9f, 0.2f, SbColors.A(Tints[kind], 0.6f), 0.2f);
                Destroy(gameObject); return;
            }

            if (!stuck)
            {
                // Slides to a stop, as though the sound itself had weight: exponential slip.
                vel *= Mathf.Exp(-5.5f * dt);
                Vector2 step = vel * dt; float distance = step.magnitude, look = distance + 0.35f;
                // Looking 0.35 units past the step means the sound sticks just short of terrain,
                // without moving during that frame.
                if (distance > 0.0001f && Technique.CastTerrain(pos, step / distance, look, out _) < look - 0.001f)
                    stuck = true;
                else pos += step;
                if (vel.sqrMagnitude < 2.25f) stuck = true;   // slower than 1.5 u/s: it has stopped
            }

            // The done flag makes sure a sound sets off only once, even before its destruction
            // takes effect.
            if (isOwner && !done) Contact();
            Draw();
        }

        void Contact()
        {
            foreach (Player q in SbSbrUtil.Enemies(owner))
            {
                // A sound sets off within the enemy's radius plus 0.75 units, against the first
                // such enemy in the list.
                if (((Vector2)q.transform.position - pos).magnitude > Players.Radius(q) + 0.75f) continue;
                done = true;
                Hit(q);
                SbSilentWayEffect.SbIwGone(ownerId, id, kind, pos.x, pos.y, q.playerID);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbSilentWayEffect), "SbIwGone",
                    ownerId, id, kind, pos.x, pos.y, q.playerID);
                return;
            }
        }

        void Hit(Player t)
        {
            float amp = SbAim.DamageScale(owner);
            Vector2 dir = (Vector2)t.transform.position - pos;
            // If the sound is exactly on the target, the hit points up.
            dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            bool blocked = SbAim.Blocking(t);
            switch (kind)
            {
                case Cut:
                    SbNet.Damage(owner, t, Mathf.Max(0f, SbSbrCfg.IwCut.Value) * amp, dir, false);
                    // A cut also applies a status effect unless the target was blocking at the
                    // moment of contact.
                    if (!blocked) SbNet.Status(t, 0.6f, 0f, 0f, 0f);
                    break;
                case Burn:
                    SbNet.Damage(owner, t, Mathf.Max(0f, SbSbrCfg.IwBurn.Value) * amp, dir, false);
                    if (!blocked)
                    {
                        // A burn adds three later ticks at 0.5, 1.0 and 1.5 seconds, using the
                        // damage scale as it was at contact; each tick checks again that the owner
                        // is alive and the target is still an enemy.
                        float tick = Mathf.Max(0f, SbSbrCfg.IwBurnTick.Value) * amp;
                        for (int k = 1; k <= 3; k++)
                            SbLater.After(0.5f * k, delegate
                            {
                                if (SbAim.IsEnemy(owner, t) && owner.data != null && !owner.data.dead)
                                    SbNet.Damage(owner, t, tick, Vector2.up, false);
                            });
                    }
                    break;
                default:
                    // Any kind other than cut or burn counts as boom; its knockback is clamped to
                    // 40.
                    SbNet.Damage(owner, t, Mathf.Max(0f, SbSbrCfg.IwBoom.Value) * amp, dir, false);
                    if (!blocked)
                        SbNet.Knock(t, (dir + Vector2.up * 0.4f).normalized *
                                    Mathf.Clamp(SbSbrCfg.IwKnock.Value, 0f, 40f), false, 0.35f);
                    break;
            }
            SbLog.Once("iw_hit_" + kind, "In a Silent Way: sound " + kind + " (0 cut, 1 burn, 2 boom) set off by player " + t.playerID + ".");
        }

        void Draw()
        {
            transform.position = new Vector3(pos.x, pos.y, 0f);
            float scale = SbAim.Scale(owner);
            // A sound grows in over its first 0.12 s and fades over its last 0.4 s; with a 4 s
            // life, age 3.8 gives a fade of 0.5.
            float grow = Mathf.Clamp01(age / 0.12f), fade = Mathf.Clamp01((life - age) / 0.4f);
            float size = 1.15f * scale * grow * fade * (1f + 0.06f * Mathf.Sin(age * 7f + wobble));
            glyph.transform.localScale = Vector3.one * size;
            glyph.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(age * 3f + wobble) * 9f);
            glow.transform.localScale = Vector3.one * size * 1.9f;
            // The glow's alpha pulses between 0.2 and 0.5 before the grow and fade factors are
            // applied.
            Color c = Tints[kind]; c.a = (0.35f + 0.15f * Mathf.Sin(age * 9f + wobble)) * grow * fade;
            glow.color = c;
        }

        internal static void PopFx(int kind, Vector2 at)
        {
            // The tint index is clamped, while the switch below uses the raw kind, so any value
            // other than 0 or 1 pops as a boom.
            Color tint = Tints[Mathf.Clamp(kind, 0, 2)];
            switch (kind)
            {
                case Cut:   // the "sound" for slicing things in half: a quick X
                    Fx.Beam(at + new Vector2(-1.4f, 1.1f), at + new Vector2(1.4f, -1.1f), 0.22f, SbColors.A(tint, 0.95f), 0.22f);
                    Fx.Beam(at + new Vector2(-1.1f, -0.9f), at + new Vector2(1.2f, 0.8f), 0.16f,
                            SbColors.A(Color.white, 0.85f), 0.18f);
                    Sfx.Play("sb_knife", 0.75f, 1.2f);
                    break;
                case Burn:  // a heated sound: a puff with sparks in it
                    Fx.Flash(at, 2.4f, SbColors.A(tint, 0.7f), 0.2f);
                    Fx.Sparks(at, Vector2.up, 120f, 14, 3f, 9f, SbColors.A(new Color(1f, 0.75f, 0.25f), 0.95f), 0.4f, 0.13f);
                    Sfx.Play("sb_sound", 0.7f, 0.75f);
                    break;
                default:    // the big one
                    Fx.Flash(at, 3.2f, SbColors.A(tint, 0.75f), 0.2f);
                    Fx.Ring(at, 0.3f, 3.2f, SbColors.A(new Color(1f, 0.5f, 0.2f), 0.9f), 0.28f);
                    Fx.Sparks(at, Vector2.up, 360f, 16, 6f, 14f, SbColors.A(tint, 0.95f), 0.3f, 0.12f);
                    Fx.Shake(Vector2.up * 0.5f);
                    Sfx.Play("sb_pinboom", 0.8f, 1.15f);
                    break;
            }
        }
    }

    // "Set off": a brief burning effect. Purely visual; the damage already came with the hit.
    public class SbBurnFx : MonoBehaviour
    {
        float until, timer;
        Player p;

        internal static void On(Player p, float seconds)
        {
            // A repeat call resets the end time to now plus the given seconds, and does not add
            // time to the effect.
            SbBurnFx fx = p.GetComponent<SbBurnFx>() ?? p.gameObject.AddComponent<SbBurnFx>();
            fx.p = p; fx.until = Time.time + seconds;
        }

        void Update()
        {
            if (p == null || Time.time >= until || p.data == null || p.data.dead) { Destroy(this); return; }
            timer -= Time.deltaTime;
            // A spark appears every 0.06 s while the body is visible; a hidden body gets no
            // sparks, but the timer still runs down.
            if (timer > 0f || !BodyVisibility.Visible(p)) return;
            timer = 0.06f;
            float r = Players.Radius(p);
            Fx.Spark((Vector2)p.transform.position + new Vector2(Random.Range(-r, r), Random.Range(-r * 0.5f, r * 0.5f)),
                     Vector2.up * Random.Range(2f, 4f), 0.16f,
                     SbColors.A(new Color(1f, Random.Range(0.45f, 0.8f), 0.2f), 0.95f), 0.35f, 17);
        }
    }
}
