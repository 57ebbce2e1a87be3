/*
 * Holds a Guard + Zipper block ability and three short-lived zipper visuals. On block, GwAriAri
 * needs Sticky Fingers and a successful Zip. It then starts its cooldown and runs a rush whose
 * hits feed GwArrivederci.AddZip as combo zips. GwZipSeam draws a seam that grows from one point
 * to another, holds, then fades its teeth out. GwUnzipFx plays a brief burst where two halves
 * part. GwZipMarks keeps one mark object per player in a static list and shows one tooth per zip
 * counted, until it times out, the target dies, or Clear or ClearAll removes it. Every object they
 * create is registered with GwTransient.
 */
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    // Ari Ari Ari (Guard + Zipper): a shower of zip-tie punches. Every third hit
    // credits the Zipper counter (AddZip).
    public class GwAriAri : GwBlockTechnique
    {
        protected override void OnBlock()
        {
            // Without a GwStickyFingers on the same object the block does nothing.
            if (!CanAct || !Ready || GetComponent<GwStickyFingers>() == null) return;
            Vector2 aim = AimOwner();
            // A failed Zip returns before StartCooldown, so a missed attempt costs no cooldown.
            if (!GwStickyFingers.Zip(player, aim, combo: true)) return;
            StartCooldown(GwCfg.AaCooldown.Value);
            // The OnHit callback adds a combo zip whenever i is 2, 5, 8, …; with 10 hits that is
            // three zips. fromCombo lets them count even when the owner lacks GwArrivederci.
            StandRush.Start(player, aim, new RushSpec
            {
                Hits = Mathf.Clamp(GwCfg.AaHits.Value, 1, 30),
                Seconds = Mathf.Clamp(GwCfg.AaSeconds.Value, 0.2f, 3f),
                Damage = Mathf.Max(0f, GwCfg.AaDamage.Value),
                Length = 3f, Width = 2.2f, Knock = 1f, FinalKnock = 12f,
                HitSound = "gw_ari",
                OnHit = (o, t, i) => { if ((i + 1) % 3 == 0) GwArrivederci.AddZip(o, t, true); }
            });
            GwLog.Once("ariari", "Ari Ari Ari: zip barrage (player " + player.playerID + ").");
        }
    }

    // ---------------- Visuals ----------------

    // A tag pair running along the caught bullet's trajectory and zippering as it
    // flies — the caught-bullet zip seam. Hangs a moment, then zips shut.
    public class GwZipSeam : MonoBehaviour
    {
        /// <summary>
        /// The seam lives Run + hold + Close seconds: 0.16 s to grow, the optional hold, then 0.45
        /// s to close.
        /// </summary>
        private const float Run = 0.16f;
        private const float Close = 0.45f;
        private Vector2 a, b;
        private float age;
        private readonly System.Collections.Generic.List<SpriteRenderer> teeth
            = new System.Collections.Generic.List<SpriteRenderer>();
        private float hold;
        private SpriteRenderer glow, core, tab;

        internal static void Spawn(Vector2 from, Vector2 to, float hold = 0f)
        {
            var go = new GameObject("SV_GwZipSeam");
            GwTransient.Add(go);
            var seam = go.AddComponent<GwZipSeam>();
            // A negative hold is treated as zero.
            seam.hold = Mathf.Max(0f, hold);
            seam.Init(from, to);
        }

        private void Init(Vector2 from, Vector2 to)
        {
            a = from;
            b = to;
            var root = this.transform;
            glow = Fx.MakeSprite("SV_GwSeamGlow", Fx.BeamSprite, GwColors.A(GwColors.Zipper, 0.35f), 13, root);
            core = Fx.MakeSprite("SV_GwSeamCore", Fx.BeamSprite, GwColors.A(GwColors.Steel, 0.95f), 14, root);
            tab = Fx.MakeSprite("SV_GwSeamTab", GwSprites.PullTab, Color.white, 16, root);

            // the two rows of teeth, laid out once; they expose as the slider passes
            Vector2 dir = b - a;
            float len = dir.magnitude;
            // A near-zero length falls back to an up normal instead of dividing by zero.
            Vector2 n = len > 0.01f ? new Vector2(-dir.y, dir.x) / len : Vector2.up;
            float ang = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            // The loop is inclusive, so a 2.8-unit seam gives count 10 and 11 teeth. The clamp
            // keeps the total between 3 and 61.
            int count = Mathf.Clamp(Mathf.RoundToInt(len / 0.28f), 2, 60);
            for (int i = 0; i <= count; i++)
            {
                var row = Fx.MakeSprite("SV_GwSeamTooth", GwSprites.Tooth, Color.white, 15, root);
                // Even teeth sit 0.09 to one side and odd teeth to the other, and the odd ones are
                // turned 180° so the two rows face each other.
                Vector2 p = a + dir * ((float)i / count) + n * ((i & 1) == 0 ? 0.09f : -0.09f);
                row.transform.position = p;
                row.transform.rotation = Quaternion.Euler(0f, 0f, ang + ((i & 1) == 0 ? 0f : 180f));
                row.transform.localScale = new Vector3(0.22f, 0.22f, 1f);
                teeth.Add(row);
            }
            Fx.Flash(a, 1.8f, GwColors.A(GwColors.Zipper, 0.85f), 0.2f);
            Fx.Flash(b, 1.8f, GwColors.A(GwColors.Zipper, 0.85f), 0.25f);
            Fx.Ring(b, 0.3f, 2.2f, GwColors.A(GwColors.Steel, 0.8f), 0.3f);
            // Drawing once here places every sprite before the first Update, so nothing shows at
            // its default spot for a frame.
            Draw();
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= Run + hold + Close) { Destroy(gameObject); return; }
            Draw();
        }

        private void Draw()
        {
            // With hold 0.2 at age 0.585, g is 1 and c = (0.585 − 0.36) / 0.45 = 0.5, halfway
            // closed.
            float g = Mathf.Clamp01(age / Run);                         // progress along bullet's run
            float c = Mathf.Clamp01((age - Run - hold) / Close);        // zip closing
            Vector2 slider = Vector2.Lerp(a, b, g);
            float alive = 1f - c;

            // core/glow drawn from the start up to the slider
            if ((slider - a).sqrMagnitude > 0.0004f)
            {
                // 0.0004 is 0.02 squared, so the beam is stretched only once the slider has moved
                // at least 0.02 units.
                Fx.Stretch(glow, a, slider, 0.55f);
                Fx.Stretch(core, a, slider, 0.1f);
            }
            glow.color = GwColors.A(GwColors.Zipper, 0.35f * alive);
            core.color = GwColors.A(GwColors.Steel, 0.95f * alive);

            // the pull tab rides the slider, then fades once closed
            Vector2 tabPos = Vector2.Lerp(a, b, Mathf.Max(g, c));
            tab.transform.position = tabPos;
            Vector2 d = b - a;
            // The −90° turns the tab sprite's up axis to point from a to b.
            tab.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg - 90f);
            tab.transform.localScale = new Vector3(Close, Close, 1f);
            // The tab's alpha is 1 − c², so it fades slowly at first; at c = 0.5 it is still 0.75.
            tab.color = new Color(1f, 1f, 1f, 1f - c * c);

            // teeth expose in the wake of the slider, then vanish as it closes
            for (int i = 0; i < teeth.Count; i++)
            {
                float posF = teeth.Count > 1 ? (float)i / (teeth.Count - 1) : 0f;
                bool exposed = posF <= g + 0.001f;
                // A tooth at fraction posF fades while c goes from 0.7·posF to 0.7·posF + 0.3, so
                // teeth near the start vanish first; the last tooth fades between c = 0.7 and 1.
                float lag = Mathf.Clamp01((c - posF * 0.7f) / 0.3f);
                teeth[i].color = new Color(1f, 1f, 1f, exposed ? 1f - lag : 0f);
            }
        }
    }

    // The unzip of a target: the seam stretches across its axis and fades, and two
    // halves part clear of one another with a burst of teeth between.
    public class GwUnzipFx : MonoBehaviour
    {
        private const float Life = 0.45f;

        private Vector2 at, dir, n;
        private float age;
        private SpriteRenderer seam, halfA, halfB;

        internal static void Spawn(Vector2 at, Vector2 dir)
        {
            var go = new GameObject("SV_GwUnzip");
            GwTransient.Add(go);
            var f = go.AddComponent<GwUnzipFx>();
            f.at = at;
            // A zero direction falls back to the right so the normal and halves are still defined.
            f.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;
            f.n = new Vector2(-f.dir.y, f.dir.x);
            f.seam = Fx.MakeSprite("SV_GwUnzipSeam", Fx.BeamSprite, GwColors.Steel, 17, go.transform);
            f.halfA = Fx.MakeSprite("SV_GwUnzipHalf", Visuals.GlowSprite, GwColors.Zipper, 16, go.transform);
            f.halfB = Fx.MakeSprite("SV_GwUnzipHalf", Visuals.GlowSprite, GwColors.Zipper, 16, go.transform);

            Fx.Flash(at, 3f, GwColors.A(Color.white, 0.9f), 0.2f);
            Fx.Ring(at, 0.4f, 3.4f, GwColors.A(GwColors.Zipper, 0.85f), 0.32f);
            GwFx.Scatter(GwSprites.Tooth, at, 10, 9f, 0.24f, Color.white, 0.5f, 600f);
            Fx.Shake(f.dir * 0.8f);
            // First frame is drawn at once, as in GwZipSeam.
            f.Draw();
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= Life) { Destroy(gameObject); return; }
            Draw();
        }

        private void Draw()
        {
            float u = Mathf.Clamp01(age / Life);
            // This ease-out parts the halves fast: at u = 0.5, part is already 0.75.
            float part = 1f - (1f - u) * (1f - u);                      // halves part quickly

            // seam: stretches sideways then fades
            Fx.Stretch(seam, at - n * 1.4f, at + n * 1.4f, 0.12f * (1f - u));
            seam.color = GwColors.A(GwColors.Steel, 1f - u);

            Vector2 outV = dir * part * 1.1f;
            // Each half starts 0.25 from centre and ends 0.8 away when part reaches 1.
            halfA.transform.position = at + outV * 0.5f + dir * 0.25f;
            halfB.transform.position = at - outV * 0.5f - dir * 0.25f;
            float a = Mathf.Atan2(n.y, n.x) * Mathf.Rad2Deg;
            halfA.transform.rotation = halfB.transform.rotation = Quaternion.Euler(0f, 0f, a);
            var s = new Vector3(1.6f, 0.7f, 1f);
            halfA.transform.localScale = halfB.transform.localScale = s;

            var ca = GwColors.A(GwColors.Zipper, 0.75f * (1f - u));
            halfA.color = ca;
            halfB.color = ca;
        }
    }

    // The "marked" mark: teeth stood over a player, one per zip Zipper counts
    // toward unzipping them.
    public class GwZipMarks : MonoBehaviour
    {
        /// <summary>
        /// Static registry of live marks, used to find a target's existing mark so each player has
        /// at most one.
        /// </summary>
        private static readonly System.Collections.Generic.List<GwZipMarks> All
            = new System.Collections.Generic.List<GwZipMarks>();

        private Player target;
        private int count, need;
        private float until, age;
        private readonly System.Collections.Generic.List<SpriteRenderer> pairs
            = new System.Collections.Generic.List<SpriteRenderer>();

        internal static void Set(Player t, int count, int need)
        {
            var m = All.Find(x => x != null && x.target == t);
            if (m == null)
            {
                var go = new GameObject("SV_GwZipMarks");
                GwTransient.Add(go);
                m = go.AddComponent<GwZipMarks>();
                m.target = t;
                All.Add(m);
            }
            m.count = count;
            m.need = Mathf.Max(1, need);
            // Every Set restarts the timer at now plus the window (at least 0.5 s), matching
            // GwArrivederci's reset window.
            m.until = Cine.Now + Mathf.Max(0.5f, GwCfg.ArWindow.Value);
            m.Rebuild();
        }

        internal static void Clear(Player t)
        {
            foreach (var m in All.ToArray())
                if (m != null && m.target == t) Destroy(m.gameObject);
        }

        internal static void ClearAll()
        {
            foreach (var m in All.ToArray())
                if (m != null) Destroy(m.gameObject);
            // Clears the list at once rather than waiting for each OnDestroy to remove its entry.
            All.Clear();
        }

        private void Rebuild()
        {
            // Sprites only accumulate; ones beyond the current count are disabled rather than
            // destroyed.
            while (pairs.Count < count)
            {
                var p = Fx.MakeSprite("SV_GwZipMark", GwSprites.Tooth, Color.white, 18, this.transform);
                pairs.Add(p);
            }
            for (int i = 0; i < pairs.Count; i++) pairs[i].enabled = i < count;
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (target == null || target.data == null || target.data.dead || !target.gameObject.activeInHierarchy
                || Cine.Now >= until)
            {
                Destroy(gameObject);
                return;
            }
            bool vis = BodyVisibility.Visible(target);
            transform.position = target.transform.position;
            float r = Players.Radius(target);
            // The marks fade out over the last 0.5 s before the window ends.
            float fade = Mathf.Clamp01((until - Cine.Now) / 0.5f);
            for (int i = 0; i < pairs.Count; i++)
            {
                var p = pairs[i];
                if (!p.enabled && i < count) p.enabled = true;
                if (i >= count) continue;
                float ang = ((i & 1) == 0 ? 0f : 180f) + Mathf.Sin(age * 8f + i) * 6f;
                // The teeth split a 1.6·r column into need slots from the top down; with r = 1 and
                // need = 4 they sit at y 0.6, 0.2, −0.2 and −0.6, alternating x ±0.08.
                p.transform.localPosition = new Vector3((i & 1) == 0 ? 0.08f : -0.08f,
                    r * 0.8f - (i + 0.5f) * (1.6f * r / need), 0f);
                p.transform.localRotation = Quaternion.Euler(0f, 0f, ang);
                p.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
                // A hidden body keeps its marks laid out but fully transparent.
                p.color = new Color(1f, 1f, 1f, vis ? fade : 0f);
            }
        }

        /// <summary>
        /// Every destroy path, timeout or Clear, drops the entry from All here.
        /// </summary>
        private void OnDestroy() { All.Remove(this); }
    }
}
