using System;
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnityEngine;

namespace StandverseCards.Sections.Stardust
{
    // ---- The section driver: ticks burns and fire each frame, and the
    //      bullet guards after movement ---------------------------------------
    public class ScDriver : MonoBehaviour
    {
        internal static ScDriver Instance;

        internal static void Ensure()
        {
            if (Instance != null) return;
            var go = new GameObject("SV_ScDriver");
            // The driver survives scene loads, and Ensure keeps it to a single instance.
            DontDestroyOnLoad(go);
            Instance = go.AddComponent<ScDriver>();
        }

        void Update()
        {
            // Burn and fire ticks each have their own try, so a failure in one still lets the
            // other run.
            try { ScBurn.Tick(); }
            catch (Exception e) { ScLog.Warn("burn_tick", "Burn tick: " + e); }
            try { ScFire.Tick(); }
            catch (Exception e) { ScLog.Warn("fire_tick", "Fire tick: " + e); }
        }

        void LateUpdate()
        {
            // Guards run in LateUpdate, after movement, so bullet positions are this frame's final
            // ones.
            try { ScGuard.Tick(); }
            catch (Exception e) { ScLog.Warn("guard_tick", "Bullet guard tick: " + e); }
        }
    }

    // Bullet guard zones: each defence is a shape parked under its Stand for
    // a moment, sampled against the path the bullets travel this frame, and
    // a hit is a Cut - quiet and small. A zone belongs to its owner alone: it
    // cuts the owner's enemies' bullets and leaves everything else flying.
    internal static class ScGuard
    {
        // swat: a short beam out along the caster's aim, cutting what it meets.
        internal const int Swat = 0;
        // parry: a ring around the caster, for the full parry window.
        internal const int Parry = 1;
        // sand wall: a fixed line, long enough to ward a whole position.
        internal const int Wall = 2;

        sealed class Zone
        {
            public Player Owner;
            public int Kind;
            public Vector2 A, B;      // wall: endpoints. swat and parry: unused
            public float Radius;
            public float Length;      // swat: beam length
            /// <summary>
            /// The end time is in Cine.Now seconds.
            /// </summary>
            public float Until;
        }

        static readonly List<Zone> Zones = new List<Zone>();
        /// <summary>
        /// A reused list collects hits first; destroying bullets in the middle of the scan would
        /// change the list being read.
        /// </summary>
        static readonly List<Core.Bullets.Entry> Doomed = new List<Core.Bullets.Entry>();
        static float nextSound;

        internal static int Count { get { return Zones.Count; } }

        internal static void Begin(Player owner, int kind, Vector2 a, Vector2 b, float radius, float length, float seconds)
        {
            if (owner == null || radius <= 0f || seconds <= 0f) return;
            // Applied locally first, then sent to the others, so every client holds the same
            // zones.
            ScGuardRpc(owner.playerID, kind, a.x, a.y, b.x, b.y, radius, length, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ScGuard), nameof(ScGuardRpc),
                    owner.playerID, kind, a.x, a.y, b.x, b.y, radius, length, seconds);
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void ScGuardRpc(int ownerID, int kind, float ax, float ay, float bx, float by, float radius, float length, float seconds)
        {
            var o = Players.ById(ownerID);
            if (o == null || o.data == null || o.data.dead) return;
            // a small clamp keeps a guard from outliving the fight
            float s = Mathf.Clamp(seconds, 0.05f, 6f);
            // one swat or parry per player: re-casting swaps the old guard
            // out rather than stacking shapes on one Stand; walls may stack
            Zones.RemoveAll(z => z.Owner == o && z.Kind == kind && kind != Wall);
            var zone = new Zone { Owner = o, Kind = kind,
                A = new Vector2(ax, ay), B = new Vector2(bx, by),
                Radius = Mathf.Clamp(radius, 0.1f, 8f), Length = Mathf.Clamp(length, 0f, 12f),
                Until = Cine.Now + s };
            Zones.Add(zone);
            if (kind == Wall) ScSandWallFx.Spawn(o, zone.A, zone.B, s);
            else if (kind == Parry) ScParryFx.Begin(o, s, zone.Radius);
            ScLog.Once("guard_" + kind, string.Format("Bullet guard {0} raised for the first time ({1:0.0}s).",
                kind == Swat ? "swat" : (kind == Parry ? "parry" : "sand wall"), s));
        }

        internal static bool Has(Player p, int kind)
        {
            for (int i = 0; i < Zones.Count; i++)
            {
                var z = Zones[i];
                if (z.Owner == p && z.Kind == kind && Cine.Now < z.Until) return true;
            }
            return false;
        }

