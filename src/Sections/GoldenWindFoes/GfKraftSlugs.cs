using System.Collections.Generic;
using StandverseCards.Core;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWindFoes
{
    /// <summary>
    /// Kraft slugs: the cartridge sprites a Kraft Work release leaves. Each is a slug
    /// sprite with a Kraft ring, turned along its velocity and tracked per owner, so an
    /// owner reset can clear them (optionally with a flash) or all can be cleared at once.
    /// </summary>
    internal static class GfKraftSlugs
    {
        sealed class Slug
        {
            public int Owner;
            public SpriteRenderer Body;
            public SpriteRenderer Ring;
        }

        static readonly List<Slug> Live = new();

        internal static void Add(int owner, Vector2 at, Vector2 velocity)
        {
            // Near-zero velocity has no usable direction, so the slug is left unrotated.
            float angle = velocity.sqrMagnitude > 0.01f ? Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg : 0f;
            var body = GfSprites.Make("KwSlug", GfSprites.Slug, Color.white, 18);
            body.transform.position = new Vector3(at.x, at.y, 0f);
            body.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            body.transform.localScale = new Vector3(0.55f, 0.55f, 1f);
            var ring = GfSprites.Make("KwSlugRing", Fx.RingSprite, GfColors.A(GfColors.Kraft, 0.6f), 17);
            ring.transform.position = body.transform.position;
            ring.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
            // The ring is not a child of the body, so both sprites are tracked and Kill destroys
            // them separately.
            Live.Add(new Slug { Owner = owner, Body = body, Ring = ring });
            Fx.Ring(at, 0.9f, 0.25f, GfColors.A(GfColors.Kraft, 0.9f), 0.18f);
        }

        internal static void Clear(int owner, bool flash)
        {
            // The loop runs backward so RemoveAt does not skip the next entry.
            for (int i = Live.Count - 1; i >= 0; i--)
            {
                Slug s = Live[i];
                if (s.Owner != owner) continue;
                // The flash is drawn before Kill, while the body's position can still be read.
                if (flash && s.Body != null) Fx.Flash(s.Body.transform.position, 0.8f, GfColors.A(GfColors.Kraft, 0.7f), 0.12f);
                Kill(s);
                Live.RemoveAt(i);
            }
        }

        internal static void ClearAll()
        {
            // Kill skips sprites that are already destroyed, so entries whose sprites died with a
            // scene are cleared as well.
            foreach (Slug s in Live) Kill(s);
            Live.Clear();
        }

        static void Kill(Slug s)
        {
            if (s.Body != null) Object.Destroy(s.Body.gameObject);
            if (s.Ring != null) Object.Destroy(s.Ring.gameObject);
        }
    }
}
