using UnityEngine;

namespace StandverseCards.Core
{
    // Shared presentation for the Standverse rushes: crawling spark streaks and impact bursts. All stateless helpers built on the toolkit's Fx primitives.
    internal static class StandFx
    {
        // A short streak along the rush line; tracer always, the occasional bigger spark too. Old streaks die on their own.
        internal static void RushStreak(Vector2 origin, Vector2 dir, float scale, Color c)
        {
            // A near-zero direction falls back to the right rather than normalising to NaN.
            Vector2 fwd = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;
            Vector2 side = new Vector2(-fwd.y, fwd.x);
            Vector2 a = origin + side * Random.Range(-0.55f, 0.55f) * scale;
            Vector2 b = a + fwd * Random.Range(1.2f, 2f) * scale;
            Fx.Beam(a, b, 0.16f * scale, c, 0.09f);
            if (Random.value < 0.5f) Fx.Flash(b, 0.5f * scale, c, 0.08f);
        }

        // Hit or contact burst: a flash, a shock ring, sparks thrown back along the impact direction. big=finisher.
        internal static void Impact(Vector2 at, Vector2 dir, float scale, Color c, bool big)
        {
            Fx.Flash(at, (big ? 2.2f : 1.1f) * scale, c, big ? 0.18f : 0.1f);
            if (big) Fx.Ring(at, 0.3f, 2.4f * scale, c, 0.25f);
            Fx.Sparks(at, dir, 70f, big ? 10 : 4, 5f, big ? 16f : 10f, c, 0.2f, 0.1f);
        }

        // "Stand Effect: Infinite Rotation" -- the Spin Lock: a golden/silver rotating spiral pair is drawn over the afflicted
        // player and their art spins in place until the seconds are up. One lock per player; locking again extends it.
        // Presentation only: nothing it does carries gameplay.
        internal static void SpinLock(Player target, float seconds, Color color,
            float revsPerSecond = 2f)
        {
            // Dead or half-built players get no lock.
            if (target == null || target.data == null || target.data.dead) return;
            // Reuses the player's existing lock so there is only ever one per player.
            StandSpinLock lockFx = target.GetComponent<StandSpinLock>()
                ?? target.gameObject.AddComponent<StandSpinLock>();
            lockFx.Lock(seconds, color, revsPerSecond);
        }

        // Ends the Spin Lock early and puts the art back (no-op when none is running).
        internal static void SpinRelease(Player target)
        {
            StandSpinLock lockFx = target == null ? null : target.GetComponent<StandSpinLock>();
            if (lockFx != null) lockFx.Release();
        }

        // Whether a locked player is currently spinning (for callers deciding a hit's consequences).
        internal static bool Spinning(Player target)
        {
            StandSpinLock lockFx = target != null ? target.GetComponent<StandSpinLock>() : null;
            return lockFx != null && lockFx.Active;
        }

        // A leap's landing puff: a low pale burst splayed along the surface normal.
        internal static void Dust(Vector2 at, Vector2 normal, float scale, Color c)
        {
            // A near-zero normal falls back to straight up.
            Vector2 n = normal.sqrMagnitude > 0.0001f ? normal.normalized : Vector2.up;
            Fx.Sparks(at, n, 110f, 5, 1.5f, 4f, new Color(c.r, c.g, c.b, 0.5f), 0.3f, 0.14f * scale);
            Fx.Ring(at, 0.1f, 1.1f * scale, new Color(c.r, c.g, c.b, 0.35f), 0.25f);
        }
    }

    // A player under the Infinite Rotation: spins their art with a golden/silver spiral pair drawn over them.
    // Self-cleaning: times out with the cutscene clock, ends if the player dies, or the owning pose clears it.
    public class StandSpinLock : MonoBehaviour
    {
        private static Sprite spiralSprite;   // shared golden spiral (lazy)

        private Player player;
        private Transform art;
        private SpriteRenderer back;      // golden spiral behind
        private SpriteRenderer front;     // smaller silver twin spiral in front (spins the other way)
        private GameObject root;
        private float started;
        private float until;
        private float revs;
        private float angle;     // the art's spin on top of its rest rotation (deg)
        private float spiralAngle;
        private float nextSpark;
        private float nextSort;
        private Color color;
        private bool active;
        internal bool Active { get { return active && StandverseCards.Cutscene.Cine.Now < until; } }

