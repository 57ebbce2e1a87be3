/*
 * Parses JSON text into a tree of CineJson nodes by recursive descent and gives forgiving reads
 * over that tree. Parse calls Value, which skips whitespace and branches on the first character.
 * Objects and arrays recurse into Value, strings go through Str, the words true, false and null go
 * through Word, and anything else is scanned as a number. Every syntax error throws a
 * FormatException that names the character index. The indexer and At return null, and NumOf, StrOf
 * and BoolOf fall back to a default when the node is null or of another kind.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace StandverseCards.Cutscene
{
    /// <summary>A parsed JSON value: the cutscene documents' reader. Kind is one of the J* constants.</summary>
    internal sealed class CineJson
    {
        /// <summary>
        /// JNull is zero, so a node made with no settings is a null value; the null branch of Value
        /// relies on this.
        /// </summary>
        internal const int JNull = 0, JNum = 1, JStr = 2, JBool = 3, JArr = 4, JObj = 5;
        internal int Kind;
        internal double N;
        internal string S;
        internal bool B;
        /// <summary>
        /// A repeated key keeps its first position here, while its last value wins in map.
        /// </summary>
        internal List<string> Keys;   // objects only, in document order
        private List<CineJson> items;
        private Dictionary<string, CineJson> map;

        internal bool IsNull => Kind == JNull;
        /// <summary>
        /// Item count for arrays, key count for objects, and zero for every other kind.
        /// </summary>
        internal int Count => items != null ? items.Count : Keys != null ? Keys.Count : 0;
        /// <summary>
        /// Null for a missing key or for a node that is not an object; indexing that null again
        /// throws, so a nested read checks each step or ends in one of the *Of helpers.
        /// </summary>
        internal CineJson this[string key] => map != null && key != null && map.TryGetValue(key, out var v) ? v : null;
        internal CineJson At(int i) => items != null && i >= 0 && i < items.Count ? items[i] : null;

        /// <summary>
        /// NumOf(doc["speed"], 1) gives 1 when the key is absent or holds a string.
        /// </summary>
        internal static double NumOf(CineJson j, double def) => j != null && j.Kind == JNum ? j.N : def;
        internal static string StrOf(CineJson j, string def) => j != null && j.Kind == JStr ? j.S : def;
        internal static bool BoolOf(CineJson j, bool def) => j != null && j.Kind == JBool ? j.B : def;

        internal static CineJson Parse(string text)
        {
            int p = 0;
            CineJson v = Value(text, ref p);
            Ws(text, ref p);
            // Only whitespace may follow the top value: "1 2" throws trailing text at index 2.
            if (p < text.Length) throw Bad(p, "trailing text");
            return v;
        }

        private static Exception Bad(int p, string what) => new FormatException("JSON: " + what + " at " + p);

        private static void Ws(string t, ref int p)
        {
            while (p < t.Length && char.IsWhiteSpace(t[p])) p++;
        }

        private static CineJson Value(string t, ref int p)
        {
            Ws(t, ref p);
            if (p >= t.Length) throw Bad(p, "unexpected end");
            char c = t[p];
            if (c == '{')
            {
                var o = new CineJson { Kind = JObj, Keys = new List<string>(), map = new Dictionary<string, CineJson>() };
                p++;
                Ws(t, ref p);
                // An empty object returns here because the loop demands a key first, so a trailing
                // comma, as in {"a":1,}, throws key expected.
                if (p < t.Length && t[p] == '}') { p++; return o; }
                while (true)
                {
                    Ws(t, ref p);
                    if (p >= t.Length || t[p] != '"') throw Bad(p, "key expected");
                    string k = Str(t, ref p);
                    Ws(t, ref p);
                    if (p >= t.Length || t[p] != ':') throw Bad(p, "':' expected");
                    p++;
                    CineJson v = Value(t, ref p);
                    if (!o.map.ContainsKey(k)) o.Keys.Add(k);
                    o.map[k] = v;
                    Ws(t, ref p);
                    if (p < t.Length && t[p] == ',') { p++; continue; }
                    if (p < t.Length && t[p] == '}') { p++; return o; }
                    throw Bad(p, "',' or '}' expected");
                }
            }
            if (c == '[')
            {
                var a = new CineJson { Kind = JArr, items = new List<CineJson>() };
                p++;
                Ws(t, ref p);
                // Arrays are handled the same way: [1,] reaches Value at ']' and throws value
                // expected.
                if (p < t.Length && t[p] == ']') { p++; return a; }
                while (true)
                {
                    a.items.Add(Value(t, ref p));
                    Ws(t, ref p);
                    if (p < t.Length && t[p] == ',') { p++; continue; }
                    if (p < t.Length && t[p] == ']') { p++; return a; }
                    throw Bad(p, "',' or ']' expected");
                }
            }
            if (c == '"') return new CineJson { Kind = JStr, S = Str(t, ref p) };
            // Word matches the letters only and does not look at what follows, so trueX reads true
            // and then fails on the next token.
            if (Word(t, ref p, "true")) return new CineJson { Kind = JBool, B = true };
            if (Word(t, ref p, "false")) return new CineJson { Kind = JBool };
            if (Word(t, ref p, "null")) return new CineJson();
            int s = p;
            while (p < t.Length && "+-0123456789.eE".IndexOf(t[p]) >= 0) p++;
            if (p == s || !double.TryParse(t.Substring(s, p - s), NumberStyles.Float, CultureInfo.InvariantCulture, out double n))
                throw Bad(s, "value expected");
            return new CineJson { Kind = JNum, N = n };
        }

        private static bool Word(string t, ref int p, string w)
        {
            if (string.CompareOrdinal(t, p, w, 0, w.Length) != 0) return false;
            p += w.Length;
            return true;
        }

        private static string Str(string t, ref int p)
        {
            var sb = new StringBuilder();
            // Steps past the opening quote, which the caller has already checked.
            p++;
            while (p < t.Length)
            {
                char c = t[p++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                // A backslash as the last character breaks out to the unterminated string error.
                if (p >= t.Length) break;
                char e = t[p++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (p + 4 > t.Length) throw Bad(p, "bad escape");
                        sb.Append((char)Convert.ToInt32(t.Substring(p, 4), 16));
                        p += 4;
                        break;
                    // Any other escaped character stands for itself, which covers \", \\ and \/.
                    default: sb.Append(e); break;
                }
            }
            throw Bad(p, "unterminated string");
        }
    }
}
