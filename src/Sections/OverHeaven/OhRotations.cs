/*
 * Tracks Infinite Rotation traps in a static list of records, one per owner and target player id
 * pair, and drives the client visuals on each trapped body. Set creates or refreshes a record and
 * attaches an OhInfiniteLock to the target. Tick prunes records whose target is gone, dead or
 * inactive, and plays spin effects on every client. On the client where the owner is local, Tick
 * also queues per-stack damage and applies it after the scan. OnReturned and RemoveOwner shrink or
 * drop records; OhInfiniteLock polls the list each LateUpdate, wrings the body art toward the
 * anchor, and restores it and removes itself once no record holds the player.
 */
using System.Collections.Generic;
using UnityEngine;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Sections.SteelBallRun;
using StandverseCards.Util;

namespace StandverseCards.Sections.OverHeaven
{
    // Infinite Rotation: a ledger of spins keyed by (owner, target). Each entry
    // deals unblockable ticks on the owner's client until the victim returns
    // to zero or dies.

    /// <summary>
    /// The Infinite Rotation ledger. Each entry keeps spinning its victim
    /// (unblockable ticks) until the victim returns to zero or dies.
    /// </summary>
    internal static class OhRotations
    {
        /// <summary>
        /// One trap record; Owner and Target are player ids, and the three float fields are times
        /// on the Cine.Now clock.
        /// </summary>
        internal sealed class Rec
        {
            public int Owner;
            public int Target;
            /// <summary>
            /// Set keeps this in 1..MaxStacks; OnReturned lowers it by one and removes the record
            /// when it reaches zero.
            /// </summary>
            public int Stacks;
            public Vector2 Anchor;   // where the rotation began
            /// <summary>
            /// Creation time, kept across restacks; Tick uses it to give the first second a faster
            /// strain spin.
            /// </summary>
            public float Since;
            public float NextTick;
            /// <summary>
            /// Set zeroes this so the next Tick plays the spin effect at once.
            /// </summary>
            public float NextFx;
        }

        /// <summary>
        /// Set reuses a matching record, so each owner and target pair has at most one entry;
        /// appends put the newest last, and backward scans meet it first.
        /// </summary>
        private static readonly List<Rec> All = new List<Rec>();
        /// <summary>
        /// Scratch buffer: damage is gathered during the scan of All, where RemoveAt runs, and
        /// applied afterwards; the list is reused between calls.
        /// </summary>
        private static readonly List<KeyValuePair<Rec, float>> Due =
            new List<KeyValuePair<Rec, float>>();

        internal static int Count { get { return All.Count; } }

        /// <summary>
        /// Linear scan that returns the first record matching both ids, or null.
        /// </summary>
        private static Rec Find(int owner, int target)
        {
            for (int i = 0; i < All.Count; i++)
            {
                var r = All[i];
                if (r.Owner == owner && r.Target == target) return r;
            }
            return null;
        }

        internal static int StacksOn(int owner, int target)
        {
            var r = Find(owner, target);
            return r != null ? r.Stacks : 0;
        }

        /// <summary>
        /// A restack on an existing record keeps its Since and NextTick, so the damage cadence is
        /// not reset. Stacks are clamped: with MaxStacks 5, a request of 7 stores 5 and a request
        /// of 0 stores 1.
        /// </summary>
        internal static void Set(int owner, int target, Vector2 anchor, int stacks)
        {
            var r = Find(owner, target);
            if (r == null)
            {
                r = new Rec { Owner = owner, Target = target, Since = Cine.Now,
                              NextTick = Cine.Now + Gap };
                All.Add(r);
            }
            r.Anchor = anchor;
            r.Stacks = Mathf.Clamp(stacks, 1, MaxStacks);
            r.NextFx = 0f;
            Player tp = Players.ById(target);
            // On reuses an existing OhInfiniteLock, so repeated hits on the same target add no
            // second component.
            if (tp != null) OhInfiniteLock.On(tp);
        }

        internal static float Gap
        {
            // Keeps the tick spacing in 0.1..2 seconds; a configured 0.05 becomes 0.1.
            get { return Mathf.Clamp(OhCfg.TkTickGap.Value, 0.1f, 2f); }
        }
        internal static int MaxStacks
        {
            get { return Mathf.Clamp(OhCfg.TkStacks.Value, 1, 5); }
        }

