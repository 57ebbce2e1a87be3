/*
 * Runs the Aerosmith plane in three modes: Orbit, Strafe and Dive. In Orbit, the local owner's
 * Update picks a target now and then and broadcasts GwStrafeRpc. Every client runs that RPC to
 * enter Strafe, and Tick then fires rounds spaced by RoundGap, with damage dealt only on the
 * owner. GwVolareVia calls Dive on every client, which cancels any strafe, drops a bomb sprite and
 * plays the shared blast visuals before returning to Orbit. ResetForPoint puts all of this state
 * back to a fresh Orbit.
 */
using StandverseCards.Cards;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    // AEROSMITH — Spirit Barrage. Every few seconds a miniature plane strafes
    // a foe with a burst of cannon rounds, each its own tracer flash. The
    // plane's CO2 radar, when enabled, lets it find and hit hidden enemies.
    // Volare Via can also aim it: the bomb becomes a Plane Dive — the plane
    // arcs down and drops where the card aimed.
    public class GwAerosmith : GwTechnique
    {
        /// <summary>
        /// Holds off the first strafe until a second after the component wakes.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            nextStrafe = Cine.Now + 1.0f;
        }

        /// <summary>
        /// Cancels any strafe or dive in progress and restarts the one-second wait before the first
        /// strafe.
        /// </summary>
        internal override void ResetForPoint()
        {
            base.ResetForPoint();
            nextStrafe = Cine.Now + 1.0f;
            mode = Mode.Orbit;
            strafeTarget = null;
            roundsLeft = 0;
        }

        enum Mode { Orbit, Strafe, Dive }

        /// <summary>
        /// Seconds between cannon rounds; GwStrafeRpc also uses it to size the strafe animation.
        /// </summary>
        const float RoundGap = 0.075f;
        float nextStrafe;
        /// <summary>
        /// Earliest time for the next radar ring; Tick spaces rings 0.4 s apart.
        /// </summary>
        float nextPing;
        Mode mode = Mode.Orbit;
        Player strafeTarget;
        int roundsLeft;
        float nextRound;
        float roundDamage;
        /// <summary>
        /// Hard deadline for a strafe: the animation length plus 0.4 s, after which StrafeTick ends
        /// it whatever rounds remain.
        /// </summary>
        float strafeEnd;
        Vector2 divePoint;
        float diveStart;
        float diveTime;
        /// <summary>
        /// One-shot flags for the current dive: dropped once the bomb sprite is released, bombed
        /// once the blast plays; Dive clears both.
        /// </summary>
        bool bombed, dropped;

        internal Vector2 PlanePos => StandSpirit.PositionOf(player);

        void Update()
        {
            try
            {
                if (player == null || data == null) return;
                // Tick is skipped entirely while frozen, so no rounds fire and no dive events
                // trigger during that time.
                bool frozen = Frozen;
                if (!frozen) Tick();
                // Only the local owner starts strafes, and only from Orbit, so no new strafe
                // begins while a strafe or dive is running; an evolved Aerosmith never strafes
                // from here.
                if (!IsLocal || frozen || !Alive || mode != Mode.Orbit
                    || Cine.Now < nextStrafe
                    || StandRules.Evolved(player, "Aerosmith")) return;
                TryStrafe();
            }
            catch (System.Exception e) { GwLog.Warn("Aerosmith", e); }
        }

        /// <summary>
        /// Radar counts as enabled when the config entry is null, so it defaults on.
        /// </summary>
        static bool Radar => GwCfg.AeRadar == null || GwCfg.AeRadar.Value;

        void TryStrafe()
        {
            var pos = PlanePos;
            // A plane inside terrain does not strafe; it retries 0.2 s later instead of waiting a
            // full interval.
            if (Technique.OverlapsTerrain(pos, 0.15f)) { nextStrafe = Cine.Now + 0.2f; return; }
            // Looks first for a target near the plane, then near the player's body, both within
            // AeRange but at least 3 units.
            var t = GwAim.Nearest(player, pos, Mathf.Max(3f, GwCfg.AeRange.Value),
                true, default, -2f, Radar)
                ?? GwAim.Nearest(player, player.transform.position, Mathf.Max(3f, GwCfg.AeRange.Value),
                    true, default, -2f, Radar);
            if (t == null) { nextStrafe = Cine.Now + 0.2f; return; }
            int rounds = Mathf.Clamp(GwCfg.AeRounds.Value, 1, 20);
            var damage = Mathf.Max(0f, GwCfg.AeDamage.Value) * GwOwn.Scale(player);
            // The interval is clamped to 1–7 s, so a configured 0.5 still waits 1 s.
            nextStrafe = Cine.Now + Mathf.Clamp(GwCfg.AeInterval.Value, 1f, 7f);
            // Runs the RPC locally first and then sends it to the other clients, so all clients
            // start the same strafe with the same round count and damage.
            GwStrafeRpc(player.playerID, t.playerID, rounds, damage);
            if (Players.Networked)
                UnboundLib.NetworkingManager.RPC_Others(typeof(GwAerosmith), nameof(GwStrafeRpc),
                    player.playerID, t.playerID, rounds, damage);
            // The radar works through darkness: note when the target can't be seen.
            if (!BodyVisibility.Visible(t))
                GwLog.Once("ae_radar", $"Aerosmith's CO2 radar found invisible player {t.playerID}.");
            GwLog.Once("ae_strafe", $"Aerosmith strafed player {t.playerID} ({rounds} rounds of {damage:0.#}).");
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void GwStrafeRpc(int ownerID, int targetID, int rounds, float damage)
        {
            var p = Players.ById(ownerID);
            var g = p != null ? p.GetComponent<GwAerosmith>() : null;
            var t = Players.ById(targetID);
            // Ignored if either player or the component can't be resolved, or while a dive runs,
            // so a strafe never overrides a dive.
            if (g == null || t == null || g.mode == Mode.Dive) return;
            g.mode = Mode.Strafe;
            g.strafeTarget = t;
            // Clamped again because the values arrive over the network.
            g.roundsLeft = Mathf.Clamp(rounds, 1, 20);
            g.roundDamage = damage;
            g.nextRound = Cine.Now + 0.22f;      // let the spirit dive in first
            // Animation length is a 0.22 s lead-in, one RoundGap per round and a 0.35 s tail: 10
            // rounds give 0.22 + 0.75 + 0.35 = 1.32 s, with strafeEnd 1.72 s out.
            float seconds = 0.22f + g.roundsLeft * RoundGap + 0.35f;
            g.strafeEnd = Cine.Now + seconds + 0.4f;
            var dir = (Vector2)t.transform.position - (Vector2)p.transform.position;
            StandSpirit.Play(p, "strafe", seconds, dir, t);
            Sfx.Play("gw_strafe", 0.7f, Random.Range(0.95f, 1.08f), 0f);
        }

        void Tick()
        {
            // Tick runs on every client, so rounds and dives show for all; FireRound limits damage
            // to the owner.
            switch (mode)
            {
                case Mode.Strafe: StrafeTick(); break;
                case Mode.Dive: DiveTick(); break;
            }
            // Radar ping on a strafe target that can't be seen.
            if (IsLocal && strafeTarget != null && Cine.Now >= nextPing && !BodyVisibility.Visible(strafeTarget))
            {
                nextPing = Cine.Now + 0.4f;
                Fx.Ring((Vector2)strafeTarget.transform.position, 0.2f, 2.4f, GwColors.A(GwColors.Radar, 0.55f), 0.45f);
            }
        }

        void StrafeTick()
        {
            var t = strafeTarget;
            // The strafe ends early if the target leaves, dies or is deactivated, or once
            // strafeEnd passes.
            if (t == null || t.data == null || t.data.dead || !t.gameObject.activeInHierarchy ||
                Cine.Now > strafeEnd)
            {
                EndStrafe(); return;
            }
            // With all rounds fired, Strafe lasts until the strafe animation stops, so the next
            // strafe can't begin mid-animation.
            if (roundsLeft <= 0)
            {
                if (!StandSpirit.IsPlaying(player, "strafe")) EndStrafe();
                return;
            }
            // At most one round fires per Tick, so at low frame rates the rounds spread wider than
            // RoundGap.
            if (Cine.Now < nextRound) return;
            nextRound = Cine.Now + RoundGap;
            roundsLeft--;
            FireRound(t);
        }

        void EndStrafe()
        {
            mode = Mode.Orbit;
            strafeTarget = null;
            roundsLeft = 0;
        }

        void FireRound(Player t)
        {
            var from = PlanePos;
            var to = (Vector2)t.transform.position + Random.insideUnitCircle * 0.35f;  // miss sometimes
            var dir = to - from;
            var len = dir.magnitude;
            // A target practically on top of the plane gets no round, which also avoids dividing
            // by a near-zero length.
            if (len < 0.05f) return;
            dir /= len;
            float hit = Technique.CastTerrain(from, dir, len, out _);
            // Clear means the terrain cast reaches within 0.3 of the aim point and the plane isn't
            // in terrain: with len 4, a cast of 3.8 is clear, while 3.5 stops the tracer at 3.5.
            bool clear = hit >= len - 0.3f && !Technique.OverlapsTerrain(from, 0.1f);
            var end = clear ? to : from + dir * hit;
            // Effects start 0.3 along the line, at the plane's muzzle, and draw on every client.
            Fx.Beam(from + dir * 0.3f, end, 0.07f, GwColors.A(GwColors.Tracer, 0.9f), 0.07f);
            Fx.Flash(from + dir * 0.3f, 0.45f, GwColors.A(GwColors.Flame, 0.85f), 0.06f);
            Fx.Sparks(end, -dir, 80f, 3, 3f, 8f, GwColors.A(GwColors.Tracer, 0.9f), 0.15f, 0.07f);
            // Only the local owner deals damage, only for clear shots with positive damage, and on
            // an unseen target only when radar is on.
            if (!clear || !IsLocal || roundDamage <= 0f) return;
            if (!BodyVisibility.Visible(t) && !Radar) return;
            GwNet.Hit(player, t, dir, roundDamage);
        }

        // ---- Volare Via: Plane Dive -------------------------------------

        internal void Dive(Vector2 point, float seconds)
        {
            // Called on every client from GwVolareRpc; entering Dive cancels any strafe, and
            // GwStrafeRpc ignores strafes until the dive ends.
            mode = Mode.Dive;
            strafeTarget = null;
            roundsLeft = 0;
            divePoint = point;
            diveStart = Cine.Now;
            // Floored at 0.1 s so the division in DiveTick stays finite.
            diveTime = Mathf.Max(0.1f, seconds);
            bombed = false;
            dropped = false;
            // The animation runs 1.3 × diveTime, matching the point where DiveTick returns to
            // Orbit.
            StandSpirit.PlayAt(player, "dive", diveTime * 1.3f, point);
            Sfx.Play("gw_dive", 0.75f, 1f, 0f);
        }

        void DiveTick()
        {
            float t = (Cine.Now - diveStart) / diveTime;
            // The bomb leaves the plane as it pulls up, falling for the rest.
            if (t >= 0.715f && !dropped)
            {
                dropped = true;
                var from = PlanePos;
                // The bomb sprite's speed brings it to divePoint in the time left: with diveTime
                // 0.38 it drops at about 0.27 s and falls for about 0.11 s.
                float dt = Mathf.Max(0.05f, diveTime * (1f - t));
                Fx.Drift(GwSprites.Bomb, from, (divePoint - from) / dt, 0.45f, Color.white, dt, 0f, 19);
            }
            if (t >= 1f)
            {
                // Blast visuals only; GwVolareVia applies the damage separately on the owner.
                if (!bombed)
                {
                    bombed = true;
                    GwVolareVia.ExplodeFx(divePoint);
                }
                if (t >= 1.3f) mode = Mode.Orbit;
            }
        }
    }

    public class GwAerosmithCard : ComponentCard<GwAerosmith>
    {
        protected override string Art => "gw_aerosmith";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Aerosmith";
        protected override string GetDescription() =>
            "A mini plane strafes foes. Its CO2 radar finds even hidden ones.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Rounds", GwFmt.Num(Mathf.Clamp(GwCfg.AeRounds.Value, 1, 20))),
            S.Good("Round Damage", GwFmt.Num(GwCfg.AeDamage.Value)),
            S.Good("Every", GwFmt.Secs(GwCfg.AeInterval.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }
}
