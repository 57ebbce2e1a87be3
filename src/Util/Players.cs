using StandverseCards.Cutscene;
using UnityEngine;

namespace StandverseCards.Util
{
    internal static class Players
    {
        // In an online room: what one machine does must be sent to the others.
        internal static bool Networked => Cine.Networked;

        // The player with this playerID, or null (-1 and unknown ids give null).
        internal static Player ById(int id) => Cine.PlayerById(id);

        // Whether this machine controls the character (always, offline or without a view).
        internal static bool IsLocal(CharacterData data) => data != null && (data.view == null || data.view.IsMine);

        // The body's world radius: its circle collider scaled with the player (0.5 without one).
        internal static float Radius(Player p)
        {
            if (p == null) return 0.5f;
            CircleCollider2D c = p.GetComponent<CircleCollider2D>();
            Vector3 s = p.transform.lossyScale;
            return (c != null ? c.radius : 0.5f) * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
        }
    }
}
