using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Core
{
    // ---- The Stand's own body, moving -------------------------------------------
    //
    // A rush is a short volley of REAL hits: the Stand body travels a line in front
    // of its owner and strikes the enemies inside that line. The owner runs ONE
    // sweep per hit that decides hits, order and finisher for everyone. Per-hit
    // sparks, flash, shake and SFX fan out client-side after the one
    // authoritative RPC.
    //
    //   * one source of truth --- the owner sweeps; every peer renders the same
    //     (dirX,dirY) pair and hit flags;
    //   * the Stand arrives, the caster never moves --- rushing does not make the
    //     owner run;
    //   * deference --- time stop freezes the run and its deadlines shift, and
    //     a blocking player takes neither damage nor knockback unless the rush
    //     is unblockable.
    //
    // A RushSpec.FollowAim rush redirects on direction changes.
    internal static class StandRush
    {
        private const int FlagFinal = 1;
        private const int FlagBlocked = 2;
        private const int FlagUnblockable = 4;
        private const int MaxHits = 60;
        private const float FlyingHold = 0.5f;

        // ---- Owner-side state --------------------------------------------------

        private sealed class Run {
            public Player Owner;
            public RushSpec Spec;
            public float Start;
            public float Interval;
            public int Next;                // next hit index to land
            public Vector2 Dir;
            public Vector2 SentDir;
        }

        private static readonly Dictionary<int, Run> Runs = new Dictionary<int, Run>();
        private static readonly List<Run> RunBuffer = new List<Run>();

        // ---- Remote visual state ----------------------------------------------
        //
        // Created by SvRushBegin on every peer. It expires on its own once the
        // rush's time is up, so a lost end RPC cannot leave it running.

        private sealed class Look {
            public float Until;
            public float NextStreak;
            public Color Color;
            public string Sound;
            public Vector2 Dir;
        }

        private static readonly Dictionary<int, Look> Looks = new Dictionary<int, Look>();
        private static readonly List<int> LookBuffer = new List<int>();

        private static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");

        // ---- Starting ----------------------------------------------------------

        internal static bool Start(Player owner, Vector2 dir, RushSpec spec)
        {
            // Only the client that controls the owner may start a rush, which makes it the single
            // authority for hits.
            if (owner == null || owner.data == null || owner.data.dead || spec == null
                || !Util.Players.IsLocal(owner.data)) return false;
            // Each player can have at most one run, and none can start while the owner is frozen.
            if (Runs.ContainsKey(owner.playerID) || TimeStop.IsFrozen(owner)) return false;

            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Aim(owner);
            // Hits are clamped to 1–60 and seconds to 0.1–5, so Interval stays positive. For
            // example, 20 hits over 1s gives a 0.05s interval.
            int hits = Mathf.Clamp(spec.Hits, 1, MaxHits);
            float seconds = Mathf.Clamp(spec.Seconds, 0.1f, 5f);
            Runs[owner.playerID] = new Run {
                Owner = owner, Spec = spec, Start = Cutscene.Cine.Now,
                Interval = seconds / hits, Dir = d, SentDir = d,
            };

            var spirit = StandSpirit.Of(owner);
            Color theme = spirit != null ? spirit.Theme : StandRules.Theme(owner);
            // The streak and impact color is the theme blended 45% toward white.
            Color col = Color.Lerp(theme, Color.white, 0.45f);
            // A null sound is sent as an empty string, and an empty string plays nothing on
            // arrival.
            string sound = spec.HitSound ?? "";
            SvRushBegin(owner.playerID, d.x, d.y, seconds, col.r, col.g, col.b, sound);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(StandRush), nameof(SvRushBegin),
                    owner.playerID, d.x, d.y, seconds, col.r, col.g, col.b, sound);
            }
            StandLog.Once("rush_start", $"Stand rush started for the first time ({hits} hits over {seconds:0.0}s, unblockable {spec.Unblockable}).");
            return true;
        }

        // Ends the owner's run early and tells every peer, so the end hook fires
        // once and no remote keeps the Stand mid-body.
        internal static void Stop(Player owner)
        {
            if (owner == null) return;
            Run run;
            if (!Runs.TryGetValue(owner.playerID, out run)) return;
            EndRun(run, true);
        }

        // True while the owner runs a rush on this client, or while a peer's rush
        // look is still live here.
        internal static bool IsRushing(Player owner)
        {
            if (owner == null) return false;
            if (Runs.ContainsKey(owner.playerID)) return true;
            Look look;
            return Looks.TryGetValue(owner.playerID, out look)
                && Cutscene.Cine.Now < look.Until;
        }

        // Drops one player's rush on this peer only, without broadcasting.
        internal static void StopLocal(Player p)
        {
            if (p == null) return;
            Run run;
            if (Runs.TryGetValue(p.playerID, out run))
            {
                Runs.Remove(p.playerID);
                Ended(run);
            }
            // Clearing the look and cancelling the spirit stops the visuals on this peer as well
            // as the run.
            Looks.Remove(p.playerID);
            var spirit = StandSpirit.Of(p);
            if (spirit != null) spirit.Cancel();
        }

        // Drops EVERY rush on this peer. The runs are copied out first so the end
        // handlers never touch the dictionary being walked.
        internal static void StopAllLocal()
        {
            RunBuffer.Clear();
            RunBuffer.AddRange(Runs.Values);
            // The table is emptied before the end handlers run, so IsRushing already reads false
            // inside them.
            Runs.Clear();
            foreach (Run run in RunBuffer) Ended(run);
            Looks.Clear();
        }

        // Advances this client's own runs (firing the hits that are due) and the
        // visual looks of every rush.
        internal static void Tick()
        {
            if (Runs.Count > 0) TickRuns();
            if (Looks.Count > 0) TickLooks();
        }

        private static void TickRuns()
        {
            RunBuffer.Clear();
            RunBuffer.AddRange(Runs.Values);
            foreach (Run run in RunBuffer)
            {
                Player owner = run.Owner;
                if (owner == null || owner.data == null || owner.data.dead
                    || !owner.gameObject.activeInHierarchy)
                {
                    EndRun(run, true);
                    continue;
                }
                // Pushing Start forward shifts every remaining deadline by the frozen time, so no
                // hit lands during a freeze and none are skipped afterwards.
                if (TimeStop.IsFrozen(owner)) { run.Start += TimeStop.Shift(Time.deltaTime); continue; }

                if (run.Spec.FollowAim)
                {
                    run.Dir = Aim(owner);
                    // Only turns of more than 12 degrees from the last sent line are broadcast,
                    // which keeps aim RPCs sparse. SentDir holds the line peers currently show.
                    if (Vector2.Angle(run.Dir, run.SentDir) > 12f)
                    {
                        run.SentDir = run.Dir;
                        SvRushAim(owner.playerID, run.Dir.x, run.Dir.y);
                        if (Util.Players.Networked)
                            NetworkingManager.RPC_Others(typeof(StandRush), nameof(SvRushAim),
                                owner.playerID, run.Dir.x, run.Dir.y);
                    }
                }

                // This uses the same clamp as Start, so the hit count matches the Interval
                // computed there.
                int hits = Mathf.Clamp(run.Spec.Hits, 1, MaxHits);
                // Hit k lands at the middle of its slot, Start + (k + 0.5) * Interval. For
                // example, 10 hits over 2s gives a 0.2s interval, so the first hit lands at 0.1s
                // and the last at 1.9s. The loop fires every hit that came due since the last
                // frame, so a slow frame still lands the full count.
                while (run.Next < hits && Cutscene.Cine.Now >= run.Start + (run.Next + 0.5f) * run.Interval)
                {
                    HitTick(run, run.Next == hits - 1);
                    ++run.Next;
                    // The check compares references, so a new run started for the same player
                    // inside the hook is not mistaken for this one.
                    Run still;
                    if (!Runs.TryGetValue(owner.playerID, out still) || still != run) break; // OnHit may have ended it
                }
                Run alive;
                // A natural finish sends no end RPC, because each peer's look already expires at
                // Until.
                if (run.Next >= hits && Runs.TryGetValue(owner.playerID, out alive) && alive == run)
                    EndRun(run, false);
            }
        }

        private static void HitTick(Run run, bool final)
        {
            Player owner = run.Owner;
            RushSpec spec = run.Spec;
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return;

            Vector2 origin = owner.transform.position;
            Vector2 d = run.Dir;
            Vector2 perp = new Vector2(-d.y, d.x);
            Gun gun = owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null;
            float dmg = Mathf.Max(0f, spec.Damage) * (spec.ScaleWithGun ? Technique.DamageScale(gun) : 1f);

            // The loop walks a copy, so a hook that changes the player list cannot break the
            // iteration.
            foreach (Player other in new List<Player>(pm.players))
            {
                if (other == null || other == owner || other.data == null || other.data.dead
                    || other.teamID == owner.teamID || !other.gameObject.activeInHierarchy) continue;
                Vector2 to = (Vector2)other.transform.position - origin;
                float r = Util.Players.Radius(other);
                float along = Vector2.Dot(to, d);
                // The hit box is a rectangle grown by the target's radius. With Length 4, Width 2
                // and r 0.5, it reaches from 0.5 behind the owner to 4.5 ahead, and 1.5 to either
                // side of the line.
                if (along < -r || along > spec.Length + r
                    || Mathf.Abs(Vector2.Dot(to, perp)) > spec.Width * 0.5f + r) continue;
                // Walls cut the reach: no player is struck through terrain.
                if (to.sqrMagnitude > 0.01f
                    && Technique.CastTerrainHit(origin, to.normalized, to.magnitude, out Vector2 tHit, out Vector2 tNormal))
                    continue;

                // A player counts as blocking for 0.3s after a block. Kick repeats this test on
                // the victim's own client.
                bool blocked = !spec.Unblockable && other.data.block != null && other.data.block.sinceBlock < 0.3f;
                var dmgable = other.data.healthHandler;
                // Blockable damage is dealt here, on the owner only. Unblockable damage travels in
                // the RPC and is applied in SvRushHit instead, so exactly one of the two paths
                // ever deals it.
                if (!blocked && !spec.Unblockable && dmg > 0f && dmgable != null)
                    dmgable.CallTakeDamage(d * dmg, other.transform.position, null, owner, true);

                // The finisher uses FinalKnock only when it is positive and falls back to Knock
                // otherwise. A blocked hit carries no push.
                float knock = blocked ? 0f : Mathf.Max(0f, (final && spec.FinalKnock > 0f) ? spec.FinalKnock : spec.Knock);
                float unblockableDamage = (!blocked && spec.Unblockable) ? dmg : 0f;
                int flags = (final ? FlagFinal : 0) | (blocked ? FlagBlocked : 0) | (spec.Unblockable ? FlagUnblockable : 0);
                // The handler is called directly and then sent to the others, because RPC_Others
                // skips the sender.
                SvRushHit(owner.playerID, other.playerID, d.x, d.y, knock, unblockableDamage, flags);
                if (Util.Players.Networked)
                    NetworkingManager.RPC_Others(typeof(StandRush), nameof(SvRushHit),
                        owner.playerID, other.playerID, d.x, d.y, knock, unblockableDamage, flags);

                // Caster-side reaction: only hits that were not blocked reach the hook.
                if (!blocked)
                {
                    StandLog.Once("rush_hit", $"Stand rush landed a hit for the first time ({dmg:0.0} damage).");
                    // run.Next is still this hit's index here, because it is only incremented
                    // after HitTick returns.
                    if (spec.OnHit != null) try { spec.OnHit(owner, other, run.Next); }
                        catch (Exception e) { StandLog.Warn("rush_onhit", "Rush OnHit handler: " + e); }
                }
            }
        }

        private static void EndRun(Run run, bool early)
        {
            // The run is removed before any hook runs, so a Stop called from OnEnd finds nothing
            // and the end is not handled twice.
            if (run.Owner != null) Runs.Remove(run.Owner.playerID);
            if (early && run.Owner != null)
            {
                SvRushEnd(run.Owner.playerID);
                if (Util.Players.Networked)
                    NetworkingManager.RPC_Others(typeof(StandRush), nameof(SvRushEnd), run.Owner.playerID);
            }
            Ended(run);
        }

        private static void Ended(Run run)
        {
            if (run.Spec == null || run.Spec.OnEnd == null) return;
            try { run.Spec.OnEnd(run.Owner); }
            catch (Exception e) { StandLog.Warn("rush_onend", "Rush OnEnd handler: " + e); }
        }

        // Anyone's clock: expire finished rushes and emit a theme-colored streak
        // 28 times a second while the Stand's body travels.
        private static void TickLooks()
        {
            LookBuffer.Clear();
            LookBuffer.AddRange(Looks.Keys);
            float now = Cutscene.Cine.Now;
            foreach (int id in LookBuffer)
            {
                Look look = Looks[id];
                Player p = Util.Players.ById(id);
                // Looks expire on their own clock, or when the player is gone or dead.
                if (p == null || now >= look.Until || p.data == null || p.data.dead) { Looks.Remove(id); continue; }
                if (StandSpirit.Of(p) != null) continue;          // the spirit draws its own body/trail
                if (now < look.NextStreak || TimeStop.IsFrozen(p) || !BodyVisibility.Visible(p)) continue;
                // This spaces streaks 1/28 of a second apart.
                look.NextStreak = now + 0.0357142873f;
                StandFx.RushStreak((Vector2)p.transform.position + look.Dir * 0.5f, look.Dir, 1f,
                    new Color(look.Color.r, look.Color.g, look.Color.b, 0.85f));
            }
        }

        // ---- RPCs --------------------------------------------------------------

        [UnboundRPC]
        public static void SvRushBegin(int ownerID, float dx, float dy, float seconds, float r, float g, float b, string sound)
        {
            Player owner = Util.Players.ById(ownerID);
            if (owner == null || owner.data == null) return;
            Vector2 d = Dir(dx, dy);
            Looks[ownerID] = new Look {
                Until = Cutscene.Cine.Now + seconds, Color = new Color(r, g, b, 1f),
                Sound = sound ?? "", Dir = d,
            };
            var spirit = StandSpirit.Of(owner);
            if (spirit != null) spirit.Rush(d, seconds);
            if (!Util.Players.IsLocal(owner.data))
                StandLog.Once("rush_rpc", "Received a Stand rush from another client.");
        }

        // The look always takes the new line; the spirit only follows while it is
        // posing.
        [UnboundRPC]
        public static void SvRushAim(int ownerID, float dx, float dy)
        {
            Vector2 d = Dir(dx, dy);
            Look look;
            if (Looks.TryGetValue(ownerID, out look)) look.Dir = d;
            var spirit = StandSpirit.Of(Util.Players.ById(ownerID));
            if (spirit != null && spirit.Posing) spirit.SetRushDirection(d);
        }

        [UnboundRPC]
        public static void SvRushEnd(int ownerID)
        {
            // The spirit stops NOW rather than finishing on its own clock.
            Looks.Remove(ownerID);
            var spirit = StandSpirit.Of(Util.Players.ById(ownerID));
            if (spirit != null) spirit.Cancel();
        }

        [UnboundRPC]
        public static void SvRushHit(int ownerID, int targetID, float dx, float dy, float knock,
                                     float unblockableDamage, int flags)
        {
            Player owner = Util.Players.ById(ownerID);
            Player target = Util.Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead) return;
            Vector2 d = Dir(dx, dy);
            bool final = (flags & FlagFinal) != 0;
            bool blocked = (flags & FlagBlocked) != 0;
            bool unblockable = (flags & FlagUnblockable) != 0;
            // The impact point sits half a radius back along the line, on the side facing the
            // owner.
            Vector2 impactPoint = (Vector2)target.transform.position - d * Util.Players.Radius(target) * 0.5f;

            try
            {
                Look look;
                Looks.TryGetValue(ownerID, out look);
                if (blocked)
                {
                    Fx.Sparks(impactPoint, -d, 120f, 5, 4f, 9f, new Color(1f, 1f, 1f, 0.9f), 0.18f, 0.09f);
                }
                else
                {
                    Color col = look != null ? look.Color : Color.white;
                    StandFx.Impact(impactPoint, d, 1f, new Color(col.r, col.g, col.b, 0.9f), final);
                    // The finisher plays louder, and the random pitch varies the repeated hits.
                    if (look != null && look.Sound.Length > 0) Util.Sfx.Play(look.Sound, final ? 1f : 0.6f, UnityEngine.Random.Range(0.92f, 1.1f), 0f);
                    if (final) Fx.Shake(d * 0.6f);
                }
            }
            catch (Exception e) { StandLog.Warn("rush_fx", "Rush impact visual: " + e); }

            // The guard-piercing share of the blow is applied here, on arrival at
            // every peer, rather than in the owner's sweep.
            if (unblockableDamage > 0f && target.data.healthHandler != null)
            {
                try { target.data.healthHandler.TakeDamage(d * unblockableDamage, target.transform.position, null, owner, true, true); }
                catch (Exception e) { StandLog.Warn("rush_dmg", "Rush unblockable damage: " + e); }
            }

            // Only the client that controls the target pushes it, so the push is applied once.
            if (!blocked && knock > 0f && Util.Players.IsLocal(target.data))
                Kick(target, d, knock, final, unblockable);
        }

        // ---- Victim-side push ----------------------------------------------------
        //
        // A final blow SETS a strong velocity along the line (tilted a little up)
        // and opens the flying window --- the "sent flying" finish --- while regular
        // hits only nudge a victim not already moving that way fast enough. A
        // blocking victim is skipped unless the hit is unblockable, and a push on
        // a frozen victim is banked by TimeStop.Defer instead.
        private static void Kick(Player t, Vector2 d, float knock, bool final, bool unblockable)
        {
            if (!unblockable && t.data.block != null && t.data.block.sinceBlock < 0.3f) return;
            // The finisher tilts upward. With d = (1,0) the line becomes (1,0.3), normalized to
            // about (0.96,0.29), then scaled by knock.
            Vector2 impulse = final ? (d + Vector2.up * 0.3f).normalized * knock : d * knock;
            if (TimeStop.Defer(t, impulse)) return;
            var pv = t.data.playerVel;
            if (pv == null || VelocityField == null) return;
            try
            {
                Vector2 vel = (Vector2)VelocityField.GetValue(pv);
                Vector2 n = impulse.normalized;
                float along = Vector2.Dot(vel, n);
                if (final)
                {
                    // The finisher replaces the velocity and keeps at most 8 of the speed the
                    // victim already had along the line. For example, knock 20 with 12 along gives
                    // 28.
                    VelocityField.SetValue(pv, impulse + n * Mathf.Min(Mathf.Max(0f, along), 8f));
                    var health = t.data.healthHandler;
                    // This never shortens a longer flying window that is already open.
                    if (health != null) health.flyingFor = Mathf.Max(health.flyingFor, FlyingHold);
                }
                else if (along < knock * 1.5f)
                {
                    VelocityField.SetValue(pv, vel + impulse);
                }
            }
            catch (Exception e) { StandLog.Warn("rush_kick", "Rush knockback: " + e); }
        }

        // ---- helpers -----------------------------------------------------------

        // A near-zero direction from the wire falls back to the right.
        private static Vector2 Dir(float x, float y)
        {
            Vector2 v = new Vector2(x, y);
            return v.sqrMagnitude > 0.0001f ? v.normalized : Vector2.right;
        }

        internal static Vector2 Aim(Player p)
        {
            CharacterData data = p != null ? p.data : null;
            Vector2 aim = data != null && data.input != null ? data.input.aimDirection : Vector2.zero;
            // Aim falls back from the live input to the last input aim, then to the character's
            // aim, and finally to the right.
            if (aim.sqrMagnitude < 0.01f && data != null && data.input != null) aim = data.input.lastAimDirection;
            if (aim.sqrMagnitude < 0.01f && data != null) aim = data.aimDirection;
            return aim.sqrMagnitude < 0.01f ? Vector2.right : aim.normalized;
        }
    }
}
