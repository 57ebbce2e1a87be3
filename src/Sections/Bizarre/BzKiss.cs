using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>
    /// Kiss: the next hit slaps a sticker on the target. BzKiDelay seconds later, unless the owner's
    /// time is stopped, the sticker snaps back and deals a BzKiShare of the hit again as true damage
    /// (capped by BzKiMaxSnap), with BzKiJolt of knockback. One sticker per victim.
    /// </summary>
    public class BzKiss : MonoBehaviour
    {
        /// <summary>
        /// This list holds every live instance for Tick and ResetAll to walk.
        /// </summary>
        internal static readonly List<BzKiss> All = new List<BzKiss>();
        private readonly List<Sticker> stickers = new List<Sticker>();
        private Player player;

        private sealed class Sticker
        {
            public Player Target;
            public float Due;
            public float Damage;
            public Vector2 Dir;
        }

        private void Awake()
        {
            player = GetComponent<Player>();
            All.Add(this);
            BzLive.Add();
        }

        private void OnDestroy()
        {
            All.Remove(this);
            BzLive.Remove();
            stickers.Clear();
        }

        /// <summary>
        /// Clearing the stickers cancels pending snaps, for example between rounds.
        /// </summary>
        internal static void ResetAll()
        {
            foreach (var k in All)
                if (k != null)
                    k.stickers.Clear();
        }

        // ------------------------------------------------------------------ marking

        // The hit itself lands normally; the sticker adds a delayed second blow.
        internal void OnHit(Player owner, Player target, Vector2 point, float damage)
        {
            // A zero hit, or a hit while the owner's time is stopped, leaves no sticker.
            if (damage <= 0f || TimeStop.IsFrozen(owner))
                return;
            // A victim who already carries a sticker keeps the first one, with its damage and due
            // time, and later hits are ignored.
            foreach (var s in stickers)
                if (s.Target == target)
                    return;  // one sticker per victim
            float delay = Mathf.Clamp(BzCfg.KiDelay.Value, 0.2f, 4f);
            Vector2 d = (Vector2)target.transform.position - point;
            stickers.Add(new Sticker
            {
                Target = target,
                Due = Time.time + delay,
                Damage = damage,
                Dir = d.sqrMagnitude > 0.0001f ? d.normalized : Vector2.up,
            });
            // The offset is clamped to 0.6 per axis so the sticker stays on the body.
            float ox = Mathf.Clamp(point.x - target.transform.position.x, -0.6f, 0.6f);
            float oy = Mathf.Clamp(point.y - target.transform.position.y, -0.6f, 0.6f);
            // The method runs locally and is sent to the others, so every client, the sender
            // included, shows the sticker.
            BzKiStickRpc(target.playerID, ox, oy, delay);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(BzKiss), nameof(BzKiStickRpc), target.playerID, ox, oy, delay);
            BzLog.Once("ki_stick", "Kiss: first sticker slapped on a foe.");
        }

        [UnboundRPC]
        public static void BzKiStickRpc(int targetID, float ox, float oy, float seconds)
        {
            Player t = Players.ById(targetID);
            if (t == null || t.data == null || t.data.dead)
                return;
            BzStickerFx.Show(t, new Vector2(ox, oy), seconds);
            Sfx.Play("bz_kiss", 0.75f, UnityEngine.Random.Range(0.95f, 1.1f), 0f);
        }

        // ------------------------------------------------------------------ snapping back

        // Due stickers on living victims snap back; stickers on victims that are gone are dropped.
        internal static void Tick()
        {
            // Tick is called every frame, so it returns at once when no instance exists.
            if (All.Count == 0)
                return;
            float now = Time.time;
            foreach (var k in All)
            {
                if (k == null || k.stickers.Count == 0)
                    continue;
                // The loop runs backwards so RemoveAt does not skip the following sticker.
                for (int i = k.stickers.Count - 1; i >= 0; i--)
                {
                    Sticker s = k.stickers[i];
                    if (s.Target == null || s.Target.data == null || s.Target.data.dead
                        || !s.Target.gameObject.activeInHierarchy)
                    {
                        k.stickers.RemoveAt(i);     // victim gone: drop the sticker
                        continue;
                    }
                    // Time keeps running while the owner is frozen, so an overdue sticker snaps on
                    // the first tick after the freeze ends.
                    if (now < s.Due || TimeStop.IsFrozen(k.player))
                        continue;                    // paused while the owner's time is stopped
                    // The sticker is removed before Snap, so it cannot fire twice even if Snap
                    // returns early.
                    k.stickers.RemoveAt(i);          // one snap per sticker
                    k.Snap(s);
                }
            }
        }

        // Deals the capped share of the original hit as true damage and knocks the victim back.
        private void Snap(Sticker s)
        {
            // A dead owner deals nothing, and the sticker was already removed by Tick, so it is
            // simply lost.
            if (player == null || player.data == null || player.data.dead)
                return;
            // The snap deals the smaller of the share and the cap. For example, 40 damage at a 0.5
            // share gives 20, and a KiMaxSnap of 15 lowers it to 15.
            float cap = Mathf.Min(Mathf.Max(0f, BzCfg.KiMaxSnap.Value),
                s.Damage * Mathf.Clamp(BzCfg.KiShare.Value, 0f, 2f));
            BzNet.TrueDamage(s.Target, player, s.Dir, cap);
            float jolt = Mathf.Clamp(BzCfg.KiJolt.Value, 0f, 25f);
            if (jolt > 0f)
                BzNet.Launch(s.Target, (s.Dir + Vector2.up * 0.5f).normalized * jolt, 0.25f, false, true);
            BzKiSnapRpc(s.Target.playerID);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(BzKiss), nameof(BzKiSnapRpc), s.Target.playerID);
            BzLog.Once("ki_snap", $"Kiss: first sticker snapped back ({cap:0} unblockable damage).");
        }

        [UnboundRPC]
        public static void BzKiSnapRpc(int targetID)
        {
            Player t = Players.ById(targetID);
            if (t == null)
                return;
            var fx = t.GetComponent<BzStickerFx>();
            if (fx != null)
                fx.Peel();
            // The peel runs before this check, so the sticker goes even on an inactive body. Only
            // the burst effects need it active.
            if (!t.gameObject.activeInHierarchy)
                return;
            Vector2 p = t.transform.position;
            Fx.Ring(p, 2.4f, 0.3f, BzColors.A(BzColors.Kiss, 0.9f), 0.18f);
            Fx.Flash(p, 2.2f, BzColors.A(Color.white, 0.7f), 0.12f);
            Fx.Sparks(p, Vector2.up, 360f, 12, 4f, 11f, BzColors.A(BzColors.Kiss, 0.95f), 0.3f, 0.13f);
            Fx.Shake(Vector2.up * 0.5f);
            Sfx.Play("bz_snap", 0.95f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
        }
    }

    /// <summary>
    /// The sticker on the victim: a card bobbing on the body for the whole window and a glow ghost
    /// drifting out just after, both hidden while the body is hidden. Removed on peel or timeout.
    /// </summary>
    public class BzStickerFx : MonoBehaviour
    {
        private Player player;
        private float born, until;
        private Vector2 offset;
        private SpriteRenderer sticker, ghost;

        internal static void Show(Player p, Vector2 offset, float seconds)
        {
            // The component and its sprites are reused per victim. A second Show restarts the
            // timer and moves the offset without making new sprites.
            var fx = p.GetComponent<BzStickerFx>() ?? p.gameObject.AddComponent<BzStickerFx>();
            fx.player = p;
            fx.offset = offset;
            fx.born = Time.time;
            // The extra 0.6 s keeps the sticker on screen slightly past the snap, and it also
            // removes the sticker if the snap RPC never arrives.
            fx.until = Time.time + seconds + 0.6f;
            if (fx.sticker == null)
            {
                fx.sticker = BzSprites.Make("Sticker", BzSprites.Sticker, Color.white, 20, p.transform);
                fx.ghost = BzSprites.Make("StickerGhost", Visuals.GlowSprite,
                    BzColors.A(BzColors.Kiss, 0.5f), 17, p.transform);
            }
        }

        // The snap: the paper curls off on a short arc instead of vanishing under the player.
        internal void Peel()
        {
            // The curl-off drift is spawned only when the body is active, so hidden players peel
            // silently.
            if (player != null && sticker != null && player.gameObject.activeInHierarchy)
                Fx.Drift(BzSprites.Sticker, sticker.transform.position,
                    new Vector2(UnityEngine.Random.Range(-3f, 3f), 6f), 0.5f, Color.white, 0.5f,
                    UnityEngine.Random.Range(-400f, 400f), 19);
            // Destroying the component triggers OnDestroy, which deletes the sticker and ghost
            // objects.
            Destroy(this);
        }

        private void Update()
        {
            if (player == null || Time.time >= until)
            {
                Destroy(this);
                return;
            }
            bool visible = BodyVisibility.Visible(player);
            // Sprites are children of the player transform, so dividing by its scale keeps their
            // world size fixed. The 0.01 floor avoids division by zero.
            float inv = 1f / Mathf.Max(0.01f, player.transform.localScale.x);
            float age = Time.time - born;
            if (sticker != null)
            {
                sticker.enabled = visible;
                sticker.transform.localPosition = offset * inv;
                // At age 0 the scale is 1.6, and it falls to 1.0 at age 0.1, so the pop ends
                // without a jump.
                float pop = age < 0.1f ? 1.6f - 6f * age : 1f;          // lands with a little slap
                float s = 0.62f * inv * pop;
                sticker.transform.localScale = new Vector3(s, s, 1f);
                sticker.transform.localRotation = Quaternion.Euler(0f, 0f, 12f * Mathf.Sin(age * 7f));
            }
            if (ghost != null)
            {
                ghost.enabled = visible;
                // The ghost travels to offset plus (0.9, 0.5) over the first second, then holds
                // there.
                float t = Mathf.Min(age, 1f);              // the threat arrives after the paper does
                ghost.transform.localPosition = (offset + new Vector2(0.9f, 0.5f) * t) * inv;
                float pulse = (1.2f + 0.2f * Mathf.Sin(age * 12f)) * inv;
                ghost.transform.localScale = new Vector3(pulse, pulse, 1f);
            }
        }

        /// <summary>
        /// Deactivating the player ends the effect, and OnDestroy then removes both sprites.
        /// </summary>
        private void OnDisable() { Destroy(this); }

        private void OnDestroy()
        {
            if (sticker != null)
                Destroy(sticker.gameObject);
            if (ghost != null)
                Destroy(ghost.gameObject);
        }
    }

    /// <summary>
    /// Shared hold logic of the fixing techniques: during an owner's fix window their live bullets
    /// are tracked, frozen mid-air once past the hang delay, and later released — aimed at a target
    /// or along their saved velocity — with scaled speed and damage.
    /// </summary>
    internal static class BzKraftHold
    {
        private sealed class Held
        {
            public GameObject Go;
            public MoveTransform Move;
            public RayCastTrail Trail;
            public int Owner;
            public float Born;
            public bool Hanging;
            public Vector3 Saved;
        }

        private sealed class Fix
        {
            public float Start;
            public float Until;
            public float HangAfter;
        }

        /// <summary>
        /// When a window passes Until plus this margin without a release RPC, Tick lets the shots
        /// go unaimed at their saved speed.
        /// </summary>
        private const float Watchdog = 0.75f;             // release never relies on RPC delivery alone
        internal static readonly HashSet<MoveTransform> Hanging = new HashSet<MoveTransform>();
        internal static readonly HashSet<RayCastTrail> HangingTrails = new HashSet<RayCastTrail>();
        private static readonly Dictionary<int, Fix> Fixes = new Dictionary<int, Fix>();
        private static readonly List<Held> Tracked = new List<Held>();

        // Arms a fix window for this owner: bullets already in the air are tracked with an old birth
        // time so they hang at once; bullets fired later hang after the delay in Tick.
        internal static void Begin(Player p, float seconds, float hangAfter)
        {
            if (p == null)
                return;
            // A new window replaces any open one for this owner, while shots tracked earlier stay
            // in Tracked.
            Fixes[p.playerID] = new Fix
            {
                Start = Time.time,
                Until = Time.time + Mathf.Clamp(seconds, 0.2f, 4f),
                HangAfter = Mathf.Clamp(hangAfter, 0f, 0.5f),
            };
            foreach (var b in Bullets.All())
            {
                if (b.Go == null || b.Move == null || b.Owner != p)
                    continue;
                // The backdated birth makes shots already in the air hang at once instead of after
                // HangAfter.
                Track(b.Go, b.Move, p.playerID, Time.time - 10f);
            }
        }

        // Bullets fired during an open window are tracked from their birth.
        internal static void OnBullet(GameObject bullet, Player owner)
        {
            if (owner == null || !Fixes.ContainsKey(owner.playerID))
                return;
            var move = bullet.GetComponent<MoveTransform>();
            if (move != null)
                Track(bullet, move, owner.playerID, Time.time);
        }

        private static void Track(GameObject go, MoveTransform move, int owner, float born)
        {
            // A bullet is tracked once, even if Begin and OnBullet both see it.
            foreach (var h in Tracked)
                if (h.Move == move)
                    return;
            Tracked.Add(new Held { Go = go, Move = move, Trail = go.GetComponent<RayCastTrail>(), Owner = owner, Born = born });
        }

        // Returns the number actually let go.
        internal static int Release(Player p, Vector2 target, bool aimed, float damageMult,
            float speedMult, float minSpeed)
        {
            if (p == null)
                return 0;
            // The window is closed before the loop, so OnBullet stops tracking this owner's new
            // shots from here on.
            Fixes.Remove(p.playerID);
            int n = 0;
            for (int i = Tracked.Count - 1; i >= 0; i--)
            {
                Held h = Tracked[i];
                if (h.Owner != p.playerID)
                    continue;
                Tracked.RemoveAt(i);
                // Entries that never started hanging are only dropped from tracking, and their
                // velocity and damage stay untouched.
                if (h.Go == null || h.Move == null || !h.Hanging)
                    continue;                         // released before the hang even began: just freed
                Unhang(h);
                n++;
                Vector2 from = h.Go.transform.position;
                Vector2 saved = h.Saved;
                // Without a usable aim the shot keeps its frozen heading. A zero saved velocity
                // falls back to Vector2.right.
                Vector2 dir = aimed && (target - from).sqrMagnitude > 0.01f ? (target - from).normalized
                    : (saved.sqrMagnitude > 0.01f ? saved.normalized : Vector2.right);
                // For example, a saved speed of 20 with a speedMult of 1.5 gives 30, and with
                // minSpeed 40 the shot leaves at 40 instead.
                float speed = Mathf.Max(minSpeed, saved.magnitude * speedMult);
                h.Move.velocity = new Vector3(dir.x * speed, dir.y * speed, 0f);
                var hit = h.Go.GetComponent<ProjectileHit>();
                if (hit != null)
                    hit.damage *= Mathf.Max(0f, damageMult);
                var rm = h.Go.GetComponent<RemoveAfterSeconds>();
                if (rm != null && rm.seconds < 1.5f)
                    rm.seconds = 1.5f;                // the released shot still has to FLY to be felt
                StandGun.AddGlow(h.Go, BzColors.A(BzColors.Kraft, 0.7f), 0.8f);
                Fx.Spark(from, dir * 6f, 0.16f, BzColors.A(BzColors.Kraft, 0.9f), 0.2f, 17);
            }
            return n;
        }

        // Safety net: release windows whose owner is gone or whose time ran out.
        internal static void Tick()
        {
            // Tick runs every frame, so it returns early when nothing is tracked or armed.
            if (Tracked.Count == 0 && Fixes.Count == 0)
                return;
            float now = Time.time;
            // Per-bullet pass: prune dead bullets, begin hangs once a bullet is past the hang delay.
            for (int i = Tracked.Count - 1; i >= 0; i--)
            {
                Held h = Tracked[i];
                // Destroyed or deactivated bullets leave both hang sets, so the patches never hold
                // stale entries.
                if (h.Go == null || h.Move == null || !h.Go.activeInHierarchy)
                {
                    Unhang(h);
                    Tracked.RemoveAt(i);
                    continue;
                }
                if (h.Hanging || !Fixes.TryGetValue(h.Owner, out Fix fix))
                    continue;
                // Bullets born before the window opened, such as those added by Begin with a birth
                // ten seconds back, count as infinitely old and hang on the first tick. Bullets
                // fired inside the window wait HangAfter seconds.
                float age = (h.Born < fix.Start ? float.MaxValue : now - h.Born);
                if (age < fix.HangAfter)
                    continue;
                h.Hanging = true;
                // The velocity is captured before the patches freeze the bullet, so Release can
                // restore its speed and heading.
                h.Saved = h.Move.velocity;
                Hanging.Add(h.Move);
                if (h.Trail != null)
                    HangingTrails.Add(h.Trail);
                Fx.Ring(h.Go.transform.position, 0.9f, 0.2f, BzColors.A(BzColors.Kraft, 0.85f), 0.18f);
                BzLog.Once("kw_hang", "Kraft Work fixed a bullet in mid-air for the first time.");
            }
            if (Fixes.Count == 0)
                return;
            // Owners are collected first and released afterwards, because Release removes entries
            // from Fixes and that cannot happen while Fixes is being enumerated.
            List<int> dead = null;
            foreach (KeyValuePair<int, Fix> kv in Fixes)
            {
                var p = Players.ById(kv.Key);
                if (p == null || p.data == null || p.data.dead || !p.gameObject.activeInHierarchy
                    || now > kv.Value.Until + Watchdog)   // owner gone or window expired
                    (dead ?? (dead = new List<int>())).Add(kv.Key);
            }
            if (dead == null)
                return;
            foreach (int id in dead)
            {
                var p = Players.ById(id);
                // An owner who no longer resolves only loses the window entry, because Release
                // needs the Player to match entries.
                if (p != null)
                    Release(p, Vector2.zero, false, 1f, 1f, 0f);
                else
                    Fixes.Remove(id);
            }
        }

        private static void Unhang(Held h)
        {
            if (h.Move != null)
                Hanging.Remove(h.Move);
            if (h.Trail != null)
                HangingTrails.Remove(h.Trail);
        }

        // Local cosmetic: hanging bullets glint every few frames so they look caught.
        internal static void Glint()
        {
            // The glint fires on one frame in six to keep the particle count low.
            if (Hanging.Count == 0 || Time.frameCount % 6 != 0)
                return;
            foreach (MoveTransform m in Hanging)
                if (m != null)
                    Fx.Spark(m.transform.position, UnityEngine.Random.insideUnitCircle * 1.5f,
                        0.1f, BzColors.A(BzColors.Kraft, 0.8f), 0.18f, 17);
        }

        // Lets this owner's held bullets go unaimed, along their saved velocity.
        internal static void ClearPlayer(Player p)
        {
            if (p == null)
                return;
            Release(p, Vector2.zero, false, 1f, 1f, 0f);
        }

        // Global reset for a new round.
        internal static void ClearAll()
        {
            Fixes.Clear();
            Tracked.Clear();
            Hanging.Clear();
            HangingTrails.Clear();
        }
    }

    /// <summary>
    /// Freezes a hanging bullet by skipping its MoveTransform.Update while it is in
    /// <see cref="BzKraftHold.Hanging"/>.
    /// </summary>
    [HarmonyPatch(typeof(MoveTransform), "Update")]
    internal static class BzHangPatch
    {
        private static bool Prefix(MoveTransform __instance)
        {
            // Returning false skips MoveTransform.Update, so the bullet neither moves nor ages its
            // velocity. An empty set skips the lookup.
            return BzKraftHold.Hanging.Count == 0 || !BzKraftHold.Hanging.Contains(__instance);
        }
    }

    /// <summary>
    /// Same hold for the trail: a hanging bullet's RayCastTrail skips its Update too.
    /// </summary>
    [HarmonyPatch(typeof(RayCastTrail), "Update")]
    internal static class BzHangTrailPatch
    {
        private static bool Prefix(RayCastTrail __instance)
        {
            // Returning false skips RayCastTrail.Update for as long as the bullet is held.
            return BzKraftHold.HangingTrails.Count == 0 || !BzKraftHold.HangingTrails.Contains(__instance);
        }
    }

    /// <summary>
    /// Kraft Work: a block starts a fix on your own live shots for BzKwFixSeconds; then they are
    /// released, aimed at the nearest opponent in range, with boosted speed and damage. Blocking
    /// again mid-fix releases them early. Each release starts a cooldown.
    /// </summary>
    public class BzKraftWork : BlockTechnique
    {
        internal static readonly List<BzKraftWork> All = new List<BzKraftWork>();
        private float readyAt;
        private float fixUntil;
        private bool fixing;

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
            BzLive.Add();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
            BzLive.Remove();
            // Held shots are left to Fixed Footing if it is still equipped.
            if (player != null && player.GetComponent<BzFixedFooting>() == null)
                BzKraftHold.ClearPlayer(player);
        }

        // Round reset: re-arm for the new life.
        internal static void RearmAll()
        {
            foreach (var k in All)
                if (k != null)
                {
                    k.readyAt = 0f;
                    k.fixing = false;
                }
        }

        // Fixed Footing reads this so it never starts a second fix.
        internal bool Fixing => fixing;

        protected override void OnBlock()
        {
            // Only the local owner decides, and the fix and release reach every client through
            // RPCs.
            if (!IsLocal || !Alive || TimeStop.IsFrozen(player)
                || StandRules.Evolved(player, "Kraft Work"))
                return;
            // A second block during a fix releases early, even while the cooldown from the last
            // release is still running.
            if (fixing)      // mid-fix: blocking again releases the fixed shots early
            {
                ReleaseNow(false);
                return;
            }
            if (Time.time < readyAt)
                return;
            BeginFix(Mathf.Clamp(BzCfg.KwFixSeconds.Value, 0.5f, 4f), Mathf.Clamp(BzCfg.KwHangAfter.Value, 0f, 0.5f), false);
        }

        internal void BeginFix(float seconds, float hangAfter, bool hang)
        {
            fixing = true;
            fromHang = hang;
            fixUntil = Time.time + seconds;
            BzKwFixRpc(player.playerID, seconds, hangAfter);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(BzKraftWork), nameof(BzKwFixRpc), player.playerID,
                    seconds, hangAfter);
            BzLog.Once(hang ? "kw_fix_hang" : "kw_fix",
                hang ? "Fixed Bullet Hail: the mid-air hang started a Kraft Work fix for the first time."
                     : $"Kraft Work: first fix ({seconds:0.0}s).");
        }

        internal void ReleaseNow(bool hailCombo)
        {
            if (!fixing)
                return;
            fixing = false;
            // The cooldown counts from the release, not from the start of the fix.
            readyAt = Time.time + Mathf.Clamp(BzCfg.KwCooldown.Value, 1f, 7f);
            // Aim at the nearest opponent in reach, if there is one.
            Player tgt = BzAim.Nearest(player, transform.position,
                Mathf.Max(5f, BzCfg.KwRange.Value), false);
            // With no target in range, the zero point is sent only as a placeholder, and aimed is
            // false.
            Vector2 to = tgt != null ? (Vector2)tgt.transform.position : Vector2.zero;
            // Releases started by a Fixed Footing hang use the Fixed Bullet Hail damage setting
            // instead of Kraft Work's.
            float dmgMult = hailCombo || fromHang
                ? Mathf.Clamp(BzCfg.FhReleaseDamage.Value, 0.5f, 4f)
                : Mathf.Clamp(BzCfg.KwReleaseDamage.Value, 0.5f, 4f);
            BzKwReleaseRpc(player.playerID, to.x, to.y, tgt != null, dmgMult);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(BzKraftWork), nameof(BzKwReleaseRpc),
                    player.playerID, to.x, to.y, tgt != null, dmgMult);
        }

        private bool fromHang;

        private void Update()
        {
            if (!IsLocal || !fixing)
                return;
            if (!Alive)
            {
                // A death clears the flag without a release, and the held shots are left to the
                // BzKraftHold watchdog.
                fixing = false;     // killed mid-fix: stop fixing
                return;
            }
            // A fix started by Fixed Footing is released when its hang ends, not by this timer.
            if (fromHang)
                return;
            if (Time.time >= fixUntil)
                ReleaseNow(false);
        }

        [UnboundRPC]
        public static void BzKwFixRpc(int ownerID, float seconds, float hangAfter)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead)
                return;
            BzKraftHold.Begin(owner, seconds, hangAfter);
            StandSpirit ss = StandSpirit.Of(owner);
            if (ss != null)
                ss.Flash(1f);
            Fx.Ring(owner.transform.position, 0.6f, 4.5f, BzColors.A(BzColors.Kraft, 0.85f), 0.3f);
            Sfx.Play("bz_fix", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
        }

        // Every client lets the owner's held shots go with the given aim and damage.
        [UnboundRPC]
        public static void BzKwReleaseRpc(int ownerID, float tx, float ty, bool aimed, float damageMult)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null)
                return;
            int n = BzKraftHold.Release(owner, new Vector2(tx, ty), aimed, damageMult,
                Mathf.Clamp(BzCfg.KwReleaseSpeed.Value, 0.5f, 3f),
                Mathf.Clamp(BzCfg.KwMinSpeed.Value, 5f, 120f));
            StandSpirit ss = StandSpirit.Of(owner);
            if (ss != null && aimed)
                ss.Strike(new Vector2(tx, ty), 0.3f);
            if (owner.gameObject.activeInHierarchy)
                Fx.Ring(owner.transform.position, 4f, 0.4f, BzColors.A(BzColors.Kraft, 0.8f), 0.22f);
            Sfx.Play("bz_release", 1f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
            BzLog.Once("kw_release", $"Kraft Work released fixed shots for the first time ({n} on this client, aimed {aimed}).");
        }
    }

    /// <summary>
    /// Fixed Footing: an air jump starts a mid-air hang that lasts longer with more copies (capped).
    /// Tapping jump or the hang running out ends it. With Kraft Work and Fixed Bullet Hail also
    /// equipped, the hang starts a Kraft Work fix on your live shots, released when the hang ends.
    /// </summary>
    public class BzFixedFooting : BzAirJumpTechnique
    {
        internal static readonly List<BzFixedFooting> All = new List<BzFixedFooting>();
        private float readyAt;
        private float hangStart;
        private bool hanging;

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
            BzLive.Add();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
            BzLive.Remove();
            if (player != null)
            {
                BzMove.End(player, BzTechBits.HangGuard);
                // A Kraft Work still present owns its own fix and releases it itself.
                if (player.GetComponent<BzKraftWork>() == null)     // don't drop another technique's fix
                    BzKraftHold.ClearPlayer(player);                // frozen shots can't outlive their fixer
            }
        }

        internal static void RearmAll()
        {
            foreach (var k in All)
                if (k != null)
                {
                    k.readyAt = 0f;
                    k.hanging = false;
                }
        }

        protected override void OnAirJump()
        {
            if (hanging || Time.time < readyAt || StandRules.Evolved(player, "Kraft Work"))
                return;
            // Copies count up to FfMaxCopies, and at least one copy always counts.
            int copies = Copies.Capped<BzFixedFooting>(player, Mathf.Max(1, BzCfg.FfMaxCopies.Value));
            // For example, FfSeconds 1, 0.5 per copy and 3 copies give a 2 s hang, kept within 0.3
            // to 4 s.
            float hang = Mathf.Clamp(BzCfg.FfSeconds.Value + BzCfg.FfSecondsPerCopy.Value * (copies - 1), 0.3f, 4f);
            // The cooldown starts after the hang ends, since the hang length is added to it.
            readyAt = Time.time + Mathf.Clamp(BzCfg.FfCooldown.Value, 1f, 7f) + hang;
            hanging = true;
            hangStart = Time.time;
            BzMove.StartHang(player, hang);
            BzFfHangRpc(player.playerID, hang);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(BzFixedFooting), nameof(BzFfHangRpc), player.playerID, hang);
            // With Kraft Work and Fixed Bullet Hail, the hang also fixes your live shots.
            var kw = player.GetComponent<BzKraftWork>();
            // A fix already running is left alone, so this never starts a second one.
            if (kw != null && player.GetComponent<BzFixedBulletHail>() != null && !kw.Fixing)
                kw.BeginFix(hang + 0.5f,
                    Mathf.Clamp(BzCfg.FhRingRadius.Value / 40f, 0f, 0.2f), true);
            BzLog.Once("ff_hang", $"Fixed Footing: first mid-air fix ({hang:0.0}s, {copies} cop{(copies == 1 ? "y" : "ies")}).");
        }

        protected override void Update()
        {
            base.Update();
            if (!IsLocal || !hanging)
                return;
            // Tap jump (past a short grace so the launching press can't cancel it) or the hang ends.
            bool tap = data != null && data.input != null && data.input.jumpWasPressed
                       && Time.time - hangStart > 0.15f;
            // The hang also ends when the movement guard has lapsed or the owner dies.
            bool expired = !BzMove.Has(player, BzTechBits.HangGuard) || !Alive;
            if (!tap && !expired)
                return;
            hanging = false;
            BzMove.End(player, BzTechBits.HangGuard);
            BzFfDropRpc(player.playerID);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(BzFixedFooting), nameof(BzFfDropRpc), player.playerID);
            // Release the shots fixed during this hang.
            var kw = player.GetComponent<BzKraftWork>();
            // Only a fix still open is released, and it gets the combo damage.
            if (kw != null && kw.Fixing && player.GetComponent<BzFixedBulletHail>() != null)
                kw.ReleaseNow(true);
        }

        [UnboundRPC]
        public static void BzFfHangRpc(int ownerID, float seconds)
        {
            Player p = Players.ById(ownerID);
            if (p == null || p.data == null || p.data.dead)
                return;
            BzPinFx.Show(p, seconds);
            Sfx.Play("bz_fix", 0.75f, 1.25f, 0f);
        }

        [UnboundRPC]
        public static void BzFfDropRpc(int ownerID)
        {
            Player p = Players.ById(ownerID);
            if (p == null)
                return;
            // Removing the pin effect is the only visual step, so it runs even for dead players.
            BzPinFx fx = p.GetComponent<BzPinFx>();
            if (fx != null)
                UnityEngine.Object.Destroy(fx);
        }

    }
}
