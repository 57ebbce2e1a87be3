/*
 * Runs a roaming blob that belongs to one player. Spawn replaces any blob that player already has,
 * builds its glow and body sprites, and adds it to a shared static list that the lookup and
 * clean-up methods walk. Each frame the blob first checks whether it should end. It then hides the
 * owner's stand figure once, 0.45 seconds after spawning. The owning client steers it and makes it
 * bite; other clients ease it toward the last position they received. Every client erases enemy
 * bullets that touch it, but only the owner grows its radius and speed from them.
 */
namespace StandverseCards.Sections.GoldenWindFoes {
    using System.Collections.Generic;
    using UnityEngine;
    using UnboundLib;
    using Core;
    using Util;

    // ---- Notorious B.I.G -------------------------------------------------------

    /// <summary>
    /// A tar-black mass that chases enemy bullets and nearby foes, eats the bullets and bites the foes.
    /// Grows with what it eats.
    /// </summary>
    public class GfBlob : MonoBehaviour {
        /// <summary>
        /// Returns the shared list itself, not a copy, so changes made through it are seen by every
        /// method here.
        /// </summary>
        internal static List<GfBlob> LiveBlobs() { return Live; }
        /// <summary>
        /// Switches the body to the biting sprite for 0.16 seconds, but only if the point lies
        /// within radius plus 2 of the centre; with radius 1, a point 3.5 away is ignored.
        /// </summary>
        internal void Chomp(Vector2 at) {
            if (Vector2.Distance(at, pos) > radius + 2f) { return; }
            chompUntil = Cutscene.Cine.Now + 0.16f;
        }

        /// <summary>
        /// Linear search by owner player ID. Returns the first match, or null when that player has
        /// no live blob.
        /// </summary>
        internal static GfBlob Of(int ownerID) {
            foreach (var b in Live) {
                if (b != null && b.owner != null && b.owner.playerID == ownerID) { return b; }
            }
            return null;
        }

        internal static void Spawn(Player p, Vector2 at, float seconds) {
            // Removes any earlier blob of this player before the new one is created.
            EndFor(p.playerID);

            var go = new GameObject("SV_GfBlob");
            var b = go.AddComponent<GfBlob>();
            b.owner = p;
            // Decides for the blob's whole life whether this client simulates it or follows
            // network updates.
            b.isOwner = StandverseCards.Util.Players.IsLocal(p.data);
            b.pos = b.remotePos = at;
            b.until = Cutscene.Cine.Now + seconds;
            b.radius = Mathf.Clamp(GfCfg.NbRadius.Value, 0.3f, 3f);
            b.speed = Mathf.Clamp(GfCfg.NbSpeed.Value, 2f, 40f);
            // Starting lastRemote now gives a freshly spawned follower blob 1.2 seconds to receive
            // its first update before it times out.
            b.lastRemote = Cutscene.Cine.Now;
            b.born = Cutscene.Cine.Now;
            b.hideAt = Cutscene.Cine.Now + 0.45f;
            b.glow = GfSprites.Make("BlobGlow", Visuals.GlowSprite,
                GfColors.A(GfColors.Flesh, 0.45f), 15, go.transform);
            b.body = GfSprites.Make("BlobBody", GfSprites.Blob, Color.white, 17, go.transform);

            Live.Add(b);
            // Draws once right away so position and scale are already correct before the first
            // Update.
            b.Draw();
        }

        internal static void EndFor(int ownerID) {
            // Walks a snapshot, so entries that OnDestroy removes cannot disturb the loop.
            foreach (var b in Live.ToArray()) {
                if (b != null && b.owner != null && b.owner.playerID == ownerID) { Destroy(b.gameObject); }
            }
        }

        internal static void ClearAll() {
            foreach (var b in Live.ToArray()) {
                if (b != null) { Destroy(b.gameObject); }
            }
            // Empties the list at once, so it reads empty even before the deferred destructions
            // run OnDestroy, which then has nothing left to remove.
            Live.Clear();
        }

        /// <summary>
        /// Stores a position and radius received for a blob this client does not simulate. Update
        /// eases toward that position, and the refreshed lastRemote resets the 1.2 second silence
        /// timeout.
        /// </summary>
        internal void Remote(Vector2 at, float r) {
            remotePos = at;
            radius = r;
            lastRemote = Cutscene.Cine.Now;
        }

