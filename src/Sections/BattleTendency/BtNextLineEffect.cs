/*
 * Gives a player a called shot after an enemy blocks. While an enemy on another team has just
 * blocked, the player's next shot of the called kind is armed for a short window, a speech bubble
 * appears over the owner and a spinning mark appears over that enemy. Only the owner's local copy
 * listens for blocks: it re-subscribes to every enemy's Block every half second, arms StandGun,
 * and then runs BtNextLineCall locally and through an RPC so every client shows the same bubble. A
 * static registry of instances lets ResetAll clear cooldowns and bubbles, and OnDestroy removes
 * every handler and disarms any pending shot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Sections.PhantomBlood;
using StandverseCards.Util;

namespace StandverseCards.Sections.BattleTendency
{
    // ---- Your Next Line Is ------------------------------------------------

    public class BtNextLineEffect : Technique
    {
        /// <summary>
        /// Holds every instance for ResetAll. Awake adds an instance and OnDestroy removes it.
        /// </summary>
        private static readonly List<BtNextLineEffect> All = new List<BtNextLineEffect>();

        /// <summary>
        /// Stores the handler subscribed to each enemy's Block. OnDestroy needs the same delegate
        /// instance to unsubscribe it, and the key check stops a Block from receiving a second
        /// handler on a later rebind.
        /// </summary>
        private readonly Dictionary<Block, System.Action<BlockTrigger.BlockTriggerType>> bound =
            new Dictionary<Block, System.Action<BlockTrigger.BlockTriggerType>>();
        /// <summary>
        /// Cine.Now time before which no new call can start.
        /// </summary>
        private float readyAt;
        /// <summary>
        /// Cine.Now time until which the bubble is drawn. It is set on every client by the RPC.
        /// </summary>
        private float showUntil;
        /// <summary>
        /// playerID of the enemy whose block was called. It decides where the mark is drawn.
        /// </summary>
        private int calledOn = -1;
        /// <summary>
        /// Countdown in seconds until the next Rebind.
        /// </summary>
        private float rebind;
        private SpriteRenderer bubble, mark;

        internal bool Armed
        {
            get
            {
                // True while a called shot is pending. OnEnemyBlock refuses to arm again while
                // this is true, so one called shot cannot be stacked on another.
                return Alive && PbShots.CalledKind >= 0 && StandGun.IsArmed(player, PbShots.CalledKind);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        /// <summary>
        /// Clears cooldowns and hides bubbles on every instance. It neither disarms StandGun nor
        /// removes block handlers.
        /// </summary>
        internal static void ResetAll()
        {
            foreach (var b in All)
            if (b != null)
            {
                b.readyAt = 0f;
                b.showUntil = 0f;
                b.Hide();
            }
        }

        private void Update()
        {
            // Only the owner's copy subscribes to blocks, because only it arms shots. Other
            // clients learn about calls through the RPC alone.
            if (IsLocal)
            {
                rebind -= Time.deltaTime;
                // Rebinding every 0.5 seconds picks up enemies or Block components that appear
                // later. Blocks that are already bound are skipped.
                if (rebind <= 0f) { rebind = 0.5f; Rebind(); }
            }
            DrawBubble();
        }

        private void Rebind()
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null || player == null) return;
            foreach (Player p in pm.players)
            {
                // Skips the owner and teammates, so a friendly block is never called.
                if (p == null || p == player || p.teamID == player.teamID
                    || p.data == null || p.data.block == null) continue;
                Block b = p.data.block;
                if (bound.ContainsKey(b)) continue;
                Player enemy = p;
                // The trigger type is ignored. Every kind of block on this enemy routes to
                // OnEnemyBlock.
                System.Action<BlockTrigger.BlockTriggerType> h =
                    _t => OnEnemyBlock(enemy);
                b.BlockAction += h;
                bound[b] = h;
            }
        }

        private void Unbind()
        {
            foreach (var kv in bound)
            if (kv.Key != null) kv.Key.BlockAction -= kv.Value;
            bound.Clear();
        }

        private void OnEnemyBlock(Player enemy)
        {
            try
            {
                // Calls are local-only and blocked by cooldown or a pending shot. Because of the
                // Armed check, a second enemy blocking during the window does not re-target the
                // call.
                if (!IsLocal || !Alive || enemy == null || Cine.Now < readyAt || Armed) return;
                if (enemy.data == null || enemy.data.dead) return;
                if (PbShots.CalledKind < 0 || TimeStop.IsFrozen(player)) return;

                // The window has a floor of 0.3 seconds, so even a config of 0 leaves time to
                // fire.
                float win = Mathf.Max(0.3f, BtCfg.NlWindow.Value);
                StandGun.Arm(player, PbShots.CalledKind, 1, win);
                readyAt = Cine.Now + Mathf.Max(win, BtCfg.NlCooldown.Value);
                // Runs the RPC body directly for the local client, because RPC_Others does not
                // deliver to the sender.
                BtNextLineCall(player.playerID, enemy.playerID, win);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(BtNextLineEffect),
                    nameof(BtNextLineCall), player.playerID, enemy.playerID, win);
                PbLog.Once("nextline", "Your Next Line Is: called player " + enemy.playerID
                    + "'s block (shot armed for " + win.ToString("0.#") + "s).");
            }
            catch (System.Exception e) { PbLog.WarnOnce("nextline", "Your Next Line Is: " + e.Message); }
        }

        /// <summary>A called shot hit the block it named: close the bubble.</summary>
        internal static void NoteCalled(Player p)
        {
            // Uses Min, so it only shortens the display, to at most 0.15 seconds from now, and
            // never extends a bubble that is already ending.
            BtNextLineEffect e = p == null ? null : p.GetComponent<BtNextLineEffect>();
            if (e != null) e.showUntil = Mathf.Min(e.showUntil, Cine.Now + 0.15f);
        }

        [UnboundRPC]
        public static void BtNextLineCall(int playerID, int enemyID, float seconds)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;
            BtNextLineEffect e = p.GetComponent<BtNextLineEffect>();
            if (e == null) return;
            // Runs on every client. Setting showUntil and calledOn is enough for DrawBubble to
            // start showing the bubble on the next Update.
            e.showUntil = Cine.Now + seconds;
            e.calledOn = enemyID;
            Sfx.Play("bt_called", 0.75f);
            // The burst effects are skipped while the owner's body is not visible. The sound still
            // plays.
            if (BodyVisibility.Visible(p))
            {
                Vector2 at = (Vector2)p.transform.position + Vector2.up * 1.8f;
                Fx.Ring(at, 0.3f, 2.4f, new Color(1f, 0.6f, 0.88f, 0.85f), 0.25f);
                Fx.Star(at, 2f, Color.white, 0.2f);
            }
        }

        private void DrawBubble()
        {
            // Hides both sprites when the call has expired, the owner is dead or the owner's body
            // is not visible.
            if (!Alive || Cine.Now >= showUntil || !BodyVisibility.Visible(player)) { Hide(); return; }

            // Creates both sprites once, on first use, at sort order 21, falling back to the glow
            // sprite if the speech sprite is missing.
            if (bubble == null)
            {
                Sprite spr = Fx.Sprite("bt_speech", 0.5f, 0.5f) ?? Visuals.GlowSprite;
                bubble = Fx.MakeSprite("SV_PbSpeech", spr, Color.white, 21);
                mark = Fx.MakeSprite("SV_PbCallMark", Visuals.StarSprite, new Color(1f, 0.55f, 0.85f, 0.9f), 21);
            }

            float now = Cine.Now;
            float r = Players.Radius(player);
            // Scale factor that stays at 1 until the last sixth of a second, then shrinks. With
            // 0.1 seconds left it is 0.6, and when showUntil is reached it is 0.
            float pop = Mathf.Clamp01((showUntil - now) * 6f);
            bubble.enabled = true;
            // Places the bubble up and to the right by multiples of the player's radius, bobbing
            // 0.12 units at 7 radians per second.
            bubble.transform.position = (Vector2)transform.position
                + new Vector2(r * 1.2f, r * 2.6f + 0.12f * Mathf.Sin(now * 7f));
            float s = 1.6f * pop * (1f + 0.06f * Mathf.Sin(now * 13f));
            bubble.transform.localScale = new Vector3(s, s, 1f);

            // The mark needs a visible called enemy. Otherwise only the bubble shows.
            Player enemy = Players.ById(calledOn);
            if (enemy != null && BodyVisibility.Visible(enemy))
            {
                mark.enabled = true;
                mark.transform.position = (Vector2)enemy.transform.position
                    + Vector2.up * (Players.Radius(enemy) * 2.6f);
                float m = 0.9f + 0.25f * Mathf.Sin(now * 18f);
                mark.transform.localScale = new Vector3(m, m, 1f);
                mark.transform.rotation = Quaternion.Euler(0f, 0f, now * 120f);
            }
            else mark.enabled = false;
        }

        private void Hide()
        {
            if (bubble != null) bubble.enabled = false;
            if (mark != null) mark.enabled = false;
        }

        private void OnDisable() { Hide(); }

        /// <summary>
        /// Removes every handler first, so enemy Blocks no longer call into a destroyed component,
        /// then releases any shot still armed.
        /// </summary>
        private void OnDestroy()
        {
            Unbind();
            if (IsLocal && PbShots.CalledKind >= 0)
                StandGun.Disarm(player, PbShots.CalledKind);
            All.Remove(this);
            if (bubble != null) Object.Destroy(bubble.gameObject);
            if (mark != null) Object.Destroy(mark.gameObject);
        }
    }
}
