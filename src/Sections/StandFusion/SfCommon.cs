/*
 * Shared helpers for the fusion cards: a logger that prints a message only the first time its key
 * is seen, a fixed color palette reachable by name or integer index, and formatters for numbers in
 * display text. The only state is the logger's two key sets, and nothing here ever removes a key
 * from them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace StandverseCards.Sections.StandFusion
{
    // Log-once / warn-once so a repeated error can't spam the console.
    internal static class SfLog
    {
        /// <summary>
        /// Seen and Warned are separate sets, so the same key can produce one info line and one
        /// warning.
        /// </summary>
        private static readonly HashSet<string> Seen = new HashSet<string>();
        private static readonly HashSet<string> Warned = new HashSet<string>();

        internal static void Once(string key, string message)
        {
            // HashSet.Add returns false for a key already present, so only the first call with a
            // key logs. The key is recorded even when Plugin.Log is null, which means a message
            // sent before the logger exists is dropped for good.
            if (Seen.Add(key)) Plugin.Log?.LogInfo("[STAND FUSION] " + message);
        }

        internal static void Warn(string key, string message)
        {
            if (Warned.Add(key)) Plugin.Log?.LogWarning("[STAND FUSION] " + message + " (further errors of this kind hidden)");
        }
    }

    internal static class SfColors
    {
        /// <summary>
        /// Each constant is a position in ByIndex. IBlackFire maps to BlackFireLit, not BlackFire.
        /// </summary>
        internal const int IChrono = 0, IGold = 1, IKi = 2, IViolet = 3, IBomb = 4, IPink = 5, INail = 6,
                           IBlood = 7, ISun = 8, IBlackFire = 9, ILife = 10, IClover = 11, IWisteria = 12,
                           ISmart = 13, IMercury = 14, IKyber = 15, IOlive = 16, IDisc = 17,
                           IFiber = 18, IFiberBlue = 19;

        /// <summary>
        /// These must stay above ByIndex. Static field initializers run in textual order, so an
        /// array declared earlier would capture default transparent-black colors.
        /// </summary>
        internal static readonly Color Chrono = new Color(0.55f, 0.95f, 1f, 1f);
        internal static readonly Color Gold = new Color(1f, 0.82f, 0.25f, 1f);
        internal static readonly Color Ki = new Color(0.45f, 0.8f, 1f, 1f);
        internal static readonly Color Violet = new Color(0.62f, 0.4f, 1f, 1f);
        internal static readonly Color Bomb = new Color(1f, 0.38f, 0.32f, 1f);
        internal static readonly Color Pink = new Color(1f, 0.55f, 0.8f, 1f);
        internal static readonly Color Nail = new Color(0.95f, 0.78f, 0.5f, 1f);
        internal static readonly Color Blood = new Color(0.9f, 0.12f, 0.12f, 1f);
        internal static readonly Color Sun = new Color(1f, 0.9f, 0.4f, 1f);
        internal static readonly Color BlackFire = new Color(0.32f, 0.08f, 0.45f, 1f);
        internal static readonly Color BlackFireLit = new Color(0.72f, 0.42f, 1f, 1f);
        internal static readonly Color Life = new Color(0.55f, 1f, 0.55f, 1f);
        internal static readonly Color Clover = new Color(0.3f, 0.95f, 0.45f, 1f);
        internal static readonly Color Wisteria = new Color(0.72f, 0.5f, 1f, 1f);
        internal static readonly Color Smart = new Color(0.25f, 1f, 0.9f, 1f);
        internal static readonly Color Mercury = new Color(0.82f, 0.86f, 0.94f, 1f);
        internal static readonly Color Kyber = new Color(0.35f, 0.7f, 1f, 1f);
        internal static readonly Color Olive = new Color(0.62f, 0.7f, 0.3f, 1f);
        internal static readonly Color Disc = new Color(0.92f, 0.88f, 1f, 1f);
        internal static readonly Color Fiber = new Color(1f, 0.25f, 0.3f, 1f);
        internal static readonly Color FiberBlue = new Color(0.3f, 0.55f, 1f, 1f);

        /// <summary>
        /// The order must match the I* constants, covering 20 entries at indices 0 through 19.
        /// </summary>
        internal static readonly Color[] ByIndex = new Color[]
        {
            Chrono, Gold, Ki, Violet, Bomb, Pink, Nail, Blood, Sun, BlackFireLit, Life,
            Clover, Wisteria, Smart, Mercury, Kyber, Olive, Disc, Fiber, FiberBlue
        };

        internal static Color Index(int i)
        {
            // An index outside the array, such as -1 or 20, gives white instead of throwing.
            return (i >= 0 && i < ByIndex.Length) ? ByIndex[i] : Color.white;
        }

        internal static Color A(Color c, float a)
        {
            // This keeps r, g and b and replaces only the alpha.
            return new Color(c.r, c.g, c.b, a);
        }

        internal static Color Lit(Color c, float whiten, float a)
        {
            // Color.Lerp clamps whiten to 0..1. For example, Bomb with 0.5 becomes g = 0.38 + 0.5
            // × 0.62 = 0.69 and b = 0.32 + 0.5 × 0.68 = 0.66, with r staying at 1.
            Color w = Color.Lerp(c, Color.white, whiten);
            w.a = a;
            return w;
        }
    }

    // Display formats, so values show as "3s" and "+25%" instead of "3" or "0.25".
    internal static class SfFmt
    {
        /// <summary>
        /// Values under 10 keep at most one decimal, so 2.5 gives "2.5s" and 3 gives "3s", while
        /// 12.4 gives "12s". The current culture picks the decimal separator.
        /// </summary>
        internal static string Secs(float v) { return v.ToString(v < 10f ? "0.#" : "0") + "s"; }
        internal static string Num(float v)  { return v.ToString("0"); }
        /// <summary>
        /// 0.25 × 100 rounds to 25, giving "+25%". RoundToInt sends an exact half to the even
        /// integer, so 0.125 gives "+12%".
        /// </summary>
        internal static string Pct(float frac) { return "+" + Mathf.RoundToInt(frac * 100f) + "%"; }
        /// <summary>
        /// For example, 1.25 gives "x1.25", 1.5 gives "x1.5" and 1 gives "x1".
        /// </summary>
        internal static string Mult(float m) { return "x" + m.ToString("0.##"); }
        internal static string Nth(int n)
        {
            // 0 and negative counts also read as "single".
            if (n <= 1) return "single";
            // Taking the last two digits catches 11, 12 and 13 (and 111 to 113), which take "th"
            // despite their last digit. So 12 gives "12th", while 21 gives "21st" and 22 gives
            // "22nd".
            int t = n % 100;
            string s = (t >= 11 && t <= 13) ? "th" : (n % 10 == 1) ? "st" : (n % 10 == 2) ? "nd" : (n % 10 == 3) ? "rd" : "th";
            return n + s;
        }
    }
}