        private void Update() {
            var dt = Time.deltaTime;
            clock += dt;

            // Ends the blob when the owner is gone, dead or inactive, when its lifetime is over,
            // or, on a following client, when no update has come for 1.2 seconds. A flash three
            // radii wide marks the spot.
            if (owner == null || owner.data == null || owner.data.dead || !owner.gameObject.activeInHierarchy
                || Cutscene.Cine.Now >= until
                || (!isOwner && Cutscene.Cine.Now - lastRemote > 1.2f)) {
                Core.Fx.Flash(pos, radius * 3f, GfColors.A(GfColors.Flesh, 0.6f), 0.2f);
                Destroy(gameObject);
                return;
            }

            // The flag makes the hide happen only once instead of every frame.
            if (!figureHidden && Cutscene.Cine.Now >= hideAt) {
                figureHidden = true;
                var s = Core.StandSpirit.Of(owner);
                if (s != null) { s.Hide(); }
            }

            // Followers lerp with factor dt * 14, clamped to 1. At 60 fps (dt about 0.0167) that
            // closes about 23% of the gap each frame.
            if (isOwner) { Simulate(dt); }
            else { pos = Vector2.Lerp(pos, remotePos, Mathf.Clamp01(dt * 14f)); }

            // Eating runs on every client, so bullets vanish everywhere, not only on the owner's
            // screen.
            Eat();
            Draw();
        }

        private void Simulate(float dt) {
            // While the owner is frozen, the blob does not move or bite, though it still sends its
            // position and eats bullets.
            if (Core.TimeStop.IsFrozen(owner)) { goto send; }
            // The target starts at the owner's position, so with nothing in range the blob drifts
            // back to its owner. best starts at -1, so even a motionless bullet in range (score 0)
            // beats that default.
            var seek = Mathf.Clamp(GfCfg.NbSeek.Value, 2f, 40f);
            var target = (Vector2) owner.transform.position;
            var best = -1f;

            // Chases the fastest enemy bullet within the seek distance, comparing squared speeds.
            foreach (var e in Core.Bullets.AllNoCopy()) {
                if (e.Go == null || e.Move == null || !Core.Bullets.IsEnemyOf(e, owner)) { continue; }
                var at = (Vector2) e.Go.transform.position;
                if ((at - pos).sqrMagnitude > seek * seek) { continue; }
                var mv = (Vector2) e.Move.velocity;
                var s = mv.sqrMagnitude;
                if (s > best) { best = s; target = at; }
            }
            // Foes compete with squared speed plus 1. A foe moving at 3 (score 10) beats a bullet
            // at 3 (score 9), while on an exact tie the earlier-found bullet keeps the target
            // because the test is strict.
            foreach (var v in GfAim.Enemies(owner)) {
                var at = (Vector2) v.transform.position;
                if ((at - pos).sqrMagnitude > seek * seek) { continue; }
                var mv = GfNet.VelocityOf(v);
                var s = mv.sqrMagnitude + 1f;
                if (s > best) { best = s; target = at; }
            }

            var d = target - pos;
            var step = speed * dt;
            // Moves at most speed * dt per frame and snaps onto the target when closer than one
            // step, so it never overshoots. For example, speed 10 at dt 0.02 gives a 0.2 step.
            pos = d.magnitude <= step ? target : pos + d.normalized * step;
            pos = Core.MapBounds.Clamp(pos, 1f);

            var every = Mathf.Clamp(GfCfg.NbBiteEvery.Value, 0.1f, 2f);
            // A foe is bitten when its body circle touches the blob. Each foe has its own cooldown
            // kept in biteReady, and a missing entry reads as 0, so first contact bites without
            // waiting.
            foreach (var v in GfAim.Enemies(owner)) {
                if (Vector2.Distance((Vector2) v.transform.position, pos) > radius + Util.Players.Radius(v)) { continue; }
                biteReady.TryGetValue(v.playerID, out var ready);
                if (Cutscene.Cine.Now < ready) { continue; }
                // A blocking foe is skipped before its cooldown is set, so it can be bitten as
                // soon as it stops blocking.
                if (GfNet.Blocking(v)) { continue; }

                biteReady[v.playerID] = Cutscene.Cine.Now + every;
                var dir = (Vector2) v.transform.position - pos;
                GfNet.Damage(v, owner, dir, Mathf.Max(0f, GfCfg.NbBite.Value) * GfNet.Scale(owner));
                GfNet.Slow(v, Mathf.Clamp(GfCfg.NbBiteSlow.Value, 0f, 0.9f));
                GfNet.Launch(v, dir.normalized * 3f, 0.1f, false, false);
                // Plays the bite effect here first, then sends the same call to the other clients.
                GfNotoriousBig.GfNbBiteRpc(v.playerID);
                if (Util.Players.Networked) {
                    NetworkingManager.RPC_Others(typeof(GfNotoriousBig), nameof(GfNotoriousBig.GfNbBiteRpc), v.playerID);
                }
                GfLog.Once("nb_bite", "Notorious B.I.G bit a foe for the first time.");
            }

            // Sends at most one position update per 0.08 seconds, about 12 a second, and also
            // while frozen. The radius goes along because only the owner grows it.
            send:
            sendTimer -= dt;
            if (sendTimer > 0f || !Util.Players.Networked) { return; }
            sendTimer = 0.08f;
            NetworkingManager.RPC_Others(typeof(GfNotoriousBig), nameof(GfNotoriousBig.GfNbPosRpc),
                owner.playerID, pos.x, pos.y, radius);
        }

