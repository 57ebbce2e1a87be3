using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.SteelBallRun
{
    // The D4C flag. It is driven into the ground beside a target point and unfurls its cloth there.
    // Two uses:
    //   Plant   — hurled in, leaning back as it rises, then driven down;
    //   Arrival — carried in slung, then swung up and driven down more slowly.
    // The cloth is drawn as 24 vertical slices of the artwork, each hung from its top edge and
    // offset by a travelling wave. While the cloth gathers, the slices move to a rounded heap
    // above the owner (or the plant point) and are sorted with the owner's body.
    public class SbD4CFlagFx : MonoBehaviour
    {
        private const int Slices = 24;
        internal const float ClothLength = 1.7f;   // metres
        internal const float ClothHeight = 1.05f;
        internal const float PoleLength = 2.75f;
        internal const float PoleWidth = 0.17f;
        internal const float HoistDrop = 0.22f;    // how far the cloth droops without wind, as a fraction of the length
        internal const float PlantThump = 0.28f;   // when a hurled flag hits the ground
        internal const float ArrivalThump = 0.53f; // when an arriving flag hits the ground
        internal const float DriveSeconds = 0.08f;
        internal const float LiftOffAt = 0.3f;     // an arriving flag stays slung until this age
        private const float StrikeSeconds = 0.35f;
        private const float StrikeLead = 0.14f;    // the stand strikes this long before the thump
        private const float HopSeconds = 0.7f;     // a hopped flag is gone after this long
        private const float LeaveSeconds = 0.3f;   // a dismissed flag gathers in this long
        private const float Furled = 0.12f;        // the unrolled fraction of a furled cloth

        internal enum Mode
        {
            Plant,
            Arrival,
        }

        private static Sprite[] sliceSprites;
        private static Sprite poleSprite;
        private static bool poleVertical;
        private static bool artTried;

        private Player owner;
        private Mode mode;
        private Vector2 at;
        private Vector2 foot;
        private float side = 1f; // which way the cloth flies
        private bool grounded;
        private float radius = 0.66f;
        private float life = float.PositiveInfinity;
        private float hopAge = -1f;  // >=0 while hopping away
        private float leaveAge = -1f;
        private float snapAt = -10f; // when the cloth last snapped
        private bool thumped;
        private bool snapped;
        private bool frontSorted;
        private bool struck;
        private float seed;
        private float age;
        private SpriteRenderer pole;
        private SpriteRenderer finial;
        private SpriteRenderer glow;
        private readonly SpriteRenderer[] cloth = new SpriteRenderer[Slices];
        private readonly float[] wave = new float[Slices];
        private static readonly Color Dust = new Color(0.8f, 0.68f, 0.5f, 0.9f);
        private static readonly List<SbD4CFlagFx> All = new List<SbD4CFlagFx>();

        // ---- API ----

        internal static SbD4CFlagFx Show(Player owner, Vector2 flagAt, Mode mode, float life = float.PositiveInfinity)
        {
            // Each owner has at most one flag, so any earlier flag of this owner is destroyed
            // first.
            Remove(owner);
            GameObject go = new GameObject(mode == Mode.Arrival ? "SV_SbD4CFlagArrival" : "SV_SbD4CFlag");
            go.transform.position = new Vector3(flagAt.x, flagAt.y, 0f);
            SbD4CFlagFx fx = go.AddComponent<SbD4CFlagFx>();
            fx.Init(owner, flagAt, mode, life);
            All.Add(fx);
            return fx;
        }

        // Starts the hop-away of every flag of this owner that is not already hopping.
        internal static void HopAway(Player owner)
        {
            // The loop runs over a copy because OnDestroy removes entries from All.
            foreach (SbD4CFlagFx fx in All.ToArray())
            {
                if (fx != null && fx.owner == owner && fx.hopAge < 0f) fx.hopAge = 0f;
            }
        }

        internal static void Remove(Player owner)
        {
            foreach (SbD4CFlagFx fx in All.ToArray())
            {
                if (fx == null) continue;
                // A null owner clears every flag.
                if (owner == null || fx.owner == owner) Destroy(fx.gameObject);
            }
        }

        // Where a flag aimed at flagAt stands and which way the cloth flies: set back a body width
        // toward the middle of the map, snapped onto ground below if there is some, else hanging
        // a body radius below the point.
        internal static Vector2 FootFor(Vector2 flagAt, float bodyRadius, out float side, out bool onGround)
        {
            // A point at x <= 0 flies its cloth to the right; any other point flies it to the
            // left.
            side = flagAt.x <= 0f ? 1f : -1f;
            // The foot is moved against the cloth's direction by 0.85 of a body radius. At the
            // default radius of 0.66, that is about 0.56.
            float x = flagAt.x - side * bodyRadius * 0.85f;
            Vector2 hit, normal;
            // The cast reaches 1.4 beyond a body radius below the point. When it misses, the flag
            // hangs and Thump flashes instead of raising dust.
            onGround = Technique.CastTerrainHit(new Vector2(x, flagAt.y), Vector2.down, bodyRadius + 1.4f, out hit, out normal);
            return onGround ? hit : new Vector2(x, flagAt.y - bodyRadius);
        }

        private void Init(Player p, Vector2 flagAt, Mode m, float lifeSeconds)
        {
            owner = p;
            at = flagAt;
            mode = m;
            life = lifeSeconds;
            radius = p != null ? Util.Players.Radius(p) : 0.66f;
            seed = Random.Range(0f, 6.28f);
            foot = FootFor(flagAt, radius, out side, out grounded);

            MakeArt();
            glow = Fx.MakeSprite("SV_SbFlagFoot", Util.Visuals.GlowSprite, SbColors.A(SbColors.Navy, 0f), 13, transform);
            pole = Fx.MakeSprite("SV_SbFlagPole", poleSprite ?? Fx.BeamSprite,
                poleSprite != null ? Color.white : new Color(0.58f, 0.36f, 0.2f, 1f), 14, transform);
            if (poleSprite == null) finial = Fx.MakeSprite("SV_SbFlagFinial", Util.Visuals.DotSprite, SbColors.Gold, 15, transform);
            for (int i = 0; i < Slices; i++)
            {
                cloth[i] = Fx.MakeSprite("SV_SbFlagCloth", sliceSprites[i], Color.white, 15, transform);
                cloth[i].flipX = side < 0f;
            }
            Draw(0f);
        }

        private static void MakeArt()
        {
            // Art is built once and shared by every flag. A failed load is not retried; the
            // procedural fallbacks are used from then on.
            if (artTried) return;
            artTried = true;
            poleSprite = Fx.StripSprite("sb_flagpole", out poleVertical);
            Texture2D sheet = Fx.Texture("sb_flagcloth") ?? ProceduralCloth();
            sliceSprites = new Sprite[Slices];
            float step = sheet.width / (float)Slices;
            for (int i = 0; i < Slices; i++)
            {
                int x0 = Mathf.RoundToInt(i * step);
                // Both edges are rounded from the same multiples of step, so neighbouring slices
                // share an edge with no gap or overlap. Pixels per unit equals the sheet width, so
                // the whole sheet is one unit wide. The top-centre pivot hangs each slice from its
                // top edge.
                sliceSprites[i] = Sprite.Create(sheet, new Rect(x0, 0f, Mathf.RoundToInt((i + 1) * step) - x0, sheet.height),
                    new Vector2(0.5f, 1f), sheet.width);
                sliceSprites[i].name = "SV_SbFlagSlice" + i;
            }
            SbLog.Once("d4c_flag_art", "D4C flag: cloth " + sheet.width + "x" + sheet.height + " ("
                + (sheet.name == "SV_SbFlagProc" ? "procedural" : "art") + "), pole " + (poleSprite != null ? "art" : "procedural") + ".");
        }

        // 96x56 stand-in: red and white stripes, a navy canton in the top left, six white stars.
        private static Texture2D ProceduralCloth()
        {
            Texture2D t = new Texture2D(96, 56, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, name = "SV_SbFlagProc" };
            Color orange = new Color(0.85f, 0.21f, 0.25f, 1f), white = new Color(0.97f, 0.95f, 0.9f, 1f),
                  navy = new Color(0.14f, 0.2f, 0.49f, 1f), outline = new Color(0.16f, 0.09f, 0.12f, 1f),
                  canvas = new Color(0.94f, 0.89f, 0.8f, 1f);
            for (int row = 0; row < 56; row++)
            {
                int r = 55 - row; // row from the top
                for (int col = 0; col < 96; col++)
                {
                    // Integer division splits the 56 rows into 7 alternating bands of 8 rows each.
                    Color c = (r * 7 / 56) % 2 == 0 ? orange : white;
                    if (col < 41 && r < 32) c = navy;
                    if (col < 4) c = canvas; // the hoist sleeve
                    if (col == 0 || r == 0 || col == 95 || r == 55) c = outline;
                    t.SetPixel(col, row, c);
                }
            }
            for (int side2 = 0; side2 < 2; side2++)
                for (int i = 0; i < 3; i++)
                {
                    // Two rows of three stars, 5-pixel diamonds centred 8 and 23 rows from the
                    // top, at columns 10, 22 and 34.
                    int px = 10 + i * 12, pr = 55 - (8 + side2 * 15);
                    for (int dr = -2; dr <= 2; dr++)
                        for (int dc = -2; dc <= 2; dc++)
                            if (Mathf.Abs(dc) + Mathf.Abs(dr) <= 2) t.SetPixel(px + dc, pr + dr, white);
                }
            t.Apply();
            return t;
        }

        private void OnDestroy() { All.Remove(this); }

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            // The flag never outlives its owner. A dead or missing owner removes it at once,
            // before any gather animation.
            if (owner == null || owner.data == null || owner.data.dead) { Destroy(gameObject); return; }
            // Precedence: a hop overrides a gather, and a gather overrides the life timer. Once
            // the life runs out, the gather starts and its timer runs on each later frame.
            if (hopAge >= 0f)
            {
                hopAge += dt;
                if (hopAge >= HopSeconds) { Destroy(gameObject); return; }
            }
            else if (leaveAge >= 0f)
            {
                leaveAge += dt;
                if (leaveAge >= LeaveSeconds) { Destroy(gameObject); return; }
            }
            else if (age >= life)
            {
                // Life is up: start gathering in.
                leaveAge = 0f;
            }
            Draw(dt);
        }

        private static float EaseOut(float k) { return 1f - (1f - k) * (1f - k); }
        private static float EaseOutBack(float k)
        {
            const float s = 1.9f;
            float u = k - 1f;
            return 1f + (s + 1f) * u * u * u + s * u * u;
        }

        // ---- shape of the plant ----

        private void Pose(out float tilt, out float lift, out float poleA, out float clothA,
                          out float unroll, out float wind, out float drape, out float dropIn)
        {
            float impact = mode == Mode.Arrival ? ArrivalThump : PlantThump;
            // The drive phase begins DriveSeconds before impact: at 0.20 s for a plant and at 0.45
            // s for an arrival.
            float driveEnd = impact - DriveSeconds;
            float from = mode == Mode.Arrival ? -8f : 4f;
            float peak = mode == Mode.Arrival ? 1f : 1.25f;
            tilt = 0f; lift = 0f; poleA = clothA = 1f; unroll = Furled; wind = 0.25f; drape = dropIn = 0f;

            if (mode == Mode.Arrival && age < LiftOffAt)
            {
                // Slung: no pole yet, the cloth fades in fully gathered and drops into place.
                poleA = 0f;
                clothA = Mathf.Clamp01(age / 0.05f);
                drape = 1f;
                dropIn = 0.5f * (1f - EaseOut(Mathf.Clamp01(age / Furled)));
                unroll = 1f;
            }
            else if (age < driveEnd)
            {
                if (mode == Mode.Arrival)
                {
                    // Swung up: the cloth leaves the heap, the pole fades in and comes upright.
                    float k = Mathf.Clamp01((age - LiftOffAt) / (driveEnd - LiftOffAt));
                    drape = 1f - Mathf.SmoothStep(0f, 1f, k);
                    poleA = Mathf.Clamp01(k / 0.3f);
                    tilt = Mathf.Lerp(-50f, from, EaseOut(k)) * side;
                    lift = Mathf.Lerp(0.3f, peak, EaseOut(k));
                    // The swing ends at StrikeSeconds, the same value the drive and impact phases
                    // start from for Arrival, so the unroll does not jump.
                    unroll = Mathf.Lerp(1f, StrikeSeconds, k);
                }
                else
                {
                    float k = Mathf.Clamp01(age / driveEnd);
                    poleA = clothA = Mathf.Clamp01(age / 0.06f);
                    tilt = Mathf.Lerp(12f, from, k) * side;  // hurled leaning back
                    lift = Mathf.Lerp(0.9f, peak, EaseOut(k));
                }
            }
            else if (age < impact)
            {
                float k = Mathf.Clamp01((age - driveEnd) / DriveSeconds);
                tilt = Mathf.Lerp(from, 0f, k) * side;
                lift = Mathf.Lerp(peak, -0.06f, k * k); // driven down, slightly into the ground
                unroll = mode == Mode.Arrival ? StrikeSeconds : Furled;
            }
            else
            {
                float since = age - impact;
                lift = since < 0.1f ? Mathf.Lerp(-0.06f, 0f, since / 0.1f) : 0f;
                float start = mode == Mode.Arrival ? StrikeSeconds : Furled;
                // EaseOutBack overshoots past 1 before settling, so the cloth briefly over-extends
                // as it unfurls.
                unroll = start + (1f - start) * EaseOutBack(Mathf.Clamp01(since / 0.32f));
                wind = 0.25f + 0.75f * Mathf.Clamp01(since / 0.45f);
                // The snap fires only once, 0.2 s after impact, and starts the ripple in Draw.
                if (!snapped && since >= 0.2f) { snapped = true; snapAt = age; } // the cloth snaps once fully out
            }

            if (hopAge >= 0f)
            {
                // Hopping away: the cloth gathers into the heap, holds, then fades with the pole.
                float k = hopAge;
                // Hop drape timeline: the cloth gathers over 0.12 s, holds in the heap until 0.24
                // s, then leaves it over 0.18 s, finishing at 0.42 s.
                drape = k < Furled ? EaseOut(k / Furled) : (k < 0.24f ? 1f : 1f - Mathf.SmoothStep(0f, 1f, (k - 0.24f) / 0.18f));
                if (k >= 0.42f)
                {
                    // Moves the snap time to the moment the hop reached 0.42 s, so the decaying
                    // ripple in Draw plays as the cloth leaves the heap. The hop continues from
                    // that moment.
                    if (snapAt < age - k + 0.42f) snapAt = age - k + 0.42f;
                    // The fade takes PlantThump (0.28 s), so it ends at 0.42 + 0.28 = 0.70 s. That
                    // equals HopSeconds, the age at which Update destroys the flag.
                    float g = Mathf.Clamp01((k - 0.42f) / PlantThump);
                    poleA = clothA = 1f - g;
                    unroll = Mathf.Lerp(1f, Furled, g);
                }
            }
            else if (leaveAge >= 0f)
            {
                float k = Mathf.Clamp01(leaveAge / LeaveSeconds); // fades and furls in place
                poleA = clothA = 1f - k;
                unroll = Mathf.Lerp(unroll, Furled, k);
            }
        }

        // ---- drawing ----

        private void Draw(float dt)
        {
            Pose(out float a, out float b, out float c, out float d, out float e, out float f, out float g, out float h);
            float impact = mode == Mode.Arrival ? ArrivalThump : PlantThump;
            // The stand strikes StrikeLead before impact: at 0.14 s for a plant and at 0.39 s for
            // an arrival. A flag already hopping neither strikes nor thumps.
            if (!struck && age >= impact - StrikeLead && hopAge < 0f)
            {
                struck = true;
                StandSpirit s = StandSpirit.Of(owner);
                if (s != null) s.Strike(foot + Vector2.up * PoleLength, StrikeSeconds);
            }
            if (!thumped && age >= impact && hopAge < 0f)
            {
                thumped = true;
                Thump();
            }

            float angle = a * Mathf.Deg2Rad;
            Vector2 throwDir = new Vector2(-Mathf.Sin(angle), Mathf.Cos(angle));
            Vector2 waveDir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * side;
            Vector2 hoistC = foot + throwDir * b; // the pole's foot
            Vector2 finialAt = hoistC + throwDir * PoleLength;
            if (poleSprite != null) Fx.PlaceStrip(pole, poleVertical, hoistC, finialAt, PoleWidth);
            else
            {
                Fx.Stretch(pole, hoistC, finialAt, 0.1f);
                finial.transform.position = new Vector3(finialAt.x, finialAt.y, 0f);
                finial.transform.localScale = Vector3.one * 0.2f;
                finial.color = SbColors.A(SbColors.Gold, c);
            }
            pole.color = SbColors.A(pole.color, c);
            glow.transform.position = new Vector3(foot.x, foot.y + 0.1f, 0f);
            glow.transform.localScale = Vector3.one * (0.8f + 0.12f * Mathf.Sin(age * 5f + seed));
            glow.color = SbColors.A(SbColors.Navy, 0.3f * c);

            float L = ClothLength, H = ClothHeight;
            // The wave amplitude is scaled by the wind, so a windless cloth does not wave and only
            // droops.
            float amp = (0.085f + 0.035f * Mathf.Sin(age * 0.9f + seed) + 0.02f * Mathf.Sin(age * 2.3f + seed * 2f)) * f;
            float twist = 2.5f * Mathf.Deg2Rad * Mathf.Sin(age * 1.3f + seed);
            // A floor on the slice spacing. It keeps the slope division finite when the cloth is
            // almost fully furled.
            float ds = Mathf.Max(0.002f, L * e / Slices);
            // Per-slice offset across the cloth: a travelling wave scaled by the wind, a droop where
            // the wind is weak, a slow twist, and a decaying ripple after the cloth snaps.
            for (int i = 0; i < Slices; i++)
            {
                float u = (i + 0.5f) / Slices;
                float s = u * L * e;
                float w = L * amp * Mathf.Pow(u, 0.9f) * Mathf.Sin(2.5f * Mathf.PI * u - 6f * age)
                        - (1f - f) * HoistDrop * u * u * L
                        + s * Mathf.Sin(twist);
                float since = age - snapAt;
                if (since >= 0f && since < 0.6f) w += L * 0.11f * u * Mathf.Exp(-since / 0.14f) * Mathf.Sin(4f * Mathf.PI * u - 26f * since);
                wave[i] = w;
            }

            // Each slice blends, by the drape, from its place on the flying cloth to its place in a
            // rounded heap above the owner (while hopping) or the plant point.
            Vector2 artFoot = hoistC + throwDir * 2.53f;
            Vector2 origin = hopAge >= 0f && owner != null ? (Vector2)owner.transform.position : at;
            float rm = radius;
            float W = 2.6f * rm;
            // This is the bottom of the heap. Each slice's heap height is measured from here, with
            // a floor of 0.05 so that no slice gets a zero or negative height.
            float yBase = origin.y - 1.08f * rm + h;
            for (int i = 0; i < Slices; i++)
            {
                float tn = (i + 0.5f) / Slices, x = tn * L * e;
                // Slope of the wave at slice i. Interior slices take the difference across both
                // neighbours. The two end slices use their single neighbour and themselves, so the
                // difference spans one step instead of two.
                float dw = wave[Mathf.Min(Slices - 1, i + 1)] - wave[Mathf.Max(0, i - 1)];
                float steps = (i == 0 || i == Slices - 1) ? 1f : 2f; // centred except at the chain's ends
                float slope = dw / (ds * steps);
                Vector2 local = artFoot + waveDir * x + throwDir * wave[i];
                float locY = H * (1f - 0.06f * Mathf.Min(1f, Mathf.Abs(slope)));
                float locW = L * e / Slices * 1.15f + 0.004f;
                float sgy = 0.86f + 0.14f * Mathf.Clamp(2.2f * slope, -1f, 1f);
                float ru = (tn - 0.5f) * 2f, rw = 0.05f * Mathf.Sin(age * 14f + tn * 6f + seed);
                // The heap is a half-dome 2.6 body radii wide. Its height follows a semicircle
                // across the slices, plus a small jitter.
                Vector2 route = new Vector2(origin.x + side * (tn - 0.5f) * W,
                    origin.y + rm * (0.35f + 0.95f * Mathf.Sqrt(Mathf.Max(0f, 1f - ru * ru))) + rw + h);
                float routeY = Mathf.Max(0.05f, route.y - yBase);
                float routeW = W / Slices * 1.15f;
                float routeLight = (0.78f + 0.22f * (1f - Mathf.Abs(ru))) * (1f - 0.06f * ru * side)
                    * (0.93f + 0.07f * Mathf.Sin(tn * Mathf.PI * 5f + age * 3f));
                float lerpY = Mathf.SmoothStep(0f, 1f, g),
                    curY = locY + (routeY - locY) * lerpY, curW = locW + (routeW - locW) * lerpY,
                    light = Mathf.Clamp01(Mathf.Lerp(sgy, routeLight, lerpY));
                Vector2 pos = Vector2.Lerp(local, route, lerpY);
                SpriteRenderer r = cloth[i];
                Vector2 px = (Vector2)r.sprite.bounds.size;
                r.transform.position = new Vector3(pos.x, pos.y, 0f);
                r.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.LerpAngle(a, 0f, lerpY));
                // Scales are divided by the sprite's own size so that the slice's world size comes
                // out as exactly curW by curY.
                r.transform.localScale = new Vector3(curW / Mathf.Max(0.001f, px.x), curY / Mathf.Max(0.001f, px.y), 1f);
                r.color = new Color(light, light, light, d);
            }
            // The cloth is sorted with the owner's body only while it is mostly gathered, when the
            // drape is above 0.3.
            Sort(g > 0.3f);
        }

        private void Sort(bool front)
        {
            // Sorting is changed only when the front/back state flips, not on every frame.
            if (front == frontSorted) return;
            frontSorted = front;
            Player p = owner;
            foreach (SpriteRenderer r in cloth)
                if (r != null)
                {
                    if (front && p != null) BodyVisibility.SortWithBody(p, r, false);
                    else { r.sortingLayerName = "Front"; r.sortingOrder = 15; }
                }
        }

        private void Thump()
        {
            Sfx.Play("sb_flag", 0.75f, Random.Range(0.95f, 1.05f));
            Fx.Ring(foot, 0.1f, 1.3f, SbColors.A(Color.white, 0.55f), 0.22f);
            if (grounded)
                for (int i = 0; i < 10; i++)
                {
                    float sgn = i % 2 == 0 ? 1f : -1f;
                    Fx.Drift(Util.Visuals.DotSprite, foot + Vector2.up * 0.05f,
                        new Vector2(sgn * Random.Range(1.2f, 4f), Random.Range(0.4f, 2.6f)),
                        Random.Range(0.12f, 0.26f), Dust, Random.Range(0.35f, 0.55f), 0f, 15);
                }
            else // no ground underneath: a flash instead of dust
                Fx.Flash(foot, 1.2f, SbColors.A(SbColors.Navy, 0.7f), 0.2f);
            // Only an arriving flag shakes the screen.
            if (mode == Mode.Arrival) Fx.Shake(Vector2.down * 0.35f);
        }
    }
}
