/*
 * Runs a block-triggered time stop. If TimeStop.Begin accepts the cast, OnBlock sets the cooldown,
 * starts the raptor and throws a knife volley. While the stop lasts, Update marks each frozen
 * enemy the caster touches in the bitten list. EndRaptor removes the speed boost and, when time
 * resumes normally, damages every marked enemy. The raptor, bitten and boost fields are shared by
 * these steps. The static RPC handlers play the raptor and bite visuals on every client.
 * SbRaptorFx draws the raptor over the player until its time runs out or the stop ends.
 */
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.SteelBallRun
{
    // The World (Diego). On block, time stops for StopSeconds and the raptor runs
    // loose across the frozen field, marking every frozen enemy it reaches, while a
    // volley of knives is thrown at the nearest enemy. When time resumes the raptor
    // blinks off and its marked bites land.
    public class SbDiegoWorldEffect : BlockTechnique, ISbReset
    {
        /// <summary>
        /// Player IDs marked during the current stop. The Contains check in Update keeps each enemy
        /// in the list once, so each enemy takes at most one bite per stop.
        /// </summary>
        private readonly List<int> bitten = new List<int>();
        /// <summary>
        /// Cine.Now time before which blocks are ignored. ResetPoint sets it back to zero only at
        /// battle start, so a cooldown can carry across rounds.
        /// </summary>
        private float readyAt;
        /// <summary>
        /// True from StartRaptor until EndRaptor. EndRaptor checks it first, so repeated calls from
        /// OnDisable, OnDestroy, ResetPoint or Update only do work once.
        /// </summary>
        private bool raptor;

        protected override void Awake()
        {
            base.Awake();
            SbResets.All.Add(this);
            // TimeStop.Ended is static, so OnDestroy must unsubscribe, or the event would keep
            // calling this destroyed component.
            TimeStop.Ended += OnStopEnded;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SbResets.All.Remove(this);
            TimeStop.Ended -= OnStopEnded;
            // Passes false, so the boost is removed but no marked bite lands.
            EndRaptor(false);
        }

        private void OnDisable()
        {
            EndRaptor(false);
        }

        // ----- round begin re-arms the cast ---------------------------------------

        public void ResetPoint(bool battleStart)
        {
            // A reset ends the raptor without bites and keeps any pending cooldown, except at
            // battle start.
            EndRaptor(false);
            if (battleStart) readyAt = 0f;
        }

        // ======================================================================
        //  cast
        // ======================================================================

        private float StopSeconds => Mathf.Clamp(SbP7Cfg.DwStop.Value + 0.5f * SbHoly.F(player), 0.3f, 3f);

        private float boost;      // movement added to the raptor, removed on resume
        private float boosted;    // what this effect last set that value to
        protected override void OnBlock()
        {
            // Only the owning client casts. A dead caster or an unexpired cooldown makes the block
            // do nothing.
            if (!IsLocal || !Alive || Cine.Now < readyAt) return;
            if (TimeStop.IsFrozen(player)) return;
            if (StandRules.Evolved(player, "The World (Diego)")) return;

            // StopSeconds is the config value plus half of SbHoly.F, clamped to 0.3..3. For
            // example, 1.5 + 0.5 × 1 gives 2.0, while 1.5 + 0.5 × 4 gives 3.5, which clamps to 3.
            float seconds = StopSeconds;
            TimeStopOptions opts = new TimeStopOptions
            {
                HangOwnShots = true,
                HangAfter = 0.12f,
                FreezeBullets = true,
                DeferKnockback = true,
                ScreenTint = true,
                Tint = new Color(0.66f, 0.64f, 0.5f, 1f),
                BeginSound = "sb_stop",
                EndSound = "sb_resume",
            };
            // A refused stop returns before the cooldown is set, so the next block can try again
            // at once.
            if (!TimeStop.Begin(player, seconds, opts)) return;

            // The cooldown is counted from the cast, not from the resume, and is clamped to 0.5..7
            // seconds.
            readyAt = Cine.Now + Mathf.Clamp(SbP7Cfg.DwCooldown.Value, 0.5f, 7f);

            StartRaptor();

            // Clamped to 0..12. Zero skips the volley but keeps the stop and the raptor.
            int knives = Mathf.Clamp(SbP7Cfg.DwKnives.Value, 0, 12);
            if (knives > 0)
            {
                float dmg = Mathf.Max(0f, SbP7Cfg.DwKnifeDamage.Value) * SbAim.DamageScale(player);
                // Searches for the nearest target within 30 units. With no target, the knives
                // follow the owner's aim instead.
                Player target = StandTargets.Nearest(player, (Vector2)transform.position, 30f, true);
                Vector2 dir = target != null
                    ? (Vector2)target.transform.position - StandSpirit.PositionOf(player)
                    : AimOwner();
                // The knife speed is clamped to 5..80. FlagHang is passed with the volley.
                SbNeedleOrb.Volley(player, SbNeedleKind.Knife, StandSpirit.PositionOf(player),
                    dir, knives, 26f,
                    Mathf.Clamp(SbP7Cfg.DwKnifeSpeed.Value, 5f, 80f), dmg, target, SbNeedleOrb.FlagHang);
            }

            SbLog.Once("dw_stop", string.Format(
                "The World (Diego): time stopped ({0:0.0}s, {1} knives, raptor x{2:0.##}).",
                seconds, knives, SbP7Cfg.DwMove.Value));
        }

        private void StartRaptor()
        {
            // Ending any earlier raptor first removes its boost and drops its pending bites, so
            // two boosts never stack.
            EndRaptor(false);
            raptor = true;
            bitten.Clear();

            CharacterStatModifiers stats = data.stats;
            if (stats != null)
            {
                // Adds the fraction above 1 of the clamped multiplier. With speed 1.0 and DwMove
                // 1.5 the boost is 0.5; a DwMove of 3 clamps to 2.5, giving a boost of 1.5.
                boost = stats.movementSpeed * (Mathf.Clamp(SbP7Cfg.DwMove.Value, 1f, 2.5f) - 1f);
                stats.movementSpeed += boost;
                // Records the boosted speed so EndRaptor can tell whether anything else changed
                // it.
                boosted = stats.movementSpeed;
            }

            float seconds = StopSeconds;
            // Calls the handler locally, then sends it to the other clients, so every client shows
            // the raptor.
            SbDwRaptor(player.playerID, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SbDiegoWorldEffect), nameof(SbDwRaptor), player.playerID, seconds);
        }

        // The raptor stops where the frozen time stops. Any frozen player it reached
        // gets its bite now, if time resumed normally.
        private void EndRaptor(bool land)
        {
            if (!raptor) return;
            raptor = false;

            // The boost is only subtracted if the speed still matches what StartRaptor set, within
            // 0.001. If something else changed the speed, the boost is discarded and the current
            // value is left as it is.
            if (data != null && data.stats != null && boost != 0f
                && Mathf.Abs(data.stats.movementSpeed - boosted) < 0.001f)
                data.stats.movementSpeed -= boost;
            boost = 0f;

            // Damage and the landed-bite RPCs come only from the owner's client, and only when
            // land is true.
            if (!land || player == null || !Players.IsLocal(data)) return;

            float dmg = Mathf.Max(0f, SbP7Cfg.DwBite.Value) * SbAim.DamageScale(player);
            foreach (int id in bitten)
            {
                Player enemy = Players.ById(id);
                // Skips any ID that SbAim.IsEnemy rejects.
                if (!SbAim.IsEnemy(player, enemy)) continue;
                // The knockback points from the caster toward the enemy.
                Vector2 away = ((Vector2)enemy.transform.position - (Vector2)transform.position).normalized;
                SbNet.Damage(player, enemy, dmg, away, false);
                SbDwBite(player.playerID, enemy.playerID, true);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(SbDiegoWorldEffect), nameof(SbDwBite), player.playerID, enemy.playerID, true);
            }
            if (bitten.Count > 0)
                SbLog.Once("dw_bite", string.Format(
                    "The World (Diego): {0} bite(s) landed as time resumed ({1:0} each).",
                    bitten.Count, dmg));
            // Clearing here means the next stop starts with an empty list.
            bitten.Clear();
        }

        private void OnStopEnded(Player caster)
        {
            // Ended fires for every caster's stop. Only this player's stop lands the bites.
            if (caster == player) EndRaptor(true);
        }

        // While the raptor runs, every frozen enemy it brushes against is marked
        // as bitten; the damage lands when time resumes.
        private void Update()
        {
            if (!raptor || !IsLocal) return;
            // Ends the raptor if the stop is over without the Ended event or if the caster died.
            // Bites land only while the caster is alive.
            if (!TimeStop.IsStopping(player) || !Alive) { EndRaptor(Alive); return; }

            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return;

            Vector2 at = transform.position;
            foreach (Player enemy in pm.players)
            {
                if (!SbAim.IsEnemy(player, enemy)) continue;
                if (!TimeStop.IsFrozen(enemy) || bitten.Contains(enemy.playerID)) continue;
                // Touch range is the sum of both radii plus 0.35. With radii of 0.5 each, an enemy
                // within 1.35 units is marked.
                if (Vector2.Distance(at, enemy.transform.position) >
                    Players.Radius(player) + Players.Radius(enemy) + 0.35f) continue;

                bitten.Add(enemy.playerID);
                // Passes landed false, which plays only the marking effect. The damage waits for
                // EndRaptor.
                SbDwBite(player.playerID, enemy.playerID, false);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(SbDiegoWorldEffect), nameof(SbDwBite), player.playerID, enemy.playerID, false);
                SbLog.Once("dw_touch", string.Format(
                    "The World (Diego): the raptor bit frozen player {0}.", enemy.playerID));
            }
        }

        // ----- the raptor flare -----------------------------------------------------

        [UnboundRPC]
        public static void SbDwRaptor(int ownerID, float seconds)
        {
            // The static handler runs on each client that receives the RPC. A dead or missing
            // owner shows nothing.
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead) return;
            SbRaptorFx.Show(owner, seconds);
        }

        [UnboundRPC]
        public static void SbDwBite(int ownerID, int targetID, bool landed)
        {
            Player owner = Players.ById(ownerID);
            Player target = Players.ById(targetID);
            if (owner == null || target == null || !BodyVisibility.Visible(target)) return;

            Vector2 at = target.transform.position;
            // Turns the bite sprite to 0 or 180 degrees, depending on which side of the owner the
            // target stands.
            float side = at.x >= owner.transform.position.x ? 1f : -1f;
            // Falls back to the claw sprite if the bite sprite is missing. If neither exists, only
            // the other effects play.
            Sprite bite = Fx.Sprite("sb_bite", 0.5f, 0.5f) ?? Fx.Sprite("sb_claw", 0.5f, 0.5f);

            if (!landed)
            {
                if (bite != null)
                    Fx.Spawn(bite, at, side > 0f ? 0f : 180f, 1.2f, 1.6f,
                        SbColors.A(SbColors.Diego, 0.9f), 0.5f, 19);
                Fx.Ring(at, 0.4f, 1.8f, SbColors.A(SbColors.Diego, 0.8f), 0.3f);
                Sfx.Play("sb_claw", 0.6f, 0.8f);

                StandSpirit stand = StandSpirit.Of(owner);
                if (stand != null) stand.StrikeAt(target, 0.3f);
                return;
            }

            // The bite lands as time resumes: a flash and a burst of sparks.
            if (bite != null)
                Fx.Spawn(bite, at, side > 0f ? 0f : 180f, 1.6f, 2.6f, Color.white, 0.3f, 19);
            // These landed effects are larger and brighter than the marking effect above.
            Fx.Flash(at, 2.4f, SbColors.A(SbColors.Diego, 0.85f), 0.16f);
            Fx.Sparks(at, Vector2.up, 360f, 10, 5f, 12f, SbColors.A(SbColors.Dino, 0.9f), 0.25f, 0.1f);
            Sfx.Play("sb_claw", 0.9f, 1.1f);
        }
    }

    // ----- the raptor, drawn over the running player ----------------------------

    public class SbRaptorFx : MonoBehaviour
    {
        private Player player;
        private float until;
        private float clock;
        private float face = 1f;
        private Vector2 last;
        private SpriteRenderer body;
        private SpriteRenderer glow;

        internal static void Show(Player p, float seconds)
        {
            // Reuses a component already on the player, so a new cast refreshes its timer rather
            // than adding a second raptor.
            SbRaptorFx fx = p.GetComponent<SbRaptorFx>() ?? p.gameObject.AddComponent<SbRaptorFx>();
            fx.player = p;
            fx.clock = 0f;
            // Adds 0.1 seconds past the stop length, so the end of the stop check can remove it
            // first.
            fx.until = Cine.Now + seconds + 0.1f;
            // Resetting last means the first frame does not take its facing from an earlier cast's
            // position.
            fx.last = p.transform.position;

            if (BodyVisibility.Visible(p))
            {
                Fx.Flash(p.transform.position, 2.4f, SbColors.A(SbColors.Dino, 0.6f), 0.2f);
                Fx.Sparks(p.transform.position, Vector2.up, 360f, 10, 3f, 8f,
                    SbColors.A(SbColors.Dino, 0.8f), 0.3f, 0.1f);
            }
            Sfx.Play("sb_dino", 0.7f, 0.9f);
        }

        private void Update()
        {
            // The IsStopping check applies only after 0.15 seconds on the clock. This keeps the
            // first frames alive even if the stop does not yet report as running on this client.
            if (player == null || player.data == null || player.data.dead ||
                Cine.Now >= until || (clock > 0.15f && !TimeStop.IsStopping(player)))
            {
                Destroy(this);
                return;
            }

            if (body == null)
            {
                // Both sprites are created once, on the first frame, and reused afterwards.
                body = Fx.MakeSprite("SV_SbRaptor", Fx.Sprite("sb_raptor", 0.5f, 0.5f) ?? Visuals.DotSprite, Color.white, 19);
                glow = Fx.MakeSprite("SV_SbRaptorGlow", Visuals.GlowSprite, SbColors.A(SbColors.Dino, 0.35f), 12);
            }

            bool seen = BodyVisibility.Visible(player);
            body.enabled = glow.enabled = seen;

            clock += Time.deltaTime;
            Vector2 at = player.transform.position;
            float dx = at.x - last.x;
            // The facing changes only when the player moves more than 0.01 in x, so a still player
            // keeps the last facing.
            if (Mathf.Abs(dx) > 0.01f) face = dx > 0f ? 1f : -1f;
            last = at;

            if (!seen) return;   // progress stays current; the raptor never shows through walls

            float r = Players.Radius(player);
            // The sine makes the raptor hop between 0 and 0.05 units high and tilt up to 4
            // degrees, in step with the facing.
            float bounce = Mathf.Sin(clock * 18f);
            body.transform.position = new Vector3(at.x, at.y + 0.05f * Mathf.Abs(bounce), 0f);
            body.transform.rotation = Quaternion.Euler(0f, 0f, 4f * bounce * face);
            body.transform.localScale = new Vector3(r * 2.7f * face, r * 2.7f, 1f);   // faces the way the player moves
            glow.transform.position = body.transform.position;
            // The glow is 4.4 times the radius, larger than the body's 2.7 times, so it shows
            // around the raptor.
            glow.transform.localScale = Vector3.one * r * 4.4f;
        }

        /// <summary>
        /// Disabling destroys the component, and OnDestroy then removes both sprites.
        /// </summary>
        private void OnDisable() { Destroy(this); }

        private void OnDestroy()
        {
            // The sprites are separate objects made by Fx.MakeSprite, so they must be destroyed
            // here or they would stay in the scene.
            if (body != null) Destroy(body.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }
    }
}