        // from the Stand's death, so a guard never outlives its caster
        internal static void ClearPlayer(Player p) { Zones.RemoveAll(z => z.Owner == p); }
        internal static void ClearAll() { Zones.Clear(); }

        internal static void Tick()
        {
            if (Zones.Count == 0) return;
            float now = Cine.Now;
            // The loop runs backward so RemoveAt does not skip the entry that moves into the freed
            // slot.
            for (int i = Zones.Count - 1; i >= 0; i--)
            {
                var z = Zones[i];
                var o = z.Owner;
                if (o == null || o.data == null || o.data.dead || !o.gameObject.activeInHierarchy || now >= z.Until)
                    Zones.RemoveAt(i);
            }
            if (Zones.Count == 0) return;
            Doomed.Clear();
            // the sample window covers this frame's travel, plus a breath, so a
            // bullet dropping between two samples still meets the zone
            float win = Mathf.Max(Time.deltaTime, 0.0166666675f) * 1.6f;
            var list = Core.Bullets.AllNoCopy();
            for (int z2 = 0; z2 < Zones.Count; z2++)
            {
                var z = Zones[z2];
                // A frozen owner's guard cuts nothing while frozen, but its time keeps running.
                if (Core.TimeStop.IsFrozen(z.Owner)) continue;
                ShapeOf(z, out Vector2 a, out Vector2 b);
                for (int i = 0; i < list.Count; i++)
                {
                    var e = list[i];
                    if (e == null || e.Go == null) continue;
                    if (!Core.Bullets.IsEnemyOf(e, z.Owner)) continue;
                    // A bullet already caught by an earlier zone is not tested again, so it is cut
                    // only once.
                    if (Doomed.Contains(e)) continue;
                    Vector2 p0 = e.Go.transform.position;
                    // ahead along this frame's travel to where the bullet is
                    // going, so a fast round is judged along its path not at
                    // one point that it may fly clean past
                    Vector2 v = e.Move != null ? (Vector2)e.Move.velocity : Vector2.zero;
                    // A bullet held by a timestop is judged only where it sits now, not along a
                    // path it is not travelling.
                    if (Core.TimeStop.HeldMoves.Contains(e.Move)) v = Vector2.zero;
                    Vector2 p1 = p0 + v * win;
                    // A bullet is caught when its travel segment comes within Radius of the zone's
                    // segment.
                    if (SegmentDistance(p0, p1, a, b) <= z.Radius) Doomed.Add(e);
                }
            }
            for (int i = 0; i < Doomed.Count; i++) Cut(Doomed[i]);
            Doomed.Clear();
        }

        // the geometry each defence covers, parked on the Stand it serves
        static void ShapeOf(Zone z, out Vector2 a, out Vector2 b)
        {
            switch (z.Kind)
            {
                case Swat:
                {
                    Vector2 from = z.Owner.transform.position;
                    Vector2 dir = z.Owner.data.aimDirection;
                    // An aim of nearly no length would normalise to nothing, so the beam points
                    // right instead.
                    if (dir.sqrMagnitude < 0.01f) dir = Vector2.right;
                    dir.Normalize();
                    a = from + dir * 0.4f;
                    // The beam starts 0.4 units out and is at least 0.5 long, so it never
                    // collapses to a point.
                    b = from + dir * Mathf.Max(0.5f, z.Length);
                    break;
                }
                case Parry:
                    // a single point at the Stand; the radius makes the ring
                    a = b = z.Owner.transform.position;
                    break;
                default:  // Wall
                    a = z.A; b = z.B;
                    break;
            }
        }

        // One chip of energy: the bullet parts around a small flash and is
        // gone. Sparks and the star, one sound - no bigger than that.
        static void Cut(Core.Bullets.Entry e)
        {
            if (e == null || e.Go == null) return;
            Vector2 at = e.Go.transform.position;
            Core.Fx.Star(at, 0.9f, ScColors.A(Color.white, 0.9f), 0.14f);
            Core.Fx.Sparks(at, Vector2.up, 360f, 5, 3f, 8f, ScColors.A(ScColors.Silver, 0.9f), 0.18f, 0.09f);
            UnityEngine.Object.Destroy(e.Go);
            // Sound is limited to one every 0.08 seconds, so a spray of cut bullets plays one
            // sound rather than a burst.
            if (Cine.Now >= nextSound)
            {
                nextSound = Cine.Now + 0.08f;
                Sfx.Play("sc_parry", 0.55f, UnityEngine.Random.Range(0.95f, 1.15f));
            }
            ScLog.Once("guard_cut", "A bullet guard cut an enemy bullet for the first time.");
        }

