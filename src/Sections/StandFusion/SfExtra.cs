/*
 * Holds the Toy Apache Strike technique and two networked objects: the flyover it shows and the
 * poison cloud Wisteria Haze spawns. The Apache effect counts trigger pulls and, on every N-th
 * pull, launches a row of bomblets along the aim and calls SfApacheFx.Send. SfApacheFx.Send and
 * SfCloud.Spawn both run their RPC method locally and then, in a networked game, on the other
 * clients, so each screen builds its own copy. Each class keeps a static list of live objects for
 * ClearAll, and only the owner's copy of a cloud deals damage.
 */
using System;
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using UnityEngine.UI;

namespace StandverseCards.Sections.StandFusion
{
    // ───────────────────────── Toy Apache Strike
    // Every N-th shot calls a flyover: small bombs rain along the aim line.
    public class SfApacheEffect : SfTechnique
    {
        /// <summary>
        /// Trigger pulls since the last strike; reset after each strike and on point reset.
        /// </summary>
        private int pulls;

        internal override void OnTriggerPull()
        {
            if (!CanAct || StandRules.Evolved(player, "Toy Apache Strike")) return;
            // With TaShotsPerStrike 4, the first three pulls return here and the fourth strikes.
            // Values below 1 count as 1.
            if (++pulls < Mathf.Max(1, SfCfg.TaShotsPerStrike.Value)) return;
            pulls = 0;
            var from = (Vector2)player.transform.position;
            var aim = AimOwner();
            // The horizontal sign of the aim sets the bombs' sideways drift and the aircraft's
            // heading. Near-vertical aims default to the right.
            float side = Mathf.Abs(aim.x) > 0.05f ? Mathf.Sign(aim.x) : 1f;
            int bombs = Mathf.Clamp(SfCfg.TaBomblets.Value, 1, 10);
            float spacing = Mathf.Clamp(SfCfg.TaSpacing.Value, 0.8f, 8f);
            float dmg = Mathf.Max(0f, SfCfg.TaBombDamage.Value) * Scale;
            // Bomb drop heights are capped at ceil.
            float ceil = MapBounds.Top - 0.6f; // bombs start no higher than the map's top
            for (int i = 0; i < bombs; i++)
            {
                // Drop along the aim line, from high above it.
                var x = from + aim * (2.5f + spacing * i);
                // With spacing 2, bomb points lie 2.5, 4.5 and 6.5 times the aim vector from the
                // player, and each starts 6.5, 7.2 and 7.9 above its point unless the ceiling caps
                // it.
                float y = Mathf.Min(x.y + 6.5f + i * 0.7f, ceil);
                SfProjectile.Launch(player, 2, new Vector2(x.x, y), new Vector2(side * 3f, -3f), dmg);
            }
            // The aircraft starts 5 units on the side opposite its heading, so it crosses above
            // the strike.
            SfApacheFx.Send(new Vector2(from.x - side * 5f, Mathf.Min(from.y + 7.5f, ceil)), side);
            SfLog.Once("ta_strike", string.Format(
                "Toy Apache Strike: first bombing run ({0} bomblets).", bombs));
        }

        internal override void ResetForPoint() { base.ResetForPoint(); pulls = 0; }
    }

    // The toy Apache: a silhouette that flies across above the strike.
    public class SfApacheFx : MonoBehaviour
    {
        private static readonly List<SfApacheFx> All = new List<SfApacheFx>();
        private SpriteRenderer body, rotor;
        private float dir, age;

