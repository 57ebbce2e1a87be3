/*
 * Implements the Sex Pistols block and shot behaviour. On block, OnBlock checks that the owner has
 * live bullets. It then runs GwPassRpc on every client, which hands the newest bullets a damage
 * boost through GwKickedBullet. For firing, BeforeShot and AfterShot wrap each shot. They share
 * the armedBefore flag, so they must be called in that order for the same player. BeforeShot arms
 * the registered Pistol kind while the `away` timestamps leave a pistol ready. AfterShot adds a
 * recharge timestamp once the armed round is spent. OnPistolBullet runs on each Pistol round. It
 * attaches the kick component and calls NoteKick, which drives the separate per-bead timers that
 * LateUpdate draws as a cylinder above the player.
 */
using System;
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Util;
using StandverseCards.Cutscene;
using StandverseCards.Cards;

namespace StandverseCards.Sections.GoldenWind
{
    /// <summary>
    /// Sex Pistols: blocking passes your newest shots in flight with boosted damage; firing
    /// kicks Pistol rounds drawn from a recharging cylinder.
    /// </summary>
    public class GwSexPistols : GwBlockTechnique
    {
        /// <summary>
        /// Stays -1 until RegisterKind runs. Until then, BeforeShot arms nothing.
        /// </summary>
        internal static int PistolKind = -1;

