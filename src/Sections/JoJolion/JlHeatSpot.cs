/*
 * Keeps a static registry of heat spots keyed by owner and id. Show reuses a matching spot or
 * builds one with glow and core sprites, then places it, turns it to the surface normal and
 * restarts its timer. Each spot's Update animates it until its time runs out or its owner is
 * missing or dead, then destroys it. OnDestroy removes it from the registry, which Remove and
 * ClearAll search.
 */
using System.Collections.Generic;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.JoJolion
{
    // A glowing heat spot, one per owner and id, that fades out when its
    // time runs down or its owner dies.
    public class JlHeatSpot : MonoBehaviour
    {
        private static readonly List<JlHeatSpot> All = new List<JlHeatSpot>();

        private int ownerId, id;
        private float until, age, seed;
        private SpriteRenderer core, glow;

        internal static void Show(int ownerId, int id, Vector2 at, Vector2 normal, float seconds)
        {
            JlHeatSpot spot = null;
            foreach (JlHeatSpot s in All)
                if (s != null && s.ownerId == ownerId && s.id == id) spot = s;
            if (spot == null)
            {
                GameObject go = new GameObject("SV_JlHeatSpot");
                spot = go.AddComponent<JlHeatSpot>();
                spot.ownerId = ownerId;
                spot.id = id;
                spot.seed = Random.value * 6f;
                spot.glow = Core.Fx.MakeSprite("SV_JlHeatGlow", Visuals.GlowSprite, JlColors.A(JlColors.Heat, .4f), 12, go.transform);
                spot.core = Core.Fx.MakeSprite("SV_JlHeatCore", Core.Fx.Sprite("jl_heat", .5f, .5f) ?? Visuals.DotSprite, Color.white, 13, go.transform);
                All.Add(spot);
                Util.Sfx.Play("jl_sizzle", .35f, 0.8f);
            }
            spot.transform.position = new Vector3(at.x, at.y, 0);
            // Subtracting 90 degrees turns the sprite's up axis along the normal; a normal of
            // (0,1) gives 90 - 90 = 0, so no rotation.
            spot.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg - 90f);
            // Showing an existing spot again extends its life and restarts its grow-in.
            spot.until = Cine.Now + seconds;
            spot.age = 0;
        }

        internal static Vector2? Remove(int ownerId, int id)
        {
            foreach (JlHeatSpot spot in All.ToArray())
            {
                if (spot == null || spot.ownerId != ownerId || spot.id != id) continue;
                // The position is read before Destroy. Null is returned when no spot matches.
                Vector2 at = spot.transform.position;
                Destroy(spot.gameObject);
                return at;
            }
            return null;
        }

        internal static void ClearAll()
        {
            foreach (JlHeatSpot s in All.ToArray()) if (s != null) Destroy(s.gameObject);
            // Destroy is deferred to the end of the frame, so the list is emptied at once.
            All.Clear();
        }

        private void OnDestroy() { All.Remove(this); }

        private void Update()
        {
            age += Time.deltaTime;
            float left = until - Cine.Now;
            Player owner = Util.Players.ById(ownerId);
            if (left <= 0 || owner == null || owner.data == null || owner.data.dead)
            {
                Destroy(gameObject);
                return;
            }
            // Stays 1 while more than 1.2 s remain, then falls linearly; 0.6 s left gives 0.5.
            float open = Mathf.Clamp01(left / 1.2f);           // quick fade when it cools early
            float pulse = 0.85f + 0.15f * Mathf.Sin(Cine.Now * 7f + seed);
            // The spot reaches full size 0.15 s after being shown.
            float growth = Mathf.Clamp01(age / 0.15f);
            core.transform.localScale = new Vector3(0.95f * growth * pulse, 0.6f * growth, 1);
            core.color = new Color(1f, 0.75f + 0.25f * open, 0.6f + 0.4f * open, 0.95f * Mathf.Max(0.35f, open));
            glow.transform.localScale = Vector3.one * 2.4f * growth * pulse;
            glow.color = JlColors.A(JlColors.Heat, 0.32f * Mathf.Max(0.3f, open));

            // On about 6% of frames a spark is thrown along transform.up, the normal direction.
            if (Random.value < 0.06f)
                Core.Fx.Spark((Vector2)transform.position + Random.insideUnitCircle * 0.3f,
                              (Vector2)transform.up * 2.5f, 0.07f, JlColors.A(JlColors.Heat, 0.7f), .5f, 14);
        }
    }
}
