using System;
using UnityEngine;

namespace StandverseCards.Maps
{
    /// <summary>Notices map switches and hands the fresh Map to the breakables (MapKitBreaks.TryAttach).</summary>
    internal sealed class MapKitBreakDriver : MonoBehaviour
    {
        private Map lastMap;
        private bool warned;

        private void Update()
        {
            try
            {
                var mm = MapManager.instance;
                var m = (mm != null && mm.currentMap != null) ? mm.currentMap.Map : null;
                if (m == lastMap) return;
                lastMap = m;
                if (m != null) MapKitBreaks.TryAttach(m);
            }
            catch (Exception e)
            {
                if (!warned) MapKit.Log?.LogWarning("[MAPS] breakables driver: " + e);
                warned = true;
            }
        }
    }

    /// <summary>
    /// Put on a breakable piece by MapKitBreaks.Build: as the game's Damagable it receives the hits and
    /// explosions that reach the piece and passes them to its owner's slot.
    /// </summary>
    internal sealed class MapKitBreakable : Damagable
    {
        internal MapKitBreaks Owner;
        internal int Slot;

        public override void CallTakeDamage(Vector2 damage, Vector2 damagePosition, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
        { TakeDamage(damage, damagePosition, damagingWeapon, damagingPlayer, lethal); }

        public override void TakeDamage(Vector2 damage, Vector2 damagePosition, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
        { if (Owner != null) Owner.OnDamage(Slot, damage, damagePosition, damagingPlayer); }

        public override void TakeDamage(Vector2 damage, Vector2 damagePosition, Color dmgColor, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
        { TakeDamage(damage, damagePosition, damagingWeapon, damagingPlayer, lethal, ignoreBlock); }
    }
}
