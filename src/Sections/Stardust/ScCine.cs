/*
 * Plays the Stardust stand cinematics: it registers a stand-sprite provider and hooks for two
 * cinematic ids, and hooks TimeStop so that a World-card holder's time stop plays Za Warudo when
 * it begins and when it ends. For Road Roller, TryOpener shows a lunge pose on every client and
 * arms an Opener component on the calling client. After OpenerSeconds the Opener runs a capsule
 * hit test; a hit starts the Roller cinematic, whose owner-side events drive TimeStop, damage and
 * knockback, and a miss calls the fallback. The static sets FullStopUsed and RollerUsed are keyed
 * by playerID and limit each player to one full stop and one opener until Rearm clears them.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.Stardust
{
    // Cinematics for the Stardust section: the Za Warudo time stop and the
    // Road Roller Da opener. Stand sprites come through provider "sv.stand";
    // role behaviour goes through CineHooks.
    internal static class ScCine
    {
        /// <summary>
        /// These ids are used both to look up and play the cinematics and to recognise a caster's
        /// current run, as in RollerPlaying and StopEnded.
        /// </summary>
        internal const string StopId = "sv_za_warudo";
        internal const string RollerId = "sv_road_roller";
        const float OpenerSeconds = 0.2f;
        const float CapsuleLength = 5f;
        const float CapsuleWidth = 1.6f;
        /// <summary>
        /// Caps the confirmed hit as a fraction of the target's max health, with max health floored
        /// at 1; a target with 100 max health takes at most 75.
        /// </summary>
        const float DamageCap = 0.75f;
        const float RollerStopSeconds = 3f;

        /// <summary>
        /// Holds the IDs of players who already got the full Za Warudo role; their later stops play
        /// the short role.
        /// </summary>
        static readonly HashSet<int> FullStopUsed = new HashSet<int>();
        /// <summary>
        /// An ID is added only after Cine.Start succeeds, so a missed or blocked opener does not
        /// use up the player's opener.
        /// </summary>
        static readonly HashSet<int> RollerUsed = new HashSet<int>();
        static readonly RollerHooks Roller = new RollerHooks();
        static readonly StopHooks Stop = new StopHooks();

        // World width per pose (pixels per unit = texture width / width).
        static readonly Dictionary<string, float> PoseWidth = new Dictionary<string, float>
        {
            { "pv_tw_timestop", 3.44f }, { "pv_tw_zip", 2.81f }, { "pv_tw_rush", 2.53f },
            { "pv_tw_gesture", 2.92f }, { "pv_tw_strike", 2.8f },
            { "pv_sp_rush", 3.42f }, { "pv_sp_strike", 3.58f },
            { "pv_ta4_infinite", 4.03f },
            { "pv_mih_idle", 2.98f }
        };

        internal static void Init(BaseUnityPlugin plugin)
        {
            // Sources for this provider are parsed by MakeStand.
            Cine.RegisterProvider("sv.stand", MakeStand);
            Cine.SetHooks(RollerId, Roller);
            Cine.SetHooks(StopId, Stop);
            // Live TimeStops wear the cinematic.
            TimeStop.CineBegan = StopBegan;
            TimeStop.CineEnded = StopEnded;
        }

        // One full-freeze cinematic and one opener per player until rearmed.
        internal static void Rearm()
        {
            FullStopUsed.Clear();
            RollerUsed.Clear();
        }

        // 0 World / 1 Platinum-with-World / 2 Over Heaven; -1 none.
        static int WorldVariant(Player p)
        {
            if (p == null) return -1;
            // Checks run from highest variant to lowest, so a player holding several World cards
            // gets the highest one.
            if (CardGate.Has(p, "The World Over Heaven")) return 2;
            if (CardGate.Has(p, "Platinum: The World")) return 1;
            if (CardGate.Has(p, "The World")) return 0;
            return -1;
        }

        static bool RollerPlaying(int casterID)
        {
            CineRun r = Cine.RunOf(casterID);
            return r != null && r.Id == RollerId;
        }

        // ---------------- Za Warudo (local act + local TimeStop) ---------------

        // TimeStop.CineBegan: a stand caster's TimeStop wears the Za Warudo
        // cinematic. shortCine forces the short role.
        static bool StopBegan(Player p, bool shortCine)
        {
            if (p == null) return false;
            // Reports the stop as covered without starting Za Warudo, because the running Roller
            // cinematic started this stop itself through TimeStop.Begin.
            if (RollerPlaying(p.playerID)) return true;  // the Road Roller opener's caster stop
            int variant = WorldVariant(p);
            if (variant < 0 || !Cine.Has(StopId)) return false;
            // The full role needs all three: not forced short, not used yet by this player, and
            // Cine.CanPlayLong. It is marked as used before PlayLocal, so a play that fails still
            // uses it up.
            bool fullAllowed = !shortCine
                               && !FullStopUsed.Contains(p.playerID)
                               && Cine.CanPlayLong(p);
            if (fullAllowed) FullStopUsed.Add(p.playerID);
            int roleShort = fullAllowed ? 0 : 1;
            int seq = Cine.NextSeq(p.playerID);
            // The seed is seq * 7919 + playerID; seq 3 for player 2 gives 23759. The last argument
            // is 1 when the caster is at or left of the camera's x, else -1.
            CineRun run = Cine.PlayLocal(p.playerID, -1, seq, StopId, roleShort, variant,
                                         seq * 7919 + p.playerID, -1f, null, null, null, null,
                                         p.transform.position.x <= CamX() ? 1 : -1);
            // A null run or a run in Mode 2 makes this return false.
            return run != null && run.Mode != 2;
        }

        // TimeStop.CineEnded: a live freeze ends -> the Za Warudo act plays
        // while time re-enters. A "round end" ending plays nothing.
        static bool StopEnded(Player p, string reason)
        {
            // A freeze that ends with reason "round end" plays no act.
            if (p == null || reason == "round end") return false;
            if (RollerPlaying(p.playerID)) return true;  // the Road Roller opener's caster stop
            int variant = WorldVariant(p);
            if (variant < 0 || !Cine.Has(StopId)) return false;
            if (p.data == null || p.data.dead) return false;  // no act for a corpse
            CineRun cur = Cine.RunOf(p.playerID);
            // A Za Warudo run still current for this caster is aborted with "time resumes" before
            // the ending act starts.
            if (cur != null && cur.Id == StopId) cur.Abort("time resumes");
            int seq = Cine.NextSeq(p.playerID);
            // The ending act always uses role 0, and variant + 3 maps variants 0..2 to 3..5;
            // Platinum (1) plays 4.
            CineRun run = Cine.PlayLocal(p.playerID, -1, seq, StopId, 0, variant + 3,
                                         seq * 7919 + p.playerID, -1f, null, null, null, null,
                                         p.transform.position.x <= CamX() ? 1 : -1);
            return run != null && run.Mode != 2;
        }

        // ---------------- Road Roller Da (stand-bandwidth opener) ------------

        // Fires only when the cinematic can take the stage; otherwise returns
        // false and the caller plays its normal stop.
        internal static bool TryOpener(Player p, Vector2 aim, Action normalStop)
        {
            // The opener needs the Roller cinematic registered, long play allowed, and no earlier
            // opener for this player since Rearm.
            if (p == null || !Cine.Has(RollerId) || !Cine.CanPlayLong(p)
                || RollerUsed.Contains(p.playerID)) return false;
            // The RPC method is called directly for the local client and sent to the others, so
            // every client shows the pose. Only this client gets the Opener, so it alone confirms
            // the hit and calls Cine.Start.
            ScRollerOpenerRpc(p.playerID, aim.x, aim.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ScCine), "ScRollerOpenerRpc",
                                             p.playerID, aim.x, aim.y);
            // An existing Opener is reused; Begin overwrites any pending opener and restarts its
            // timer.
            Opener opener = p.gameObject.GetComponent<Opener>() ?? p.gameObject.AddComponent<Opener>();
            opener.Begin(p, aim, normalStop);
            return true;
        }

        // Everyone: the caster's lunge pose.
        [UnboundRPC]
        public static void ScRollerOpenerRpc(int playerID, float ax, float ay)
        {
            // Unknown, dataless or dead players show no pose.
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;
            StandSpirit.Play(p, "zip", OpenerSeconds, new Vector2(ax, ay), null);
        }

        // Enemy capsule along the 5 u ray from the caster's body (0.8 + radius),
        // nearest unblocked hit wins (never the caster).
        static Player Confirm(Player p, Vector2 aim)
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null) return null;
            Vector2 origin = p.transform.position;
            // Begin has already normalised aim, so end lies exactly CapsuleLength units from the
            // origin.
            Vector2 end = origin + aim * CapsuleLength;
            Player best = null;
            float bestU = float.MaxValue;
            foreach (Player q in pm.players)
            {
                if (!ScNet.IsEnemy(p, q)) continue;
                Vector2 qp = q.transform.position;
                Vector2 seg = end - origin;
                // u is the clamped projection of the enemy onto the segment, and Max guards a
                // zero-length segment. With origin (0,0), aim (1,0) and an enemy at (2,0.5): u =
                // 10/25 = 0.4, pt = (2,0), and the distance 0.5 passes if 0.5 ≤ 0.8 + radius,
                // giving along = 2.
                float u = Mathf.Clamp01(Vector2.Dot(qp - origin, seg) / Mathf.Max(0.0001f, seg.sqrMagnitude));
                Vector2 pt = origin + seg * u;
                if (Vector2.Distance(qp, pt) > CapsuleWidth * 0.5f + Players.Radius(q)) continue;
                // A blocking enemy is skipped entirely, so a non-blocking enemy further along can
                // still be chosen.
                if (ScNet.Blocking(q)) continue;
                float along = u * CapsuleLength;
                // The strict comparison keeps the earlier player in the list when two are equally
                // near.
                if (along < bestU) { bestU = along; best = q; }
            }
            return best;
        }

        // Confirmed hit: capped true damage to the target plus a blast to the
        // other enemies nearby, all Scale-adjusted.
        static void Damage(Player me, Player t, float share)
        {
            if (me == null || t == null || t.data == null || t.data.dead) return;
            float scale = ScNet.Scale(me);
            // Negative config values floor to 0, and share is clamped to 0..1. With RdDamage 50,
            // blast 20, scale 1 and share 0.5 the hit is 35; a target with 40 max health then caps
            // it at 30.
            float hit = (Mathf.Max(0f, ScCfg.RdDamage.Value) + Mathf.Max(0f, ScCfg.RrBlastDamage.Value))
                        * scale * Mathf.Clamp01(share);
            hit = Mathf.Min(hit, DamageCap * Mathf.Max(1f, t.data.maxHealth));
            ScNet.TrueDamage(t, me, Vector2.down, hit);
            // Each other enemy takes only the scaled blast damage, with no cap and no share. The
            // range is the blast radius (at least 1) plus that enemy's own radius, measured from
            // the target.
            float other = Mathf.Max(0f, ScCfg.RrBlastDamage.Value) * scale;
            float radius = Mathf.Max(1f, ScCfg.RrBlastRadius.Value);
            Vector2 center = t.transform.position;
            foreach (Player q in PlayerManager.instance.players)
            {
                if (q == t || !ScNet.IsEnemy(me, q)) continue;
                if ((((Vector2)q.transform.position) - center).magnitude > radius + Players.Radius(q)) continue;
                ScNet.TrueDamage(q, me, Vector2.down, other);
            }
            ScLog.Once("rr_cine_dmg", $"Road Roller Da cinematic: {hit:0} unblockable damage " +
                                      $"(share {share:0.##}).");
        }

        // ---------------- provider: "sv.stand:<kind>:<pose>" ----------------

        static GameObject MakeStand(string src, Transform parent)
        {
            // parts[0] is the provider name and is ignored. Kind defaults to the_world, pose
            // defaults to gesture, and anything after '@' in the pose is dropped.
            // "sv.stand:star_platinum:rush@2" gives key pv_sp_rush.
            string[] parts = src.Split(':');
            string kind = parts.Length > 1 ? parts[1] : "the_world";
            string pose = parts.Length > 2 ? parts[2] : "gesture";
            int at = pose.IndexOf('@');
            if (at >= 0) pose = pose.Substring(0, at);
            string prefix = kind == "star_platinum" ? "sp"
                            : kind == "made_in_heaven" ? "mih"
                            : kind == "tusk_act_4" ? "ta4" : "tw";
            string key = "pv_" + prefix + "_" + pose;
            // An unknown pose falls back to its kind's default key, all of which are in PoseWidth,
            // so the lookup of PoseWidth[key] below cannot miss.
            if (!PoseWidth.ContainsKey(key))
                key = prefix == "sp" ? "pv_sp_strike"
                      : prefix == "mih" ? "pv_mih_idle"
                      : prefix == "ta4" ? "pv_ta4_infinite" : "pv_tw_gesture";
            // Both cinematics take stand art from the Roller cinematic's shared folder.
            Texture2D tex = CineArt.Sprite(RollerId, "_shared/" + key);
            GameObject go = new GameObject("SV_CineStand_" + key);
            go.transform.SetParent(parent, false);
            // With no texture the caller still gets an empty GameObject under parent.
            if (tex == null) return go;
            float width = PoseWidth[key];
            // Pixels per unit is texture width divided by world width, which makes the sprite
            // exactly PoseWidth units wide. A 688 px texture for pv_tw_timestop gives 200 ppu and
            // 3.44 units, with a centre pivot.
            Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height),
                                          new Vector2(0.5f, 0.5f), tex.width / width);
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.color = Color.white;
            return go;
        }

        /// <summary>
        /// Returns 0 when there is no main camera, which then decides the facing argument in both
        /// Za Warudo plays.
        /// </summary>
        static float CamX()
        {
            Camera c = MainCam.instance != null ? MainCam.instance.cam : null;
            return c != null ? c.transform.position.x : 0f;
        }

        // ---------------- hooks ----------------

        sealed class StopHooks : CineHooks
        {
            /// <summary>
            /// Freeze returns true for every doc, as RollerHooks does too.
            /// </summary>
            internal override bool Freeze(CineDoc doc)
            {
                return true;
            }
        }

        // Waits out the opener lunge, then confirms the hit or falls back.
        internal sealed class Opener : MonoBehaviour
        {
            Player p;
            Vector2 aim;
            Action fallback;
            /// <summary>
            /// A negative value means nothing is pending; Begin sets it to Cine.Now plus
            /// OpenerSeconds.
            /// </summary>
            float at = -1f;

            internal void Begin(Player player, Vector2 aimDir, Action normalStop)
            {
                p = player;
                // An aim with squared length 0.01 or less is replaced by Vector2.right.
                aim = aimDir.sqrMagnitude > 0.01f ? aimDir.normalized : Vector2.right;
                fallback = normalStop;
                at = Cine.Now + OpenerSeconds;
            }

            void Update()
            {
                if (at < 0f || Cine.Now < at) return;
                // Resetting first makes the opener fire once only. A caster who is gone or dead by
                // then gets neither the cinematic nor the fallback.
                at = -1f;
                if (p == null || p.data == null || p.data.dead) return;
                Player target = Confirm(p, aim);
                // The Roller cinematic plays the short role whenever Cine.Mode is nonzero.
                int roleShort = Cine.Mode != 0 ? 1 : 0;
                // The fallback runs both when Confirm finds no target and when Cine.Start returns
                // null.
                if (target != null &&
                    Cine.Start(p, target, RollerId, roleShort, 0,
                               (Vector2)target.transform.position) != null)
                {
                    RollerUsed.Add(p.playerID);
                    ScLog.Once("rr_cine", $"Road Roller Da: the opener connected (target {target.playerID}): the ROAD ROLLER DA! cinematic.");
                }
                else
                {
                    ScLog.Once("rr_cine_miss", "Road Roller Da: the opener missed (or was blocked): the normal stop.");
                    fallback?.Invoke();
                }
            }
        }

        sealed class RollerHooks : CineHooks
        {
            internal override bool Freeze(CineDoc doc)
            {
                return true;
            }

            internal override void OnEvent(CineRun run, string name, float arg, string sarg)
            {
                // Non-owner clients only watch the run, so gameplay effects happen once.
                if (!run.IsOwner) return;  // the owner applies the gameplay
                Player caster = run.Caster;
                Player target = run.Target;
                if (name == "time_stop_begin")
                {
                    // A NaN arg falls back to RollerStopSeconds for the stop length.
                    TimeStop.Begin(caster, float.IsNaN(arg) ? RollerStopSeconds : arg,
                                   new TimeStopOptions
                                   {
                                       HangOwnShots = true, HangAfter = 0.12f, FreezeBullets = true,
                                       DeferKnockback = true, ScreenTint = true,
                                       Tint = new Color(0.68f, 0.62f, 0.46f, 1f)
                                   });
                }
                else if (name == "time_stop_end")
                {
                    TimeStop.End(caster);
                }
                else if (name == "damage")
                {
                    // A NaN arg deals the full share of 1.
                    Damage(caster, target, float.IsNaN(arg) ? 1f : arg);
                }
                else if (name == "knockback" && target != null && target.data != null && !target.data.dead)
                {
                    // away from the caster and upward
                    Vector2 dir = new Vector2(
                        Mathf.Sign(target.transform.position.x - caster.transform.position.x + 0.001f),
                        0.8f).normalized;
                    // The 0.001 offset makes equal x push right. (±1, 0.8) normalises to about
                    // (±0.78, 0.62), scaled by RrLaunch floored at 0.
                    ScNet.Launch(target, dir * Mathf.Max(0f, ScCfg.RrLaunch.Value), 0.5f, true, true);
                }
            }

            internal override void OnEnd(CineRun run, bool aborted, string reason)
            {
                // Whether the run was aborted or not, the owner ends a stop the caster still
                // holds, so a skipped time_stop_end cannot leave time frozen.
                if (run.IsOwner && run.Caster != null && TimeStop.IsStopping(run.Caster))
                    TimeStop.End(run.Caster);
            }
        }
    }
}
