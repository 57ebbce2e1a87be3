/*
 * Draws and animates the Holy Corpse parts that players hold. A Harmony prefix hands each death to
 * SbHoly before the game's RPCA_Die runs. One persistent runner refreshes SbHoly every 0.25 s and,
 * in each LateUpdate, keeps one halo of orbiting pips per player holding parts. It destroys the
 * halos of players who no longer qualify. SbHolyFx plays arrival, awakening and fade effects and
 * launches an SbHolyFlight, which carries a part sprite along an arc to its recipient and shows a
 * rising SbHolyText tag when it lands.
 */
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.SteelBallRun
{
    /// <summary>Lets the Holy Corpse logic react to every player death.</summary>
    [HarmonyPatch(typeof(HealthHandler), "RPCA_Die")]
    internal static class SbHolyDeathPatch
    {
        /// <summary>
        /// Harmony fills ___data from the HealthHandler's private data field. The try keeps a Holy
        /// Corpse failure from escaping into the game's death handling.
        /// </summary>
        private static void Prefix(CharacterData ___data)
        {
            try { SbHoly.OnDeath(___data); }
            catch (System.Exception e) { SbLog.Warn("holy_death", "Holy Corpse on death: " + e.Message); }
        }
    }

    /// <summary>Scene-scoped driver: keeps floating pips over every visible armed player.</summary>
    public class SbHolyRunner : MonoBehaviour
    {
        private static SbHolyRunner instance;
        internal static void Ensure()
        {
            // A destroyed runner compares equal to null under Unity's ==, so it is recreated on
            // the next call. Otherwise DontDestroyOnLoad keeps this one runner alive across scene
            // loads.
            if (instance != null) return;
            var go = new GameObject("SV_SbHolyRunner");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<SbHolyRunner>();
        }

        /// <summary>
        /// Halos are keyed by playerID. stale is a reusable scratch list of ids that were not drawn
        /// this frame.
        /// </summary>
        private readonly Dictionary<int, SbHolyHalo> halos = new Dictionary<int, SbHolyHalo>();
        private readonly List<int> stale = new List<int>();
        private float nextRefresh;

        private void Update()
        {
            // Throttles SbHoly.RefreshAll to at most once every 0.25 s. Halos are still drawn
            // every frame from whatever PartsOf returns.
            if (Time.time < nextRefresh) return;
            nextRefresh = Time.time + 0.25f;
            SbHoly.RefreshAll();
        }

        private void LateUpdate()
        {
            try { DrawHalos(); }
            catch (System.Exception e) { SbLog.Warn("holy_halo", "Holy Corpse pips: " + e.Message); }
        }

        private void DrawHalos()
        {
            PlayerManager pm = PlayerManager.instance;
            stale.Clear();
            // Every existing id starts as stale, and each player who gets drawn is struck from the
            // list. Whatever remains is destroyed below. When AnyHeld is false or there is no
            // PlayerManager, the drawing loop is skipped and every halo is removed.
            foreach (KeyValuePair<int, SbHolyHalo> kv in halos) stale.Add(kv.Key);

            if (pm != null && pm.players != null && SbHoly.AnyHeld)
            {
                foreach (Player p in pm.players)
                {
                    List<int> parts = SbHoly.PartsOf(p);
                    if (p == null || parts == null || parts.Count == 0) continue;
                    stale.Remove(p.playerID);
                    SbHolyHalo halo;
                    if (!halos.TryGetValue(p.playerID, out halo) || halo == null)
                        halos[p.playerID] = halo = new SbHolyHalo(transform);
                    halo.Draw(p, parts);
                }
            }
            foreach (int id in stale)
            {
                SbHolyHalo halo;
                if (halos.TryGetValue(id, out halo) && halo != null) halo.Destroy();
                halos.Remove(id);
            }
        }
    }

    /// <summary>One player's armed-limb pips, visible to everyone.</summary>
    internal sealed class SbHolyHalo
    {
        /// <summary>
        /// The parent transform for all pip sprites. icons, glows and shown are parallel lists,
        /// with one entry per part in display order.
        /// </summary>
        private readonly Transform root;
        private readonly List<SpriteRenderer> icons = new List<SpriteRenderer>();
        private readonly List<SpriteRenderer> glows = new List<SpriteRenderer>();
        private readonly List<int> shown = new List<int>();
        private float clock;
        internal SbHolyHalo(Transform root) { this.root = root; }

        internal void Draw(Player p, List<int> parts)
        {
            // Hidden players keep their sprites but with them disabled, so the halo is not rebuilt
            // when they reappear.
            bool visible = p.data != null && !p.data.dead && p.gameObject.activeInHierarchy
                && StandverseCards.Core.BodyVisibility.Visible(p);
            // Rebuilds only when the parts list changed in content or order, or when a pip sprite
            // was destroyed elsewhere.
            if (!Same(parts)) Rebuild(parts);
            clock += Time.deltaTime;
            float r = Players.Radius(p);
            Vector2 center = p.transform.position;
            int n = icons.Count;
            // Pips fan out 22° per gap, capped at 150°. Three pips span 44°, while nine would need
            // 176° and get 150°. With one pip the span is 0, so that pip sits straight above.
            float span = Mathf.Min(150f * Mathf.Deg2Rad, (22f * (n - 1)) * Mathf.Deg2Rad);
            // Orbit and pip size grow with body radius. A radius of 1 gives an orbit of 2.1 and a
            // scale of 0.42, and the scale always stays within 0.28–0.5.
            float orbit = r * 1.55f + 0.55f, s = Mathf.Clamp(r * 0.42f, 0.28f, 0.5f);
            for (int i = 0; i < n; i++)
            {
                icons[i].enabled = glows[i].enabled = visible;
                if (!visible) continue;
                // Angles are centred on 90° (straight up) and run from the left side to the right.
                // Three pips sit at 112°, 90° and 68°.
                float a = 90f * Mathf.Deg2Rad + span * 0.5f - (n > 1 ? span * i / (n - 1) : 0f);
                // Each pip bobs by up to 0.05 units. Its phase is offset by 0.7 rad per index, so
                // the pips do not move in step.
                Vector2 at = center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * orbit + Vector2.up * (Mathf.Sin(clock * 2.4f + i * 0.7f) * 0.05f);
                icons[i].transform.position = new Vector3(at.x, at.y, 0f);
                icons[i].transform.localScale = Vector3.one * s;
                glows[i].transform.position = new Vector3(at.x, at.y, 0f);
                // The glow pulses between 1.95 and 2.45 times the pip size.
                glows[i].transform.localScale = Vector3.one * s * (2.2f + 0.25f * Mathf.Sin(clock * 3.1f + i));
            }
        }

        private bool Same(List<int> parts)
        {
            if (parts.Count != shown.Count) return false;
            for (int i = 0; i < parts.Count; i++)
                if (parts[i] != shown[i] || icons[i] == null || glows[i] == null) return false;
            return true;
        }

        private void Rebuild(List<int> parts)
        {
            // Clears all three lists and their objects first, so the lists always stay the same
            // length.
            Destroy();
            foreach (int part in parts)
            {
                glows.Add(Fx.MakeSprite("SV_SbHolyPipGlow", Visuals.GlowSprite, SbColors.A(SbHoly.Gold, 0.55f), 19, root));
                icons.Add(Fx.MakeSprite("SV_SbHolyPip", SbHoly.PartSprite(part), Color.white, 20, root));
                shown.Add(part);
            }
        }

        internal void Destroy()
        {
            foreach (SpriteRenderer r in icons) if (r != null) Object.Destroy(r.gameObject);
            foreach (SpriteRenderer r in glows) if (r != null) Object.Destroy(r.gameObject);
            icons.Clear(); glows.Clear(); shown.Clear();
        }
    }

    /// <summary>Arrival, flight and awakening.</summary>
    internal static class SbHolyFx
    {
        internal static void Arrive(Player to, Vector2 from, int part, bool grab)
        {
            if (to == null) return;
            // A grab flies for 0.3 s; any other arrival flies for 0.65 s.
            SbHolyFlight.Launch(to, from, part, grab ? 0.3f : 0.65f);
        }

        internal static void Fly(Player to, Vector2 from, int part)
        {
            if (to == null) return;
            Fx.Flash(from, 2.4f, SbColors.A(SbHoly.Gold, 0.75f), 0.2f);
            SbHolyFlight.Launch(to, from, part, 0.65f);
            Sfx.Play("sb_relic", 0.8f, 0.9f, 0f);
        }

        internal static void Awaken(Player p, string words, Color color, bool loveTrain)
        {
            if (p == null || p.data == null || !StandverseCards.Core.BodyVisibility.Visible(p)) return;
            Vector2 c = p.transform.position;
            Vector2 spirit = StandSpirit.PositionOf(p);
            // At least one beam is drawn even when SbHoly.Parts returns 0.
            int parts = Mathf.Max(1, SbHoly.Parts(p));
            float orbit = Players.Radius(p) * 1.55f + 0.55f;
            for (int i = 0; i < parts; i++)
            {
                // Beams fan from 150° to 30° above the body; three parts sit at 150°, 90° and 30°.
                // A single part is placed at 90°. This fan is wider than the halo's.
                float a = Mathf.Lerp(150f, 30f, parts > 1 ? (float)i / (parts - 1) : 0.5f) * Mathf.Deg2Rad;
                Vector2 from = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * orbit;
                Fx.Beam(from, spirit, 0.16f, SbColors.A(SbHoly.Gold, 0.85f), 0.45f);
                Fx.Sparks(from, spirit - from, 25f, 4, 4f, 9f, SbColors.A(SbHoly.Gold, 0.9f), 0.35f, 0.1f);
            }
            // A Love Train awakening gets a larger flash and ring, a bigger banner and a different
            // sound.
            Fx.Flash(spirit, loveTrain ? 7f : 4.5f, SbColors.A(color, 0.85f), 0.3f);
            Fx.Ring(spirit, 0.4f, loveTrain ? 9f : 5f, SbColors.A(color, 0.9f), 0.45f);
            Fx.Ring(c, 4f, 0.5f, SbColors.A(SbHoly.Gold, 0.8f), 0.4f);
            StandSpirit s = StandSpirit.Of(p);
            if (s != null) s.Flash(1.8f);
            SbHolyText.Show(c + Vector2.up * (Players.Radius(p) * 2.2f + 1.3f), words,
                color, loveTrain ? 1.5f : 1.2f, 1.9f);
            Sfx.Play(loveTrain ? "oh_train" : "sb_relic", 1f, loveTrain ? 1f : 1.45f, 0f);
        }

        internal static void Fade(Player p)
        {
            if (p == null || p.data == null || !StandverseCards.Core.BodyVisibility.Visible(p)) return;
            Vector2 c = StandverseCards.Core.StandSpirit.PositionOf(p);
            Fx.Ring(c, 3.5f, 0.3f, SbColors.A(SbHoly.Gold, 0.7f), 0.35f);
            Fx.Sparks(c, Vector2.up, 360f, 8, 2f, 6f, SbColors.A(SbHoly.Gold, 0.7f), 0.4f, 0.1f);
        }
    }

    /// <summary>The recovery arrow, with a name tag on landing.</summary>
    public class SbHolyFlight : MonoBehaviour
    {
        private Player to;
        private Vector2 from;
        private int part;
        private float age, life, sparkTimer;
        private SpriteRenderer body, glow;

        internal static void Launch(Player to, Vector2 from, int part, float seconds)
        {
            var go = new GameObject("SV_SbHolyFlight");
            go.transform.position = new Vector3(from.x, from.y, 0f);
            SbHolyFlight f = go.AddComponent<SbHolyFlight>();
            f.to = to; f.from = from; f.part = part;
            f.life = Mathf.Max(0.1f, seconds);
            f.glow = Fx.MakeSprite("SV_SbHolyFlightGlow", Visuals.GlowSprite, SbColors.A(SbHoly.Gold, 0.6f), 19, go.transform);
            f.body = Fx.MakeSprite("SV_SbHolyFlightBody", SbHoly.PartSprite(part), Color.white, 21, go.transform);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // If the recipient is gone, the arrow vanishes without any landing effects.
            if (to == null) { Destroy(gameObject); return; }
            // The target is read every frame, so the arrow follows a recipient who is moving.
            Vector2 target = to.transform.position;
            float t = Mathf.Clamp01(age / life);
            // This is an ease-out curve: at t = 0.5 the arrow has covered 0.75 of the way.
            float eased = 1f - (1f - t) * (1f - t); // fast launch, soft landing
            // Adds an arc that peaks at t = 0.5, with a height of 0.3 × distance capped at 3. A
            // target 5 units away gives a peak of 1.5, and one 20 units away gives 3.
            Vector2 at = Vector2.Lerp(from, target, eased) + Vector2.up * (Mathf.Sin(t * Mathf.PI) * Mathf.Min(3f, Vector2.Distance(from, target) * 0.3f));
            transform.position = new Vector3(at.x, at.y, 0f);
            float s = Mathf.Lerp(1.1f, 0.5f, t);
            body.transform.localScale = Vector3.one * s;
            body.transform.rotation = Quaternion.Euler(0f, 0f, age * 360f);
            glow.transform.localScale = Vector3.one * s * 2.6f;
            sparkTimer -= Time.deltaTime;
            // Emits at most one spark per frame, and no more often than every 0.03 s.
            if (sparkTimer <= 0f) { sparkTimer = 0.03f; Fx.Spark(at, UnityEngine.Random.insideUnitCircle * 1.5f, 0.12f, SbColors.A(SbHoly.Gold, 0.9f), 0.35f, 17); }
            if (t < 1f) return;

            // The landing tag appears only if the recipient is alive and visible. Its count comes
            // from SbHoly.Parts at landing time. The arrow object is destroyed either way.
            if (to.data != null && !to.data.dead && StandverseCards.Core.BodyVisibility.Visible(to))
            {
                Fx.Flash(target, 3f, SbColors.A(SbHoly.Gold, 0.8f), 0.22f);
                Fx.Ring(target, 0.5f, 3f, SbColors.A(SbHoly.Gold, 0.85f), 0.3f);
                SbHolyText.Show(target + Vector2.up * (Players.Radius(to) * 2.2f + 0.6f),
                    string.Format("+{0} ({1})", SbHoly.NameOf(part), SbHoly.Parts(to)), SbHoly.Gold, 0.85f, 1.5f);
            }
            Destroy(gameObject);
        }
    }

    /// <summary>Rising text used by both the recovery tag and the awakening banner.</summary>
    public class SbHolyText : MonoBehaviour
    {
        private TMPro.TextMeshProUGUI label;
        private Color color;
        private Vector2 start;
        private float age, life;
        private static string layer;

        internal static void Show(Vector2 at, string text, Color color, float scale, float seconds)
        {
            try
            {
                var go = new GameObject("SV_SbHolyText", typeof(RectTransform));
                Canvas canvas = go.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.WorldSpace;
                canvas.sortingLayerName = SortingLayerName();
                canvas.sortingOrder = 31500;
                RectTransform rt = (RectTransform)go.transform;
                rt.sizeDelta = new Vector2(900f, 120f);
                // The 900 × 120 rect scaled by 0.012 measures 10.8 × 1.44 world units at scale 1.
                // The scale is clamped to 0.3–3.
                rt.localScale = Vector3.one * 0.012f * Mathf.Clamp(scale, 0.3f, 3f);
                rt.position = new Vector3(at.x, at.y, 0f);
                var child = new GameObject("text", typeof(RectTransform));
                child.transform.SetParent(go.transform, false);
                var tmp = child.AddComponent<TMPro.TextMeshProUGUI>();
                // Rich text is off, so any tags in the text show literally instead of formatting
                // it.
                tmp.richText = false; tmp.enableWordWrapping = false; tmp.overflowMode = TMPro.TextOverflowModes.Overflow;
                tmp.raycastTarget = false; tmp.fontSize = 56f; tmp.fontStyle = TMPro.FontStyles.Bold;
                tmp.alignment = TMPro.TextAlignmentOptions.Center;
                tmp.text = text ?? "";
                tmp.color = color;
                ((RectTransform)child.transform).sizeDelta = rt.sizeDelta;
                // The outline setup sits in its own try, so a failure there still leaves a plain
                // label.
                try { tmp.outlineWidth = 0.25f; tmp.outlineColor = new Color32(40, 22, 6, 255); } catch { }
                var banner = go.AddComponent<SbHolyText>();
                banner.label = tmp; banner.color = color; banner.start = at;
                // Life is floored at 0.3 s, which keeps the divisions in Update away from zero.
                banner.life = Mathf.Max(0.3f, seconds);
            }
            catch (System.Exception e) { SbLog.Warn("holy_text", "Holy Corpse text: " + e.Message); }
        }

        private static string SortingLayerName()
        {
            // The chosen layer is cached in a static after the first lookup, so layers added later
            // are not seen.
            if (layer != null) return layer;
            layer = "Default";
            // MostFront wins as soon as it is found. Otherwise the last Front seen is used, and if
            // neither exists, Default.
            foreach (SortingLayer l in SortingLayer.layers)
                if (l.name == "MostFront") { layer = l.name; return layer; }
                else if (l.name == "Front") layer = l.name;
            return layer;
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Also ends the banner if its label was destroyed elsewhere.
            if (age >= life || label == null) { Destroy(gameObject); return; }
            float t = age / life;
            // The text rises 0.7 units on the same ease-out as the flight, quickly at first.
            transform.position = new Vector3(start.x, start.y + 0.7f * (1f - (1f - t) * (1f - t)), 0f);
            // The text pops from 1.25× down to normal size during the first 0.12 s.
            float s = age < 0.12f ? Mathf.Lerp(1.25f, 1f, age / 0.12f) : 1f;
            label.transform.localScale = Vector3.one * s;
            // Alpha stays full until the last 35% of life, then falls linearly to 0. With a life
            // of 1.5 s, the fade begins at age 0.975.
            label.color = SbColors.A(color, color.a * Mathf.Clamp01((life - age) / (life * 0.35f)));
        }
    }
}
