namespace StandverseCards.Core;

using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;

// The world stops: bullets hang in place and everyone but the caster is held,
// for every connected player at once.
static class TimeStop
{
    static readonly List<Stop> Stops = new List<Stop>();

    sealed class Stop
    {
        public int CasterID;
        public Player Caster;
        public float Start, End;
        public float Deadline; // unscaled watchdog, so a wedged effect still ends
        public float HangAfter;
        public bool HangOwn, FreezeBullets, Defer, Tint;
        public Color Color;
        public string EndSound;
        public int Ticks;
    }

    internal static event System.Action<Player> Began, Ended;

    internal const float MaxSeconds = 3f;
    internal const int ShortCineFlag = 16;

    // Largest stored knockback speed that lands when time resumes.
    const float DeferCap = 45f;

    // Card names whose holders move for part of a stop, as a fraction of its length.
    static readonly Dictionary<string, float> Movers = new Dictionary<string, float>();

    // Rules that give a player a share of a stop to move in.
    static readonly List<System.Func<Player, float>> MoverRules =
        new List<System.Func<Player, float>>();

    // Rules for bullets that are never held.
    static readonly List<System.Func<Bullets.Entry, bool>> Unstoppables =
        new List<System.Func<Bullets.Entry, bool>>();

    // Bullet movement and trails currently held in the air.
    internal static readonly HashSet<MoveTransform> HeldMoves =
        new HashSet<MoveTransform>();
    internal static readonly HashSet<RayCastTrail> HeldTrails =
        new HashSet<RayCastTrail>();

    // While frozen, knockback aimed at a player is stored instead: physics writes
    // velocity directly rather than through addForce, so the hook has to catch the
    // write itself. Impulses add up; of the direct writes the largest is kept. They
    // land together the instant time resumes.
    static readonly Dictionary<int, Vector2> DeferredForce = new Dictionary<int, Vector2>();
    static readonly Dictionary<int, Vector2> DeferredDirect = new Dictionary<int, Vector2>();

    // Which local players were frozen last frame, so the unfreeze is noticed.
    static readonly HashSet<int> WasFrozen = new HashSet<int>();

    // The latest watchdog deadline among live stops, or zero when none holds.
    internal static float HoldDeadline;

    static float Now => Cine.Now;

    internal static bool Active => Stops.Count > 0;

    // A time step drops to zero while the cinematic is frozen.
    internal static float Shift(float dt)
    {
        return Cine.Frozen ? 0f : dt;
    }

    // ---------- starting it ----------

    // Casts a time stop for a local caster and sends it to everyone else. Returns
    // false when the caster is missing, dead, remote or frozen by another stop.
    internal static bool Begin(Player caster, float seconds, TimeStopOptions options = null)
    {
        if (caster == null || caster.data == null || caster.data.dead || !Players.IsLocal(caster.data))
        {
            return false;
        }

        if (IsStopFrozen(caster))
        {
            return false;
        }

        var o = options ?? new TimeStopOptions();
        // Seconds are clamped to 0.1 to 3 here and again on receipt, so a remote sender cannot
        // push a longer stop.
        seconds = Mathf.Clamp(seconds, 0.1f, MaxSeconds);
        // Bit layout matches the decode in SvTimeStopBegin: 1 hang own shots, 2 freeze bullets, 4
        // defer knockback, 8 tint, 16 short cinematic. Changing one side without the other desyncs
        // every client.
        int flags = (o.HangOwnShots ? 1 : 0)
            | (o.FreezeBullets ? 2 : 0)
            | (o.DeferKnockback ? 4 : 0)
            | (o.ScreenTint ? 8 : 0)
            | (Cine.Mode != Cine.ModeFull ? ShortCineFlag : 0);
        float hang = Mathf.Clamp(o.HangAfter, 0f, 1f);
        string beginSound = o.BeginSound ?? "";
        string endSound = o.EndSound ?? "";

        // Local straight away, so the caster never waits a round trip to see it.
        // Everyone else gets the same event.
        SvTimeStopBegin(caster.playerID, seconds, flags, hang,
            o.Tint.r, o.Tint.g, o.Tint.b, beginSound, endSound);
        if (Players.Networked)
        {
            NetworkingManager.RPC_Others(typeof(TimeStop), nameof(SvTimeStopBegin),
                new object[] { caster.playerID, seconds, flags, hang,
                    o.Tint.r, o.Tint.g, o.Tint.b, beginSound, endSound });
        }
        return true;
    }

