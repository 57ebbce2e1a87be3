/*
 * Shows a frog companion beside a player for a set time and removes it with a vine lash when it is
 * spent. Show and Spend both first destroy any existing frog whose owner is the same player, so
 * each player has at most one frog and calling Show again restarts its timer. Show builds a glow
 * sprite and a frog sprite under a new object, then flashes and scatters leaves at the player.
 * Each frame, Update destroys the frog once its owner is missing, dead or inactive, or its end
 * time passes on the Cine.Now clock; otherwise it places, bobs and fades the sprites, hiding both
 * while the owner's body is not visible.
 */
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    // A frog sprite with a soft glow that bobs beside its player until the time runs out or the player dies.
    public class GwFrogFx : MonoBehaviour
    {
        /// <summary>
        /// Player the frog follows; Show and Spend compare it by reference to find this player's
        /// existing frog.
        /// </summary>
        Player owner;
        /// <summary>
        /// End time on the Cine.Now clock; it drives both expiry and the fade-out.
        /// </summary>
        float until;
        /// <summary>
        /// Seconds since creation, summed from Time.deltaTime, which drives the bob, the croak and
        /// the fade-in.
        /// </summary>
        float age;
        SpriteRenderer frog, glow;

        internal static void Show(Player p, float seconds)
        {
            GwFrogFx[] all = FindObjectsOfType<GwFrogFx>();
            for (int i = 0; i < all.Length; i++) if (all[i] != null && all[i].owner == p) Destroy(all[i].gameObject);

            GameObject go = new GameObject("SV_GwFrog");
            GwTransient.Add(go);
            GwFrogFx fx = go.AddComponent<GwFrogFx>();
            fx.owner = p; fx.until = Cine.Now + seconds;
            // Sort order 15 sits below the frog's 17, so the glow draws behind it; Update sets its
            // colour on every frame the owner is visible.
            fx.glow = Fx.MakeSprite("SV_GwFrogGlow", Visuals.GlowSprite, Color.clear, 15, go.transform);
            fx.frog = Fx.MakeSprite("SV_GwFrogBody", GwSprites.Frog, Color.white, 17, go.transform);
            Vector2 at = p.transform.position;
            Fx.Flash(at, 1.4f, GwColors.A(GwColors.Gold, 0.7f), 0.18f);
            GwFx.Scatter(GwSprites.Leaf, at, 5, 3f, 0.2f, GwColors.A(GwColors.Leaf, 0.85f), 0.45f, 240f);
        }

        // Spent: the frog is removed and a vine lashes out toward the shooter (or the hit point), with flashes at both ends.
        internal static void Spend(Player p, Player shooter, Vector2 at)
        {
            GwFrogFx[] all = FindObjectsOfType<GwFrogFx>();
            for (int i = 0; i < all.Length; i++) if (all[i] != null && all[i].owner == p) Destroy(all[i].gameObject);

            Vector2 from = p.transform.position;
            Vector2 to = shooter != null ? (Vector2)shooter.transform.position : at;
            GwFx.Vine(from, to, GwColors.Frog, 0.10f, 0.22f, 6, 0.25f);
            Fx.Flash(at, 1.6f, GwColors.A(GwColors.Gold, 0.85f), 0.16f);
            Fx.Ring(from, 0.3f, 2.2f, GwColors.A(GwColors.Frog, 0.8f), 0.3f);
            if (shooter != null) Fx.Flash(to, 1.4f, GwColors.A(GwColors.Frog, 0.8f), 0.18f);
            Sfx.Play("gw_lash", 0.8f, 0.75f, 0f);
        }

        void Update()
        {
            age += Time.deltaTime;
            // These checks run before the owner's data or the sprites are read, so a removed or
            // dead owner ends the effect right away.
            if (owner == null || owner.data == null || owner.data.dead || !owner.gameObject.activeInHierarchy || Cine.Now >= until)
            {
                Destroy(gameObject);
                return;
            }
            bool vis = BodyVisibility.Visible(owner);
            frog.enabled = glow.enabled = vis;
            if (!vis) return;

            float r = Players.Radius(owner);
            // The frog sits on the side the owner aims toward; an aim x of exactly zero counts as
            // right.
            float side = owner.data.aimDirection.x >= 0f ? 1f : -1f;
            float bob = Mathf.Abs(Mathf.Sin(age * 7f)) * 0.14f;   // standard idle bob, frog-sized
            // Example: radius 1 facing right gives an offset of (1.32, -0.3 + bob), where the bob
            // runs from 0 to 0.14.
            transform.position = (Vector2)owner.transform.position + new Vector2(side * (r + 0.32f), -r * 0.3f + bob);
            // The first term falls to 0 over the last 0.25s, the second rises to 1 over the first
            // 0.12s; with 1s left at age 0.06 the result is 1 × 0.5 = 0.5.
            float fade = Mathf.Clamp01((until - Cine.Now) / 0.25f) * Mathf.Clamp01(age / 0.12f);
            // Scale runs from 0.612 at fade 0 to 0.72 at fade 1.
            float s = 0.72f * (0.85f + 0.15f * fade);
            // The side sign in x mirrors the sprite toward the aim side, and the sine adds an 8%
            // width pulse.
            frog.transform.localScale = new Vector3(side * s * (1f + 0.08f * Mathf.Sin(age * 14f)), s, 1f); // little ribbit croak
            frog.color = new Color(1f, 1f, 1f, fade);
            glow.transform.localScale = new Vector3(1.3f, 1.3f, 1f);
            glow.color = GwColors.A(GwColors.Frog, 0.3f * fade);
        }
    }
}
