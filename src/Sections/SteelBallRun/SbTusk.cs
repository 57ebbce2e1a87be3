using System;
using System.Collections.Generic;
using StandverseCards.Core;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Util;
using StandverseCards.Weapons;
namespace StandverseCards.Sections.SteelBallRun
{
    // TUSK -- the gun fires spinning nails instead of bullets.
    // Act1: a nail that connects drills- extra ticks of damage poured into the struck player.
    // Act2: nails that miss dig spin holes into the surface they hit, and the hole crawls along it
    //         after the nearest player.
    internal static class SbTusk
    {
        internal static event Action<Player> NailLanded;

        internal static float NailMult => Mathf.Clamp(SbP7Cfg.T1NailDamage.Value, 0.2f, 2f);
        internal static int Nails => Mathf.Clamp(SbP7Cfg.T1Nails.Value, 3, 30);

        // ---- voice clips, rate-limited per player
        internal static void ShotClip(Player owner, Vector2 dir, int tier)
        {
            if (owner == null || !Ready(owner, 0.28f)) return;
            StandverseCards.Core.StandSpirit.Play(owner, "nail_shot", tier >= 3 ? 0.32f : 0.26f, dir, null);
        }
        internal static void HoleClip(Player owner, Vector2 at)
        {
            // Holes stay silent while the fourth form rides.
            if (owner == null || Tier(owner) < 2 || Act4Rides(owner) || !Ready(owner, 0.5f)) return;
            StandverseCards.Core.StandSpirit.Play(owner, "spin_hole", 0.45f, at - (Vector2)owner.transform.position, null);
        }
        static readonly Dictionary<int, float> NextClip = new Dictionary<int, float>();
        static bool Ready(Player p, float gap)
        {
            // A player with no entry reads 0, so the first clip always plays.
            float w; NextClip.TryGetValue(p.playerID, out w);
            if (Time.time < w) return false;
            // The gap starts only when a clip actually plays. Refused calls do not push it back.
            NextClip[p.playerID] = Time.time + gap;
            return true;
        }

        // ---- the act that actually rides ----
        internal static int NailTier(Player p) => Act4Rides(p) ? 4 : Tier(p);
        internal static bool LeavesHoles(Player p) => Tier(p) >= 2;
        // the card tier plus any acts granted elsewhere, capped at 3
        internal static int Tier(Player p)
        {
            int card = CardTier(p);
            // A player without the card gets tier 0 even if acts are granted elsewhere. With card
            // tier 1 and two granted acts the result is min(3, 1+2) = 3.
            return card <= 0 ? 0 : Mathf.Min(3, card + SbHoly.TuskActs(p));
        }
        internal static int CardTier(Player p)
        {
            if (p == null) return 0;
            // highest act first; an evolved card does not count
            if (p.GetComponent<SbTuskAct3Effect>() != null && !SbHoly.GrantedTuskAct3(p) && !StandRules.Evolved(p, "Tusk Act 3")) return 3;
            if (p.GetComponent<SbTuskAct2Effect>() != null && !StandRules.Evolved(p, "Tusk Act 2")) return 2;
            if (p.GetComponent<SbTuskAct1Effect>() != null && !StandRules.Evolved(p, "Tusk Act 1")) return 1;
            return 0;
        }

        // the fourth form: Act1 is held and a later upgrade rooted in Act1 (other than Act2/Act3) is in hand
        internal static bool Act4Rides(Player p)
        {
            // This needs only the Act 1 effect, not Tier. It can therefore be true while the card
            // tier is 0 because Act 1 was evolved.
            return p != null
                && p.GetComponent<SbTuskAct1Effect>() != null
                && EvolvedElsewhere(p);
        }
        static bool EvolvedElsewhere(Player p)
        {
            if (p.data == null || p.data.currentCards == null) return false;
            foreach (CardInfo c in p.data.currentCards)
            {
                if (c == null || !StandRules.IsUpgrade(c.cardName)) continue;
                switch (c.cardName)
                {
                    // Act 2 and Act 3 are Act 1's own steps, so they never count as the fourth
                    // form.
                    case "Tusk Act 2":
                    case "Tusk Act 3":
                        continue;
                }
                if (StandRules.RootOf(c.cardName) == "Tusk Act 1") return true;
            }
            return false;
        }

