/*
 * Turns a pair of ints into a float in [0, 1) with fixed integer mixing steps, so every client
 * gets the same value for the same pair.
 */
using UnityEngine;

namespace StandverseCards.Sections.PhantomBlood
{
    /// <summary>Deterministic per-(player, card-instance) randomness: same result on every client.</summary>
    internal static class PbHash
    {
        internal static float Unit(int a, int b)
        {
            unchecked
            {
                // The two inputs are multiplied by different odd constants and XORed together, so
                // swapping a and b gives a different hash. Overflow wraps because of unchecked.
                uint h = (uint)(a * unchecked((int)0x9E3779B1) ^ b * unchecked((int)0x85EBCA77));
                h = (h ^ (h >> 15)) * 0x2C1B3C6D;
                h = (h ^ (h >> 12)) * 0x297A2D39;
                h = h ^ (h >> 15);
                // The low 24 bits divided by 2^24 give a value from 0 up to just under 1.
                return (h & 0xFFFFFF) / 16777216f;
            }
        }
    }
}