        /// <summary>
        /// Erases each enemy bullet within radius plus 0.25 of the centre and counts how many were
        /// eaten this frame.
        /// </summary>
        private void Eat() {
            var caught = 0;
            foreach (var e in Core.Bullets.All()) {
                if (e.Go == null || !Core.Bullets.IsEnemyOf(e, owner)) { continue; }
                if (Vector2.Distance((Vector2) e.Go.transform.position, pos) > radius + 0.25f) { continue; }
                Core.Bullets.Erase(e, GfColors.Flesh);
                caught++;
            }
            if (caught == 0) { return; }

            Sfx.Play("gf_blob", 0.5f, Random.Range(1.1f, 1.3f));

            if (!isOwner) { return; }
            // Radius growth is capped by the clamped maximum, but speed growth has no cap. For
            // example, radius 1, a growth of 0.1 per meal and 3 bullets gives 1.3.
            radius = Mathf.Min(Mathf.Clamp(GfCfg.NbMaxRadius.Value, 0.5f, 5f),
                radius + Mathf.Max(0f, GfCfg.NbGrowPerMeal.Value) * caught);
            speed += Mathf.Max(0f, GfCfg.NbSpeedPerMeal.Value) * caught;
            GfLog.Once("nb_eat", "Notorious B.I.G ate an enemy bullet for the first time.");
        }

        private void Draw() {
            // Faces by the sign of horizontal movement since the last frame and ignores moves
            // under 0.01. face.x then mirrors the body through a negative x scale.
            var delta = pos - (Vector2) transform.position;
            if (Mathf.Abs(delta.x) > 0.01f) { face = new Vector2(Mathf.Sign(delta.x), 0f); }

            transform.position = new Vector3(pos.x, pos.y, 0f);

            // wob widens the body as much as it flattens it, so width times height stays constant.
            // grow scales the body in from 20% to full size over 0.4 seconds.
            var wob = 1f + 0.08f * Mathf.Sin(clock * 11f);
            var grow = Mathf.Lerp(0.2f, 1f, Mathf.Clamp01((Cutscene.Cine.Now - born) / 0.4f));

            if (body != null) {
                body.sprite = Cutscene.Cine.Now < chompUntil ? GfSprites.BlobBite : GfSprites.Blob;
                body.transform.localScale = new Vector3(
                    radius * 2.3f * wob * face.x * grow, radius * 2.3f / wob * grow, 1f);
                body.transform.localRotation = Quaternion.Euler(0f, 0f, 8f * Mathf.Sin(clock * 4f));
            }
            if (glow != null) {
                var d = radius * 3.6f;
                glow.transform.localScale = new Vector3(d, d, 1f);
            }
            // On average a spark appears in about 30% of frames.
            if (Random.value < 0.3f) {
                Core.Fx.Spark(pos + Random.insideUnitCircle * radius, Random.insideUnitCircle * 2f + Vector2.down,
                    0.14f, GfColors.A(GfColors.Flesh, 0.85f), 0.3f, 16);
            }
        }

        private void OnDestroy() {
            // When the owner is still alive, the stand figure that Update hid comes back with its
            // summon animation.
            Live.Remove(this);
            if (owner != null && owner.data != null && !owner.data.dead) {
                var s = Core.StandSpirit.Of(owner);
                if (s != null) {
                    s.Show();
                    Core.StandSpirit.Play(owner, "summon", 0.8f);
                }
            }
        }

        /// <summary>
        /// Every blob currently alive, across all players.
        /// </summary>
        private static readonly List<GfBlob> Live = new List<GfBlob>();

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
        private float chompUntil;
        private float hideAt;
        private float born;
        private bool figureHidden;
        private Vector2 face = Vector2.right;
        /// <summary>
        /// For each enemy player ID, the time before which that player cannot be bitten again.
        /// </summary>
        private readonly Dictionary<int, float> biteReady = new Dictionary<int, float>();
        private SpriteRenderer body;
        private SpriteRenderer glow;
    }
}
