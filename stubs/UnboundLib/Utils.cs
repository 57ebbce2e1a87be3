// Stand-in for UnboundLib.Utils (level names): a level's visual name, by UnboundLib's rule.
using System.Text.RegularExpressions;

namespace UnboundLib.Utils
{
    public static class LevelManager
    {
        /// <summary>Drops spaces, "Assets", ".unity" and any "/dir/" middle, then turns "/", "\" and ":" into "_".</summary>
        public static string GetVisualName(string level)
            => Regex.Replace(level.Replace(" ", "").Replace("Assets", "").Replace(".unity", ""), "/.*/", string.Empty)
                .Replace("/", "_").Replace("\\", "_").Replace(":", "_");
    }
}