        /// <summary>
        /// Plays the flyover on this client first, then asks every other client to play it too.
        /// </summary>
        internal static void Send(Vector2 from, float dir)
        {
            SfApacheRpc(from.x, from.y, dir);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SfApacheFx), nameof(SfApacheRpc),
                new object[] { from.x, from.y, dir });
        }

        internal static void ClearAll()
        {
            // Destroys every flyover on this client and empties the list.
            foreach (var f in All.ToArray()) if (f != null) UnityEngine.Object.Destroy(f.gameObject);
            All.Clear();
        }

        [UnboundRPC]
        public static void SfApacheRpc(float x, float y, float dir)
        {
            var go = new GameObject("SV_SfApache");
            go.transform.position = new Vector3(x, y, 0f);
            var f = go.AddComponent<SfApacheFx>();
            // Any non-negative dir flies right; for leftward flights the body is mirrored through
            // its x scale.
            f.dir = dir >= 0f ? 1f : -1f;
            // Uses the sf_heli sprite when it loads, otherwise the generic glow sprite.
            f.body = Fx.MakeSprite("SV_SfApacheBody", Fx.Sprite("sf_heli", 0.5f, 0.5f) ?? Visuals.GlowSprite,
                Color.white, 18, go.transform);
            f.body.transform.localScale = new Vector3(1.8f * f.dir, 1.8f, 1f);
            f.rotor = Fx.MakeSprite("SV_SfApacheRotor", Fx.BeamSprite,
                SfColors.A(Color.white, 0.6f), 19, go.transform);
            All.Add(f);
            Sfx.Play("sf_rotor", 0.6f, 1f, 0f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Each flyover lasts 1.6 seconds and removes itself from All before destroying its
            // object.
            if (age > 1.6f) { All.Remove(this); Destroy(gameObject); return; }
            // Sweeps sideways, bobbing; the rotor streak pulses.
            transform.position += new Vector3(dir * 16f * Time.deltaTime, Mathf.Sin(age * 6f) * 0.4f * Time.deltaTime, 0f);
            // The aircraft moves 16 units a second sideways, about 25.6 over its life, and the
            // rotor length swings between 0.2 and 1.8.
            float rotorLen = 1.6f * Mathf.Abs(Mathf.Sin(age * 40f)) + 0.2f;
            rotor.transform.position = transform.position + new Vector3(-rotorLen * 0.5f, 0.55f, 0f);
            rotor.transform.localScale = new Vector3(rotorLen, 0.08f, 1f);
            // Fades in fast and out near the end.
            float a = Mathf.Clamp01(Mathf.Min(age / 0.2f, (1.6f - age) / 0.3f));
            // Alpha rises over the first 0.2 s and falls over the last 0.3 s: age 0.1 and age 1.45
            // both give 0.5, and mid-flight gives 1.
            body.color = new Color(1f, 1f, 1f, a);
            rotor.color = SfColors.A(Color.white, 0.6f * a);
        }
    }

    // ────────────────────────── Wisteria Capsule cloud
    // Placement is broadcast so every screen sees the same cloud; only the
    // owner's client deals its damage.
    public class SfCloud : MonoBehaviour
    {
        private static readonly List<SfCloud> All = new List<SfCloud>();
        private Player owner;
        private bool isOwner;
        private Vector2 at;
        /// <summary>
        /// until is an absolute Time.time deadline; nextTick gates damage ticks and nextPuff gates
        /// haze particles.
        /// </summary>
        private float radius, until, dps, slow, nextTick, nextPuff, age;

        /// <summary>
        /// A null owner spawns nothing; otherwise every client builds the cloud from the same
        /// parameters.
        /// </summary>
        internal static void Spawn(Player owner, Vector2 at, float radius, float seconds, float dps, float slow)
        {
            if (owner == null) return;
            SfCloudRpc(owner.playerID, at.x, at.y, radius, seconds, dps, slow);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SfCloud), nameof(SfCloudRpc),
                new object[] { owner.playerID, at.x, at.y, radius, seconds, dps, slow });
        }

        internal static void ClearAll()
        {
            foreach (var c in All.ToArray()) if (c != null) UnityEngine.Object.Destroy(c.gameObject);
            All.Clear();
        }

        [UnboundRPC]
        public static void SfCloudRpc(int ownerID, float x, float y, float radius, float seconds, float dps, float slow)
        {
            // A client that cannot find the owner, or whose owner has no data, skips this cloud.
            var o = Players.ById(ownerID);
            if (o == null || o.data == null) return;
            var go = new GameObject("SV_SfCloud");
            var c = go.AddComponent<SfCloud>();
            c.owner = o;
            // isOwner is decided on each client, so only the copy on the owner's local client
            // deals damage.
            c.isOwner = Players.IsLocal(o.data);
            c.at = new Vector2(x, y);
            // Values are clamped again here because they arrive over the network. The first damage
            // tick comes 0.1 s after spawning.
            c.radius = Mathf.Clamp(radius, 0.5f, 8f);
            c.until = Time.time + Mathf.Clamp(seconds, 0.3f, 5f);
            c.dps = Mathf.Max(0f, dps);
            c.slow = Mathf.Clamp(slow, 0f, 0.9f);
            c.nextTick = Time.time + 0.1f;
            go.transform.position = c.at;
            All.Add(c);
            Fx.Flash(c.at, c.radius * 1.6f, SfColors.A(SfColors.Wisteria, 0.75f), 0.25f);
            Sfx.Play("sf_haze", 0.7f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (Time.time >= until) { All.Remove(this); Destroy(gameObject); return; }

            // The haze itself, sparse and purple — every client.
            if (Time.time >= nextPuff)
            {
                nextPuff = Time.time + 0.06f;
                var p = at + UnityEngine.Random.insideUnitCircle * radius * 0.85f;
                Fx.Drift(Visuals.GlowSprite, p, UnityEngine.Random.insideUnitCircle * 0.6f + Vector2.up * 0.3f,
                    radius * 0.55f, SfColors.A(UnityEngine.Random.value < 0.6f ? SfColors.Wisteria : SfColors.Pink, 0.35f),
                    0.7f, 30f, 13);
                if (UnityEngine.Random.value < 0.35f)
                    Fx.Drift(Fx.Sprite("sf_petal", 0.5f, 0.5f) ?? Visuals.DotSprite,
                        at + UnityEngine.Random.insideUnitCircle * radius,
                        new Vector2(UnityEngine.Random.Range(-0.8f, 0.8f), -1.2f), 0.28f,
                        SfColors.A(SfColors.Wisteria, 0.95f), 0.9f, 200f, 16);
            }

            // Non-owner copies stop here after drawing the haze. Ticks are also skipped while
            // TimeStop reports the owner frozen, and they resume afterwards.
            if (!isOwner || Time.time < nextTick || TimeStop.IsFrozen(owner)) return;
            // Ticks every 0.25 s for a quarter of dps, so dps 40 deals 10 per tick, or 40 per
            // second, to each foe in range.
            nextTick = Time.time + 0.25f;
            // Poison ticks hurt foes in range.
            foreach (var foe in SfAim.InRadius(owner, at, radius))
            {
                SfNet.TrueDamage(owner, foe, Vector2.up, dps * 0.25f);
                // The slow is applied again on every tick while the foe stays inside.
                if (slow > 0f) SfNet.Slow(foe, slow);
                SfLog.Once("cloud_tick", string.Format(
                    "Wisteria Haze: the cloud poisoned an enemy for the first time ({0:0}/s).", dps));
            }
        }
    }
}