        internal void Lock(float seconds, Color c, float revsPerSecond)
        {
            player = GetComponent<Player>();
            color = c;
            // Clamped to 0.2..6 revolutions per second so a bad caller value cannot freeze the
            // spin or blur it into noise.
            revs = Mathf.Clamp(revsPerSecond, 0.2f, 6f);
            // Duration is clamped to 0.1..10 s, so a zero or negative request still shows briefly
            // and no lock runs unbounded.
            float end = StandverseCards.Cutscene.Cine.Now + Mathf.Clamp(seconds, 0.1f, 10f);
            // Only the first lock captures the art's rest rotation and builds the spiral; a
            // re-lock while active would otherwise record the already-spun rotation as rest and
            // leak a second root.
            if (!active)
            {
                active = true;
                started = StandverseCards.Cutscene.Cine.Now;
                angle = 0f;
                art = transform.Find("Art");
                if (art != null) artRest = art.localRotation;
                Build();
                StandLog.Once("spin_lock", "Infinite Rotation lock shown for the first time (" + seconds.ToString("0.0") + "s).");
            }
            // Max means a shorter re-lock never cuts a running one short: with 3 s left, a 1 s
            // lock leaves the end where it was.
            until = Mathf.Max(until, end);   // re-locking extends rather than shrinking
        }

        internal void Release()
        {
            if (!active) return;
            active = false;
            // The art goes back to its rest rotation before the spiral is destroyed, so releasing
            // never leaves the player tilted.
            if (art != null) art.localRotation = artRest;
            if (root != null) Object.Destroy(root);
            root = null;
        }

        /// <summary>
        /// Disabling or destroying the component also releases, so the separate spiral root is
        /// never orphaned in the scene.
        /// </summary>
        private void OnDisable() { Release(); }
        private void OnDestroy() { Release(); }

        private void Build()
        {
            // The spiral lives on its own world root, which LateUpdate moves onto the player each frame; sizes follow the player's scale.
            root = new GameObject("SV_SpinLock");
            back = StandverseCards.Util.Visuals.MakeWorldSprite("SV_SpinSpiral", root.transform, Spiral,
                Color.clear, 0, 0);
            front = StandverseCards.Util.Visuals.MakeWorldSprite("SV_SpinRing", root.transform, Spiral,
                Color.clear, 0, 0);
            nextSort = 0f;
        }

        private void LateUpdate()
        {
            if (!active) return;
            try
            {
                float now = StandverseCards.Cutscene.Cine.Now;
                // Any of these ends the lock at once; the null checks run before player.data is
                // read.
                if (now >= until || player == null || player.data == null || player.data.dead)
                { Release(); return; }
                bool seen = BodyVisibility.Visible(player);
                // SetActive is only called on a change, matching the root to the body's
                // visibility.
                if (root.activeSelf != seen) root.SetActive(seen);   // hidden with the body
                float dt = Time.deltaTime;
                // Fade ramps in over the first 0.25 s and out over the last 0.2 s; e.g. 0.1 s
                // after locking it is 0.4, so both spin speed and spiral alpha run at 40%.
                float fade = Mathf.Clamp01((now - started) / 0.25f) * Mathf.Clamp01((until - now) / 0.2f);
                // Spin speed scales with fade, so the art eases into and out of rotation instead
                // of snapping; Repeat keeps the angle in [0, 360).
                angle = Mathf.Repeat(angle + revs * 360f * fade * dt, 360f);
                spiralAngle = Mathf.Repeat(spiralAngle + 220f * dt, 360f);
                // The art spins in place on top of its rest rotation.
                if (art != null) art.localRotation = artRest * Quaternion.Euler(0f, 0f, -angle);
                // Sizes track the player's scale; the root follows the player's position.
                Transform pt = player.transform;
                // The player's x scale stands in for body size; Abs keeps a mirrored (negative)
                // scale from shrinking or flipping the spiral.
                float headR = Mathf.Abs(pt.lossyScale.x);
                root.transform.position = pt.position;
                float strobe = 1f + 0.05f * Mathf.Sin(now * 9f);   // pulse
                back.transform.localRotation = Quaternion.Euler(0f, 0f, -spiralAngle);
                back.transform.localScale = Vector3.one * (2.3f * headR * strobe);
                back.color = new Color(color.r, color.g, color.b, 0.55f * fade);
                front.transform.localRotation = Quaternion.Euler(0f, 0f, spiralAngle * 0.6f);
                front.transform.localScale = Vector3.one * (1.45f * headR);
                front.color = new Color(Mathf.Lerp(color.r, 1f, 0.5f), Mathf.Lerp(color.g, 1f, 0.5f), Mathf.Lerp(color.b, 1f, 0.5f), 0.22f * fade);
                // Sorting is reasserted only every 0.5 s, since the body's sorting can change
                // under it; back goes behind the body, front in front.
                if (now >= nextSort)   // reassert the sorting against the body now and then
                {
                    nextSort = now + 0.5f;
                    BodyVisibility.SortWithBody(player, back, true);
                    BodyVisibility.SortWithBody(player, front, false);
                }
                // Glints spawn at most every 0.09 s, only while visible and past half fade, so
                // none appear during fade-in or fade-out.
                if (seen && now >= nextSpark && fade > 0.5f)
                {
                    nextSpark = now + 0.09f;
                    float a = Random.value * Mathf.PI * 2f;
                    Vector2 outward = new Vector2(Mathf.Cos(a), Mathf.Sin(a));   // tangential glints along the ring
                    // Velocity (y, -x) is perpendicular to the radius, so each glint flies tangent
                    // to a ring at 0.75 of the head size.
                    Fx.Spark((Vector2)pt.position + outward * (0.75f * headR), new Vector2(outward.y, -outward.x) * 6f,
                        0.12f, new Color(color.r, color.g, color.b, 0.8f), 0.2f, 17);
                }
            }
            catch (System.Exception ex) { StandLog.Warn("spin_lock", "Spin lock update failed: " + ex.Message); Release(); }
        }

