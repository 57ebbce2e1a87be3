using System;
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace StandverseCards.Sections.JoJolion
{
    // Condition visuals and behaviour: slip, soft target, string-bound
    // puppet, skewed aim, the nut halo and the mark halo. The small
    // component is lazily attached to a player when a condition first
    // lands; every patch in this file bails out through the Live counter
    // when no such component exists.
    public class JlStatus : MonoBehaviour
    {
        internal enum Kind : int { Slip = 0, Soft = 1, Puppet = 2, Skew = 3, Nuts = 4, Marks = 5 }
        /// <summary>
        /// Mirrors All.Count; the patches below read it as a cheap check before any GetComponent.
        /// </summary>
        internal static int Live;
        private static readonly List<JlStatus> All = new List<JlStatus>();

        // Four limb anchors orbiting the body (player-local units).
        private static readonly Vector2[] Limbs =
        {
            new Vector2(.85f, .15f), new Vector2(-.85f, .15f),
            new Vector2(.4f, -.8f), new Vector2(-.4f, -.8f)
        };

        private Player player;
        internal float SlipUntil, SoftUntil, PuppetUntil, SkewUntil;
        internal float NutsUntil, MarksUntil;
        internal int SkewShots;
        internal int PuppeteerId = -1;
        internal int Nuts, Marks;
        internal float SkewArmedUntil;
        internal float SkewSign = 1f;
        // Slipping body keeps its momentum: while a slip lasts, this is the
        // x-velocity the body is carried along with (recorded on the first
        // physics step of the slip).
        internal float SlipVx;
        /// <summary>
        /// False until the movement patch records SlipVx on the first physics step of a slip.
        /// </summary>
        internal bool SlipHasVx;

        internal bool Slipping => Cine.Now < SlipUntil;
        internal bool Soft => Cine.Now < SoftUntil;
        internal bool Puppet => Cine.Now < PuppetUntil;
        internal bool Skewing => SkewShots > 0 && Cine.Now < SkewUntil;

        private float jumpHold, seed, nextDrip;
        private SpriteRenderer[] nutIcons, markIcons;
        private SpriteRenderer sheen, ooze;

        internal static JlStatus Of(Player p)
            => p != null ? p.GetComponent<JlStatus>() : null;

        internal static JlStatus Ensure(Player p)
        {
            if (p == null || p.data == null || p.data.dead) return null;
            // Reuses the existing component so a player never carries two.
            return p.GetComponent<JlStatus>() ?? p.gameObject.AddComponent<JlStatus>();
        }

        internal static bool IsSoft(Player p)
        {
            JlStatus s = Of(p);
            return s != null && s.Soft;
        }

        // ---- networked application ------------------------------------

        internal static void Send(Player target, Kind kind, float seconds, int value = 0)
        {
            if (target == null) return;
            // Applying locally before sending means the caller sees the effect at once, offline or
            // online.
            JlStatusRpc(target.playerID, (int)kind, seconds, value); // apply locally first
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(JlStatus), nameof(JlStatusRpc),
                    target.playerID, (int)kind, seconds, value);
        }

        [UnboundRPC]
        public static void JlStatusRpc(int targetID, int kind, float seconds, int value)
        {
            JlStatus s = Ensure(Players.ById(targetID));
            if (s == null) return;
            // Durations are capped at 6 seconds and negatives become zero, whatever the sender
            // asks for.
            float until = Cine.Now + Mathf.Clamp(seconds, 0f, 6f);
            switch ((Kind)kind)
            {
                case Kind.Slip:
                    // Only a slip that had already ended recaptures momentum; extending a live
                    // slip keeps the carried velocity.
                    if (!s.Slipping) s.SlipHasVx = false;   // fresh slip: capture the velocity again
                    // Slip and soft only ever extend, never shorten, an active timer.
                    s.SlipUntil = Mathf.Max(s.SlipUntil, until);
                    break;
                case Kind.Soft: s.SoftUntil = Mathf.Max(s.SoftUntil, until); break;
                // Puppet overwrites both timer and puppeteer, so the latest caster takes the
                // strings.
                case Kind.Puppet: s.PuppetUntil = until; s.PuppeteerId = value; break;
                case Kind.Skew:
                    // Shot count never drops from a new cast; the timer is replaced outright.
                    s.SkewShots = Mathf.Max(s.SkewShots, value);     // value = shot count
                    s.SkewUntil = until;
                    break;
                // A value of zero or less clears the halo at once by zeroing its timer.
                case Kind.Nuts: s.Nuts = Mathf.Clamp(value, 0, 6); s.NutsUntil = value > 0 ? until : 0f; break;
                case Kind.Marks: s.Marks = Mathf.Clamp(value, 0, 4); s.MarksUntil = value > 0 ? until : 0f; break;
            }
        }

        internal static void ClearAll()
        {
            foreach (JlStatus s in All.ToArray()) if (s != null) Destroy(s);
            All.Clear();
            Live = 0;
        }

        // ---- lifecycle -------------------------------------------------

        private void Awake()
        {
            player = GetComponent<Player>();
            seed = UnityEngine.Random.value * 10f;
            All.Add(this);
            Live = All.Count;
        }

        private void OnDisable()
        {
            // The component outlives round resets untouched: a pooled,
            // reactivated body must not still read as slipping/soft/puppet.
            SlipUntil = SoftUntil = PuppetUntil = SkewUntil = NutsUntil = MarksUntil = 0f;
            // Also resets the shot and halo counts so no leftover state shows after reactivation.
            SkewShots = Nuts = Marks = 0;
            HideAll();
        }

        private void OnDestroy()
        {
            All.Remove(this);
            Live = All.Count;
            // Icons are made without a parent, so they must be destroyed here or they outlive the
            // player.
            DestroyIcons(nutIcons);
            DestroyIcons(markIcons);
            if (sheen != null) Destroy(sheen.gameObject);
            if (ooze != null) Destroy(ooze.gameObject);
        }

        private static void DestroyIcons(SpriteRenderer[] icons)
        {
            if (icons == null) return;
            foreach (SpriteRenderer r in icons) if (r != null) Destroy(r.gameObject);
        }

        private void HideAll()
        {
            if (nutIcons != null) foreach (SpriteRenderer r in nutIcons) if (r != null) r.enabled = false;
            if (markIcons != null) foreach (SpriteRenderer r in markIcons) if (r != null) r.enabled = false;
            if (sheen != null) sheen.enabled = false;
            if (ooze != null) ooze.enabled = false;
        }

        private void Update()
        {
            try
            {
                if (player == null || player.data == null || player.data.dead) return;
                // Counts expire here rather than in the RPC, so halos vanish on time without
                // another message.
                if (Cine.Now >= NutsUntil) Nuts = 0;
                if (Cine.Now >= MarksUntil) Marks = 0;
                if (SkewShots > 0 && Cine.Now >= SkewUntil) SkewShots = 0;

                // Hidden bodies also hide their halos, sheen and ooze.
                if (!Core.BodyVisibility.Visible(player)) { HideAll(); return; }

                Vector2 at = player.transform.position;
                float r = Players.Radius(player);
                DrawNuts(at, r);
                DrawMarks(at, r);
                DrawSlip(at, r);
                DrawSoft(at, r);
                if (Puppet) DrawStrings(at, r);
            }
            catch (Exception e) { JlLog.Warn("status_draw", "Status visuals: " + e.Message); }
        }

        private void DrawNuts(Vector2 at, float r)
        {
            int n = Nuts;
            // Sprites are created lazily the first time a nut count appears, then reused.
            if (n <= 0 && nutIcons == null) return;
            if (nutIcons == null)
            {
                // Only three icons exist although Nuts allows up to 6, so at most three show.
                nutIcons = new SpriteRenderer[3];
                Sprite sp = Core.Fx.Sprite("jl_nut", .5f, .5f) ?? Visuals.DotSprite;
                for (int i = 0; i < 3; i++)
                    nutIcons[i] = Core.Fx.MakeSprite("SV_JlNut", sp, Color.white, 31);
            }
            for (int i = 0; i < nutIcons.Length; i++)
            {
                SpriteRenderer s = nutIcons[i];
                if (s == null) continue;
                // Icons beyond the current count stay disabled.
                bool on = i < n;
                s.enabled = on;
                if (!on) continue;
                Vector2 anchor = Limbs[i] * r;
                s.transform.position = new Vector3(at.x + anchor.x, at.y + anchor.y, 0);
                s.transform.rotation = Quaternion.Euler(0, 0, Cine.Now * 160f + i * 40f);
                s.transform.localScale = Vector3.one * r * 0.55f;
            }
        }

        private void DrawMarks(Vector2 at, float r)
        {
            int n = Marks;
            if (n <= 0 && markIcons == null) return;
            if (markIcons == null)
            {
                markIcons = new SpriteRenderer[4];
                // mark sprite, falling back to a ring
                Sprite sp = Core.Fx.Sprite("jl_mark", .5f, .5f) ?? Core.Fx.RingSprite;
                for (int i = 0; i < 4; i++)
                    markIcons[i] = Core.Fx.MakeSprite("SV_JlMark", sp, Color.white, 31);
            }
            // A puppet shows all four marks regardless of the Marks count.
            bool tethered = Puppet; // a puppet shows every limb's mark
            for (int i = 0; i < markIcons.Length; i++)
            {
                SpriteRenderer s = markIcons[i];
                if (s == null) continue;
                bool on = tethered || i < n;
                s.enabled = on;
                if (!on) continue;
                Vector2 anchor = Limbs[i] * r;
                s.transform.position = new Vector3(at.x + anchor.x, at.y + anchor.y, 0);
                float pulse = 1f + 0.12f * Mathf.Sin(Cine.Now * 9f + i);
                s.transform.localScale = Vector3.one * r * 0.6f * pulse;
            }
        }

        private void DrawSlip(Vector2 at, float r)
        {
            if (!Slipping) { if (sheen != null) sheen.enabled = false; return; }
            if (sheen == null)
                sheen = Core.Fx.MakeSprite("SV_JlSlip",
                    Core.Fx.Sprite("jl_bubble", .5f, .5f) ?? Core.Fx.RingSprite,
                    JlColors.A(Color.white, 0.6f), 30);
            sheen.enabled = true;
            float squash = 1f + 0.1f * Mathf.Sin(Cine.Now * 12f + seed);
            sheen.transform.position = new Vector3(at.x, at.y - r * 0.85f, 0);
            sheen.transform.localScale = new Vector3(r * 2.6f * squash, r * 0.8f / squash, 1f);
        }

        private void DrawSoft(Vector2 at, float r)
        {
            if (!Soft) { if (ooze != null) ooze.enabled = false; return; }
            if (ooze == null)
                ooze = Core.Fx.MakeSprite("SV_JlOoze", Visuals.GlowSprite,
                                          JlColors.A(JlColors.Melt, 0.35f), 29);
            ooze.enabled = true;
            ooze.transform.position = new Vector3(at.x, at.y - r * 0.2f, 0);
            float w = r * 2.6f * (1f + 0.06f * Mathf.Sin(Cine.Now * 4f + seed));
            ooze.transform.localScale = new Vector3(w * 1.15f, w * 0.85f, 1);
            if (Cine.Now < nextDrip) return;
            // Drips spawn at most every 0.1 seconds, independent of frame rate.
            nextDrip = Cine.Now + 0.1f;
            Core.Fx.Spark(at + new Vector2(UnityEngine.Random.Range(-r, r) * 0.7f, -r * 0.5f),
                          Vector2.down * UnityEngine.Random.Range(1.5f, 4f), 0.14f,
                          JlColors.A(JlColors.Melt, 0.85f), 0.4f, 18);
        }

        private void DrawStrings(Vector2 at, float r)
        {
            if (Cine.Now < nextString) return;
            // Strings are redrawn as short-lived beams every 0.06 seconds rather than kept as
            // objects.
            nextString = Cine.Now + 0.06f;
            Player puppeteer = Players.ById(PuppeteerId);
            // Hidden or missing puppeteers draw no strings, but the puppet timer still runs.
            if (puppeteer == null || !Core.BodyVisibility.Visible(puppeteer)) return;
            Vector2 hand = Core.StandSpirit.PositionOf(puppeteer);
            for (int i = 0; i < 4; i++)
                Core.Fx.Beam(hand, at + Limbs[i] * r, 0.035f,
                             JlColors.A(JlColors.Puppet, 0.55f), 0.08f);
        }
        private float nextString;

        // The puppet's GeneralInput direction and jump flags are rewritten
        // from the puppeteer's current velocity, X only. A fresh jump by the
        // puppeteer surfaces as a jump press, and the jump stays held for a
        // short while as long as the puppeteer keeps rising.
        internal void PuppetInput(GeneralInput input)
        {
            Player puppeteer = Players.ById(PuppeteerId);
            if (puppeteer == null || puppeteer.data == null || puppeteer.data.dead) return;
            Vector2 pv = JlMotion.Velocity(puppeteer);
            // Below 1.2 u/s the puppet stands still; above, full input is reached at 6 u/s.
            float x = Mathf.Abs(pv.x) < 1.2f ? 0f : Mathf.Clamp(pv.x / 6f, -1f, 1f);
            input.direction = new Vector3(x, 0, 0);      // PlayerVelocity converts to the velocity
            // jumpHold blocks a second press while the previous jump is still being held.
            if (JlMotion.JumpedRecently(puppeteer, .12f) && jumpHold <= 0f)
            {
                input.jumpWasPressed = true;
                jumpHold = 0.25f;
            }
            else input.jumpWasPressed = false;
            if (jumpHold > 0f)
            {
                jumpHold -= UnityEngine.Time.deltaTime;
                // The held jump lasts only while the puppeteer is still rising faster than 1 u/s.
                input.jumpIsPressed = pv.y > 1f;
            }
            else input.jumpIsPressed = false;
        }
    }

    // Per-player motion ledger: smoothed velocity from position deltas,
    // plus a stamp of when the body was last seen starting to rise.
    internal static class JlMotion
    {
        private sealed class Track
        {
            public Vector2 Last;
            public Vector2 Vel;
            public int Frame = -1;
            public float JumpAt = -10f;
        }
        private static readonly Dictionary<int, Track> Tracks = new Dictionary<int, Track>();

        private static Track Get(Player p)
        {
            Track t;
            // A new track starts at the current position so the first sample has no jump in
            // distance.
            if (!Tracks.TryGetValue(p.playerID, out t))
                Tracks[p.playerID] = t = new Track { Last = p.transform.position };
            // Sampled once per frame; later calls in the same frame reuse the cached velocity.
            if (t.Frame == UnityEngine.Time.frameCount) return t;
            float dt = UnityEngine.Time.deltaTime;
            Vector2 at = p.transform.position;
            // A respawn/teleport or a gap in sampling must not read as
            // huge velocity: drop stale motion.
            if (t.Frame >= 0 && dt > 0.0001f && UnityEngine.Time.frameCount - t.Frame <= 2)
            {
                Vector2 inst = (at - t.Last) / dt;
                if (inst.sqrMagnitude > 3600f) inst = Vector2.zero; // > 60 u/s: a warp, not motion
                float prevVy = t.Vel.y;
                // Frame-rate-independent smoothing; at 60 fps each sample moves about 21% toward
                // the raw value.
                t.Vel = Vector2.Lerp(t.Vel, inst, 1f - Mathf.Exp(-14f * dt));
                // A jump is stamped only when vertical speed crosses from at most 3 to above 6
                // u/s.
                if (t.Vel.y > 6f && prevVy <= 3f) t.JumpAt = Cine.Now; // a genuine rising edge
            }
            else
            {
                t.Vel = Vector2.zero;
            }
            t.Last = at;
            t.Frame = UnityEngine.Time.frameCount;
            return t;
        }

        internal static Vector2 Velocity(Player p)
            => p != null ? Get(p).Vel : Vector2.zero;

        internal static bool JumpedRecently(Player p, float within)
            => p != null && Cine.Now - Get(p).JumpAt <= within;

        internal static void Clear() => Tracks.Clear();
    }

    // ---------------- velocity patch ----------------

    // Slip keeps the body's momentum: the x velocity it carried when the
    // slip began is kept as a target, and only a fraction (SwGrip) of any
    // change to it is applied each physics step. A soft target has its x
    // velocity scaled down by the configured movement trim.
    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class JlStatusMovePatch
    {
        private static void Prefix(CharacterData ___data, ref Vector2 ___velocity)
        {
            // A count of zero lets every physics step skip the lookup.
            if (JlStatus.Live == 0) return; // nobody has a live status: skip the GetComponent
            try
            {
                // Only the locally controlled body is changed; other clients adjust their own.
                if (___data == null || ___data.player == null
                    || !Players.IsLocal(___data)) return;
                JlStatus s = ___data.player.GetComponent<JlStatus>();
                // A frozen body keeps its velocity untouched.
                if (s == null || Core.TimeStop.IsFrozen(___data.player)) return;
                if (s.Slipping)
                {
                    if (!s.SlipHasVx) { s.SlipVx = ___velocity.x; s.SlipHasVx = true; }
                    float grip = Mathf.Clamp01(JlCfg.SwGrip.Value);
                    // With grip 0.2 and a carried speed of 8, a push to 0 yields 6.4 this step.
                    ___velocity.x = s.SlipVx + (___velocity.x - s.SlipVx) * grip;
                    // The blended value becomes the next step's carried speed, so momentum decays
                    // by grip each step.
                    s.SlipVx = ___velocity.x;
                }
                else s.SlipHasVx = false;
                if (s.Soft)
                {
                    // Trim stays between 0.1 and 1; e.g. VcMove 0.5 gives trim 0.5, a scale of
                    // 3.125 / 3.625 ≈ 0.86.
                    float trim = Mathf.Clamp(1f - JlCfg.VcMove.Value, 0.1f, 1f);
                    // A trim of 1 leaves speed unchanged (6.25 / 6.25).
                    ___velocity.x *= (6.25f * trim) / (1f + 5.25f * trim);
                }
            }
            catch (Exception e) { JlLog.Warn("status_move", "Status movement failed: " + e.Message); }
        }
    }

    // ---------------- Fun Fun Fun input ----------------

    // After GeneralInput.Update has written the local player's movement
    // and jump request, a puppet's input is overwritten with its
    // puppeteer's motion. Stunned or frozen puppets are left alone.
    [HarmonyPatch(typeof(GeneralInput), "Update")]
    internal static class JlPuppetInputPatch
    {
        private static void Postfix(GeneralInput __instance, CharacterData ___data)
        {
            if (JlStatus.Live == 0) return; // nobody has a live status: skip every GetComponent
            try
            {
                // Stunned or frozen puppets keep their own input.
                if (___data == null || ___data.player == null || ___data.dead
                    || !Players.IsLocal(___data)) return;
            JlStatus s = ___data.player.GetComponent<JlStatus>();
            if (s == null || !s.Puppet
                || __instance.stunnedInput || ___data.isStunned
                || Core.TimeStop.IsFrozen(___data.player)) return;
                s.PuppetInput(__instance);
            JlLog.Once("puppet_input", "Fun Fun Fun: a puppet's input copied its puppeteer for the first time.");
            }
            catch (Exception e) { JlLog.Warn("puppet_input", "Puppet input failed: " + e.Message); }
        }
    }

    // ---------------- damage trim ----------------

    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class JlSoftDamagePatch
    {
        private static void Prefix(CharacterData ___data, ref Vector2 damage)
        {
            if (JlStatus.Live == 0) return; // nobody has a live status: skip the GetComponent
            try
            {
                if (___data == null || ___data.player == null
                    || !JlStatus.IsSoft(___data.player)) return;
                // Soft targets take 1x to 3x damage; the setting cannot reduce it.
                damage *= Mathf.Clamp(JlCfg.VcTaken.Value, 1f, 3f);
            }
            catch (Exception e) { JlLog.Warn("soft_dmg", "Soft damage scale failed: " + e.Message); }
        }
    }

    // ---------------- skewed shots ----------------

    // Nut King Call: each affected shot fires just off the aim. Attack arms
    // a short window in which getShootRotation is turned to one side.
    // forceAttack paths keep the exact aim; the shot count decrements only
    // after Attack succeeds, so blocked clicks do not waste it.
    [HarmonyPatch(typeof(Gun), nameof(Gun.Attack))]
    internal static class JlSkewAttackPatch
    {
        private static void Prefix(Gun __instance, bool forceAttack, out bool __state)
        {
            __state = false;
            // Forced attacks never arm the skew, so they keep the exact aim.
            if (JlStatus.Live == 0 | forceAttack || __instance == null) return;
            try
            {
                Player p = __instance.player;
                if (p == null || p.data == null || !Players.IsLocal(p.data)) return;
                JlStatus s = p.GetComponent<JlStatus>();
                if (s == null || !s.Skewing) return;
                // The window lasts 0.4 seconds, long enough for getShootRotation calls made during
                // this attack.
                s.SkewArmedUntil = Cine.Now + 0.4f;
                // Each attack picks a random side.
                s.SkewSign = UnityEngine.Random.value < .5f ? -1f : 1f;
                __state = true;
            }
            catch (Exception e) { JlLog.Warn("skew_arm", "Skew: " + e.Message); }
        }

        private static void Postfix(Gun __instance, bool __result, bool __state)
        {
            // Only an armed and successful Attack spends a shot.
            if (!__state || !__result || __instance == null || __instance.player == null) return;
            JlStatus s = __instance.player.GetComponent<JlStatus>();
            if (s != null && s.SkewShots > 0) s.SkewShots--;
            JlLog.Once("skew_shot", "Nut King Call: a loosened gun fired off aim for the first time.");
        }
    }

    [HarmonyPatch(typeof(Gun), "getShootRotation")]
    internal static class JlSkewRotationPatch
    {
        private static void Postfix(Gun __instance, ref Quaternion __result)
        {
            if (JlStatus.Live == 0 || __instance == null || __instance.player == null) return;
            try
            {
                JlStatus s = __instance.player.GetComponent<JlStatus>();
                // Applies to any player with an armed window, not only the local one.
                if (s == null || Cine.Now >= s.SkewArmedUntil) return;
                // Offset is limited to 0–90 degrees either side of the aim.
                float angle = s.SkewSign * Mathf.Clamp(JlCfg.NkSkew.Value, 0f, 90f);
                __result = Quaternion.AngleAxis(angle, Vector3.forward) * __result;
            }
            catch (Exception e) { JlLog.Warn("skew_rot", "Skew rotation: " + e.Message); }
        }
    }

    // ---------------- Return to Zero ----------------

    // When a body is returned to zero by an attacker carrying any of these
    // effects, the body's own conditions clear and the attacker's
    // per-victim effects forget it.
    internal static class JlReturn
    {
        private static bool hooked;
        internal static void Hook()
        {
            // Guards against subscribing twice, which would run the cleanup twice per event.
            if (hooked) return;
            hooked = true;
            Core.StandCounters.ReturnedToZero += OnReturned;
        }

        private static void OnReturned(Player returner, Player attacker)
        {
            try
            {
                if (returner == null || attacker == null) return;
                // Cleanup runs only when the attacker carries at least one of these effects.
                if (attacker.GetComponent<JlSoftWetEffect>() == null
                    && attacker.GetComponent<JlGoBeyondEffect>() == null
                    && attacker.GetComponent<JlNutKingEffect>() == null
                    && attacker.GetComponent<JlFunFunEffect>() == null
                    && attacker.GetComponent<JlSpeedKingEffect>() == null
                    && attacker.GetComponent<JlVitaminEffect>() == null) return;
                JlStatus own = JlStatus.Of(returner);
                if (own != null)
                {
                    // Same reset as OnDisable, but the component stays and its visuals update on
                    // the next frame.
                    own.SlipUntil = own.SoftUntil = own.PuppetUntil = own.SkewUntil = own.NutsUntil = own.MarksUntil = 0f;
                    own.SkewShots = own.Nuts = own.Marks = 0;
                }
                attacker.GetComponent<JlNutKingEffect>()?.Forget(returner.playerID);
                attacker.GetComponent<JlFunFunEffect>()?.Forget(returner.playerID);
                attacker.GetComponent<JlSpeedKingEffect>()?.Forget(returner.playerID);
                JlLog.Once("rtz", string.Format("Return to Zero undid player {0}'s JOJOLION effects on player {1}.",
                    attacker.playerID, returner.playerID));
            }
            catch (Exception e) { JlLog.Warn("rtz", "Return to Zero cleanup: " + e.Message); }
        }
    }
}
