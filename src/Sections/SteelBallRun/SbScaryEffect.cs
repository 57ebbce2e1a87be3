/*
 * Runs the Scary Monsters block technique. On block, the local owner dashes as a raptor toward the
 * nearest player in reach, or along its aim if none is found. While the owner is hunting, Update
 * claws the first enemy touched during the pounce. Otherwise it reflex-claws an enemy that is
 * moving fast, is in range and is in clear line of sight. Damage, knockback and the infection
 * check run only on the owner's client, while the SbPounce and SbClaw RPCs replay the visuals on
 * every client. A second unblocked claw on the same target inside the window applies a status
 * effect, and SbDinoFx then draws a raptor over that player until it wears off.
 */
using System;
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace StandverseCards.Sections.SteelBallRun
{
    // Scary Monsters: the Dino Bone and the Reflex Claw.
    public class SbScaryEffect : BlockTechnique
    {
        /// <summary>
        /// Maps a target's playerID to the Cine.Now time of its last unblocked claw that did not
        /// turn it into a dinosaur; Claw reads it to spot a second claw inside the infection
        /// window.
        /// </summary>
        readonly Dictionary<int, float> lastClaw = new Dictionary<int, float>();
        /// <summary>
        /// Reflex claws are skipped until Cine.Now reaches this; pounce claws neither check nor set
        /// it.
        /// </summary>
        float clawReady;
        /// <summary>
        /// Counts down by frame time so Glints does its work once every 0.12 seconds.
        /// </summary>
        float glintTimer;

        // -- raptor pounce --
        float pounceReady;
        /// <summary>
        /// Cine.Now time at which the current pounce stops counting as a rush; setting it to zero
        /// ends the rush early.
        /// </summary>
        float pounceUntil;
        Vector2 pounceDir;
        /// <summary>
        /// Keeps a single pounce from clawing more than once.
        /// </summary>
        bool pounceClawed;

        /// <summary>
        /// Clears both cooldowns, any pounce in progress and the claw history, so the next block
        /// and the next claw are available at once; Started calls it.
        /// </summary>
        internal void Rearm() { clawReady = 0f; pounceReady = 0f; pounceUntil = 0f; lastClaw.Clear(); }

        void OnDisable()
        {
            // Stopping the hold here keeps a disabled component from leaving its player stuck in
            // the dash.
            pounceUntil = 0f;
            if (player != null) SbHold.Stop(player);
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || !SbScary.Hunting(player) || Cine.Now < pounceReady || TimeStop.IsFrozen(player)) return;
            // The search radius never drops below 2 units, even if the config is lower.
            float reach = Mathf.Max(2f, SbP7Cfg.ScPounceRange.Value);
            Player target = StandTargets.Nearest(player, transform.position, reach, true);
            Vector2 dir = target != null ? (Vector2)target.transform.position - (Vector2)transform.position : AimOwner();
            // A zero-length direction, such as a target standing exactly on the owner, falls back
            // to facing right.
            dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;
            // Unless the dash points clearly downward, it gets an upward lift; for example, an aim
            // of (1, 0) becomes (1, 0.18) normalised, about (0.984, 0.177).
            if (dir.y > -0.15f) dir = (dir + Vector2.up * 0.18f).normalized;
            float time = Mathf.Clamp(SbP7Cfg.ScPounceTime.Value, 0.08f, 0.6f);
            float speed = Mathf.Clamp(SbP7Cfg.ScPounceSpeed.Value, 5f, 60f);
            // SbHoly.F shortens the cooldown: a config value of 4 with F = 1 gives 4 × 0.7 = 2.8
            // seconds, and the result is never below 0.5.
            pounceReady = Cine.Now + Mathf.Max(0.5f, SbP7Cfg.ScPounceCooldown.Value * (1f - 0.3f * SbHoly.F(player)));
            pounceUntil = Cine.Now + time;
            pounceDir = dir; pounceClawed = false;
            SbHold.Start(player, SbHold.Dash, time, dir * speed);
            // The dash runs on this client only, while the pounce visuals play here directly and
            // through the RPC on every other client.
            SbPounce(player.playerID, dir.x, dir.y, time);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbScaryEffect), "SbPounce", player.playerID, dir.x, dir.y, time);
            SbLog.Once("scary_pounce", "Scary Monsters: raptor pounce (" + (target != null ? "at player " + target.playerID : "along the aim") + ").");
        }

        protected override void Started() { Rearm(); }

        void Update()
        {
            // Glints run before the IsLocal check, so every client draws sparkles for the owner's
            // stand.
            if (data == null || !SbScary.Hunting(player)) return;
            Glints();
            if (!IsLocal || !Alive || TimeStop.IsFrozen(player)) return;
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return;
            Vector2 mine = transform.position;

            // A raptor mid-pounce claws the first enemy it reaches, and that ends the rush.
            if (Cine.Now < pounceUntil && !pounceClawed)
            {
                foreach (Player e in pm.players)
                {
                    if (!SbAim.IsEnemy(player, e)) continue;
                    // Contact means the centres are within both radii plus 0.45 units.
                    if (Vector2.Distance(mine, e.transform.position) > Players.Radius(player) + Players.Radius(e) + 0.45f) continue;
                    // Ending the window, stopping the dash and keeping 35% of the velocity make
                    // the raptor land on its victim instead of carrying on past it.
                    pounceClawed = true; pounceUntil = 0f;
                    SbHold.Stop(player);
                    Warp.ScaleVelocity(player, 0.35f);
                    Claw(e, true);
                    return;
                }
            }

            if (Cine.Now < clawReady) return;
            // Enemies moving slower than this threshold are ignored, and the threshold is never
            // below 1.
            float fast = Mathf.Max(1f, SbCfg.ScClawTrigger.Value);
            float clawRange = Mathf.Max(1f, SbCfg.ScClawRange.Value);
            foreach (Player e in pm.players)
            {
                if (!SbAim.IsEnemy(player, e)) continue;
                if (SbMotion.SpeedOf(e) < fast) continue;
                Vector2 at = e.transform.position;
                if (Vector2.Distance(mine, at) > clawRange + Players.Radius(e)) continue;
                // The line of sight is checked from the stand spirit's position, not from the
                // player's.
                if (!SbAim.Clear(StandSpirit.PositionOf(player), at)) continue;
                // At most one enemy is clawed per frame: the first match in the player list's
                // order.
                Claw(e, false);
                return;
            }
        }

        void Claw(Player t, bool pounce)
        {
            // Only reflex claws start the claw cooldown, so a pounce claw leaves the reflex claw
            // ready.
            if (!pounce) clawReady = Cine.Now + Mathf.Max(0.5f, SbCfg.ScClawCooldown.Value);

            Vector2 dir = ((Vector2)t.transform.position - (Vector2)transform.position).normalized;
            bool blocked = SbAim.Blocking(t);
            // Base damage is raised by half of SbHoly.F; for example, a config of 10 with F = 0.5
            // gives 12.5 before DamageScale.
            SbNet.Damage(player, t, Mathf.Max(0f, SbCfg.ScClawDamage.Value) * (1f + 0.5f * SbHoly.F(player)) * SbAim.DamageScale(player), dir, false);
            // The knockback is aimed at the target, tilted upward by 0.4, and scaled to 10; a
            // blocking target takes no knockback.
            if (!blocked) SbNet.Knock(t, (dir + Vector2.up * 0.4f).normalized * 10f, false, 0.3f);

            bool dino = false;
            if (!blocked)
            {
                float window = Mathf.Max(0.5f, SbP7Cfg.ScInfectWindow.Value);
                float prev;
                // A claw at 10 s stores 10, and with a 2 s window a claw at 11.5 s triggers the
                // bone, because 1.5 ≤ 2. Blocked claws neither record a time nor trigger it.
                if (lastClaw.TryGetValue(t.playerID, out prev) && Cine.Now - prev <= window)
                {
                    lastClaw.Remove(t.playerID);   // a second claw inside the window: the bone takes
                    float seconds = Mathf.Clamp(SbP7Cfg.ScDinoSeconds.Value, 0f, 3f);
                    // The duration is clamped to the range 0–3 seconds, so a value of 0 turns the
                    // dinosaur effect off.
                    if (seconds > 0f) { dino = true; SbNet.Status(t, 0f, 0f, seconds, seconds); }
                }
                else lastClaw[t.playerID] = Cine.Now;
            }

            // The claw visuals run locally, then through the RPC on other clients.
            SbClaw(player.playerID, t.playerID, dino);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbScaryEffect), "SbClaw", player.playerID, t.playerID, dino);
            SbLog.Once(pounce ? "scary_pclaw" : "scary_claw", "Scary Monsters: " + (pounce ? "pounce" : "reflex") +
                       " claw at player " + t.playerID + " (moving " + SbMotion.SpeedOf(t).ToString("0.#") + " u/s).");
            if (dino) SbLog.Once("scary_dino", "Scary Monsters: player " + t.playerID + " turned into a dinosaur.");
        }

        // "It can't see you... but you can see it." Every screen, not just the host's.
        void Glints()
        {
            // The timer is reset to a fixed 0.12 seconds rather than adding to the leftover time.
            glintTimer -= Time.deltaTime;
            if (glintTimer > 0f) return;
            glintTimer = 0.12f;
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return;
            float fast = Mathf.Max(0.5f, SbCfg.ScFastSpeed.Value);
            foreach (Player e in pm.players)
            {
                if (!SbAim.IsEnemy(player, e)) continue;
                if (SbMotion.SpeedOf(e) < fast) continue;
                // Hidden bodies get no glint, so an invisible enemy is not given away.
                if (!BodyVisibility.Visible(e)) continue;
                Fx.Star((Vector2)e.transform.position + UnityEngine.Random.insideUnitCircle * Players.Radius(e), 0.45f,
                        SbColors.A(SbColors.Amber, 0.8f), 0.2f);
            }
        }

        [UnboundRPC]
        public static void SbPounce(int ownerID, float dx, float dy, float seconds)
        {
            Player owner = Players.ById(ownerID);
            // A missing or dead owner plays nothing.
            if (owner == null || owner.data == null || owner.data.dead) return;
            Vector2 dir = new Vector2(dx, dy);
            // The animation outlasts the dash by 0.15 seconds and lasts at least 0.35 seconds; it
            // plays even when the body is hidden, because the visibility check comes after it.
            StandSpirit.Play(owner, "pounce", Mathf.Max(0.35f, seconds + 0.15f), dir);
            if (!BodyVisibility.Visible(owner)) return;
            Vector2 at = owner.transform.position;
            Fx.Sparks(at, -dir, 70f, 8, 4f, 10f, SbColors.A(SbColors.Dino, 0.85f), 0.25f, 0.1f);
            Fx.Beam(at - dir * 1.4f, at, 0.2f, SbColors.A(SbColors.Dino, 0.45f), 0.2f);
            Sfx.Play("sb_claw", 0.6f, 1.25f);
        }

        [UnboundRPC]
        public static void SbClaw(int ownerID, int targetID, bool dino)
        {
            Player owner = Players.ById(ownerID);
            Player target = Players.ById(targetID);
            if (owner == null || target == null) return;
            Vector2 tp = target.transform.position;
            // When Play returns false, the owner's spirit, if there is one, strikes at the
            // target's position instead.
            if (!StandSpirit.Play(owner, "bite", 0.35f, tp - (Vector2)owner.transform.position, target))
            {
                StandSpirit called = StandSpirit.Of(owner);
                if (called != null) called.Strike(tp, 0.3f);
            }
            // The dinosaur effect starts before the visibility check, because SbDinoFx hides its
            // own sprites itself.
            if (dino) SbDinoFx.Show(target, Mathf.Clamp(SbP7Cfg.ScDinoSeconds.Value, 0f, 3f));
            if (!BodyVisibility.Visible(target)) return;
            Sprite mark = Fx.Sprite("sb_claw", 0.5f, 0.5f);
            // Set to +1 when the target is at or to the right of the owner; it rotates the claw
            // mark by 180 degrees and mirrors the slashes.
            float side = tp.x >= owner.transform.position.x ? 1f : -1f;
            if (mark != null)
                Fx.Spawn(mark, tp, side > 0f ? 0f : 180f, 1.4f, 2.4f, Color.white, 0.3f, 19);
            // Draws three parallel diagonal slashes, each shifted 0.35 units across and 0.12 units
            // up from the last.
            for (int i = -1; i <= 1; i++)
            {
                Vector2 off = new Vector2(i * 0.35f, i * 0.12f);
                Fx.Beam(tp + off + new Vector2(-side * 0.9f, 0.9f), tp + off + new Vector2(side * 0.9f, -0.9f),
                        0.14f, SbColors.A(SbColors.Dino, 0.95f), 0.18f);
            }
            Fx.Flash(tp, 2f, SbColors.A(SbColors.Amber, 0.8f), 0.14f);
            Sfx.Play("sb_claw", 0.8f, UnityEngine.Random.Range(0.92f, 1.06f));
        }
    }

    // The bone: the target visibly turns into dino shapes until it wears off. Any screen.
    public class SbDinoFx : MonoBehaviour
    {
        /// <summary>
        /// Reuses any effect already on the player, so a repeat bone resets the end time instead of
        /// stacking.
        /// </summary>
        internal static void Show(Player t, float seconds)
        {
            // Inactive players and durations of zero or less get no effect.
            if (t == null || seconds <= 0f || !t.gameObject.activeInHierarchy) return;
            SbDinoFx fx = t.GetComponent<SbDinoFx>() ?? t.gameObject.AddComponent<SbDinoFx>();
            fx.player = t;
            fx.until = Cine.Now + seconds;
            Fx.Flash(t.transform.position, 2.2f, SbColors.A(SbColors.Dino, 0.7f), 0.2f);
            Sfx.Play("sb_dino", 0.8f, UnityEngine.Random.Range(0.95f, 1.05f));
        }

        Player player;
        float until, clock;
        SpriteRenderer dino, glow;

        void Update()
        {
            // The component removes itself when the time runs out or when the player dies or is
            // gone, and OnDestroy then clears its sprites.
            if (player == null || Cine.Now >= until || player.data == null || player.data.dead)
            { Destroy(this); return; }
            if (dino == null)
            {
                // The sprites are built on the first Update; if the raptor sprite is missing, a
                // dot is drawn instead.
                dino = Fx.MakeSprite("SV_SbDino", Fx.Sprite("sb_raptor", 0.5f, 0.5f) ?? Visuals.DotSprite, Color.white, 19);
                glow = Fx.MakeSprite("SV_SbDinoGlow", Visuals.GlowSprite, SbColors.A(SbColors.Dino, 0.4f), 12);
            }
            bool vis = BodyVisibility.Visible(player);
            dino.enabled = glow.enabled = vis;
            if (!vis) return;
            clock += Time.deltaTime;
            float r = Players.Radius(player);
            // Bobs up and down by as much as 0.05 units, following |sin(9t)|.
            Vector2 at = (Vector2)player.transform.position + Vector2.up * (0.05f * Mathf.Abs(Mathf.Sin(clock * 9f)));
            // The raptor is mirrored while the player's input points left beyond −0.1.
            float facing = player.data != null && player.data.input != null && player.data.input.direction.x < -0.1f ? -1f : 1f;
            dino.transform.position = new Vector3(at.x, at.y, 0f);
            dino.transform.localScale = new Vector3(r * 2.4f * facing, r * 2.4f, 1f);
            glow.transform.position = dino.transform.position;
            glow.transform.localScale = Vector3.one * r * 4.2f;
        }

        /// <summary>
        /// Disabling the component destroys it, so it never lingers in a paused state.
        /// </summary>
        void OnDisable() { Destroy(this); }
        void OnDestroy()
        {
            // The sprites are separate objects, so they have to be destroyed on their own.
            if (dino != null) Destroy(dino.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }
    }
}
