/*
 * Turns confirmed bullet hits and block presses into Stone Ocean stand effects. A Harmony postfix
 * on the projectile hit RPC passes controlled, unblocked hits to SoHits, which finds the target
 * and calls each stand effect component the owner carries, one at a time. A Jail House Lock hit
 * sends a lock RPC. On the target's own machine that RPC fills the static SoMemory table, and a
 * postfix on input update reads the table each frame to drop some shot, jump or block presses.
 * Each dropped press is broadcast so SoLockFx can animate it. Jumpin' Jack Flash applies zero
 * gravity on hits and on block bursts, with per-target cooldowns.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnityEngine;

namespace StandverseCards.Sections.StoneOcean
{
    /// <summary>Routes an owner's bullet hits on enemies to their stand effects.</summary>
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class SoBulletHitPatch
    {
        /// <summary>
        /// Harmony injects the private hasControl field as ___hasControl. Only an instance that has
        /// control goes on. Blocked hits and a viewID of -1 stop here.
        /// </summary>
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint, int viewID, bool wasBlocked)
        {
            if (!___hasControl || wasBlocked || viewID == -1 || __instance == null)
                return;
            // Any exception is caught and logged here, so a failing stand effect never escapes
            // into the game's own hit RPC.
            try { SoHits.OnHit(__instance, hitPoint, viewID); }
            catch (Exception err) { SoLog.Warn("Bullet hit", err); }
        }
    }

    internal static class SoHits
    {
        internal static void OnHit(ProjectileHit hit, Vector2 point, int viewID)
        {
            Player owner = hit.ownPlayer;
            if (owner == null || owner.data == null)
                return;
            // The target comes from the view that was hit. A missing view, or a view with no
            // Player, gives null, and SoNet.IsEnemy decides whether to go on.
            Photon.Pun.PhotonView view = Photon.Pun.PhotonView.Find(viewID);
            Player target = view != null ? view.GetComponent<Player>() : null;
            if (!SoNet.IsEnemy(owner, target))
                return;
            // Each effect is checked on its own. An owner carrying several of them triggers all of
            // them, in this fixed order. Only Stone Ocean also receives the bullet's damage.
            var wr = owner.GetComponent<SoWeatherReportEffect>();
            if (wr != null)
                Try("Weather Report hit", () => wr.OnBulletHit(target, point));
            var hw = owner.GetComponent<SoHeavyWeatherEffect>();
            if (hw != null)
                Try("Heavy Weather hit", () => hw.OnBulletHit(target, point));
            var cm = owner.GetComponent<SoCMoonEffect>();
            if (cm != null)
                Try("C-Moon hit", () => cm.OnBulletHit(target, point));
            var so = owner.GetComponent<SoStoneOceanEffect>();
            if (so != null)
                Try("Stone Ocean hit", () => so.OnBulletHit(target, point, hit.damage));
            var jh = owner.GetComponent<SoJailHouseEffect>();
            if (jh != null)
                Try("Jail House Lock hit", () => jh.OnBulletHit(target, point));
        }

        /// <summary>
        /// Wraps each effect call so that one that throws is logged and the effects after it still
        /// run.
        /// </summary>
        private static void Try(string what, Action a)
        {
            try { a(); }
            catch (Exception err) { SoLog.Warn(what, err); }
        }
    }

    /// <summary>Keeps a stand effect on its owner's current gun, rebinding on gun swap.</summary>
    internal sealed class SoGunBinding
    {
        /// <summary>
        /// The gun that is subscribed now. handler is the same delegate instance every time, so the
        /// -= in Release removes exactly what += added.
        /// </summary>
        private Gun bound;
        private readonly Action<GameObject> handler;

        internal SoGunBinding(Action<GameObject> onBullet) { handler = onBullet; }

        /// <summary>Follows the player's gun — call every frame; cheap when unchanged.</summary>
        internal void Refresh(Player p)
        {
            Gun gun = p != null && p.data != null && p.data.weaponHandler != null ? p.data.weaponHandler.gun : null;
            // A reference compare. When the gun is unchanged, nothing is done, which keeps
            // per-frame calls cheap.
            if (gun == bound)
                return;
            // The old gun must be unsubscribed before the new one is bound, or the old gun would
            // keep calling the handler after a swap.
            Release();
            bound = gun;
            if (bound != null)
                bound.ShootPojectileAction += handler;
        }

        /// <summary>Unsubscribes from the current gun (destroy/disable path).</summary>
        internal void Release()
        {
            if (bound != null)
                bound.ShootPojectileAction -= handler;
            // Cleared even when bound was already null, so a later Refresh with the same gun
            // subscribes again.
            bound = null;
        }
    }

    /// <summary>Jail House Lock: a bullet hit locks the target's memory for a while,
    /// so that some of its actions are forgotten. Per-target cooldown.</summary>
    public class SoJailHouseEffect : SoTechnique<SoJailHouseEffect>
    {
        /// <summary>
        /// Maps a target's playerID to the Cine.Now time from which that target can be locked
        /// again.
        /// </summary>
        private readonly Dictionary<int, float> readyAt = new Dictionary<int, float>();

        internal static void ResetAll()
        {
            // Clears the cooldowns of every registered instance, not just this one.
            SoRegistry<SoJailHouseEffect>.ForEach(e => e.readyAt.Clear());
        }

        internal void OnBulletHit(Player target, Vector2 point)
        {
            // Does nothing once StandRules reports Jail House Lock as evolved for this player, or
            // when SoNet says the player can't act.
            if (StandRules.Evolved(player, "Jail House Lock") || !SoNet.CanAct(player))
                return;
            // A target with no entry is always ready.
            if (readyAt.TryGetValue(target.playerID, out float ready) && Cine.Now < ready)
                return;
            // The cooldown has a floor of 0.5 s. For example, a configured 0.2 becomes 0.5.
            readyAt[target.playerID] = Cine.Now + Mathf.Max(0.5f, SoMoreCfg.JhCooldown.Value);
            // Config values are clamped: lock time 0.3 to 6 s, memories 1 to 9 (12 becomes 9),
            // forget window 0.05 to 1.5 s.
            float seconds = Mathf.Clamp(SoMoreCfg.JhSeconds.Value, 0.3f, 6f);
            int memories = Mathf.Clamp(SoMoreCfg.JhMemories.Value, 1, 9);
            float forget = Mathf.Clamp(SoMoreCfg.JhForgetSeconds.Value, 0.05f, 1.5f);
            // Runs the RPC body locally and then on the other clients, so every machine shows the
            // effect. Only the target's own machine installs the lock.
            SoLockRpc(player.playerID, target.playerID, seconds, memories, forget);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SoJailHouseEffect), nameof(SoLockRpc),
                    player.playerID, target.playerID, seconds, memories, forget);
            SoLog.Once("jh_lock", $"Jail House Lock locked player {target.playerID}'s memory ({seconds:0.0}s, {memories} memories).");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Drops every lock this owner placed. Errors during teardown are swallowed.
            try { if (player != null) SoMemory.ReleaseBy(player.playerID); }
            catch {}
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void SoLockRpc(int ownerID, int targetID, float seconds, int memories, float forget)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead)
                return;
            // Input filtering needs the lock only where the target is controlled. SoMemory.Lock
            // also rejects non-local players, while the visuals below run everywhere.
            if (Players.IsLocal(target.data))
                SoMemory.Lock(target, ownerID, seconds, memories, forget);
            SoLockFx.Show(target, seconds, memories);
            Player owner = Players.ById(ownerID);
            if (owner != null)
                StandSpirit.Play(owner, "lock", 0.5f, (Vector2)target.transform.position - (Vector2)owner.transform.position, target);
            Fx.Ring(target.transform.position, 0.3f, 2.2f, SoColors.A(SoColors.Lock, 0.75f), 0.25f);
            Sfx.Play("so_lock", 0.8f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
        }

        /// <summary>A memory dropped (kind: 0 shot, 1 jump, 2 block).</summary>
        [UnboundLib.Networking.UnboundRPC]
        public static void SoForgotRpc(int targetID, int kind)
        {
            // kind uses the same values as the SoMemory constants. SoLockFx.Snap is called only
            // when the target still has the effect component.
            Player target = Players.ById(targetID);
            if (target == null)
                return;
            SoLockFx fx = target.GetComponent<SoLockFx>();
            if (fx != null)
                fx.Snap(kind);
            Sfx.Play("so_forget", 0.75f, UnityEngine.Random.Range(0.95f, 1.08f), 0f);
        }
    }

    /// <summary>Per-player lock state, cleared when the lock runs out.</summary>
    internal static class SoMemory
    {
        /// <summary>
        /// Static state shared by all players, keyed by playerID. It holds at most one lock per
        /// player.
        /// </summary>
        private static readonly Dictionary<int, State> Locked = new Dictionary<int, State>();

        internal const int Shot = 0, Jump = 1, Guard = 2;

        /// <summary>
        /// Read by the input patch so it can skip all work while no one is locked.
        /// </summary>
        internal static int Count { get { return Locked.Count; } }

        /// <summary>
        /// Locking again refreshes an existing State. It resets Count and the timing, but keeps
        /// ShotOff, JumpOff and GuardOff, so an action already being forgotten stays suppressed.
        /// </summary>
        internal static void Lock(Player p, int source, float seconds, int memories, float forget)
        {
            if (p == null || p.data == null || !Players.IsLocal(p.data))
                return;
            if (!Locked.TryGetValue(p.playerID, out State s))
                Locked[p.playerID] = s = new State();
            s.Source = source;
            s.Until = Cine.Now + seconds;
            s.Memories = memories;
            s.Forget = forget;
            s.Count = 0;
            // The marker is added only once. Its OnDisable releases the lock when the body goes
            // away.
            if (p.gameObject.GetComponent<SoMemoryMarker>() == null)
                p.gameObject.AddComponent<SoMemoryMarker>();
        }

        internal static void Release(Player p)
        {
            if (p != null)
                Locked.Remove(p.playerID);
        }

        /// <summary>
        /// Keys are collected first, because removing entries while enumerating a Dictionary throws
        /// InvalidOperationException.
        /// </summary>
        internal static void ReleaseBy(int source)
        {
            var gone = new List<int>();
            foreach (var kv in Locked)
                if (kv.Value.Source == source)
                    gone.Add(kv.Key);
            foreach (int id in gone)
                Locked.Remove(id);
        }

        internal static void ClearAll() { Locked.Clear(); }

        private sealed class State
        {
            /// <summary>
            /// Count is the number of presses counted since the last forget, shared by all three
            /// actions. Each *Off field is the time until which that action is suppressed.
            /// </summary>
            public int Source, Count, Memories;
            public float Until, Forget, ShotOff, JumpOff, GuardOff;
        }

        /// <summary>
        /// Runs after GeneralInput.Update each frame, changing the flags the rest of the game
        /// reads.
        /// </summary>
        internal static void Filter(GeneralInput input, CharacterData data)
        {
            Player p = data.player;
            if (p == null || !Locked.TryGetValue(p.playerID, out State s))
                return;
            float now = Cine.Now;
            // Expiry or death removes the lock here, and the next call returns at the lookup
            // above.
            if (now >= s.Until || data.dead)
            {
                Locked.Remove(p.playerID);
                return;
            }
            // Thanks to &&, Remember only counts a fresh press of an action that isn't already
            // suppressed.
            if (input.shootWasPressed && now >= s.ShotOff && Remember(s))
                Forget(p, s, Shot, now);
            if (input.jumpWasPressed && now >= s.JumpOff && Remember(s))
                Forget(p, s, Jump, now);
            if (input.shieldWasPressed && now >= s.GuardOff && Remember(s))
                Forget(p, s, Guard, now);
            // Suppression clears the press flags for this frame. Because Forget sets the *Off time
            // past now, this includes the very press that caused the forget.
            if (now < s.ShotOff)
            {
                input.shootWasPressed = false;
                input.shootIsPressed = false;
                input.shootWasReleased = false;
            }
            if (now < s.JumpOff)
            {
                input.jumpWasPressed = false;
                input.jumpIsPressed = false;
            }
            if (now < s.GuardOff)
                input.shieldWasPressed = false;
        }

        /// <summary>
        /// Returns true, meaning forget, on every (Memories + 1)th counted press. With Memories 3,
        /// presses 1 to 3 raise Count to 3 and return false. Press 4 makes Count 4, which is over
        /// 3, so Count resets to 0 and it returns true.
        /// </summary>
        private static bool Remember(State s)
        {
            if (++s.Count <= s.Memories)
                return false;
            s.Count = 0;
            return true;
        }

        private static void Forget(Player p, State s, int kind, float now)
        {
            // Any kind that is neither Shot nor Jump is treated as Guard.
            float until = now + s.Forget;
            if (kind == Shot)
                s.ShotOff = until;
            else if (kind == Jump)
                s.JumpOff = until;
            else
                s.GuardOff = until;
            // Applied locally and then sent to the others, the same pattern as the lock RPC, so
            // the icon snaps on every client.
            SoJailHouseEffect.SoForgotRpc(p.playerID, kind);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SoJailHouseEffect), nameof(SoJailHouseEffect.SoForgotRpc), p.playerID, kind);
            SoLog.Once("jh_forgot", $"Jail House Lock: player {p.playerID} forgot an action ({(kind == Shot ? "shot" : kind == Jump ? "jump" : "block")}).");
        }
    }

    /// <summary>Tags the local body so OnDisable clears its lock (lock ends with the body).</summary>
    public class SoMemoryMarker : MonoBehaviour
    {
        /// <summary>
        /// OnDisable also fires when the body is destroyed, so either path releases the lock. The
        /// marker itself stays on the object.
        /// </summary>
        private void OnDisable()
        {
            try { SoMemory.Release(GetComponent<Player>()); }
            catch {}
        }
    }

    /// <summary>The lock filters input during its window.</summary>
    [HarmonyPatch(typeof(GeneralInput), "Update")]
    internal static class SoMemoryInputPatch
    {
        private static void Postfix(GeneralInput __instance, CharacterData ___data)
        {
            // Skips all players in one check while the lock table is empty. Harmony injects
            // ___data from the private data field.
            if (SoMemory.Count == 0 || __instance == null || ___data == null)
                return;
            try { SoMemory.Filter(__instance, ___data); }
            catch (Exception err) { SoLog.Warn("Memory lock input", err); }
        }
    }

    /// <summary>The visible mark of a lock: a lock icon over the locked body that
    /// snaps (a ring and a few sparks flung upward) each time a memory drops, and a
    /// row of memory ticks above it.</summary>
    public class SoLockFx : MonoBehaviour
    {
        private Player player;
        private float until;
        private int memories;
        private SpriteRenderer lockSr;
        private readonly List<SpriteRenderer> tallies = new List<SpriteRenderer>();
        /// <summary>
        /// Starts far in the past so there is no swell or wobble when the icon first appears.
        /// </summary>
        private float snapAt = -10f;

        internal static void Show(Player p, float seconds, int memories)
        {
            // Reuses an existing component. A new lock on the same body pushes out until and may
            // add ticks.
            SoLockFx fx = p.GetComponent<SoLockFx>() ?? p.gameObject.AddComponent<SoLockFx>();
            fx.player = p;
            fx.until = Cine.Now + seconds;
            fx.memories = memories;
            fx.Build();
        }

        private void Build()
        {
            if (lockSr == null)
                lockSr = Fx.MakeSprite("SV_SoLockIcon", SoFx.Tex("so_lock", Visuals.StarSprite), Color.white, 20, transform);
            // Ticks only ever grow and are capped at 9. A first lock with 5 memories builds 5
            // ticks, and a later lock with 3 keeps all 5.
            while (tallies.Count < Mathf.Min(memories, 9))
                tallies.Add(Fx.MakeSprite("SV_SoLockTally", Fx.BeamSprite, SoColors.A(SoColors.Lock, 0.9f), 20, transform));
        }

        /// <summary>A memory dropped: a ring and sparks above the body.</summary>
        internal void Snap(int kind)
        {
            // Recorded before the visibility check, so the icon still swells in Update even when
            // no burst is drawn.
            snapAt = Cine.Now;
            if (player == null || !player.gameObject.activeInHierarchy)
                return;
            // The burst sits 1.5 units above the body, scaled by the absolute x scale of the body.
            Vector2 at = (Vector2)player.transform.position + Vector2.up * 1.5f * Mathf.Abs(player.transform.localScale.x);
            Fx.Ring(at, 1.2f, 0.2f, SoColors.A(SoColors.Lock, 0.9f), 0.18f);
            Fx.Sparks(at, Vector2.up, 120f, 6, 2f, 5f, SoColors.A(SoColors.Lock, 0.9f), 0.25f, 0.08f);
        }

        private void Update()
        {
            // The component removes itself when the lock time runs out. OnDestroy then deletes its
            // sprites.
            if (player == null || Cine.Now >= until)
            {
                Destroy(this);
                return;
            }
            bool visible = BodyVisibility.Visible(player);
            // The sprites are children of the body, so dividing by its scale keeps them a fixed
            // world size. At scale 2, inv is 0.5 and the icon's k is 0.31. The 0.01 floor prevents
            // a division by zero.
            float inv = 1f / Mathf.Max(0.01f, player.transform.localScale.x);
            float t = Cine.Now - snapAt;        // < 0.2s after a drop: swell + counter-tilt
            // The swell falls linearly from 1.35 at t = 0 to 1.0 at t = 0.2, since 0.2 × 1.75 =
            // 0.35.
            float swell = t < 0.2f ? 1.35f - t * 1.75f : 1f;
            if (lockSr != null)
            {
                lockSr.enabled = visible;
                lockSr.transform.localPosition = new Vector3(0f, 1.25f, 0f);
                float k = 0.62f * inv * swell;
                lockSr.transform.localScale = new Vector3(k, k, 1f);
                // A 14-degree wobble for the first 0.25 s after a drop, then a gentle 3-degree
                // sway.
                lockSr.transform.localRotation = Quaternion.Euler(0f, 0f,
                    t < 0.25f ? 14f * Mathf.Sin(t * 50f) : 3f * Mathf.Sin(Cine.Now * 3f));
            }
            for (int i = 0; i < tallies.Count; i++)
            {
                SpriteRenderer tick = tallies[i];
                if (tick == null)
                    continue;
                tick.enabled = visible;
                // Centres the row. With 5 ticks, i = 0 gives −0.32 and i = 4 gives 0.32.
                float dx = (i - (tallies.Count - 1) * 0.5f) * 0.16f;
                tick.transform.localPosition = new Vector3(dx * inv, 1.72f, 0f);
                tick.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                tick.transform.localScale = new Vector3(0.18f * inv, 0.05f * inv, 1f);
            }
        }

        /// <summary>
        /// Disabling the body ends the display for good. Show has to add the component again.
        /// </summary>
        private void OnDisable() { Destroy(this); }

        private void OnDestroy()
        {
            if (lockSr != null)
                Destroy(lockSr.gameObject);
            foreach (SpriteRenderer tick in tallies)
                if (tick != null)
                    Destroy(tick.gameObject);
        }
    }

    /// <summary>Jumpin' Jack Flash: each enemy the user hits floats in zero gravity for a
    /// while (per-target cooldown). Blocking bursts zero gravity onto nearby enemies and can
    /// leave the user weightless with jumps refilled.</summary>
    public class SoJumpinJackFlash : SoBlockTechnique<SoJumpinJackFlash>
    {
        /// <summary>
        /// readyAt holds per-target float cooldowns. burstReady is the block cooldown. selfUntil
        /// ends the window in which the user's jumps are refilled.
        /// </summary>
        private readonly Dictionary<int, float> readyAt = new Dictionary<int, float>();
        private float burstReady;
        private float selfUntil;

        /// <summary>
        /// Each Awake adds to the SoLive count and each OnDestroy removes from it, keeping the
        /// count paired.
        /// </summary>
        protected override void Awake() { base.Awake(); SoLive.Add(); }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SoLive.Remove();
            // Clears the SoMove entries tied to this player's id.
            if (player != null)
                SoMove.ClearFrom(player.playerID);
        }

        internal static void ResetAll()
        {
            SoRegistry<SoJumpinJackFlash>.ForEach(j => { j.readyAt.Clear(); j.burstReady = 0f; j.selfUntil = 0f; });
        }

        internal void OnHit(Player owner, Player target)
        {
            if (TimeStop.IsFrozen(owner))
                return;
            // A missing entry leaves ready at 0.
            readyAt.TryGetValue(target.playerID, out float ready);
            if (Cine.Now < ready)
                return;
            float floatSeconds = Mathf.Clamp(SoMoreCfg.JjSeconds.Value, 0.2f, 3f);
            // The cooldown counts from the hit and covers the float time. With 1.5 s of float and
            // a 3 s cooldown, the next float can come 4.5 s later.
            readyAt[target.playerID] = Cine.Now + floatSeconds + Mathf.Clamp(SoMoreCfg.JjCooldown.Value, 0.5f, 7f);
            SoStatusNet.ZeroG(owner, target, floatSeconds, Mathf.Clamp(SoMoreCfg.JjLift.Value, 0f, 12f));
            // A small upward kick to start the float.
            SoNet.Launch(target, Vector2.up * 4f, 0.2f, true, false);
            SoLog.Once("jj_hit", $"Jumpin' Jack Flash: first zero-gravity hit ({floatSeconds:0.0}s).");
        }

        /// <summary>Blocking: zero gravity for every enemy within range, on its own cooldown.</summary>
        protected override void OnBlock()
        {
            if (!IsLocal || !Alive)
                return;
            if (StandRules.Evolved(player, "Jumpin' Jack Flash"))
                return;
            if (TimeStop.IsFrozen(player) || Cine.Now < burstReady)
                return;
            // The cooldown starts even when no enemy is in range.
            burstReady = Cine.Now + Mathf.Max(0.5f, SoMoreCfg.JjBurstCooldown.Value);
            float radius = Mathf.Clamp(SoMoreCfg.JjBurstRadius.Value, 1f, 15f);
            float seconds = Mathf.Clamp(SoMoreCfg.JjBurstSeconds.Value, 0.2f, 3f);
            float lift = Mathf.Clamp(SoMoreCfg.JjLift.Value, 0f, 12f);
            float selfSeconds = Mathf.Clamp(SoMoreCfg.JjSelfSeconds.Value, 0f, 3f);
            Vector2 at = (Vector2)transform.position;
            int hit = 0;
            foreach (Player other in PlayerManager.instance.players)
            {
                if (!SoNet.IsEnemy(player, other))
                    continue;
                Vector2 away = (Vector2)other.transform.position - at;
                // Range is measured to the target's centre plus its radius, so a body whose edge
                // is in reach still counts.
                if (away.magnitude > radius + Players.Radius(other))
                    continue;
                SoStatusNet.ZeroG(player, other, seconds, lift);
                // Falls back to straight up when the bodies overlap, avoiding a near-zero
                // normalize.
                Vector2 dir = away.sqrMagnitude > 0.01f ? away.normalized : Vector2.up;
                SoNet.Launch(other, dir * 5f + Vector2.up * 6f, 0.3f, true, true);
                // For burst targets, the hit cooldown is set to the float time only, so a bullet
                // can't float them again while they already float.
                readyAt[other.playerID] = Cine.Now + seconds;       // no re-float while floating
                hit++;
            }
            // A self time of 0.05 s or less leaves selfUntil unchanged. SoBurstRpc uses the same
            // cutoff and skips the user's own zero gravity.
            if (selfSeconds > 0.05f)
                selfUntil = Cine.Now + selfSeconds;
            SoBurstRpc(player.playerID, at.x, at.y, radius, selfSeconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SoJumpinJackFlash), nameof(SoBurstRpc),
                    player.playerID, at.x, at.y, radius, selfSeconds);
            SoLog.Once("jj_burst", $"Jumpin' Jack Flash zero-gravity burst ({hit} foe(s) floated, user weightless {selfSeconds:0.0}s).");
        }

        private void Update()
        {
            // Works only on the owning client while the self window is open.
            if (!IsLocal || Cine.Now >= selfUntil || data == null || data.dead)
                return;
            // If something else ends the user's weightlessness, the window closes at once.
            if (!SoMove.IsWeightless(player))
            {
                selfUntil = 0f;
                return;
            }
            // Tops up jumps every frame, so the user can keep jumping while weightless.
            if (data.currentJumps < data.jumps)
                data.currentJumps = data.jumps;
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void SoBurstRpc(int ownerID, float x, float y, float radius, float selfSeconds)
        {
            Player owner = Players.ById(ownerID);
            Vector2 at = new Vector2(x, y);
            // If the zero_g animation can't play, the stand spirit is flashed instead, when there
            // is one.
            if (!StandSpirit.Play(owner, "zero_g", 0.8f))
            {
                StandSpirit spirit = StandSpirit.Of(owner);
                if (spirit != null)
                    spirit.Flash(1.2f);
            }
            Fx.Ring(at, 0.4f, radius * 2f, SoColors.A(SoColors.Space, 0.6f), 0.4f);
            Fx.Ring(at, 0.2f, radius * 1.3f, SoColors.A(SoColors.Space, 0.4f), 0.55f);
            // Fourteen drifting dots, alternating between the space colour and white, spread out
            // to 80% of the radius.
            for (int i = 0; i < 14; i++)
            {
                Vector2 dir = UnityEngine.Random.insideUnitCircle.normalized;
                Fx.Drift(Visuals.DotSprite, at + dir * UnityEngine.Random.Range(0.6f, radius * 0.8f),
                    dir * UnityEngine.Random.Range(0.5f, 1.6f) + Vector2.up * 0.8f,
                    UnityEngine.Random.Range(0.08f, 0.16f), SoColors.A(i % 2 == 0 ? SoColors.Space : Color.white, 0.8f), UnityEngine.Random.Range(0.6f, 1.1f), 0f, 16);
            }
            Sfx.Play("so_float", 0.9f, 0.9f, 0f);
            if (owner == null || owner.data == null || owner.data.dead || selfSeconds <= 0.05f)
                return;
            // Every client that gets the burst applies the user's own zero gravity, so the state
            // is the same on all machines.
            SoMove.ZeroG(owner, ownerID, selfSeconds, 0f, 34f, 12f);
            SoZeroGFx.Show(owner, selfSeconds);
        }
    }

    /// <summary>Spark trail for a weightless body.</summary>
    public class SoWeightlessTrail : MonoBehaviour
    {
        /// <summary>
        /// Counts down to the next spark. It starts at 0, so a spark appears on the first frame and
        /// then every 0.06 s.
        /// </summary>
        private float timer;

        private void Update()
        {
            timer -= Time.deltaTime;
            if (timer > 0f)
                return;
            timer = 0.06f;
            Fx.Spark((Vector2)transform.position + UnityEngine.Random.insideUnitCircle * 0.15f,
                UnityEngine.Random.insideUnitCircle * 0.6f, 0.08f,
                SoColors.A(UnityEngine.Random.value < 0.5f ? SoColors.Space : Color.white, 0.75f), 0.4f, 15);
        }
    }
}
