using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;

namespace StandverseCards.Sections.StardustFoes
{
    // Yellow Temperance (JoJo's Bizarre Adventure: Stardust Crusaders). Its card and
    // its block are one: the light slime body is the shield, and what it swallows
    // keeps being hurt while it is inside.
    public class SxYellowTemperance : BlockTechnique
    {
        internal static readonly List<SxYellowTemperance> All = new List<SxYellowTemperance>();
        /// <summary>
        /// Cine.Now time before which a new block cannot engulf; zero means ready at once.
        /// </summary>
        private float readyAt;

        // One chewing tick per half second: the bodies inside keep taking DPS.
        private float tick;

        // The body currently inside the slime, and how long it stays there.
        private const float Tick = 0.5f;
        private float engulfUntil;
        private float sheenClock;

        // The flat light sheen. Built once, parented to the body, and disabled while
        // it is not shown.
        private SpriteRenderer sheen;
        /// <summary>
        /// Only one engulfed body is tracked; a second engulf replaces the first, and its extra
        /// chewing DPS stops with it.
        /// </summary>
        private Player engulfed;

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
            SxLive.Add();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
            SxLive.Remove();
            if (sheen != null) UnityEngine.Object.Destroy(sheen.gameObject);
        }

        // Round restart: cooldown and engulf are cleared, and the tint goes out
        // with the round.
        internal static void ResetAll()
        {
            foreach (SxYellowTemperance yt in All)
            {
                if (yt == null) continue;
                yt.readyAt = 0f;
                yt.engulfed = null;
                yt.engulfUntil = 0f;
            }
            SxEngulfFx.ClearAll();
        }

        // Shared read for damage: a holder of Yellow Temperance takes only the
        // configured fraction of it, unless its Stand is evolved.
        internal static float TakenMultiplier(Player p)
        {
            if (All.Count == 0 || p == null) return 1f;
            if (p.GetComponent<SxYellowTemperance>() == null) return 1f;
            if (StandRules.Evolved(p, "Yellow Temperance")) return 1f;
            return Mathf.Clamp(SxCfg.YtTaken.Value, 0.1f, 1f);
        }