    // Ends a local caster's stop early, everywhere.
    internal static void End(Player caster)
    {
        if (caster == null || caster.data == null || !Players.IsLocal(caster.data)
            || !IsStopping(caster))
        {
            return;
        }
        SvTimeStopEnd(caster.playerID);
        if (Players.Networked)
        {
            NetworkingManager.RPC_Others(typeof(TimeStop), nameof(SvTimeStopEnd),
                new object[] { caster.playerID });
        }
    }

    // Frozen by the cinematic or by someone else's stop.
    internal static bool IsFrozen(Player p)
    {
        return p != null && (Cine.Frozen || IsStopFrozen(p));
    }

    internal static bool IsStopFrozen(Player p)
    {
        if (Stops.Count == 0 || p == null)
        {
            return false;
        }
        float now = Now;
        float unscaled = Time.unscaledTime;
        for (int i = 0; i < Stops.Count; i++)
        {
            var s = Stops[i];
            // A stop never holds its own caster, and a stop past its end or watchdog holds no one
            // even before Tick removes it.
            if (s.Caster == p || now >= s.End || unscaled > s.Deadline)
            {
                continue;
            }
            if (MoverActive(p, s, now))
            {
                continue;
            }
            return true;
        }
        return false;
    }

    internal static bool IsStopping(Player caster)
    {
        foreach (var s in Stops)
        {
            if (s.Caster == caster && caster != null)
            {
                return true;
            }
        }
        return false;
    }

    // How much of the caster's stop is left.
    internal static float Remaining(Player caster)
    {
        foreach (var s in Stops)
        {
            if (s.Caster == caster && caster != null)
            {
                return Mathf.Max(0f, s.End - Now);
            }
        }
        return 0f;
    }

    // Holders of the named card move for this share of a stop (1 is full immunity).
    internal static void RegisterMover(string title, float fraction)
    {
        if (!string.IsNullOrEmpty(title))
        {
            Movers[title] = Mathf.Clamp01(fraction);
        }
    }

    internal static void RegisterMoverRule(System.Func<Player, float> rule)
    {
        if (rule != null && !MoverRules.Contains(rule))
        {
            MoverRules.Add(rule);
        }
    }

    internal static void RegisterUnstoppable(System.Func<Bullets.Entry, bool> rule)
    {
        if (rule != null && !Unstoppables.Contains(rule))
        {
            Unstoppables.Add(rule);
        }
    }

    internal static bool CanActIn(Player p)
    {
        return !IsFrozen(p);
    }

    // A full share means no stop ever holds this player.
    internal static bool IsImmune(Player p)
    {
        // Only a share of 1 or more counts as immunity; any smaller share still freezes the player
        // for the early part.
        return MoverFraction(p) >= 1f;
    }

    // The largest share of a stop a player may move in, from cards and rules, or zero.
    // The share is counted back from the stop's end.
    internal static float MoverFraction(Player p)
    {
        if ((Movers.Count == 0 && MoverRules.Count == 0) || p == null || p.data == null)
        {
            return 0f;
        }
        float best = 0f;
        if (Movers.Count > 0 && p.data.currentCards != null)
        {
            foreach (var c in p.data.currentCards)
            {
                if (c != null && Movers.TryGetValue(c.cardName, out float f) && f > best)
                {
                    best = f;
                }
            }
        }
        for (int i = 0; i < MoverRules.Count; i++)
        {
            float f;
            try
            {
                // Rule results are clamped to 0 to 1, and a throwing rule is logged and skipped,
                // not treated as zero for the others.
                f = Mathf.Clamp01(MoverRules[i](p));
            }
            catch (System.Exception e)
            {
                StandLog.Warn("ts_mover_rule", "Time stop mover rule: " + e.Message);
                continue;
            }
            if (f > best)
            {
                best = f;
            }
        }
        return best;
    }

