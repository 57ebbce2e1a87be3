using UnityEngine;

namespace StandverseCards.Core
{
    // The playing area of the current map: what the main camera shows, as the game puts a player
    // leaving the view out of bounds. Without a camera, the game's usual view (half height 20, 16:9)
    // around the origin.
    internal static class MapBounds
    {
        internal static Rect Get()
        {
            Camera cam = MainCam.instance != null ? MainCam.instance.cam : null;
            float hh = cam != null && cam.orthographic ? cam.orthographicSize : 20f;
            float hw = hh * (cam != null ? Mathf.Max(0.5f, cam.aspect) : 16f / 9f);
            Vector2 c = cam != null ? (Vector2)cam.transform.position : Vector2.zero;
            return new Rect(c.x - hw, c.y - hh, hw * 2f, hh * 2f);
        }

        internal static float Top => Get().yMax;

        // Inside the area grown by margin (a negative margin asks for that much room inside).
        internal static bool Contains(Vector2 p, float margin = 0f)
        {
            Rect r = Get();
            return p.x >= r.xMin - margin && p.x <= r.xMax + margin && p.y >= r.yMin - margin && p.y <= r.yMax + margin;
        }

        // The nearest point at least 'inset' inside the area.
        internal static Vector2 Clamp(Vector2 p, float inset)
        {
            Rect r = Get();
            return new Vector2(Mathf.Clamp(p.x, r.xMin + inset, r.xMax - inset), Mathf.Clamp(p.y, r.yMin + inset, r.yMax - inset));
        }
    }
}
