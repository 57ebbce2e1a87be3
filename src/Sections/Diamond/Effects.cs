/*
 * Runs several stand abilities triggered by blocking, bullet hits, double-taps and new
 * projectiles: Crazy Diamond's block strike, turning nearby enemy bullets into shards, homing
 * after a bounce, the Dorarara rush, Shining Diamond's block barrage with a heavy fuse, and the
 * Echoes sound stamps. Each trigger first checks that this client owns the player, then its
 * cooldown as a Cine.Now timestamp, before acting. It then calls its static RPC method directly
 * and sends the same call to the other clients with RPC_Others, so the visuals run everywhere.
 * RearmAll-style statics zero those timestamps on every instance. A Harmony postfix on
 * Gun.ApplyProjectileStats adds the homing components to each newly fired projectile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.Diamond
{
    /// <summary>
    /// Crazy Diamond: blocking restores nearby enemy bullets into shards and
    /// strikes the nearest foe in reach.
    /// </summary>
    public class DiCrazyDiamondEffect : BlockTechnique
    {
        /// <summary>
        /// Cine.Now time at which the next block strike is allowed; 0 means it can fire at once.
        /// </summary>
        private float readyAt;

        /// <summary>
        /// Zeroes the cooldown of every DiCrazyDiamondEffect in the scene, so each one can strike
        /// on its next block.
        /// </summary>
        internal static void RearmAll()
        {
            foreach (DiCrazyDiamondEffect effect in FindObjectsOfType<DiCrazyDiamondEffect>())
                effect.readyAt = 0f;
        }

        protected override void OnBlock()
        {
            // Gameplay runs only on the owning client; other clients receive just the visuals
            // through DiCdStrike.
            if (!IsLocal || !Alive || Cine.Now < readyAt) return;
            // Gives way when the player has the evolved form or Shining Diamond, so the Shining
            // Diamond block barrage is not stacked on this strike.
            if (StandRules.Evolved(player, "Crazy Diamond")
                || DiAim.Has(player, "Shining Diamond")) return;
            // A frozen player does nothing, and because readyAt is set only below, the cooldown is
            // not spent.
            if (TimeStop.IsFrozen(player)) return;
            // The cooldown has a floor of 0.5 s, so a config value of 0.2 still waits 0.5 s.
            readyAt = Cine.Now + Mathf.Max(0.5f, DiCfg.CdCooldown.Value);
            // The returned shard count goes to the RPC, where remote clients use it to pick the
            // visual when there is no target.
            int restored = DiRestore.Restore(player, DiCfg.CdMaxShards.Value);
            Vector2 at = transform.position;
            // Reach is the config range, floored at 1, plus a 0.5 margin; a range of 3 searches
            // 3.5 units around the body.
            Player target = DiAim.Nearest(player, at,
                Mathf.Max(1f, DiCfg.CdRange.Value) + 0.5f, true);
            // The RPC carries -1 in place of a target ID when no foe is in reach.
            int targetID = target != null ? target.playerID : -1;
            // RPC_Others leaves out the sender, so the local client runs the RPC body itself.
            DiCdStrike(player.playerID, targetID, restored);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiCrazyDiamondEffect),
                    nameof(DiCdStrike), player.playerID, targetID, restored);
            // A target that is blocking still gets the strike visual but takes no damage or
            // knockback.
            if (target != null && !DiAim.Blocking(target))
            {
                Vector2 dir = ((Vector2)target.transform.position - at).normalized;
                // Damage is floored at 0 and multiplied by the caster's DiAim.Scale.
                DiNet.Damage(player, target, dir,
                    Mathf.Max(0f, DiCfg.CdDamage.Value) * DiAim.Scale(player));
                // Adding 0.35 upward before normalising tips the knock upward. A purely sideways
                // dir (1,0) becomes about (0.944, 0.330), then is multiplied by CdKnock for 0.5 s.
                DiNet.Launch(target, (dir + Vector2.up * 0.35f).normalized
                    * Mathf.Max(0f, DiCfg.CdKnock.Value), 0.5f);
            }
            DiLog.Once("cd_block", "Crazy Diamond: first block strike (target " +
                $"{(target != null ? target.playerID.ToString() : "none")}, {restored} shards restored).");
        }

        /// <summary>
        /// Runs on every client and only shows visuals. The stand strikes at the target if there is
        /// one, otherwise plays the restore pose if shards were made, otherwise flashes.
        /// </summary>
        [UnboundRPC]
        public static void DiCdStrike(int playerID, int targetID, int shards)
        {
            Player player = Players.ById(playerID);
            // No effects at all for a caster who is missing or dead.
            if (player == null || player.data == null || player.data.dead) return;
            Player target = Players.ById(targetID);
            StandSpirit spirit = StandSpirit.Of(player);
            if (spirit != null)
            {
                if (target != null) spirit.StrikeAt(target, 0.32f);
                else if (shards > 0)
                    StandSpirit.Play(player, "restore", 0.55f,
                        (Vector2)player.data.aimDirection, null);
                else spirit.Flash(0.8f);
            }
            // A hidden body skips the world effects, though the spirit animation above has already
            // run.
            if (!BodyVisibility.Visible(player)) return;
            Vector2 at = player.transform.position;
            // Takes the raw config radius here, while Restore floors the same value at 0.5.
            if (shards > 0)
                DiRestore.RestoreFx(at, DiCfg.CdRestoreRadius.Value);
            if (target != null)
            {
                Vector2 hit = target.transform.position;
                StandFx.Impact(hit, (hit - at).normalized, 1f,
                    DiColors.A(DiColors.Pink, 0.9f), true);
                // Pitch is randomised between 0.95 and 1.05 so repeated strikes vary a little.
                Sfx.Play("di_dora", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
            }
        }
    }

    /// <summary>Shared by Crazy Diamond (block strike) and Shining Diamond
    /// (block barrage): restores nearby enemy bullets and missiles into
    /// shards fired at the nearest foe.</summary>
    internal static class DiRestore
    {
        /// <summary>
        /// Counts enemy bullets within the radius and erases them, then adds any enemy missiles
        /// ended nearby. It spawns one shard missile per absorbed item up to maxShards, and returns
        /// the number of shards spawned rather than the number absorbed.
        /// </summary>
        internal static int Restore(Player owner, int maxShards)
        {
            Vector2 at = owner.transform.position;
            // The radius is floored at 0.5, so a zero or negative config still catches bullets
            // touching the player.
            float radius = Mathf.Max(0.5f, DiCfg.CdRestoreRadius.Value);
            int count = 0;
            foreach (var e in Bullets.All())
            {
                // Skips bullets whose GameObject is gone and bullets that are not the owner's
                // enemies.
                if (e.Go == null || !Bullets.IsEnemyOf(e, owner)) continue;
                if (Vector2.Distance(e.Go.transform.position, at) > radius) continue;
                count++;
            }
            // Erasing is called only when at least one bullet was counted; missiles are ended
            // separately below.
            if (count > 0) DiNet.EraseBullets(owner, at, at, radius,
                DiColors.Pink);
            // Missiles that EndEnemiesNear reports add to the same shard count as bullets.
            count += DiMissile.EndEnemiesNear(owner, at, radius);
            // With nothing absorbed, no shards spawn, nothing is logged and 0 is returned.
            if (count == 0) return 0;

            // Never restore more shards than the cap allows (the rest of the
            // count is ignored).
            int deposited = Mathf.Min(count, Mathf.Max(0, maxShards));
            // Every shard starts from the spirit's position as passed through DiAim.SafeOrigin.
            Vector2 origin = DiAim.SafeOrigin(owner,
                StandSpirit.PositionOf(owner));
            for (int i = 0; i < deposited; i++)
            {
                // The nearest foe within 40 units is searched again for each shard, always from
                // the same origin.
                Player toward = DiAim.Nearest(owner, origin, 40f, false);
                // With no foe in range the fan is centred straight up.
                Vector2 dir = toward != null
                    ? ((Vector2)toward.transform.position - origin).normalized
                    : Vector2.up;
                // Spreads shards 22° apart, centred on dir. With 3 shards the offsets are -22°, 0°
                // and +22°; with 2 they are -11° and +11°; a single shard flies straight along
                // dir.
                float fanOffset = (i - (deposited - 1) * 0.5f) * 22f
                    * Mathf.Deg2Rad;
                // Standard 2D rotation of dir by fanOffset; a positive angle turns
                // counter-clockwise and the length stays 1.
                Vector2 aim = new Vector2(
                    dir.x * Mathf.Cos(fanOffset) - dir.y * Mathf.Sin(fanOffset),
                    dir.x * Mathf.Sin(fanOffset) + dir.y * Mathf.Cos(fanOffset));
                DiMissile.Spawn(owner, DiMissileKind.Shard, toward, origin, aim);
            }
            DiLog.Once("restore", $"Crazy Diamond restored {count} enemy bullet(s) into " +
                $"{deposited} shard(s) for the first time.");
            return deposited;
        }

        /// <summary>
        /// Plays the restore visuals and sound only; it changes no game state.
        /// </summary>
        internal static void RestoreFx(Vector2 at, float radius)
        {
            Fx.Ring(at, radius * 2f, 0.4f, DiColors.A(DiColors.Pink, 0.85f), 0.3f);
            Fx.Ring(at, radius * 1.4f, 0.2f, DiColors.A(DiColors.Diamond, 0.8f), 0.25f);
            // Ten points spaced 36° apart on the circle, alternating pink and diamond colours.
            // Each one's vector points at the centre and is three times the offset, so a 2-unit
            // radius gives a length of 6.
            for (int i = 0; i < 10; i++)
            {
                float angle = i * 360f / 10f * Mathf.Deg2Rad;
                Vector2 from = at + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
                Fx.Spark(from, (at - from) * 3f, 0.13f,
                    DiColors.A(i % 2 == 0 ? DiColors.Pink : DiColors.Diamond, 0.95f),
                    0.3f, 18);
            }
            Sfx.Play("di_restore", 0.8f, 1f, 0f);
        }
    }

    /// <summary>
    /// Crazy Diamond's bounced bullets begin homing once they have bounced
    /// (RayHitReflect.timeOfBounce goes past the bullet's birth), turning
    /// toward the nearest enemy at a degrees-per-second the config sets.
    /// </summary>
    public class DiRestoreBullet : MonoBehaviour
    {
        /// <summary>
        /// Cached in Init; Update does nothing while it is null.
        /// </summary>
        private MoveTransform move;
        /// <summary>
        /// Looked up lazily in Update until found.
        /// </summary>
        private RayHitReflect reflect;
        private Player owner;
        private Player target;
        /// <summary>
        /// Cine.Now at Init; a bounce counts only if timeOfBounce is later than this.
        /// </summary>
        private float born;
        /// <summary>
        /// Seconds left before the target is picked again.
        /// </summary>
        private float retarget;
        /// <summary>
        /// Latches true on the first detected bounce and is never cleared.
        /// </summary>
        private bool homing;
        private bool announced;

        /// <summary>
        /// Must be called right after AddComponent; without it owner and move stay null and Update
        /// exits on every frame.
        /// </summary>
        internal void Init(Player shooter)
        {
            owner = shooter;
            move = GetComponent<MoveTransform>();
            born = Cine.Now;
        }

        private void Update()
        {
            if (move == null || owner == null) return;
            if (!homing)
            {
                // The lookup is retried on each frame until it succeeds, so a RayHitReflect that
                // appears later is still found.
                if (reflect == null) reflect = GetComponent<RayHitReflect>();
                // timeOfBounce at or before born means no bounce has happened since this bullet
                // was set up.
                if (reflect == null || reflect.timeOfBounce <= born) return;
                homing = true;
                Fx.Flash(transform.position, 0.9f,
                    DiColors.A(DiColors.Pink, 0.8f), 0.12f);
                if (!announced)
                {
                    announced = true;
                    DiLog.Once("cd_bounce", "Crazy Diamond: a bounced bullet started " +
                        "homing for the first time.");
                }
            }

            // No steering when the game's delta time is zero, such as during a pause.
            float dt = TimeHandler.deltaTime;
            if (dt <= 0f) return;
            Vector2 velocity = move.velocity;
            // Bullets slower than 1 unit/s are left alone, which also avoids taking an angle from
            // a near-zero vector.
            if (velocity.magnitude < 1f) return;

            // The target is picked again every 0.1 s, or at once when DiAim.IsEnemy rejects the
            // current one.
            retarget -= dt;
            if (retarget <= 0f || !DiAim.IsEnemy(owner, target))
            {
                retarget = 0.1f;
                target = DiAim.Nearest(owner, transform.position,
                    Mathf.Max(1f, DiCfg.CdHomingRange.Value), false);
            }
            if (target == null) return;
            Vector2 to = (Vector2)target.transform.position - (Vector2)transform.position;
            // Stops steering within 0.1 units of the target, where the direction is unstable.
            if (to.sqrMagnitude < 0.01f) return;

            // Signed angle in degrees from -180 to 180, positive meaning counter-clockwise.
            float rot = Vector2.SignedAngle(velocity, to);
            // Limits the turn per frame. At 360°/s and dt 0.02 the cap is 7.2°, so a 30° error
            // turns only 7.2° this frame.
            float cap = Mathf.Max(0f, DiCfg.CdHomingTurn.Value) * dt;
            float step = Mathf.Clamp(rot, -cap, cap) * Mathf.Deg2Rad;
            float c = Mathf.Cos(step);
            float s = Mathf.Sin(step);
            // Rotates the velocity by step, keeping its speed and its z component.
            move.velocity = new Vector3(
                velocity.x * c - velocity.y * s,
                velocity.x * s + velocity.y * c,
                move.velocity.z);
        }
    }

    /// <summary>Attach homing to bullets fired by Crazy Diamond or Echoes users.</summary>
    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class DiBulletSetupPatch
    {
        /// <summary>
        /// Postfix that runs after the gun sets up a projectile; obj is that projectile. Each
        /// homing component is added only if it is not already there. Errors are caught and logged
        /// so they do not escape into the gun's own code.
        /// </summary>
        private static void Postfix(Gun __instance, GameObject obj)
        {
            if (obj == null || __instance == null || __instance.player == null) return;
            try
            {
                Player shooter = __instance.player;
                // Crazy Diamond holders get homing after a bounce.
                if (shooter.GetComponent<DiCrazyDiamondEffect>() != null
                    && obj.GetComponent<DiRestoreBullet>() == null)
                    obj.AddComponent<DiRestoreBullet>().Init(shooter);
                // Echoes holders get DiEchoHoming; a player with both kinds of effect gets both
                // components.
                if (shooter.GetComponent<DiEchoStamp>() != null
                    || shooter.GetComponent<DiEchoes3Effect>() != null)
                {
                    if (obj.GetComponent<DiEchoHoming>() == null)
                        obj.AddComponent<DiEchoHoming>().Init(shooter);
                }
            }
            catch (Exception e)
            {
                DiLog.Warn("bulletsetup", "Bullet setup: " + e.Message);
            }
        }
    }

    /// <summary>
    /// Dorarara — double-tap rush barrage.
    /// </summary>
    public class DiDoraEffect : Technique
    {
        /// <summary>
        /// Cine.Now time at which the next rush may start.
        /// </summary>
        private float readyAt;
        private DiDoubleTap tap;

        internal static void RearmAll()
        {
            foreach (DiDoraEffect effect in FindObjectsOfType<DiDoraEffect>())
                effect.readyAt = 0f;
        }

        private void Update()
        {
            if (!IsLocal || data == null) return;
            // The double-tap check comes before the stun and cooldown gates, so it runs on every
            // local frame.
            if (!tap.Pressed(data, DiCfg.DoWindow.Value)) return;
            if (!Alive || data.isStunned || data.input.stunnedInput
                || Cine.Now < readyAt) return;
            // Gives way to Shining Diamond and the evolved form, as the block strike does.
            if (DiAim.Has(player, "Shining Diamond")
                || StandRules.Evolved(player, "Crazy Diamond")) return;
            if (!DiAim.CanAct(player)) return;

            // Config values are clamped, so DoHits of 60 becomes 40 and DoSeconds of 5 becomes 3.
            // Knock between hits is fixed at 1.2.
            var spec = new RushSpec
            {
                Hits = Mathf.Clamp(DiCfg.DoHits.Value, 1, 40),
                Seconds = Mathf.Clamp(DiCfg.DoSeconds.Value, 0.3f, 3f),
                Damage = Mathf.Max(0f, DiCfg.DoDamage.Value),
                Length = Mathf.Max(1f, DiCfg.DoLength.Value),
                Width = Mathf.Max(0.5f, DiCfg.DoWidth.Value),
                Knock = 1.2f,
                FinalKnock = Mathf.Max(0f, DiCfg.DoFinalKnock.Value),
                HitSound = "di_dora",
            };
            // If StandRush refuses to start, the cooldown is not spent and no shout is sent.
            if (!StandRush.Start(player, AimOwner(), spec)) return;
            // The cooldown has a floor of 1 s.
            readyAt = Cine.Now + Mathf.Max(1f, DiCfg.DoCooldown.Value);
            DiDoraShout(player.playerID);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiDoraEffect),
                    nameof(DiDoraShout), player.playerID);
            DiLog.Once("dora", "Dorarara: first double-tap barrage.");
        }

        /// <summary>
        /// Visual and sound shout for a rush, run on every client.
        /// </summary>
        [UnboundRPC]
        public static void DiDoraShout(int playerID)
        {
            Player player = Players.ById(playerID);
            if (player == null || player.data == null || player.data.dead) return;
            StandSpirit spirit = StandSpirit.Of(player);
            if (spirit != null) spirit.Flash(1.2f);
            if (!BodyVisibility.Visible(player)) return;
            Vector2 at = StandSpirit.PositionOf(player);
            Fx.Ring(at, 0.3f, 3.2f, DiColors.A(DiColors.Pink, 0.85f), 0.3f);
            Fx.Sparks(at, Vector2.up, 360f, 12, 5f, 11f,
                DiColors.A(DiColors.Diamond, 0.9f), 0.3f, 0.12f);
            Sfx.Play("di_dorarara", 0.85f, 1f, 0f);
        }
    }

    /// <summary>
    /// Shining Diamond: blocking restores nearby enemy bullets into shards
    /// and starts a barrage whose last hit makes the target heavy.
    /// </summary>
    public class DiShiningEffect : BlockTechnique
    {
        /// <summary>
        /// Cine.Now time at which the next block barrage may start.
        /// </summary>
        private float readyAt;

        internal static void RearmAll()
        {
            foreach (DiShiningEffect effect in FindObjectsOfType<DiShiningEffect>())
                effect.readyAt = 0f;
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Cine.Now < readyAt) return;
            // The evolved Crazy Diamond form overrides this barrage, and a frozen player does
            // nothing.
            if (StandRules.Evolved(player, "Crazy Diamond")
                || TimeStop.IsFrozen(player)) return;
            // Stored in a local so the OnHit closure below can recognise the final hit.
            int hits = Mathf.Clamp(DiCfg.SdHits.Value, 1, 50);
            var spec = new RushSpec
            {
                Hits = hits,
                Seconds = Mathf.Clamp(DiCfg.SdSeconds.Value, 0.3f, 3f),
                Damage = Mathf.Max(0f, DiCfg.SdDamage.Value),
                Length = Mathf.Max(1f, DiCfg.DoLength.Value) + 0.4f,
                Width = Mathf.Max(0.5f, DiCfg.DoWidth.Value) + 0.3f,
                Knock = 1.2f,
                FinalKnock = Mathf.Max(0f, DiCfg.SdFinalKnock.Value),
                HitSound = "di_dora",
                OnHit = (owner, target, i) =>
                {
                    // Acts only when i reaches hits - 1. With hits of 12 the fuse is applied on i
                    // = 11, and only if that hit found a target.
                    if (i < hits - 1 || target == null) return;
                    // The fuse is clamped to 0–3 s, and a value of 0 turns it off.
                    float time = Mathf.Clamp(DiCfg.SdFuse.Value, 0f, 3f);
                    if (time <= 0f) return;
                    DiSdFuse(owner.playerID, target.playerID, time);
                    if (Players.Networked)
                        NetworkingManager.RPC_Others(typeof(DiShiningEffect),
                            nameof(DiSdFuse), owner.playerID, target.playerID,
                            time);
                    DiLog.Once("sd_fuse", "Shining Diamond fused player " +
                        $"{target.playerID} for {time:0.0}s.");
                },
            };
            // Shards are restored before the rush starts, whether or not the rush manages to
            // start.
            int restored = DiRestore.Restore(player, DiCfg.SdMaxShards.Value);
            bool ok = StandRush.Start(player, AimOwner(), spec);
            // The cooldown is spent if either the rush started or any shard was restored; only
            // when both fail does the block do nothing.
            if (!ok && restored == 0) return;
            readyAt = Cine.Now + Mathf.Max(1f, DiCfg.SdCooldown.Value);
            DiSdShine(player.playerID, restored);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiShiningEffect),
                    nameof(DiSdShine), player.playerID, restored);
            DiLog.Once("sd_block", "Shining Diamond: first block barrage " +
                $"({restored} shards restored).");
        }

        /// <summary>
        /// Visuals and sound for the barrage start, run on every client.
        /// </summary>
        [UnboundRPC]
        public static void DiSdShine(int playerID, int shards)
        {
            Player player = Players.ById(playerID);
            if (player == null || player.data == null || player.data.dead) return;
            StandSpirit spirit = StandSpirit.Of(player);
            if (spirit != null) spirit.Flash(1.5f);
            if (!BodyVisibility.Visible(player)) return;
            Vector2 at = StandSpirit.PositionOf(player);
            // The restore ring is centred on the body, while the glint and flash use the spirit's
            // position.
            if (shards > 0)
                DiRestore.RestoreFx(player.transform.position,
                    DiCfg.CdRestoreRadius.Value);
            var glint = Fx.Sprite("di_glint", 0.5f, 0.5f);
            if (glint != null)
                Fx.Spinner(glint, at, 2.6f,
                    DiColors.A(DiColors.Diamond, 0.95f), 0.45f, 220f, 18);
            Fx.Flash(at, 3.2f, DiColors.A(DiColors.Pink, 0.8f), 0.2f);
            Sfx.Play("di_dorarara", 0.9f, 1.05f, 0f);
        }

        /// <summary>
        /// Runs on every client. The heavy status is applied before the visibility check, so it
        /// takes hold even when the target's body is hidden.
        /// </summary>
        [UnboundRPC]
        public static void DiSdFuse(int ownerID, int targetID, float seconds)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead) return;
            DiHeavy.Apply(target, ownerID, seconds, 1f);
            if (!BodyVisibility.Visible(target)) return;
            Vector2 at = target.transform.position;
            Fx.Ring(at, 0.3f, 3f, new Color(0.75f, 0.72f, 0.7f, 0.9f), 0.3f);
            Fx.Sparks(at, Vector2.up, 200f, 14, 4f, 10f,
                new Color(0.7f, 0.66f, 0.62f, 0.95f), 0.4f, 0.16f);
            Sfx.Play("di_freeze", 0.7f, 1.2f, 0f);
        }
    }

    /// <summary>Sound stamp kinds with their glyph sprites and colours.</summary>
    internal static class DiSound
    {
        /// <summary>
        /// Sound kinds are plain int IDs and are sent as ints over the RPCs.
        /// </summary>
        internal const int Boom = 0;
        internal const int Boing = 1;
        internal const int Sizzle = 2;
        internal const int Freeze = 3;

        /// <summary>
        /// Freeze uses the weight sprite; any unlisted kind falls back to the Boom glyph.
        /// </summary>
        internal static string Sprite(int kind)
        {
            switch (kind)
            {
                case Freeze: return "di_weight";
                case Sizzle: return "di_glyph_sizzle";
                case Boing: return "di_glyph_boing";
            }
            return "di_glyph_boom";
        }

        /// <summary>
        /// Any unlisted kind falls back to green, the Boom colour.
        /// </summary>
        internal static Color Color(int kind)
        {
            switch (kind)
            {
                case Freeze: return DiColors.Moss;
                case Sizzle: return new UnityEngine.Color(1f, 0.55f, 0.2f, 1f);
                case Boing: return DiColors.Teal;
            }
            return DiColors.Green;
        }
    }

    /// <summary>
    /// Echoes base: a bullet hit stamps a sound on the target (at most once
    /// per PerFoe seconds for each foe) and plays out its beats.
    /// </summary>
    public abstract class DiEchoStamp : DiBlockHit
    {
        /// <summary>
        /// Maps a target's playerID to the Cine.Now time before which that target cannot be stamped
        /// again.
        /// </summary>
        private readonly Dictionary<int, float> nextFor = new Dictionary<int, float>();

        /// <summary>
        /// The base stamp does nothing on block; Act 2 overrides this to place a pad.
        /// </summary>
        protected override void OnBlock() { }
        /// <summary>
        /// Clears every per-foe gate and stops every beat coroutine running on this component.
        /// </summary>
        internal void ResetStamps() { nextFor.Clear(); StopAllCoroutines(); }
        internal static void ResetAll()
        {
            foreach (DiEchoStamp e in FindObjectsOfType<DiEchoStamp>())
                if (e != null) e.ResetStamps();
        }

        protected abstract string Title { get; }
        protected abstract float PerFoe { get; }
        protected abstract int NextKind();           // returns DiSound constant
        protected abstract float Duration(int kind); // seconds
        protected abstract IEnumerator Play(Player target, int kind);

        /// <summary>
        /// Ignores a hit while the target's gate is still open. Otherwise it sets a new gate, picks
        /// a kind, sends the stamp to all clients, and starts the beats locally.
        /// </summary>
        internal override void OnBulletHit(Player target, Vector2 point,
            ProjectileHit bullet)
        {
            float gate;
            if (nextFor.TryGetValue(target.playerID, out gate)
                && Cine.Now < gate) return;
            // The gate has a floor of 0.3 s, so a PerFoe of 0 still allows at most one stamp every
            // 0.3 s on each foe.
            nextFor[target.playerID] = Cine.Now + Mathf.Max(0.3f, PerFoe);
            // NextKind is called once per accepted stamp, which is what drives Act 2's
            // alternation.
            int kind = NextKind();
            float dur = Duration(kind);
            // The duration sent here is worked out separately from the waits that Play reads from
            // config.
            DiEchoes.DiEchoStampRpc(player.playerID, target.playerID, kind, dur);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiEchoes),
                    nameof(DiEchoes.DiEchoStampRpc), player.playerID,
                    target.playerID, kind, dur);
            // The coroutine runs on this component, so stamps on several foes can play at once.
            StartCoroutine(Play(target, kind));
            DiLog.Once("echo_" + kind, $"{Title}: first sound stuck " +
                $"on player {target.playerID} (kind {kind}).");
        }

        /// <summary>One audible beat: damage, optional shove, FX.</summary>
        protected bool Beat(Player target, int kind, float damage,
            Vector2 push, bool launch)
        {
            // A false result tells the caller to stop. When the caster is frozen the beat is
            // skipped but true is returned, so the sequence keeps going.
            if (!Alive || !DiAim.IsEnemy(player, target)) return false;
            if (TimeStop.IsFrozen(player)) return true;
            Vector2 away = (Vector2)target.transform.position
                - (Vector2)transform.position;
            // The damage direction is the raw caster-to-target offset, not normalised.
            DiNet.Damage(player, target, away, damage * DiAim.Scale(player));
            // A push weaker than 0.1 in magnitude is dropped, and a blocking target is never
            // pushed.
            if (push.sqrMagnitude > 0.01f && !DiAim.Blocking(target))
            {
                // A launch lasts 0.6 s; otherwise the target gets a nudge.
                if (launch) DiNet.Launch(target, push, 0.6f);
                else DiNet.Nudge(target, push);
            }
            DiEchoes.DiEchoBeat(target.playerID, kind);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiEchoes),
                    nameof(DiEchoes.DiEchoBeat), target.playerID, kind);
            return true;
        }

        /// <summary>Push direction: straight off the caster, tipped up.</summary>
        protected Vector2 AwayFrom(Player target, float speed)
        {
            // A target directly to the right gives (1,0) plus (0,0.4), which normalises to about
            // (0.928, 0.371) times speed. An overlapping target is pushed straight up.
            Vector2 away = (Vector2)target.transform.position
                - (Vector2)transform.position;
            away = away.sqrMagnitude > 0.01f ? away.normalized : Vector2.up;
            return (away + Vector2.up * 0.4f).normalized * speed;
        }
    }

    /// <summary>Echoes Act 1 — Boom! Boom! Boom!</summary>
    public class DiEchoes1Effect : DiEchoStamp
    {
        protected override string Title { get { return "Echoes Act 1"; } }
        protected override float PerFoe { get { return DiCfg.E1PerFoe.Value; } }
        protected override int NextKind() { return DiSound.Boom; }
        protected override float Duration(int kind)
        {
            // Total play time. For example 3 booms at a 0.4 s interval give 3 × 0.4 + 0.25 = 1.45
            // s.
            return Mathf.Clamp(DiCfg.E1Booms.Value, 1, 8)
                * Mathf.Max(0.1f, DiCfg.E1Interval.Value) + 0.25f;
        }
        protected override IEnumerator Play(Player target, int kind)
        {
            // Every boom, including the first, waits one interval. The loop ends early when Beat
            // returns false.
            int n = Mathf.Clamp(DiCfg.E1Booms.Value, 1, 8);
            float wait = Mathf.Max(0.1f, DiCfg.E1Interval.Value);
            for (int i = 0; i < n; i++)
            {
                yield return new WaitForSeconds(wait);
                if (!Beat(target, DiSound.Boom, Mathf.Max(0f,
                        DiCfg.E1Damage.Value), AwayFrom(target,
                        Mathf.Max(0f, DiCfg.E1Knock.Value)), false)) yield break;
            }
        }
    }

    /// <summary>Echoes Act 2 — stamps alternate between a launching Boing
    /// and a Sizzle burn; blocking stamps a pad under the user.</summary>
    public class DiEchoes2Effect : DiEchoStamp
    {
        /// <summary>
        /// Starts true so the first NextKind flips it to false. The first stamp is therefore a
        /// Boing, then Sizzle and Boing alternate for this component across all foes.
        /// </summary>
        private bool sizzle = true;
        /// <summary>
        /// Cine.Now time at which the next pad may be stamped.
        /// </summary>
        private float padReady;

        internal static void RearmPads()
        {
            foreach (DiEchoes2Effect e in FindObjectsOfType<DiEchoes2Effect>())
                e.padReady = 0f;
        }

        protected override void OnBlock()
        {
            // The pad uses its own cooldown, floored at 0.5 s.
            if (!IsLocal || !Alive || Cine.Now < padReady) return;
            if (TimeStop.IsFrozen(player)) return;
            padReady = Cine.Now
                + Mathf.Max(0.5f, DiCfg.E2PadCooldown.Value);
            Vector2 centre = transform.position;
            float radius = Players.Radius(player);
            // Fallback floor point one body radius below the centre.
            Vector2 floor = centre - Vector2.up * radius;
            Vector2 hit, nrm;
            // Casts down radius + 2.5 units and accepts the hit only if its normal has y above
            // 0.5, which means a slope of less than 60° from flat.
            if (Technique.CastTerrainHit(centre, Vector2.down,
                    radius + 2.5f, out hit, out nrm) && nrm.y > 0.5f)
                floor = hit;
            // Pad lifetime is clamped to 0.5–8 s.
            float seconds = Mathf.Clamp(DiCfg.E2PadSeconds.Value, 0.5f, 8f);
            DiEchoes.DiEchoPad(player.playerID, floor.x, floor.y, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiEchoes),
                    nameof(DiEchoes.DiEchoPad), player.playerID,
                    floor.x, floor.y, seconds);
            DiLog.Once("echo_pad", "Echoes Act 2: first BOING pad stamped.");
        }

        protected override string Title { get { return "Echoes Act 2"; } }
        protected override float PerFoe { get { return DiCfg.E2PerFoe.Value; } }
        protected override int NextKind()
        {
            sizzle = !sizzle;
            return sizzle ? DiSound.Sizzle : DiSound.Boing;
        }
        protected override float Duration(int kind)
        {
            // Boing lasts its delay plus 0.4 s. Sizzle lasts ticks times interval plus 0.2, so 4
            // ticks at 0.5 s give 2.2 s.
            return kind == DiSound.Boing
                ? Mathf.Max(0.1f, DiCfg.E2BoingDelay.Value) + 0.4f
                : Mathf.Clamp(DiCfg.E2SizzleTicks.Value, 1, 10)
                    * Mathf.Max(0.1f, DiCfg.E2SizzleInterval.Value) + 0.2f;
        }
        protected override IEnumerator Play(Player target, int kind)
        {
            if (kind == DiSound.Boing)
            {
                yield return new WaitForSeconds(
                    Mathf.Max(0.05f, DiCfg.E2BoingDelay.Value));
                // Up-biased: the punch lifts the foe clear of the ground so
                // the impact is actually seen.
                Vector2 dir = new Vector2(
                    Mathf.Sign(target.transform.position.x
                        - transform.position.x) * 0.25f, 1f).normalized;
                // For a target to the right, dir is (0.25, 1) normalised, about (0.243, 0.970).
                // Mathf.Sign returns 1 for 0, so a target directly above counts as right. The
                // single Beat is a launch.
                Beat(target, DiSound.Boing, Mathf.Max(0f,
                    DiCfg.E2BoingDamage.Value), dir
                    * Mathf.Max(0f, DiCfg.E2BoingLaunch.Value), true);
                yield break;
            }
            // Sizzle ticks do damage only; the zero push vector means no shove.
            int n = Mathf.Clamp(DiCfg.E2SizzleTicks.Value, 1, 10);
            float wait = Mathf.Max(0.1f, DiCfg.E2SizzleInterval.Value);
            for (int i = 0; i < n; i++)
            {
                yield return new WaitForSeconds(wait);
                if (!Beat(target, DiSound.Sizzle, Mathf.Max(0f,
                        DiCfg.E2SizzleDamage.Value), Vector2.zero,
                        false)) yield break;
            }
        }
    }
}
