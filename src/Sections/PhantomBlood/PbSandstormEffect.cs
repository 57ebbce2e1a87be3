/*
 * A shield double-tap on the owner's client starts a cast, and the cast RPC spawns a PbSandstormFx
 * on every client. Each copy of the storm draws itself and erases enemy bullets inside its cone,
 * but only the owner's copy deals tick damage and, at expiry, launches foes. Timing state flows
 * from the caster: PbSandstormEffect holds the tap window and the cooldown, and each PbSandstormFx
 * holds one cast's geometry and countdown timers. Static lists of live instances let RearmAll
 * reset every cooldown and ClearAll remove every storm.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Random = UnityEngine.Random;

namespace StandverseCards.Sections.PhantomBlood
{
    // Divine Sandstorm: on a double-tap of shield, a line of swirling sand forms in
    // front of the caster and lasts. Enemies inside are damaged over time, and any
    // enemy bullet passing through it is deleted. When it expires, a last wave of sand
    // punches anyone still caught in it toward the end of the beam.
    //
    // Each client builds its own copy, but only the owner decides the damage, hits,
    // and launch.
    public class PbSandstormEffect : Technique
    {
        /// <summary>
        /// Live components, added in Awake and removed in OnDestroy. RearmAll walks this list.
        /// </summary>
        private static readonly List<PbSandstormEffect> All = new List<PbSandstormEffect>();

        /// <summary>
        /// The Time.time before which a cast is refused. The caster sets it, and the cast RPC sets
        /// it again on every client that receives the cast.
        /// </summary>
        internal float readyAt;
        /// <summary>
        /// -10 marks that no first tap is pending: as long as the tap window is under 10 seconds,
        /// the next press counts as a first tap.
        /// </summary>
        private float lastPress = -10f;

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        /// <summary>
        /// Null entries are skipped. After this, the next double-tap casts at once.
        /// </summary>
        internal static void RearmAll()
        {
            foreach (PbSandstormEffect fx in All)
                if (fx != null)
                {
                    fx.readyAt = 0f;
                    fx.lastPress = -10f;
                }
        }

        private void Update()
        {
            // Only the owning client reads input, and only on a frame where the shield was
            // pressed.
            if (!IsLocal || data == null || data.input == null || !data.input.shieldWasPressed)
                return;

            float now = Time.time;
            // A press outside the tap window becomes a new first tap. For example, with a window
            // of 0.3, presses at 5.0 and 5.2 are 0.2 apart, which is not over 0.3, so the second
            // press falls through as the double-tap.
            if (now - lastPress > Mathf.Max(0.1f, PbCfg.DsTap.Value))
            {
                lastPress = now;
                return;
            }
            lastPress = -10f;  // the second tap; a third tap is not another storm

            // These checks come after the tap is consumed, so a double-tap made while stunned,
            // dead or on cooldown is spent, not remembered.
            if (!Alive || data.isStunned || data.input.stunnedInput || now < readyAt)
                return;

            // The cooldown is floored at 1 second.
            readyAt = now + Mathf.Max(1f, PbCfg.DsCooldown.Value);

            Vector2 dir = AimOwner();
            Vector2 from = Ahead(transform.position, dir, Players.Radius(player) + 0.3f);
            // The caster runs the same spawn path as the other clients, by calling the RPC method
            // directly and then relaying it.
            PbSandstormCast(player.playerID, from.x, from.y, dir.x, dir.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(PbSandstormEffect), nameof(PbSandstormCast),
                    player.playerID, from.x, from.y, dir.x, dir.y);

            PbLog.Once("sandstorm", "Divine Sandstorm: first sandstorm unleashed.");
        }

        [UnboundRPC]
        public static void PbSandstormCast(int playerID, float ox, float oy, float dx, float dy)
        {
            // A missing or dead owner drops the cast on this client.
            Player owner = Players.ById(playerID);
            if (owner == null || owner.data == null || owner.data.dead)
                return;

            PbSandstormEffect fx = owner.GetComponent<PbSandstormEffect>();
            // Receiving clients record the same cooldown, so their copy of readyAt follows the
            // caster's.
            if (fx != null)
                fx.readyAt = Time.time + Mathf.Max(1f, PbCfg.DsCooldown.Value);

            Vector2 dir = new Vector2(dx, dy);
            // A zero direction falls back to facing right, so normalizing still gives a usable
            // vector.
            if (dir.sqrMagnitude < 0.0001f)
                dir = Vector2.right;

            PbSandstormFx.Spawn(owner, new Vector2(ox, oy), dir.normalized);
            Sfx.Play("pb_sandstorm", 0.9f, 1f, 0f);
        }
    }

    // The storm itself: one instance per cast, drawn by every client.
    public class PbSandstormFx : MonoBehaviour
    {
        /// <summary>
        /// All live storms, used by ClearAll and kept current by OnDestroy.
        /// </summary>
        private static readonly List<PbSandstormFx> All = new List<PbSandstormFx>();
        private const int Swirls = 7;

        private Player owner;
        /// <summary>
        /// Fixed at spawn. Only the owning player's client runs the tick damage and Finish.
        /// </summary>
        private bool isOwner;
        private Vector2 origin;
        private Vector2 dir;
        private float age;
        private float life;
        private float length;
        private float width;

        /// <summary>
        /// The next three fields count down independently: the damage tick, the bullet-erase scan
        /// and the dust bursts. Each starts at 0, so each fires on its first frame.
        /// </summary>
        private float tick;
        private float erase;
        private float dust;
        /// <summary>
        /// Counts damage ticks, used only to log the first one.
        /// </summary>
        private int ticks;

        private SpriteRenderer body;
        private readonly SpriteRenderer[] swirls = new SpriteRenderer[Swirls];

        internal static void Spawn(Player owner, Vector2 origin, Vector2 dir)
        {
            var go = new GameObject("SV_PbSandstorm");
            PbSandstormFx fx = go.AddComponent<PbSandstormFx>();
            fx.owner = owner;
            fx.isOwner = Players.IsLocal(owner.data);
            fx.origin = origin;
            fx.dir = dir;
            // The lifetime is clamped to 0.2–4 seconds, the length is floored at 2 and the width
            // at 0.5.
            fx.life = Mathf.Clamp(PbCfg.DsSeconds.Value, 0.2f, 4f);
            fx.length = Mathf.Max(2f, PbCfg.DsLength.Value);
            fx.width = Mathf.Max(0.5f, PbCfg.DsWidth.Value);

            // Falls back to the ring sprite when "pb_swirl" is not found.
            Sprite swirl = Fx.Sprite("pb_swirl") ?? Fx.RingSprite;
            // The sprites start fully transparent, and Draw fades them in.
            fx.body = Fx.MakeSprite("SV_PbSandBody", Fx.BeamSprite, PbColors.A(PbColors.Sand, 0f), order: 14);
            for (int i = 0; i < Swirls; i++)
                fx.swirls[i] = Fx.MakeSprite("SV_PbSandSwirl", swirl, PbColors.A(PbColors.Sand, 0f), order: 15);

            All.Add(fx);
            Fx.Flash(origin, 3f, PbColors.A(PbColors.Sand, 0.8f), 0.2f);
        }

        internal static void ClearAll()
        {
            // Iterates a snapshot, so the destroy calls, whose OnDestroy removes entries from All,
            // cannot disturb the loop.
            foreach (PbSandstormFx fx in All.ToArray())
                if (fx != null) Destroy(fx.gameObject);
            All.Clear();
        }

        // The storm's edge at range t along it: it widens toward the tip, like a cone.
        private float HalfWidth(float t)
        {
            // The half-width grows linearly from a quarter of the width at the origin to half of
            // it at the tip. For width 2 and length 8, it is 0.5 at t=0, 0.75 at t=4 and 1.0 from
            // t=8 on. Negative t clamps to the origin's value.
            return Mathf.Lerp(width * 0.25f, width * 0.5f, Mathf.Clamp01(t / length));
        }

        // Is p inside the storm, padded so a grazer still counts?
        private bool Inside(Vector2 p, float pad)
        {
            Vector2 rel = p - origin;
            // along is the projection onto the axis, and across is the perpendicular distance,
            // taken from the 2D cross product. The pad widens both the ends and the sides.
            float along = Vector2.Dot(rel, dir);
            if (along < -pad || along > length + pad)
                return false;
            float across = Mathf.Abs(rel.x * dir.y - rel.y * dir.x);
            // Worked example: origin (0,0), dir (1,0), width 2, length 8, p=(4,0.8). Here along=4,
            // across=0.8 and the half-width is 0.75, so p is outside with pad 0 and inside with
            // pad 0.2.
            return across <= HalfWidth(along) + pad;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;

            // Expiry or a vanished owner ends the storm. Only the owning client with a live owner
            // runs Finish, and every client destroys its own copy.
            if (owner == null || age >= life)
            {
                if (owner != null && isOwner)
                    Finish();
                Destroy(gameObject);
                return;
            }

            try
            {
                Draw(dt);

                // Bullets are erased by every client so nobody sees one that dies.
                erase -= dt;
                // Scans every 0.05 seconds rather than every frame, and only while DsErase is on.
                // Bullets get 0.2 of padding.
                if (erase <= 0f && PbCfg.DsErase.Value)
                {
                    erase = 0.05f;
                    foreach (Bullets.Entry e in Bullets.All())
                        if (e.Go != null && Bullets.IsEnemyOf(e, owner)
                            && Inside(e.Go.transform.position, 0.2f))
                            Bullets.Erase(e, PbColors.Sand);
                }

                // Non-owners stop here, so damage is decided on a single client.
                if (!isOwner)
                    return;

                tick -= dt;
                if (tick > 0f)
                    return;
                // The tick interval is floored at 0.05 seconds.
                tick = Mathf.Max(0.05f, PbCfg.DsTick.Value);

                // Tick damage is scaled by the owner's gun. A foe counts as inside when its body
                // radius overlaps the cone.
                float amount = Mathf.Max(0f, PbCfg.DsTickDamage.Value) * PbAim.GunScale(owner);
                foreach (Player e in PbAim.Enemies(owner))
                    if (Inside(e.transform.position, Players.Radius(e)))
                        PbAim.Damage(owner, e, dir, amount);

                if (++ticks == 1)
                    PbLog.Once("sandstorm_tick",
                        $"Divine Sandstorm: ticking ({amount:0} per tick).");
            }
            catch (Exception ex)
            {
                // Any error is logged once and the storm is removed without running Finish.
                PbLog.WarnOnce("sandstorm", "Divine Sandstorm failed: " + ex.Message);
                Destroy(gameObject);
            }
        }

        // The last wave: thrown toward the end of the beam, so the foe is blown
        // out the way the sand came. A shielder is not swept.
        private void Finish()
        {
            // The push is the storm direction times DsLaunch, plus a fixed 5 upward. For example,
            // dir (1,0) with power 20 gives (20,5).
            float power = Mathf.Max(0f, PbCfg.DsLaunch.Value);
            foreach (Player e in PbAim.Enemies(owner))
                if (Inside(e.transform.position, Players.Radius(e)) && !PbAim.IsBlocking(e))
                    PbNet.Launch(e, dir * power + Vector2.up * 5f);
        }

        private void Draw(float dt)
        {
            // fade rises from 0 to 1 over the first 0.12 seconds and falls back to 0 over the last
            // 0.2. For example, life 2 at age 1.9 gives 1 × 0.5 = 0.5.
            float fade = Mathf.Clamp01(age / 0.12f) * Mathf.Clamp01((life - age) / 0.2f);
            Vector2 end = origin + dir * length;

            if (body != null)
            {
                Fx.Stretch(body, origin, end, width * 0.75f);
                body.color = PbColors.A(PbColors.Sand, 0.22f * fade);
            }

            for (int i = 0; i < Swirls; i++)
            {
                SpriteRenderer s = swirls[i];
                if (s == null) continue;

                // Swirls sit at the centres of seven equal slices. Each wobbles sideways by up to
                // 0.25 with its own phase and is scaled to the cone's full width at that point.
                float along = length * (i + 0.5f) / Swirls;
                Vector2 sit = origin + dir * along
                            + new Vector2(-dir.y, dir.x) * (Mathf.Sin(age * 14f + i) * 0.25f);
                float span = HalfWidth(along) * 2f;

                s.transform.position = new Vector3(sit.x, sit.y, 0f);
                // Each swirl spins at its own rate, 900 + 60·i degrees per second, with the
                // negative angle turning it clockwise.
                s.transform.rotation = Quaternion.Euler(0f, 0f, -age * (900f + i * 60f));
                s.transform.localScale = new Vector3(span, span, 1f);
                s.color = PbColors.A(i % 2 == 0 ? PbColors.Sand : PbColors.SandDark, 0.75f * fade);
            }

            dust -= dt;
            if (dust > 0f)
                return;
            // A dust burst fires every 0.02 seconds and holds three sparks. Each spark lands at a
            // random point along the storm and a random fraction of the local half-width across
            // it, and drifts forward at 14–26 with some sideways motion.
            dust = 0.02f;

            Vector2 side = new Vector2(-dir.y, dir.x);
            for (int i = 0; i < 3; i++)
            {
                float along = Random.Range(0f, length);
                float across = Random.Range(0f, Mathf.PI * 2f);
                float reach = HalfWidth(along) * Random.Range(0.3f, 1f);
                Fx.Spark(origin + dir * along + side * (Mathf.Cos(across) * reach),
                    dir * Random.Range(14f, 26f) + side * (Mathf.Sin(across) * 9f),
                    Random.Range(0.08f, 0.16f),
                    i == 0 ? PbColors.SandDark : PbColors.Sand, 0.3f, 16);
            }
        }

        private void OnDestroy()
        {
            // Also destroys the body and swirl sprite objects made in Spawn.
            All.Remove(this);
            if (body != null) Destroy(body.gameObject);
            foreach (SpriteRenderer s in swirls)
                if (s != null) Destroy(s.gameObject);
        }
    }
}
