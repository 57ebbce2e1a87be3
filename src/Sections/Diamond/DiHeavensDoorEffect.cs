/*
 * Opens a nearby foe when either of two triggers fires on the owner's own client. Every third
 * frame the nearest foe within a radius is checked, and a block checks the nearest foe within a
 * separate, clamped range. Both triggers go through Open, which starts one shared cooldown and
 * runs DiHdOpen locally, sends it to the other clients when networked, and then calls DiNet.Damage
 * and DiNet.Launch. DiHdOpen runs on every client: it adds silence, plays the stand's pose or
 * strike, and starts or extends a DiBookFx; the flash, pages and sound follow only if the foe is
 * visible. RearmAll zeroes every cooldown.
 */
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnityEngine;
using Random = UnityEngine.Random;

namespace StandverseCards.Sections.Diamond
{
    /// <summary>
    /// Heaven's Door — opening a foe like a book (once per cooldown).
    ///
    /// A foe that comes close to the owner, or the nearest foe within block
    /// range when the owner blocks, is opened: damaged, flung, silenced, and
    /// a book with ink pouring down him is shown while pages scatter.
    /// </summary>
    public class DiHeavensDoorEffect : BlockTechnique
    {
        /// <summary>
        /// Both triggers share this one cooldown, so an open from either trigger holds back the
        /// other as well.
        /// </summary>
        private float readyAt;

        internal static void RearmAll()
        {
            foreach (var c in Object.FindObjectsOfType<DiHeavensDoorEffect>())
                c.readyAt = 0f;
        }

        // -- close: a foe near the owner is opened ----------------------------

        private void Update()
        {
            // The frame-count test means the proximity scan runs on only one frame in three.
            if (!IsLocal || !Alive || Cine.Now < readyAt || Time.frameCount % 3 != 0) return;
            if (StandRules.Evolved(player, "Heaven's Door") || !DiAim.CanAct(player)) return;
            var gp = (Vector2)transform.position;
            var foe = DiAim.Nearest(player, gp, Mathf.Max(1f, DiCfg.HdRadius.Value), true);
            if (foe == null) return;
            Open(foe, false);
        }

        // -- block: the nearest foe within block range is opened --------------

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Cine.Now < readyAt) return;
            if (StandRules.Evolved(player, "Heaven's Door") || TimeStop.IsFrozen(player)) return;
            float range = Mathf.Clamp(DiCfg.HdBlockRange.Value, 0f, 25f);
            // The range is clamped to 0–25, and a configured range of zero or less turns off the
            // block trigger altogether.
            if (range <= 0f) return;
            var foe = StandTargets.Nearest(player, (Vector2)transform.position, range, true);
            if (foe == null) return;
            Open(foe, true);
        }

        private void Open(Player foe, bool ranged)
        {
            var gp = (Vector2)transform.position;
            // The cooldown has a floor of one second: a configured 0.2 still gives 1s.
            readyAt = Cine.Now + Mathf.Max(1f, DiCfg.HdCooldown.Value);
            float silence = Mathf.Clamp(DiCfg.HdSilence.Value, 0f, 4f);
            DiHdOpen(player.playerID, foe.playerID, silence, ranged);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiHeavensDoorEffect), nameof(DiHdOpen),
                    player.playerID, foe.playerID, silence, ranged);
            var dir = (Vector2)foe.transform.position - gp;
            // A foe within 0.1 units (a squared length of 0.01) falls back to a direction of
            // straight right, so normalizing never meets a near-zero vector.
            dir = dir.sqrMagnitude > 0.01f ? dir.normalized : Vector2.right;
            DiNet.Damage(player, foe, dir, Mathf.Max(0f, DiCfg.HdDamage.Value) * DiAim.Scale(player));
            // The fling direction tilts upward: a direction of (1,0) becomes (1,0.7) normalized,
            // about (0.82,0.57), and is then scaled by HdFling.
            DiNet.Launch(foe, (dir + Vector2.up * 0.7f).normalized * Mathf.Max(0f, DiCfg.HdFling.Value), 0.6f);
            DiLog.Once(ranged ? "hd_block" : "hd",
                $"Heaven's Door: first page opened on player {foe.playerID} ({(ranged ? "block" : "close")}, silence {silence:0.0}s).");
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void DiHdOpen(int ownerID, int targetID, float silence, bool ranged)
        {
            var foe = Players.ById(targetID);
            if (foe == null || foe.data == null || foe.data.dead) return;
            try
            {
                // A throw from the silence call is logged and caught, so the pose, book and
                // effects below still run.
                if (silence > 0f && foe.data.silenceHandler != null)
                    foe.data.silenceHandler.RPCA_AddSilence(silence);
            }
            catch (System.Exception e) { DiLog.Warn("hd_silence", $"Heaven's Door silence: {e.Message}"); }
            var owner = Players.ById(ownerID);
            var os = StandSpirit.Of(owner);
            // a block plays the stand's "write" pose; otherwise (or without
            // the pose) the stand strikes at the foe
            if (!(owner != null && ranged && StandSpirit.Play(owner, "write", 0.6f,
                foe.transform.position - owner.transform.position, foe)))
                if (os != null) os.StrikeAt(foe, 0.30f);
            ((foe.GetComponent<DiBookFx>() ?? foe.gameObject.AddComponent<DiBookFx>()))
                .Open(Mathf.Max(0.6f, silence));
            // The book was attached with a window of at least 0.6s, even when silence is 0. It is
            // attached before this check, so a hidden foe still carries it; only the flash, pages
            // and sound are skipped.
            if (!BodyVisibility.Visible(foe)) return;
            var at = (Vector2)foe.transform.position;
            Fx.Flash(at, 2.8f, DiColors.A(DiColors.Paper, 0.85f), 0.18f);
            // pages scattered
            var page = Fx.Sprite("di_page");
            // Nine pages are thrown upward at speeds of 2–7. Sparks take their place when the page
            // sprite is missing.
            for (int i = 0; i < 9; i++)
            {
                var vel = new Vector2(Random.Range(-5f, 5f), Random.Range(2f, 7f));
                if (page != null)
                    Fx.Drift(page, at, vel, Random.Range(0.45f, 0.70f), Color.white, Random.Range(0.6f, 0.9f),
                        Random.Range(-360f, 360f), 18);
                else Fx.Spark(at, vel, 0.20f, DiColors.Paper, 0.6f, 17);
            }
            Sfx.Play("di_page", 0.85f, Random.Range(0.95f, 1.05f));
        }
    }
}