        /// <summary>Grab anchor of the newest live entry trapping this player.</summary>
        internal static bool DragOf(Player p, out Vector2 anchor)
        {
            anchor = Vector2.zero;
            // Scanning from the end returns the anchor of the newest record on this player.
            if (p == null || All.Count == 0) return false;
            for (int i = All.Count - 1; i >= 0; i--)
                if (All[i].Target == p.playerID)
                {
                    anchor = All[i].Anchor;
                    return true;
                }
            return false;
        }

        /// <summary>True while this player is trapped by Tusk's rotation.</summary>
        internal static bool IsTrapped(Player p)
        {
            Vector2 a;
            return DragOf(p, out a);
        }

        /// <summary>
        /// Anchor + total stacks of every entry trapping this player, for the
        /// client wring only (never for authority).
        /// </summary>
        internal static bool Find(Player p, out Vector2 anchor, out int stacks)
        {
            // Anchor comes from the newest record, but stacks are summed over all owners. Two
            // owners with 2 and 3 stacks give 5, which can exceed MaxStacks.
            anchor = Vector2.zero;
            stacks = 0;
            if (p == null || All.Count == 0) return false;
            bool ok = false;
            for (int i = All.Count - 1; i >= 0; i--)
                if (All[i].Target == p.playerID)
                {
                    if (!ok) anchor = All[i].Anchor;
                    ok = true;
                    stacks += All[i].Stacks;
                }
            return ok;
        }

        /// <summary>
        /// Return to Zero taken by the victim ends one stack; when none
        /// remain, their body is released (unless another entry still holds them).
        /// </summary>
        internal static void OnReturned(Player returner, Player attacker)
        {
            if (returner == null || All.Count == 0) return;
            // Prefers the attacker's own record; otherwise it falls back to the oldest record on
            // the returner, from any owner.
            Rec r = attacker != null ? Find(attacker.playerID, returner.playerID) : null;
            if (r == null)
                for (int i = 0; i < All.Count; i++)
                    if (All[i].Target == returner.playerID) { r = All[i]; break; }
            if (r == null) return;
            r.Stacks--;
            OhLog.Once("tusk_zero", "Return to Zero ended a stack of Infinite Rotation.");
            // While stacks remain, the record and the body lock stay; only the last stack removes
            // the entry and plays the ring.
            if (r.Stacks > 0) return;
            All.Remove(r);
            // Checked after the removal, so a record from another owner keeps the body locked.
            if (!IsTrapped(returner))
                StandFx.SpinRelease(returner);
            Fx.Ring(returner.transform.position, 2.4f, 0.3f,
                    OhColors.A(OhColors.Gold, 0.8f), 0.3f);
        }

        /// <summary>Drop and RELEASE every entry of one owner (unequip/death).</summary>
        internal static void RemoveOwner(int owner)
        {
            // Iterates backward so RemoveAt does not skip the next record; the release check runs
            // after each removal for the same reason as in OnReturned.
            for (int i = All.Count - 1; i >= 0; i--)
                if (All[i].Owner == owner)
                {
                    Player t = Players.ById(All[i].Target);
                    All.RemoveAt(i);
                    if (t != null && !IsTrapped(t))
                        StandFx.SpinRelease(t);
                }
        }

        internal static void ClearAll()
        {
            // Bodies are not released here; each OhInfiniteLock finds no record on its next
            // LateUpdate and restores itself.
            All.Clear();
            Due.Clear();
        }

