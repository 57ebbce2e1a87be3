using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.Diamond
{
    /// <summary>
    /// The Harvest swarm — just wasps: a loose cloud of amber flecks that
    /// fly out from the origin and buzz about the foe for the window.
    /// Purely visual on every client — it follows the target body and
    /// goes away when the window ends or he dies.
    /// </summary>
    public class DiSwarmFx : MonoBehaviour
    {
        private Player target;
        private Vector2 from;
        private float start;
        private float life;
        private readonly List<SpriteRenderer> specks = new List<SpriteRenderer>();
        private float[] seeds;

        /// <summary>
        /// Live swarms, so ClearAll can destroy them all at once. OnDestroy takes each one out of
        /// the list.
        /// </summary>
        private static readonly List<DiSwarmFx> All = new List<DiSwarmFx>();

        internal void Init(Player t, Vector2 origin, float seconds, int n)
        {
            target = t; from = origin; start = Cine.Now; life = seconds;
            seeds = new float[n];
            for (int i = 0; i < n; i++)
            {
                // A per-speck phase in 0–10 that sets orbit frequency and offset, so the specks
                // don't move together.
                seeds[i] = Random.value * 10f;
                specks.Add(Fx.MakeSprite("SV_DiSpeck", Visuals.GlowSprite, DiColors.A(DiColors.Amber, 0.95f), 18));
            }
            All.Add(this);
        }

        internal static void ClearAll()
        {
            // The list is copied first because each destroy will later remove its entry through
            // OnDestroy.
            foreach (var f in All.ToArray())
                if (f != null) Destroy(f.gameObject);
            All.Clear();
        }

        private void Update()
        {
            float t = Cine.Now - start;
            // The swarm also ends if the target's object is deactivated, not only when he dies.
            if (target == null || t >= life || target.data == null || target.data.dead || !target.gameObject.activeInHierarchy)
            {
                Destroy(gameObject);
                return;
            }
            bool vis = BodyVisibility.Visible(target);
            var c = (Vector2)target.transform.position;
            float radius = Players.Radius(target) + 0.35f;
            float fly = Mathf.Clamp01(t / 0.30f);            // 0.3s to fly out
            for (int i = 0; i < specks.Count; i++)
            {
                // Hidden targets keep the swarm alive with its specks switched off, so the timing
                // does not change.
                specks[i].enabled = vis;
                if (!vis) continue;
                // each speck wanders a lissajous orbit about the victim
                float s = seeds[i];
                var orbit = c + new Vector2(Mathf.Sin(t * (7f + s) + s), Mathf.Cos(t * (9f + s * 0.7f) + s * 2f)) * radius;
                // Smoothstep on the 0–1 fly-out: each speck starts within 0.4 of the origin and
                // eases onto its orbit.
                var pos = Vector2.Lerp(from + new Vector2(Mathf.Sin(s), Mathf.Cos(s)) * 0.4f, orbit, fly * fly * (3f - 2f * fly));
                specks[i].transform.position = new Vector3(pos.x, pos.y, 0f);
                specks[i].transform.localScale = Vector3.one * (0.22f + 0.06f * Mathf.Sin(t * 40f + s));
            }
            // Sparks appear only after fly-out, on about a quarter of frames.
            if (vis && fly >= 1f && Random.value < 0.25f)
                Fx.Spark(c + Random.insideUnitCircle * radius, Random.insideUnitCircle * 3f, 0.08f,
                    DiColors.A(DiColors.Amber, 0.9f), 0.15f, 18);
        }

        private void OnDestroy()
        {
            All.Remove(this);
            foreach (var s in specks)
                if (s != null) Destroy(s.gameObject);
            specks.Clear();
        }
    }
}