    // One unstoppable rule is enough.
    static bool IsUnstoppable(Bullets.Entry e)
    {
        for (int i = 0; i < Unstoppables.Count; i++)
        {
            try
            {
                if (Unstoppables[i](e))
                {
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                StandLog.Warn("ts_unstoppable", "Time stop unstoppable rule: " + ex.Message);
            }
        }
        return false;
    }

    internal static bool CanMoveInStoppedTime(Player p)
    {
        return MoverFraction(p) > 0f;
    }

    // A fling against a frozen body is swallowed, and stored to land as one hit when
    // time resumes if the stop defers knockback.
    internal static bool Defer(Player p, Vector2 velocityChange)
    {
        if (p == null || !IsStopFrozen(p))
        {
            return false;
        }
        if (DeferFor(p))
        {
            // Without a deferring stop the fling is still swallowed and returns true; it is only
            // the storing that is skipped.
            DeferredForce[p.playerID] = Get(DeferredForce, p.playerID) + velocityChange;
        }
        return true;
    }

    internal static void EndBy(Player p)
    {
        if (p == null)
        {
            return;
        }
        for (int i = Stops.Count - 1; i >= 0; i--)
        {
            if (i < Stops.Count && Stops[i].Caster == p)
            {
                Finish(i, "released");
            }
        }
        AfterChange();
    }

    internal static void EndAll()
    {
        for (int i = Stops.Count - 1; i >= 0; i--)
        {
            if (i < Stops.Count)
            {
                Finish(i, "round end");
            }
        }
        AfterChange();
        DeferredForce.Clear();
        DeferredDirect.Clear();
        WasFrozen.Clear();
    }

    // Drops every stop and hold at once, so an error cannot leave the world frozen.
    internal static void ForceReleaseAll()
    {
        // Noted before clearing so the log fires only when something was actually held.
        bool had = Stops.Count > 0 || HeldMoves.Count > 0;
        Stops.Clear();
        HeldMoves.Clear();
        HeldTrails.Clear();
        DeferredForce.Clear();
        DeferredDirect.Clear();
        WasFrozen.Clear();
        HoldDeadline = 0f;
        try { TimeStopLook.Release(); }
        catch (System.Exception e) { StandLog.Warn("ts_look_release", "Time stop look release: " + e.Message); }
        if (had) { StandLog.Once("force_release", "Time stop force-released everything (an error or the watchdog)."); }
    }

    [UnboundRPC]
    public static void SvTimeStopBegin(int casterID, float seconds, int flags, float hangAfter,
        float r, float g, float b, string beginSound, string endSound)
    {
        try
        {
            var caster = Players.ById(casterID);
            if (caster == null || caster.data == null || caster.data.dead)
            {
                return;
            }
            // A caster's new stop replaces their own rather than stacking.
            Stops.RemoveAll(x => x.CasterID == casterID);

            seconds = Mathf.Clamp(seconds, 0.1f, MaxSeconds);
            // Deadline is measured in unscaled time at three times the length plus one second, so
            // a 3 s stop is force-ended 10 s after it began even if the scaled clock stalls.
            var s = new Stop
            {
                CasterID = casterID,
                Caster = caster,
                Start = Now,
                End = Now + seconds,
                Deadline = Time.unscaledTime + seconds * 3f + 1f,
                HangAfter = Mathf.Clamp(hangAfter, 0f, 1f),
                HangOwn = (flags & 1) != 0,
                FreezeBullets = (flags & 2) != 0,
                Defer = (flags & 4) != 0,
                Tint = (flags & 8) != 0,
                Color = new Color(r, g, b, 1f),
                EndSound = endSound ?? "",
            };
            Stops.Add(s);

            // Each side effect is wrapped on its own so a failure in one (cinematic, look,
            // handlers) does not stop the stop itself from being recorded.
            try { if (CineBegan != null) { CineBegan(caster, (flags & ShortCineFlag) != 0); } }
            catch (System.Exception e) { StandLog.Warn("ts_cine", "Time stop cinematic: " + e); }

            if (s.Tint)
            {
                try { TimeStopLook.Begin(caster, s.Color, seconds); }
                catch (System.Exception e) { StandLog.Warn("ts_look_begin", "Time stop look: " + e); }
            }
            if (!string.IsNullOrEmpty(beginSound))
            {
                Sfx.Play(beginSound, 1f);
            }
            Fx.Shake(Vector2.up * 0.6f);
            var spirit = StandSpirit.Of(caster);
            if (spirit != null)
            {
                spirit.Flash(0.35f);
            }
            StandLog.Once("ts_begin", $"Time stop began for the first time (player {casterID}, {seconds:0.0}s, flags {flags}).");
            try { Began?.Invoke(caster); }
            catch (System.Exception e) { StandLog.Warn("ts_began_cb", "Time stop Began handler: " + e); }
            AfterChange();
        }
        catch (System.Exception e)
        {
            StandLog.Warn("ts_begin_fail", "Time stop begin failed, releasing: " + e);
            // Any failure in setting up releases everything, since a half-built stop could leave
            // bullets or players held with no way to end.
            ForceReleaseAll();
        }
    }

    [UnboundRPC]
    public static void SvTimeStopEnd(int casterID)
    {
        try
        {
            // Walking backwards keeps indices valid after RemoveAt; the bounds check guards
            // against Finish handlers that change the list.
            for (int i = Stops.Count - 1; i >= 0; i--)
            {
                if (i < Stops.Count && Stops[i].CasterID == casterID)
                {
                    Finish(i, "ended early");
                }
            }
            AfterChange();
        }
        catch (System.Exception e)
        {
            StandLog.Warn("ts_end_fail", "Time stop end failed, releasing: " + e);
            ForceReleaseAll();
        }
    }

    // ---------- per frame ----------

    // Ends stops whose time is up, whose caster is gone, or whose watchdog ran out.
    internal static void Tick()
    {
        if (Stops.Count == 0 && HeldMoves.Count == 0 && WasFrozen.Count == 0)
        {
            return;
        }
        float now = Now;
        float unscaled = Time.unscaledTime;

        // While the cinematic holds time, the watchdog deadline moves on with it.
        bool freezing = Cine.Frozen;
        // Only while the cinematic is frozen does the deadline slide forward by the real frame
        // time, so a held cinematic does not trip the watchdog; otherwise the shift is zero.
        float baseDelta = freezing ? Time.unscaledDeltaTime : 0f;

        for (int i = Stops.Count - 1; i >= 0; i--)
        {
            if (i < Stops.Count)
            {
            var s = Stops[i];
            s.Deadline += baseDelta;
            var c = s.Caster;
            // A caster who died, left or was disabled ends their stop at once, so nobody stays
            // frozen by a missing player.
            bool gone = c == null || c.data == null || c.data.dead
                || !c.gameObject.activeInHierarchy;
            if (gone || now >= s.End || unscaled > s.Deadline)
            {
                Finish(i, gone ? "caster gone" : "time up");
            }
            }
        }
        AfterChange();
    }

    // ---------- internals ----------

    // After any change: re-gather what is held, and let go of what should now move.
    static void AfterChange()
    {
        // Holds are rebuilt before landing knockback so both reflect the same set of live stops.
        RebuildHolds();
        LandDeferred();
    }

    static void Finish(int index, string reason)
    {
        var s = Stops[index];
        // The stop is removed before callbacks run, so handlers that query IsStopping or Active
        // already see it ended.
        Stops.RemoveAt(index);
        var caster = s.Caster;
        try { if (CineEnded != null) { CineEnded(caster, reason); } }
        catch (System.Exception e) { StandLog.Warn("ts_cine_end", "Time stop cinematic end: " + e); }
        try
        {
            if (!string.IsNullOrEmpty(s.EndSound))
            {
                Sfx.Play(s.EndSound, 1f);
            }
        }
        catch (System.Exception e) { StandLog.Warn("ts_end_fx", "Time stop end sound: " + e); }
        StandLog.Once("ts_end", "Time stop ended for the first time (" + reason + ").");
        try { Ended?.Invoke(caster); }
        catch (System.Exception e) { StandLog.Warn("ts_ended_cb", "Time stop Ended handler: " + e); }
    }

    // Everything in the air right now, minus what goes on: the caster's own shots
    // unless the stop hangs them, and bullets an unstoppable rule lets pass.
    static void RebuildHolds()
    {
        // Holds are gathered fresh each change from the bullets present now; a bullet fired later
        // is not held until the next change.
        HeldMoves.Clear();
        HeldTrails.Clear();
        if (Stops.Count == 0)
        {
            HoldDeadline = 0f;
            return;
        }
        float now = Now;
        HoldDeadline = 0f;
        foreach (var s in Stops)
        {
            // HoldDeadline is the latest watchdog among live stops, read by code that keeps
            // bullets held.
            HoldDeadline = Mathf.Max(HoldDeadline, s.Deadline);
        }
        var all = Bullets.AllNoCopy();
        for (int i = 0; i < all.Count; i++)
        {
            var e = all[i];
            if (e.Go == null || e.Move == null || !ShouldHold(e, now))
            {
                continue;
            }
            HeldMoves.Add(e.Move);
            if (e.Trail != null)
            {
                HeldTrails.Add(e.Trail);
            }
        }
        if (HeldMoves.Count > 0)
        {
            StandLog.Once("ts_hold", $"Time stop is holding bullets in the air for the first time ({HeldMoves.Count}).");
        }
    }

    static bool ShouldHold(Bullets.Entry e, float now)
    {
        // Unstoppable rules win over every stop, including ones that freeze all bullets.
        if (Unstoppables.Count > 0 && IsUnstoppable(e))
        {
            return false;
        }
        var owner = e.Owner;
        foreach (var s in Stops)
        {
            if (now >= s.End)
            {
                continue;
            }
            float unfrozenSince;
            if (owner != null && owner == s.Caster)
            {
                if (!s.HangOwn)
                {
                    continue;
                }
                unfrozenSince = s.Start;
            }
            else if (owner != null && MoverActive(owner, s, now))
            {
                // A mover's shots count as released from the moment the mover's share began: with
                // a 0.5 share of a stop from 10 to 12, that is 11.
                unfrozenSince = s.End - MoverFraction(owner) * (s.End - s.Start);
            }
            else if (s.FreezeBullets)
            {
                // Any other bullet is held at once by a freezing stop, without the HangAfter
                // delay.
                return true;
            }
            else
            {
                continue;
            }
            // A bullet hangs only after HangAfter seconds have passed since it was fired or
            // released, whichever is later; with HangAfter 0 it hangs at once.
            if (now - Mathf.Max(e.Born, unfrozenSince) >= s.HangAfter)
            {
                return true;
            }
        }
        return false;
    }

    // True once this player's own remaining share of the stop has arrived; before that a
    // mover is frozen like everyone else.
    static bool MoverActive(Player p, Stop s, float now)
    {
        float fraction = MoverFraction(p);
        // The share is counted back from the end: a 0.25 share of a 2 s stop starting at 10 lets
        // the player move from 11.5 until 12.
        return fraction > 0f && now >= s.End - fraction * (s.End - s.Start);
    }

    // Whether a live stop that defers knockback is holding this player. The caster's
    // own stop never defers for them.
    static bool DeferFor(Player p)
    {
        float now = Now;
        foreach (var s in Stops)
        {
            // A stop defers knockback only before its end, only for others, and not once the
            // player's mover share has begun.
            if (s.Defer && s.Caster != p && now < s.End)
            {
                if (!MoverActive(p, s, now))
                {
                    return true;
                }
            }
        }
        return false;
    }

    // When a body is no longer frozen, whatever it accrued lands as one hit.
    static void LandDeferred()
    {
        var pm = PlayerManager.instance;
        if (pm == null || pm.players == null)
        {
            return;
        }
        foreach (var pl in pm.players)
        {
            if (pl == null || pl.data == null || !Players.IsLocal(pl.data))
            {
                continue;
            }
            if (IsStopFrozen(pl))
            {
                if (WasFrozen.Add(pl.playerID))
                {
                    StandLog.Once("ts_frozen", $"Time stop froze a local player for the first time (player {pl.playerID}).");
                }
                continue;
            }
            // Knockback lands only on the frame a player goes from frozen to free; a player who
            // was never seen frozen here gets nothing, even if entries exist.
            if (!WasFrozen.Remove(pl.playerID))
            {
                continue;
            }
            // Summed impulses and the largest direct write are added together, then capped at
            // DeferCap, so ten 10 u/s hits land as 45 u/s, not 100.
            var v = Get(DeferredForce, pl.playerID) + Get(DeferredDirect, pl.playerID);
            DeferredForce.Remove(pl.playerID);
            DeferredDirect.Remove(pl.playerID);
            // Near-zero sums are dropped; the stored values are already removed at this point, so
            // a dead player's bank is discarded rather than kept.
            if (v.sqrMagnitude < 0.01f || pl.data.dead || pl.data.playerVel == null
                || VelocityField == null)
            {
                continue;
            }
            v = Vector2.ClampMagnitude(v, DeferCap);
            VelocityField.SetValue(pl.data.playerVel, v);
            // A hard landing leaves the player flying for a moment, as a hit would.
            var h = pl.data.healthHandler;
            if (h != null && v.magnitude > 6f)
            {
                h.flyingFor = Mathf.Max(h.flyingFor, 0.5f);
            }
            StandLog.Once("ts_landed", $"Stored knockback landed as time resumed for the first time ({v.magnitude:0.0} u/s).");
        }
    }

    static Vector2 Get(Dictionary<int, Vector2> d, int id)
    {
        return d.TryGetValue(id, out var v) ? v : Vector2.zero;
    }

    // ---------- the full stop: what a local player's body does while the world is still ----------

    // Only the local body is touched; every other client handles its own.
    static readonly FieldInfo VelocityField =
        AccessTools.Field(typeof(PlayerVelocity), "velocity");

    internal static bool IsFrozenLocal(CharacterData data)
    {
        return Stops.Count > 0 && data != null && data.player != null
            && Players.IsLocal(data) && IsStopFrozen(data.player);
    }

    // Pinned at zero: holding still is not an input, and simply skipping the yank
    // would leave whatever rush was already in the body carrying it on.
    internal static bool HoldPlayer(CharacterData data, ref Vector2 velocity)
    {
        if (!IsFrozenLocal(data))
        {
            return false;
        }
        if (velocity.sqrMagnitude > 0.0001f && DeferFor(data.player))
        {
            var d = Get(DeferredDirect, data.player.playerID);
            // Of the direct writes only the largest by magnitude is kept, since physics may
            // rewrite the same velocity every frame and summing would multiply it.
            if (velocity.sqrMagnitude > d.sqrMagnitude)
            {
                DeferredDirect[data.player.playerID] = velocity;
            }
        }
        // Velocity is zeroed whether or not it was banked; a stop without deferral simply loses
        // the motion.
        velocity = Vector2.zero;
        return true;
    }

    // A fling aimed at a frozen body is banked and lands as one hit when time resumes.
    internal static bool CaptureForce(CharacterData data, Vector2 force, ForceMode2D mode, float mass)
    {
        if (!IsFrozenLocal(data))
        {
            return false;
        }
        if (mode == ForceMode2D.Impulse && DeferFor(data.player))
        {
            // Impulse is turned into a speed change by dividing by mass, floored at 1 so a light
            // body cannot blow the value up. Other force modes are swallowed without being stored.
            var v = force / Mathf.Max(1f, mass);
            DeferredForce[data.player.playerID] = Get(DeferredForce, data.player.playerID) + v;
        }
        return true;
    }

    const float FullTint = 0.38f;

    // A tick sounds once each second while a tinted stop lasts.
    const string TickSound = "oh_tick";
    const float TickVolume = 0.45f;

    internal static void LateTick()
    {
        // One grade however many stops are live; the one with the most time left
        // leads the look.
        bool any = false;
        Player caster = null;
        float remaining = 0f;

        float now = Now;
        foreach (var s in Stops)
        {
            if (!s.Tint)
            {
                continue;
            }
            float left = s.End - now;
            // The first tinted stop seeds the choice; later ones replace it only with more time
            // left.
            if (!any || left > remaining)
            {
                caster = s.Caster;
                remaining = left;
            }
            any = true;

            // Ticks counts whole seconds since start; a tick sounds when a new second begins, but
            // not in the last 0.15 s, so the end sound is not doubled.
            int tick = Mathf.FloorToInt(now - s.Start);
            if (tick > s.Ticks && left > 0.15f)
            {
                s.Ticks = tick;
                Sfx.Play(TickSound, TickVolume, 1f, 0f);
            }
        }

        // The configured tint is scaled against the full 0.38, so 0.19 gives half strength and
        // values above 0.38 clamp to 1.
        float tinted = Mathf.Clamp01((StandCore.TimeStopTint?.Value ?? FullTint) / FullTint);
        bool detached = false;
        // A veil scale of zero or less tells the look to run detached from the cinematic grade.
        try { if (CineVeilScale != null) { detached = CineVeilScale() <= 0f; } }
        catch (System.Exception e) { StandLog.Warn("ts_cine_scale", "Time stop cinematic grade hook: " + e.Message); }
        TimeStopLook.Tick(any, caster, remaining, tinted, detached);
    }
    internal static System.Func<Player, bool, bool> CineBegan;
    internal static System.Func<Player, string, bool> CineEnded;
    internal static System.Func<float> CineVeilScale;

}
