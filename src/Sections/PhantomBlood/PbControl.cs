/*
 * Decides who counts as a vampire, and finds, filters and damages enemy players for the Phantom
 * Blood effects. PbVamp answers only from the cards a player holds, through CardGate. PbAim reads
 * the live player list from PlayerManager. It can pick the nearest enemy within a range, test
 * terrain between two points, read a shooter's gun damage scale and send damage through the
 * target's HealthHandler. Neither class keeps state between calls.
 */
using System.Collections.Generic;
using UnityEngine;
using StandverseCards.Core;

namespace StandverseCards.Sections.PhantomBlood
{
    internal static class PbVamp
    {
        internal static bool IsVampire(Player p)
        {
            // A player is a vampire if they hold at least one of these four cards.
            return p != null && (CardGate.Has(p, "Stone Mask") || CardGate.Has(p, "Divine Sandstorm") || CardGate.Has(p, "Boiling Blood Veins") || CardGate.Has(p, "Shining Arm Blades"));
        }
        internal static bool SunWeak(Player p)
        {
            // Both conditions must hold to escape the sun: the config option must be on and the
            // player must hold Red Stone of Aja. Otherwise any vampire is sun-weak.
            return IsVampire(p) && (!StandverseCards.Sections.BattleTendency.BtCfg.RsNoSunWeakness.Value || !CardGate.Has(p, "Red Stone of Aja"));
        }
    }

    internal static class PbAim
    {
        internal static IEnumerable<Player> Enemies(Player owner)
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) yield break;
            if (owner == null) yield break;
            // The iterator is lazy, so the loop walks a copy of the list. A change to pm.players
            // between yields then cannot break the foreach.
            foreach (Player p in new List<Player>(pm.players))
            {
                // This is the same filter as IsEnemy. It skips self, teammates, the dead, players
                // without data and inactive objects.
                if (p == null || p == owner || p.data == null || p.data.dead || p.teamID == owner.teamID || !p.gameObject.activeInHierarchy) continue;
                yield return p;
            }
        }
        internal static bool IsEnemy(Player owner, Player p)
        {
            return owner != null && p != null && p != owner && p.data != null && !p.data.dead && p.teamID != owner.teamID && p.gameObject.activeInHierarchy;
        }
        internal static Player Nearest(Player owner, Vector2 from, float range)
        {
            Player best = null;
            // Squared distances avoid a square root. Seeding with range squared means only players
            // within range are accepted. For example, range 5 gives 25, and an enemy 3 away (9)
            // wins. With `<=`, an equal distance goes to the later player.
            float bestSq = range * range;
            foreach (Player p in Enemies(owner))
            {
                float d = ((Vector2)p.transform.position - from).sqrMagnitude;
                if (d <= bestSq) { best = p; bestSq = d; }
            }
            return best;
        }
        internal static bool IsBlocking(Player p) { return p != null && p.data != null && p.data.block != null && p.data.block.IsBlocking(); }
        internal static float GunScale(Player p) { return Technique.DamageScale(p != null && p.data != null && p.data.weaponHandler != null ? p.data.weaponHandler.gun : null); }
        internal static bool Blocked(Vector2 a, Vector2 b)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            // Points less than 0.05 apart count as unblocked.
            if (len < 0.05f) return false;
            Vector2 hit;
            // The path counts as blocked only when the distance CastTerrain returns falls more
            // than 0.05 short of the full length. A hit right at b therefore does not block.
            return Technique.CastTerrain(a, d / len, len, out hit) < len - 0.05f;
        }
        internal static void Damage(Player owner, Player target, Vector2 dir, float damage)
        {
            if (target == null || target.data == null || target.data.dead || damage <= 0f) return;
            HealthHandler hp = target.data.healthHandler;
            if (hp == null) return;
            // A near-zero direction falls back to straight up, so the damage vector never
            // collapses to zero.
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            // The damage amount travels as the length of the vector: the unit direction times the
            // damage.
            hp.CallTakeDamage(d * damage, target.transform.position, null, owner, true);
        }
    }
}