        protected override void OnBlock()
        {
            // No pass while acting is blocked, while on cooldown, or once the stand has evolved.
            if (!CanAct || !Ready || StandRules.Evolved(player, "Sex Pistols")) return;
            int limit = Mathf.Clamp(GwCfg.SpPassMax.Value, 1, 12);
            int available = 0;
            foreach (Bullets.Entry e in Bullets.AllNoCopy())
                if (e.Owner == player && e.Go != null && e.Move != null && e.Go.activeInHierarchy) available++;
            // With no live bullets, a small brass ring shows and the cooldown is not spent.
            if (available <= 0)
            {
                Fx.Ring(player.transform.position, 0.3f, 1.2f, GwColors.A(GwColors.Brass, 0.5f), 0.2f);
                return;
            }
            // The pass is run locally and then sent to the others. Each client recounts the
            // bullets it can see itself.
            GwPassRpc(player.playerID, limit);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GwSexPistols), nameof(GwPassRpc), player.playerID, limit);
            StartCooldown(GwCfg.SpPassCooldown.Value);
            // The logged count is the smaller of the live bullet count and the limit. For example,
            // 5 live bullets with a limit of 3 logs 3.
            GwLog.Once("sp_pass", "Sex Pistols passed " + Mathf.Min(available, limit) + " shots in flight (player " + player.playerID + ").");
        }

        /// <summary>
        /// An Unbound RPC entry point. It runs on every client for the same owner and limit.
        /// </summary>
        [UnboundLib.Networking.UnboundRPC]
        public static void GwPassRpc(int ownerID, int max)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead) return;
            try
            {
                var all = new List<Bullets.Entry>();
                foreach (Bullets.Entry e in Bullets.AllNoCopy())
                    if (e.Owner == owner && e.Go != null && e.Move != null && e.Go.activeInHierarchy) all.Add(e);
                // Sorting by Born in descending order puts the newest shots first, so those are
                // the ones passed.
                all.Sort((Bullets.Entry a, Bullets.Entry b2) => b2.Born.CompareTo(a.Born));
                // The multiplier is 1 plus the clamped bonus. For example, SpPassDamage 0.5 gives
                // 1.5, and any bonus above 2 is capped at 3.
                float scale = 1f + Mathf.Clamp(GwCfg.SpPassDamage.Value, 0f, 2f);
                for (int i = 0; i < all.Count && i < Mathf.Clamp(max, 1, 12); i++)
                {
                    GameObject bullet = all[i].Go;
                    // An existing GwKickedBullet is reused, so a bullet passed twice keeps one
                    // router.
                    var router = bullet.GetComponent<GwKickedBullet>() ?? bullet.AddComponent<GwKickedBullet>();
                    router.Pass(owner, scale);
                }
                StandSpirit.Play(owner, "pass", 0.55f);
                Sfx.Play("gw_kick", 0.6f, 0.9f);
            }
            catch (Exception ex) { GwLog.Warn("Pistols pass", ex); }
        }

        internal static void RegisterKind()
        {
            PistolKind = StandGun.Register(new StandGun.Kind
            {
                Name = "Pistol Kick",
                Glow = GwColors.A(GwColors.Brass, 0.55f), GlowSize = 0.7f,
                OnBullet = OnPistolBullet
            });
        }

        internal static int Pistols => Mathf.Clamp(GwCfg.SpPistols.Value, 1, 12);

        internal static int RelayCopies(Player p)
        {
            // Bullet Relay copies count up to BrMaxCopies. A negative setting makes that cap 0.
            return Mathf.Clamp(Copies.Of<GwBulletRelay>(p), 0, Mathf.Max(0, GwCfg.BrMaxCopies.Value));
        }

        internal static float Recharge(Player p)
        {
            // Each relay copy multiplies the recharge by a factor clamped to 0.2–1, with an
            // overall floor of 0.2 seconds. For example, 3 seconds at 0.8 with 2 copies gives 3 ×
            // 0.64 = 1.92 seconds.
            return Mathf.Max(0.2f, GwCfg.SpRecharge.Value * Mathf.Pow(Mathf.Clamp(GwCfg.BrRechargePerCopy.Value, 0.2f, 1f), RelayCopies(p)));
        }

        internal static int ExtraKicks(Player p)
        {
            return RelayCopies(p) * Mathf.Max(0, GwCfg.BrKicksPerCopy.Value);
        }

        private int PistolsReady
        {
            get
            {
                float now = Cine.Now;
                // Expired timestamps are purged first, so the list only holds pistols still
                // reloading.
                away.RemoveAll(t => t <= now);
                // For example, 6 pistols with 2 still reloading leaves 4 ready. The count never
                // goes below 0.
                return Mathf.Max(0, Pistols - away.Count);
            }
        }

        /// <summary>Before every shot: arms a Pistol round when one is ready.</summary>
        internal static void BeforeShot(Player p)
        {
            GwSexPistols me = p.GetComponent<GwSexPistols>();
            if (me == null) return;
            // Cleared on every call, so AfterShot only reacts to shots this call armed or found
            // armed.
            me.armedBefore = false;
            if (PistolKind < 0 || !GwOwn.Alive(p) || TimeStop.IsFrozen(p) || StandRules.Evolved(p, "Sex Pistols")) return;
            // Let a Pistol round that is already armed fire first.
            if (StandGun.IsArmed(p, PistolKind)) { me.armedBefore = true; return; }
            // When IsArmed(p, -1) is true, the method returns with the flag cleared, and AfterShot
            // ignores this shot.
            if (StandGun.IsArmed(p, -1)) return;
            // A formation never waits on the cylinder.
            if (p.GetComponent<GwFormation>() == null && me.PistolsReady <= 0) return;
            // Arms exactly one Pistol round, as the later ShotsLeft check expects.
            StandGun.Arm(p, PistolKind, 1, 30f);
            me.armedBefore = true;
        }

        /// <summary>After every shot: a pistol that was just loaded has left, so it recharges.</summary>
        internal static void AfterShot(Player p, bool fired)
        {
            GwSexPistols me = p.GetComponent<GwSexPistols>();
            if (me == null || !me.armedBefore) return;
            me.armedBefore = false;
            // Recharge starts only when the shot fired and no Pistol round is left armed.
            if (!fired || StandGun.ShotsLeft(p, PistolKind) > 0) return;
            if (p.GetComponent<GwFormation>() == null)
                me.away.Add(Cine.Now + Recharge(p));
            GwLog.Once("sp_kick", "Sex Pistols kicked a shot (player " + p.playerID + ", " + me.PistolsReady + " Pistols left).");
        }

        /// <summary>
        /// Runs on every Pistol round: it kicks once, plus the extra kicks from Bullet Relay.
        /// </summary>
        private static void OnPistolBullet(GameObject bullet, Player owner)
        {
            if (bullet == null || owner == null) return;
            bool formation = owner.GetComponent<GwFormation>() != null;
            var kick = bullet.GetComponent<GwKickedBullet>() ?? bullet.AddComponent<GwKickedBullet>();
            // Each Pistol round kicks once, plus the Bullet Relay extras.
            kick.Init(owner, 1 + ExtraKicks(owner), false);
            // Formation pistols don't use the cylinder beads.
            if (formation) return;
            var me = owner.GetComponent<GwSexPistols>();
            if (me != null) me.NoteKick(bullet.transform.position);
        }

        /// <summary>One bead of the cylinder goes away per kick and reloads.</summary>
        internal void NoteKick(Vector2 at)
        {
            // The bead arrays do not exist until the cylinder has been shown once. Until then,
            // kicks leave no bead timers.
            if (beads == null || beadAway == null) return;
            float now = Cine.Now;
            for (int i = 0; i < beads.Length; i++)
            {
                // The first loaded bead is marked away. If every bead is reloading, the kick
                // changes nothing.
                if (beadAway[i] > now) continue;
                beadAway[i] = now + Recharge(player);
                // The drum turns one chamber with every round fired.
                spinTo -= Mathf.PI * 2f / beads.Length;
                return;
            }
        }

        internal override void ResetForPoint()
        {
            base.ResetForPoint();
            // Between points, all pistols and beads return loaded and any pending arm flag is
            // dropped.
            away.Clear();
            armedBefore = false;
            if (beadAway != null)
                for (int i = 0; i < beadAway.Length; i++) beadAway[i] = 0f;
        }

        // ------- cylinder -------

        private readonly List<float> away = new List<float>();
        /// <summary>
        /// Set by BeforeShot and read by AfterShot for the same shot.
        /// </summary>
        private bool armedBefore;
        private GameObject root;
        private SpriteRenderer[] beads;
        private SpriteRenderer[] cores;
        private SpriteRenderer drum;
        /// <summary>
        /// Cine time at which each bead reloads. A value at or below the current time means the
        /// bead is loaded.
        /// </summary>
        private float[] beadAway;
        private float spin;
        /// <summary>
        /// spin eases toward this target angle, so the drum turns smoothly.
        /// </summary>
        private float spinTo;

        private void LateUpdate()
        {
            try
            {
                bool on = player != null && BodyVisibility.Visible(player) && !StandRules.Evolved(player, "Sex Pistols");
                // The cylinder is built the first time it needs to be shown.
                if (root == null)
                {
                    if (!on) return;
                    BuildBeads();
                }
                if (root.activeSelf != on) root.SetActive(on);
                if (!on) return;
                if (!TimeStop.IsFrozen(player))
                    spin = Mathf.Lerp(spin, spinTo, 1f - Mathf.Exp(-14f * Time.deltaTime));
                float r = Players.Radius(player);
                // The cylinder sits 0.55 units above the top of the player's body.
                Vector2 c = (Vector2)player.transform.position + Vector2.up * (r + 0.55f);
                root.transform.position = c;
                drum.transform.localScale = new Vector3(0.62f, 0.62f, 1f);
                drum.color = new Color(0.16f, 0.13f, 0.1f, 0.55f);
                // Beads that kicked recover WHERE THEY SIT: each one fades back in at its
                // own place on the drum, so the reload reads as a chamber filling back up.
                float now = Cine.Now;
                for (int i = 0; i < beads.Length; i++)
                {
                    // With no spin, the π/2 offset puts bead 0 at the top. The beads are spread
                    // evenly around a ring of radius 0.2.
                    float ang = spin + Mathf.PI * 0.5f + (Mathf.PI * 2f * i) / beads.Length;
                    Vector2 at = c + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * 0.2f;
                    bool loaded = beadAway[i] <= now;
                    beads[i].transform.position = at;
                    beads[i].transform.localScale = new Vector3(0.14f, 0.14f, 1f);
                    beads[i].color = loaded ? GwColors.A(GwColors.Brass, 0.9f) : new Color(0.25f, 0.2f, 0.16f, 0.8f);
                    // The shine dot sits slightly up and to the left of its bead and shows only
                    // while the bead is loaded.
                    cores[i].transform.position = at + new Vector2(-0.015f, 0.015f);
                    cores[i].transform.localScale = new Vector3(0.05f, 0.05f, 1f);
                    cores[i].color = new Color(1f, 0.95f, 0.8f, loaded ? 0.7f : 0f);
                }
            }
            catch (Exception ex) { GwLog.Warn("Pistol cylinder", ex); }
        }

        private void BuildBeads()
        {
            root = new GameObject("SV_GwPistolCylinder");
            // The bead count is read from Pistols once, at build time.
            int n = Pistols;
            beads = new SpriteRenderer[n];
            cores = new SpriteRenderer[n];
            beadAway = new float[n];
            drum = Fx.MakeSprite("SV_GwPistolDrum", Util.Visuals.DotSprite, Color.clear, 18, root.transform);
            for (int i = 0; i < n; i++)
            {
                beads[i] = Fx.MakeSprite("SV_GwPistolChamber", Util.Visuals.DotSprite, Color.clear, 19, root.transform);
                cores[i] = Fx.MakeSprite("SV_GwPistolShine", Util.Visuals.DotSprite, Color.clear, 20, root.transform);
            }
        }

        /// <summary>
        /// Hides the cylinder with the component.
        /// </summary>
        private void OnDisable() { if (root != null) root.SetActive(false); }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The root has no parent, so it is not removed with the player and has to be destroyed
            // here.
            if (root != null) Destroy(root);
        }
    }
}
