using UnityEngine;

namespace StandverseCards.Sections.StandFusion
{
    /* Kyber Rapier (lunge): jump again mid-air to burst forward. The lunge goes along where you
       are pressing, or toward your aim if you are not pressing anything. The thrusts run as a
       stand rush while the body dashes, and a kyber beam follows late in the lunge. */

    public class SfKyberEffect : SfTechnique
    {
        private int lastJumpFrame = -1;
        private PlayerJump boundJump;
        private float waveAt = -1f;
        private Vector2 waveDir;

        protected override void Start()
        {
            base.Start();
            BindJump();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            boundJump = null;
            // A lunge is only motion, so leaving the cardstack ends it.
            SfMove.EndDash(player);
        }

        /// <summary>
        /// Cleared here as well as on destroy, so a disabled effect cannot resume a half-done dash
        /// or fire a pending beam.
        /// </summary>
        private void OnDisable()
        {
            // room or cutscene cleanup
            SfMove.EndDash(player);
            waveAt = -1f;
        }

        private void BindJump()
        {
            PlayerJump current = data != null ? data.jump : null;
            if (current == boundJump) return;
            // The jump controller can change, so rebind to the current one.
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            boundJump = current;
            if (boundJump != null) boundJump.JumpAction += OnJump;
        }

        private void OnJump()
        {
            lastJumpFrame = Time.frameCount;
        }

        private void Update()
        {
            // Rebinding every sixtieth frame picks up a replaced jump controller without looking
            // it up every frame.
            if (Time.frameCount % 60 == 0) BindJump();

            // Only the owning client fires the beam; the other clients get the projectile from its
            // launch, not from this timer.
            if (waveAt < 0f || Cutscene.Cine.Now < waveAt || !IsLocal) return;
            // The timer is cleared before the alive check, so a death during the lunge drops the
            // beam instead of firing it later.
            waveAt = -1f;
            // Three quarters into the lunge: one kyber beam.
            if (!Alive) return;
            Vector2 from = Core.Technique.Ahead(player.transform.position, waveDir, 1f);
            SfProjectile.Launch(player, SfProjectile.Wave, from, waveDir * 32f,
                Mathf.Max(0f, SfCfg.KrWaveDamage.Value) * Scale);
        }

        private void LateUpdate()
        {
            if (!IsLocal || data == null || data.input == null) return;
            GeneralInput input = data.input;
            // A jump press that the jump controller consumed this same frame was an ordinary jump
            // or a wall kick, not a lunge.
            if (!input.jumpWasPressed || lastJumpFrame == Time.frameCount) return;
            // A second jump still spends on the wall rebound when next to one; the lunge comes off the
            // following jump then, so it reads as jump, kick, thrust rather than firing on every spam.
            if (!Alive || data.isStunned || input.stunnedInput || Core.TimeStop.IsFrozen(player)) return;
            // The lunge needs to be truly airborne with no jumps left, and at least a tenth of a
            // second clear of both the last wall grab and the last jump.
            if (data.isGrounded || data.currentJumps > 0 || data.sinceWallGrab <= 0.1f || data.sinceJump < 0.1f) return;
            // break only this effect, not the whole technique stack.
            try { Lunge(); }
            catch (System.Exception e) { SfLog.Warn("kr_lunge", "Kyber Rapier lunge: " + e); }
        }