        // ---- number ----
        internal static int DrillTicks(int tier) => Mathf.Clamp(tier >= 3 ? SbCfg.T3DrillTicks.Value : tier == 2 ? SbCfg.T2DrillTicks.Value : SbCfg.T1DrillTicks.Value, 0, 12);
        // and the tint of the whole act, carried to the client so the drill and the holes read its colour
        internal static Color Tint(int tier) => SbNailFx.Tint(tier);

        // ---------------- effects ----------------
        // tells listeners that one of the owner's nails landed
        internal static void RaiseNailLanded(Player owner) { if (owner != null && NailLanded != null) try { NailLanded(owner); } catch (Exception e) { SbLog.Warn("nail_landed", "Nail landed listener: " + e.Message); } }

        // a nail struck a player: it drills.
        internal static void OnNailHit(Player owner, Player target, int tier, Vector2 vel) { if (owner == null || target == null || TimeStop.IsFrozen(owner)) return; int ticks = DrillTicks(tier); if (ticks <= 0) return; float power = Mathf.Max(0f, SbCfg.T1DrillDamage.Value) * SbAim.DamageScale(owner); SbDrill.Start(owner, target, ticks, power, SbCfg.T1DrillInterval.Value, vel, Tint(tier)); SbLog.Once("tusk_drill", string.Format("Tusk Act {0}: nail drilling player {1} ({2} ticks of {3:0.#}).", tier, target.playerID, ticks, power)); }

        // a nail struck a surface. A2 opens a spin hole in it, which then travels.
        internal static void OnNailMiss(Player owner, Vector2 at, Vector2 normal, int tier)
        {
            if (tier < 2 || owner == null || owner.data == null || owner.data.dead || TimeStop.IsFrozen(owner)) return;
            // the fourth form only leaves holes when the act itself does
            if (tier >= 4 && !LeavesHoles(owner)) return;
            // Per-owner cooldown between holes. A missing entry reads 0, so the first hole is
            // never delayed.
            float nx; NextHole.TryGetValue(owner.playerID, out nx); if (Time.time < nx) return;
            // The cap is read at least as 1, so a zero or negative setting still allows one hole.
            if (SbOrb.Count(owner, SbOrbKind.SpinHole) >= Mathf.Max(1, SbCfg.T2HoleMax.Value)) return;
            // A zero or near-zero normal falls back to up, so the hole and the search point still
            // get a direction.
            Vector2 n = normal.sqrMagnitude > 0.01f ? normal.normalized : Vector2.up;
            Player near = SbAim.Nearest(owner, at + n * 0.45f, 45f);
            // With no player within 45 units, no hole opens and the cooldown is not spent.
            if (near == null) return;
            NextHole[owner.playerID] = Time.time + Mathf.Max(0.05f, SbCfg.T2HoleEvery.Value);
            SbOrb.Launch(owner, SbOrbKind.SpinHole, at, n, near);
            SbLog.Once("tusk_hole", string.Format("Tusk Act {0}: a spin hole opened in the surface at ({1:0.#},{2:0.#}) and crawls along it after player {3}.", tier, at.x, at.y, near.playerID));
        }
        static readonly Dictionary<int, float> NextHole = new Dictionary<int, float>();

        /// <summary>
        /// Both tables are keyed by playerID and only ever grow, so they are emptied here.
        /// </summary>
        internal static void Clear() { NextHole.Clear(); NextClip.Clear(); }
    }

