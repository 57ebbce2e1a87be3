/*
 * Turns shots into fans of homing Hamon bubbles. PbBubbleEffect listens to its gun's projectile
 * event. On the owning client, OnShoot applies the cooldowns, picks a bubble count, runs
 * PbBubbleVolley locally and sends the same arguments to the other clients by RPC. Each client
 * then spawns PbBubble objects whose spread and speed come from the volley id and bubble index,
 * not from Random. A bubble steers toward the nearest enemy and pops on terrain, at the map edge,
 * on timeout or on contact, but only the owner's client applies its damage.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Util;


namespace StandverseCards.Sections.PhantomBlood
{
    // ---- BUBBLE CUTTER: fantasy Hamon bubbles that home on the nearest foe ----
    public class PbBubbleEffect : Technique
    {
        /// <summary>
        /// The gun currently subscribed to, kept so the handler can be removed from that same gun
        /// when it changes or this component is destroyed.
        /// </summary>
        private Gun boundGun;
        /// <summary>
        /// Time.time before which normal volleys are skipped; nextBarrage gates Bubble Launcher
        /// barrages separately.
        /// </summary>
        private float nextVolley;
        private float nextBarrage;
        /// <summary>
        /// Per-component counter whose value becomes the id that seeds a volley's spread and names
        /// its bubbles.
        /// </summary>
        private int seq;

        private void Start() { Bind(); }
        /// <summary>
        /// Bind returns at once when the gun is unchanged, so this check costs only a comparison.
        /// </summary>
        private void Update()
        {
            // periodic re-bind in case the gun object changed
            if (Time.frameCount % 30 == 0) Bind();
        }
        /// <summary>
        /// Moves the OnShoot subscription to the current gun, unsubscribing the old one first so
        /// the handler is never attached twice or left on an old gun.
        /// </summary>
        private void Bind()
        {
            Gun g = Gun;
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
        /// Zeroes both cooldowns so the next qualifying shot fires at once.
        /// </summary>
        internal void Rearm() { nextVolley = 0f; nextBarrage = 0f; }

        private void OnShoot(GameObject bullet)
        {
            try
            {
                // Only the owning client decides volleys; other clients only receive them through
                // PbBubbleVolley.
                if (!IsLocal || !Alive) return;

                // ---- Bubble Launcher combo: Ripple bullets detonate a "hamon bubble" barrage ----
                bool hasLauncher = GetComponent<PbLauncherEffect>() != null;
                PbShotTag tag = bullet != null ? bullet.GetComponent<PbShotTag>() : null;
                // A barrage needs the Launcher marker, a bullet tagged with flag 1, and its own
                // cooldown elapsed; it bypasses the volley cooldown but still pushes nextVolley
                // forward below.
                bool barrage = hasLauncher && tag != null && tag.Has(1) && Time.time >= nextBarrage;
                if (barrage) nextBarrage = Time.time + PbShots.AttackSpan(player);
                else if (Time.time < nextVolley) return;              // normal all-shot cooldown
                // Both paths restart the volley cooldown, floored at 0.1 s so volleys come at most
                // every 0.1 s.
                nextVolley = Time.time + Mathf.Max(0.1f, PbCfg.BcInterval.Value);

                int count;
                if (barrage) count = Mathf.Clamp(PbCfg.BlBubbles.Value, 1, 12);
                else
                {
                    int copies = Copies.Of<PbBubbleEffect>(player);
                    int extra = hasLauncher ? Mathf.Max(0, PbCfg.BlExtraVolley.Value) : 0;   // Launcher rides the normal volley
                    // Base plus the per-copy bonus for each copy beyond the first plus the
                    // Launcher extra, clamped to 1..max(1, BcMax) + extra; e.g. base 3, per-copy
                    // 1, three copies, no Launcher and max 4 gives 3 + 2 = 5, cut to 4. The extra
                    // is added to the cap too, so the Launcher still adds bubbles at the cap.
                    count = Mathf.Clamp(PbCfg.BcBubbles.Value + Mathf.Max(0, PbCfg.BcPerCopy.Value) * Mathf.Max(0, copies - 1) + extra,
                        1, Mathf.Max(1, PbCfg.BcMax.Value) + extra);
                }

                Vector2 aim = AimOwner();
                Vector2 org = Ahead(transform.position, aim, Util.Players.Radius(player) + 0.5f);
                int id = ++seq;
                // Runs locally first, then the same arguments go to every other client so all of
                // them spawn matching bubbles.
                PbBubbleVolley(player.playerID, id, org.x, org.y, aim.x, aim.y, count, barrage);
                if (Util.Players.Networked)
                    NetworkingManager.RPC_Others(typeof(PbBubbleEffect), nameof(PbBubbleVolley), player.playerID, id, org.x, org.y, aim.x, aim.y, count, barrage);
                PbLog.Once(barrage ? "barrage" : "bubbles", barrage ? "Bubble Launcher: first Hamon bubble barrage (" + count + " bubbles)." : "Bubble Cutter: first volley (" + count + " bubbles).");
            }
            catch (System.Exception e) { PbLog.WarnOnce("bubbles", "Bubble Cutter: " + e.Message); }
        }

        /// <summary>
        /// Runs on each client and re-checks its input: it skips unknown or dead owners, falls back
        /// to a rightward aim when the vector is near zero and re-clamps count to 1..12.
        /// </summary>
        [UnboundRPC]
        public static void PbBubbleVolley(int playerID, int id, float ox, float oy, float dx, float dy, int count, bool big)
        {
            Player owner = Util.Players.ById(playerID);
            if (owner == null || owner.data == null || owner.data.dead) return;
            Vector2 aim = new Vector2(dx, dy);
            if (aim.sqrMagnitude < 0.0001f) aim = Vector2.right;
            aim.Normalize();
            Vector2 org = new Vector2(ox, oy);
            count = Mathf.Clamp(count, 1, 12);
            float spread = big ? 80f : 38f;
            for (int k = 0; k < count; k++)
            {
                // t spaces bubbles evenly from -0.5 to 0.5 of the spread, so three normal bubbles
                // sit at -19, 0 and 19 degrees before the hash jitter of (value - 0.5) * 8
                // degrees; a single bubble gets t = 0 and flies along the aim.
                float t = count > 1 ? (k / (float)(count - 1)) - 0.5f : 0f;
                float ang = (t * spread + (PbHash.Unit(id, k) - 0.5f) * 8f) * Mathf.Deg2Rad;
                float c = Mathf.Cos(ang), s = Mathf.Sin(ang);
                // Rotates the aim by ang with the standard 2D rotation matrix.
                Vector2 d = new Vector2(aim.x * c - aim.y * s, aim.x * s + aim.y * c);
                float speed = Mathf.Max(3f, PbCfg.BcSpeed.Value) * (0.8f + 0.4f * PbHash.Unit(k, id));
                // Bubble id packs volley and index as id * 16 + k; with k at most 11, one volley's
                // ids never reach the next volley's.
                PbBubble.Spawn(owner, id * 16 + k, org, d, speed, big);
            }
            // Normal volleys pick a random pitch from 1.0 to 1.15; barrages use a fixed pitch and
            // add a ring and flash at the origin.
            Sfx.Play("pb_bubble", big ? 0.85f : 0.55f, big ? 0.85f : Random.Range(1.0f, 1.15f));
            if (big) { Fx.Ring(org, 0.4f, 3.6f, PbColors.A(PbColors.Ripple, 0.85f), 0.3f); Fx.Flash(org, 2.4f, PbColors.A(PbColors.Bubble, 0.7f), 0.15f); }
        }
    }

    // A drifting Hamon bubble that seeks the nearest foe.
    public class PbBubble : MonoBehaviour
    {
        /// <summary>
        /// Live bubbles, added in Spawn and removed in OnDestroy, so ClearAll can reach them all.
        /// </summary>
        private static readonly List<PbBubble> All = new List<PbBubble>();
        /// <summary>
        /// Shared by all bubbles: pop sounds play at most once per 0.05 s however many pop
        /// together; -10 lets the first play.
        /// </summary>
        private static float lastPopSound = -10f;
        private Player owner; private int ownerId; private int bid; private bool isOwner, big;
        private Vector2 pos, vel;
        private float age, life, speed0;
        private float turn, size;            // turn rate (deg/s), bubble scale
        private float phase, retarget; private Player target;
        private SpriteRenderer body, rim, glow;

        /// <summary>
        /// Barrage bubbles live 1.2 times longer, are larger and scale their turn rate by BlTurn.
        /// Phase is taken from the bubble id rather than Random. Draw runs once at the end so the
        /// sprites are placed before the first Update.
        /// </summary>
        internal static void Spawn(Player owner, int bid, Vector2 from, Vector2 dir, float speed, bool big)
        {
            PbBubble b = new GameObject("SV_PbBubble").AddComponent<PbBubble>();
            b.owner = owner; b.ownerId = owner.playerID; b.bid = bid;
            b.isOwner = Util.Players.IsLocal(owner.data); b.big = big;
            b.pos = from; b.vel = dir * speed; b.speed0 = speed;
            b.life = Mathf.Max(0.3f, PbCfg.BcSeconds.Value) * (big ? 1.2f : 1f);
            b.turn = Mathf.Max(0f, PbCfg.BcTurn.Value) * (big ? Mathf.Max(0.1f, PbCfg.BlTurn.Value) : 1f);
            b.size = big ? 1.25f : 0.8f;
            b.phase = PbHash.Unit(bid, 7) * 6.28f;
            b.glow = Fx.MakeSprite("SV_PbBubbleGlow", Visuals.GlowSprite, PbColors.A(big ? PbColors.Ripple : PbColors.Bubble, big ? 0.45f : 0.28f), 14);
            b.body = Fx.MakeSprite("SV_PbBubble", Fx.Sprite("pb_bubble", 0.5f, 0.5f) ?? Visuals.GlowSprite, Color.white, 15);
            b.rim = Fx.MakeSprite("SV_PbBubbleRim", Fx.RingSprite, PbColors.A(PbColors.Ripple, big ? 0.95f : 0.7f), 16);
            All.Add(b);
            b.Draw();
        }
        /// <summary>
        /// Iterates a copy and then clears the list; entries already destroyed show as null and are
        /// skipped.
        /// </summary>
        internal static void ClearAll() { foreach (var b in All.ToArray()) { if (b != null) Destroy(b.gameObject); } All.Clear(); }

        private void Update()
        {
            // A bubble whose tick throws destroys itself so the error does not repeat every frame.
            try { Tick(Time.deltaTime); }
            catch (System.Exception e) { PbLog.WarnOnce("bubble", "Bubble flight failed: " + e.Message); Destroy(gameObject); }
        }

        private void Tick(float dt)
        {
            age += dt;
            if (owner == null || age >= life) { Pop(false); return; }

            // Home on the nearest living enemy, with a gentle curving slip and a slow-down early in flight.
            retarget -= dt;
            // Looks for the nearest enemy within 26 units every 0.15 s, or at once when the
            // current target is missing or dead.
            if (retarget <= 0f || target == null || target.data == null || target.data.dead) { retarget = 0.15f; target = PbAim.Nearest(owner, pos, 26f); }
            // Speed eases from full to two thirds over the first 0.5 s; e.g. speed0 10 gives 8.3
            // at age 0.25 and 6.6 from age 0.5 on.
            float targetSpeed = Mathf.Lerp(speed0, speed0 * 0.66f, Mathf.Clamp01(age / 0.5f));
            Vector2 dir = vel.sqrMagnitude > 0.0001f ? vel.normalized : Vector2.right;
            // Homing waits 0.12 s so the fan spreads first; the heading then turns toward the
            // target by at most turn * dt degrees per frame, the shorter way round.
            if (target != null && age > 0.12f)
            {
                Vector2 to = (Vector2)target.transform.position - pos;
                float ta = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                float td = Mathf.Atan2(to.y, to.x) * Mathf.Rad2Deg;
                float na = Mathf.MoveTowardsAngle(ta, td, turn * dt) * Mathf.Deg2Rad;
                dir = new Vector2(Mathf.Cos(na), Mathf.Sin(na));
            }
            vel = dir * targetSpeed;
            // The sideways wobble moves only the position and is never stored in vel, so it does
            // not feed back into the heading.
            Vector2 wobble = new Vector2(-dir.y, dir.x) * (Mathf.Sin(age * 9f + phase) * 0.9f);
            pos += (vel + wobble) * dt;

            // Touching terrain within 0.3 of the size, or leaving the map bounds beyond a 6 unit
            // margin, pops it without damage.
            if (Technique.OverlapsTerrain(pos, size * 0.3f) || !MapBounds.Contains(pos, 6f)) { Pop(false); return; }

            PlayerManager mgr = PlayerManager.instance;
            if (mgr != null && mgr.players != null)
            {
                // Contact means the distance is within the player's radius plus 0.45 of the bubble
                // size; the first enemy found ends the tick. Every client pops the bubble, but
                // only the owner's client deals damage.
                foreach (Player p in mgr.players)
                    if (PbAim.IsEnemy(owner, p) && ((Vector2)p.transform.position - pos).magnitude <= Util.Players.Radius(p) + size * 0.45f)
                    {
                        if (isOwner) OwnerPop(p, dir);
                        Pop(true); return;
                    }
            }
            Draw();
        }

        /// <summary>
        /// Damage is scaled by the owner's gun. A normal bubble hurts only the player it touched; a
        /// barrage bubble hurts every enemy within BlRadius plus that enemy's radius, times
        /// HbVampire (at least 1) when PbVamp.SunWeak holds.
        /// </summary>
        private void OwnerPop(Player hit, Vector2 dir)
        {
            Gun g = owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null;
            float sz = Technique.DamageScale(g);
            if (!big)
            {
                PbAim.Damage(owner, hit, dir, Mathf.Max(0f, PbCfg.BcDamage.Value) * sz);
                PbLog.Once("bubble_hit", "Bubble Cutter: a bubble sliced player " + hit.playerID + ".");
            }
            else
            {
                float radius = Mathf.Max(0.5f, PbCfg.BlRadius.Value);
                foreach (Player p in PbAim.Enemies(owner))
                {
                    Vector2 d = (Vector2)p.transform.position - pos;
                    if (d.magnitude > radius + Util.Players.Radius(p)) continue;
                    float dmg = Mathf.Max(0f, PbCfg.BlDamage.Value) * sz * (PbVamp.SunWeak(p) ? Mathf.Max(1f, PbCfg.HbVampire.Value) : 1f);
                    // An enemy at the burst centre has no usable direction, so the bubble's
                    // heading is used.
                    PbAim.Damage(owner, p, d.sqrMagnitude > 0.01f ? d : dir, dmg);
                }
                PbLog.Once("barrage_hit", "Bubble Launcher: a Hamon bubble burst on player " + hit.playerID + ".");
            }
        }

        private void Pop(bool onFoe)
        {
            Color c = big ? PbColors.Ripple : PbColors.Bubble;
            Fx.Ring(pos, size * 0.4f, size * (big ? 3.2f : 1.8f), PbColors.A(c, 0.85f), big ? 0.3f : 0.2f);
            Fx.Sparks(pos, Vector2.up, 360f, big ? 12 : 6, 3f, big ? 11f : 7f, PbColors.A(PbColors.Bubble, 0.9f), 0.25f, 0.08f);
            if (big)
            {
                Fx.Ring(pos, 0.2f, Mathf.Max(0.5f, PbCfg.BlRadius.Value) * 2f, PbColors.A(PbColors.RippleHot, 0.8f), 0.25f);
                Fx.Star(pos, 2.4f, PbColors.RippleHot, 0.2f);
            }
            // small bubbles that expire or hit terrain stay silent; only hits against foes -- or ripple-bubble blasts -- play
            if ((onFoe || big) && Time.time - lastPopSound > 0.05f) { lastPopSound = Time.time; Sfx.Play(big ? "pb_ripple" : "pb_pop", big ? 0.7f : 0.5f, Random.Range(0.92f, 1.15f)); }
            Destroy(gameObject);
        }

        private void Draw()
        {
            float wob = 1f + 0.07f * Mathf.Sin(age * 11f + phase);
            // Size grows from 0.4 to full by age 0.12, where 0.4 + age * 5 reaches 1; the body
            // squashes up to 7% as x grows and y shrinks, while the rim spins at 720 deg/s against
            // the body's 40 deg/s.
            float grow = size * Mathf.Min(1f, 0.4f + age * 5f);
            Place(body, grow * wob, grow / wob, age * 40f);
            Place(rim, grow * 1.08f, grow * 1.08f, -age * 720f);
            Place(glow, grow * 1.8f, grow * 1.8f, 0f);
        }

        private void Place(SpriteRenderer sr, float sx, float sy, float rot)
        {
            if (sr == null) return;
            sr.transform.position = new Vector3(pos.x, pos.y, 0f);
            sr.transform.rotation = Quaternion.Euler(0f, 0f, rot);
            sr.transform.localScale = new Vector3(sx, sy, 1f);
        }

        /// <summary>
        /// The sprites are separate objects, so they are destroyed here along with leaving All.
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
