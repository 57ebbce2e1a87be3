/*
 * Gives the owning player a block-triggered gravity wave and a passive gravity field, and lets
 * bullet hits flip an enemy's gravity, with a second hit during the flip turning them inside out.
 * Each local action decides the outcome, then calls the matching static RPC directly and on other
 * clients through RPC_Others, so every screen plays the effects while motion changes apply only on
 * the client where the target is local. Per-target cooldowns and flip windows live in two
 * dictionaries keyed by playerID. Update draws the field ring and bends enemy bullets each frame.
 * A Harmony prefix on PlayerVelocity.FixedUpdate calls PushOut to push local enemies out of any
 * live field.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using Fx = StandverseCards.Core.Fx;

namespace StandverseCards.Sections.StoneOcean
{
    public class SoCMoonEffect : SoBlockTechnique<SoCMoonEffect>
    {
        /// <summary>
        /// Count of registered instances; the move patch reads it to skip all field work when no
        /// C-Moon exists.
        /// </summary>
        static internal int Live => SoRegistry<SoCMoonEffect>.All.Count;
        /// <summary>
        /// Clears the wave cooldown and both per-target maps on every registered instance, so no
        /// flip window or cooldown carries over.
        /// </summary>
        static internal void ResetAll() => SoRegistry<SoCMoonEffect>.ForEach(delegate (SoCMoonEffect e)
        {
            e.readyAt = 0f;
            e.flipReady.Clear();
            e.flippedUntil.Clear();
        });

        /// <summary>
        /// True when the target holds the "Stone Free" card; it halves the flip time and cancels
        /// Inside-Out damage.
        /// </summary>
        static internal bool Mobius(Player t) =>
            t != null && Core.CardGate.Has(t, "Stone Free");

        /// <summary>
        /// Read by this instance's Update and by PushOut running for other players, so a dead,
        /// inactive or time-frozen owner projects no field.
        /// </summary>
        internal bool FieldUp => player != null && Alive && player.gameObject.activeInHierarchy && !Core.TimeStop.IsFrozen(player);
        /// <summary>
        /// Cine.Now time at which the next wave may fire; 0 means ready at once.
        /// </summary>
        internal float readyAt;

        /// <summary>
        /// Starts a gravity flip on the hit target, or triggers Inside-Out if that target is still
        /// flipped.
        /// </summary>
        internal void OnBulletHit(Player target, Vector2 point)
        {
            if (!SoNet.CanAct(player)) return;
            float now = Cine.Now;
            // The flip window is checked before the cooldown, so a hit during the window triggers
            // Inside-Out even while the flip cooldown runs.
            if (flippedUntil.TryGetValue(target.playerID, out float until) && now < until)
            { InsideOut(target); return; }
            if (flipReady.TryGetValue(target.playerID, out float ready) && now < ready) return;

            // The per-target cooldown is at least 0.2 seconds even if the config is lower.
            flipReady[target.playerID] = now + Mathf.Max(0.2f, SoCfg.CmFlipTargetCd.Value);
            // Example: CmFlipSeconds 5 clamps to 3, and a Mobius target gets 1.5 seconds.
            float seconds = Mathf.Clamp(SoCfg.CmFlipSeconds.Value, 0.1f, 3f) * (Mobius(target) ? 0.5f : 1f);
            float accel = Mathf.Clamp(SoCfg.CmFlipAccel.Value, 0f, 200f);
            flippedUntil[target.playerID] = now + seconds;
            // Runs the RPC locally first, then sends it to the other clients with the same values.
            SoFlipRpc(player.playerID, target.playerID, seconds, accel);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SoCMoonEffect), nameof(SoFlipRpc), player.playerID, target.playerID, seconds, accel);
            SoLog.Once("flip", $"C-Moon flipped player {target.playerID}'s gravity ({seconds:0.0}s).");
        }

        // A bullet touched a target that was already flipped: Inside-Out - unblockable damage, unless Mobius.
        void InsideOut(Player target)
        {
            // Closing the window here means the next hit starts a fresh flip, as long as the flip
            // cooldown allows it.
            flippedUntil.Remove(target.playerID);
            bool mobius = Mobius(target);
            // A negative config value gives 0, and Mobius forces 0, so no damage call is made and
            // only the effects play.
            float trueDamage = mobius ? 0f : Mathf.Max(0f, SoCfg.CmInsideOut.Value) * SoNet.Scale(player);
            if (trueDamage > 0f) SoNet.TrueDamage(target, player, Vector2.up, trueDamage);
            SoInsideOutRpc(player.playerID, target.playerID, mobius);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SoCMoonEffect), nameof(SoInsideOutRpc), player.playerID, target.playerID, mobius);
            SoLog.Once(mobius ? "mobius" : "inside_out", mobius
                ? $"C-Moon's Inside-Out failed on player {target.playerID}: Stone Free's Mobius strip."
                : $"C-Moon turned player {target.playerID} inside out ({trueDamage:0} unblockable).");
        }

        /// <inheritdoc/>
        protected override void OnBlock()
        {
            // Only the owning client, while alive, decides waves; others see them through
            // SoWaveRpc.
            if (!IsLocal || !Alive) return;
            if (Core.TimeStop.IsFrozen(player))
            {
                return;
            }
            if (Cine.Now < readyAt)
            {
                return;
            }
            // The cooldown is set before any effect, with a floor of 0.5 seconds.
            readyAt = Cine.Now + Mathf.Max(0.5f, SoCfg.CmWaveCooldown.Value);
            // The wave is centred on the stand spirit's position, not the player's.
            Vector2 c = Core.StandSpirit.PositionOf(player);
            float radius = Mathf.Max(1f, SoCfg.CmWaveRadius.Value);
            float launch = Mathf.Max(0f, SoCfg.CmWaveLaunch.Value);
            // Visuals, bullet reversal and launches happen in SoWaveRpc on every client; the
            // damage below is dealt only here.
            SoWaveRpc(player.playerID, c.x, c.y, radius, launch);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SoCMoonEffect), nameof(SoWaveRpc), player.playerID, c.x, c.y, radius, launch);

            float damage = Mathf.Max(0f, SoCfg.CmWaveDamage.Value) * SoNet.Scale(player);
            int n = 0;
            if (damage > 0f)
                foreach (Player t in PlayerManager.instance.players)
                {
                    // Non-enemies and foes who are blocking take no wave damage.
                    if (!SoNet.IsEnemy(player, t) || SoNet.Blocking(t)) continue;
                    Vector2 d = (Vector2)t.transform.position - c;
                    // Reach adds the target's own radius: with radius 5 and a body radius of 1, a
                    // foe 6 units away is still hit.
                    if (d.magnitude > radius + Players.Radius(t)) continue;
                    SoNet.Damage(player, t, d, damage);
                    n++;
                }
            // n only feeds the first-time log line.
            SoLog.Once("wave", $"C-Moon released a gravity wave for the first time ({n} foe(s) crushed).");
        }

        /// <summary>
        /// flipReady holds each target's flip-cooldown end and flippedUntil each target's
        /// flip-window end, both in Cine.Now seconds.
        /// </summary>
        private readonly Dictionary<int, float> flipReady = new Dictionary<int, float>(), flippedUntil = new Dictionary<int, float>();

        void Update()
        {
            // Errors are logged once per key through SoLog.Warn, so a fault that repeats every
            // frame does not flood the log.
            try
            {
                // A hidden body neither shows the ring nor bends bullets.
                bool up = FieldUp && Core.BodyVisibility.Visible(player);
                DrawField(up);
                if (up) Bend();
            }
            catch (Exception ex) { SoLog.Warn("C-Moon field", ex); }
        }

        // Curve nearby enemy bullets by up to the configured degrees per second.
        void Bend()
        {
            // A radius of 0.1 or less, or a rate of 0, turns bending off entirely.
            float radius = Mathf.Clamp(SoCfg.CmBendRadius.Value, 0f, 12f);
            float rate = Mathf.Clamp(SoCfg.CmBendRate.Value, 0f, 1440f);
            if (radius <= 0.1f || rate <= 0f) return;
            float dt = Time.deltaTime;
            var center = (Vector2)transform.position;
            var held = Core.TimeStop.HeldMoves;

            foreach (Core.Bullets.Entry b in Core.Bullets.AllNoCopy())
            {
                if (b.Go == null || b.Move == null || !Core.Bullets.IsEnemyOf(b, player)) continue;
                // Bullets held by a time stop are left alone.
                if (held.Count > 0 && held.Contains(b.Move)) continue; // frozen bullets don't bend
                var to = (Vector2)b.Go.transform.position - center;
                float dist = to.magnitude;
                // Bullets at the exact centre are skipped, since they have no outward direction.
                if (dist >= radius || dist < 0.01f) continue;
                var v = (Vector2)b.Move.velocity;
                // Bullets slower than 1 unit per second are not bent.
                if (v.sqrMagnitude < 1f) continue;
                // bend away from the field center, stronger the closer the bullet is
                var toCenter = to / dist;
                float errDeg = Vector2.SignedAngle(v, toCenter);
                // Example: rate 360, radius 4, a bullet 1 unit out at dt 0.02 turns 360 × 0.75 ×
                // 0.02 = 5.4 degrees this frame.
                float step = rate * (1f - dist / radius) * dt;
                // The clamp stops the turn at the outward direction, so the bullet never
                // overshoots it.
                float turn = Mathf.Clamp(errDeg, -step, step);
                if (Mathf.Abs(turn) < 0.001f) continue;
                var rotated = SoNet.Rotate(v, turn);
                // Keeps the original z velocity and changes only x and y.
                b.Move.velocity = new Vector3(rotated.x, rotated.y, b.Move.velocity.z);
                SoLog.Once("bend", "C-Moon's gravity field bent an enemy bullet for the first time.");
            }
        }

        // The field's look: a faint slow ring that breathes while it is up.
        private SpriteRenderer field;
        /// <summary>
        /// The ring sprite is made lazily the first time the field is on, and is only toggled when
        /// its state changes.
        /// </summary>
        void DrawField(bool on)
        {
            if (field == null)
            {
                if (!on) return;
                field = Core.Fx.MakeSprite("SV_SoMoonField", Core.Fx.RingSprite, SoColors.A(SoColors.Moon, 0f));
            }
            if (field.gameObject.activeSelf != on) field.gameObject.SetActive(on);
            if (!on) return;
            // Unlike Bend, the minimum is 0.5, so the ring still shows when bending is off.
            float radius = Mathf.Clamp(SoCfg.CmBendRadius.Value, 0.5f, 12f);
            field.transform.position = transform.position;
            // Diameter is twice the radius with a ±2% pulse; radius 3 swings between 5.88 and
            // 6.12.
            float d = 2f * radius * (1f + 0.02f * Mathf.Sin(Cine.Now * 1.7f));
            field.transform.localScale = new Vector3(d, d, 1f);
            field.transform.rotation = Quaternion.Euler(0f, 0f, -Cine.Now * 20f);
            // Alpha breathes between 0.035 and 0.065.
            field.color = SoColors.A(SoColors.Moon, 0.05f + 0.015f * Mathf.Sin(Cine.Now * 2.3f));
        }

        void OnDisable() { if (field != null) field.gameObject.SetActive(false); }
        /// <summary>
        /// Destroys the ring and releases any SoMotion effects started by this owner; errors from
        /// the release are ignored.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (field != null) GameObject.Destroy(field.gameObject);
            try { if (player != null) SoMotion.ReleaseBy(player.playerID); } catch { }
        }


        // --- flip -----------------------------------------------------------

        [UnboundRPC]
        public static void SoFlipRpc(int ownerID, int targetID, float seconds, float accel)
        {
            Player target = Players.ById(targetID);
            // Dead or missing targets get neither flip nor effects.
            if (target == null || target.data == null || target.data.dead) return;
            if (Players.IsLocal(target.data)) SoMotion.StartFlip(target, seconds, accel, ownerID);
            Sprite arrow = Core.ProcSprites.ArrowUp;
            // The arrow stays under the target for the flip's length.
            SoAttachFx.Show(target, "SV_SoFlipArrow", arrow, new Vector2(0f, -1.1f), 0.9f, SoColors.A(SoColors.Moon, 0.95f), seconds);
            Core.Fx.Ring(target.transform.position, 0.2f, 2f, SoColors.A(SoColors.Moon, 0.85f), 0.25f);
            Core.Fx.Sparks(target.transform.position, Vector2.up, 60f, 6, 4f, 9f, SoColors.Moon, 0.3f);
            Util.Sfx.Play("so_flip", 0.7f, UnityEngine.Random.Range(0.95f, 1.1f));
        }

        // Inside-Out: ends the flip and shows the effect on every screen.
        [UnboundRPC]
        public static void SoInsideOutRpc(int ownerID, int targetID, bool mobius)
        {
            Player owner = Players.ById(ownerID);
            Player target = Players.ById(targetID);
            // There is no dead check here, so the effect still plays if the Inside-Out damage
            // killed the target.
            if (target == null || target.data == null) return;
            // Ends the flip only on the target's own client, where it was started.
            if (Players.IsLocal(target.data)) SoMotion.EndFlip(target);
            SoAttachFx.Hide(target, "SV_SoFlipArrow");
            if (owner != null) Core.StandSpirit.Play(owner, "invert", 0.5f, (Vector2)target.transform.position - (Vector2)owner.transform.position, target);
            Vector2 where = target.transform.position;
            if (mobius)
            {
                Core.Fx.Ring(where, 0.3f, 2.4f, SoColors.A(SoColors.String, 0.85f), 0.3f);
                Core.Fx.Sparks(where, Vector2.up, 360f, 10, 3f, 7f, SoColors.StringHot, 0.3f);
                Util.Sfx.Play("so_web", 0.8f, 1.2f);
            }
            else
            {
                Core.Fx.Ring(where, 2.6f, 0.2f, SoColors.A(SoColors.Moon, 0.9f), 0.22f);
                Core.Fx.Flash(where, 2.2f, SoColors.A(SoColors.Moon, 0.6f), 0.15f);
                Core.Fx.Sparks(where, Vector2.down, 360f, 14, 4f, 10f, SoColors.Moon, 0.35f, 0.12f);
                Core.Fx.Shake(Vector2.down * 0.5f);
                Util.Sfx.Play("so_invert", 0.95f, UnityEngine.Random.Range(0.95f, 1.05f));
            }
        }


        // --- wave -----------------------------------------------------------

        [UnboundRPC]
        public static void SoWaveRpc(int ownerID, float x, float y, float radius, float launch)
        {
            Player owner = Players.ById(ownerID);
            Vector2 c = new Vector2(x, y);
            // If the stand has no "wave" animation to play, the spirit flashes instead.
            if (!Core.StandSpirit.Play(owner, "wave", 0.6f))
            {
                Core.StandSpirit m = Core.StandSpirit.Of(owner);
                if (m != null) m.Flash(1.4f);
            }
            Util.Sfx.Play("so_gravity", 0.95f);
            Core.Fx.Shake(Vector2.up * 0.6f);
            // Three staggered rings, each slightly smaller, fainter and longer-lived than the
            // last.
            for (int i = 0; i < 3; i++)
                Core.Fx.Ring(c, 0.4f + i * 0.3f, radius * 2f * (1f - i * 0.12f),
                    SoColors.A(SoColors.Moon, 0.5f - i * 0.12f), 0.3f + i * 0.12f);
            Core.Fx.Flash(c, 3f, SoColors.A(SoColors.Moon, 0.35f), 0.2f);
            // Twelve arrows drift outward at 30-degree steps.
            for (int i = 0; i < 12; i++)
            {
                var dir = new Vector2(Mathf.Cos(i * 30f * Mathf.Deg2Rad), Mathf.Sin(i * 30f * Mathf.Deg2Rad));
                Core.Fx.Drift(Core.ProcSprites.ArrowUp, c + dir * 1.2f, dir * (radius * 2.2f),
                    0.6f, SoColors.A(SoColors.Moon, 0.6f), 0.45f, 0f, 15);
            }

            // Effects play even with an unknown owner, but bullet reversal and launches need one.
            if (owner == null) return;
            int turned = 0;
            foreach (Core.Bullets.Entry e in Core.Bullets.AllNoCopy())
            {
                if (e.Go == null || e.Move == null || !Core.Bullets.IsEnemyOf(e, owner)) continue;
                var to = (Vector2)e.Go.transform.position - c;
                // Bullets count only inside the bare radius, with no size added.
                if (to.sqrMagnitude > radius * radius) continue;
                // A bullet exactly at the centre is sent straight up.
                Vector2 back = to.sqrMagnitude > 0.0001f ? to.normalized : Vector2.up;
                Vector2 v = e.Move.velocity;
                float speed = v.magnitude;
                // Turn it around and keep speed. It comes back as the owner's bullet,
                // so it spares the owner.
                e.Move.velocity = (Vector3)(back * speed) + Vector3.forward * e.Move.velocity.z;
                SoOwn.Take(e, owner);
                turned++;
            }
            if (turned > 0)
                SoLog.Once("wave_bullets", $"C-Moon wave turned {turned} enemy bullet(s) back (now its own).");

            // Each client runs this same reversal and then launches only its own local foes.
            LaunchLocal(owner, c, radius, launch);
        }

        // Launch the foes that are local on this client.
        static void LaunchLocal(Player o, Vector2 c, float radius, float launch)
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return;
            foreach (Player t in pm.players)
            {
                // Blocking is not checked here, unlike the damage in OnBlock.
                if (!SoNet.IsEnemy(o, t) || !Players.IsLocal(t.data)) continue;
                Vector2 d = (Vector2)t.transform.position - c;
                if (d.magnitude > radius + Players.Radius(t)) continue;
                Vector2 dir = d.sqrMagnitude > 0.01f ? d.normalized : Vector2.up;
                // Example: launch 10 with a foe directly right gives a launch of (10, 14); the
                // extra 4 is always added upward.
                SoNet.SoLaunchRpc(t.playerID, dir.x * launch, dir.y * launch + 4f, 0.5f);
            }
        }


        // --- gravity field --------------------------------------------------

        // Called from the move patch. Pushes the owner's enemies who are inside an
        // owner's field outward, up to the cap.
        internal static void PushOut(CharacterData data, ref Vector2 v)
        {
            Player t = data.player;
            // Runs only on the client that owns the moving player and skips dead, idle or
            // time-frozen players.
            if (t == null || data.dead || !data.isPlaying || !Players.IsLocal(data) || Core.TimeStop.IsFrozen(t)) return;
            float radius = Mathf.Clamp(SoCfg.CmPushRadius.Value, 0f, 10f);
            float speed = Mathf.Clamp(SoCfg.CmPushSpeed.Value, 0f, 30f);
            if (radius <= 0.1f || speed <= 0f) return;
            // scale by the game's own time scale
            float dt = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            // Every live enemy field is applied in turn, so overlapping fields add up.
            foreach (SoCMoonEffect f in SoRegistry<SoCMoonEffect>.All)
            {
                if (f == null || !f.FieldUp || !SoNet.IsEnemy(f.Owner, t)) continue;
                var to = (Vector2)t.transform.position - (Vector2)f.transform.position;
                float dist = to.magnitude;
                if (dist >= radius + Players.Radius(t)) continue;
                Vector2 dir = dist > 0.01f ? to / dist : Vector2.up;
                // The push only tops up the outward speed component and never slows the player.
                float along = Vector2.Dot(v, dir);
                // Example: speed 10, outward component 2, dt 0.02 gives min(8, 1.6) = 1.6 added
                // per physics step until it reaches 10.
                if (along < speed) v += dir * Mathf.Min(speed - along, 80f * dt);
                SoLog.Once("push", "C-Moon's gravity field pushed a foe out for the first time.");
            }
        }
    }


    [HarmonyPatch(typeof(PlayerVelocity), nameof(PlayerVelocity.FixedUpdate))]
    internal static class SoMoonFieldPatch
    {
        /// <summary>
        /// Low priority makes this prefix run after normal-priority prefixes on the same method.
        /// </summary>
        [HarmonyPriority(Priority.Low)]
        static void Prefix(CharacterData ___data, ref Vector2 ___velocity)
        {
            // Returns at once when no C-Moon is registered, keeping the per-player physics step
            // cheap.
            if (SoCMoonEffect.Live == 0 || ___data == null) return;
            try { SoCMoonEffect.PushOut(___data, ref ___velocity); } catch (Exception ex) { SoLog.Warn("C-Moon push", ex); }
        }
    }
}
