/*
 * When its owner blocks, Hermit Purple casts vines along the aim, and the owner's machine alone
 * decides the outcome. The nearest enemy in the cable's corridor, short of terrain, is damaged and
 * yanked toward the owner. Failing that, a wall at mid range pulls the owner in with a dash, and
 * anything else is a short miss. Each outcome sets `readyAt` and calls `Send`, which runs
 * `ScVineRpc` here and on the other clients, so `ScVineFx` draws the vine everywhere. The drawing
 * grows, holds and retracts, then destroys itself. The static `All` lists let `RearmAll` and
 * `ClearAll` reach every live copy.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Visuals = StandverseCards.Util.Visuals;

namespace StandverseCards.Sections.Stardust
{
    // ----- Hermit Purple: a tongue of vines whips across the field ----------

    public class ScHermitPurple : BlockTechnique
    {
        // The card that strengthens the vines' hit.
        internal const string Hamon = "Hamon Breathing";
        /// <summary>
        /// `Cine.Now` time before which `OnBlock` does nothing; `RearmAll` sets it back to zero.
        /// </summary>
        private float readyAt;

        protected override void Awake()
        {
            base.Awake();
            // Registered here and removed in `OnDestroy`, so `All` holds only live components.
            All.Add(this);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
            // A grapple dash may still be running.
            if (player != null)
            {
                ScMove.EndDash(player);
            }
        }

        // Every live copy, so all cooldowns can be rearmed at once.
        internal static readonly List<ScHermitPurple> All = new List<ScHermitPurple>();
        internal static void RearmAll()
        {
            foreach (var hp in All)
            {
                // A destroyed copy still in the list compares equal to null in Unity and is
                // skipped.
                if (hp != null) hp.readyAt = 0f;
            }
        }

        protected override void OnBlock()
        {
            // Only the owner's machine chooses the outcome; other machines just draw what `Send`
            // tells them.
            if (!IsLocal || !Alive)
            {
                return;
            }
            // An evolved stand has no vines.
            if (StandRules.Evolved(player, "Hermit Purple"))
            {
                return;
            }
            // Time stop and the cooldown both block the technique before any cast is made.
            if (TimeStop.IsFrozen(player) || Cine.Now < readyAt)
            {
                return;
            }
            var aim = AimOwner();
            var origin = Technique.Ahead(transform.position, aim, 0.6f);
            // Clamped so a config value can't make the cast zero-length or unbounded.
            float reach = Mathf.Clamp(ScCfg.HpReach.Value, 3f, 25f);
            // The terrain distance becomes the cast length: the foe search stops there, and a miss
            // draws the vine to that point.
            float terrain = Technique.CastTerrain(origin, aim, reach, out _);
            float along;
            var target = FirstFoe(origin, aim, terrain, 0.6f, out along);
            bool hamon = CardGate.Has(player, Hamon);

            if (target != null)
            {
                readyAt = Cine.Now + Mathf.Clamp(ScCfg.HpCooldown.Value, 0.5f, 7f);
                Lash(target, hamon);
                // The end point is the spot on the aim line level with the foe; `ScVineFx` follows
                // the live target instead and uses this point only once the target is gone or
                // inactive.
                Send(-1, target.playerID, origin + aim * along, 0.45f, hamon);
                return;
            }
            var grapple = origin + aim * terrain;
            // A wall found short of the full reach, and not right against the
            // player, is one the vines can grapple.
            if (terrain < reach - 0.05f && terrain > 1.2f)
            {
                readyAt = Cine.Now + Mathf.Clamp(ScCfg.HpCooldown.Value, 0.5f, 7f);
                var toWall = grapple - (Vector2)transform.position;
                // The dash stops 1.1 short of the wall, so a wall 6 units away gives a 4.9-unit
                // dash.
                float distance = toWall.magnitude - 1.1f;
                float speed = Mathf.Clamp(ScCfg.HpGrappleSpeed.Value, 8f, 60f);
                // Below 0.4 no dash starts, but the cooldown and the vine still happen.
                if (distance > 0.4f)
                {
                    ScMove.StartDash(player, toWall.normalized, speed, distance);
                }
                // The vine holds for about the dash time plus 0.15 s: 4.9 units at speed 20 gives
                // 0.245 + 0.15 = 0.395 s, kept within 0.25 to 1.2.
                float hold = Mathf.Clamp(distance / speed + 0.15f, 0.25f, 1.2f);
                Send(1, -1, grapple, hold, hamon);
                ScLog.Once("hp_grapple", $"Hermit Purple grappled a wall for the first time ({distance:0.0} units).");
                return;
            }
            // A miss uses a fixed 0.8 s cooldown that doesn't come from config.
            readyAt = Cine.Now + 0.8f;
            Send(0, -1, grapple, 0.2f, hamon);
            ScLog.Once("hp_miss",
                $"Hermit Purple vines missed for the first time (nothing within {reach:0.#}; first wall at {terrain:0.0}).");
        }

        // The nearest player along the vine's cast: the corridor is the cable's
        // width, and a foe beyond the wall the cable is met by is out of reach.
        private Player FirstFoe(Vector2 origin, Vector2 aim, float maxAlong, float halfWidth, out float along)
        {
            along = 0f;
            Player best = null;
            float bestAlong = float.MaxValue;
            var players = PlayerManager.instance;
            if (players == null || players.players == null)
            {
                return null;
            }
            // The segment ends at the wall, so a foe behind it fails the distance test.
            var end = origin + aim * maxAlong;
            foreach (var p in players.players)
            {
                if (!ScNet.IsEnemy(player, p))
                {
                    continue;
                }
                // A foe counts if its centre lies within its own radius plus the half width of the
                // segment.
                if (Bullets.DistanceToSegment(p.transform.position, origin, end) > Players.Radius(p) + halfWidth)
                {
                    continue;
                }
                // Foes are ranked by their projection on the aim, not by straight distance, so the
                // first one along the cable wins.
                float a = Vector2.Dot((Vector2)p.transform.position - origin, aim);
                if (a < bestAlong)
                {
                    bestAlong = a;
                    best = p;
                }
            }
            // At least 0.5 keeps the vine's end ahead of the origin. With no foe this stays huge,
            // but the caller uses it only when a target was found.
            along = Mathf.Max(0.5f, bestAlong);
            return best;
        }

        private void Lash(Player target, bool hamon)
        {
            // A blocking foe takes no damage or pull, yet the cooldown and the vine drawing from
            // `OnBlock` still go ahead.
            if (ScNet.Blocking(target))
            {
                ScLog.Once("hp_blocked", "A foe blocked Hermit Purple's vines for the first time.");
                return;
            }
            var toward = (Vector2)transform.position - (Vector2)target.transform.position;
            float reach = toward.magnitude;
            // If the two players overlap, there is no direction toward the owner, so straight up
            // is used.
            var along = reach > 0.01f ? toward / reach : Vector2.up;
            // Pull speed is capped by distance: with `HpPull` 30 and the foe 5 away, the cap is
            // 5*2.2+4 = 15, so 15 toward the owner plus `HpLift` upward.
            var velocity = along * Mathf.Min(Mathf.Max(0f, ScCfg.HpPull.Value), reach * 2.2f + 4f)
                         + Vector2.up * Mathf.Max(0f, ScCfg.HpLift.Value);
            // For example, `HpDamage` 20, scale 1 and a Hamon bonus of 0.5 give 20*1*1.5 = 30
            // damage.
            float damage = Mathf.Max(0f, ScCfg.HpDamage.Value) * ScNet.Scale(player) * (hamon ? 1f + Mathf.Max(0f, ScCfg.HpHamonBonus.Value) : 1f);
            ScNet.Damage(target, player, -along, damage);
            ScNet.Launch(target, velocity, 0.4f, true, false);
            ScLog.Once("hp_vine", $"Hermit Purple vines yanked a foe for the first time ({velocity.magnitude:0.0} u/s, Hamon {hamon}).");
        }

        // kind: -1 a foe, 1 a wall, 0 a miss.
        private void Send(int kind, int targetID, Vector2 end, float hold, bool hamon)
        {
            // The local call draws at once on the sender; `RPC_Others` sends it to every other
            // client, so each machine draws it once.
            ScVineFx.ScVineRpc(player.playerID, targetID, end.x, end.y, hold, kind, hamon);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(ScVineFx), nameof(ScVineFx.ScVineRpc),
                    player.playerID, targetID, end.x, end.y, hold, kind, hamon);
            }
        }
    }

    // The vines, drawn on every machine.
    public class ScVineFx : MonoBehaviour
    {
        // The vine shoots out, holds at its end, then pulls back.
        private const int Segments = 12;
        /// <summary>
        /// `Grow` and `Back` are seconds; the effect lives `Grow` + hold + `Back` seconds in total.
        /// </summary>
        private const float Grow = 0.10f;
        private const float Back = 0.12f;

        private Player owner;
        private Player target;
        private Vector2 anchor;
        private float age;
        private float hold;
        private bool hamon;
        private SpriteRenderer[] segs;
        private SpriteRenderer[] thorns;

        private static readonly List<ScVineFx> All = new List<ScVineFx>();

        [UnboundRPC]
        public static void ScVineRpc(int ownerID, int targetID, float x, float y, float hold, int kind, bool hamon)
        {
            var owner = Players.ById(ownerID);
            // An unknown owner ID draws nothing.
            if (owner == null) return;
            var go = new GameObject("SV_ScVine");
            var fx = go.AddComponent<ScVineFx>();
            fx.owner = owner;
            fx.target = targetID >= 0 ? Players.ById(targetID) : null;
            fx.anchor = new Vector2(x, y);
            // Clamped on arrival, so a remote value outside 0.05 to 2 s can't make the effect
            // vanish or linger.
            fx.hold = Mathf.Clamp(hold, 0.05f, 2f);
            fx.hamon = hamon;
            fx.segs = new SpriteRenderer[Segments];
            fx.thorns = new SpriteRenderer[Segments];
            for (int i = 0; i < Segments; i++)
            {
                // Sprites start clear; `Update` gives them position and colour on the first frame.
                fx.segs[i] = ScSprites.Make("VineSeg", Fx.BeamSprite, Color.clear, 16, go.transform);
                fx.thorns[i] = ScSprites.Make("VineThorn", Visuals.StarSprite, Color.clear, 17, go.transform);
            }
            All.Add(fx);
            var mouth = owner.transform.position;
            var out_ = fx.End() - (Vector2)mouth;
            // The spirit clip runs for the same time as the vine's whole life.
            StandSpirit.Play(owner, "vine", Grow + fx.hold + Back, out_, null);
            // Only a grapple (kind 1) throws sparks at the wall, aimed back toward the owner.
            if (kind == 1)
            {
                Fx.Sparks(fx.anchor, -out_, 120f, 6, 2f, 6f, ScColors.A(ScColors.Thorn, 0.85f), 0.25f, Grow);
            }
            Sfx.Play("sc_vine", 0.9f, UnityEngine.Random.Range(0.95f, 1.08f), 0f);
        }

        internal static void ClearAll()
        {
            // The loop runs on a copy and the list is cleared right away, because `Destroy` takes
            // effect later in the frame.
            foreach (var fx in All.ToArray())
            {
                if (fx != null) Destroy(fx.gameObject);
            }
            All.Clear();
        }

        private Vector2 End()
        {
            return target != null && target.gameObject.activeInHierarchy
                ? (Vector2)target.transform.position
                : anchor;
        }

        private void Update()
        {
            age += Time.deltaTime;
            // The vine ends when its time is up or its owner is gone or inactive.
            if (owner == null || age > Grow + hold + Back || !owner.gameObject.activeInHierarchy)
            {
                Destroy(gameObject);
                return;
            }
            // 0..1 growth, then hold, then retract
            float u = age < Grow ? age / Grow : age < Grow + hold ? 1f : 1f - (age - Grow - hold) / Back;
            var end = End();
            var from = (Vector2)owner.transform.position;
            var start = from;
            var dir = end - from;
            // The base sits 0.6 from the owner's centre toward the end, unless the end is within
            // 0.1 units.
            var baseDir = dir.sqrMagnitude > 0.01f ? dir.normalized * 0.6f : Vector2.zero;
            start = from + baseDir;
            dir = end - start;
            // If start and end coincide, normalizing yields zero and the vine has no sideways
            // wave.
            var perp = new Vector2(-dir.y, dir.x).normalized;
            var prev = start;
            // With Hamon, a phase from 0 to 1 repeats 2.2 times a second; -1 turns the shimmer
            // off.
            float hamon = this.hamon ? Mathf.Repeat(age * 2.2f, 1f) : -1f;
            for (int i = 0; i < Segments; i++)
            {
                // how far along the vine this segment reaches
                float sp = (i + 1) / (float)Segments * u;
                // the vine whips as it extends: a small sideways sine
                float wave = Mathf.Sin(sp * Mathf.PI * 3f + age * 18f) * 0.28f
                           * Mathf.Sin(Mathf.PI * Mathf.Clamp01(sp));
                // The second sine factor is zero at the base and at sp = 1, so the whip never
                // moves the anchored ends.
                var p = start + dir * sp + perp * wave;
                Fx.Stretch(segs[i], prev, p, 0.17f);
                // Shimmer is full where the segment matches the phase and fades to zero 1/6 away:
                // phase 0.5 and sp 0.6 give 0.4.
                float shimmer = hamon >= 0f ? Mathf.Clamp01(1f - Mathf.Abs(sp - hamon) * 6f) : 0f;
                // Odd segments are blended 45% toward a darker purple, which gives the vine
                // stripes.
                var col = Color.Lerp(ScColors.Thorn, new Color(0.38f, 0.14f, 0.46f), (i % 2) * 0.45f);
                segs[i].color = ScColors.A(Color.Lerp(col, ScColors.Gold, shimmer * 0.8f), 0.95f);
                // thorns: small stars set at fixed angles along the vine
                var th = thorns[i];
                th.transform.position = new Vector3(p.x, p.y, 0f);
                // Each thorn turns 37° more than the one before it.
                th.transform.rotation = Quaternion.Euler(0f, 0f, (i * 37f));
                th.transform.localScale = new Vector3(0.30f, 0.30f, 1f);
                th.color = ScColors.A(new Color(0.86f, 0.70f, 0.92f), 0.85f);
                prev = p;
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }
    }
}
