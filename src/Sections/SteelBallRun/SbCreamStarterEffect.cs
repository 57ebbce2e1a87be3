/*
 * A cream-spray weapon that the local owner drives each frame in OwnerTick. The owner alone
 * decides when spraying starts or stops, and SetSpray sends each change with the current can fill
 * through SbCsSpray. Between those messages, remote copies estimate the can from the configured
 * drain and refill rates. Damage ticks and mends run only on the owner. Foam and hiss play on
 * every machine that thinks the player is spraying. Both heals are worked out locally and then
 * applied on every machine through an RPC, and SbResets calls ResetPoint between points.
 */
using System;
using System.Collections.Generic;
using StandverseCards.Cutscene;
using StandverseCards.Weapons;
using StandverseCards.Util;
using StandverseCards.Core;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace StandverseCards.Sections.SteelBallRun
{
    /// <summary>
    /// Cream Starter. Holding fire sprays a short cream cone that damages and slows
    /// enemies and drains the can; an empty can locks the spray until it has fully
    /// refilled. While spraying, the user is mended a little at a time; blocking
    /// seals wounds for a larger heal on a cooldown.
    /// </summary>
    public class SbCreamStarterEffect : BlockTechnique, ISbReset
    {
        /// <summary>
        /// The can drains at 1/CanSeconds per second and refills at 1/RefillSeconds per second.
        /// With CanSeconds 2, a full can sprays for 2 seconds.
        /// </summary>
        private float can = 1f;                                // fill of the can, 0..1
        /// <summary>
        /// Maps a player ID to the Cine.Now time before which that player is not slowed again; it
        /// is cleared on reset and on disable.
        /// </summary>
        private readonly Dictionary<int, float> nextSlow = new Dictionary<int, float>();

        private WeaponHud hud;
        /// <summary>
        /// tickTimer counts down to the next damage tick, foamTimer to the next foam puffs and
        /// hissTimer to the next hiss sound.
        /// </summary>
        private float tickTimer, foamTimer, hissTimer;
        /// <summary>
        /// Rearm sets it to 0, so the first block after a rearm heals at once.
        /// </summary>
        private float healReady;                                 // CsHealCooldown guard on the block heal
        private float mendTimer;
        // The spray mends its user once every MendEvery seconds.
        private const float MendEvery = 0.40f;
        /// <summary>
        /// The owner sets this only through SetSpray; other machines set it only through SbCsSpray.
        /// </summary>
        private bool spraying;
        /// <summary>
        /// Set when the can runs dry; cleared only when the can is full again or by Rearm.
        /// </summary>
        private bool emptyLock;

        protected override void Started()
        {
            // The HUD slot is claimed under the same name that OnDestroy releases, and Update
            // shows or hides it each frame.
            hud = WeaponKit.Claim(player, "Cream Starter", 2, SbColors.A(SbColors.Flesh, 0.95f), 0, 0, this, true, true, 0);
            hud.AutoHide(false);
            // The effect starts with a full, unlocked can and no heal cooldown.
            Rearm();
        }

        /// <summary>
        /// Registers for round resets.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // Being in SbResets.All is what makes ResetPoint run; OnDestroy removes the effect
            // from that list again.
            SbResets.All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SbResets.All.Remove(this);
            WeaponKit.Release(player, "Cream Starter");
        }

        /// <summary>
        /// Every reset point stops the spray and clears slow timers, but only a battle start
        /// refills the can. Between points the fill and lock carry over. No RPC is sent, so each
        /// machine resets its own copy.
        /// </summary>
        public void ResetPoint(bool battleStart)
        {
            spraying = false;
            nextSlow.Clear();
            if (battleStart)
            {
                Rearm();
            }
        }

        /// <summary>
        /// Spray off, slow timers cleared.
        /// </summary>
        void OnDisable()
        {
            spraying = false;
            nextSlow.Clear();
        }

        /// <summary>
        /// Nothing is broadcast; each machine rearms its own copy through Started or ResetPoint.
        /// </summary>
        internal void Rearm()
        {
            can = 1f;
            emptyLock = false;
            healReady = 0f;
            spraying = false;
        }

        /// <summary>
        /// The clamp keeps the divisor used by the drain positive: a setting of 0 gives 0.3
        /// seconds.
        /// </summary>
        float CanSeconds
        {
            get
            {
                // Seconds of spray a full can holds.
                return Mathf.Clamp(SbP7Cfg.CsCanSeconds.Value, 0.3f, 10f);
            }
        }

        float RefillSeconds
        {
            get
            {
                // Seconds for an empty can to refill.
                return Mathf.Clamp(SbP7Cfg.CsRefillSeconds.Value, 0.2f, 10f);
            }
        }

        /// <summary>
        /// The block heal is CsHeal × (1 + 0.5 × SbHoly.F). For example, CsHeal 30 with F 2 heals
        /// 60 HP. The cooldown is at least 0.5 seconds.
        /// </summary>
        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Cine.Now < healReady || TimeStop.IsFrozen(player))
            {
                return;
            }
            float amount = Mathf.Max(0f, SbP7Cfg.CsHeal.Value) * (1f + 0.5f * SbHoly.F(player));
            healReady = Cine.Now + Mathf.Max(0.5f, SbP7Cfg.CsHealCooldown.Value);
            // The heal is applied locally first and then sent to the others, so every machine runs
            // the same heal and effects.
            SbCsSeal(player.playerID, amount);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SbCreamStarterEffect), nameof(SbCsSeal), player.playerID, amount);
            }
            SbLog.Once("cs_seal", $"Cream Starter: sealed wounds for {amount:0} HP.");
        }

        void Update()
        {
            float dt = Time.deltaTime;
            if (data == null)
            {
                return;
            }

            // While the player is frozen, the can neither drains nor refills and no foam is drawn,
            // but the HUD still updates.
            bool frozen = TimeStop.IsFrozen(player);

            if (IsLocal)
            {
                OwnerTick(dt, frozen);
            }
            else if (!frozen)
            {
                // Just trust the rate
                if (spraying)
                {
                    // A remote copy only estimates the fill from the last value SbCsSpray sent; it
                    // is corrected at the next spray change.
                    can = Mathf.Max(0f, can - dt / CanSeconds);
                }
                else
                {
                    can = Mathf.Min(1f, can + dt / RefillSeconds);
                }
            }

            if (spraying && !frozen)
            {
                Foam(dt);
            }

            bool visible = !data.dead && BodyVisibility.Visible(player);
            if (hud != null)
            {
                // The HUD pulses only when the player is idle with a full can, using a 0.999
                // tolerance for float drift. The grey tint marks the empty lock.
                hud.Show(visible).Fill(can).Pulse(!spraying && can >= 0.999f)
                    .Tint(emptyLock ? new Color(0.62f, 0.55f, 0.52f, 0.9f) : SbColors.A(SbColors.Flesh, 0.95f));
            }
        }

        private void OwnerTick(float dt, bool frozen)
        {
            if (frozen)
            {
                return;
            }

            // The spray state changes, and an RPC goes out, only when this wish differs from the
            // current state, not on every frame.
            bool want = Alive && data.input != null && data.input.shootIsPressed
                        && WeaponKit.TriggerFree(player) && !emptyLock && can > 0f;
            if (want != spraying)
            {
                SetSpray(want);
            }

            if (spraying)
            {
                // ---- spray: cream out the front, CanSeconds to dry ----
                can -= dt / CanSeconds;
                if (can <= 0f)
                {
                    can = 0f;
                    emptyLock = true;
                    SetSpray(false);
                    // The return also skips this frame's damage tick and mend.
                    return;                       // empty: locked until the can has refilled
                }
                tickTimer -= dt;
                if (tickTimer <= 0f)
                {
                    // Adding the interval instead of assigning it keeps the tick rate steady:
                    // CsTickRate 10 ticks every 0.1 seconds. SetSpray zeroes tickTimer, so the
                    // first tick lands on the first frame of spraying.
                    tickTimer += 1f / Mathf.Clamp(SbP7Cfg.CsTickRate.Value, 1f, 30f);
                    Hits();
                }
                mendTimer -= dt;
                if (mendTimer <= 0f)
                {
                    // SetSpray sets mendTimer to MendEvery, so the first mend comes 0.4 seconds
                    // after a spray starts, not at once.
                    mendTimer += MendEvery;
                    Mend();
                }
            }
            else
            {
                // With RefillSeconds 2, an empty can takes 2 seconds to reach 1 and unlock.
                can = Mathf.Min(1f, can + dt / RefillSeconds);
                if (can >= 1f)
                {
                    emptyLock = false;            // refilled — unlocks the trigger again
                }
            }
        }

        /// <summary>
        /// Both timers restart on every change, and the current fill is sent along so that remote
        /// copies resync.
        /// </summary>
        private void SetSpray(bool on)
        {
            spraying = on;
            tickTimer = 0f;
            mendTimer = MendEvery;
            SbCsSpray(player.playerID, on, can);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SbCreamStarterEffect), nameof(SbCsSpray), player.playerID, on, can);
            }
            if (on)
            {
                SbLog.Once("cs_spray", "Cream Starter: first spray.");
            }
        }

        // ---- the spray mends its user ------------------
        private void Mend()
        {
            // A player at full health is not healed and no froth is drawn.
            if (data.healthHandler == null || data.health >= data.maxHealth)
            {
                return;
            }
            // CsSprayHeal works as HP per second of spraying, paid in MendEvery chunks. For
            // example, 10 with F 0 gives 4 HP a chunk.
            float amount = Mathf.Max(0f, SbP7Cfg.CsSprayHeal.Value) * MendEvery * (1f + 0.5f * SbHoly.F(player));
            if (amount <= 0f)
            {
                return;
            }
            SbCsMend(player.playerID, amount);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SbCreamStarterEffect), nameof(SbCsMend), player.playerID, amount);
            }
            SbLog.Once("cs_mend", $"Cream Starter: the spray mends its user ({amount:0.#} HP a chunk).");
        }

        // ---- damage: every enemy in the cone with a clear line takes the tick's
        // damage and, at most every 0.25s and never while blocking, a slow ------
        private void Hits()
        {
            PlayerManager manager = PlayerManager.instance;
            if (manager == null || manager.players == null)
            {
                return;
            }
            Vector2 aim = AimOwner();
            Vector2 nozzle = Ahead(transform.position, aim, 0.45f);
            float range = Mathf.Clamp(SbP7Cfg.CsRange.Value, 1f, 16f);
            float halfAngle = Mathf.Clamp(SbP7Cfg.CsHalfAngle.Value, 5f, 80f);
            // The damage per tick is the configured value scaled by the owner's SbAim.DamageScale.
            float tickDamage = Mathf.Max(0f, SbP7Cfg.CsTickDamage.Value) * SbAim.DamageScale(player);

            foreach (Player p in manager.players)
            {
                if (!SbAim.IsEnemy(player, p))
                {
                    continue;
                }
                Vector2 delta = (Vector2)p.transform.position - nozzle;
                float dist = delta.magnitude;
                // The target's radius widens the reach and the cone.
                if (dist > range + Players.Radius(p))
                {
                    continue;
                }
                float angle = Vector2.Angle(aim, delta);
                // edge is the angle the target's radius covers at this distance. For radius 1 at
                // distance 4 it is about 14°, so with a half-angle of 30° the target counts out to
                // about 44°.
                float edge = Mathf.Rad2Deg * Mathf.Atan2(Players.Radius(p), dist);
                // Within 0.3 units the angle test is skipped, since the direction to a target that
                // close is not reliable.
                if (dist > 0.3f && angle > halfAngle + edge)
                {
                    continue;
                }
                // A straight line from the nozzle to the target must be clear.
                if (!SbAim.Clear(nozzle, p.transform.position))
                {
                    continue;
                }
                SbNet.Damage(player, p, tickDamage, aim, false);
                // A player with no entry gets until = 0 from TryGetValue, so their first hit can
                // slow them.
                nextSlow.TryGetValue(p.playerID, out float until);
                if (Cine.Now >= until && !SbAim.Blocking(p))
                {
                    nextSlow[p.playerID] = Cine.Now + 0.25f;
                    SbNet.Status(p, Mathf.Clamp(SbP7Cfg.CsSlow.Value, 0f, 2f), 0f, 0f, 0f);
                }
                SbLog.Once("cs_hit", $"Cream Starter: foam hit player {p.playerID} ({tickDamage:0.#} a tick).");
            }
        }

        // The visible foam and hiss, on every machine.
        private void Foam(float dt)
        {
            foamTimer -= dt;
            hissTimer -= dt;
            if (hissTimer <= 0f)
            {
                hissTimer = 0.32f;   // one hiss cycle, looped over the spray
                Sfx.Play("sb_spray", 0.45f, UnityEngine.Random.Range(0.94f, 1.06f));
            }
            if (foamTimer > 0f || !BodyVisibility.Visible(player))
            {
                return;
            }
            foamTimer = 0.03f;       // ≈ 33 puffs a second

            Vector2 dir = SprayDir();
            float scale = SbAim.Scale(player) / 1.24f;
            Vector2 origin = (Vector2)transform.position + dir * 1.25f * scale + Vector2.up * 0.55f * scale;
            float range = Mathf.Clamp(SbP7Cfg.CsRange.Value, 1f, 16f);
            float halfAngle = Mathf.Clamp(SbP7Cfg.CsHalfAngle.Value, 5f, 80f);
            Sprite blob = Fx.Sprite("sb_foam", 0.5f, 0.5f) ?? Visuals.GlowSprite;
            for (int i = 0; i < 2; i++)
            {
                float ang = UnityEngine.Random.Range(-halfAngle, halfAngle) * Mathf.Deg2Rad;
                // This rotates dir by ang with the 2D rotation formula, so each puff leaves at a
                // random angle inside the cone.
                Vector2 dd = new Vector2(dir.x * Mathf.Cos(ang) - dir.y * Mathf.Sin(ang), dir.x * Mathf.Sin(ang) + dir.y * Mathf.Cos(ang));
                float len = range / 0.32f * UnityEngine.Random.Range(0.8f, 1.05f);
                Color foam = Color.Lerp(SbColors.Foam, SbColors.Flesh, UnityEngine.Random.value * 0.6f);
                Fx.Drift(blob, origin, dd * len, UnityEngine.Random.Range(0.35f, 0.6f) * scale, SbColors.A(foam, 0.8f), 0.32f, UnityEngine.Random.Range(-90f, 90f), 15);
            }
        }

        /// <summary>
        /// The owner aims with its own aim. Other machines use the gun's shootPosition forward,
        /// falling back to the right when it is missing or near zero.
        /// </summary>
        private Vector2 SprayDir()
        {
            if (IsLocal)
            {
                return AimOwner();
            }
            // Remote players: the gun's shoot position points the spray.
            Gun gun = Gun;
            Vector2 fwd = gun != null && gun.shootPosition != null ? (Vector2)gun.shootPosition.forward : Vector2.right;
            return fwd.sqrMagnitude > 0.01f ? fwd.normalized : Vector2.right;
        }

        // ---- networking: the spray state reaches everyone else ----
        [UnboundRPC]
        public static void SbCsSpray(int ownerID, bool on, float can)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null)
            {
                return;
            }
            SbCreamStarterEffect p = owner.GetComponent<SbCreamStarterEffect>();
            // Only remote copies take the sent state, since the owner already set it in SetSpray.
            // The animation calls below run on every machine.
            if (p != null && !Players.IsLocal(owner.data))
            {
                p.spraying = on;
                p.can = Mathf.Clamp01(can);
            }
            if (on)
            {
                StandSpirit.Play(owner, "spray", 12f);
            }
            else if (StandSpirit.IsPlaying(owner, "spray"))
            {
                // The end animation plays only if the spray animation is still playing.
                StandSpirit.Play(owner, "spray_end", 0.3f);
            }
        }

        // ---- networking: the mend's heal and froth -------
        [UnboundRPC]
        public static void SbCsMend(int ownerID, float heal)
        {
            // A dead or unknown player gets no heal or froth; each machine applies the heal to its
            // own copy.
            Player p = Players.ById(ownerID);
            if (p == null || p.data == null || p.data.dead)
            {
                return;
            }
            if (heal > 0f && p.data.healthHandler != null)
            {
                p.data.healthHandler.Heal(heal);
            }
            // The heal is applied even when the body is hidden; only the froth is skipped.
            if (!BodyVisibility.Visible(p))
            {
                return;
            }

            Vector2 at = p.transform.position;
            float r = Players.Radius(p);
            Sprite blob = Fx.Sprite("sb_foam", 0.5f, 0.5f) ?? Visuals.GlowSprite;
            for (int i = 0; i < 3; i++)
            {
                Vector2 off = UnityEngine.Random.insideUnitCircle * r * 0.8f;
                Fx.Drift(blob, at + off, off * 1.5f + Vector2.up * 1.5f, 0.30f, SbColors.A(SbColors.Foam, 0.7f), 0.30f, 60f, 18);
            }
        }

        [UnboundRPC]
        public static void SbCsSeal(int ownerID, float heal)
        {
            Player p = Players.ById(ownerID);
            if (p == null || p.data == null || p.data.dead)
            {
                return;
            }
            if (heal > 0f && p.data.healthHandler != null)
            {
                p.data.healthHandler.Heal(heal);
            }
            // The seal animation plays even when the body is hidden; only the foam, ring and sound
            // are skipped.
            StandSpirit.Play(p, "seal", 0.6f);
            if (!BodyVisibility.Visible(p))
            {
                return;
            }

            Vector2 at = p.transform.position;
            float r = Players.Radius(p);
            Sprite blob = Fx.Sprite("sb_foam", 0.5f, 0.5f) ?? Visuals.GlowSprite;
            for (int i = 0; i < 10; i++)
            {
                Vector2 off = UnityEngine.Random.insideUnitCircle * r;
                Fx.Drift(blob, at + off + Vector2.up * r * 1.6f, (off - Vector2.up * 4f) * 1.2f, 0.45f, SbColors.A(SbColors.Foam, 0.85f), 0.35f, 60f, 18);
            }
            Fx.Ring(at, r * 2.4f, r * 1.1f, SbColors.A(SbColors.Flesh, 0.8f), 0.3f);
            Sfx.Play("sb_spray", 0.7f, 0.85f);
        }
    }
}
