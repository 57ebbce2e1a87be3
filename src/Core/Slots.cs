/*
 * Holds static card-name tables and answers whether a card may be given to a player. Allowed first
 * refuses a second copy of a card that doesn't allow multiples. Then, for each slot row whose
 * groups list the card's name, it refuses the card if the player holds any card listed in a
 * different group of that row. GunReplacers is a separate flat list, read only through
 * IsGunReplacer. All matching is by exact card name.
 */
using System;

namespace StandverseCards.Core
{
    // Limited-choice card slots. Each row is one slot type; each array is a group of cards that
    // count as the same choice. A card is refused while the player holds a card from another
    // group of the same slot.
    internal static class Slots
    {
        /// <summary>
        /// Labels for the Table rows, in the same order. Allowed itself never reads them.
        /// </summary>
        internal static readonly string[] Names =
            { "MELEE", "FLIGHT", "AIRJUMP", "DOUBLETAP", "CHEATDEATH", "EVADE", "GUN" };

        // Cards that replace the player's gun.
        internal static readonly string[] GunReplacers =
        {
            "Razor", "Pulse Fist", "Black Bird", "Energy Discharge", "Azazel's Soul", "Ki Blast",
            "Mjolnir", "Lightsaber", "Emperor", "Tusk Act 1", "Anubis", "Beach Boy", "Cream Starter",
            "Foo Fighters", "Inverted Spear", "Mom's Knife", "Gate of Babylon", "Scissor Blade",
            "Monowire", "Mea Culpa", "Exalted Blade", "Atlas"
        };

        /// <summary>
        /// Indexed as [slot][group][card]. A name may appear in several slots and is checked in
        /// each of them; for example, Razor sits in group 0 of both MELEE and GUN. Cards in the
        /// same group never block each other, so a card and the others grouped with it can be held
        /// together.
        /// </summary>
        internal static readonly string[][][] Table = new[]
        {
            // MELEE / WEAPON
            new[] {
                new[] { "Razor" },
                new[] { "Scissor Blade" },
                new[] { "Mantis Blades", "Gorilla Arms", "Monowire" },
                new[] { "Lightsaber" },
                new[] { "Kung Fu Download" },
                new[] { "Water Breathing", "Flame Breathing", "Thunder Breathing", "Beast Breathing", "Nichirin Blade" },
                new[] { "Chainsaw Heart" },
                new[] { "Katana Arm" },
                new[] { "Inverted Spear" },
                new[] { "Mom's Knife" },
                new[] { "Playful Cloud" },
                new[] { "Mea Culpa", "Mea Culpa Lunge", "Mea Culpa Throw", "Apodictic Heart" },
                new[] { "Ruego al Alba" },
                new[] { "Veredicto" },
                new[] { "Sarmiento & Centella" },
                new[] { "Exalted Blade", "Chromatic Blade" },
                new[] { "Charge N Slam", "Winch Claw" },
                new[] { "Knuckleblaster" },
                new[] { "Crucible" },
                new[] { "Crazy Diamond" },
                new[] { "Muda Muda Muda" },
                new[] { "Ari Ari Ari" },
                new[] { "Star Platinum" },
                new[] { "Anubis" }
            },
            // FLIGHT
            new[] {
                new[] { "Gravity Boots" },
                new[] { "Azazel's Soul" },
                new[] { "Kamui Shippu" },
                new[] { "Jetpack" },
                new[] { "The One" },
                new[] { "Archwing" },
                new[] { "The Fool" }
            },
            // AIRJUMP
            new[] {
                new[] { "Mana Burst" }, new[] { "Special Beam Cannon" },
                new[] { "Web Shooters", "Monowire Web" },
                new[] { "Bomb Devil" },
                new[] { "Replication" },
                new[] { "Midair Clap" },
                new[] { "Bladestorm" },
                new[] { "Power Within" },
                new[] { "Lion's Claw" },
                new[] { "Whiplash" },
                new[] { "Moon Dragon Ringtail" },
                new[] { "Silver Chariot", "Road Roller", "Kyber Rapier" },
                new[] { "Sunlight Overdrive" },
                new[] { "Fixed Footing", "Fixed Bullet Hail" },
                new[] { "Catch the Rainbow" },
                new[] { "Smoke & Teleport" }
            },
            // DOUBLETAP
            new[] {
                new[] { "Instant Transmission" },
                new[] { "Space Stone" },
                new[] { "Max Elephant" },
                new[] { "Switch Teleport", "Fatal Teleport" },
                new[] { "Dorarara" },
                new[] { "Mandom" },
                new[] { "Divine Sandstorm" },
                new[] { "Oasis" },
                new[] { "Mesmer Skin & Reave", "Smoke & Teleport", "Petrify & Tectonics", "Regurgitate", "Tharros & Rally", "Gallery & Shatter", "Iron Skin & Roar" }
            },
            // CHEATDEATH
            new[] {
                new[] { "Miracle" },
                new[] { "Aureate Armor" },
                new[] { "Second Heart" },
                new[] { "Starter Cord" },
                new[] { "Causal Loop" },
                new[] { "Big Brother" },
                new[] { "Hellpod Reinforce" },
                new[] { "Defibrillator" },
                new[] { "Bites the Dust" },
                new[] { "Next Valentine" },
                new[] { "God Hand" }
            },
            // EVADE
            new[] {
                new[] { "Mist Breathing", "Transparent World" }, new[] { "Ultra Instinct", "Mastered Instinct" },
                new[] { "Deja Vu" },
                new[] { "Bullet Dodge", "Bullet Time", "Stop Bullets" },
                new[] { "Spider-Sense" },
                new[] { "Transference" },
                new[] { "Bloodhound Step" },
                new[] { "Stamina Dash" },
                new[] { "Slayer Dash" },
                new[] { "King Crimson" },
                new[] { "Gold Experience Requiem" },
                new[] { "D4C Love Train" },
                new[] { "String Barrier" },
                new[] { "Gently Weeps", "Absolute Zero" },
                new[] { "Iron Camouflage", "Razor Ambush" },
                new[] { "Spice Girl" },
                new[] { "Chocolate Disco" },
                new[] { "20th Century Boy" },
                new[] { "Big Mouth Strikes" }
            },
            // GUN
            new[] {
                new[] { "Razor", "Reaper Scythe", "Twin Razors", "Willow Way", "Razor Lash" },
                new[] { "Pulse Fist", "Overcharge" },
                new[] { "Black Bird", "Bird Strike" },
                new[] { "Energy Discharge", "Granite Blast" }, new[] { "Azazel's Soul", "The Inner Eye" },
                new[] { "Ki Blast" },
                new[] { "Mjolnir", "Stormbreaker", "Twin Storm" },
                new[] { "Lightsaber", "Saber Throw", "Kyber Crystal" },
                new[] { "Emperor" },
                new[] { "Tusk Act 1" },
                new[] { "Anubis" },
                new[] { "Beach Boy" },
                new[] { "Cream Starter" },
                new[] { "Foo Fighters" },
                new[] { "Inverted Spear" },
                new[] { "Mom's Knife" },
                new[] { "Gate of Babylon" },
                new[] { "Scissor Blade", "Decapitation Mode", "Twin Scissor Blades" },
                new[] { "Monowire" },
                new[] { "Mea Culpa", "Mea Culpa Lunge", "Mea Culpa Throw" },
                new[] { "Exalted Blade" },
                new[] { "Atlas" }
            }
        };

