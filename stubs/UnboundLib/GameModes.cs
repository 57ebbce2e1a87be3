// Stand-in for UnboundLib.GameModes (game-mode hooks): hooks kept by name; TriggerHook is a coroutine that runs each in turn.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnboundLib.GameModes
{
    public interface IGameModeHandler { }

    public static class GameModeHooks
    {
        public const string HookGameStart = "GameStart";
        public const string HookGameEnd = "GameEnd";
        public const string HookBattleStart = "BattleStart";
        public const string HookPointEnd = "PointEnd";
    }

    public static class GameModeManager
    {
        private static readonly Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>> hooks =
            new Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>>(StringComparer.OrdinalIgnoreCase);

        public static void AddHook(string key, Func<IGameModeHandler, IEnumerator> action)
        {
            if (action == null) return;
            if (!hooks.TryGetValue(key, out var list)) hooks[key] = list = new List<Func<IGameModeHandler, IEnumerator>>();
            list.Add(action);
        }

        /// <summary>A coroutine running every hook of <paramref name="key"/> in the order added, each to its end;
        /// start it with any MonoBehaviour's StartCoroutine. No game mode runs here, so the hooks get no handler.</summary>
        public static IEnumerator TriggerHook(string key)
        {
            if (!hooks.TryGetValue(key, out var list)) yield break;
            foreach (var h in list.ToArray())
            {
                var e = h(null);
                if (e != null) yield return e;
            }
        }
    }
}
