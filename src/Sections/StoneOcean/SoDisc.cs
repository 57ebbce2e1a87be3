/*
 * Throws disc projectiles that fly out, turn back and return to their thrower. A throw runs the
 * spawn RPC locally and, in a networked game, sends the same arguments to the other clients, so
 * every machine builds its own copy from the same origin, direction, target and kind. Each copy
 * moves itself every frame. Only the copy on the owner's machine tests enemies, applies damage and
 * broadcasts the cut effect. A static list of live discs lets `ClearOwner` destroy all of one
 * owner's discs at once.
 */
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.StoneOcean
{
    /// <summary>
    /// Discs. The Stand disc is a flat-trajectory boomerang that turns back on the first wall touch;
    /// the Memory disc passes through walls and homes toward a chosen enemy while outbound.
    /// </summary>
    internal static class SoDiscs
    {
        /// <summary>
        /// Counter on the thrower's machine that hands out one id per throw; the id travels with
        /// the spawn RPC.
        /// </summary>
        private static int nextId = 1;

        internal static void Throw(Player owner, Vector2 origin, Vector2 dir, Player target, bool memory)
        {
            int id = nextId++;
            // -1 is sent when there is no target, because the RPC carries only plain values.
            int targetID = target != null ? target.playerID : -1;
            // The local call comes first so the thrower sees the disc at once; `RPC_Others` then
            // reaches only the remaining clients, so no machine spawns it twice.
            SoDiscThrowRpc(owner.playerID, id, origin.x, origin.y, dir.x, dir.y, targetID, memory);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SoDiscs), nameof(SoDiscThrowRpc), new object[]
                {
                    owner.playerID, id, origin.x, origin.y, dir.x, dir.y, targetID, memory
                });
        }

        [UnboundRPC]
        public static void SoDiscThrowRpc(int ownerID, int id, float ox, float oy, float dx, float dy, int targetID, bool memory)
        {
            var owner = Players.ById(ownerID);
            // An unknown owner id spawns nothing on this machine.
            if (owner == null) return;
            Vector2 dir = new Vector2(dx, dy);
            // A direction of length 0.01 or less is replaced by `Vector2.right`, so the disc is
            // never given a zero direction.
            SoDiscProjectile.Spawn(owner, id, new Vector2(ox, oy), dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right,
                Players.ById(targetID), memory);
            if (memory)
            {
                var sp = StandSpirit.Of(owner);
                if (sp != null) sp.Flash(0.7f);
            }
            // The Memory disc plays at a fixed pitch of 0.9, and the Stand disc at a random pitch
            // from 1.0 to 1.15.
            Sfx.Play("so_disc", 0.75f, memory ? 0.9f : UnityEngine.Random.Range(1.0f, 1.15f));
        }

        /// <summary>
        /// Cosmetic only; the owner's hit loop calls it locally and sends it to the others.
        /// </summary>
        [UnboundRPC]
        public static void SoDiscCutRpc(float x, float y, bool memory)
        {
            Vector2 at = new Vector2(x, y);
            Fx.Flash(at, 1.6f, SoColors.A(memory ? SoColors.Snake : SoColors.Disc, 0.85f), 0.14f);
            Fx.Sparks(at, Vector2.up, 360f, 8, 4f, 10f, memory ? SoColors.Snake : new Color(0.85f, 0.95f, 1f, 1f), 0.22f, 0.1f);
            Sfx.Play("so_cut", 0.7f, UnityEngine.Random.Range(0.95f, 1.1f));
        }
    }

    /// <summary>Flat-trajectory disc. Owner sim hits; everyone sees the flight.</summary>
    public class SoDiscProjectile : MonoBehaviour
    {
        /// <summary>
        /// Lifetime cap in seconds: a disc that never gets back to its owner is destroyed after 3.5
        /// s.
        /// </summary>
        private const float MaxLife = 3.5f;
        /// <summary>
        /// Live discs for `ClearOwner`; `OnDestroy` removes each entry.
        /// </summary>
        private static readonly List<SoDiscProjectile> All = new List<SoDiscProjectile>();

        private Player owner;
        private Player target;
        private int ownerID;
        private int id;
        private bool memory;
        private bool isOwner;
        /// <summary>
        /// False while outbound, true while returning; only `TurnBack` sets it.
        /// </summary>
        private bool back;
        private Vector2 pos;
        private Vector2 dir;
        private float speed;
        private float range;
        private float travelled;
        private float age;
        /// <summary>
        /// `Cine.Now` time at which the next trail spark may be drawn.
        /// </summary>
        private float sparkAt;
        /// <summary>
        /// Player ids already hit on the current leg; clearing this on the turn lets one enemy be
        /// hit once going out and once coming back.
        /// </summary>
        private readonly HashSet<int> hitThisLeg = new HashSet<int>();
        private SpriteRenderer disc;
        private SpriteRenderer glow;

        internal static void Spawn(Player owner, int id, Vector2 at, Vector2 dir, Player target, bool memory)
        {
            var go = new GameObject(memory ? "SV_SoMemoryDisc" : "SV_SoStandDisc");
            var p = go.AddComponent<SoDiscProjectile>();
            p.owner = owner; p.ownerID = owner.playerID; p.id = id;
            p.pos = at; p.dir = dir; p.target = target; p.memory = memory;
            // Only the copy on the owner's own machine simulates hits.
            p.isOwner = Players.IsLocal(owner.data);
            p.speed = Mathf.Max(5f, memory ? SoCfg.MdSpeed.Value : SoCfg.SdSpeed.Value);
            // The Memory disc's range is floored at 3 and then scaled by 1.2, so a setting of 5
            // gives 6. The Stand disc's range is floored at 2.
            p.range = memory ? Mathf.Max(3f, SoCfg.MdRange.Value) * 1.2f : Mathf.Max(2f, SoCfg.SdRange.Value);

            p.glow = Fx.MakeSprite("SV_SoDiscGlow", Visuals.GlowSprite, SoColors.A(memory ? SoColors.Snake : SoColors.Disc, 0.6f), 15, go.transform);
            p.glow.transform.localScale = new Vector3(1.6f, 1.6f, 1f);
            p.disc = Fx.MakeSprite("SV_SoDiscBody", SoFx.Tex("so_disc", Visuals.DotSprite), Color.white, 16, go.transform);
            p.disc.transform.localScale = new Vector3(0.95f, 0.95f, 1f);
            go.transform.position = at;
            All.Add(p);
            SoFx.Track(go);
        }

        internal static void ClearOwner(int ownerID)
        {
            // Loops over a snapshot of the list and skips null entries.
            foreach (var p in All.ToArray()) if (p != null && p.ownerID == ownerID) Destroy(p.gameObject);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            // `age` grows before the freeze check below, so the lifetime still runs out while time
            // is stopped.
            if (owner == null || age > MaxLife || !owner.gameObject.activeInHierarchy)
            { Destroy(gameObject); return; }
            if (TimeStop.IsFrozen(owner)) return;
            Vector2 ownerPos = owner.transform.position;

            if (!back)
            {
                // Memory homes toward its chosen target while outbound.
                if (memory && target != null && target.gameObject.activeInHierarchy && target.data != null && !target.data.dead)
                {
                    Vector2 want = (Vector2)target.transform.position - pos;
                    Vector2 wantDir = want.normalized;
                    // Turns at up to 9 rad/s toward the target (about 8.6° per frame at 60 fps). A
                    // max-magnitude delta of 0 keeps the direction at unit length.
                    dir = Vector3.RotateTowards(dir, wantDir, 9f * dt, 0f);
                }

                Vector2 step = dir * speed * dt;
                // Stand disc turns back on the first wall touch.
                if (!memory && Technique.CastTerrainHit(pos, dir, step.magnitude + 0.05f, out var wall, out _))
                {
                    // The disc sits 0.1 back from the hit point, outside the wall. The cast
                    // reaches 0.05 past this frame's step.
                    pos = wall - dir * 0.1f;
                    Fx.Sparks(pos, -dir, 100f, 5, 3f, 8f, SoColors.Disc, 0.2f, 0.1f);
                    TurnBack();
                }
                else
                {
                    // Only the Stand disc casts against terrain, so the Memory disc flies through
                    // walls.
                    pos += step;
                    travelled += step.magnitude;
                    // The turn happens once the summed step lengths reach `range`, not on distance
                    // from the origin.
                    if (travelled >= range) TurnBack();
                }
            }
            else
            {
                Vector2 toOwner = ownerPos - pos;
                // Within 0.9 units the owner catches the disc, which ends its flight.
                if (toOwner.magnitude < 0.9f)
                {
                    Fx.Flash(ownerPos, 1.2f, SoColors.A(memory ? SoColors.Snake : SoColors.Disc, 0.6f), 0.12f);
                    Destroy(gameObject);
                    return;
                }
                // On the way back the disc heads straight at the owner's current position at 1.2×
                // speed and ignores walls.
                dir = toOwner.normalized;
                pos += dir * speed * 1.2f * dt;
            }

            if (isOwner) OwnerHits();
            Draw();
        }

        private void TurnBack()
        {
            // Guard so that a second call cannot clear the hit set in the middle of a leg.
            if (back) return;
            back = true;
            hitThisLeg.Clear();
        }

        private void OwnerHits()
        {
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return;
            foreach (var candidate in pm.players)
            {
                if (!SoNet.IsEnemy(owner, candidate) || hitThisLeg.Contains(candidate.playerID)) continue;
                // Hit test: the distance is at most the player radius plus 0.45.
                if (Vector2.Distance(candidate.transform.position, pos) > Players.Radius(candidate) + 0.45f) continue;
                // The hit is recorded before the block check, so a blocked touch still uses up
                // that enemy's hit for this leg.
                hitThisLeg.Add(candidate.playerID);
                bool blocked = SoNet.Blocking(candidate);
                // Example: a damage setting of 20 with an owner scale of 1.5 gives 30. Negative
                // settings become 0.
                float damage = Mathf.Max(0f, memory ? SoCfg.MdDamage.Value : SoCfg.SdDamage.Value) * SoNet.Scale(owner);
                if (!blocked) SoNet.Damage(owner, candidate, dir, damage);
                // The cut effect plays even when the hit is blocked.
                SoDiscs.SoDiscCutRpc(pos.x, pos.y, memory);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(SoDiscs), nameof(SoDiscs.SoDiscCutRpc), new object[] { pos.x, pos.y, memory });
                // A rip happens only on an unblocked outbound hit. The disc then returns, but the
                // loop goes on, so other enemies overlapping in the same frame can still be cut
                // without a rip.
                if (memory && !blocked && !back)
                {
                    // Rip a memory: silence the victim and heal the owner.
                    SoDiscRip.Rip(owner, candidate, SoCfg.MdSilence.Value, SoCfg.MdHeal.Value);
                    SoLog.Once("memory_rip", $"Memory Disc ripped a memory out of player {candidate.playerID}.");
                    TurnBack();
                }
                SoLog.Once(memory ? "memory_cut" : "disc_cut", $"{(memory ? "Memory" : "Stand")} Disc cut player {candidate.playerID} ({damage:0}, blocked {blocked}).");
            }
        }

        private void Draw()
        {
            transform.position = pos;
            // Spins the body at -1100 degrees per second of age.
            if (disc != null) disc.transform.localRotation = Quaternion.Euler(0f, 0f, -age * 1100f);
            // The glow pulses between 1.3 and 1.7 scale.
            if (glow != null) glow.transform.localScale = Vector3.one * (1.5f + 0.2f * Mathf.Sin(age * 30f));
            // Trail sparks are throttled to one per 0.03 s of `Cine.Now`.
            if (Cine.Now < sparkAt) return;
            sparkAt = Cine.Now + 0.03f;
            Color trail = memory ? SoColors.Snake : new Color(0.75f, 0.9f, 1f, 1f);
            Fx.Spark(pos - dir * 0.3f, -dir * 3f + UnityEngine.Random.insideUnitCircle * 2f, 0.12f, SoColors.A(trail, 0.9f), 0.25f, 15);
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }
    }
}
