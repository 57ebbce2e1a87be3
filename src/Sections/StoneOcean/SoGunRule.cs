using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Weapons;

namespace StandverseCards.Sections.StoneOcean
{
	/// Tells whether a player holds a gun other than Foo Fighters: a claimed
	/// weapon kit, or any card that replaces the gun.
	internal static class SoGunRule
	{
		internal static bool OwnsOtherWeapon(Player p)
		{
			if (p == null || p.data == null || p.data.currentCards == null)
			{
				return false;
			}
			if (WeaponKit.IsClaimed(p))
			{
				return true;
			}
			foreach (CardInfo other in p.data.currentCards)
			{
				// Foo Fighters itself never counts as another weapon.
				if (other == null || other.cardName == "Foo Fighters")
				{
					continue;
				}
				if (Slots.IsGunReplacer(other.cardName) || CardGate.GunReplacers.Contains(other.cardName))
				{
					return true;
				}
			}
			return false;
		}
	}
}