        internal static void Tick()
        {
            if (All.Count == 0) return;
            float now = Cine.Now;
            float gap = Gap;
            Due.Clear();

            for (int i = All.Count - 1; i >= 0; i--)
            {
                Rec r = All[i];
                Player t = Players.ById(r.Target);
                // Pruning runs on every client, whoever owns the record, so dead or inactive
                // targets drop from all ledgers.
                if (t == null || t.data == null || t.data.dead ||
                    !t.gameObject.activeInHierarchy)
                {
                    All.RemoveAt(i);
                    continue;
                }

                if (now >= r.NextFx)
                {
                    // Effects play at most every 0.45 seconds per record, independent of the
                    // damage gap.
                    r.NextFx = now + 0.45f;
                    // Fresh entries strain before a tick; standing rotations spin.
                    float spin = (now - r.Since) < 1f ? 2.5f : 0.9f;
                    StandFx.SpinLock(t, 0.9f, OhColors.Gold, spin);
                    if (BodyVisibility.Visible(t))
                    {
                        Sprite s = Fx.Sprite("oh_nail", 0.5f, 0.5f);
                        if (s != null)
                            Fx.Spinner(s, r.Anchor, 0.55f,
                                       OhColors.A(Color.white, 0.4f), 0.5f, -240f, 16);
                    }
                }

                // Only the owning client ticks, on a fixed virtual cadence: a
                // slow frame catches up in whole ticks, so FPS never changes
                // the damage dealt per second.
                Player owner = Players.ById(r.Owner);
                // Clients that do not own this record stop here: they play the effects but never
                // deal the damage.
                if (owner == null || owner.data == null || !Players.IsLocal(owner.data))
                    continue;
                if (now < r.NextTick) continue;
                // With a gap of 0.5, a due NextTick of 10.0 at now 10.1 becomes max(10.5, 9.85) =
                // 10.5. After a stall to now 13, it becomes max(10.5, 12.75) = 12.75. The schedule
                // cannot lag more than half a gap behind now, so a stall gives about one extra
                // tick rather than a burst.
                r.NextTick = Mathf.Max(r.NextTick + gap, now - gap * 0.5f);
                // A negative configured tick damage counts as zero. A value of 4 with 3 stacks and
                // a DamageScale of 1.5 gives 18.
                float dmg = Mathf.Max(0f, OhCfg.TkTickDamage.Value) * r.Stacks *
                            Technique.DamageScale(
                                owner.data.weaponHandler != null
                                    ? owner.data.weaponHandler.gun : null);
                Due.Add(new KeyValuePair<Rec, float>(r, dmg));
            }

            // Owner and target are looked up again, because applying earlier queued damage in this
            // same pass can change the target's state.
            foreach (var d in Due)
            {
                Rec r = d.Key;
                Player owner = Players.ById(r.Owner);
                Player t = Players.ById(r.Target);
                if (owner == null || t == null || t.data == null || t.data.dead)
                    continue;
                // Damage direction runs from the anchor toward the target; a zero vector, as with
                // a target on the anchor, falls back to up.
                Vector2 dir = OhNet.DirTo(r.Anchor,
                                          t.transform.position);
                OhNet.Unblockable(owner, t, d.Value,
                                  dir.sqrMagnitude > 0f ? dir : Vector2.up,
                                  false, true);
                OhLog.Once("tusk_tick",
                    string.Format("Infinite Rotation dealt its first tick ({0:0} damage).", d.Value));
            }
            // Cleared so the buffer holds no records between ticks.
            Due.Clear();
        }
    }

    /// <summary>
    /// Client wring on a rotation-trapped body: while any ledger entry holds
    /// the player, the body art is squeezed toward the anchor and ribbons
    /// unwind around it.
    /// </summary>
    public class OhInfiniteLock : MonoBehaviour
    {
        private const int Ribbons = 12;
        private Player player;
        private SpriteRenderer arms;
        private SpriteRenderer core;
        private SpriteRenderer hole;     // the anchored infinity on the grab spot
        private readonly SpriteRenderer[] ribbons = new SpriteRenderer[Ribbons];
        private Transform art;
        private Vector3 artScale = Vector3.one;
        private Vector3 artPos = Vector3.zero;
        /// <summary>
        /// grabbed means the art's rest scale and position were captured; released makes Release
        /// restore them only once.
        /// </summary>
        private bool grabbed;
        private bool released;
        /// <summary>
        /// Seconds accumulated in LateUpdate while trapped; it drives Twist and every animation
        /// phase.
        /// </summary>
        private float clock;
        private Vector2 anchor;
        /// <summary>
        /// Overwritten every LateUpdate by OhRotations.Find with the stack total from all owners.
        /// </summary>
        private int stacks = 1;
        private Vector2 lastPos;
        /// <summary>
        /// Default tint, replaced by SbPwBody.SkinOf when On first binds a player.
        /// </summary>
        private Color skin = new Color(0.62f, 0.62f, 0.66f, 1f);

        /// <summary>
        /// Inactive players get no component; the player and skin are set only on the first attach,
        /// so later calls leave them unchanged.
        /// </summary>
        internal static void On(Player t)
        {
            if (t == null || !t.gameObject.activeInHierarchy) return;
            OhInfiniteLock l = t.GetComponent<OhInfiniteLock>() ??
                               t.gameObject.AddComponent<OhInfiniteLock>();
            if (l.player == null)
            {
                l.player = t;
                Color body;
                l.skin = SbPwBody.SkinOf(t, out body);
            }
        }