        // A two-arm logarithmic spiral in white (the renderer color tints it): smooth arms, faded at the centre and at the rim.
        private static Sprite Spiral
        {
            get
            {
                // Built once and shared by every lock; the texture is never freed.
                if (spiralSprite != null) return spiralSprite;
                const int N = 128;
                Texture2D tex = new Texture2D(N, N, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
                const float B = 1.618f;                             // log-spiral pitch factor
                float beta = Mathf.Log(B) / (Mathf.PI / 2f);
                Color32[] px = new Color32[N * N];
                for (int y = 0; y < N; y++)
                    for (int x = 0; x < N; x++)
                    {
                        // Pixel centres are mapped to -1..1, so rho is the distance from the
                        // centre in half-widths.
                        float X = ((x + 0.5f) / N) * 2f - 1f, Y = ((y + 0.5f) / N) * 2f - 1f;
                        float rho = Mathf.Sqrt(X * X + Y * Y);
                        float a = 0f;
                        if (rho > 0.04f && rho < 1f)
                        {
                            float theta = Mathf.Atan2(Y, X);
                            // Cosine of twice the offset from the log-spiral angle gives two arms,
                            // half a turn apart.
                            float armCos = Mathf.Cos(2f * (theta - Mathf.Log(rho) / beta));
                            // Only the top of the cosine (above 0.55) counts as arm; smoothstep
                            // then softens its edges.
                            float armW = Mathf.Clamp01((armCos - 0.55f) / 0.45f);
                            armW = armW * armW * (3f - 2f * armW);
                            // Alpha fades to zero over the outer quarter of the radius and over
                            // 0.2 past the 0.04 hole at the centre.
                            float rimFade = Mathf.Clamp01((1f - rho) / 0.25f);
                            float centreFade = Mathf.Clamp01((rho - 0.04f) / 0.2f);
                            a = armW * rimFade * centreFade;
                        }
                        px[y * N + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(Mathf.Clamp01(a) * 255f));
                    }
                tex.SetPixels32(px);
                tex.Apply();
                // N pixels per unit makes the sprite 1 world unit wide, so localScale is its size
                // in world units.
                spiralSprite = Sprite.Create(tex, new Rect(0f, 0f, N, N), new Vector2(0.5f, 0.5f), N);
                spiralSprite.name = "SV_GoldenSpiral";
                return spiralSprite;
            }
        }

        private Quaternion artRest = Quaternion.identity;
    }
}