        /* The lunge: a stand rush of thrusts plus a dash through the shared mover. */
        private void Lunge()
        {
            if (Core.StandRules.Evolved(player, "Kyber Rapier")) return;
            // Readiness and an active dash are both checked before the rush starts, so a lunge
            // never overlaps another dash.
            if (!Ready || SfMove.IsDashing(player)) return;
            Vector2 dir = data.input.direction;
            // Input shorter than 0.3 in length counts as no input, and the lunge falls back to the
            // aim.
            if (dir.sqrMagnitude < 0.09f) dir = AimOwner();
            dir.Normalize();

            float speed = Mathf.Clamp(SfCfg.KrDashSpeed.Value, 5f, 120f);
            float distance = Mathf.Clamp(SfCfg.KrDashDistance.Value, 0.5f, 25f);
            // The rush lasts a little longer than the dash needs to cover the configured distance.
            float seconds = Mathf.Clamp(distance / speed * 1.2f + 0.15f, 0.2f, 1.5f);
            Core.RushSpec spec = new Core.RushSpec
            {
                Hits = Mathf.Clamp(SfCfg.KrHits.Value, 1, 30),
                Seconds = seconds,
                Damage = Mathf.Max(0f, SfCfg.KrDamagePerHit.Value),
                Length = 3.2f,
                Width = 1.6f,
                Knock = 1f,
                FinalKnock = Mathf.Max(0f, SfCfg.KrFinalKnock.Value),
                HitSound = "sf_saber",
                FollowAim = false
            };
            // Nothing swings, so the thrusts walk ahead of the lunge itself.
            if (!Core.StandRush.Start(player, dir, spec)) return;

            float cooldown = Mathf.Clamp(SfCfg.KrCooldown.Value, 0.5f, 7f);
            if (Stardust.ScBuffs.Unarmored(player))
                cooldown *= Mathf.Clamp(Stardust.ScCfg.AoChariotCooldown.Value, 0.1f, 1f);
            readyAt = Cutscene.Cine.Now + cooldown;
            SfMove.StartDash(player, dir, speed, distance);

            // With 0.45 seconds of rush the beam fires 0.3375 seconds after the lunge starts.
            waveAt = Cutscene.Cine.Now + seconds * 0.75f;
            waveDir = dir;
            // Everyone sees the lunge.
            SfKyberRpc(player.playerID, dir.x, dir.y, seconds);
            if (Util.Players.Networked)
                UnboundLib.NetworkingManager.RPC_Others(typeof(SfKyberEffect), nameof(SfKyberRpc),
                    player.playerID, dir.x, dir.y, seconds);
            SfLog.Once("kr_lunge", $"Kyber Rapier lunged for the first time ({spec.Hits} thrusts, {distance:0.#}u).");
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void SfKyberRpc(int playerID, float dx, float dy, float seconds)
        {
            Player owner = Util.Players.ById(playerID);
            // Dead or unknown players are skipped, so a late RPC never builds a sweep on a body
            // that is gone.
            if (owner == null || owner.data == null || owner.data.dead) return;
            // A sweep that is already running is reused, and Begin restarts it with the new
            // direction and length.
            SfSaberSweep sweep = owner.GetComponent<SfSaberSweep>() ?? owner.gameObject.AddComponent<SfSaberSweep>();
            sweep.Begin(new Vector2(dx, dy), seconds);
            // The saber flash and its noise, shared by everyone.
            Core.Fx.Flash(owner.transform.position, 2f, SfColors.A(SfColors.Kyber, 0.8f), 0.15f);
            Util.Sfx.Play("sf_saber", 0.9f, 0.9f, 0f);
        }

        internal override void ResetForPoint()
        {
            base.ResetForPoint();
            waveAt = -1f;
        }
    }

    /* The lunge's saber: for its seconds the body shines as a light blade, and enemy bullets in
       front of it are erased. Bodies are not touched here; the stand rush owns body hits. */

    public class SfSaberSweep : MonoBehaviour
    {
        private Player player;
        private Vector2 dir;
        private float until;
        private float next;

        internal void Begin(Vector2 d, float seconds)
        {
            player = GetComponent<Player>();
            // A zero direction from the network falls back to facing right, so the capsule and
            // beams always have a heading.
            dir = d.sqrMagnitude > 0.0001f ? d.normalized : Vector2.right;
            until = Cutscene.Cine.Now + Mathf.Clamp(seconds, 0.1f, 2f);
        }

        private void Update()
        {
            // The sweep removes itself once its time is up or its player is gone; nothing else
            // stops it.
            if (player == null || Cutscene.Cine.Now >= until) { Destroy(this); return; }
            if (Core.TimeStop.IsFrozen(player)) return;

            Vector2 at = player.transform.position;
            // Everything ahead within reach goes: a wide corridor just in front of the body.
            Core.Bullets.EraseInCapsule(at - dir * 0.4f, at + dir * 1.8f, 1.3f, player, SfColors.Kyber);

            // Bullets are erased every frame, but the blade beams are limited to one pair every
            // 0.03 seconds and only while the body shows.
            if (Cutscene.Cine.Now < next || !Core.BodyVisibility.Visible(player)) return;
            next = Cutscene.Cine.Now + 0.03f;

            Vector2 side = new Vector2(-dir.y, dir.x);
            Vector2 from = at + dir * 0.5f + side * Random.Range(-0.6f, 0.6f);
            Vector2 to = from + dir * Random.Range(2.2f, 3.2f);
            Core.Fx.Beam(from, to, 0.16f, SfColors.A(SfColors.Kyber, 0.75f), 0.09f);
            Core.Fx.Beam(from, to, 0.06f, SfColors.A(Color.white, 0.95f), 0.07f);
        }

        /// <summary>
        /// A disabled sweep is destroyed instead of paused, so it never resumes with a stale end
        /// time.
        /// </summary>
        private void OnDisable() { Destroy(this); }
    }
}
