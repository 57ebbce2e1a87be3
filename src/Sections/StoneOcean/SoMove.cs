/*
 * Gives players a timed weightless state and hooks Stone Ocean stands into bullets. SoStatusNet
 * applies zero gravity on this client and relays it to the others by RPC. Each receiver writes an
 * entry into SoMove's per-player ledger and shows the SoZeroGFx visuals. Every fixed step, Harmony
 * prefixes on PlayerVelocity and Gravity read that ledger to drop gravity and steer the velocity
 * of locally controlled players. Bullet patches add a trail to Jumpin' Jack Flash shots and pass
 * landed hits to the Jumpin' Jack Flash and Kiss components. SoDriver is a persistent object that
 * ticks Kiss every frame.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.StoneOcean
{
    /// <summary>
    /// Zero-gravity drift. This ledger holds who is weightless; the
    /// PlayerVelocity.FixedUpdate / Gravity.FixedUpdate patches skip gravity and drift the
    /// body upward while it lasts. Local player only, like every other velocity edit in the project.
    /// </summary>
    internal static class SoMove
    {
        /// <summary>
        /// This count includes entries that have expired but that Tick has not yet removed. Both
        /// FixedUpdate patches use it as a cheap early-out when it is zero.
        /// </summary>
        public static int Active { get { return ByPlayer.Count; } }

        /// <summary>
        /// For example, with Until at now+1, a call with seconds 6 is capped to 4 and sets Until to
        /// now+4; a later call with 0.5 leaves it at now+4, because Max never shortens the time.
        /// The source, lift, damping and ceiling always take the latest call's values.
        /// </summary>
        public static void ZeroG(Player p, int source, float seconds, float lift,
            float damp = 60f, float maxUp = 99f)
        {
            // When the player is null or the time is zero or less, nothing is recorded and any
            // existing entry is left unchanged.
            if (p == null || seconds <= 0f) return;
            Entry e;
            if (!ByPlayer.TryGetValue(p.playerID, out e))
            {
                e = new Entry();
                ByPlayer[p.playerID] = e;
            }
            e.Source = source;
            e.Until = Mathf.Max(e.Until, Cine.Now + Mathf.Min(seconds, 4f));
            e.Speed = Mathf.Max(0f, lift);
            e.Damp = Mathf.Clamp(damp, 1f, 80f);
            e.MaxUp = Mathf.Max(0f, maxUp);
        }

        /// <summary>
        /// Unlike SkipGravity, this does not check whether the player is local. An entry that has
        /// expired but is still stored reports false.
        /// </summary>
        public static bool IsWeightless(Player p)
        {
            Entry e;
            return p != null && ByPlayer.TryGetValue(p.playerID, out e) && Cine.Now < e.Until;
        }

        /// <summary>
        /// This removes every entry whose Source matches the id stored by ZeroG. Keys are gathered
        /// first because removing from a Dictionary while enumerating it throws
        /// InvalidOperationException.
        /// </summary>
        public static void ClearFrom(int source)
        {
            Empty.Clear();
            foreach (KeyValuePair<int, Entry> kv in ByPlayer)
            {
                if (kv.Value.Source == source) Empty.Add(kv.Key);
            }
            foreach (int id in Empty)
            {
                ByPlayer.Remove(id);
            }
        }

        public static void ClearAll()
        {
            ByPlayer.Clear();
        }

        /// <summary>Called from the PlayerVelocity patch: drift the body up while weightless.</summary>
        public static void Tick(CharacterData data, ref Vector2 v)
        {
            Player p = data.player;
            Entry e;
            // Players that are not local, or that have no entry, keep their velocity unchanged.
            if (p == null || !Players.IsLocal(data) || !ByPlayer.TryGetValue(p.playerID, out e)) return;
            // Expired entries are removed only here, so Active stays above zero until the player's
            // next local velocity step.
            if (data.dead || Cine.Now >= e.Until)
            {
                ByPlayer.Remove(p.playerID);
                return;
            }
            // Cancel this fixed step's gravity, then steer the climb: hover near e.Speed.
            v.y += 20f * Time.fixedDeltaTime * TimeHandler.timeScale;
            // With fixedDeltaTime 0.02 and Damp 60, v.y moves at most 1.2 per step toward the lift
            // speed, so a v.y of -5 reaches a lift of 4 in about eight steps.
            v.y = Mathf.MoveTowards(v.y, e.Speed, e.Damp * Time.fixedDeltaTime);
            // The default ceiling of 99 rarely binds; a smaller maxUp caps the climb.
            if (v.y > e.MaxUp) v.y = e.MaxUp;
            // At 50 steps a second, horizontal speed falls to about 0.78 of its value after one
            // second (0.995^50).
            v.x *= 0.995f; // a little horizontal drag
        }

        /// <summary>
        /// This never removes entries; it returns false once Until has passed, so gravity resumes
        /// even before Tick clears the entry.
        /// </summary>
        public static bool SkipGravity(CharacterData data)
        {
            Player p = data != null ? data.player : null;
            Entry e;
            if (p == null || !Players.IsLocal(data) || !ByPlayer.TryGetValue(p.playerID, out e)) return false;
            return Cine.Now < e.Until;
        }

        /// <summary>
        /// ZeroG assigns every field on each call, so these starting values for Damp and MaxUp are
        /// overwritten before they are used.
        /// </summary>
        private sealed class Entry
        {
            public int Source;
            public float Until;
            public float Speed;
            public float Damp = 6f;
            public float MaxUp = 99f;
        }

        /// <summary>
        /// The ledger is keyed by playerID and is static, so entries outlive scene loads until
        /// Tick, ClearFrom or ClearAll removes them.
        /// </summary>
        private static readonly Dictionary<int, Entry> ByPlayer = new Dictionary<int, Entry>();
        /// <summary>
        /// This is a scratch list that ClearFrom reuses, so no new list is allocated on each call.
        /// </summary>
        private static readonly List<int> Empty = new List<int>();
    }

    /// <summary>Networked zero-gravity: the foe's own copy drifts.</summary>
    public static class SoStatusNet
    {
        /// <summary>
        /// The RPC body runs here first, then goes to the other clients only when the game is
        /// networked, so offline play applies the effect locally and each client runs it once.
        /// </summary>
        internal static void ZeroG(Player source, Player target, float seconds, float lift)
        {
            if (source == null || target == null) return;
            SoZeroGRpc(source.playerID, target.playerID, seconds, lift);
            if (Players.Networked)
            {
                UnboundLib.NetworkingManager.RPC_Others(typeof(SoStatusNet), "SoZeroGRpc",
                    source.playerID, target.playerID, seconds, lift);
            }
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void SoZeroGRpc(int sourceID, int targetID, float seconds, float lift)
        {
            Player p = Players.ById(targetID);
            // A missing or dead target gets no ledger entry, no visuals and no sound.
            if (p == null || p.data == null || p.data.dead) return;
            // Seconds are clamped to 0.1..3, so the burst default of 1.5 passes unchanged while 10
            // becomes 3; ZeroG's own 4-second cap is never reached on this path.
            float s = Mathf.Clamp(seconds, 0.1f, 3f);
            // Every client records the entry, but Tick and SkipGravity act only where
            // Players.IsLocal holds, so the drift is driven on the client that controls the foe.
            SoMove.ZeroG(p, sourceID, s, lift, 60f, 99f);
            SoZeroGFx.Show(p, s);
            Sfx.Play("so_float", 0.85f, UnityEngine.Random.Range(0.95f, 1.08f), 0f);
            SoLog.Once("zerog_rpc",
                string.Format("Jumpin' Jack Flash made a foe weightless for the first time ({0:0.0}s).", s));
        }
    }

    /// <summary>Marks a weightless foe: starlight halo and drifting motes (look only).</summary>
    public class SoZeroGFx : MonoBehaviour
    {
        private Player player;
        private float until;
        private float clock;
        private SpriteRenderer halo;
        private SpriteRenderer[] motes;
        private const int Motes = 6;

        /// <summary>
        /// An existing component is reused, so repeated hits extend until instead of stacking
        /// halos. The sprites are built once, while the ring burst plays on every call.
        /// </summary>
        internal static void Show(Player p, float seconds)
        {
            if (p == null) return;
            SoZeroGFx fx = p.GetComponent<SoZeroGFx>()
                ?? p.gameObject.AddComponent<SoZeroGFx>();
            fx.player = p;
            fx.until = Mathf.Max(fx.until, Cine.Now + seconds);
            if (fx.halo == null)
            {
                fx.halo = SoSprites.Make("ZeroGHalo", Core.Fx.RingSprite,
                    SoColors.A(SoColors.Space, 0.6f), 18, p.transform);
                fx.motes = new SpriteRenderer[Motes];
                for (int i = 0; i < Motes; i++)
                {
                    fx.motes[i] = SoSprites.Make("ZeroGMote", Visuals.DotSprite,
                        SoColors.A(i % 2 == 0 ? SoColors.Space : Color.white, 0.9f), 19, p.transform);
                }
            }
            Core.Fx.Ring(p.transform.position, 0.5f, 3.2f, SoColors.A(SoColors.Space, 0.8f), 0.3f);
        }

        private void Update()
        {
            // The component removes itself once its time is up or the player is gone, and
            // OnDestroy then deletes the sprites.
            if (player == null || Cine.Now >= until)
            {
                Destroy(this);
                return;
            }
            clock += Time.deltaTime;
            bool vis = Core.BodyVisibility.Visible(player);
            // The sprites are children of the player transform, so dividing by its scale keeps
            // their size in world units; the 0.01 floor prevents a division by zero.
            float inv = 1f / Mathf.Max(0.01f, player.transform.localScale.x);
            float rad = Util.Players.Radius(player) * inv;
            if (halo != null)
            {
                halo.enabled = vis;
                // The halo pulses by plus or minus 8% and spins at 40 degrees per second.
                float s = rad * 3.4f * (1f + 0.08f * Mathf.Sin(clock * 6f));
                halo.transform.localScale = new Vector3(s, s, 1f);
                halo.transform.localRotation = Quaternion.Euler(0f, 0f, clock * 40f);
            }
            if (motes == null) return;
            for (int i = 0; i < motes.Length; i++)
            {
                SpriteRenderer m = motes[i];
                if (m == null) continue;
                m.enabled = vis;
                // With 6 motes, the phase offsets are 60 degrees apart; each mote orbits an
                // ellipse that is 0.8 as tall as it is wide, with a radius between 1.35 and 1.85
                // times the body radius.
                float a = clock * 2.2f + i * Mathf.PI * 2f / motes.Length;
                float r = rad * (1.6f + 0.25f * Mathf.Sin(clock * 3f + i));
                m.transform.localPosition = new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r * 0.8f, 0f);
                // Even-numbered motes are drawn 1.2 times the base size and odd-numbered motes 0.8
                // times.
                float d = 0.18f * inv * (i % 2 == 0 ? 1.2f : 0.8f);
                m.transform.localScale = new Vector3(d, d, 1f);
            }
        }

        /// <summary>
        /// Disabling the player's object ends the effect for good, instead of pausing it.
        /// </summary>
        private void OnDisable()
        {
            Destroy(this);
        }

        private void OnDestroy()
        {
            if (halo != null) Destroy(halo.gameObject);
            if (motes != null)
            {
                foreach (SpriteRenderer m in motes)
                {
                    if (m != null) Destroy(m.gameObject);
                }
            }
        }
    }

    public class SoDriver : MonoBehaviour
    {
        internal static SoDriver Instance;

        /// <summary>
        /// There is one persistent driver. DontDestroyOnLoad keeps it across scenes, and Unity's
        /// null check treats a destroyed Instance as null, so it gets rebuilt.
        /// </summary>
        internal static void Ensure()
        {
            if (Instance != null) return;
            GameObject go = new GameObject("SV_SoDriver");
            DontDestroyOnLoad(go);
            Instance = go.AddComponent<SoDriver>();
        }

        /// <summary>
        /// An exception from the Kiss tick is logged through SoLog.Warn under a fixed key and does
        /// not leave Update.
        /// </summary>
        private void Update()
        {
            try
            {
                SoKiss.Tick();
            }
            catch (Exception e)
            {
                SoLog.Warn("kiss_tick", "Kiss tick: " + e);
            }
        }
    }

    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class SoZeroGVelocityPatch
    {
        /// <summary>
        /// The triple-underscore parameters are Harmony's injection of private fields; passing the
        /// velocity by ref lets Tick change it before the original FixedUpdate uses it.
        /// </summary>
        private static void Prefix(ref Vector2 ___velocity, bool ___simulated,
            bool ___isKinematic, CharacterData ___data)
        {
            if (SoMove.Active == 0 || ___data == null) return;
            try
            {
                // Players that are not playing, not simulated or kinematic are left alone.
                if (!___data.isPlaying || !___simulated || ___isKinematic) return;
                SoMove.Tick(___data, ref ___velocity);
            }
            catch (Exception e)
            {
                SoLog.Warn("zerog_vel", "Zero-gravity movement patch: " + e.Message);
            }
        }
    }

    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class SoZeroGGravityPatch
    {
        /// <summary>
        /// Returning false skips the original Gravity.FixedUpdate. On an exception the method
        /// returns true, so normal gravity runs.
        /// </summary>
        private static bool Prefix(CharacterData ___data)
        {
            if (SoMove.Active == 0 || ___data == null) return true;
            try
            {
                return !SoMove.SkipGravity(___data);
            }
            catch (Exception e)
            {
                SoLog.Warn("zerog_grav", "Zero-gravity gravity patch: " + e.Message);
                return true;
            }
        }
    }

    /// <summary>Jumpin' Jack Flash: tags its bullets with the weightless trail.</summary>
    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class SoMoreBulletSetupPatch
    {
        /// <summary>
        /// This runs after the gun applies its stats to a new projectile object. The component
        /// check stops a second trail being added to the same object.
        /// </summary>
        private static void Postfix(Gun __instance, GameObject obj)
        {
            if (SoLive.Count == 0 || obj == null || __instance == null) return;
            Player owner = __instance.player;
            if (owner == null) return;
            try
            {
                if (owner.gameObject.GetComponent<SoJumpinJackFlash>() == null) return;
                if (obj.GetComponent<SoWeightlessTrail>() == null) obj.AddComponent<SoWeightlessTrail>();
            }
            catch (Exception e)
            {
                SoLog.Warn("more_bullet_setup", "Bullet setup: " + e);
            }
        }
    }

    /// <summary>Jumpin' Jack Flash landed: zero-G. Kiss landed: a sticker.</summary>
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class SoMoreBulletHitPatch
    {
        /// <summary>
        /// The hit is handled only when hasControl is true, the hit was not blocked, and viewID is
        /// not -1; a viewID of -1 means no PhotonView target, so it is treated as hitting no
        /// player.
        /// </summary>
        private static void Postfix(ProjectileHit __instance, bool ___hasControl,
            Vector2 hitPoint, int viewID, bool wasBlocked)
        {
            if (SoLive.Count == 0 || __instance == null) return;
            try
            {
                PhotonView pv = viewID != -1 ? PhotonView.Find(viewID) : null;
                Player target = pv != null ? pv.GetComponent<Player>() : null;
                if (target == null || !___hasControl || wasBlocked) return;
                Player shooter = __instance.ownPlayer;
                // The effects apply only to an enemy target that is not blocking at the moment of
                // the hit.
                if (!SoNet.IsEnemy(shooter, target) || SoNet.Blocking(target)) return;
                GameObject go = shooter.gameObject;
                SoJumpinJackFlash jj = go.GetComponent<SoJumpinJackFlash>();
                if (jj != null) jj.OnHit(shooter, target);
                SoKiss kiss = go.GetComponent<SoKiss>();
                if (kiss != null)
                {
                    // The damage passed on is damage times the multiplier floored at zero; for
                    // example, 55 × 1.2 = 66, and a negative multiplier gives 0. A shooter with
                    // both stands triggers both handlers.
                    kiss.OnHit(shooter, target, hitPoint,
                        __instance.damage * Mathf.Max(0f, __instance.dealDamageMultiplierr));
                }
            }
            catch (Exception e)
            {
                SoLog.Warn("more_bullet_hit", "Bullet hit: " + e);
            }
        }
    }
}
