/*
 * Gives a bullet a sprite look that follows its motion. Attach adds this component once per
 * bullet, builds a glow sprite and a body sprite with the bullet's transform as parent, and runs
 * one LateUpdate at once so the first frame is already posed. Each LateUpdate then turns the body
 * along the MoveTransform velocity, or sways it, and keeps the glow upright. It also cancels the
 * bullet's own scale so the sprites keep their set size, and, when flames are on, drops a spark
 * behind the bullet every 0.025 seconds.
 */
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.Stardust
{
    public class ScBulletSkin : MonoBehaviour
    {
        private SpriteRenderer body;
        private SpriteRenderer glow;
        private MoveTransform move;
        private float size;
        private float clock;
        private float sparkTimer;
        private bool orient;
        private bool flames;
        private Color tint;

        internal static void Attach(GameObject bullet, Sprite sprite, Color glowColor, float size, bool orient, bool flames)
        {
            // A bullet that already has a skin is left as it is, so repeated calls never stack
            // extra sprites.
            if (bullet == null || bullet.GetComponent<ScBulletSkin>() != null) { return; }

            var skin = bullet.AddComponent<ScBulletSkin>();
            skin.move = bullet.GetComponent<MoveTransform>();
            skin.size = size;
            skin.orient = orient;
            skin.flames = flames;
            skin.tint = glowColor;

            skin.glow = ScSprites.Make("SkinGlow", Visuals.GlowSprite, ScColors.A(glowColor, 0.55f), 15, bullet.transform);
            skin.body = ScSprites.Make("SkinBody", sprite, Color.white, 17, bullet.transform);
            skin.glow.transform.localPosition = Vector3.zero;
            skin.body.transform.localPosition = Vector3.zero;
            // Runs one frame of the update at once so the sprites are posed and scaled before they
            // first render; with sparkTimer still 0 this can also emit the first spark.
            skin.LateUpdate();
        }

        private void LateUpdate()
        {
            if (body == null) { return; }

            clock += Time.deltaTime;
            // Without a MoveTransform the bullet counts as heading right, so the angle is 0.
            var v = move != null ? (Vector2)move.velocity : Vector2.right;
            // Velocities under 0.1 in length give angle 0, because the direction of a near-zero
            // vector jumps around.
            float a = v.sqrMagnitude > 0.01f ? Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg : 0f;

            body.transform.rotation = Quaternion.Euler(0f, 0f, orient ? a : 12f * Mathf.Sin(clock * 9f));
            glow.transform.rotation = Quaternion.identity;

            // Inverse of the bullet's world x scale, floored at 0.001 to avoid dividing by zero.
            // Example: lossyScale.x 0.5 gives local 2, so a size of 0.8 becomes a local scale of
            // 1.6 and still draws at 0.8.
            float local = 1f / Mathf.Max(0.001f, Mathf.Abs(transform.lossyScale.x));
            body.transform.localScale = new Vector3(size * local, size * local, 1f);
            // Glow is 1.5 times the body size and pulses by plus or minus 10 percent.
            float pulse = size * 1.5f * local * (1f + 0.1f * Mathf.Sin(clock * 20f));
            glow.transform.localScale = new Vector3(pulse, pulse, 1f);

            // No sparks while TimeStop holds this bullet's move, and sparkTimer does not run down
            // during the hold.
            if (!flames || (move != null && TimeStop.HeldMoves.Contains(move))) { return; }
            sparkTimer -= Time.deltaTime;
            if (sparkTimer > 0f) { return; }
            sparkTimer = 0.025f;

            Vector2 back = v.sqrMagnitude > 0.01f ? -v.normalized : Vector2.left;
            Fx.Spark((Vector2)transform.position + back * 0.3f, back * 3f + new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(1f, 3f)),
                0.2f, ScColors.A(UnityEngine.Random.value < 0.5f ? ScColors.Flame : ScColors.Ember, 0.9f), 0.28f, 16);
        }
    }
}