        /// <summary>
        /// Called lazily from LateUpdate while arms is null; each sprite falls back to
        /// Fx.RingSprite when its named sprite is missing.
        /// </summary>
        private void Build()
        {
            arms = Fx.MakeSprite("SV_OhInfiniteArms",
                                 Fx.Sprite("oh_infinite", 0.5f, 0.5f) ?? Fx.RingSprite,
                                 Color.white, 19);
            core = Fx.MakeSprite("SV_OhInfiniteCore",
                                 Fx.Sprite("sb_nailspin", 0.5f, 0.5f) ?? Fx.RingSprite,
                                 Color.white, 20);
            hole = Fx.MakeSprite("SV_OhInfiniteHole",
                                 Fx.Sprite("sb_hole", 0.5f, 0.5f) ??
                                 Fx.Sprite("sb_nailspin", 0.5f, 0.5f) ?? Fx.RingSprite,
                                 Color.white, 18);
            for (int i = 0; i < Ribbons; i++)
                ribbons[i] = Fx.MakeSprite("SV_OhUnwind", Visuals.GlowSprite,
                                           Color.clear, 21);
        }

        // ---- the wring: the body twisted up the grab-anchor spiral ----

        // Grows over time and deeper with stacks.
        private float Twist { get { return Mathf.Clamp01(0.25f + (clock / 2.5f) * 0.55f + 0.2f * (stacks - 1)); } }

        /// <summary>
        /// On first use, this captures the art's rest pose, and hidden frames put that pose back.
        /// At full twist, wr is 0.38, so width shrinks to about 0.62 around the wobble and height
        /// grows to about 1.21. The pull toward the anchor is capped at one unit of distance,
        /// scaled by 0.25 times tw, and a small circling term of radius 0.12 times tw is added.
        /// </summary>
        private void Wring(Vector2 c, float r, float tw, bool vis)
        {
            if (art == null) art = player.transform.Find("Art");
            if (art == null) return;
            if (!grabbed)
            {
                grabbed = true;
                artScale = art.localScale;
                artPos = art.localPosition;
                OhLog.Once("tusk_unwind",
                    "Infinite Rotation: a trapped foe unwinds (body wrung into the spiral).");
            }
            if (!vis)
            {
                art.localScale = artScale;                  // hidden: never visually held
                art.localPosition = artPos;
                return;
            }
            float wr = 0.38f * tw;                          // radial squeeze into a spiral
            float wobble = 1f + 0.06f * Mathf.Sin(clock * 14f);
            art.localScale = new Vector3(
                artScale.x * (1f - wr * wobble),
                artScale.y * (1f + wr * 0.55f),
                artScale.z);
            Vector2 away = anchor - c;                      // held toward the grab anchor
            float d = away.magnitude;
            // When the body sits on the anchor, the pull term vanishes and only the circling
            // offset remains.
            Vector2 dir = d > 0.01f ? away / d : Vector2.zero;
            float ang = clock * 7f;
            Vector2 rot = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * (0.12f * tw);
            Vector2 w = (dir * Mathf.Min(d, 1f) * 0.25f * tw + rot) * r;
            // Dividing by the lossy x scale turns the world-space offset into local space; the
            // 0.05 floor avoids dividing by zero.
            float sx = Mathf.Max(0.05f, Mathf.Abs(player.transform.lossyScale.x));
            art.localPosition = artPos + new Vector3(w.x / sx, w.y / sx, 0f);
        }

        // ---- the unwind: ribbons spiralling in toward the anchor ----

        private void Unwind(Vector2 c, float r, float tw)
        {
            // Each ribbon has a phase t in 0..1 and moves from span to 0.12 times r as t grows,
            // turning 2.6π radians. The span is the body-to-anchor distance plus 0.8 times r, but
            // never less than 1.1 times r.
            Vector2 toG = c - anchor;
            float span = Mathf.Max(toG.magnitude + 0.8f * r, 1.1f * r);
            float baseAng = Mathf.Atan2(toG.y, toG.x);
            float flow = 0.55f + 0.5f * tw;                 // stack/depth: faster unwind
            for (int i = 0; i < Ribbons; i++)
            {
                SpriteRenderer s = ribbons[i];
                // The offset i/12 spaces the twelve ribbons evenly through the cycle, so one is
                // always entering as another finishes.
                float t = Mathf.Repeat(clock * flow + i / (float)Ribbons, 1f);
                float ang = baseAng + i * (Mathf.PI / 6f) * 0.35f - t * Mathf.PI * 2.6f;
                float dist = Mathf.Lerp(span, 0.12f * r, Mathf.Pow(t, 0.8f));
                Vector2 p = anchor + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * dist;
                // Tangent to the circle at ang, so each stretched ribbon lies along its direction
                // of travel.
                Vector2 run = new Vector2(Mathf.Sin(ang), -Mathf.Cos(ang));
                s.transform.position = new Vector3(p.x, p.y, 0f);
                s.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(run.y, run.x) * Mathf.Rad2Deg);
                float sc = Mathf.Lerp(0.55f, 0.12f, t) * r * (0.6f + 0.6f * tw);
                s.transform.localScale = new Vector3(sc * 2.4f, sc * 0.75f, 1f);
                // Colour shifts from the skin toward gold as each ribbon closes in.
                Color col = Color.Lerp(skin, OhColors.Gold, t * t);
                // Alpha rises over the first sixth of the cycle and falls to zero as t nears 1, so
                // ribbons appear and vanish smoothly.
                float a = Mathf.Clamp01(t * 6f) * (1f - t * t) * (0.65f + 0.35f * tw);
                s.color = OhColors.A(col, a);
            }
        }