        /// <summary>
        /// Matches the exact, case-sensitive title. A title that isn't in the list returns false.
        /// </summary>
        internal static bool IsGunReplacer(string title)
        {
            return Array.IndexOf(GunReplacers, title) >= 0;
        }

        // True when the card can be given to this player without conflicting with a held card.
        internal static bool Allowed(CardInfo card, Player p)
        {
            // If the card, the player or the hand data is missing, no restriction applies and the
            // card is allowed.
            if (card == null || p == null || p.data == null || p.data.currentCards == null) return true;
            string name = card.cardName;
            // Duplicate rule: when the card doesn't allow multiples, any held card with the same
            // name refuses it.
            if (!card.allowMultiple)
                foreach (CardInfo held in p.data.currentCards)
                    if (held != null && held.cardName == name) return false;
            // Each slot is checked on its own. A card listed in no slot passes with only the
            // duplicate rule applied.
            for (int s = 0; s < Table.Length; s++)
            {
                int group = -1;
                // Stops at the first group that lists the name, so later groups of the same slot
                // are never taken as the card's group.
                for (int g = 0; g < Table[s].Length && group < 0; g++)
                    if (Array.IndexOf(Table[s][g], name) >= 0) group = g;
                if (group < 0) continue;
                // Held cards in the card's own group are skipped by og != group, so only a rival
                // group blocks. Example: holding Katana Arm (MELEE group 7) and being offered
                // Razor (MELEE group 0) returns false. A second Razor meets only its own group
                // here, so allowMultiple alone decides it.
                foreach (CardInfo held in p.data.currentCards)
                {
                    if (held == null) continue;
                    for (int og = 0; og < Table[s].Length; og++)
                        if (og != group && Array.IndexOf(Table[s][og], held.cardName) >= 0) return false;
                }
            }
            // Reached only when no slot that lists the card has a held rival.
            return true;
        }
    }
}
