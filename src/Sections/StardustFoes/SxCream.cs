using System;
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Terrain;
using StandverseCards.Util;

namespace StandverseCards.Sections.StardustFoes
{
    // Cream's void roll. Each block launches one roll along the aim, steered by SxMove. While it
    // rolls, the terrain ahead is carved (when enabled), bullets around the body are erased, and
    // each enemy touched takes true damage once per roll and is knocked away.
    public class SxCream : BlockTechnique
    {
        internal static readonly List<SxCream> All = new List<SxCream>();

        private float readyAt;          // the next roll is allowed from here
        private float rollUntil;        // her own roll is still running: carve + hit each frame
        private float nextCarve;
        private float tunnel;
        private float speed;
        private bool carve;             // terrain erasing toggle
        private Vector2 carvedTo;
        private readonly HashSet<int> struck = new HashSet<int>();  // enemies already hit this roll

        private const float CarveEvery = 0.1f;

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
            if (player != null) SxMove.End(player, SxMove.KindRoll);
        }

        // Resets the cooldowns so they don't carry between games.
        internal static void RearmAll()
        {
            foreach (var c in All)
            {
                if (c == null) continue;
                c.readyAt = 0f;
                c.rollUntil = 0f;
            }
        }

        protected override void OnBlock()
        {
            // Each block launches one roll.
            if (!IsLocal || !Alive || Cine.Now < readyAt || TimeStop.IsFrozen(player)) return;
            if (StandRules.Evolved(player, "Cream")) return;
            // The cooldown is set before anything else, so a second block during this roll is
            // refused; it is held to 1 to 7 seconds.
            readyAt = Cine.Now + Mathf.Clamp(SxCfg.CrCooldown.Value, 1f, 7f);  // one roll at a time
            float seconds = Mathf.Clamp(SxCfg.CrSeconds.Value, 0.15f, 1.5f);
            speed = Mathf.Clamp(SxCfg.CrSpeed.Value, 8f, 70f);
            float steer = Mathf.Clamp(SxCfg.CrSteer.Value, 0f, 720f);
            Vector2 dir = AimOwner();
            Vector2 here = (Vector2)transform.position;
            float radius = Players.Radius(player);
            // The tunnel is never narrower than the body: radius 0.5 gives 0.5 * 1.4 + 0.15 =
            // 0.85, which wins over any setting below 0.85.
            tunnel = Mathf.Max(Mathf.Clamp(SxCfg.CrTunnelRadius.Value, 0.4f, 3f), radius * 1.4f + 0.15f);
            carve = SxCfg.CrCarve.Value;

            // The local call starts the roll and figure here; the same arguments go to the other
            // clients so they show the same ball.
            SxCreamRollRpc(player.playerID, dir.x, dir.y, seconds, speed, steer);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SxCream), nameof(SxCreamRollRpc),
                    player.playerID, dir.x, dir.y, seconds, speed, steer);

            struck.Clear();
            // The extra 0.05 seconds keeps carving and hitting live until just after the movement
            // ends.
            rollUntil = Cine.Now + seconds + 0.05f;
            carvedTo = here;
            // Zero forces the first carve now, before the body moves into terrain that is still
            // solid.
            nextCarve = 0f;     // carve right away, ahead of the first frame of motion
            CarveAhead(dir);
            SxLog.Once("cream_roll", $"Cream: first void roll ({seconds:0.00}s at {speed:0} u/s, steer {steer:0} deg/s, erase walls {carve}).");
        }

        // Erase the road ahead of the body.
        private void CarveAhead(Vector2 dir)
        {
            // The next carve time is pushed back even when carving is off, so Update does not call
            // this every frame.
            nextCarve = Cine.Now + CarveEvery;
            if (!carve) return;                                  // the toggle is off: no ground erasing
            float inset = tunnel + 0.6f;
            Vector2 a = MapBounds.Clamp((Vector2)transform.position, inset);
            // The carve reaches 0.17 seconds of travel ahead: at 40 u/s that is 6.8 units. Both
            // ends are kept inset from the map edge by the tunnel plus 0.6.
            Vector2 b = MapBounds.Clamp(a + dir * speed * 0.17f, inset);
            // 0.04 is 0.2 units squared; a carve end that moved less than that is skipped to avoid
            // sending repeat RPCs.
            if ((b - carvedTo).sqrMagnitude < 0.04f) return;            // hasn't actually moved
            carvedTo = b;
            SxCreamCarveRpc(a.x, a.y, b.x, b.y, tunnel);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SxCream), nameof(SxCreamCarveRpc),
                    a.x, a.y, b.x, b.y, tunnel);
        }

        private void Update()
        {
            // Only the owner's client carves and hits; the others just receive the RPCs.
            if (!IsLocal || Cine.Now >= rollUntil || !Alive) return;
            // Steering is handled by SxMove; this carves along whatever direction she's going.
            if (Cine.Now >= nextCarve)
            {
                Vector2 heading = SxMove.RollDir(player);              // steering may have bent it
                if (heading.sqrMagnitude > 0.01f) CarveAhead(heading);
            }

            float radius = Players.Radius(player) + Mathf.Clamp(SxCfg.CrReach.Value, 0f, 4f);
            Vector2 here = (Vector2)transform.position;

            // Enemies caught in her body during the roll: hit once each, knocked away.
            foreach (var e in SxAim.Enemies(player))
            {
                // The struck set is cleared at each roll start, so an enemy takes damage once per
                // roll however long it stays in contact.
                if (struck.Contains(e.playerID)) continue;
                // Contact is reached when the centres are closer than both radii plus the reach
                // setting.
                if (Vector2.Distance(here, (Vector2)e.transform.position) > radius +
                    Players.Radius(e))
                    continue;
                struck.Add(e.playerID);

                Vector2 from = (Vector2)e.transform.position - here;
                SxNet.TrueDamage(e, player, from, Mathf.Max(0f, SxCfg.CrDamage.Value) * SxNet.Scale(player));
                // The knock pushes away from her with a fixed upward part, so a foe hit straight
                // from the side is still lifted.
                SxNet.Launch(e, from.normalized * 6f + Vector2.up * 4f, 0.3f, false, true);

                SxCreamEraseRpc(e.playerID, player.playerID);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(SxCream), nameof(SxCreamEraseRpc),
                        e.playerID, player.playerID);
                SxLog.Once("cream_hit", "Cream: the void sphere erased part of a foe for the first time.");
            }
        }

        [UnboundRPC]
        public static void SxCreamRollRpc(int ownerID, float dx, float dy, float seconds,
            float speed, float steer)
        {
            Player owner = Players.ById(ownerID);
            // Dead or unknown owners are ignored so a late RPC does not roll a corpse.
            if (owner == null || owner.data == null || owner.data.dead) return;
            Vector2 dir = new Vector2(dx, dy);
            // A zero aim falls back to rolling right, so normalizing never divides by zero.
            dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;
            // Received seconds are clamped again here, so every client sees a roll of at least one
            // carve interval and at most 2 seconds.
            float secs = Mathf.Clamp(seconds, CarveEvery, 2f);

            // Only the owning client moves the body; other clients get its position through the
            // network.
            if (Players.IsLocal(owner.data))
                SxMove.StartRoll(owner, dir, speed, secs, steer);

            // The figure becomes the void ball; the sound plays for everyone.
            SxFigureDriver.Stop(owner);
            StandSpirit.Play(owner, "devour", secs, dir);
            SxVoidBallFx.Begin(owner, dir, secs);
            Sfx.Play("sx_void", 1f, UnityEngine.Random.Range(0.95f, 1.05f));
        }

        [UnboundRPC]
        public static void SxCreamCarveRpc(float ax, float ay, float bx, float by, float radius)
        {
            try
            {
                // Each client carves its own terrain from the same capsule, so the maps stay alike
                // without sending terrain state.
                int n = TerrainCarve.CarveCapsule(new Vector2(ax, ay), new Vector2(bx, by),
                    Mathf.Clamp(radius, 0.3f, 3.5f), CarveFilter.All, 1.3f);
                if (n > 0) SxLog.Once("cream_carve", "Cream erased terrain for the first time (" + n + " piece(s)).");
            }
            catch (Exception e) { SxLog.Warn("cream_carve", "Cream carve: " + e.Message); }
        }

        [UnboundRPC]
        public static void SxCreamEraseRpc(int targetID, int ownerID)
        {
            Player target = Players.ById(targetID);
            if (target == null) return;
            Vector2 spot = (Vector2)target.transform.position;
            Fx.Spawn(SxSprites.VoidBall, spot, 0f, 0.6f, 2.4f, SxColors.A(Color.white, 0.9f), 0.3f, 19);
            Fx.Ring(spot, 0.4f, 3f, SxColors.A(SxColors.Void, 0.8f), 0.3f);
            Fx.Sparks(spot, Vector2.up, 360f, 12, 4f, 12f, SxColors.A(SxColors.Void, 0.9f), 0.35f, 0.14f);
            Fx.Shake(Vector2.up * 0.6f);
            Sfx.Play("sx_erase", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f));
        }
    }

    // The void ball shown on Cream while she rolls: a ball and a rim on her own transform, plus a
    // trail of dots. Every bullet inside the erase radius is removed while it lasts.
    public class SxVoidBallFx : MonoBehaviour
    {
        private Player owner;
        private float until, trailTimer, clock;
        private SpriteRenderer ball, rim;
        private Vector2 lastPos, dir;

        internal static void Begin(Player p, Vector2 dir, float seconds)
        {
            if (p == null) return;
            var old = p.GetComponent<SxVoidBallFx>();
            // The old effect is removed at once, not at frame end, so two effects never erase and
            // draw together; its OnDestroy still plays the emerge clip.
            if (old != null) UnityEngine.Object.DestroyImmediate(old);
            var f = p.gameObject.AddComponent<SxVoidBallFx>();
            f.owner = p;
            f.dir = dir;
            f.lastPos = (Vector2)p.transform.position;
            f.until = Cine.Now + seconds;

            // Divide out her own scale so the ball keeps a fixed world size.
            float fix = 1f / Mathf.Max(0.01f, p.transform.localScale.x);
            f.rim = SxSprites.Make("VoidRim", Visuals.GlowSprite,
                SxColors.A(SxColors.Void, 0.7f), 30, p.transform);
            f.ball = SxSprites.Make("VoidBall", SxSprites.VoidBall,
                Color.white, 31, p.transform);
            float s = Players.Radius(p) * 3.2f * fix;
            f.ball.transform.localScale = new Vector3(s, s, 1f);
            f.rim.transform.localScale = new Vector3(s * 1.5f, s * 1.5f, 1f);
            Fx.Ring((Vector2)p.transform.position, 3f, 0.3f, SxColors.A(SxColors.Void, 0.8f), 0.2f);
        }

        private void Update()
        {
            if (owner == null || Cine.Now >= until || owner.data == null || owner.data.dead)
            { Destroy(this); return; }
            float dt = Time.deltaTime;
            clock += dt;
            Vector2 here = (Vector2)owner.transform.position;
            Vector2 step = here - lastPos;
            // 0.0004 is 0.02 units squared; smaller moves keep the old heading so the spin and
            // trail don't flip on jitter.
            if (step.sqrMagnitude > 0.0004f) dir = step.normalized;   // the heading survives a stop
            lastPos = here;

            // The ball spins the way she is rolling.
            if (ball != null) ball.transform.localRotation = Quaternion.Euler(0f, 0f,
                -clock * 720f * Mathf.Sign(dir.x == 0f ? 1f : dir.x));

            if (rim != null)
            {
                float breathe = 1f + 0.08f * Mathf.Sin(clock * 24f);
                float s = Players.Radius(owner) * 4.8f
                    / Mathf.Max(0.01f, owner.transform.localScale.x) * breathe;  // fixed world rim
                rim.transform.localScale = new Vector3(s, s, 1f);
            }

            // Erase the bullets around her. Walls are the roll's job, not this.
            try
            {
                // A capsule with both ends at her position is a circle around her body.
                Bullets.EraseInCapsule(here, here, Players.Radius(owner) +
                    Mathf.Clamp(SxCfg.CrEraseRadius.Value, 0f, 4f), owner, SxColors.Void);
            }
            catch (Exception e) { SxLog.Warn("cream_erase", "Cream bullet erase: " + e.Message); }

            // The trail: dot puffs along the trailing edge and a few sparks around the body.
            trailTimer -= dt;
            if (trailTimer > 0f) return;
            trailTimer = 0.025f;
            Vector2 flatBehind = -dir;
            Fx.Spawn(Visuals.DotSprite, here + flatBehind * 0.6f + UnityEngine.Random.insideUnitCircle * 0.5f,
                0f, 0.5f, 0.05f, SxColors.A(UnityEngine.Random.value < 0.5f ? SxColors.VoidDeep : SxColors.Void, 0.85f), 0.35f, 16);
            Fx.Spark(here + UnityEngine.Random.insideUnitCircle * 0.9f,
                flatBehind * 4f + UnityEngine.Random.insideUnitCircle * 2f, 0.14f, SxColors.A(SxColors.Void, 0.85f), 0.3f, 17);
        }

        /// <summary>
        /// Disabling ends the effect for good instead of pausing it.
        /// </summary>
        private void OnDisable() { Destroy(this); }

        private void OnDestroy()
        {
            if (ball != null) Destroy(ball.gameObject);
            if (rim != null) Destroy(rim.gameObject);
            // The emerge ring and clip are skipped when the player object is gone or inactive.
            if (owner == null || !owner.gameObject.activeInHierarchy) return;
            Fx.Ring((Vector2)owner.transform.position, 0.3f, 2.8f, SxColors.A(SxColors.Void, 0.7f), 0.25f);
            // Rising back out, facing the way she was rolling.
            StandSpirit.Play(owner, "emerge", 0.5f, dir);
        }
    }

    // Geb: when a foe is heard in range, a water claw strikes the ground under where it was,
    // after a short delay, damaging and launching it if it is still there and not blocking.
    // Outside listening, one foe can be heard per cooldown. Blocking opens a listening window of
    // its own cooldown, with a longer reach and a number of claws that may be queued at once.
    public class SxGeb : BlockTechnique
    {
        internal static readonly List<SxGeb> All = new List<SxGeb>();

        private readonly List<Pending> pending = new List<Pending>();
        private float readyAt;          // the next hearing is allowed from here
        private float listenUntil;      // the listening window is still open
        private float listenReadyAt;    // the listen's own cooldown
        private int listenLeft;

        private sealed class Pending { public Player Target; public Vector2 Spot; public float At; }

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
        }

        // Resets the cooldowns and queued claws so they don't carry between games.
        internal static void RearmAll()
        {
            foreach (var g in All)
            {
                if (g == null) continue;
                g.readyAt = 0f;
                g.listenUntil = 0f;
                g.listenReadyAt = 0f;
                g.pending.Clear();
            }
        }

        // The listening window is open and claws are left.
        private bool Listening { get { return Cine.Now < listenUntil && listenLeft > 0; } }

        // A foe made a sound: every Geb gets a chance to hear it.
        internal static void Heard(Player source)
        {
            foreach (var g in All)
                if (g != null) g.Listen(source);
        }

        private void Listen(Player source)
        {
            if (player == null || data == null || !Players.IsLocal(data) || data.dead) return;
            if (!SxNet.IsEnemy(player, source) || TimeStop.IsFrozen(player)) return;
            // Only one claw is queued per foe at a time, both inside and outside listening.
            foreach (var p in pending) if (p.Target == source) return;  // one claw per being
            bool listening = Listening;
            // Outside a window, hearing waits for the cooldown and for any queued claw to land.
            if (!listening && (pending.Count > 0 || Cine.Now < readyAt)) return;

            // While listening the reach grows by 1.4: a range of 10 becomes 14.
            float reach = Mathf.Clamp(SxCfg.GeRange.Value, 3f, 60f) * (listening ? 1.4f : 1f);
            if (Vector2.Distance((Vector2)transform.position,
                (Vector2)source.transform.position) > reach) return;
            // Listening claws use up the window's count instead of the hearing cooldown.
            if (listening) listenLeft--; else readyAt = Cine.Now + Mathf.Clamp(SxCfg.GeCooldown.Value, 1f, 7f);

            // The claw strikes the ground under where the foe is, a moment from now.
            Vector2 spot = SxAim.GroundBelow((Vector2)source.transform.position + Vector2.up * 0.3f, 14f);
            float delay = Mathf.Clamp(SxCfg.GeDelay.Value, 0.05f, 1.5f);
            pending.Add(new Pending { Target = source, Spot = spot, At = Cine.Now + delay });
            SxGeRippleRpc(player.playerID, spot.x, spot.y, delay);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SxGeb), nameof(SxGeRippleRpc),
                    player.playerID, spot.x, spot.y, delay);
            SxLog.Once(listening ? "ge_listen_hear" : "ge_hear",
                listening ? "Geb struck a sound while listening for the first time." : "Geb heard a foe for the first time.");
        }

        // The block opens the listening window.
        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Cine.Now < listenReadyAt || TimeStop.IsFrozen(player)) return;
            if (StandRules.Evolved(player, "Geb")) return;
            listenReadyAt = Cine.Now + Mathf.Clamp(SxCfg.GeListenCooldown.Value, 1f, 7f);
            float seconds = Mathf.Clamp(SxCfg.GeListenSeconds.Value, 0.3f, 4f);
            listenUntil = Cine.Now + seconds;
            listenLeft = Mathf.Clamp(SxCfg.GeListenClaws.Value, 1, 6);

            SxGeListenRpc(player.playerID, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SxGeb), nameof(SxGeListenRpc), player.playerID, seconds);
            SxLog.Once("ge_listen", $"Geb: N'Doul listened for the first time ({seconds:0.0}s, {listenLeft} claws).");
        }

        private void Update()
        {
            if (pending.Count == 0) return;
            // Claws still queued when the owner dies or leaves are dropped, not struck.
            if (player == null || data == null || data.dead) { pending.Clear(); return; }
            // Queued claws wait while time is stopped.
            if (TimeStop.IsFrozen(player)) return;
            // The loop runs backwards so RemoveAt does not skip the next claw.
            for (int i = pending.Count - 1; i >= 0; i--)
            {
                Pending p = pending[i];
                if (Cine.Now < p.At) continue;
                pending.RemoveAt(i);
                Strike(p);
            }
        }

        private void Strike(Pending p)
        {
            Player target = p.Target;
            bool clean = false;
            if (SxNet.IsEnemy(player, target))
            {
                Vector2 pos = (Vector2)target.transform.position;
                float width = Mathf.Clamp(SxCfg.GeWidth.Value, 0.3f, 5f) + Players.Radius(target);
                // The hit zone spans the width plus the target radius on each side, from 1 unit
                // below to 7 units above the spot; a blocking target takes nothing.
                clean = Mathf.Abs(pos.x - p.Spot.x) <= width &&
                        pos.y >= p.Spot.y - 1f && pos.y <= p.Spot.y + 7f && !SxNet.Blocking(target);
                if (clean)
                {
                    SxNet.Damage(target, player, Vector2.up,
                        Mathf.Max(0f, SxCfg.GeDamage.Value) * SxNet.Scale(player));
                    SxNet.Launch(target, Vector2.up * Mathf.Clamp(SxCfg.GeLaunch.Value, 0f, 40f),
                        0.5f, true, false);
                }
            }

            // The claw is shown on all clients even on a miss; the hit flag only adds the shake.
            SxGeClawRpc(player.playerID, p.Spot.x, p.Spot.y, clean);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SxGeb), nameof(SxGeClawRpc),
                    player.playerID, p.Spot.x, p.Spot.y, clean);
            if (clean) SxLog.Once("ge_hit", "Geb's water claw struck a foe for the first time.");
        }

        // === RPCs ===

        [UnboundRPC]
        public static void SxGeRippleRpc(int ownerID, float x, float y, float delay)
        {
            Vector2 spot = new Vector2(x, y);
            var go = new GameObject("SV_SxGebRipple");
            go.transform.position = spot;
            float secs = Mathf.Clamp(delay, 0.05f, 1.5f);
            var ripple = go.AddComponent<SxRippleFx>();
            ripple.Init(secs);
            Player owner = Players.ById(ownerID);
            // The clip runs about 2.17 times the delay: a 0.5 s delay gives about 1.09 s.
            if (owner != null) SxFigureDriver.Teleport(owner, "claw", secs / 0.46f, spot, true);
            Sfx.Play("sx_drip", 0.8f, UnityEngine.Random.Range(0.9f, 1.1f));
        }

        [UnboundRPC]
        public static void SxGeClawRpc(int ownerID, float x, float y, bool hit)
        {
            Vector2 pos = new Vector2(x, y);
            var claw = SxSprites.Make("GebClaw", SxSprites.Claw, Color.white, 18, null);
            claw.transform.position = pos;
            claw.gameObject.AddComponent<SxClawFx>().Init(claw);
            for (int i = 0; i < 12; i++)
                Fx.Spark(pos + new Vector2(UnityEngine.Random.Range(-1.2f, 1.2f), 0.2f),
                    new Vector2(UnityEngine.Random.Range(-4f, 4f), UnityEngine.Random.Range(8f, 16f)),
                    0.18f, SxColors.A(UnityEngine.Random.value < 0.6f ? SxColors.Water : new Color(0.8f, 0.92f, 1f), 0.85f), 0.45f, 17);
            if (hit) Fx.Shake(Vector2.up * 0.8f);
            Sfx.Play("sx_water", 1f, UnityEngine.Random.Range(0.95f, 1.05f));
        }

        [UnboundRPC]
        public static void SxGeListenRpc(int ownerID, float seconds)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null) return;
            Vector2 spot = SxAim.GroundBelow((Vector2)owner.transform.position, 6f);
            var go = new GameObject("SV_SxGebListen") { transform = { position = spot } };
            go.AddComponent<SxListenFx>().Init(owner, Mathf.Clamp(seconds, 0.3f, 4f));
            StandSpirit.Play(owner, "listen", Mathf.Clamp(seconds, 0.3f, 4f), Vector2.zero, null);
            Sfx.Play("sx_tap", 0.8f, 1f);
        }
    }
}
