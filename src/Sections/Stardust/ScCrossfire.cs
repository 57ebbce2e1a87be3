/*
 * Gives Magician's Red three effects: an armed gun shot that burns its target, a block-triggered
 * binding lash, and timed burning patches on the ground. ScMagiciansRed registers a StandGun kind
 * and arms it whenever its cooldown has passed on the local client. Its OnShoot hook restarts the
 * cooldown and, with the merged card, launches an orb volley; hits go through OnAnkhHit to ScBurn
 * and ScBind. ScFire keeps damage zones that only hurt players when Tick is called, and sends
 * ScFireFx visuals to every client. ScRedBind and OnAnkhHit both bind through ScBind, which runs
 * ScRopeFx's RPC locally and on the other clients. ScRopeFx holds the target still on the target's
 * own client and draws the tether.
 */
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.Stardust
{
    // Magician's Red: after each cooldown the summoner's gun is armed with a Crossfire Hurricane shot,
    // a flaming ankh that sets whoever it hits ablaze. With the merged card every shot also looses a
    // volley of homing ankhs from the spirit, and hits bind the foe as well.
    public class ScMagiciansRed : Technique
    {
        /// <summary>
        /// Instances used by RearmAll.
        /// </summary>
        internal static readonly List<ScMagiciansRed> All = new List<ScMagiciansRed>();
        /// <summary>
        /// Stays −1 until RegisterKind runs; Update and OnDestroy do nothing with the kind while it
        /// is negative.
        /// </summary>
        internal static int CrossfireKind = -1;

        /// <summary>
        /// Cine time after which a new shot may be armed; 0 means at once.
        /// </summary>
        float readyAt;
        /// <summary>
        /// −10 lets the first shot pass the 0.3 s throttles in OnShoot.
        /// </summary>
        float lastVolley = -10f, lastClip = -10f;
        Gun boundGun;

        protected override void Awake() { base.Awake(); All.Add(this); }

        /// <summary>
        /// Zeroing readyAt lets the next local Update arm a shot immediately.
        /// </summary>
        internal static void RearmAll()
        {
            foreach (var mr in All)
                if (mr != null) { mr.readyAt = 0f; mr.lastVolley = -10f; }
        }

        internal static void RegisterKind()
        {
            CrossfireKind = StandGun.Register(new StandGun.Kind
            {
                Name = "Crossfire Hurricane",
                DamageMult = Mathf.Clamp(ScCfg.MrShotDamage.Value, 0.1f, 5f),
                SpeedMult = Mathf.Clamp(ScCfg.MrShotSpeed.Value, 0.2f, 3f),
                Glow = Color.clear,
                OnBullet = (bullet, owner) =>
                    ScBulletSkin.Attach(bullet, ScSprites.Ankh, ScColors.Flame, 1.1f, false, true),
                OnHit = (owner, target, point, bullet) => OnAnkhHit(owner, target),
                OnHitFx = (owner, target, point) =>
                {
                    Core.Fx.Flash(point, 3f, ScColors.A(ScColors.Flame, 0.9f), 0.2f);
                    Core.Fx.Ring(point, 0.3f, 3.2f, ScColors.A(ScColors.Ember, 0.8f), 0.3f);
                    Core.Fx.Sparks(point, Vector2.up, 200f, 12, 5f, 13f, ScColors.A(ScColors.Flame, 0.95f), 0.35f, 0.16f);
                }
            });
        }

        internal static bool Merged(Player p) { return CardGate.Has(p, "Crossfire Special"); }
        internal static float Cooldown(Player p)
        {
            // With the merged card the Crossfire Special cooldown applies; either value is clamped
            // to 0.5–7 s.
            return Mathf.Clamp(Merged(p) ? ScCfg.CsCooldown.Value : ScCfg.MrCooldown.Value, 0.5f, 7f);
        }

        void Start() { BindGun(); }

        void Update()
        {
            // Runs on every client before the local check, so remote copies also hook OnShoot for
            // the spirit animation. The check repeats every 30 frames to follow gun changes.
            if (Time.frameCount % 30 == 0) BindGun();
            if (!IsLocal || !Alive || CrossfireKind < 0) return;
            if (TimeStop.IsFrozen(player)) return;
            // A shot is armed only once the cooldown has passed and none is already armed.
            if (Cine.Now < readyAt || StandGun.IsArmed(player, CrossfireKind)) return;
            StandGun.Arm(player, CrossfireKind, 1, 30f);
            ScLog.Once("mr_arm", "Magician's Red armed a Crossfire Hurricane shot for the first time.");
        }

        void BindGun()
        {
            var g = Gun;
            // Returning on the same gun prevents OnShoot from being subscribed twice.
            if (g == boundGun) return;
            UnbindGun();
            boundGun = g;
            if (boundGun != null) boundGun.ShootPojectileAction += OnShoot;
        }

        void UnbindGun()
        {
            if (boundGun != null) boundGun.ShootPojectileAction -= OnShoot;
            boundGun = null;
        }

        void OnDestroy()
        {
            UnbindGun();
            All.Remove(this);
            if (player != null && CrossfireKind >= 0) StandGun.Disarm(player, CrossfireKind);
        }

        void OnShoot(GameObject bullet)
        {
            try
            {
                // Ignores bullets of any other kind.
                if (StandGun.KindOf(bullet) != CrossfireKind) return;
                // The spirit animation plays at most once per 0.3 s. It aims along the bullet's
                // velocity when the speed is above 0.1 (sqrMagnitude 0.01), and otherwise along
                // the aim direction.
                if (Cine.Now - lastClip > 0.3f)
                {
                    lastClip = Cine.Now;
                    var mt = bullet != null ? bullet.GetComponent<MoveTransform>() : null;
                    Vector2 dir = mt != null && ((Vector2)mt.velocity).sqrMagnitude > 0.01f ? (Vector2)mt.velocity : (Vector2)data.aimDirection;
                    Core.StandSpirit.Play(player, "crossfire", 0.45f, dir);
                }

                if (!IsLocal) return;
                // The cooldown counts from every Crossfire bullet, including those the volley
                // throttle below skips.
                readyAt = Cine.Now + Cooldown(player);
                // Bullets within 0.3 s of each other produce one sound and one volley.
                if (Cine.Now - lastVolley < 0.3f) return;
                lastVolley = Cine.Now;
                Sfx.Play("sc_flame", 0.7f);
                ScLog.Once("mr_shot", "Crossfire Hurricane shot fired for the first time.");

                if (!Merged(player) || !Alive) return;
                Vector2 from = ScAim.SpiritOrigin(player);
                Player target = ScAim.Nearest(player, from, 60f, false);
                // Damage is scaled by ScNet.Scale for the shooter; negative config values count as
                // 0.
                float dmg = Mathf.Max(0f, ScCfg.CsAnkhDamage.Value) * ScNet.Scale(player);
                // The ankh count is clamped to 1–10. Every orb carries both the burn and the bind
                // flag.
                ScOrb.Volley(player, ScOrbKind.Ankh, from, AimOwner(),
                    Mathf.Clamp(ScCfg.CsAnkhs.Value, 1, 10), 80f, ScCfg.CsAnkhSpeed.Value, dmg,
                    target, ScOrb.FlagBurn | ScOrb.FlagBind);
                ScLog.Once("cs_volley", "Crossfire Special loosed its homing ankhs for the first time.");
            }
            catch (System.Exception ex) { ScLog.Warn("mr_shoot", "Magician's Red shot: " + ex); }
        }

        // Burn the struck foe; with the merged card the foe is bound as well.
        internal static void OnAnkhHit(Player owner, Player target)
        {
            // A time-frozen owner's hits have no effect.
            if (owner == null || target == null || TimeStop.IsFrozen(owner)) return;
            ScBurn.Apply(owner, target,
                Mathf.Max(0f, ScCfg.MrBurnDamage.Value) * ScNet.Scale(owner),
                Mathf.Clamp(ScCfg.MrBurnSeconds.Value, 0.25f, 4f));
            // The bind lasts at least 0.1 s.
            if (Merged(owner)) ScBind.Apply(owner, target, Mathf.Max(0.1f, ScCfg.CsBindSeconds.Value));
            ScLog.Once("mr_hit", "Crossfire Hurricane shot hit and set a foe ablaze for the first time.");
        }
    }

    internal static class ScFire
    {
        /// <summary>
        /// Until is when the zone expires, Next is the Cine time of its next tick, and PerTick is
        /// the damage dealt per tick.
        /// </summary>
        sealed class Zone
        {
            public Player Owner;
            public Vector2 At;
            public float Radius, Until, PerTick, Next;
        }
        static readonly List<Zone> Zones = new List<Zone>();
        /// <summary>
        /// Instance IDs of bullets that already left a patch. The set is emptied once it holds more
        /// than 128 entries.
        /// </summary>
        static readonly HashSet<int> Done = new HashSet<int>();
        const float TickEvery = 0.25f;

        // A spent ankh leaves a burning patch on the ground below it; foes standing in it burn
        // in ticks for a few seconds. One patch per bullet.
        internal static void FromBullet(Player owner, GameObject bullet, Vector2 at)
        {
            if (owner == null || bullet == null || TimeStop.IsFrozen(owner)) return;
            if (Done.Count > 128) Done.Clear();
            if (!Done.Add(bullet.GetInstanceID())) return;
            Vector2 ground;
            // Looks down up to 3.2 units from 0.2 above the hit, and sets the patch 0.15 above any
            // ground found.
            if (Technique.CastTerrainHit(at + Vector2.up * 0.2f, Vector2.down, 3.2f, out ground, out _))
                at = ground + Vector2.up * 0.15f;

            float seconds = Mathf.Clamp(ScCfg.MrFireSeconds.Value, TickEvery, 5f);
            float radius = Mathf.Clamp(ScCfg.MrFireRadius.Value, 0.5f, 5f);
            // With 2 s, ticks = 8 and each tick deals a share of total/8 of the damage.
            int ticks = Mathf.Max(1, Mathf.RoundToInt(seconds / TickEvery));
            float perTick = Mathf.Max(0f, ScCfg.MrFireDamage.Value) * ScNet.Scale(owner) / ticks;
            Zones.Add(new Zone
            {
                Owner = owner, At = at, Radius = radius,
                Until = Cine.Now + (ticks + 0.5f) * TickEvery, PerTick = perTick, Next = Cine.Now + TickEvery
            });
            // Runs the visual locally, then sends it to the other clients.
            ScFireFx.ScFireRpc(owner.playerID, at.x, at.y, radius, seconds);
            if (Players.Networked)
                global::UnboundLib.NetworkingManager.RPC_Others(typeof(ScFireFx), "ScFireRpc",
                    owner.playerID, at.x, at.y, radius, seconds);
            ScLog.Once("mr_fire", string.Format("Crossfire Hurricane left its flames for the first time (radius {0:0.#}, {1:0.#}s).", radius, seconds));
        }

        internal static void Tick()
        {
            if (Zones.Count == 0) return;
            float now = Cine.Now;
            PlayerManager pm = PlayerManager.instance;
            // Walking backwards keeps RemoveAt from skipping entries.
            for (int i = Zones.Count - 1; i >= 0; i--)
            {
                Zone z = Zones[i];
                if (z.Owner == null || z.Next > z.Until) { Zones.RemoveAt(i); continue; }
                // At most one tick per call; a late zone catches up over later calls.
                if (now < z.Next) continue;
                z.Next += TickEvery;
                // Next is advanced before this check, so ticks while the owner is frozen are used
                // up without damage.
                if (TimeStop.IsFrozen(z.Owner) || pm == null || pm.players == null) continue;
                foreach (Player q in pm.players)
                {
                    if (!ScNet.IsEnemy(z.Owner, q)) continue;
                    // A player counts as inside when within the radius plus 60% of their own
                    // radius.
                    if (Vector2.Distance(q.transform.position, z.At) > z.Radius + Players.Radius(q) * 0.6f) continue;
                    ScNet.Damage(q, z.Owner, Vector2.up, z.PerTick);
                    ScLog.Once("mr_fire_hit", "A foe stood in Crossfire Hurricane's flames for the first time.");
                }
            }
        }

        internal static void ClearAll() { Zones.Clear(); Done.Clear(); }
    }

    // Visual only: a flickering burning patch on the ground with rising sparks.
    public class ScFireFx : MonoBehaviour
    {
        static readonly List<ScFireFx> All = new List<ScFireFx>();

        Vector2 at;
        /// <summary>
        /// next is the Cine time of the next spark.
        /// </summary>
        float radius, life, age, next;
        SpriteRenderer glow;

        [UnboundRPC]
        public static void ScFireRpc(int ownerID, float x, float y, float radius, float seconds)
        {
            var go = new GameObject("SV_ScFire");
            var fx = go.AddComponent<ScFireFx>();
            fx.at = new Vector2(x, y);
            fx.radius = Mathf.Clamp(radius, 0.3f, 6f);
            fx.life = Mathf.Clamp(seconds, 0.1f, 6f);
            go.transform.position = new Vector3(x, y, 0f);
            fx.glow = ScSprites.Make("FireGlow", Visuals.GlowSprite, ScColors.A(ScColors.Flame, 0f), 13, go.transform);
            All.Add(fx);
            Core.Fx.Flash(fx.at, fx.radius * 1.8f, ScColors.A(ScColors.Ember, 0.7f), 0.18f);
            Sfx.Play("sc_flame", 0.55f, 0.85f);
        }

        internal static void ClearAll()
        {
            foreach (var fx in All.ToArray())
                if (fx != null) Destroy(fx.gameObject);
            All.Clear();
        }

        void Update()
        {
            age += Time.deltaTime;
            if (age >= life + 0.3f) { Destroy(gameObject); return; }
            // Fades in over 0.1 s, and fades out over 0.3 s once life has passed.
            float fade = age > life ? Mathf.Clamp01(1f - (age - life) / 0.3f) : Mathf.Clamp01(age / 0.1f);
            // Horizontal size is 2.2× the radius with a 5% pulse; height is 0.55 of that, giving a
            // flat ellipse.
            float flicker = radius * 2.2f * (1f + 0.05f * Mathf.Sin(age * 9f));
            glow.transform.localScale = new Vector3(flicker, flicker * 0.55f, 1f);
            glow.color = ScColors.A(ScColors.Flame, 0.32f * fade);
            // A spark every 0.035 s, and none during the fade-out.
            if (Cine.Now < next || age > life) return;
            next = Cine.Now + 0.035f;
            Vector2 from = at + new Vector2(Random.Range(-radius, radius) * 0.9f, Random.Range(-0.1f, 0.3f));
            Color c = Random.value < 0.55f ? ScColors.Flame : ScColors.Ember;
            Core.Fx.Spark(from, new Vector2(Random.Range(-0.6f, 0.6f), Random.Range(3f, 6.5f)),
                0.22f, ScColors.A(c, 0.85f), 0.4f, 16);
        }

        void OnDestroy() { All.Remove(this); }
    }

    // Red Bind: on block, a burning lash at the nearest foe in reach damages them, sets them ablaze
    // and binds them for a moment. A blocking target stops the rope (fizzle burst, no damage).
    public class ScRedBind : BlockTechnique
    {
        internal static readonly List<ScRedBind> All = new List<ScRedBind>();
        /// <summary>
        /// Cine time before which a block does nothing.
        /// </summary>
        float readyAt;

        protected override void Awake() { base.Awake(); All.Add(this); }
        protected override void OnDestroy() { base.OnDestroy(); All.Remove(this); }

        internal static void RearmAll()
        {
            foreach (var rb in All)
                if (rb != null) rb.readyAt = 0f;
        }

        internal static float BindSeconds(Player p)
        {
            int copies = Cards.Copies.Capped<ScRedBind>(p, ScCfg.RbMaxCopies.Value);
            // Each copy beyond the first adds time, capped by RbMaxCopies. With 1 s base, 0.25 per
            // copy and 3 copies, the bind is 1.5 s; the result is clamped to 0.2–4 s.
            return Mathf.Clamp(ScCfg.RbSeconds.Value + Mathf.Max(0f, ScCfg.RbSecondsPerCopy.Value) * (copies - 1), 0.2f, 4f);
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive) return;
            // With the merged card, Red Bind stays inactive until Magician's Red is evolved.
            if (ScMagiciansRed.Merged(player) && !Core.StandRules.Evolved(player, "Magician's Red")) return;
            if (TimeStop.IsFrozen(player) || Cine.Now < readyAt) return;

            Vector2 from = ScAim.SpiritOrigin(player);
            Player target = ScAim.Nearest(player, from, Mathf.Max(2f, ScCfg.RbRange.Value), true);
            // With no target in reach, the cooldown is not spent.
            if (target == null) return;
            // The cooldown starts even when the target's block makes the lash fizzle.
            readyAt = Cine.Now + Mathf.Clamp(ScCfg.RbCooldown.Value, 0.5f, 7f);

            float seconds = BindSeconds(player);
            // A blocking target takes no damage, burn or bind; every client only shows the fizzle.
            if (ScNet.Blocking(target))
            {
                ScRopeFx.ScRopeFizzleRpc(player.playerID, target.playerID);
                if (Players.Networked)
                    global::UnboundLib.NetworkingManager.RPC_Others(typeof(ScRopeFx), "ScRopeFizzleRpc",
                        player.playerID, target.playerID);
                return;
            }
            float scale = ScNet.Scale(player);
            // Knockback points from the spirit toward the target.
            ScNet.Damage(target, player, (Vector2)target.transform.position - from,
                Mathf.Max(0f, ScCfg.RbDamage.Value) * scale);
            ScBurn.Apply(player, target, Mathf.Max(0f, ScCfg.RbBurnDamage.Value) * scale, seconds);
            ScBind.Apply(player, target, seconds);
            ScLog.Once("rb_bind", string.Format("Red Bind lashed a foe for the first time ({0:0.0}s bind).", seconds));
        }
    }

    internal static class ScBind
    {
        internal static void Apply(Player owner, Player target, float seconds)
        {
            if (owner == null || target == null) return;
            // Called locally and sent to the others, so every client runs the bind once.
            ScRopeFx.ScBindRpc(owner.playerID, target.playerID, seconds);
            if (Players.Networked)
                global::UnboundLib.NetworkingManager.RPC_Others(typeof(ScRopeFx), "ScBindRpc",
                    owner.playerID, target.playerID, seconds);
        }
    }

    // On every client: the bound target's own client holds it still through ScMove.Bind unless it is
    // blocking, and a twin fire tether runs from the wielder's spirit to the bound foe with rings and
    // sparks at the foe; it fades as the bind runs out.
    public class ScRopeFx : MonoBehaviour
    {
        static readonly List<ScRopeFx> All = new List<ScRopeFx>();
        /// <summary>
        /// Segments per strand; there are two strands.
        /// </summary>
        const int Segments = 8;

        Player owner, target;
        /// <summary>
        /// Cine time when the tether ends.
        /// </summary>
        float until, age;
        float ringTimer;
        SpriteRenderer[] segs;

        [UnboundRPC]
        public static void ScBindRpc(int ownerID, int targetID, float seconds)
        {
            var owner = Players.ById(ownerID);
            var target = Players.ById(targetID);
            if (owner == null || target == null || target.data == null || target.data.dead) return;
            float s = Mathf.Clamp(seconds, 0.1f, 4f);
            // Only the target's own client freezes its movement, and only if the target is not
            // blocking when the RPC arrives. Other clients only draw the effect.
            if (Players.IsLocal(target.data) && !ScNet.Blocking(target)) ScMove.Bind(target, s);
            Spawn(owner, target, s);
            var spirit = Core.StandSpirit.Of(owner);
            if (spirit != null) spirit.Strike(target.transform.position, 0.3f);
            Sfx.Play("sc_bind", 0.85f);
        }

        [UnboundRPC]
        public static void ScRopeFizzleRpc(int ownerID, int targetID)
        {
            var target = Players.ById(targetID);
            if (target == null) return;
            Core.Fx.Sparks(target.transform.position, Vector2.up, 360f, 8, 3f, 8f, ScColors.A(ScColors.Ember, 0.9f), 0.25f, 0.1f);
            Core.Fx.Ring(target.transform.position, 0.4f, 2.2f, ScColors.A(Color.white, 0.6f), 0.2f);
        }

        internal static void ClearAll()
        {
            foreach (var fx in All.ToArray())
                if (fx != null) Destroy(fx.gameObject);
            All.Clear();
        }

        static void Spawn(Player o, Player t, float seconds)
        {
            // A second bind on the same owner and target extends the existing rope without ever
            // shortening it, rather than adding another.
            foreach (var fx in All)
                if (fx != null && fx.owner == o && fx.target == t)
                {
                    fx.until = Mathf.Max(fx.until, Cine.Now + seconds);
                    return;
                }
            var go = new GameObject("SV_ScRope");
            var rope = go.AddComponent<ScRopeFx>();
            rope.owner = o; rope.target = t; rope.until = Cine.Now + seconds;
            rope.segs = new SpriteRenderer[Segments * 2];
            for (int i = 0; i < rope.segs.Length; i++)
                rope.segs[i] = ScSprites.Make("RopeSeg", Core.Fx.BeamSprite, Color.clear, 16, go.transform);
            All.Add(rope);
        }

        void Update()
        {
            age += Time.deltaTime;
            // The rope goes as soon as either player is missing, dead or inactive, or when the
            // time runs out.
            if (owner == null || target == null || target.data == null || target.data.dead || !target.gameObject.activeInHierarchy
                || owner.data == null || owner.data.dead || !owner.gameObject.activeInHierarchy
                || Cine.Now >= until) { Destroy(gameObject); return; }
            Vector2 from = ScAim.SpiritOrigin(owner);
            Vector2 to = (Vector2)target.transform.position;
            Vector2 d = to - from;
            // Unit perpendicular to the tether, along which the strands sway.
            Vector2 p = new Vector2(-d.y, d.x).normalized;
            // Fades out over the last 0.2 s and fades in over the first 0.08 s.
            float fade = Mathf.Clamp01((until - Cine.Now) / 0.2f) * Mathf.Clamp01(age / 0.08f);
            for (int strand = 0; strand < 2; strand++)
            {
                float sign = strand == 0 ? 1f : -1f;
                Vector2 prev = from;
                for (int i = 1; i <= Segments; i++)
                {
                    float t = i / (float)Segments;
                    // sin(tπ) is zero at both ends, so the strands meet at the spirit and at the
                    // target. The opposite signs mirror the two strands, with a sway of up to
                    // 0.45.
                    float off = Mathf.Sin(t * Mathf.PI) * (0.45f * Mathf.Sin(age * 14f + t * 9f + strand * 2f)) * sign;
                    Vector2 cur = from + d * t + p * off;
                    // Strand 1 uses slots 8–15; for example i=1 maps to 8.
                    var r = segs[strand * Segments + i - 1];
                    Core.Fx.Stretch(r, prev, cur, 0.2f + 0.06f * Mathf.Sin(age * 30f + i));
                    Color c = ((i + strand) % 2 == 0) ? ScColors.Flame : ScColors.Ember;
                    r.color = ScColors.A(c, 0.85f * fade);
                    prev = cur;
                }
            }
            ringTimer -= Time.deltaTime;
            // Rings and sparks appear every 0.12 s, and only while the target's body is visible.
            if (ringTimer <= 0f && BodyVisibility.Visible(target))
            {
                ringTimer = 0.12f;
                Core.Fx.Ring(to, 0.6f, 2.4f, ScColors.A(ScColors.Flame, 0.6f * fade), 0.2f);
                Core.Fx.Spark(to + p * Random.Range(-0.6f, 0.6f), Vector2.up * 5f, 0.2f, ScColors.A(ScColors.Ember, 0.9f), 0.3f, 18);
            }
        }

        void OnDestroy() { All.Remove(this); }
    }
}
