/*
 * Arms a called shot on the owner's gun when any enemy blocks, and shows who was called. On the
 * owner's machine Update rebinds every half second, hooking a handler to each enemy Block once and
 * keeping it in a dictionary so OnDestroy can unhook it. OnEnemyBlock checks the cooldown and
 * state, arms the gun for the window and starts the cooldown. It then calls PbNextLineCall locally
 * and by RPC, which sets the bubble timer and the called enemy on every machine. DrawBubble runs
 * each frame on all machines and shows or hides the bubble and marker from those two fields, and
 * NoteCalled shortens the timer once the shot is fired.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.PhantomBlood
{
    /// <summary>
    /// "Your Next Line Is:" — whenever an enemy blocks (hooked to every enemy's Block.BlockAction), the called shot
    /// is armed for its configured window. The owner gets a speech bubble and the called enemy a pink marker while
    /// the call lasts.
    /// </summary>
    public class PbNextLineEffect : Technique
    {
        private static readonly List<PbNextLineEffect> All = new List<PbNextLineEffect>();
        /// <summary>
        /// Maps each hooked enemy Block to its handler, so the same delegate can be removed later
        /// and no block is hooked twice.
        /// </summary>
        private readonly Dictionary<Block, Action<BlockTrigger.BlockTriggerType>> bound =
            new Dictionary<Block, Action<BlockTrigger.BlockTriggerType>>();
        private float readyAt;
        private float showUntil;
        /// <summary>
        /// playerID of the called enemy; -1 until the first call.
        /// </summary>
        private int calledOn = -1;
        /// <summary>
        /// Countdown in seconds to the next Rebind pass.
        /// </summary>
        private float rebind;
        private SpriteRenderer bubble;
        private SpriteRenderer mark;

        internal bool Armed
        {
            get
            {
                // True only while the owner is alive, CalledKind is zero or above, and the gun
                // still holds that arm.
                return Alive && PbShots.CalledKind >= 0 && StandGun.IsArmed(player, PbShots.CalledKind);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        /// <summary>Clears every copy's cooldown and hides its bubble.</summary>
        internal static void ResetAll()
        {
            foreach (PbNextLineEffect a in All)
            {
                if (a == null)
                {
                    continue;
                }
                // Zeroing showUntil makes DrawBubble keep the bubble hidden on later frames as
                // well.
                a.readyAt = a.showUntil = 0f;
                a.Hide();
            }
        }

        private void Update()
        {
            // Only the owner's machine hooks blocks; the bubble is drawn everywhere from the state
            // that the RPC sets.
            if (IsLocal)
            {
                rebind -= Time.deltaTime;
                if (rebind <= 0f)
                {
                    // Scans twice a second, so enemies that join later or whose Block changes also
                    // get hooked.
                    rebind = 0.5f;
                    Rebind();
                }
            }
            DrawBubble();
        }

        /// <summary>Hook every enemy's block once.</summary>
        private void Rebind()
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null || player == null)
            {
                return;
            }
            foreach (Player p in pm.players)
            {
                // Skips the owner, teammates and players without a block.
                if (p == null || p == player || p.teamID == player.teamID || p.data == null || p.data.block == null)
                {
                    continue;
                }
                Block b = p.data.block;
                if (bound.ContainsKey(b))
                {
                    continue;
                }
                // Copies the loop variable so each handler keeps its own enemy.
                Player enemy = p;
                Action<BlockTrigger.BlockTriggerType> h = _ => OnEnemyBlock(enemy);
                b.BlockAction += h;
                bound[b] = h;
            }
        }

        private void Unbind()
        {
            foreach (KeyValuePair<Block, Action<BlockTrigger.BlockTriggerType>> kv in bound)
            {
                if (kv.Key != null)
                {
                    kv.Key.BlockAction -= kv.Value;
                }
            }
            bound.Clear();
        }

        private void OnEnemyBlock(Player enemy)
        {
            try
            {
                // No new call is made while one is still armed or the cooldown is running; a
                // frozen owner or a dead enemy is also ignored.
                if (!IsLocal || !Alive || enemy == null || Time.time < readyAt || Armed)
                {
                    return;
                }
                if (enemy.data == null || enemy.data.dead || PbShots.CalledKind < 0 || TimeStop.IsFrozen(player))
                {
                    return;
                }
                // The window is at least 0.3 s, and the cooldown is never shorter than the window:
                // a window of 2 with a cooldown of 1.5 gives 2 s.
                float win = Mathf.Max(0.3f, PbCfg.NlWindow.Value);
                StandGun.Arm(player, PbShots.CalledKind, 1, win);
                readyAt = Time.time + Mathf.Max(win, PbCfg.NlCooldown.Value);
                PbNextLineCall(player.playerID, enemy.playerID, win);
                if (Util.Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(PbNextLineEffect), "PbNextLineCall",
                        player.playerID, enemy.playerID, win);
                }
                PbLog.Once("nextline", "Your Next Line Is: called player " + enemy.playerID + "'s block (shot armed for " +
                    win.ToString("0.#") + "s).");
            }
            catch (Exception ex)
            {
                // Errors are logged here rather than thrown back into the enemy's block event.
                PbLog.WarnOnce("nextline", "Your Next Line Is: " + ex.Message);
            }
        }

        /// <summary>A called shot was fired: cut the bubble short.</summary>
        internal static void NoteCalled(Player p)
        {
            PbNextLineEffect me = p != null ? p.GetComponent<PbNextLineEffect>() : null;
            if (me != null)
            {
                // Min only ever shortens the timer; the bubble then shrinks away over 0.15 s.
                me.showUntil = Mathf.Min(me.showUntil, Time.time + 0.15f);
            }
        }

        /// <summary>Show the owner's speech bubble + the called enemy's marker (runs on everyone).</summary>
        [UnboundRPC]
        public static void PbNextLineCall(int playerID, int enemyID, float seconds)
        {
            Player p = Util.Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead)
            {
                return;
            }
            PbNextLineEffect me = p.GetComponent<PbNextLineEffect>();
            if (me == null)
            {
                return;
            }
            // Set on every machine, so each one draws the bubble for the same window.
            me.showUntil = Time.time + seconds;
            me.calledOn = enemyID;
            // The sound plays even when the owner's body is hidden, but the ring and star do not.
            Sfx.Play("pb_called", 0.75f, 1f);
            if (BodyVisibility.Visible(p))
            {
                Vector2 m = (Vector2)p.transform.position + Vector2.up * 1.8f;
                Fx.Ring(m, 0.3f, 2.4f, new Color(1f, 0.6f, 0.88f, 0.85f), 0.25f);
                Fx.Star(m, 2f, Color.white, 0.2f);
            }
        }

        private void DrawBubble()
        {
            bool on = Alive && Time.time < showUntil && BodyVisibility.Visible(player);
            if (!on)
            {
                Hide();
                return;
            }
            // The bubble and marker are created together on the first show and reused afterwards.
            if (bubble == null)
            {
                Sprite sp = Fx.Sprite("pb_speech", 0.5f, 0.5f) ?? Util.Visuals.GlowSprite;
                bubble = Fx.MakeSprite("SV_PbSpeech", sp, Color.white, 21, null);
                mark = Fx.MakeSprite("SV_PbCallMark", Util.Visuals.StarSprite, new Color(1f, 0.55f, 0.85f, 0.9f), 21, null);
            }
            float now = Time.time;
            float r = Util.Players.Radius(player);
            // Stays at full size until the last 1/6 s, then scales to zero: 0.1 s left gives 0.6.
            float pop = Mathf.Clamp01((showUntil - now) * 6f);  // shrinks away over its last moment
            bubble.enabled = true;
            bubble.transform.position = (Vector2)transform.position +
                new Vector2(r * 1.2f, r * 2.6f + 0.12f * Mathf.Sin(now * 7f));
            float bs = 1.6f * pop * (1f + 0.06f * Mathf.Sin(now * 13f));
            bubble.transform.localScale = new Vector3(bs, bs, 1f);
            // The marker shows only while the called enemy can be found and is visible.
            Player target = Util.Players.ById(calledOn);
            if (target != null && BodyVisibility.Visible(target))
            {
                mark.enabled = true;
                mark.transform.position = (Vector2)target.transform.position +
                    Vector2.up * (Util.Players.Radius(target) * 2.6f);
                float bob = 0.9f + 0.25f * Mathf.Sin(now * 18f);
                mark.transform.localScale = new Vector3(bob, bob, 1f);
                mark.transform.rotation = Quaternion.Euler(0f, 0f, now * 120f);
            }
            else
            {
                mark.enabled = false;
            }
        }

        private void Hide()
        {
            if (bubble != null)
            {
                bubble.enabled = false;
            }
            if (mark != null)
            {
                mark.enabled = false;
            }
        }

        private void OnDisable()
        {
            Hide();
        }

        private void OnDestroy()
        {
            Unbind();
            // Only the owner's machine armed the gun, so only it disarms.
            if (IsLocal && PbShots.CalledKind >= 0)
            {
                StandGun.Disarm(player, PbShots.CalledKind);
            }
            All.Remove(this);
            if (bubble != null)
            {
                Destroy(bubble.gameObject);
            }
            if (mark != null)
            {
                Destroy(mark.gameObject);
            }
        }
    }
}
