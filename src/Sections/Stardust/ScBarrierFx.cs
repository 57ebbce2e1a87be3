/*
 * Draws an emerald ring of sixteen threads with six chords across it around a point, and flares
 * part of the ring when a trip is reported. ScBarrierRpc destroys the owner's earlier barrier,
 * builds the jittered ring directions and chord pairs from the given seed, and registers the new
 * instance in a static list. ScBarrierTripRpc finds the owner's barriers through that list. Update
 * grows, flickers and fades the sprites and decays the trip glow. OnDestroy takes the instance out
 * of the list, which ClearOwner and ClearAll also walk.
 */
using System.Collections.Generic;
using StandverseCards.Util;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.Stardust
{
    // Silver Chariot's Emerald Barrier: a shimmering emerald rosette of woven threads radiating from
    // the summoner. A trip makes the nearest petal flare and fade back.
    public class ScBarrierFx : MonoBehaviour
    {
        const int Points = 16;
        const int Chords = 6;
        /// <summary>
        /// Live barriers. Entries leave through OnDestroy; trips and clears find instances here.
        /// </summary>
        static readonly List<ScBarrierFx> All = new List<ScBarrierFx>();

        int ownerId;
        Vector2 center;
        float radius, life, age;
        /// <summary>
        /// Unit directions, scaled by radius (and the grow-in factor) each frame.
        /// </summary>
        Vector2[] pts;
        int[] chordA, chordB;
        SpriteRenderer[] ring, chords;
        /// <summary>
        /// Per-petal flare strength, set to 1 on a trip and decayed to 0 in Update.
        /// </summary>
        float[] tripGlow;

        [UnboundRPC]
        public static void ScBarrierRpc(int ownerID, float x, float y, float radius, float seconds, int seed)
        {
            // The owner's previous barrier is destroyed before the new one is built.
            ClearOwner(ownerID);
            var go = new GameObject("SV_ScBarrier");
            var fx = go.AddComponent<ScBarrierFx>();
            fx.ownerId = ownerID;
            fx.center = new Vector2(x, y);
            fx.radius = Mathf.Clamp(radius, 1f, 16f);
            fx.life = Mathf.Clamp(seconds, 0.2f, 8f);
            var rng = new System.Random(seed);
            fx.pts = new Vector2[Points];
            fx.tripGlow = new float[Points];
            for (int i = 0; i < Points; i++)
            {
                // Each point keeps its own slot plus up to 0.4 of a slot of jitter, so the points
                // stay in order around the circle; i=4 with jitter 0.2 gives 4.2/16·2π ≈ 1.65 rad.
                float a = (i + (float)rng.NextDouble() * 0.4f) / Points * Mathf.PI * 2f;
                fx.pts[i] = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
            }
            fx.chordA = new int[Chords]; fx.chordB = new int[Chords];
            for (int i = 0; i < Chords; i++)
            {
                fx.chordA[i] = rng.Next(Points);
                // The far end lies 4 to 8 points ahead, wrapping; A=14 with Next(5)=3 gives
                // (14+4+3)%16 = 5. A chord never joins a point to itself.
                fx.chordB[i] = (fx.chordA[i] + 4 + rng.Next(5)) % Points;
            }
            fx.ring = new SpriteRenderer[Points];
            for (int i = 0; i < Points; i++)
                fx.ring[i] = ScSprites.Make("Thread", Core.Fx.BeamSprite, Color.clear, 14, go.transform);
            fx.chords = new SpriteRenderer[Chords];
            for (int i = 0; i < Chords; i++)
                fx.chords[i] = ScSprites.Make("ThreadChord", Core.Fx.BeamSprite, Color.clear, 13, go.transform);
            All.Add(fx);
            Player owner = Players.ById(ownerID);
            if (owner != null) Core.StandSpirit.Play(owner, "barrier", 0.9f, default(Vector2));
            Core.Fx.Ring(fx.center, 0.5f, fx.radius * 2f, ScColors.A(ScColors.Emerald, 0.22f), 0.35f);
            Sfx.Play("sc_thread", 0.85f);
        }

        // A trip at (x, y): the nearest petal of the owner's barrier and its neighbour flare, then fade back.
        [UnboundRPC]
        public static void ScBarrierTripRpc(int ownerID, float x, float y)
        {
            Vector2 at = new Vector2(x, y);
            foreach (var fx in All)
            {
                if (fx == null || fx.ownerId != ownerID) continue;
                int nearest = 0;
                float best = float.MaxValue;
                for (int i = 0; i < Points; i++)
                {
                    // Distance is measured to the full-radius point, not to the smaller size drawn
                    // while growing in.
                    float d = Vector2.Distance(fx.center + fx.pts[i] * fx.radius, at);
                    if (d < best) { best = d; nearest = i; }
                }
                fx.tripGlow[nearest] = 1f;
                // The neighbour is the previous index, wrapping so that 0 lights 15. Max keeps a
                // brighter glow already there.
                fx.tripGlow[(nearest + Points - 1) % Points] = Mathf.Max(fx.tripGlow[(nearest + Points - 1) % Points], 0.6f);
            }
            Core.Fx.Flash(at, 1.6f, ScColors.A(ScColors.Emerald, 0.8f), 0.15f);
            Sfx.Play("sc_thread", 0.6f, 1.25f);
        }

        internal static void ClearOwner(int ownerID)
        {
            foreach (var fx in All.ToArray())
                if (fx != null && fx.ownerId == ownerID) Destroy(fx.gameObject);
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
            // Lives for life plus a 0.3 s fade-out, then removes itself.
            if (age >= life + 0.3f) { Destroy(gameObject); return; }
            // Grow-in factor, easing from 0 to 1 over the first 0.3 s.
            float a = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(age / 0.3f));
            // Fades only after life; with life 2 and age 2.15, fade is 1 − 0.15/0.3 = 0.5.
            float fade = age > life ? Mathf.Clamp01(1f - (age - life) / 0.3f) : 1f;
            float flicker = 0.06f * Mathf.Sin(age * 5f);
            for (int i = 0; i < Points; i++)
            {
                Vector2 u = center + pts[i] * radius * a, v = center + pts[(i + 1) % Points] * radius * a;
                Core.Fx.Stretch(ring[i], u, v, 0.07f + 0.05f * tripGlow[i]);
                Color c = Color.Lerp(ScColors.Emerald, Color.white, 0.25f + 0.5f * tripGlow[i]);
                ring[i].color = ScColors.A(c, (0.55f + flicker + 0.4f * tripGlow[i]) * fade);
                // Decays at 2.5 per second, so a full flare lasts 0.4 s.
                tripGlow[i] = Mathf.MoveTowards(tripGlow[i], 0f, Time.deltaTime * 2.5f);
            }
            for (int i = 0; i < Chords; i++)
            {
                Vector2 u = center + pts[chordA[i]] * radius * a, v = center + pts[chordB[i]] * radius * a;
                Core.Fx.Stretch(chords[i], u, v, 0.04f);
                chords[i].color = ScColors.A(ScColors.Emerald, 0.22f * fade);
            }
        }

        void OnDestroy() { All.Remove(this); }
    }
}