        /// <summary>
        /// Shortest distance between segments p0–p1 and q0–q1; a segment of nearly zero length is
        /// treated as a point.
        /// </summary>
        internal static float SegmentDistance(Vector2 p0, Vector2 p1, Vector2 q0, Vector2 q1)
        {
            Vector2 u = p1 - p0, v = q1 - q0, w = p0 - q0;
            float uu = Vector2.Dot(u, u), vv = Vector2.Dot(v, v), vw = Vector2.Dot(v, w);
            float s, t;
            // Both segments are points, so the distance is just the gap between them.
            if (uu <= 1e-6f && vv <= 1e-6f) return w.magnitude;
            if (uu <= 1e-6f)
            {
                s = 0f;
                t = Mathf.Clamp01(vw / vv);
            }
            else
            {
                float uw = Vector2.Dot(u, w);
                if (vv <= 1e-6f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-uw / uu);
                }
                else
                {
                    float uv = Vector2.Dot(u, v);
                    float den = uu * vv - uv * uv;
                    // Parallel segments (den near zero) fix s at 0; the clamp on t below then
                    // finds the nearest point.
                    s = den > 1e-6f ? Mathf.Clamp01((uv * vw - uw * vv) / den) : 0f;
                    t = (uv * s + vw) / vv;
                    // When the nearest point falls past an end of q, t is held at that end and s
                    // is worked out again for it.
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-uw / uu);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((uv - uw) / uu);
                    }
                }
            }
            return (p0 + u * s - q0 - v * t).magnitude;
        }
    }

    // The parry read: while the parry lasts, short bars of Stand light flash
    // at random angles on the ring around the body. Visual only: the catching
    // zone is the guard's ring.
    public class ScParryFx : MonoBehaviour
    {
        Player player;
        float until;
        float next;
        float radius;

        internal static void Begin(Player p, float seconds, float radius)
        {
            // Casting again reuses the existing component and only extends its time and radius.
            var fx = p.GetComponent<ScParryFx>() ?? p.gameObject.AddComponent<ScParryFx>();
            fx.player = p;
            fx.until = Cine.Now + seconds;
            fx.radius = radius;
            StandSpirit.Play(p, "parry", seconds,
                p.data != null ? (Vector2)p.data.aimDirection : Vector2.right);
            Sfx.Play("sc_rapier", 0.9f, 1.25f);
        }

        void Update()
        {
            if (player == null || Cine.Now >= until) { Destroy(this); return; }
            // Bars appear at most every 0.06 seconds, and not while the body is hidden or frozen.
            if (Cine.Now < next || !BodyVisibility.Visible(player) || Core.TimeStop.IsFrozen(player)) return;
            next = Cine.Now + 0.06f;
            Vector2 c = player.transform.position;
            float a = UnityEngine.Random.Range(0f, (float)(Math.PI * 2.0));
            Vector2 outb = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
            Vector2 along = new Vector2(-outb.y, outb.x);
            // Each bar runs 1.6 units along the ring's tangent, drawn between 0.75 and 0.85 of the
            // radius.
            Vector2 from = c + outb * radius * 0.75f - along * 0.8f;
            Vector2 to = c + outb * radius * 0.85f + along * 0.8f;
            Core.Fx.Beam(from, to, 0.07f, ScColors.A(ScColors.Silver, 0.75f), 0.09f);
        }

        /// <summary>
        /// Removed once disabled, so a later parry starts over on a fresh component.
        /// </summary>
        void OnDisable() { Destroy(this); }
    }

    // A wall of sand between two points, drawn as a curtain of grain standing
    // in the air. It grows in, sheds grain from its top, and settles away
    // once its time is up. The bullet stopping is the guard zone's work.
    public class ScSandWallFx : MonoBehaviour
    {
        Vector2 a, b;
        float age;
        float life;
        SpriteRenderer body, glow;

        readonly static List<ScSandWallFx> All = new List<ScSandWallFx>();

        internal static void Spawn(Player owner, Vector2 a, Vector2 b, float seconds)
        {
            var go = new GameObject("SV_ScSandWall");
            var w = go.AddComponent<ScSandWallFx>();
            w.a = a; w.b = b; w.life = seconds;
            w.glow = ScSprites.Make("WallGlow", Util.Visuals.GlowSprite, ScColors.A(ScColors.Sand, 0.18f), 14, go.transform);
            w.body = ScSprites.Make("WallBody", ScSprites.SandWall, Color.clear, 15, go.transform);
            ScSandWallFx.All.Add(w);
            w.Draw();
            Sfx.Play("sc_sand", 0.9f, 0.85f);
            StandSpirit.Play(owner, "sandwall", 0.7f, b - a);
        }

        internal static void ClearAll()
        {
            // Iterates over a copy, because OnDestroy removes entries from All.
            foreach (var w in All.ToArray()) if (w != null) Destroy(w.gameObject);
            All.Clear();
        }

        void Update()
        {
            age += Time.deltaTime;
            // It stays 0.35 seconds past its life so the settle and fade can finish.
            if (age >= life + 0.35f) { Destroy(gameObject); return; }
            Draw();
            // the grain that blew off the top of it
            if (UnityEngine.Random.value < 0.35f)
            {
                Vector2 at = Vector2.Lerp(a, b, UnityEngine.Random.value);
                bool settling = age > life;
                Fx.Spark(at, new Vector2(UnityEngine.Random.Range(-0.6f, 0.6f),
                    settling ? -3f : UnityEngine.Random.Range(-0.5f, 1.2f)),
                    0.14f, ScColors.A(ScColors.Sand, 0.8f), 0.4f, 16);
            }
        }

        void Draw()
        {
            // Grows in over the first 0.18 seconds; the fade runs from 1 down to 0 over the 0.35
            // seconds after life ends.
            float grow = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(age / 0.18f));
            float fade = age > life ? Mathf.Clamp01(1f - (age - life) / 0.35f) : 1f;
            Vector2 d = b - a;
            // Length has a floor of 0.1, so a wall whose two ends meet still gets a visible width.
            float len = Mathf.Max(0.1f, d.magnitude);
            Vector2 mid = (a + b) * 0.5f;
            transform.position = new Vector3(mid.x, mid.y, 0f);
            float ang = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            body.transform.rotation = Quaternion.Euler(0f, 0f, ang);
            body.transform.localScale = new Vector3(len * grow, 2.4f * Mathf.Lerp(0.5f, 1f, grow), 1f);
            body.color = new Color(1f, 1f, 1f, 0.92f * fade);
            glow.transform.rotation = Quaternion.Euler(0f, 0f, ang);
            glow.transform.localScale = new Vector3(len * 1.15f * grow, 1.6f, 1f);
            glow.color = ScColors.A(ScColors.Sand, 0.18f * fade);
        }

        void OnDestroy() { ScSandWallFx.All.Remove(this); }
    }

    // The Emperor: a revolver Stand. It claims the bearer's gun with a
    // six-round cylinder display, keeps a revolver drawn in the hand that
    // follows whichever gun the bearer holds, and keeps the spirit hidden.
    public class ScEmperor : MonoBehaviour
    {
        internal static int Count;
        Player player;
        CharacterData data;
        Weapons.WeaponHud hud;
        ScEmperorGun gunVisual;

        void Awake()
        {
            // Count goes up here and down in OnDestroy, with a floor at zero.
            Count++;
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
        }

        void Start()
        {
            try
            {
                hud = Weapons.WeaponKit.Claim(player, "Emperor", 1, Cylinder, 3, 1, this, false, true, 0);
                ScLog.Once("em_claim", "Emperor took the gun (revolver in the hand, 6-round cylinder display).");
            }
            catch (Exception e) { ScLog.Warn("em_claim", "Emperor gun claim: " + e.Message); }
        }

        void Update()
        {
            try
            {
                bool shown = data != null && !data.dead && BodyVisibility.Visible(player);
                if (hud != null) hud.Show(shown);
                // the revolver lives in the hand: it is rebuilt whenever the
                // bearer's gun changes
                var g = data != null && data.weaponHandler != null ? data.weaponHandler.gun : null;
                if (g != null)
                {
                    // The revolver is rebuilt whenever the held gun is a different object, so it
                    // always tracks the current gun.
                    if (gunVisual == null || gunVisual.Gun != g)
                    {
                        if (gunVisual != null) Destroy(gunVisual.gameObject);
                        gunVisual = ScEmperorGun.Attach(player, g);
                    }
                }
                if (gunVisual != null) gunVisual.SetShown(shown);
            }
            catch (Exception e) { ScLog.Warn("em_update", "Emperor: " + e.Message); }
        }

        void LateUpdate()
        {
            // a token Stand; the spirit show routine would put the ring back
            var sp = StandSpirit.Of(player);
            // Hidden every LateUpdate because something else may show the spirit again during the
            // frame.
            if (sp != null) sp.Hide();
        }

        void OnDestroy()
        {
            Count = Mathf.Max(0, Count - 1);
            try { Weapons.WeaponKit.Release(player, "Emperor"); }
            catch (Exception e) { ScLog.Warn("em_release", "Emperor gun release: " + e.Message); }
            if (gunVisual != null) Destroy(gunVisual.gameObject);
            var sp = StandSpirit.Of(player);
            // When the Emperor is removed, the gun is given back and the spirit shown again.
            if (sp != null) sp.Show();
        }

        internal static readonly Color Cylinder = new Color(0.93f, 0.72f, 0.42f, 0.95f);
    }
}
