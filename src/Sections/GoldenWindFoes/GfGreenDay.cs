using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWindFoes
{
    /// <summary>
    /// Mold is dealt by the holder's own client; every foe gets a Track keyed by playerID, and the
    /// visuals are replayed on the other clients through GfGrMoldRpc.
    /// </summary>
    public class GfGreenDay : MonoBehaviour
    {
        /// <summary>
        /// Static registry so ResetAll can reach every live instance; entries are added in Awake
        /// and removed in OnDestroy.
        /// </summary>
        internal static readonly List<GfGreenDay> All = new List<GfGreenDay>();
        private const float TickEvery = 0.25f;
        private Player player;
        private readonly Dictionary<int, Track> tracks = new Dictionary<int, Track>();
        private float sporeAt;
        /// <summary>
        /// Keyed by owner playerID and shared by every client, so the "spores" spirit animation
        /// plays at most once per 3.5 s for each owner.
        /// </summary>
        private static readonly Dictionary<int, float> SporesAt = new Dictionary<int, float>();

        private void Awake()
        {
            player = GetComponent<Player>();
            All.Add(this);
            GfLive.Add();
        }

        private void OnDestroy()
        {
            All.Remove(this);
            GfLive.Remove();
        }

        /// <summary>
        /// Only the per-foe tracks are cleared; sporeAt and SporesAt keep their timers.
        /// </summary>
        internal static void ResetAll()
        {
            foreach (GfGreenDay gr in All)
            {
                if (gr != null) gr.tracks.Clear();
            }
        }

        /// <summary>
        /// Seeds extra ticks on a hit. Each hit adds 0 to 8 ticks and the total caps at 16, so with
        /// GrHitTicks = 5 the counts go 5, 10, 15, 16.
        /// </summary>
        internal void OnHit(Player target)
        {
            if (target == null || Immune(target)) return;
            Track t = TrackOf(target);
            t.Extra = Mathf.Min(t.Extra + Mathf.Clamp(GfCfg.GrHitTicks.Value, 0, 8), 16);
            // A track that has been idle would otherwise tick at once; this delays the first
            // seeded tick by one TickEvery, and a hit during a running chain leaves its rhythm
            // unchanged.
            if (t.ExtraNext < Cine.Now) t.ExtraNext = Cine.Now + TickEvery;
            GfLog.Once("gr_seed", "Green Day: a bullet hit seeded mold for the first time.");
        }

        /// <summary>
        /// Foes that carry GfOasis take no mold, though their velocity is still sampled so it stays
        /// current.
        /// </summary>
        private static bool Immune(Player t)
        {
            return t.GetComponent<GfOasis>() != null;
        }

        private Track TrackOf(Player t)
        {
            Track track;
            if (!tracks.TryGetValue(t.playerID, out track))
            {
                // A new track starts at the foe's current height and time, so the first velocity
                // sample isn't measured against zero.
                tracks[t.playerID] = track = new Track { LastY = t.transform.position.y, LastT = Cine.Now };
            }
            return track;
        }

        private void Update()
        {
            if (player == null || player.data == null) return;
            // Spores run on every client before the local-owner check, so the holder's ambient
            // drift shows up for everyone.
            Spores();
            if (!Players.IsLocal(player.data) || player.data.dead || !player.data.isPlaying ||
                Core.TimeStop.IsFrozen(player)) return;

            float now = Cine.Now;
            float range = Mathf.Clamp(GfCfg.GrRange.Value, 2f, 40f);
            float scale = GfNet.Scale(player);
            Vector2 pos = player.transform.position;
            foreach (Player t in GfAim.Enemies(player))
            {
                Track track = TrackOf(t);
                // Vertical velocity from position deltas.
                float y = t.transform.position.y;
                float dt = now - track.LastT;
                // Velocity is only resampled when at least 0.05 s have passed, which keeps a tiny
                // dt from inflating vy. Lerping with 0.6 smooths it: Vy = 0 followed by a -10
                // sample gives -6.
                if (dt >= 0.05f)
                {
                    float vy = (y - track.LastY) / dt;
                    track.Vy = Mathf.Lerp(track.Vy, vy, 0.6f);
                    track.LastY = y;
                    track.LastT = now;
                }
                if (Immune(t)) continue;

                if (track.Extra > 0 && now >= track.ExtraNext)
                {
                    track.Extra--;
                    track.ExtraNext = now + TickEvery;
                    Tick(t, Mathf.Max(0f, GfCfg.GrHitTickDamage.Value) * scale, true);
                }
                // Mold needs all four conditions: the foe is more than GrBelow beneath the holder,
                // is falling faster than GrFallSpeed (at least 0.1), is within range, and its own
                // timer is due. This timer is separate from the seeded ticks.
                if (y < pos.y - Mathf.Max(0f, GfCfg.GrBelow.Value) && track.Vy < -Mathf.Max(0.1f, GfCfg.GrFallSpeed.Value) &&
                    Vector2.Distance(t.transform.position, pos) <= range && now >= track.Next)
                {
                    track.Next = now + TickEvery;
                    // The DPS is turned into a per-tick amount: with 8 DPS and a 0.25 s tick, each
                    // tick deals 2 before scale.
                    Tick(t, Mathf.Max(0f, GfCfg.GrMoldDps.Value) * TickEvery * scale, false);
                }
            }
        }

        private void Tick(Player t, float dmg, bool seeded)
        {
            // Zero or negative damage skips the whole tick, so no visuals or RPC are sent either.
            if (dmg <= 0f) return;
            GfNet.Damage(t, player, Vector2.down, dmg);
            // The visuals run locally and are then sent to the other clients. Damage goes only
            // through GfNet.Damage on this client.
            GfGrMoldRpc(player.playerID, t.playerID, seeded);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(GfGreenDay), nameof(GfGrMoldRpc), player.playerID, t.playerID, seeded);
            GfLog.Once(seeded ? "gr_tick_seed" : "gr_tick", seeded ? "Green Day: seeded mold ticked for the first time." : "Green Day: mold grew on a foe moving down for the first time.");
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void GfGrMoldRpc(int ownerID, int targetID, bool seeded)
        {
            float last;
            SporesAt.TryGetValue(ownerID, out last);
            // A missing owner entry reads as 0, so the first call always plays.
            if (Cine.Now >= last)
            {
                SporesAt[ownerID] = Cine.Now + 3.5f;
                Player owner = Players.ById(ownerID);
                if (owner != null) Core.StandSpirit.Play(owner, "spores", 1.1f);
            }
            Player t = Players.ById(targetID);
            // Hidden bodies get no mold sprite, which keeps the mold from giving away an invisible
            // player's position.
            if (t == null || !Core.BodyVisibility.Visible(t)) return;
            Vector2 at = t.transform.position;
            float rad = Players.Radius(t);
            Vector2 jitter = at + (UnityEngine.Random.insideUnitCircle * rad * 0.7f);
            Fx.Spawn(GfSprites.Mold, jitter, UnityEngine.Random.Range(0f, 360f), rad * 0.6f, rad * 1.4f,
                GfColors.A(Color.white, 0.85f), 0.55f, 19);
            for (int i = 0; i < (seeded ? 3 : 2); i++)
            {
                Fx.Drift(GfSprites.Spore, jitter, new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-2.5f, -0.5f)),
                    UnityEngine.Random.Range(0.12f, 0.2f), GfColors.A(Color.white, 0.8f), 0.6f, UnityEngine.Random.Range(-90f, 90f), 18);
            }
            Sfx.Play("gf_mold", 0.35f, UnityEngine.Random.Range(0.9f, 1.15f));
        }

        private void Spores()
        {
            if (Cine.Now < sporeAt || !Core.BodyVisibility.Visible(player)) return;
            sporeAt = Cine.Now + 0.35f;
            Vector2 at = Core.StandSpirit.PositionOf(player) + (UnityEngine.Random.insideUnitCircle * 0.5f);
            Fx.Drift(GfSprites.Spore, at, new Vector2(UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.Range(-1.6f, -0.8f)),
                UnityEngine.Random.Range(0.1f, 0.16f), GfColors.A(Color.white, 0.55f), 1.1f, UnityEngine.Random.Range(-60f, 60f), 12);
        }

        private sealed class Track
        {
            public float LastY, LastT, Vy;
            public float Next;
            public int Extra;
            public float ExtraNext;
        }
    }

    internal static class GfStates
    {
        private static readonly Dictionary<int, float> Swimming = new Dictionary<int, float>();
        private static readonly Dictionary<int, float> Mirrored = new Dictionary<int, float>();

        /// <summary>
        /// When the total is 0, hot patches can return early without doing any dictionary lookups.
        /// </summary>
        internal static int Count { get { return Swimming.Count + Mirrored.Count; } }

        /// <summary>
        /// Both states store an absolute expiry time; negative seconds are clamped, so the state is
        /// already expired when set.
        /// </summary>
        internal static void SetSwimming(int id, float seconds) { Swimming[id] = Cine.Now + Mathf.Max(0f, seconds); }
        internal static void EndSwimming(int id) { Swimming.Remove(id); }
        internal static void SetMirrored(int id, float seconds) { Mirrored[id] = Cine.Now + Mathf.Max(0f, seconds); }
        internal static void EndMirrored(int id) { Mirrored.Remove(id); }

        internal static bool IsSwimming(Player p)
        {
            float until;
            return p != null && Swimming.Count > 0 && Swimming.TryGetValue(p.playerID, out until) && Cine.Now < until;
        }

        internal static bool IsMirrored(Player p)
        {
            float until;
            return p != null && Mirrored.Count > 0 && Mirrored.TryGetValue(p.playerID, out until) && Cine.Now < until;
        }

        internal static void ClearAll()
        {
            Swimming.Clear();
            Mirrored.Clear();
        }
    }

    // ---- Oasis: shots that reach a swimmer pass over them ----

    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class GfGuardBulletPatch
    {
        [HarmonyPriority(Priority.High)]
        private static bool Prefix(ProjectileHit __instance, int viewID, ref bool wasBlocked, bool __runOriginal)
        {
            // Unstoppable shots go straight through, ahead of every other check, including whether
            // the original method will run.
            if (Core.Unstoppable.Is(__instance)) return true;
            // If an earlier prefix already cancelled the hit, this one keeps it cancelled.
            if (!__runOriginal) return false;
            if (GfStates.Count == 0 || __instance == null || viewID == -1 || wasBlocked) return true;
            try
            {
                PhotonView view = PhotonView.Find(viewID);
                Player target = view != null ? view.GetComponent<Player>() : null;
                if (target == null || !GfStates.IsSwimming(target)) return true;
                if (__instance.ownPlayer == target) return true; // never punish the shooter
                // The hit is marked blocked and the bullet destroyed, and false skips the original
                // hit handling, so a shot that reaches a swimmer applies nothing.
                wasBlocked = true;
                UnityEngine.Object.Destroy(__instance.gameObject);
                GfLog.Once("oa_untouchable", "Oasis: a shot passed over a swimmer for the first time.");
                return false;
            }
            catch (Exception e)
            {
                GfLog.Warn("guard_bullet", "Swim guard (bullet): " + e);
                return true;
            }
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class GfGuardDamagePatch
    {
        [HarmonyPriority(Priority.High)]
        private static bool Prefix(CharacterData ___data, ref Vector2 damage, Player damagingPlayer, bool __runOriginal)
        {
            // Damage flagged as unstoppable skips both the swim immunity and the ice armor.
            if (Core.Unstoppable.Damaging) return true;
            if (!__runOriginal) return false;
            if (GfLive.Count == 0 || ___data == null || damage == Vector2.zero) return true;
            try
            {
                Player hurt = ___data.player;
                // Self-damage is never cancelled or reduced here.
                if (hurt == null || damagingPlayer == hurt) return true;
                if (GfStates.IsSwimming(hurt)) return false; // oasis: untouchable
                if (hurt.GetComponent<GfWhiteAlbum>() != null)
                {
                    // The armor is capped at 60%, so the factor stays between 0.4 and 1. For
                    // example, WaArmor = 0.25 scales a 100 hit down to 75.
                    float factor = 1f - Mathf.Clamp(GfCfg.WaArmor.Value, 0f, 0.6f); // white album: ice armor
                    damage *= factor;
                    GfLog.Once("wa_armor", string.Format("White Album's ice armor softened a hit for the first time (x{0:0.00}).", factor));
                }
                return true;
            }
            catch (Exception e)
            {
                GfLog.Warn("guard_damage", "Damage guard: " + e);
                return true;
            }
        }
    }

    // ---- Inputs: no shooting while mirrored, swimming or erasing ----

    [HarmonyPatch(typeof(GeneralInput), "Update")]
    internal static class GfInputRulesPatch
    {
        private static void Postfix(GeneralInput __instance, CharacterData ___data)
        {
            if (GfLive.Count == 0 || ___data == null || __instance == null) return;
            try
            {
                Player p = ___data.player;
                // Only the local owner's input is edited, because input is read on the client that
                // controls the player.
                if (p == null || !Players.IsLocal(___data)) return;
                bool mirrored = GfStates.IsMirrored(p);
                if (mirrored || GfStates.IsSwimming(p) || GfKingCrimsonEffect.Erasing(p))
                {
                    __instance.shootWasPressed = false;
                    __instance.shootIsPressed = false;
                    __instance.shootWasReleased = false;
                }
                // Mirrored players lose blocking too; swimming and erasing only lose shooting.
                if (mirrored) __instance.shieldWasPressed = false;
            }
            catch (Exception e)
            {
                GfLog.Warn("input_rules", "Input rules: " + e);
            }
        }
    }

    [HarmonyPatch(typeof(PlayerJump), "Jump")]
    internal static class GfJumpPatch
    {
        private static void Prefix(CharacterData ___data, ref float multiplier)
        {
            if (GfLive.Count == 0 || ___data == null) return;
            try
            {
                if (!Players.IsLocal(___data)) return;
                multiplier *= GfShrink.JumpMult(___data.player);
            }
            catch (Exception e)
            {
                GfLog.Warn("jump", "Jump rule: " + e.Message);
            }
        }
    }

    [HarmonyPatch(typeof(Gun), "Attack")]
    internal static class GfAttackPatch
    {
        /// <summary>
        /// Can come back null; the code then falls back to attackSpeed.
        /// </summary>
        private static readonly System.Reflection.MethodInfo CooldownGetter = AccessTools.PropertyGetter(typeof(Gun), "usedCooldown");

        private static void Postfix(Gun __instance, bool __result, bool forceAttack)
        {
            if (!__result || forceAttack || GfLive.Count == 0 || __instance == null) return;
            try
            {
                Player p = __instance.player;
                if (p == null || p.data == null || !Players.IsLocal(p.data)) return;
                float loss = GfGratefulDead.FireRateLoss(p);
                if (loss <= 0.001f) return;
                float cd = CooldownGetter != null ? (float)CooldownGetter.Invoke(__instance, null) : __instance.attackSpeed;
                // A negative sinceAttack makes the next shot wait longer. The extra wait is
                // cd*(1/(1-loss)-1); with cd 0.5 and loss 0.2 that is 0.125 s, so the full gap
                // becomes 0.625. The 0.1 floor caps the factor at 10.
                __instance.sinceAttack = -cd * ((1f / Mathf.Max(0.1f, 1f - loss)) - 1f);
            }
            catch (Exception e)
            {
                GfLog.Warn("attack", "Aging fire rate: " + e.Message);
            }
        }
    }

    [HarmonyPatch(typeof(PlayerCollision), "FixedUpdate")]
    internal static class GfSwimCollisionPatch
    {
        /// <summary>
        /// While swimming, collision is skipped but lastPos is still updated, so the body doesn't
        /// see one large jump once swimming ends.
        /// </summary>
        private static bool Prefix(PlayerCollision __instance, ref Vector2 ___lastPos, CharacterData ___data)
        {
            if (GfStates.Count == 0 || ___data == null || __instance == null) return true;
            try
            {
                if (!GfStates.IsSwimming(___data.player)) return true;
                ___lastPos = __instance.transform.position;
                return false;
            }
            catch (Exception e)
            {
                GfLog.Warn("swim_col", "Swim collision: " + e.Message);
                return true;
            }
        }
    }
}
