/*
 * The Fool. On the owner's client, holding jump while falling in the air turns on a glide through
 * ScMove and tells every client. Each client then fades flapping sand wings and sand trails in and
 * out in LateUpdate. A block raises a sand wall guard across the aim direction, on its own
 * cooldown. Both actions stop once The Fool is evolved. Disabling or destroying the card ends the
 * glide, and destroying it also unhooks the block and removes the wings.
 */
using System.Collections.Generic;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.Stardust
{
    public class ScTheFool : Technique
    {
        internal static readonly List<ScTheFool> All = new List<ScTheFool>();

        /// <summary>
        /// gliding is the owner's decision. showWings is set on every client by the RPC.
        /// </summary>
        private bool gliding;
        private bool showWings;
        private float wingAlpha;
        private float clock;
        private float sandTimer;
        /// <summary>
        /// starts at -10 so the first block passes the 0.1 s guard.
        /// </summary>
        private float lastBlock = -10f; // block event self-guard
        private float wallReadyAt;

        private Block boundBlock;

        private SpriteRenderer wingL, wingR;

        protected override void Awake() { base.Awake(); All.Add(this); }

        // a block raises a sand wall in the aim direction, on its own cooldown
        private void Start()
        {
            boundBlock = data != null ? data.block : null;
            if (boundBlock != null) boundBlock.BlockAction += OnBlockAction;
        }

        internal static void RearmAll() { foreach (var f in All) if (f != null) f.wallReadyAt = 0f; }

        private void OnBlockAction(BlockTrigger.BlockTriggerType trigger)
        {
            try
            {
                // repeat block events within 0.1 s are dropped. The stamp is taken before the
                // owner check.
                if (Cine.Now - lastBlock < 0.1f) return;
                lastBlock = Cine.Now;
                if (!IsLocal || !Alive || StandRules.Evolved(player, "The Fool")) return;
                if (TimeStop.IsFrozen(player) || Cine.Now < wallReadyAt) return;
                wallReadyAt = Cine.Now + Mathf.Clamp(ScCfg.FoWallCooldown.Value, 0.5f, 7f);
                Vector2 aim = AimOwner();
                Vector2 finger = transform.position;
                float range;
                Vector2 point, spanDir;
                range = CastTerrain(finger, aim, 1.9f, out spanDir);
                // the wall sits 0.2 short of the cast result but never closer than 0.9. A result
                // of 1.5 places it at 1.3, and 0.5 still places it at 0.9.
                point = finger + aim * Mathf.Max(0.9f, range - 0.2f);
                // perpendicular to aim, half the clamped length on each side. A length of 4 spans
                // 2 units either way from point.
                Vector2 span = new Vector2(-aim.y, aim.x) * Mathf.Clamp(ScCfg.FoWallLength.Value, 1f, 8f) * 0.5f;
                float seconds = Mathf.Clamp(ScCfg.FoWallSeconds.Value, 0.3f, 5f);
                ScGuard.Begin(player, ScGuard.Wall, point - span, point + span, 0.45f, 0f, seconds);
                ScLog.Once("fool_wall", $"The Fool raised a sand wall for the first time ({seconds:0.0}s).");
            }
            catch (System.Exception e) { ScLog.Warn("fool_wall", "The Fool wall: " + e.Message); }
        }

        private void Update()
        {
            // errors are logged, not thrown, so a failure doesn't escape the per-frame Update.
            try { if (IsLocal) DecideGlide(); }
            catch (System.Exception e) { ScLog.Warn("fool", "The Fool glide: " + e.Message); }
        }

        private void DecideGlide()
        {
            bool want = false;
            if (Alive && data.input != null && data.playerVel != null && !data.isGrounded
                && data.input.jumpIsPressed && !data.isStunned && !TimeStop.IsFrozen(player)
                && !StandRules.Evolved(player, "The Fool") && ScNet.VelocityField != null)
            {
                // velocity is read through a reflected field, which is why a null VelocityField
                // disables gliding.
                var v = (Vector2)ScNet.VelocityField.GetValue(data.playerVel);
                // start when falling; keep gliding through near-zero vertical speed
                want = v.y < -0.5f || gliding && v.y < 1f;
            }
            // only changes are applied and broadcast, not every frame.
            if (want == gliding) return;
            gliding = want;
            ScMove.SetGlide(player, want);
            ScFoolGlideRpc(player.playerID, want);
            if (Players.Networked)
                UnboundLib.NetworkingManager.RPC_Others(typeof(ScTheFool), nameof(ScFoolGlideRpc),
                    player.playerID, want);
            if (want) ScLog.Once("fool_glide", "The Fool glide started for the first time.");
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void ScFoolGlideRpc(int playerID, bool on)
        {
            var p = Players.ById(playerID);
            var f = p != null ? p.GetComponent<ScTheFool>() : null;
            if (f == null) return;
            // sound and clip play only on the switch to on. The clip is cancelled only if glide is
            // still the one playing.
            if (on && !f.showWings)
            {
                Sfx.Play("sc_sand", 0.7f, 1f, 0f);
                StandSpirit.Play(p, "glide", 4f);
            }
            else if (!on && f.showWings && StandSpirit.IsPlaying(p, "glide"))
            {
                StandSpirit.Of(p)?.Cancel();
            }
            f.showWings = on;
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            clock += dt;
            bool show = showWings && player != null && BodyVisibility.Visible(player);
            // fades in over about 1/6 s and out over 1/4 s.
            wingAlpha = Mathf.MoveTowards(wingAlpha, show ? 1f : 0f, dt * (show ? 6f : 4f));
            // wings are built the first time they need to show, then kept and faded.
            if (wingAlpha <= 0.001f && wingL == null) return;
            if (wingL == null) BuildWings();

            // flaps ±14 degrees around 18, one cycle roughly every 1.26 s.
            float flap = Mathf.Sin(clock * 5f) * 14f;
            float scale = 1.6f;
            Color wc = ScColors.A(ScColors.Sand, 0.9f * wingAlpha);
            wingL.transform.localPosition = new Vector3(-0.15f, 0.25f, 0f);
            wingR.transform.localPosition = new Vector3(0.15f, 0.25f, 0f);
            wingR.transform.localRotation = Quaternion.Euler(0f, 0f, 18f + flap);
            wingL.transform.localRotation = Quaternion.Euler(0f, 0f, -(18f + flap));
            wingR.transform.localScale = new Vector3(scale, scale, 1f);
            // the negative x scale mirrors the left wing.
            wingL.transform.localScale = new Vector3(-scale, scale, 1f);
            wingL.color = wingR.color = wc;

            if (wingAlpha < 0.5f || !show) return;
            sandTimer -= dt;
            if (sandTimer <= 0f)
            {
                // sand falls from near the body every 0.03 s while the wings are at least half
                // visible.
                sandTimer = 0.03f;
                Fx.Spark((Vector2)player.transform.position + new Vector2(Random.Range(-1.4f, 1.4f), Random.Range(0f, 0.6f)),
                    new Vector2(Random.Range(-1f, 1f), -Random.Range(2f, 5f)), 0.12f, ScColors.A(ScColors.Sand, 0.8f), 0.4f, 12);
            }
        }

        private void BuildWings()
        {
            wingL = ScSprites.Make("FoolWingL", ScSprites.SandWing, Color.clear, 4, transform);
            wingR = ScSprites.Make("FoolWingR", ScSprites.SandWing, Color.clear, 4, transform);
            BodyVisibility.SortWithBody(player, wingL, true);
            BodyVisibility.SortWithBody(player, wingR, true);
        }

        private void OnDisable()
        {
            // turns the movement glide off so it doesn't outlive the card.
            if (gliding && player != null) ScMove.SetGlide(player, false);
            gliding = false;
            showWings = false;
            wingAlpha = 0f;
        }

        internal static void ResetAll()
        {
            // walks active components in the scene, not All, and leaves ScMove and the wings
            // untouched.
            foreach (var f in Object.FindObjectsOfType<ScTheFool>())
            { f.gliding = false; f.showWings = false; }
        }

        private void OnDestroy()
        {
            All.Remove(this);
            if (boundBlock != null) boundBlock.BlockAction -= OnBlockAction;
            boundBlock = null;
            if (player != null) { ScMove.SetGlide(player, false); ScGuard.ClearPlayer(player); }
            // the wings are child objects, so they are destroyed here explicitly.
            if (wingL != null) Destroy(wingL.gameObject);
            if (wingR != null) Destroy(wingR.gameObject);
        }
    }
}
