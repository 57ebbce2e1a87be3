/*
 * Turns a block made while grounded into a timed armour window, books every deflected hit into a
 * running total, and releases that total as an area burst when the window closes. OnBlock runs on
 * the owner, and SbTcArmor runs locally and on each peer; wherever the component exists, SbTcArmor
 * sets the window's end and zeroes the total. Absorb adds to the total, and Update watches Armored
 * each frame. On the owner only, Update fires Burst when Armored turns from true to false; Burst
 * applies damage and knock, then SbTcBurst draws the ring for everyone. ResetPoint and OnDisable
 * clear the window and total so nothing carries over.
 */
using System;
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Random = UnityEngine.Random;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.SteelBallRun
{
    // "20th Century Boy": a block made while grounded pins a short armour on the carrier.
    // Everything deflected while it is on is booked, and the instant the armour ends it is driven
    // back out as a ring around him: a share of the booked amount (capped) as damage to each foe
    // inside, plus a knock-up for those not blocking. Once evolved, the technique no longer fires.
    public class SbTwentiethBoyEffect : BlockTechnique, ISbReset
    {
        private float readyAt;
        private float armorUntil;
        private float absorbed;                          // the deflected hits, booked until the armour ends
        private float sparkTimer;
        private bool wasArmored;

        /// <summary>
        /// Goes false either when the clock passes armorUntil or as soon as the player evolves; in
        /// both cases Update sees the edge and the owner bursts.
        /// </summary>
        internal bool Armored => Cine.Now < armorUntil && !StandRules.Evolved(player, "20th Century Boy");
        protected override void Awake() { base.Awake(); SbGuard.Live++; SbResets.All.Add(this); }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            SbGuard.Live--;
            SbResets.All.Remove(this);
        }

        private void OnDisable() { armorUntil = 0f; wasArmored = false; absorbed = 0f; }
        /// <summary>
        /// Only a battle start clears the cooldown; a point reset drops the armour and its booked
        /// total but keeps readyAt.
        /// </summary>
        public void ResetPoint(bool battleStart) { armorUntil = 0f; wasArmored = false; absorbed = 0f; if (battleStart) readyAt = 0f; }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Cine.Now < readyAt || TimeStop.IsFrozen(player)) return;
            if (StandRules.Evolved(player, "20th Century Boy")) return; // set in stone
            if (!data.isGrounded) return; // standing in place to defend — airborne, a block is just a block
            float armor = Mathf.Clamp(SbP7Cfg.TcArmor.Value, 0.2f, 3.0f);
            // The cooldown is counted from the armour's start and includes its length: with armour
            // 1.5s and cooldown 4s, the next armour is possible 5.5s later, which is 4s after the
            // burst.
            readyAt = Cine.Now + Mathf.Max(0.5f, SbP7Cfg.TcCooldown.Value) + armor;
            SbTcArmor(player.playerID, armor);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbTwentiethBoyEffect), nameof(SbTcArmor), player.playerID, armor);
            SbHold.Start(player, SbHold.Root, armor, default);
            SbLog.Once("tc_armor", $"20th Century Boy: armour on ({armor:0.0}s).");
        }

        // Our enemies' blows land on us — booked instead of dealt.
        internal void Absorb(float amount, Vector2 at)
        {
            // Negative amounts are clamped to zero, so the booked total can only grow within one
            // window.
            absorbed += Mathf.Max(0f, amount);
            if (!BodyVisibility.Visible(player)) return;
            Fx.Sparks(at, (at - (Vector2)transform.position).normalized, 90f, 5, 3f, 8f, SbColors.A(SbColors.Armor, 0.9f), 0.2f, 0.09f);
            float r = Players.Radius(player);
            Fx.Ring(transform.position, r * 1.4f, r * 2.4f, SbColors.A(SbColors.Armor, 0.7f), 0.2f);
            Sfx.Play("sb_clank", 0.55f, Random.Range(0.92f, 1.08f));
        }

        // ---- the turtle: stand your ground, collect the bill ----

        private void Update()
        {
            if (data == null) return;
            bool armored = Armored;
            if (armored) ArmorFx();
            // Edge detection depends on wasArmored being written after this check. Only the owner
            // bursts, so the damage is dealt once even though peers also see the edge.
            if (wasArmored && !armored && IsLocal && Alive) Burst();
            wasArmored = armored;
        }

        private void ArmorFx()
        {
            sparkTimer -= Time.deltaTime;
            if (sparkTimer > 0f || !BodyVisibility.Visible(player)) return;
            sparkTimer = 0.12f;
            float r = Players.Radius(player);
            Fx.Spark((Vector2)transform.position + Vector2.down * r + new Vector2(Random.Range(-r, r), 0f),
                Vector2.up * 1.5f, 0.12f, SbColors.A(SbColors.Armor, 0.7f), 0.3f, 17);
        }

        private void Burst()
        {
            // The burst is a share of the total, capped. For example, absorbed 40 at share 0.5
            // with cap 30 gives 20; absorbed 100 gives 50, which is capped to 30. A cap at or
            // below zero means no damage.
            float damage = Mathf.Min(absorbed * Mathf.Clamp(SbP7Cfg.TcBurstShare.Value, 0f, 2f),
                Mathf.Max(0f, SbP7Cfg.TcBurstCap.Value));
            float radius = Mathf.Clamp(SbP7Cfg.TcRadius.Value, 1f, 12f);
            float knock = Mathf.Clamp(SbP7Cfg.TcKnock.Value, 0f, 40f);
            Vector2 o = transform.position;
            int hits = 0;
            PlayerManager pm = PlayerManager.instance;
            if (pm != null && pm.players != null)
            {
                foreach (Player p in pm.players)
                {
                    if (!SbAim.IsEnemy(player, p)) continue;
                    Vector2 d = (Vector2)p.transform.position - o;
                    if (d.magnitude > radius + Players.Radius(p)) continue;
                    // Adds an upward bias to the push. A foe standing on the carrier, less than
                    // 0.1 units away, is pushed straight up instead.
                    Vector2 dir = (d.sqrMagnitude > 0.01f ? d.normalized : Vector2.up) + Vector2.up * 0.5f;
                    bool blocking = SbAim.Blocking(p);
                    // A burst of 0.5 or less deals no damage. Blocking foes still take the damage
                    // but get no knock, and every foe in the radius counts as a hit either way.
                    if (damage > 0.5f) SbNet.Damage(player, p, damage, dir, false);
                    if (!blocking && knock > 0f) SbNet.Knock(p, dir.normalized * knock, true, 0.35f);
                    hits++;
                }
            }
            // Peers receive the raw booked total, not the damage, because the visuals scale from
            // it. The total is zeroed only after the RPC and the log have read it.
            SbTcBurst(player.playerID, radius, absorbed);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbTwentiethBoyEffect), nameof(SbTcBurst), player.playerID, radius, absorbed);
            SbLog.Once("tc_burst", $"20th Century Boy: armour off, absorbed {absorbed:0}, burst {damage:0} on {hits} foe(s).");
            absorbed = 0f;
        }

        [UnboundRPC]
        public static void SbTcArmor(int ownerID, float seconds)
        {
            Player p = Players.ById(ownerID);
            if (p == null || p.data == null || p.data.dead) return;
            var fx = p.GetComponent<SbTwentiethBoyEffect>();
            if (fx != null)
            {
                fx.armorUntil = Cine.Now + seconds; fx.absorbed = 0f;
                // Peers copy the owner's cooldown so their readyAt matches; the owner set its own
                // in OnBlock.
                if (!Players.IsLocal(p.data)) fx.readyAt = Cine.Now + Mathf.Max(0.5f, SbP7Cfg.TcCooldown.Value) + seconds;
            }
            StandSpirit.Play(p, "armor", seconds);
            if (!BodyVisibility.Visible(p)) return;
            Vector2 c = (Vector2)p.transform.position; float r = Players.Radius(p);
            Fx.Flash(c, r * 3f, SbColors.A(SbColors.Armor, 0.75f), 0.2f);
            Fx.Ring(c, r * 3f, r * 1.2f, SbColors.A(SbColors.Armor, 0.9f), 0.25f);
            Sfx.Play("sb_clank", 0.9f, 0.8f);
        }

        [UnboundRPC]
        public static void SbTcBurst(int ownerID, float radius, float absorbed)
        {
            Player p = Players.ById(ownerID);
            if (p == null || !BodyVisibility.Visible(p)) return;
            Vector2 c = (Vector2)p.transform.position; float r = Players.Radius(p);
            Vector2 feet = c + Vector2.down * r;
            // The visual strength n runs from 0 to 1. For example, absorbed 30 gives n = 0.5,
            // which makes 15 sparks and an upward shake of 0.9; any total of 60 or more saturates.
            float n = Mathf.Clamp01(absorbed / 60f);
            Fx.Ring(c, 0.4f, radius, SbColors.A(SbColors.Armor, 0.85f), 0.3f);
            Fx.Flash(feet, radius * (0.8f + 0.6f * n), SbColors.A(new Color(0.85f, 0.75f, 0.55f), 0.6f), 0.22f);
            Fx.Sparks(feet, Vector2.up, 160f, 10 + (int)(10f * n), 6f, 16f, SbColors.A(new Color(0.8f, 0.7f, 0.5f), 0.9f), 0.35f, 0.14f);
            Fx.Shake(Vector2.up * (0.5f + 0.8f * n));
            Sfx.Play("sb_quake", 0.85f, 1f - 0.15f * n);
        }
    }
}
