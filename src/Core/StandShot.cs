using UnityEngine;

namespace StandverseCards.Core
{
    // An in-flight empowered bullet: the tag converges here at SetupBullet (Gun.ApplyProjectileStats, the game's one
    // per-projectile seam) and resolves at RPCA_DoHit; kind and owner ride the object, not statics.
    public class StandShot : MonoBehaviour
    {
        internal Player Owner;
        /// <summary>
        /// -1 means no kind; BulletHit also range-checks it.
        /// </summary>
        internal int Kind = -1;
    }
}
