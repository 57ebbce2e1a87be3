/*
 * Keeps a growing pool of soldier sprites beside the owner, sized to the configured shot count and
 * repositioned each LateUpdate on the side opposite the gun's facing. Fire stores a time and a
 * direction. For 0.30 s afterwards, LateUpdate uses them to stagger muzzle flashes along the row.
 * OnDisable hides the pool and OnDestroy destroys it.
 */
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.Diamond
{
    /// <summary>
    /// Draws a row of helmeted soldiers behind the owner, one per
    /// configured shot, facing the aim. Each shot flashes their muzzles
    /// one after another.
    /// </summary>
    public class DiSquadFx : MonoBehaviour
    {
        /// <summary>called per shot with the direction just fired</summary>
        internal void Fire(Vector2 dir)
        {
            fireAt = Time.time;
            // A near-zero direction falls back to right instead of normalizing a tiny vector.
            fireDir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;
        }

        private Player player;
        private readonly List<SpriteRenderer> pips = new List<SpriteRenderer>();

        /// <summary>
        /// Starting at -10 keeps the firing test false until the first Fire.
        /// </summary>
        private float fireAt = -10f;
        private Vector2 fireDir = Vector2.right;

        private void Awake()
        {
            player = GetComponent<Player>();
        }

        private void LateUpdate()
        {
            if (player == null)
            {
                return;
            }
            bool show = BodyVisibility.Visible(player);
            int max = Mathf.Clamp(DiCfg.BcShots.Value, 1, 12);

            // The pool only grows. If the configured count drops, the extras are hidden by the i <
            // max test below.
            while (pips.Count < max)
            {
                Sprite head = Fx.Sprite("di_helmet", 0.5f, 0.5f) ?? Visuals.DotSprite;
                pips.Add(Fx.MakeSprite("SV_DiSoldier", head, DiColors.Olive, 16, null));
            }

            Vector2 at = player.transform.position;
            float r = Players.Radius(player);
            Gun gun = DiAim.GunOf(player);
            // side is -1 when the muzzle points left. Soldiers are placed at -side, behind the
            // aim.
            float side = gun != null && gun.shootPosition != null
                      && gun.shootPosition.forward.x < 0f ? -1f : 1f;
            bool firing = Time.time - fireAt < 0.30f;

            for (int i = 0; i < pips.Count; i++)
            {
                SpriteRenderer pip = pips[i];
                pip.enabled = show && i < max;
                if (!pip.enabled)
                {
                    continue;
                }
                // Example: r = 1, i = 2, side 1 gives x = -(1 + 0.25 + 0.56) = -1.81.
                float x = -side * (r + 0.25f + i * 0.28f);
                float bob = Mathf.Abs(Mathf.Sin(Time.time * 7f + i * 1.3f)) * 0.08f;
                pip.transform.position = new Vector3(at.x + x, at.y - r * 0.85f + bob, 0f);
                // A negative x scale mirrors the helmet so it faces the aim.
                pip.transform.localScale = new Vector3(side * 0.32f, 0.32f, 1f);

                // each soldier's muzzle lights for a moment, one after another
                if (firing && Time.time - fireAt < 0.05f + i * 0.035f
                    && Time.time - fireAt > i * 0.035f)
                {
                    // Soldier i flashes between i·0.035 and i·0.035 + 0.05 s after Fire, within
                    // the 0.30 s firing test. Soldier 0 flashes from 0 to 0.05 s and soldier 3
                    // from 0.105 to 0.155 s. The test holds for several frames, so one soldier can
                    // flash more than once.
                    Fx.Flash((Vector2)pip.transform.position + fireDir * 0.25f, 0.45f,
                             new Color(1f, 0.9f, 0.5f, 0.9f), 0.06f);
                }
            }
        }

        /// <summary>
        /// Only hides the sprites, so re-enabling reuses the same pool.
        /// </summary>
        private void OnDisable()
        {
            foreach (SpriteRenderer pip in pips)
            {
                if (pip != null)
                {
                    pip.enabled = false;
                }
            }
        }

        private void OnDestroy()
        {
            foreach (SpriteRenderer pip in pips)
            {
                if (pip != null)
                {
                    Destroy(pip.gameObject);
                }
            }
            pips.Clear();
        }
    }
}