    // ---------- the gun in TUSK's hand: a white glove on the GRIP, with a small glint out in front ----------
    // The hand takes the SHOT pose, a faint translucent glint sits at the barrel tip, and a drill-tip disk
    // spins over the muzzle, faster during the wind-up after a shot.
    public class SbTuskAct1Effect : MonoBehaviour
    {
        Player player; CharacterData data; WeaponHud hud;
        SpriteRenderer hand, glint; SpriteRenderer tipSpin; float tipAngle;
        const float TipSpinSpeed = 150f; // idle degrees per second
        const float WindTime = 0.35f; // seconds of wind-up after a shot
        Transform grip; Gun gripGun;
        float clock;
        void Awake() { player = GetComponent<Player>(); data = GetComponent<CharacterData>(); }
        void Start() { hud = WeaponKit.Claim(player, "Tusk Act 1", 1, SbColors.A(SbNailFx.Pip, 0.95f), 3, 1, this, false, true, 0); SbLog.Once("tusk_claim", string.Format("Tusk Act 1 took the gun (nail pips, {0} nails, x{1:0.##} damage).", SbTusk.Nails, SbTusk.NailMult)); }
        void OnDestroy()
        {
            WeaponKit.Release(player, "Tusk Act 1");
            if (hand) Destroy(hand.gameObject);
            if (glint) Destroy(glint.gameObject);
            if (tipSpin) Destroy(tipSpin.gameObject);
        }
        /// <summary>
        /// Only hides the sprites. OnDestroy frees them and the claimed gun.
        /// </summary>
        void OnDisable() { if (hand) hand.enabled = false; if (glint) glint.enabled = false; if (tipSpin) tipSpin.enabled = false; }

        void LateUpdate()
        {
            Gun gun = SbAim.GunOf(player);
            // Hidden whenever the player is dead or invisible or the gun is inactive. The sprites
            // are still created below, so they exist before the first shown frame.
            bool show = data != null && !data.dead && gun != null && gun.gameObject.activeInHierarchy && StandverseCards.Core.BodyVisibility.Visible(player);
            // the current tier's colour tints the hud and the glint
            int wearTier = SbTusk.Act4Rides(player) ? 4 : Mathf.Max(1, SbTusk.Tier(player));
            Color wear = SbTusk.Tint(wearTier);
            // the hand + glint sit on the GRIP's world position with the barrel's angle
            if (hud != null) hud.Show(show).Tint(SbColors.A(wear, 0.95f));
            if (!hand)
            {
                hand = Fx.MakeSprite("SV_SbTuskHand", Fx.Sprite("sb_finger", 0.18f, 0.5f) ?? Visuals.DotSprite, Color.white, 6);
                glint = Fx.MakeSprite("SV_SbTuskGlint", Visuals.GlowSprite, SbColors.A(wear, 0.35f), 5);
                // the gun's muzzle has its OWN spinning drill-tip disk while TUSK is held
                var drill = Fx.Sprite("sb_nailspin", 0.5f, 0.5f);
                if (drill != null) tipSpin = Fx.MakeSprite("SV_SbTuskTipSpin", drill, SbColors.A(SbNailFx.Ice, 0.5f), 7);
            }
            hand.enabled = show; glint.enabled = show;
            if (tipSpin != null) tipSpin.enabled = show;
            if (!show) return;
            clock += Time.deltaTime;
            Vector2 dir = gun.shootPosition != null ? (Vector2)gun.shootPosition.forward : Vector2.right;
            if (dir.sqrMagnitude < 0.01f) dir = Vector2.right;
            dir.Normalize();
            float ang = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            // Sizes are authored for a scale of 1.24, so a player at that scale draws at factor 1.
            float f = SbAim.Scale(player) / 1.24f;
            // the SHOT pose on the grip
            if (gripGun != gun) { gripGun = gun; grip = gun.transform.Find("Spring/Handle"); }
            Vector2 g = grip != null ? (Vector2)grip.position : (Vector2)gun.transform.position;
            hand.transform.position = new Vector3(g.x, g.y, 0f);
            hand.transform.rotation = Quaternion.Euler(0f, 0f, ang);
            // Flipping Y when aiming left keeps the hand upright instead of drawn upside down.
            hand.transform.localScale = new Vector3(0.7f * f, (dir.x < 0f ? -0.7f : 0.7f) * f, 1f);
            // the softened glint: translucent pulsing bubble at the barrel tip
            Vector2 tip = g + dir * 0.58f * f;
            glint.transform.position = new Vector3(tip.x, tip.y, 0f);
            glint.transform.localScale = Vector3.one * (0.55f + 0.06f * Mathf.Sin(clock * 6f)) * f;
            glint.color = SbColors.A(wear, 0.32f);
            // the drill-tip disk spins slow at idle, whips around over the wind-up after a shot
            if (tipSpin == null) return;
            float since = gun.sinceAttack;
            // Wind runs from 1 just after a shot down to 0 at WindTime. Halfway, at 0.175 s, it is
            // 0.5. Negative sinceAttack counts as no wind.
            float wind = since >= 0f && since < WindTime ? 1f - since / WindTime : 0f;
            tipAngle -= Mathf.Lerp(TipSpinSpeed, SbNailFx.SpinRate(wearTier), wind) * Time.deltaTime;
            tipSpin.transform.position = new Vector3(tip.x, tip.y, 0f);
            tipSpin.transform.rotation = Quaternion.Euler(0f, 0f, tipAngle);
            tipSpin.transform.localScale = Vector3.one * (0.26f + 0.20f * wind) * f;
            tipSpin.color = SbColors.A(SbNailFx.Ice, 0.4f + 0.35f * wind);
        }
    }

