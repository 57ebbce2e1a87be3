/*
 * Runs a two-part stand technique: hits plant delayed stickers on foes, and blocks place and then
 * recall a position mark. OnHit keeps at most one pending sticker per target, and the static Tick
 * walks every registered instance, removing due stickers and passing them to Snap, which deals a
 * capped share of the hit as true damage plus a launch. On the local owner, the first block stores
 * a mark and a peel time; the next block, or Update once that time passes, calls Recall, which
 * damages enemies along the path and starts a cooldown. Each gameplay step invokes its static RPC
 * locally and then on other clients, and those RPCs create or remove SoKissMarkFx and SoStickerFx
 * and perform the actual warp.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.StoneOcean
{
    /// <summary>
    /// Kiss — blocking leaves a recall marker where the user stands; blocking again, or the marker
    /// peeling off, snaps the user back to it and crushes foes along the way. Hitting someone sticks
    /// a sticker to them that snaps after a short delay for a share of the hit as unblockable damage
    /// and a jolt.
    /// </summary>
    public class SoKiss : SoBlockTechnique<SoKiss>
    {
        /// <summary>
        /// A pending snap: its target, the Cine time it is due, the original hit damage, and a unit
        /// direction pointing from the hit point toward the target's centre.
        /// </summary>
        sealed class Sticker
        {
            public Player Target;
            public float Due;
            public float Damage;
            public Vector2 Dir;
        }

        /// <summary>
        /// Owned per instance; OnHit adds at most one entry per target and Tick is the only place
        /// entries are removed.
        /// </summary>
        readonly List<Sticker> stickers = new List<Sticker>();

        /// <summary>
        /// The mark fields only change on the owning client, because OnBlock and Update return
        /// early when not IsLocal.
        /// </summary>
        bool marked;
        Vector2 mark;
        float markPeel;
        /// <summary>
        /// Cine time before which a new mark cannot be placed; Recall sets it.
        /// </summary>
        float recallReady;

        protected override void Awake()
        {
            base.Awake();
            // Paired with SoLive.Remove in OnDestroy; that counter is clamped so it never drops
            // below zero.
            SoLive.Add();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SoLive.Remove();
            stickers.Clear();
            // Any exception while clearing the marker visuals is swallowed, so the rest of
            // destruction still completes.
            try
            {
                if (player != null) SoKissMarkFx.Clear(player.playerID);
            }
            catch { }
        }

        /// <summary>
        /// Drops pending stickers, the mark and the cooldown on every registered instance; mark and
        /// markPeel stay stale, but Update ignores them once marked is false.
        /// </summary>
        internal static void ResetAll()
        {
            SoRegistry<SoKiss>.ForEach(k =>
            {
                k.stickers.Clear();
                k.marked = false;
                k.recallReady = 0f;
            });
        }

        // ---- sticking: a hit plants one sticker per target; a live sticker on the same target
        // keeps another from being added ------------------------------------------------

        internal void OnHit(Player owner, Player target, Vector2 point, float damage)
        {
            if (damage <= 0f) return;
            if (TimeStop.IsFrozen(owner)) return;
            // A second hit on a target that is already stuck adds nothing, so the first hit's
            // damage is the one that snaps.
            foreach (var sticker in stickers) if (sticker.Target == target) return;
            // The delay is clamped to 0.2–4 s; a configured 10 becomes 4.
            float delay = Mathf.Clamp(SoMoreCfg.KiDelay.Value, 0.2f, 4f);
            // When the hit point sits on the target's centre (squared length at most 0.0001),
            // normalising is skipped and the direction falls back to straight up.
            Vector2 d = (Vector2)target.transform.position - point;
            stickers.Add(new Sticker
            {
                Target = target, Due = Cine.Now + delay, Damage = damage,
                Dir = d.sqrMagnitude > 0.0001f ? d.normalized : Vector2.up,
            });
            // The visual offset is clamped to ±0.6 on each axis; a hit 1.0 to the right of centre
            // draws the sticker at 0.6.
            float ox = Mathf.Clamp(point.x - target.transform.position.x, -0.6f, 0.6f);
            float oy = Mathf.Clamp(point.y - target.transform.position.y, -0.6f, 0.6f);
            // The local call runs first and RPC_Others covers the remaining clients, so each
            // client shows the stick exactly once.
            SoKiStickRpc(owner.playerID, target.playerID, ox, oy, delay);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SoKiss), nameof(SoKiStickRpc),
                    owner.playerID, target.playerID, ox, oy, delay);
            SoLog.Once("ki_stick", "Kiss: first sticker slapped on a foe.");
        }

        // ---- blocking: leave the mark, then recall to it ---------------------------------

        protected override void OnBlock()
        {
            // Only the owning client processes blocks; other clients see the results through the
            // RPCs.
            if (!IsLocal || !Alive) return;
            // The evolved form turns this block technique off entirely.
            if (StandRules.Evolved(player, "Kiss")) return;
            if (TimeStop.IsFrozen(player)) return;

            // A block while marked recalls at once; the cooldown only gates placing a new mark,
            // not recalling.
            if (marked)
            {
                Recall();
                return;
            }
            if (Cine.Now < recallReady) return;

            marked = true;
            mark = transform.position;
            // The peel time is clamped to 0.5–6 s and also sets the marker visual's lifetime.
            float peelIn = Mathf.Clamp(SoMoreCfg.KiMarkSeconds.Value, 0.5f, 6f);
            markPeel = Cine.Now + peelIn;
            SoKiMarkRpc(player.playerID, mark.x, mark.y, peelIn);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SoKiss), nameof(SoKiMarkRpc),
                    player.playerID, mark.x, mark.y, peelIn);
            SoLog.Once("ki_mark", "Kiss: stuck a recall sticker where its user stood.");
        }

        /// <summary>
        /// Clears the mark and starts a cooldown of at least 0.5 s before the alive check, so the
        /// mark is consumed even if the owner has died. Crush damage is scaled by SoNet.Scale and
        /// hits each non-blocking enemy near the segment from the current position to the mark.
        /// </summary>
        void Recall()
        {
            marked = false;
            recallReady = Cine.Now + Mathf.Max(0.5f, SoMoreCfg.KiRecallCooldown.Value);
            if (!Alive) return;
            Vector2 from = transform.position;
            float crushDamage = Mathf.Max(0f, SoMoreCfg.KiCrushDamage.Value) * SoNet.Scale(player);
            int crushed = 0;
            // 0.25 is a squared distance, so a recall shorter than 0.5 units crushes nobody.
            if (crushDamage > 0f && (mark - from).sqrMagnitude > 0.25f)
                foreach (var foe in PlayerManager.instance.players)
                {
                    if (!SoNet.IsEnemy(player, foe) || SoNet.Blocking(foe)) continue;
                    // With a foe radius of 1, any foe whose centre lies within 1.6 units of the
                    // recall path is hit.
                    if (Bullets.DistanceToSegment(foe.transform.position, from, mark) > Players.Radius(foe) + 0.6f) continue;
                    // The push vector is the unnormalised path from the current position to the
                    // mark.
                    SoNet.Damage(player, foe, mark - from, crushDamage);
                    crushed++;
                }
            // The owner is not moved here; SoKiRecallRpc performs the warp on every client, this
            // one included.
            SoKiRecallRpc(player.playerID, from.x, from.y, mark.x, mark.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SoKiss), nameof(SoKiRecallRpc),
                    player.playerID, from.x, from.y, mark.x, mark.y);
            SoLog.Once("ki_recall", string.Format(
                "Kiss: snapped back to the sticker ({0:0.0} units, {1} foe(s) crushed).",
                Vector2.Distance(from, mark), crushed));
        }

        void Update()
        {
            // The marker peels itself after a few seconds unrecalled.
            if (!marked || !IsLocal) return;
            // A dead owner drops the mark without recalling, so no cooldown starts; the marker
            // visual then expires on its own lifetime.
            if (!Alive) { marked = false; return; }
            // While the owner is frozen the peel waits, and it recalls on the first frame after
            // time resumes.
            if (Cine.Now >= markPeel && !TimeStop.IsFrozen(player)) Recall();
        }

        /// <summary>
        /// Static sweep over all instances, meant to be called from elsewhere every frame.
        /// </summary>
        internal static void Tick()
        {
            if (SoRegistry<SoKiss>.All.Count == 0) return;
            float now = Cine.Now;
            foreach (var k in SoRegistry<SoKiss>.All)
            {
                if (k == null || k.stickers.Count == 0) continue;
                // Iterating backwards lets RemoveAt run without skipping the next entry.
                for (int i = k.stickers.Count - 1; i >= 0; i--)
                {
                    Sticker s = k.stickers[i];
                    // Stickers whose target is gone, dead or inactive are dropped without
                    // snapping.
                    if (s.Target == null || s.Target.data == null || s.Target.data.dead || !s.Target.gameObject.activeInHierarchy)
                    {
                        k.stickers.RemoveAt(i);
                        continue;
                    }
                    if (now < s.Due) continue;
                    // A due sticker is held while its owner is frozen and snaps on the first tick
                    // after time resumes.
                    if (TimeStop.IsFrozen(k.player)) continue;
                    // The sticker is removed before Snap, so an owner who is dead at that moment
                    // simply loses it.
                    k.stickers.RemoveAt(i);
                    k.Snap(s);
                }
            }
        }

        void Snap(Sticker s)
        {
            if (player == null || player.data == null || player.data.dead) return;
            // Snap damage is min(cap, damage × share), with the share clamped to 0–2. For example,
            // a hit of 40 with share 0.5 and cap 30 gives 20; with share 1.5 it gives 60, capped
            // to 30. A negative cap yields 0.
            float snapDamage = Mathf.Min(Mathf.Max(0f, SoMoreCfg.KiMaxSnap.Value),
                s.Damage * Mathf.Clamp(SoMoreCfg.KiShare.Value, 0f, 2f));
            SoNet.TrueDamage(s.Target, player, s.Dir, snapDamage);
            float jolt = Mathf.Clamp(SoMoreCfg.KiJolt.Value, 0f, 25f);
            if (jolt > 0f)
                SoNet.Launch(s.Target, (s.Dir + Vector2.up * 0.5f).normalized * jolt, 0.25f, true, true);
            SoKiSnapRpc(s.Target.playerID);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SoKiss), nameof(SoKiSnapRpc), s.Target.playerID);
            SoLog.Once("ki_snap", string.Format("Kiss: first sticker snapped back ({0:0} unblockable damage).", snapDamage));
        }

        // ---- shared visuals ------------------------------------------------------------

        [UnboundRPC]
        public static void SoKiStickRpc(int ownerID, int targetID, float ox, float oy, float seconds)
        {
            // Runs on every client; no visual appears on a target that is missing or dead.
            var target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead) return;
            SoStickerFx.Show(target, new Vector2(ox, oy), seconds);
            var owner = Players.ById(ownerID);
            var body = StandSpirit.Of(owner);
            // The stand's "sticker" pose, aimed from the owner toward the target, is skipped while
            // the stand is already posing.
            if (body != null && !body.Posing)
                StandSpirit.Play(owner, "sticker", 0.4f, target.transform.position - owner.transform.position, target);
            Sfx.Play("so_kiss", 0.75f, UnityEngine.Random.Range(0.95f, 1.1f));
        }

        [UnboundRPC]
        public static void SoKiSnapRpc(int targetID)
        {
            // The sticker component is peeled even on an inactive target, but the burst effects
            // below are only drawn for an active one.
            var target = Players.ById(targetID);
            if (target == null) return;
            var fx = target.GetComponent<SoStickerFx>();
            if (fx != null) fx.Peel();
            if (!target.gameObject.activeInHierarchy) return;
            Vector2 at = target.transform.position;
            Fx.Ring(at, 2.4f, 0.3f, SoColors.A(SoColors.Kiss, 0.9f), 0.18f);
            Fx.Flash(at, 2.2f, SoColors.A(Color.white, 0.6f), 0.12f);
            Fx.Sparks(at, Vector2.up, 360f, 12, 4f, 11f, SoColors.A(SoColors.Kiss, 0.95f), 0.3f, 0.13f);
            Fx.Shake(Vector2.up * 0.5f);
            Sfx.Play("so_snap", 0.95f, UnityEngine.Random.Range(0.95f, 1.05f));
        }

        [UnboundRPC]
        public static void SoKiMarkRpc(int ownerID, float x, float y, float seconds)
        {
            var owner = Players.ById(ownerID);
            if (owner == null) return;
            // Show clears this owner's previous marker first, so each owner has at most one.
            SoKissMarkFx.Show(owner, new Vector2(x, y), seconds);
            StandSpirit.PlayAt(owner, "sticker", 0.45f, new Vector2(x, y) + Vector2.down * 0.4f);
            Sfx.Play("so_kiss", 0.8f, 0.85f);
        }

        [UnboundRPC]
        public static void SoKiRecallRpc(int ownerID, float fx, float fy, float x, float y)
        {
            var owner = Players.ById(ownerID);
            if (owner == null || owner.data == null) return;
            Vector2 from = new Vector2(fx, fy);
            Vector2 to = new Vector2(x, y);
            // The marker visual is removed before the move on every client, including those where
            // the owner is dead.
            SoKissMarkFx.Clear(ownerID);
            if (!owner.data.dead)
            {
                Warp.MoveTo(owner, to);
                // Zeroing velocity makes the owner arrive at the mark at rest instead of carrying
                // momentum from before the warp.
                Warp.ScaleVelocity(owner, 0f);
            }
            Fx.Beam(from, to, 0.5f, SoColors.A(SoColors.Kiss, 0.45f), 0.25f);
            Fx.Beam(from, to, 0.14f, SoColors.A(Color.white, 0.7f), 0.2f);
            Fx.Ring(to, 2.6f, 0.3f, SoColors.A(SoColors.Kiss, 0.85f), 0.2f);
            Fx.Sparks(to, Vector2.up, 360f, 10, 3f, 9f, SoColors.A(SoColors.Kiss, 0.9f), 0.3f, 0.12f);
            // The drifting sticker is skipped when no sticker sprite is available.
            if (SoSprites.Sticker != null)
                Fx.Drift(SoSprites.Sticker, to + Vector2.down * 0.6f, new Vector2(UnityEngine.Random.Range(-2f, 2f), 5f),
                    0.55f, Color.white, 0.5f, UnityEngine.Random.Range(-400f, 400f));
            StandSpirit.Play(owner, "peel", 0.45f);
            Sfx.Play("so_snap", 1f, 0.9f);
        }
    }

    /// <summary>
    /// The recall marker — a glowing copy of the user with a ring and a sticker — left where they
    /// blocked. Lingers until recalled or until it peels itself off.
    /// </summary>
    public class SoKissMarkFx : MonoBehaviour
    {
        /// <summary>
        /// Every existing marker, kept so Clear can find markers by owner id; OnDestroy removes
        /// each one.
        /// </summary>
        static readonly List<SoKissMarkFx> Live = new List<SoKissMarkFx>();

        int ownerID;
        float life;
        float age;
        float radius;

        SpriteRenderer copy;
        SpriteRenderer sticker;
        SpriteRenderer ring;
        /// <summary>
        /// The copy and ring are sized from the owner's radius (2.4× and 2.1×) and attached as
        /// children of a new object placed at the mark.
        /// </summary>
        internal static void Show(Player o, Vector2 at, float seconds)
        {
            Clear(o.playerID);
            var go = new GameObject("SV_SoKissMark");
            var fx = go.AddComponent<SoKissMarkFx>();
            fx.ownerID = o.playerID;
            // The extra 0.2 s keeps the visual alive slightly beyond the peel time.
            fx.life = seconds + 0.2f;
            fx.radius = Players.Radius(o);
            go.transform.position = at;
            fx.copy = Fx.MakeSprite("SV_SoKissCopy", Visuals.GlowSprite, SoColors.A(SoColors.Kiss, 0.35f), 12, go.transform);
            fx.copy.transform.localScale = new Vector3(fx.radius * 2.4f, fx.radius * 2.4f, 1f);
            fx.ring = Fx.MakeSprite("SV_SoKissCopyRing", Fx.RingSprite, SoColors.A(SoColors.Kiss, 0.6f), 13, go.transform);
            fx.ring.transform.localScale = new Vector3(fx.radius * 2.1f, fx.radius * 2.1f, 1f);
            fx.sticker = Fx.MakeSprite("SV_SoKissFloor", SoSprites.Sticker, Color.white, 14, go.transform);
            fx.sticker.transform.localPosition = new Vector3(0f, -fx.radius * 0.2f, 0f);
            fx.sticker.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
            Live.Add(fx);
            SoFx.Track(go);
        }

        internal static void Clear(int ownerID)
        {
            // Iterates a snapshot so the list can change while objects are being destroyed.
            foreach (var fx in Live.ToArray())
                if (fx != null && fx.ownerID == ownerID) Destroy(fx.gameObject);
        }

        /// <summary>
        /// k falls from 1 to 0 over the marker's life, so the ring's alpha rises from 0.35 to 0.65
        /// and the sticker tilts up to 25° as the peel nears. The ring pulses by ±6%.
        /// </summary>
        void Update()
        {
            age += Time.deltaTime;
            if (age >= life)
            {
                Destroy(gameObject);
                return;
            }
            // For example, with a life of 3.2 and an age of 1.6, k is 0.5, giving a ring alpha of
            // 0.5 and an extra tilt of 12.5°.
            float k = Mathf.Clamp01((life - age) / life);
            float pulse = 1f + 0.06f * Mathf.Sin(age * 6f);
            if (copy != null) copy.color = SoColors.A(SoColors.Kiss, 0.22f + 0.1f * Mathf.Sin(age * 4f));
            if (ring != null)
            {
                float d = radius * 2.1f * pulse;
                ring.transform.localScale = new Vector3(d, d, 1f);
                ring.color = SoColors.A(SoColors.Kiss, 0.35f + 0.3f * (1f - k));
            }
            if (sticker != null)
                sticker.transform.localRotation = Quaternion.Euler(0f, 0f, 8f * Mathf.Sin(age * 5f) + (1f - k) * 25f);
        }

        void OnDestroy() { Live.Remove(this); }
    }

    /// <summary>
    /// A sticker on its target, with an offset ghost glow drifting behind it.
    /// </summary>
    public class SoStickerFx : MonoBehaviour
    {
        Player player;
        float born;
        float until;
        Vector2 offset;
        SpriteRenderer sticker;
        SpriteRenderer ghost;
        /// <summary>
        /// Reuses an existing component on the target, so a new stick refreshes the offset and
        /// timer instead of stacking. Renderers are created once, parented to the player, and kept
        /// for 0.6 s past the snap delay.
        /// </summary>
        internal static void Show(Player p, Vector2 offset, float seconds)
        {
            var fx = p.GetComponent<SoStickerFx>() ?? p.gameObject.AddComponent<SoStickerFx>();
            fx.player = p;
            fx.offset = offset;
            fx.born = Cine.Now;
            fx.until = Cine.Now + seconds + 0.6f;
            if (fx.sticker == null)
            {
                fx.sticker = SoSprites.Make("Sticker", SoSprites.Sticker, Color.white, 20, p.transform);
                fx.ghost = SoSprites.Make("StickerGhost", Visuals.GlowSprite, SoColors.A(SoColors.Kiss, 0.5f), 17, p.transform);
            }
        }

        /// <summary>
        /// Throws a drifting copy of the sticker when the target is active, then removes the
        /// component; OnDestroy deletes both renderers.
        /// </summary>
        internal void Peel()
        {
            if (player != null && sticker != null && player.gameObject.activeInHierarchy)
                Fx.Drift(SoSprites.Sticker, sticker.transform.position,
                    new Vector2(UnityEngine.Random.Range(-3f, 3f), 6f), 0.5f, Color.white, 0.5f, UnityEngine.Random.Range(-400f, 400f));
            Destroy(this);
        }

        /// <summary>
        /// The renderers inherit the player's scale, so dividing by scale.x (at least 0.01) keeps
        /// their world size and offset fixed; at a scale of 2, a local size of 0.31 gives 0.62 in
        /// the world.
        /// </summary>
        void Update()
        {
            if (player == null || Cine.Now >= until)
            {
                Destroy(this);
                return;
            }
            bool show = BodyVisibility.Visible(player);
            float inv = 1f / Mathf.Max(0.01f, player.transform.localScale.x);
            float age = Cine.Now - born;
            if (sticker != null)
            {
                sticker.enabled = show;
                sticker.transform.localPosition = offset * inv;
                // The sticker pops in from 1.6× size at age 0 down to 1× at 0.1 s, then holds.
                float pop = age < 0.1f ? 1.6f - 6f * age : 1f;
                float size = 0.62f * inv * pop;
                sticker.transform.localScale = new Vector3(size, size, 1f);
                sticker.transform.localRotation = Quaternion.Euler(0f, 0f, 12f * Mathf.Sin(age * 7f));
            }
            if (ghost != null)
            {
                ghost.enabled = show;
                // Over the first second the ghost slides from the sticker's offset to that offset
                // plus (0.9, 0.5).
                float appear = Mathf.Min(age, 1f);
                ghost.transform.localPosition = (offset + new Vector2(0.9f, 0.5f) * appear) * inv;
                float g = (1.2f + 0.2f * Mathf.Sin(age * 12f)) * inv;
                ghost.transform.localScale = new Vector3(g, g, 1f);
            }
        }

        /// <summary>
        /// Disabling the host, for example when the player object is deactivated, destroys the
        /// component and, through OnDestroy, its renderers.
        /// </summary>
        void OnDisable() { Destroy(this); }

        void OnDestroy()
        {
            if (sticker != null) Destroy(sticker.gameObject);
            if (ghost != null) Destroy(ghost.gameObject);
        }
    }
}
