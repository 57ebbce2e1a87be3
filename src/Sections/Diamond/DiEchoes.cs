/*
 * Runs the networked Echoes actions as static RPC handlers, plus the BOING pad component.
 * DiEchoStampRpc adds a timed DiGlyph to a live target, DiEchoBeat pulses a target's glyphs of one
 * kind, DiEchoFreeze drops enemy bullets near the owner, pins tanks near the stand and then weighs
 * down the target, and DiEchoPad spawns a DiPad at the given point. Each DiPad joins a shared
 * static list. Only the owner's local client tests contact with a pad. After a bounce or launch it
 * runs DiPadSquash locally and sends it to the other clients, and each client finds its matching
 * pad by owner ID and position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Util;
using StandverseCards.Core;

namespace StandverseCards.Sections.Diamond
{
    /// <summary>
    /// The Echoes card: one card, three actions in this order — 1) HOMING (auto, see
    /// <see cref="DiEchoHoming"/>), 2) the BOING pad, 3) FREEZE (a heavy mark on a foe, which also
    /// drops the enemy bullets around the user).
    /// </summary>
    public class DiEchoes : MonoBehaviour
    {
        // ---------------------------------------------------------------- sigils

        [UnboundRPC]
        public static void DiEchoStampRpc(int ownerID, int targetID, int kind, float seconds)
        {
            // A missing or dead target ends the RPC before any glyph or visual; a missing owner
            // only skips the stand animation.
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead) return;
            Player owner = Players.ById(ownerID);
            // The stamp rides the stand's own punch whenever the Spirit is up.
            if (owner != null && !StandSpirit.Play(owner, "stamp", 0.5f, target.transform.position - owner.transform.position, target))
            {
                // Reached when StandSpirit.Play returns false, so the spirit, if there is one,
                // just flashes instead.
                StandSpirit spirit = StandSpirit.Of(owner);
                if (spirit != null) spirit.Flash(0.5f);
            }
            // Every stamp adds a new component, so one player can carry several glyphs, even
            // several from the same owner.
            target.gameObject.AddComponent<DiGlyph>().Init(kind, seconds, ownerID);
            // Only the sound depends on visibility; the glyph has already been added.
            if (BodyVisibility.Visible(target))
            {
                // Boom plays at pitch 1.0, every other kind at 1.2.
                Sfx.Play("di_echo", 0.55f, kind == DiSound.Boom ? 1.0f : 1.2f);
            }
        }

        [UnboundRPC]
        public static void DiEchoBeat(int targetID, int kind)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead) return;
            // Pulses each glyph of this kind on the target, whoever stamped it.
            foreach (DiGlyph glyph in target.GetComponents<DiGlyph>())
            {
                if (glyph.Kind == kind) glyph.Pulse();
            }
            // A hidden body skips only the effects; the glyph pulse has already run.
            if (!BodyVisibility.Visible(target)) return;
            Vector2 at = target.transform.position;
            Color color = DiSound.Color(kind);
            // Sizzle gets sparks; every other kind gets two rings, the outer one wider for Boing
            // (3.4) than for the rest (2.6).
            if (kind == DiSound.Sizzle)
            {
                Fx.Sparks(at, Vector2.up, 120f, 7, 3f, 7f, DiColors.A(color, 0.95f), 0.35f, 0.12f);
                Sfx.Play("di_sizzle", 0.5f, Random.Range(0.9f, 1.1f));
            }
            else
            {
                Fx.Ring(at, 0.4f, kind == DiSound.Boing ? 3.4f : 2.6f, DiColors.A(color, 0.9f), 0.25f);
                Fx.Ring(at, 0.2f, 1.6f, new Color(1f, 1f, 1f, 0.7f), 0.18f);
                Sfx.Play(kind == DiSound.Boing ? "di_boing" : "di_echo", 0.75f, Random.Range(0.95f, 1.08f));
            }
        }

        // ---------------------------------------------------------------- freeze

        /// <summary>
        /// FREEZE: drops every enemy bullet within <c>bulletRadius</c> of the owner and pins nearby
        /// tanks, then weighs down the target (<see cref="DiHeavy"/>). <c>targetID == -1</c> casts it
        /// on no one.
        /// </summary>
        [UnboundRPC]
        public static void DiEchoFreeze(int ownerID, int targetID, float seconds, float weight, float bulletRadius)
        {
            // The owner's field effect runs apart from the target; a missing owner skips the drop
            // and the pin, but the target is still weighed down below.
            Player owner = Players.ById(ownerID);
            if (owner != null && owner.data != null)
            {
                Vector2 centre = owner.transform.position;
                // A bulletRadius of zero or less skips the bullet drop entirely.
                int froze = bulletRadius > 0f ? DropBullets(owner, centre, bulletRadius) : 0;
                // FREEZE pins the tanks near the stand too.
                int pinned = DiMissile.PinTanks(owner, StandSpirit.PositionOf(owner),
                                                Mathf.Max(2f, DiCfg.E3Range.Value),
                                                seconds);
                // The ring and log line appear only when at least one bullet or tank was affected.
                if (froze > 0 || pinned > 0)
                {
                    Fx.Ring(centre, bulletRadius * 2f, 0.3f, DiColors.A(DiColors.Moss, 0.7f), 0.3f);
                    DiLog.Once("freeze_drop", string.Format(
                        "Echoes Act 3: 3 FREEZE dropped {0} bullet(s) and pinned {1} tank(s).", froze, pinned));
                }
            }

            // A targetID of -1, an unknown ID or a dead target all take the empty-cast branch.
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead)
            {
                // An empty freeze still reads as an action: a snap of the fist and a dull thud.
                if (owner != null)
                {
                    // The empty cast aims along the owner's aim direction, or to the right when
                    // the owner has no data.
                    StandSpirit.Play(owner, "freeze", 0.5f,
                        owner.data != null ? (Vector2)owner.data.aimDirection : Vector2.right);
                }
                Sfx.Play("di_freeze", 0.7f, 1.1f);
                return;
            }
            // The heavy mark is applied before any animation, so it lands even when the owner is
            // unknown.
            DiHeavy.Apply(target, ownerID, seconds, weight);
            if (owner != null && !StandSpirit.Play(owner, "freeze", 0.5f, target.transform.position - owner.transform.position, target))
            {
                // The Spirit could not play the move: strike at the target instead.
                StandSpirit spirit = StandSpirit.Of(owner);
                // Fallback when the spirit cannot play the freeze move: a 0.3 strike at the
                // target, if a spirit exists.
                if (spirit != null) spirit.StrikeAt(target, 0.3f);
            }
            if (!BodyVisibility.Visible(target)) return;
            Vector2 at = target.transform.position;
            Fx.Flash(at, 3.0f, DiColors.A(DiColors.Moss, 0.8f), 0.18f);
            Fx.Ring(at, 3.2f, 0.4f, DiColors.A(DiColors.Moss, 0.9f), 0.3f);
            DiFx.Pop("di_glyph_freeze", at + Vector2.up * 1.6f, 1.8f, Color.white, 0.8f);
            Sfx.Play("di_freeze", 0.9f, 1.0f);
            Fx.Shake(Vector2.down * 0.9f);
        }

        /// <summary>Knocks every enemy bullet within <paramref name="radius"/> of <paramref name="at"/> downward
        /// and returns how many were hit.</summary>
        private static int DropBullets(Player owner, Vector2 at, float radius)
        {
            int froze = 0;
            foreach (StandverseCards.Core.Bullets.Entry live in StandverseCards.Core.Bullets.All())
            {
                if (live.Go == null || live.Move == null) continue;
                if (!StandverseCards.Core.Bullets.IsEnemyOf(live, owner)) continue;
                if (Vector2.Distance(live.Go.transform.position, at) > radius) continue;
                Vector3 v = live.Move.velocity;
                // Horizontal speed keeps 15%; vertical speed loses any upward part and gains 30
                // downward. Example: (20, 10) becomes (3, -30), and (20, -5) becomes (3, -35).
                live.Move.velocity = new Vector3(v.x * 0.15f, Mathf.Min(v.y, 0f) - 30f, v.z);
                Fx.Spark(live.Go.transform.position, Vector2.down * 6f, 0.14f, DiColors.A(DiColors.Moss, 0.9f), 0.3f, 18);
                // The count lets DiEchoFreeze decide whether to show its ring and log line.
                froze++;
            }
            return froze;
        }

        // ---------------------------------------------------------------- pads

        [UnboundRPC]
        public static void DiEchoPad(int ownerID, float x, float y, float seconds)
        {
            Player owner = Players.ById(ownerID);
            // A pad is never created for a missing or dead owner.
            if (owner == null || owner.data == null || owner.data.dead) return;
            // The pad is a standalone object; DiPad.Update destroys it on expiry.
            GameObject pad = new GameObject("SV_DiBoingPad");
            pad.AddComponent<DiPad>().Init(owner, new Vector2(x, y), seconds);
            // The stamp animation points from the owner toward the pad point.
            StandSpirit.Play(owner, "stamp", 0.45f, new Vector2(x, y) - (Vector2)owner.transform.position);
            if (!BodyVisibility.Visible(owner)) return;
            Fx.Ring(new Vector2(x, y), 0.2f, 2.4f, DiColors.A(DiColors.Teal, 0.85f), 0.25f);
            Sfx.Play("di_boing", 0.6f, 0.9f);
        }
    }

    /// <summary>A BOING pad: the owner bounces off it; enemies that step on it are launched and hurt.</summary>
    public class DiPad : MonoBehaviour
    {
        /// <summary>
        /// Per playerID, the time before which this pad ignores that player; Check sets it 0.45 s
        /// ahead.
        /// </summary>
        private readonly Dictionary<int, float> nextFor = new Dictionary<int, float>();
        /// <summary>
        /// Registry of live pads, filled in Init and emptied in OnDestroy, that DiPadSquash and
        /// ClearAll walk.
        /// </summary>
        private static readonly List<DiPad> All = new List<DiPad>();
        private Player owner;
        private Vector2 at;
        private float until;
        private float born;
        /// <summary>
        /// Starts far in the past so the pad shows no squash when it spawns.
        /// </summary>
        private float squashAt = -10f;
        private SpriteRenderer glyph;
        private SpriteRenderer ring;

        /// <summary>
        /// Must run right after AddComponent; without an owner the first Update destroys the pad.
        /// </summary>
        internal void Init(Player p, Vector2 pos, float seconds)
        {
            owner = p;
            at = pos;
            born = StandverseCards.Cutscene.Cine.Now;
            until = StandverseCards.Cutscene.Cine.Now + seconds;
            All.Add(this);
            ring = Fx.MakeSprite("SV_DiPadRing", Fx.RingSprite, DiColors.A(DiColors.Teal, 0.6f), 15);
            glyph = Fx.MakeSprite("SV_DiPad", Fx.Sprite("di_glyph_boing", 0.5f, 0.5f)
                        ?? Visuals.StarSprite, Color.white, 16);
        }

        /// <summary>
        /// Destroys from a copy, then clears the list.
        /// </summary>
        internal static void ClearAll()
        {
            foreach (DiPad p in All.ToArray()) if (p != null) Destroy(p.gameObject);
            All.Clear();
        }

        private void Update()
        {
            // The pad removes itself once expired, or when its owner is gone, has no data or is
            // inactive.
            if (owner == null || StandverseCards.Cutscene.Cine.Now >= until || owner.data == null || !owner.gameObject.activeInHierarchy)
            {
                Destroy(gameObject);
                return;
            }
            // Pad radius is held to 0.4–4 whatever the config says.
            float r = Mathf.Clamp(DiCfg.E2PadRadius.Value, 0.4f, 4f);
            // Only the owner's local client tests contact, and not while the owner is frozen or
            // dead; other clients just draw the pad and react to squash RPCs.
            if (Players.IsLocal(owner.data) && !TimeStop.IsFrozen(owner) && !owner.data.dead) Check(r);
            // Ramps 0 to 1 over the first 0.15 s and back to 0 over the last 0.25 s. For example,
            // 0.075 s after spawning a 5 s pad gives 0.5.
            float grow = Mathf.Clamp01((StandverseCards.Cutscene.Cine.Now - born) / 0.15f) * Mathf.Clamp01((until - StandverseCards.Cutscene.Cine.Now) / 0.25f);
            // The hop: the glyph squashes for the first moments after a kick slams.
            float squash = Mathf.Clamp01(1f - (StandverseCards.Cutscene.Cine.Now - squashAt) / 0.25f);
            // At full squash the glyph lifts 0.1 and scales to 1.25 times the width and 0.65 times
            // the height, easing back over 0.25 s.
            glyph.transform.position = new Vector3(at.x, at.y + 0.18f + 0.1f * squash, 0f);
            glyph.transform.localScale = new Vector3(r * 1.5f * (1f + 0.25f * squash), r * 1.5f * (1f - 0.35f * squash), 1f) * grow;
            glyph.transform.rotation = Quaternion.Euler(0f, 0f, 4f * Mathf.Sin(StandverseCards.Cutscene.Cine.Now * 6f));
            ring.transform.position = new Vector3(at.x, at.y, 0f);
            // The ring is drawn as a flat ellipse, 2.2r wide and 0.7r tall.
            ring.transform.localScale = new Vector3(r * 2.2f, r * 0.7f, 1f) * grow;
        }

        private void Check(float rad)
        {
            if (PlayerManager.instance == null || PlayerManager.instance.players == null) return;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p == null || p.data == null || p.data.dead || !p.gameObject.activeInHierarchy) continue;
                Vector2 pp = p.transform.position;
                float body = Players.Radius(p);
                // Horizontal overlap: the centre must be within the pad radius plus half the body
                // radius.
                if (Mathf.Abs(pp.x - at.x) > rad + body * 0.5f) continue;
                // Vertical band runs from 0.4 below to 0.9 above the pad point, widened by the
                // body radius on each side.
                if (pp.y - body > at.y + 0.9f || pp.y + body < at.y - 0.4f) continue;
                if (nextFor.TryGetValue(p.playerID, out float ok) && StandverseCards.Cutscene.Cine.Now < ok) continue;
                // The cooldown is set before the owner and team checks, so a teammate or frozen
                // foe standing on the pad also spends it.
                nextFor[p.playerID] = StandverseCards.Cutscene.Cine.Now + 0.45f;
                if (p == owner)
                {
                    // The owner's bounce is never weaker than 4.
                    DiNet.SelfBounce(p, Mathf.Max(4f, DiCfg.E2PadBounce.Value));
                    DiPadSquash(owner.playerID, at.x, at.y);
                    DiLog.Once("pad_self", "Echoes Act 2: the user bounced on a BOING pad for the first time.");
                }
                else
                {
                    // Teammates and time-frozen foes pass over the pad; the continue also skips
                    // the squash RPC.
                    if (p.teamID == owner.teamID || TimeStop.IsFrozen(p)) continue;
                    // Pushes 3 sideways away from the pad centre (Mathf.Sign gives 1 at exactly
                    // zero, so dead centre goes right), and at least 4 upward.
                    DiNet.Launch(p, new Vector2(Mathf.Sign(pp.x - at.x) * 3f, Mathf.Max(4f, DiCfg.E2PadLaunch.Value)), 0.6f);
                    // A blocking foe is still launched but takes no damage.
                    if (!DiAim.Blocking(p))
                    {
                        DiNet.Damage(owner, p, Vector2.up, Mathf.Max(0f, DiCfg.E2PadDamage.Value) * DiAim.Scale(owner));
                    }
                    DiPadSquash(owner.playerID, at.x, at.y);
                    DiLog.Once("pad_foe", string.Format("Echoes Act 2: a BOING pad launched player {0}.", p.playerID));
                }
                // The local squash has already run, so this sends it only to the other clients.
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(DiPad), nameof(DiPadSquash), owner.playerID, at.x, at.y);
            }
        }

        [UnboundRPC]
        public static void DiPadSquash(int ownerID, float x, float y)
        {
            foreach (DiPad p in All)
            {
                if (p == null || p.owner == null || p.owner.playerID != ownerID) continue;
                // A pad matches when it lies within 0.1 units of the given point (squared distance
                // 0.01).
                if ((p.at - new Vector2(x, y)).sqrMagnitude > 0.01f) continue;
                p.squashAt = StandverseCards.Cutscene.Cine.Now;
            }
            // The ring and sound play even if no pad matched.
            Fx.Ring(new Vector2(x, y), 0.3f, 2.6f, DiColors.A(DiColors.Teal, 0.85f), 0.22f);
            Sfx.Play("di_boing", 0.75f, Random.Range(1.0f, 1.15f));
        }

        private void OnDestroy()
        {
            // Leaves the registry and destroys the two sprite objects Init created.
            All.Remove(this);
            if (glyph != null) Destroy(glyph.gameObject);
            if (ring != null) Destroy(ring.gameObject);
        }
    }
}
