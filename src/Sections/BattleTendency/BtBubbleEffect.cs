/*
 * Turns the owner's shots into volleys of homing bubbles and replays each volley on every client.
 * BtBubbleEffect listens to the owner's gun and limits how often volleys fire. With a
 * BtLauncherEffect and a Ripple-tagged shot, it fires a larger "big" barrage on its own timer
 * instead. It picks a bubble count, runs BtBubbleVolley locally and sends the same arguments to
 * the other clients. BtBubbleVolley builds the fan from the volley id and bubble index, which are
 * the same inputs on every client. Each BtBubble then flies, steers toward the nearest foe and
 * pops on terrain, at the map edge, on timeout or on contact; only the owner's client applies
 * damage.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Sections.PhantomBlood;
using StandverseCards.Terrain;
using StandverseCards.Util;

namespace StandverseCards.Sections.BattleTendency
{
    /// <summary>
    /// Shots release seeking bubble cutters, at most one volley per interval.
    /// </summary>
    public class BtBubbleEffect : Technique
    {
        /// <summary>
        /// The gun the handler is attached to, kept so the handler can be removed from that same
        /// gun when Gun changes or the component is destroyed.
        /// </summary>
        private Gun boundGun;
        /// <summary>
        /// Cine.Now times before which a normal volley or a barrage is refused; 0 means ready.
        /// </summary>
        private float nextVolley, nextBarrage;
        /// <summary>
        /// Per-instance volley counter; the value becomes the volley id that seeds the spread
        /// jitter and the bubble ids (id * 16 + i).
        /// </summary>
        private int seq;

        private void Start() { Bind(); }
        /// <summary>
        /// Checks the gun every 30th frame, so a swapped gun is picked up without rebinding every
        /// frame.
        /// </summary>
        private void Update() { if (Time.frameCount % 30 == 0) Bind(); }

        private void Bind()
        {
            var g = Gun;
            // Returning on the same gun avoids subscribing OnShoot twice.
            if (g == boundGun) return;
            Unbind();
            boundGun = g;
            if (boundGun != null) boundGun.ShootPojectileAction += OnShoot;
        }

        private void Unbind()
        {
            if (boundGun != null) boundGun.ShootPojectileAction -= OnShoot;
            boundGun = null;
        }

        private void OnDestroy() { Unbind(); }

        /// <summary>
        /// Zeroing both timers lets the very next shot fire a volley or barrage.
        /// </summary>
        internal void Rearm() { nextVolley = nextBarrage = 0f; }

        private void OnShoot(GameObject bullet)
        {
            try
            {
                // Only the owning client decides volleys; other clients receive them through the
                // RPC below.
                if (!IsLocal || !Alive) return;
                bool launcher = GetComponent<BtLauncherEffect>() != null;
                var tag = bullet != null ? bullet.GetComponent<PbShotTag>() : null;
                // A barrage needs the launcher component, a Ripple-tagged shot and an expired
                // barrage timer; otherwise the shot falls back to the normal volley rules.
                bool barrage = launcher && tag != null && tag.Has(PbShots.Ripple)
                               && Cine.Now >= nextBarrage;
                if (barrage) nextBarrage = Cine.Now + PbShots.AttackSpan(player);
                else if (Cine.Now < nextVolley) return;
                // Set for barrages too, so a normal volley cannot follow a barrage straight away;
                // the interval is floored at 0.1 s.
                nextVolley = Cine.Now + Mathf.Max(0.1f, BtCfg.BcInterval.Value);

                int count;
                if (barrage) count = Mathf.Clamp(BtCfg.BlBubbles.Value, 1, 12);
                else
                {
                    int copies = Copies.Of<BtBubbleEffect>(player);
                    int extra = launcher ? Mathf.Max(0, BtCfg.BlExtraVolley.Value) : 0;
                    // Example: BcBubbles 3, BcPerCopy 1, three copies, no launcher, BcMax 4 gives
                    // 3 + 2 = 5, clamped to 4; with a launcher and BlExtraVolley 2 it is 7,
                    // clamped to 4 + 2 = 6.
                    count = Mathf.Clamp(BtCfg.BcBubbles.Value
                        + Mathf.Max(0, BtCfg.BcPerCopy.Value) * Mathf.Max(0, copies - 1) + extra,
                        1, Mathf.Max(1, BtCfg.BcMax.Value) + extra);
                }

                var dir = AimOwner();
                // Starts the bubbles 0.5 units beyond the owner's body radius along the aim.
                var from = Technique.Ahead(transform.position, dir, Players.Radius(player) + 0.5f);
                int volley = ++seq;
                // Runs locally, then sends identical arguments to the other clients only, so the
                // sender does not spawn the volley twice.
                BtBubbleVolley(player.playerID, volley, from.x, from.y, dir.x, dir.y, count, barrage);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(BtBubbleEffect), nameof(BtBubbleVolley),
                        player.playerID, volley, from.x, from.y, dir.x, dir.y, count, barrage);
                PbLog.Once(barrage ? "barrage" : "bubbles", barrage
                    ? $"Bubble Launcher: first Hamon bubble barrage ({count} bubbles)."
                    : $"Bubble Cutter: first volley ({count} bubbles).");
            }
            catch (System.Exception ex) { PbLog.WarnOnce("bubbles", "Bubble Cutter: " + ex.Message); }
        }

        [UnboundRPC]
        public static void BtBubbleVolley(int playerID, int id, float ox, float oy, float dx, float dy,
            int count, bool big)
        {
            var owner = Players.ById(playerID);
            // Receivers drop volleys for an owner who is missing or dead.
            if (owner == null || owner.data == null || owner.data.dead) return;
            var dir = new Vector2(dx, dy);
            // A near-zero direction falls back to pointing right so Normalize has something to
            // work on.
            if (dir.sqrMagnitude < 1e-4f) dir = Vector2.right;
            dir.Normalize();
            var from = new Vector2(ox, oy);
            // Clamped again because the count may arrive over the network.
            count = Mathf.Clamp(count, 1, 12);
            float fan = big ? 80f : 38f;
            for (int i = 0; i < count; i++)
            {
                // Bubbles are spaced evenly across the fan, centred on the aim, plus jitter of up
                // to 8 degrees wide. Example: 5 bubbles on the 38° fan land at -19, -9.5, 0, 9.5
                // and 19 degrees before jitter. A single bubble sits at 0°.
                float spread = ((count > 1 ? i / (float)(count - 1) - 0.5f : 0f) * fan
                    + (PbHash.Unit(id, i) - 0.5f) * 8f) * Mathf.Deg2Rad;
                float cos = Mathf.Cos(spread), sin = Mathf.Sin(spread);
                // Base speed is floored at 3, then scaled by 0.8 + 0.4 × a hash of (index, id);
                // swapping the arguments gives a value separate from the spread jitter.
                float speed = Mathf.Max(3f, BtCfg.BcSpeed.Value) * (0.8f + 0.4f * PbHash.Unit(i, id));
                // The direction is the aim rotated by the spread angle using the standard 2D
                // rotation.
                BtBubble.Spawn(owner, id * 16 + i, from,
                    new Vector2(dir.x * cos - dir.y * sin, dir.x * sin + dir.y * cos), speed, big);
            }
            Sfx.Play("bt_bubble", big ? 0.85f : 0.55f, big ? 0.85f : UnityEngine.Random.Range(1f, 1.15f));
            if (big)
            {
                Fx.Ring(from, 0.4f, 3.6f, PbColors.A(PbColors.Ripple, 0.85f), 0.3f);
                Fx.Flash(from, 2.4f, PbColors.A(PbColors.Bubble, 0.7f), 0.15f);
            }
        }
    }

    /// <summary>
    /// One flying bubble, simulated separately on every client from the same spawn arguments.
    /// </summary>
    public class BtBubble : MonoBehaviour
    {
        /// <summary>
        /// Registry of live bubbles for ClearAll; each bubble removes itself in OnDestroy.
        /// </summary>
        private static readonly List<BtBubble> All = new List<BtBubble>();

        private Player owner;
        private int ownerId, bid;
        private bool isOwner, big;
        private Vector2 pos, vel;
        private float age, life, speed0, turn, size, phase, retarget;
        private Player target;
        private SpriteRenderer body, rim, glow;
        /// <summary>
        /// Shared by all bubbles, so pop sounds play at most once every 0.05 s.
        /// </summary>
        private static float lastPopSound = -10f;

        internal static void Spawn(Player owner, int bid, Vector2 from, Vector2 dir, float speed, bool big)
        {
            var go = new GameObject("SV_BtBubble");
            var b = go.AddComponent<BtBubble>();
            b.owner = owner;
            b.ownerId = owner.playerID;
            b.bid = bid;
            // Only the client that owns the shooter applies damage when this bubble hits.
            b.isOwner = Players.IsLocal(owner.data);
            b.big = big;
            b.pos = from;
            b.vel = dir * speed;
            b.speed0 = speed;
            // Lifetime is floored at 0.3 s; big bubbles live 20% longer.
            b.life = Mathf.Max(0.3f, BtCfg.BcSeconds.Value) * (big ? 1.2f : 1f);
            // Used as the maximum degrees per second in MoveTowardsAngle; big bubbles multiply it
            // by BlTurn, floored at 0.1.
            b.turn = Mathf.Max(0f, BtCfg.BcTurn.Value) * (big ? Mathf.Max(0.1f, BtCfg.BlTurn.Value) : 1f);
            b.size = big ? 1.25f : 0.8f;
            // Random-looking offset so neighbouring bubbles do not wobble and pulse in step.
            b.phase = PbHash.Unit(bid, 7) * 6.28f;
            b.glow = Fx.MakeSprite("SV_BtBubbleGlow", Visuals.GlowSprite,
                PbColors.A(big ? PbColors.Ripple : PbColors.Bubble, big ? 0.45f : 0.28f), 14);
            // Falls back to the glow sprite when the bubble art is unavailable.
            b.body = Fx.MakeSprite("SV_BtBubble", Fx.Sprite("bt_bubble") ?? Visuals.GlowSprite,
                Color.white, 15);
            b.rim = Fx.MakeSprite("SV_BtBubbleRim", Fx.RingSprite,
                PbColors.A(PbColors.Ripple, big ? 0.95f : 0.7f), 16);
            All.Add(b);
            // Drawn once at spawn so the sprites are in place before the first Update.
            b.Draw();
        }

        internal static void ClearAll()
        {
            // Iterates a copy because OnDestroy removes entries from All; the Clear then empties
            // the list at once.
            foreach (var b in All.ToArray()) if (b != null) Destroy(b.gameObject);
            All.Clear();
        }

        private void Update()
        {
            // A failing tick destroys the bubble rather than throwing again every frame.
            try { Tick(Time.deltaTime); }
            catch (System.Exception ex) { PbLog.WarnOnce("bubble", "Bubble flight failed: " + ex.Message); Destroy(gameObject); }
        }

        private void Tick(float dt)
        {
            age += dt;
            // Running out of time or losing the owner pops quietly; only big bubbles make a sound
            // then.
            if (owner == null || age >= life) { Pop(false); return; }

            retarget -= dt;
            // Picks a new target every 0.15 s, or at once when the current target is gone or dead,
            // searching within 26 units.
            if (retarget <= 0f || target == null || target.data == null || target.data.dead)
            {
                retarget = 0.15f;
                target = PbAim.Nearest(owner, pos, 26f);
            }
            // Speed eases from full to 66% over the first 0.5 s; at age 0.25 it is 83% of the
            // start speed.
            float speed = Mathf.Lerp(speed0, speed0 * 0.66f, Mathf.Clamp01(age / 0.5f));
            var d = vel.sqrMagnitude > 1e-4f ? vel.normalized : Vector2.right;
            // Homing waits 0.12 s so the fan can spread out first.
            if (target != null && age > 0.12f)
            {
                var desired = (Vector2)target.transform.position - pos;
                float cur = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
                float wanted = Mathf.Atan2(desired.y, desired.x) * Mathf.Rad2Deg;
                // Turns by at most turn × dt degrees this frame toward the target.
                float turned = Mathf.MoveTowardsAngle(cur, wanted, turn * dt) * Mathf.Deg2Rad;
                d = new Vector2(Mathf.Cos(turned), Mathf.Sin(turned));
            }
            vel = d * speed;
            // Sideways wobble is added only to the position, not stored in vel, so it never bends
            // the heading.
            var wob = new Vector2(-d.y, d.x) * Mathf.Sin(age * 9f + phase) * 0.9f;
            pos += (vel + wob) * dt;

            // Pops on terrain overlap at 30% of its size, or when outside the map bounds with a
            // margin of 6.
            if (Technique.OverlapsTerrain(pos, size * 0.3f) || !MapBounds.Contains(pos, 6f))
            { Pop(false); return; }

            var pm = PlayerManager.instance;
            if (pm != null && pm.players != null)
                foreach (var e in pm.players)
                {
                    if (!PbAim.IsEnemy(owner, e)) continue;
                    if (((Vector2)e.transform.position - pos).magnitude <=
                        Players.Radius(e) + size * 0.45f)
                    {
                        // Every client pops the bubble, but only the owner's client deals damage,
                        // so each hit is applied once.
                        if (isOwner) OwnerPop(e, d);
                        Pop(true);
                        return;
                    }
                }
            Draw();
        }

        private void OwnerPop(Player hit, Vector2 dir)
        {
            // Damage is scaled by the owner's current gun, or by whatever DamageScale returns for
            // null when there is none.
            float scale = Technique.DamageScale(owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null);
            if (!big)
            {
                PbAim.Damage(owner, hit, dir, Mathf.Max(0f, BtCfg.BcDamage.Value) * scale);
                PbLog.Once("bubble_hit", $"Bubble Cutter: a bubble sliced player {hit.playerID}.");
                return;
            }
            // A big bubble bursts for area damage: every enemy within the radius (floored at 0.5)
            // plus their body radius is hurt, including the one it touched.
            float r = Mathf.Max(0.5f, BtCfg.BlRadius.Value);
            foreach (var p in PbAim.Enemies(owner))
            {
                var off = (Vector2)p.transform.position - pos;
                if (off.magnitude > r + Players.Radius(p)) continue;
                // Sun-weak targets take extra damage, multiplied by HbVampire floored at 1.
                float dmg = Mathf.Max(0f, BtCfg.BlDamage.Value) * scale * (PbVamp.SunWeak(p) ? Mathf.Max(1f, PbCfg.HbVampire.Value) : 1f);
                // Knockback points from the burst to each player, falling back to the flight
                // direction when they are almost on top of it.
                PbAim.Damage(owner, p, off.sqrMagnitude > 0.01f ? off : dir, dmg);
            }
            PbLog.Once("barrage_hit", $"Bubble Launcher: a Hamon bubble burst on player {hit.playerID}.");
        }

        private void Pop(bool onFoe)
        {
            var col = big ? PbColors.Ripple : PbColors.Bubble;
            Fx.Ring(pos, size * 0.4f, size * (big ? 3.2f : 1.8f), PbColors.A(col, 0.85f),
                big ? 0.3f : 0.2f);
            Fx.Sparks(pos, Vector2.up, 360f, big ? 12 : 6, 3f, big ? 11f : 7f,
                PbColors.A(PbColors.Bubble, 0.9f), 0.25f, 0.08f);
            if (big)
            {
                Fx.Ring(pos, 0.2f, Mathf.Max(0.5f, BtCfg.BlRadius.Value) * 2f,
                    PbColors.A(PbColors.RippleHot, 0.8f), 0.25f);
                Fx.Star(pos, 2.4f, PbColors.RippleHot, 0.2f);
            }
            // Only hits and big bubbles make a sound; quiet expiries of small bubbles stay silent.
            if (onFoe || big)
            {
                if (Cine.Now - lastPopSound > 0.05f)
                {
                    lastPopSound = Cine.Now;
                    Sfx.Play(big ? "pb_ripple" : "bt_pop", big ? 0.7f : 0.5f,
                        UnityEngine.Random.Range(0.92f, 1.15f));
                }
            }
            Destroy(gameObject);
        }

        private void Draw()
        {
            // The body pulses ±7%, squashing one axis while stretching the other.
            float pulse = 1f + 0.07f * Mathf.Sin(age * 11f + phase);
            // Grows from 40% to full size within the first 0.12 s (0.4 + 0.12 × 5 = 1).
            float grown = size * Mathf.Min(1f, 0.4f + age * 5f);
            Place(body, grown * pulse, grown / pulse, age * 40f);
            Place(rim, grown * 1.08f, grown * 1.08f, -age * 720f);
            Place(glow, grown * 1.8f, grown * 1.8f, 0f);
        }

        private void Place(SpriteRenderer sr, float sx, float sy, float rot)
        {
            if (sr == null) return;
            sr.transform.position = new Vector3(pos.x, pos.y, 0f);
            sr.transform.rotation = Quaternion.Euler(0f, 0f, rot);
            sr.transform.localScale = new Vector3(sx, sy, 1f);
        }

        /// <summary>
        /// The sprites live on their own GameObjects, so they must be destroyed here with the
        /// bubble.
        /// </summary>
        private void OnDestroy()
        {
            All.Remove(this);
            if (body != null) Destroy(body.gameObject);
            if (rim != null) Destroy(rim.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }
    }
}