    // ---------- Act2: the tier MARKER ----------
    public class SbTuskAct2Effect : MonoBehaviour { }

    // ---------- drill ----------
    // After a nail HITS, its tip keeps drilling- extra ticks of damage on the struck player.
    // Several nails from the same owner on the same player do NOT stack their drills- they refresh ONE
    // drill to the larger remaining count.
    internal static class SbDrill
    {
        sealed class Run { public Player Owner, Target; public int Left; public float Damage, Gap, Next; public Vector2 Dir; }
        static readonly Dictionary<long, Run> Runs = new Dictionary<long, Run>();
        static readonly List<long> Done = new List<long>();

        internal static void Start(Player owner, Player target, int ticks, float damage, float gap, Vector2 dir, Color tint)
        {
            // Packs owner and target into one key, so each owner-target pair has at most one
            // drill. With owner 2 and target 5 the key is 2*4096+5 = 8197. The scheme only stays
            // distinct while player IDs are below 4096.
            long key = owner.playerID * 4096L + target.playerID;
            Run r;
            // A second nail on a live drill refreshes it to the larger tick count and damage
            // instead of stacking. The gap, the next tick time and the direction stay those of the
            // first nail. No new visual is sent.
            if (Runs.TryGetValue(key, out r)) { r.Left = Mathf.Max(r.Left, ticks); r.Damage = Mathf.Max(r.Damage, damage); return; }
            float g = Mathf.Clamp(gap, 0.05f, 1f);
            Runs[key] = new Run { Owner = owner, Target = target, Left = ticks, Damage = damage, Gap = g, Next = Time.time + g, Dir = dir };
            // the visual starts once, when a new drill begins; the client RPC is fire-and-forget.
            float fx = ticks * g + 0.1f;
            SbDrillFx(target.playerID, fx, tint.r, tint.g, tint.b);
            // The local call comes first so the sender sees the ring too, since RPC_Others skips
            // the caller.
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbDrillVisual), nameof(SbDrillVisual.SbDrillFxRpc), target.playerID, fx, tint.r, tint.g, tint.b);
        }

        // the local half of the drill visual
        static void SbDrillFx(int targetID, float secs, float r, float g, float b)
        { SbDrillVisual.SbDrillFxRpc(targetID, secs, r, g, b); }

        internal static void Tick()
        {
            if (Runs.Count == 0) return;
            float now = Time.time;
            Done.Clear();
            foreach (KeyValuePair<long, Run> kv in Runs)
            {
                Run r = kv.Value;
                // Drills whose owner or target is gone, whose target died, or that ran out of
                // ticks are only collected here. They are removed after the loop, because the
                // dictionary cannot be changed while it is enumerated.
                if (r.Owner == null || r.Target == null || r.Target.data == null || r.Target.data.dead || r.Left <= 0) { Done.Add(kv.Key); continue; }
                // A frozen owner pauses the drill without spending ticks. Next is not advanced, so
                // the tick fires at once when time resumes.
                if (now < r.Next || TimeStop.IsFrozen(r.Owner)) continue;
                r.Next = now + r.Gap;
                r.Left--;
                SbNet.Damage(r.Owner, r.Target, r.Damage, r.Dir, false);
            }
            foreach (long k in Done) Runs.Remove(k);
        }

        internal static void Clear() { Runs.Clear(); }

        // Cancel that owner's drill on that target.
        internal static void Stop(Player owner, Player target)
        {
            if (owner == null || target == null) return;
            Runs.Remove(owner.playerID * 4096L + target.playerID);
        }
    }

    // ---------- the drill, shown: a tinted ring spinning around the struck player + sparks circling ----------
    public class SbDrillVisual : MonoBehaviour
    {
        Player player; float until; float timer, clock; SpriteRenderer ring;
        Color tint = SbNailFx.Tint(1);

        // CLIENT half of the networked drill RPC: the struck player wears a spinning tint ring + circling sparks.
        [UnboundLib.Networking.UnboundRPC]
        public static void SbDrillFxRpc(int targetID, float seconds, float r, float g, float b)
        {
            Player p = Players.ById(targetID);
            if (p == null || p.data == null || p.data.dead || !p.gameObject.activeInHierarchy) return;
            SbDrillVisual v = p.GetComponent<SbDrillVisual>();
            if (v == null) v = p.gameObject.AddComponent<SbDrillVisual>();
            v.player = p;
            v.tint = new Color(r, g, b, 1f);
            // Overlapping drills extend the visual to the later end rather than cutting it short.
            v.until = Mathf.Max(v.until, Time.time + Mathf.Clamp(seconds, 0.1f, 3f));
            Sfx.Play("sb_drill", 0.55f, UnityEngine.Random.Range(0.95f, 1.1f));
        }

        void Update()
        {
            // The component removes itself once the visual expires. A later RPC adds a fresh one.
            if (player == null || Time.time >= until) { Destroy(this); return; }
            if (ring == null) ring = Fx.MakeSprite("SV_SbDrillRing", Fx.Sprite("sb_hole", 0.5f, 0.5f) ?? Fx.RingSprite, Color.white, 18);
            bool show = BodyVisibility.Visible(player);
            ring.enabled = show;
            if (!show) return;
            clock += Time.deltaTime;
            Vector2 at = player.transform.position;
            float r = Players.Radius(player) * 2.4f * (1f + 0.08f * Mathf.Sin(clock * 30f));
            ring.transform.position = new Vector3(at.x, at.y, 0f);
            ring.transform.localScale = new Vector3(r, r, 1f);
            ring.transform.rotation = Quaternion.Euler(0f, 0f, -clock * 900f);
            ring.color = SbColors.A(Color.Lerp(Color.white, tint, 0.3f), 0.85f);
            timer -= Time.deltaTime;
            if (timer > 0f) return;
            // A spark is spawned about every 0.03 s while the ring is shown.
            timer = 0.03f;
            float a = clock * 25f;
            Vector2 off = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
            Fx.Spark(at + off * r * 0.45f, new Vector2(-off.y, off.x) * 9f, 0.10f, SbColors.A(SbColors.Gold, 0.95f), 0.18f, 17);
        }

        /// <summary>
        /// Zeroing until makes a re-enabled component expire on its next Update instead of resuming
        /// an old ring.
        /// </summary>
        void OnDisable() { if (ring) Destroy(ring.gameObject); ring = null; until = 0f; }
        void OnDestroy() { if (ring) Destroy(ring.gameObject); }
    }
}