        protected override void OnBlock()
        {
            // Only the owning client acts on block, so the engulf and its RPC go out once per
            // block, not once per client.
            if (!IsLocal || !Alive || Cine.Now < readyAt || TimeStop.IsFrozen(player)) return;
            if (StandRules.Evolved(player, "Yellow Temperance")) return; // evolved spirit has no engulf
            // The search reaches 0.6 past the clamped range, so with the range set to 1 a foe up
            // to 1.6 away is picked.
            Player target = SxAim.Nearest(player, transform.position,
                Mathf.Clamp(SxCfg.YtEngulfRange.Value, 1f, 12f) + 0.6f);
            // With no foe in reach nothing is spent: the cooldown starts only once a target is
            // found.
            if (target == null) return;
            // Cooldown is clamped to 1..7 seconds, so a config of 0 still blocks engulf for one
            // second.
            readyAt = Cine.Now + Mathf.Clamp(SxCfg.YtCooldown.Value, 1f, 7f);
            float seconds = Mathf.Clamp(SxCfg.YtEngulfSeconds.Value, 0.2f, 3f);
            engulfed = target;
            engulfUntil = Cine.Now + seconds;
            float slow = Mathf.Clamp(SxCfg.YtEngulfSlow.Value, 0f, 0.9f);
            // Apply locally, then send the same small RPC to every other client,
            // which applies its own visual and slow copy.
            SxYtEngulfRpc(player.playerID, target.playerID, seconds, slow);
            // RPC_Others: the local copy is already applied above.
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SxYellowTemperance), nameof(SxYtEngulfRpc),
                    player.playerID, target.playerID, seconds, slow);
            SxLog.Once("yt_engulf", "Yellow Temperance engulfed a foe for the first time.");
        }

        /// <summary>
        /// The sheen runs on every client before the local check, so each client shows it on every
        /// holder; damage runs only on the owner.
        /// </summary>
        private void Update()
        {
            Sheen();
            if (!IsLocal || !Alive) return;
            // Damage is dealt in ticks rather than per frame, so the applied amount is dps * Tick
            // per tick. With a DPS of 10 and scale 1, each half-second tick deals 5.
            tick -= Time.deltaTime;
            if (tick > 0f) return;
            tick = SxYellowTemperance.Tick;
            // The tick is used up even while frozen, so a time stop skips that damage instead of
            // saving it for later.
            if (TimeStop.IsFrozen(player)) return;
            float scale = SxNet.Scale(player);
            float contact = Mathf.Clamp(SxCfg.YtContact.Value, 0.2f, 5f);
            Vector2 me = transform.position;
            foreach (Player foe in SxAim.Enemies(player))
            {
                float dps = 0f;
                // Contact reach adds the foe's radius, so bigger bodies are touched from farther
                // away.
                if (Vector2.Distance(me, foe.transform.position) <= contact + Players.Radius(foe))
                    dps += Mathf.Max(0f, SxCfg.YtContactDps.Value);
                // A foe both touching and engulfed takes both rates added together in the same
                // tick.
                if (foe == engulfed && Cine.Now < engulfUntil)
                    dps += Mathf.Max(0f, SxCfg.YtEngulfDps.Value);
                if (dps <= 0f) continue;
                // Damage points from the owner to the foe, so any push moves it away from the
                // slime.
                SxNet.TrueDamage(foe, player, (Vector2)foe.transform.position - me, dps * Tick * scale);
                SxLog.Once("yt_eat", "Yellow Temperance ate a foe for the first time.");
            }
        }

        // The body's light sheen: flat slime art in transparent color, parented to
        // the body and sorted with it. Shown only on an alive, visible owner whose
        // Stand is not evolved.
        private void Sheen()
        {
            // The sheen is hidden when the owner is dead, the body is not visible, or the Stand is
            // evolved.
            bool visible = player != null && data != null && !data.dead
                && BodyVisibility.Visible(player)
                && !StandRules.Evolved(player, "Yellow Temperance");
            if (sheen == null)
            {
                // The sprite is only built once it first needs to be shown; after that it is only
                // toggled on and off.
                if (!visible) return;
                sheen = SxSprites.Make("YtSheen", SxSprites.Slime,
                    SxColors.A(SxColors.Slime, 0.22f), 0, player.transform);
                BodyVisibility.SortWithBody(player, sheen, false);
            }
            sheen.enabled = visible;
            if (!visible) return;
            sheenClock += Time.deltaTime;
            // The sheen is a child of the player, so the parent's x scale is divided out to keep
            // its world size tied to the body radius. For example, a parent scale of 2 halves the
            // local scale. The 0.01 floor prevents a division by zero.
            float inverseScale = 1f / Mathf.Max(0.01f, player.transform.localScale.x);
            float diameter = Players.Radius(player) * 2.5f * inverseScale;
            sheen.transform.localScale = new Vector3(
                diameter * (1f + 0.05f * Mathf.Sin(sheenClock * 3.1f)),
                diameter * (1f + 0.05f * Mathf.Sin(sheenClock * 2.3f + 1f)), 1f);
            sheen.transform.localRotation = Quaternion.Euler(0, 0, 8f * Mathf.Sin(sheenClock * 0.9f));
        }

        // Runs on every client: slimes and slows the target, plays the Stand's
        // swallow and the slime sound.
        [UnboundRPC]
        public static void SxYtEngulfRpc(int ownerID, int targetID, float seconds, float slow)
        {
            Player owner = Players.ById(ownerID);
            Player target = Players.ById(targetID);
            if (owner == null || target == null) return;
            // Every receiving client clamps the values again to the same ranges the sender used,
            // so out-of-range values are held to 0.2..3 seconds and 0..0.9 slow.
            float engulfSeconds = Mathf.Clamp(seconds, 0.2f, 3f);
            SxEngulfFx.Begin(target, engulfSeconds, Mathf.Clamp(slow, 0f, 0.9f));
            StandSpirit.Play(owner, "engulf", engulfSeconds,
                (Vector2)target.transform.position - (Vector2)owner.transform.position, target);
            Sfx.Play("sx_slime", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
        }
    }

    // A body inside Yellow Temperance's slime: a slime blob wobbles over the body
    // for the engulf length and the foe is slowed.
    public class SxEngulfFx : MonoBehaviour
    {
        /// <summary>
        /// Tracks every live effect so a round reset can remove them all, including those on
        /// players who are no longer engulfed.
        /// </summary>
        private static readonly List<SxEngulfFx> Live = new List<SxEngulfFx>();
        private Player player;
        private float until;
        private float slow;
        private float clock;
        private SpriteRenderer blob;

        internal static void Begin(Player p, float seconds, float slow)
        {
            // A player keeps at most one effect; engulfing it again restarts the timer and slow on
            // the same component instead of stacking a second blob.
            var fx = p.GetComponent<SxEngulfFx>() ?? p.gameObject.AddComponent<SxEngulfFx>();
            fx.player = p;
            fx.until = Cine.Now + seconds;
            fx.slow = slow;
            if (fx.blob == null)
            {
                fx.blob = SxSprites.Make("YtEngulf", SxSprites.Slime,
                    SxColors.A(SxColors.Slime, 0.7f), 0, p.transform);
                BodyVisibility.SortWithBody(p, fx.blob, false);
            }
            Fx.Sparks(p.transform.position, Vector2.up, 360f, 10, 2f, 6f,
                SxColors.A(SxColors.Slime, 0.8f), 0.35f, 0.14f);
        }
        /// <summary>
        /// The list is copied first because Destroy triggers OnDestroy, which removes entries from
        /// Live while it is being looped over.
        /// </summary>
        internal static void ClearAll()
        {
            foreach (SxEngulfFx fx in Live.ToArray()) if (fx != null) Destroy(fx);
            Live.Clear();
        }

        private void Awake() { Live.Add(this); }

        private void Update()
        {
            // The effect removes itself when the body is gone or dead, or when the engulf time is
            // over. Removing it ends the slow as well.
            if (player == null || player.data == null || player.data.dead
                || Cine.Now >= until) { Destroy(this); return; }
            clock += Time.deltaTime;
            if (!TimeStop.IsFrozen(player))
            {
                // The slow is reapplied every frame while the engulf lasts, but not during a time
                // stop. A failure is logged and the frame continues.
                try { if (player.data.stats != null && slow > 0f) player.data.stats.RPCA_AddSlow(slow, true); }
                catch (Exception e) { SxLog.Warn("yt_slow", "Engulf slow: " + e.Message); }
            }
            if (blob == null) return;
            blob.enabled = BodyVisibility.Visible(player);
            float inverseScale = 1f / Mathf.Max(0.01f, player.transform.localScale.x);
            // The blob is drawn at 3.1 times the radius, wider than the 2.5 of the holder's sheen.
            // The same inverse parent scale as the sheen is used.
            float diameter = Players.Radius(player) * 3.1f * inverseScale;
            // The x and y axes wobble in opposite directions by 8%, so the blob squashes rather
            // than simply growing.
            float wobble = Mathf.Sin(clock * 9f) * 0.08f;
            blob.transform.localScale = new Vector3(diameter * (1f + wobble), diameter * (1f - wobble), 1f);
        }
        /// <summary>
        /// Disabling the effect, for example when its object is deactivated, removes it, so a
        /// paused effect never resumes later with a stale timer.
        /// </summary>
        private void OnDisable() { Destroy(this); }
        private void OnDestroy()
        {
            Live.Remove(this);
            // The blob is a separate child object, so it has to be destroyed along with the
            // effect.
            if (blob != null) Destroy(blob.gameObject);
        }
    }
}