        /// <summary>
        /// Find refills anchor and stacks from the ledger each frame; once no record holds the
        /// player, or the player is dead, the art is restored and the component removes itself.
        /// </summary>
        private void LateUpdate()
        {
            // Follows the entries: trapped while any rotation holds this body.
            if (player == null || player.data == null || player.data.dead ||
                !OhRotations.Find(player, out anchor, out stacks))
            {
                Release();
                Destroy(this);
                return;
            }
            if (arms == null) Build();

            bool vis = BodyVisibility.Visible(player);
            // All sprites follow the body's visibility; Wring still runs while hidden so the rest
            // pose stays in place.
            arms.enabled = core.enabled = hole.enabled = vis;
            foreach (var s in ribbons) s.enabled = vis;

            clock += Time.deltaTime;
            Vector2 c = player.transform.position;
            // Remembered for OnDisable, which plays the unravel at this spot.
            lastPos = c;
            float r = Players.Radius(player);
            // Twist is 0.25 at the start with one stack and 0.8 after 2.5 seconds; each extra
            // stack adds 0.2, clamped to 1.
            float tw = Twist;
            Wring(c, r, tw, vis);
            if (!vis) return;

            // The spinning field, centred on the body.
            float pulse = 1f + 0.06f * Mathf.Sin(clock * 9f);
            arms.transform.position = new Vector3(c.x, c.y, 0f);
            arms.transform.rotation = Quaternion.Euler(0, 0, -clock * 720f);
            arms.transform.localScale = Vector3.one * 3.4f * r * pulse;
            arms.color = OhColors.A(Color.white, 0.6f);

            core.transform.position = arms.transform.position;
            core.transform.rotation = Quaternion.Euler(0, 0, clock * 1000f);
            core.transform.localScale = Vector3.one * 1.9f * r;
            core.color = OhColors.A(SbNailFx.Ice, 0.55f);

            // The hole sits where the rotation began.
            hole.transform.position = new Vector3(anchor.x, anchor.y, 0f);
            hole.transform.rotation = Quaternion.Euler(0, 0, -clock * 900f);
            hole.transform.localScale = Vector3.one * (0.9f + 0.9f * tw) * r;
            hole.color = OhColors.A(Color.Lerp(Color.white, OhColors.Gold, 0.35f), 0.85f);

            Unwind(c, r, tw);
        }

        // Restores the body art once.
        private void Release()
        {
            // Guards against a second restore from LateUpdate, OnDisable and OnDestroy.
            if (released) return;
            released = true;
            // Nothing to restore unless Wring captured the rest pose.
            if (art != null && grabbed)
            {
                art.localScale = artScale;
                art.localPosition = artPos;
            }
        }

        /// <summary>
        /// died is false once Release has run, so the unravel plays only when disabling comes
        /// before LateUpdate's own release of a dead player.
        /// </summary>
        private void OnDisable()
        {
            // A trapped body that dies plays its unravel at its last spot.
            bool died = !released && player != null && player.data != null &&
                        player.data.dead;
            Release();
            if (died && grabbed)
                OhUnravel.Play(lastPos, anchor, Players.Radius(player), skin);
            // The sprites are only hidden here, so a component that becomes enabled again can
            // reuse them.
            if (arms != null) arms.enabled = false;
            if (core != null) core.enabled = false;
            if (hole != null) hole.enabled = false;
            foreach (var s in ribbons) if (s != null) s.enabled = false;
        }

        /// <summary>
        /// The sprite objects made in Build are destroyed together with the component.
        /// </summary>
        private void OnDestroy()
        {
            Release();
            if (arms != null) Destroy(arms.gameObject);
            if (core != null) Destroy(core.gameObject);
            if (hole != null) Destroy(hole.gameObject);
            foreach (var s in ribbons) if (s != null) Destroy(s.gameObject);
        }
    }
}
