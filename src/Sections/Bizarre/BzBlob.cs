/*
 * Runs a blob that chases and eats enemy bullets and bites enemies in contact, one blob per owner
 * from Spawn. The owner's client steers the blob, bites and grows it, and sends its position and
 * radius every 0.08 s by RPC. Other clients get those reports through Remote, ease towards them,
 * and remove the blob after 1.2 s without a report. Every client eats bullets and draws the blob
 * locally. The static Live list holds each blob from Spawn until OnDestroy removes it, and Of,
 * EndFor and ClearAll search that list by owner.
 */
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnityEngine;
using Bullets = StandverseCards.Core.Bullets;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>
    /// Notorious B.I.G.: a blob that rolls towards the fastest enemy or enemy bullet in range.
    /// Enemy bullets it touches are eaten and make it grow; enemies it touches get bitten.
    /// </summary>
    public class BzBlob : MonoBehaviour
    {
        /// <summary>
        /// Registry of blobs; entries leave only through OnDestroy, so an object passed to Destroy
        /// stays listed until Unity actually destroys it.
        /// </summary>
        private static readonly List<BzBlob> Live = new List<BzBlob>();

        private Player owner;
        private bool isOwner;
        private Vector2 pos;
        private Vector2 remotePos;
        private float until;
        private float radius;
        private float speed;
        private float sendTimer;
        private float clock;
        private float lastRemote;
        /// <summary>
        /// Maps an enemy playerID to the Time.time at which that enemy can next be bitten; a
        /// missing key reads as 0, so the first contact bites at once.
        /// </summary>
        private readonly Dictionary<int, float> biteReady = new Dictionary<int, float>();
        private SpriteRenderer body;
        private SpriteRenderer glow;

        /// <summary>
        /// Linear search that returns the first listed blob whose owner has this playerID, or null
        /// when none matches.
        /// </summary>
        internal static BzBlob Of(int ownerID)
        {
            foreach (var live in Live)
            {
                if (live != null && live.owner != null && live.owner.playerID == ownerID)
                {
                    return live;
                }
            }

            return null;
        }

        internal static void Spawn(Player p, Vector2 at, float seconds)
        {
            // Destroys any earlier blob of the same owner before making the new one, so a fresh
            // Spawn replaces rather than stacks.
            EndFor(p.playerID);

            var go = new GameObject("SV_BzBlob");
            var c = go.AddComponent<BzBlob>();
            c.owner = p;
            c.isOwner = Players.IsLocal(p.data);
            c.pos = c.remotePos = at;
            c.until = Time.time + seconds;
            // Config values are clamped here only: radius to 0.3..3 and speed to 2..40; later
            // growth in Eat changes both past this point.
            c.radius = Mathf.Clamp(BzCfg.NbRadius.Value, 0.3f, 3f);
            c.speed = Mathf.Clamp(BzCfg.NbSpeed.Value, 2f, 40f);
            // Starts the 1.2 s remote timeout from spawn time, so a non-owner blob is not removed
            // before the first report arrives.
            c.lastRemote = Time.time;
            c.glow = BzSprites.Make("BlobGlow", Visuals.GlowSprite, BzColors.A(BzColors.Flesh, 0.45f), 15, go.transform);
            c.body = BzSprites.Make("BlobBody", BzSprites.Blob, Color.white, 17, go.transform);
            Live.Add(c);
            c.Draw();
        }

        internal static void EndFor(int ownerID)
        {
            // Loops over a snapshot, so removals from Live cannot disturb the iteration.
            foreach (var live in Live.ToArray())
            {
                if (live != null && live.owner != null && live.owner.playerID == ownerID)
                {
                    Destroy(live.gameObject);
                }
            }
        }

        internal static void ClearAll()
        {
            foreach (var live in Live.ToArray())
            {
                if (live != null)
                {
                    Destroy(live.gameObject);
                }
            }

            // Empties the list now rather than waiting for each OnDestroy, so Of and EndFor stop
            // finding these blobs at once.
            Live.Clear();
        }

        /// <summary>Blob position reported by its owner.</summary>
        internal void Remote(Vector2 at, float r)
        {
            remotePos = at;
            // Non-owners take the radius from the owner, because only the owner's Eat grows it.
            radius = r;
            // Refreshes the timestamp that Update compares against the 1.2 s silence limit.
            lastRemote = Time.time;
        }

        private void Update()
        {
            var dt = Time.deltaTime;
            clock += dt;

            // The blob ends when the owner is gone, dead or inactive, when its lifetime runs out,
            // or, on a non-owner client, when no report came for over 1.2 s. Each case flashes and
            // destroys it.
            if (owner == null || owner.data == null || owner.data.dead || !owner.gameObject.activeInHierarchy
                || Time.time >= until || (!isOwner && Time.time - lastRemote > 1.2f))
            {
                Fx.Flash(pos, radius * 3f, BzColors.A(BzColors.Flesh, 0.6f), 0.2f);
                Destroy(gameObject);
                return;
            }

            // Only the owner simulates; other clients move a fraction dt*14 of the remaining gap
            // towards the reported spot each frame (about 23% at 60 fps), and a frame of 1/14 s or
            // longer snaps there.
            if (isOwner)
            {
                Simulate(dt);
            }
            else
            {
                // Everyone else follows the owner's blob.
                pos = Vector2.Lerp(pos, remotePos, Mathf.Clamp01(dt * 14f));
            }

            // Eating runs on every client so bullets disappear everywhere, but only the owner's
            // copy grows.
            Eat();
            Draw();
        }

        private void Simulate(float dt)
        {
            if (TimeStop.IsFrozen(owner))
            {
                // A frozen blob stays put but keeps reporting, so other clients do not time it out.
                sendTimer -= dt;
                // A frozen blob skips seeking and biting but still sends position on the same 0.08
                // s timer.
                if (sendTimer <= 0f && Players.Networked)
                {
                    sendTimer = 0.08f;
                    NetworkingManager.RPC_Others(typeof(BzNotoriousBig), nameof(BzNotoriousBig.BzNbPosRpc), new object[] { owner.playerID, pos.x, pos.y, radius });
                }

                return;
            }

            // The seek range is clamped to 2..40 and compared against squared distances, so no
            // square root is taken per candidate.
            var range = Mathf.Clamp(BzCfg.NbSeek.Value, 2f, 40f);
            // With nothing in range the target stays the owner's position, so the blob drifts back
            // to its owner.
            var target = (Vector2)owner.transform.position;
            // Starting below zero lets any candidate win, even a bullet with zero velocity.
            var bestScore = -1f;

            foreach (var shot in Bullets.AllNoCopy())
            {
                if (shot.Go == null || shot.Move == null || !Bullets.IsEnemyOf(shot, owner))
                {
                    continue;
                }

                var at = (Vector2)shot.Go.transform.position;
                var gap = (at - pos).sqrMagnitude;
                if (gap > range * range)
                {
                    continue;
                }

                // Bullets score their squared speed and enemies score squared speed plus 1, so a
                // still enemy (1) beats a still bullet (0). A bullet moving at 2 (score 4) beats
                // an enemy moving at 1 (score 2). Ties keep the earlier candidate, and bullets are
                // checked first.
                var weight = shot.Move.velocity.sqrMagnitude;
                if (weight > bestScore)
                {
                    bestScore = weight;
                    target = at;
                }
            }

            foreach (var foe in BzAim.Enemies(owner))
            {
                var at = (Vector2)foe.transform.position;
                var gap = (at - pos).sqrMagnitude;
                if (gap > range * range)
                {
                    continue;
                }

                var weight = BzNet.VelocityOf(foe).sqrMagnitude + 1f;
                if (weight > bestScore)
                {
                    bestScore = weight;
                    target = at;
                }
            }

            var toIt = target - pos;
            var step = speed * dt;
            // Snaps onto the target when it is within one step, so the blob does not overshoot and
            // jitter. Example: speed 10 at dt 0.02 gives a step of 0.2.
            pos = toIt.magnitude <= step ? target : pos + toIt.normalized * step;
            pos = MapBounds.Clamp(pos, 1f);

            // The bite interval is clamped to 0.1..2 s per enemy.
            var biteEvery = Mathf.Clamp(BzCfg.NbBiteEvery.Value, 0.1f, 2f);
            foreach (var foe in BzAim.Enemies(owner))
            {
                // Contact means the centres are no further apart than the blob radius plus the
                // enemy's radius.
                if (Vector2.Distance(foe.transform.position, pos) > radius + Players.Radius(foe))
                {
                    continue;
                }

                var ready = 0f;
                biteReady.TryGetValue(foe.playerID, out ready);
                if (Time.time < ready)
                {
                    continue;
                }

                if (BzNet.Blocking(foe))
                {
                    continue; // A shield turns the bite away untouched and leaves the bite ready.
                }

                // The cooldown is set only when a bite lands, so a blocked bite can hit on the
                // next frame the shield drops.
                biteReady[foe.playerID] = Time.time + biteEvery;
                var away = (Vector2)foe.transform.position - pos;
                // Damage is the config bite, floored at 0, times the owner's scale, pushed along
                // the line from the blob to the enemy.
                BzNet.Damage(foe, owner, away, Mathf.Max(0f, BzCfg.NbBite.Value) * BzNet.Scale(owner));
                BzNet.Launch(foe, away.normalized * 3f, 0.1f, false);
                // Runs the bite handler locally and sends it to the others, so every client shows
                // the same bite.
                BzNotoriousBig.BzNbBiteRpc(foe.playerID);
                if (Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(BzNotoriousBig), nameof(BzNotoriousBig.BzNbBiteRpc), new object[] { foe.playerID });
                }

                BzLog.Once("nb_bite", "Notorious B.I.G bit a foe for the first time.");
            }

            // Position reports are sent at most every 0.08 s and not at all when offline.
            sendTimer -= dt;
            if (sendTimer > 0f || !Players.Networked)
            {
                return;
            }

            sendTimer = 0.08f;
            NetworkingManager.RPC_Others(typeof(BzNotoriousBig), nameof(BzNotoriousBig.BzNbPosRpc), new object[] { owner.playerID, pos.x, pos.y, radius });
        }

        /// <summary>Bullets in its mouth die, and it grows and goes faster the more it eats.</summary>
        private void Eat()
        {
            var fed = 0;
            foreach (var shot in Bullets.All())
            {
                // Bullets count as eaten within the radius plus 0.25.
                if (shot.Go == null || !Bullets.IsEnemyOf(shot, owner)
                    || Vector2.Distance(shot.Go.transform.position, pos) > radius + 0.25f)
                {
                    continue;
                }

                Bullets.Erase(shot, BzColors.Flesh);
                fed++;
            }

            if (fed == 0)
            {
                return;
            }

            // The eating sound plays on every client, before the non-owner return below.
            Sfx.Play("bz_blob", 0.5f, Random.Range(1.1f, 1.3f));
            if (!isOwner)
            {
                return;
            }

            // Growth adds the per-meal amount for each bullet eaten, capped by the max radius
            // clamped to 0.5..5. Example: radius 1, growth 0.1 and 3 bullets give 1.3, cut to 1.2
            // if the cap is 1.2.
            radius = Mathf.Min(Mathf.Clamp(BzCfg.NbMaxRadius.Value, 0.5f, 5f), radius + Mathf.Max(0f, BzCfg.NbGrowPerMeal.Value) * fed);
            // Speed has no cap here; the 2..40 clamp applies only at spawn.
            speed += Mathf.Max(0f, BzCfg.NbSpeedPerMeal.Value) * fed;
            BzLog.Once("nb_eat", "Notorious B.I.G ate an enemy bullet for the first time.");
        }

        private void Draw()
        {
            transform.position = new Vector3(pos.x, pos.y, 0f);
            // wob swings between 0.92 and 1.08; the body's width is multiplied by it and its
            // height divided, giving a squash and stretch.
            var wob = 1f + 0.08f * Mathf.Sin(clock * 11f);

            if (body != null)
            {
                body.transform.localScale = new Vector3(radius * 2.3f * wob, radius * 2.3f / wob, 1f);
                body.transform.localRotation = Quaternion.Euler(0f, 0f, 8f * Mathf.Sin(clock * 4f));
            }

            if (glow != null)
            {
                var g = radius * 3.6f;
                glow.transform.localScale = new Vector3(g, g, 1f);
            }

            // Spawns a spark on roughly 30% of frames.
            if (Random.value < 0.3f)
            {
                Fx.Spark(pos + Random.insideUnitCircle * radius, Random.insideUnitCircle * 2f + Vector2.down, 0.14f, BzColors.A(BzColors.Flesh, 0.85f), 0.3f);
            }
        }

        private void OnDestroy()
        {
            // Keeps Live in step however the blob was destroyed.
            Live.Remove(this);
        }
    }
}
