/*
 * Adds a block-triggered technique that freezes the local player's bullets in place and throws
 * them at the nearest foe. Two Harmony prefixes skip Update on any MoveTransform or RayCastTrail
 * found in GfKraftHold's hanging sets, which holds those bullets still. The first block starts a
 * fix through BeginFix, and a second block or the timer in Update ends it through ReleaseNow. Both
 * run their RPC locally and, when networked, on the other clients, so each client changes its own
 * copies of the bullets. A release also fires any caught enemy shots back as homing slugs.
 */
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWindFoes
{
    [HarmonyPatch(typeof(MoveTransform), "Update")]
    internal static class GfHangPatch
    {
        private static bool Prefix(MoveTransform __instance)
        {
            // Returning false skips the original Update; the count check avoids a set lookup when
            // nothing is hanging.
            return GfKraftHold.Hanging.Count == 0 || !GfKraftHold.Hanging.Contains(__instance);
        }
    }

    [HarmonyPatch(typeof(RayCastTrail), "Update")]
    internal static class GfHangTrailPatch
    {
        private static bool Prefix(RayCastTrail __instance)
        {
            return GfKraftHold.HangingTrails.Count == 0 || !GfKraftHold.HangingTrails.Contains(__instance);
        }
    }

    public class GfKraftWork : BlockTechnique
    {
        /// <summary>
        /// Registry of instances so that RearmAll can reset every one of them.
        /// </summary>
        internal static readonly List<GfKraftWork> All = new List<GfKraftWork>();
        private float readyAt;
        private float fixUntil;
        private bool fixing;
        private bool fromHang;

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
            GfLive.Add();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
            GfLive.Remove();
            // When the player also has a GfFixedFooting component, the held bullets are left alone
            // rather than released.
            if (player != null && player.GetComponent<GfFixedFooting>() == null)
            {
                GfKraftHold.ClearPlayer(player);
            }
        }

        internal static void RearmAll()
        {
            foreach (GfKraftWork w in All)
            {
                if (w == null)
                {
                    continue;
                }
                // Only the cooldown and flag are reset; bullets still held are released later by
                // GfKraftHold's watchdog.
                w.readyAt = 0f;
                w.fixing = false;
            }
        }

        internal bool Fixing => fixing;

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || TimeStop.IsFrozen(player) || StandRules.Evolved(player, "Kraft Work"))
            {
                return;
            }
            // Blocking while a fix is active acts as an early release instead of starting another
            // fix.
            if (fixing)
            {
                ReleaseNow(false);
                return;
            }
            if (Cine.Now < readyAt)
            {
                return;
            }
            // The configured duration is clamped to 0.5–4 seconds here, within the 0.2–4 range
            // that GfKraftHold.Begin enforces again.
            BeginFix(Mathf.Clamp(GfCfg.KwFixSeconds.Value, 0.5f, 4f),
                Mathf.Clamp(GfCfg.KwHangAfter.Value, 0f, 0.5f), false);
        }

        internal void BeginFix(float seconds, float hangAfter, bool hang)
        {
            fixing = true;
            // A fix started from a hang is never timed out by Update, so whoever started it must
            // call ReleaseNow.
            fromHang = hang;
            fixUntil = Cine.Now + seconds;
            // Hang-started fixes get a catch time of zero, so the RPC opens no catcher for them.
            float catchS = hang ? 0f : Mathf.Clamp(GfCfg.KwCatchSeconds.Value, 0f, 1f);
            // The local call runs directly because RPC_Others reaches only the other clients.
            GfKwFixRpc(player.playerID, seconds, hangAfter, catchS);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(GfKraftWork), nameof(GfKwFixRpc),
                    new object[] { player.playerID, seconds, hangAfter, catchS });
            }
            GfLog.Once(hang ? "kw_fix_hang" : "kw_fix",
                hang ? "Fixed Bullet Hail: the mid-air hang started a Kraft Work fix for the first time."
                     : $"Kraft Work: first fix ({seconds:0.0}s).");
        }

        internal void ReleaseNow(bool hailCombo)
        {
            if (!fixing)
            {
                return;
            }
            fixing = false;
            // The cooldown, clamped to 1–7 seconds, starts at release, so a long fix does not
            // shorten the wait for the next one.
            readyAt = Cine.Now + Mathf.Clamp(GfCfg.KwCooldown.Value, 1f, 7f);
            Player foe = GfAim.Nearest(player, transform.position,
                Mathf.Max(5f, GfCfg.KwRange.Value), false);
            // Without a foe, the target is zero and aimed is false, so bullets resume their own
            // saved directions.
            Vector2 target = foe != null ? (Vector2)foe.transform.position : Vector2.zero;
            float dmg = hailCombo || fromHang
                ? Mathf.Clamp(GfCfg.FhReleaseDamage.Value, 0.5f, 4f)
                : Mathf.Clamp(GfCfg.KwReleaseDamage.Value, 0.5f, 4f);
            float cDmg;
            // The catch is read locally before the release RPC runs EndCatch, which would
            // otherwise discard the caught count.
            int caught = GfKraftHold.TakeCatch(player.playerID, out cDmg);
            GfKwReleaseRpc(player.playerID, target.x, target.y, foe != null, dmg);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(GfKraftWork), nameof(GfKwReleaseRpc),
                    new object[] { player.playerID, target.x, target.y, foe != null, dmg });
            }
            if (caught > 0 && foe != null)
            {
                Vector2 from = GfAim.SpiritOrigin(player);
                float blend = cDmg * Mathf.Clamp(GfCfg.KwCatchDamage.Value, 0f, 3f);
                // The fifth argument grows by 9 per caught shot up to 60 (3 shots give 27), and
                // each slug carries the caught shots' mean damage times the configured factor.
                GfOrb.Volley(player, GfOrbKind.Slug, from, target - from, caught,
                    Mathf.Min(60f, 9f * caught), 46f, blend, foe, GfOrb.FlagHoming);
                GfLog.Once("kw_return", $"Kraft Work fired {caught} caught shot(s) back for the first time ({blend:0} each).");
            }
        }

        private void Update()
        {
            if (!IsLocal || !fixing)
            {
                return;
            }
            if (!Alive)
            {
                // Dying mid-fix only clears the flag; no release or cooldown happens here, and
                // GfKraftHold's Tick releases the bullets once it sees the owner dead.
                fixing = false;
                return;
            }
            if (fromHang)
            {
                return;
            }
            if (Cine.Now >= fixUntil)
            {
                ReleaseNow(false);
            }
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void GfKwFixRpc(int ownerID, float seconds, float hangAfter, float catchSeconds)
        {
            Player owner = Players.ById(ownerID);
            // A dead or missing owner on this client gets no fix or visuals.
            if (owner == null || owner.data == null || owner.data.dead)
            {
                return;
            }
            GfKraftHold.Begin(owner, seconds, hangAfter);
            if (catchSeconds > 0f)
            {
                GfKraftHold.BeginCatch(owner, catchSeconds,
                    Mathf.Clamp(GfCfg.KwCatchRadius.Value, 0f, 10f),
                    Mathf.Clamp(GfCfg.KwMaxCaught.Value, 0, 16));
            }
            // When the spirit has no playable fix animation, a flash is used instead.
            if (!StandSpirit.Play(owner, "fix", 0.5f, GfKingCrimsonEffect.AimOf(owner)))
            {
                StandSpirit sp = StandSpirit.Of(owner);
                if (sp != null)
                {
                    sp.Flash(1f);
                }
            }
            Fx.Ring(owner.transform.position, 0.6f, 4.5f, GfColors.A(GfColors.Kraft, 0.85f), 0.3f);
            Sfx.Play("gf_fix", 0.9f, Random.Range(0.95f, 1.05f));
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void GfKwReleaseRpc(int ownerID, float tx, float ty, bool aimed, float damageMult)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null)
            {
                return;
            }
            // The catcher and slugs are cleared before the release on every client, including
            // those where TakeCatch never ran.
            GfKraftHold.EndCatch(ownerID);
            GfKraftSlugs.Clear(ownerID, aimed);
            int n = GfKraftHold.Release(owner, new Vector2(tx, ty), aimed, damageMult,
                Mathf.Clamp(GfCfg.KwReleaseSpeed.Value, 0.5f, 3f),
                Mathf.Clamp(GfCfg.KwMinSpeed.Value, 5f, 120f));
            Vector2 dir = GfNet.DirTo(owner.transform.position, new Vector2(tx, ty));
            if (aimed && !StandSpirit.Play(owner, "release", 0.45f, dir))
            {
                StandSpirit sp = StandSpirit.Of(owner);
                if (sp != null)
                {
                    sp.Strike(new Vector2(tx, ty), 0.3f);
                }
            }
            if (owner.gameObject.activeInHierarchy)
            {
                Fx.Ring(owner.transform.position, 4f, 0.4f, GfColors.A(GfColors.Kraft, 0.8f), 0.22f);
            }
            Sfx.Play("gf_release", 1f, Random.Range(0.95f, 1.05f));
            GfLog.Once("kw_release", $"Kraft Work released fixed shots for the first time ({n} on this client, aimed {aimed}).");
        }
    }
}
