/*
 * Creates sprite renderers for one design under a root transform and, each frame, copies a
 * StandPoser's solved pose onto them. The constructor makes a part renderer and an optional glow
 * for each design part, plus ghost renderers for every slot of each arm, and works out relative
 * sorting orders in advance. Apply writes positions, rotations, scales and colours from the
 * poser's arrays, so the poser must be solved before Apply runs. Sort places the whole figure in
 * front of or behind the owner's body using those stored offsets.
 */
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Stands
{
    /// <summary>
    /// One design instanced under a transform: the part sprites, their spirit glows, and ghost copies of each arm's parts.
    /// </summary>
    internal sealed class StandFigure
    {
        /// <summary>
        /// Exposed so the owner can set pose inputs and call Solve before Apply.
        /// </summary>
        internal readonly StandPoser P;
        private readonly StandDesign D;
        /// <summary>
        /// n is the design's part count; slots is the poser's ghost slot count per arm.
        /// </summary>
        private readonly int n, slots;
        private readonly SpriteRenderer[] parts, glows;
        private readonly SpriteRenderer[] ghosts;               // Arm 0 first, then arm 1: slots * GhostParts[arm].
        private readonly int[] ghostPart;                       // Which part each ghost renderer draws.
        private readonly int[] ghostSlot;                       // Its slot index (arm * slots + slot).
        private readonly int[] sortOffset;                      // Per renderer: 0, then 1..orderCount-1 in draw order.
        /// <summary>
        /// One more than the highest offset, so the figure spans orders 0 through orderCount-1.
        /// </summary>
        private readonly int orderCount;

        internal StandFigure(StandDesign design, Transform root, Sprite[] partSprites, Sprite[] glowSprites)
        {
            P = new StandPoser(design);
            D = design;
            n = D.Count;
            slots = P.Slots;
            parts = new SpriteRenderer[n];
            glows = new SpriteRenderer[n];
            for (int i = 0; i < n; i++)
            {
                // Glows are optional per part, and a null leaves glows[i] null, which Apply and
                // Sort check; all renderers start clear, so nothing shows before the first Apply.
                if (glowSprites[i] != null) glows[i] = Visuals.MakeWorldSprite("SV_StandGlow", root, glowSprites[i], Color.clear, 0, 0);
                parts[i] = Visuals.MakeWorldSprite("SV_StandPart", root, partSprites[i], Color.clear, 0, 0);
            }
            int g = 0;
            // For example, with 3 slots and arms of 2 and 1 ghost parts, g = 3*2 + 3*1 = 9.
            for (int a = 0; a < 2; a++) g += slots * D.GhostParts[a].Length;
            ghosts = new SpriteRenderer[g]; ghostPart = new int[g]; ghostSlot = new int[g];
            int k = 0;
            for (int a = 0; a < 2; a++)
                for (int s = 0; s < slots; s++)
                    foreach (var q in D.GhostParts[a])
                    {
                        // Ghosts reuse the part sprite rather than a glow, and stay disabled until
                        // their slot gets visible alpha.
                        ghosts[k] = Visuals.MakeWorldSprite("SV_StandGhost", root, partSprites[q], Color.clear, 0, 0);
                        ghosts[k].enabled = false;
                        ghostPart[k] = q; ghostSlot[k] = a * slots + s;
                        k++;
                    }

            // Sorting order: the parts in Order[], with each arm's ghosts placed just below that arm's lower part.
            sortOffset = new int[n + n + g];
            // c starts at 1, which leaves offset 0 for the glows under every part.
            int c = 1;
            for (int oi = 0; oi < n; oi++)
            {
                var idx = D.Order[oi];
                for (int a = 0; a < 2; a++)
                    if (D.HasArm[a] && idx == D.Lower[a] && slots > 0) { for (int kk = 0; kk < g; kk++) if (ghostSlot[kk] / slots == a) sortOffset[2 * n + kk] = c; c++; }
                sortOffset[idx] = c++;
            }
            orderCount = c;
        }

        /// <param name="partAlpha">The style's Alpha × the global opacity slider.</param>
        internal void Apply(float partAlpha, Color glowColor, float glowAlpha, float glowScale, Color ghostColor, float opacity)
        {
            for (int i = 0; i < n; i++)
            {
                var pos = new Vector3(P.X[i], P.Y[i], 0f);
                var rot = Quaternion.Euler(0f, 0f, P.A[i]);
                var tr = parts[i].transform;
                tr.localPosition = pos; tr.localRotation = rot;
                tr.localScale = new Vector3(P.SX[i], P.SY[i], 1f);
                // Part alpha is the caller's alpha times the poser's per-part alpha, clamped so
                // values over 1 saturate.
                parts[i].color = new Color(1f, 1f, 1f, Mathf.Clamp01(partAlpha * P.Alpha[i]));

                var g = glows[i];
                if (g == null) continue;
                var gt = g.transform;
                gt.localPosition = pos; gt.localRotation = rot;
                // A glow shares its part's position and rotation, and glowScale enlarges it around
                // the part.
                gt.localScale = new Vector3(P.SX[i] * glowScale, P.SY[i] * glowScale, 1f);
                g.color = new Color(glowColor.r, glowColor.g, glowColor.b, Mathf.Clamp01(glowAlpha * P.Alpha[i]));
            }
            for (int k = 0; k < ghosts.Length; k++)
            {
                var sr = ghosts[k];
                var s = ghostSlot[k];
                var part = ghostPart[k];
                var a = P.GhostAlpha[s];
                // Below this small threshold the ghost is disabled instead of drawn almost
                // invisible; enabled is written only when it changes.
                bool on = a > 0.003f;
                if (sr.enabled != on) sr.enabled = on;
                if (!on) continue;
                // Ghost poses are stored flat by slot and then part, for example slot 4, part 2
                // with n = 5 is at 22.
                var lin = s * n + part;
                var tr = sr.transform;
                tr.localPosition = new Vector3(P.GhostX[lin], P.GhostY[lin], 0f);
                tr.localRotation = Quaternion.Euler(0f, 0f, P.GhostA[lin]);
                tr.localScale = new Vector3(P.SX[part], P.SY[part], 1f);
                // Ghosts take opacity rather than partAlpha, so the style's alpha does not dim
                // them.
                sr.color = new Color(ghostColor.r, ghostColor.g, ghostColor.b, Mathf.Clamp01(a * opacity));
            }
        }

        /// <param name="front">In front of the body; otherwise behind it.</param>
        internal void Sort(Player owner, bool front)
        {
            var sortBase = parts[0];                             // The sort base, placed against the player's body.
            // The base renderer gets its layer and order from the body here; they are read back
            // just below.
            Core.BodyVisibility.SortWithBody(owner, sortBase, !front);
            int layer = sortBase.sortingLayerID;
            int baseOrder = sortBase.sortingOrder;
            // In front, the figure rises from the base order; behind, it is shifted down so its
            // top renderer sits on the base. With base 10 and orderCount 5, front uses 10..14 and
            // behind uses 6..10.
            int at = front ? baseOrder : baseOrder - (orderCount - 1);
            for (int i = 0; i < n; i++)
            {
                parts[i].sortingLayerID = layer;
                parts[i].sortingOrder = at + sortOffset[i];
                if (glows[i] == null) continue;
                glows[i].sortingLayerID = layer;
                glows[i].sortingOrder = at;
            }
            for (int k = 0; k < ghosts.Length; k++)
            {
                ghosts[k].sortingLayerID = layer;
                ghosts[k].sortingOrder = at + sortOffset[2 * n + k];
            }
        }
    }
}
