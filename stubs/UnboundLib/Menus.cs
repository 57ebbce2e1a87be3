// Stand-in for UnboundLib's mod-options menus: each registered menu and its controls kept in a registry the host can open and read.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnboundLib.Utils.UI;
using UnityEngine;

namespace UnboundLib
{
    public static class Unbound
    {
        /// <summary>Every menu registered through RegisterMenu, in order.</summary>
        public static List<ModMenu> Menus { get; } = new List<ModMenu>();

        /// <summary>
        /// No button is made here and showInPauseMenu is ignored. UnboundLib adds a button for the
        /// menu to its mod options menu, and to the pause menu when that flag is set.
        /// </summary>
        public static void RegisterMenu(string name, Action buttonAction, Action<GameObject> guiAction, GameObject menu = null, bool showInPauseMenu = false)
            => Menus.Add(new ModMenu(name, buttonAction, guiAction, menu));

        public static ModMenu FindMenu(string name) => Menus.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>A mod-options menu: Open builds it once (guiAction on its root object) and runs its button action.</summary>
    public class ModMenu
    {
        public string Name { get; }
        public GameObject Root { get; private set; }
        public List<MenuControl> Controls { get; } = new List<MenuControl>();
        private bool built;
        private readonly Action buttonAction;
        private readonly Action<GameObject> guiAction;

        internal ModMenu(string name, Action buttonAction, Action<GameObject> guiAction, GameObject root)
        { Name = name; this.buttonAction = buttonAction; this.guiAction = guiAction; Root = root; }

        public void Open()
        {
            if (!built)
            {
                built = true;
                if (Root == null) { Root = new GameObject(Name + " Menu"); UnityEngine.Object.DontDestroyOnLoad(Root); }
                guiAction?.Invoke(Root);
            }
            buttonAction?.Invoke();
        }

        internal static ModMenu Of(GameObject parent)
        {
            for (var t = parent != null ? parent.transform : null; t != null; t = t.parent)
            {
                var m = Unbound.Menus.FirstOrDefault(x => x.Root == t.gameObject);
                if (m != null) return m;
            }
            return null;
        }
    }

    /// <summary>One control of a menu: its kind, its text (as shown now) and, for buttons, the click callback.</summary>
    public class MenuControl
    {
        public string Kind { get; internal set; }
        public TextMeshProUGUI Text { get; internal set; }
        public Action OnClick { get; internal set; }
        public string Label => Text != null ? Text.text : null;
        public void Click() => OnClick?.Invoke();
        public override string ToString() => $"{Kind}: {Label}";
    }
}

namespace UnboundLib.Utils.UI
{
    public static class MenuHandler
    {
        public static GameObject CreateText(string text, GameObject parent, out TextMeshProUGUI uiText, int fontSize = 60, bool forceUpper = true)
            => Add("Text", text, parent, fontSize, forceUpper, null, out uiText);

        public static GameObject CreateButton(string text, GameObject parent, Action onClickAction = null, int fontSize = 60, bool forceUpper = true)
            => Add("Button", text, parent, fontSize, forceUpper, onClickAction, out _);

        private static GameObject Add(string kind, string text, GameObject parent, int fontSize, bool forceUpper, Action click, out TextMeshProUGUI uiText)
        {
            var go = new GameObject(kind);
            if (parent != null) go.transform.SetParent(parent.transform, false);
            uiText = go.AddComponent<TextMeshProUGUI>();
            uiText.text = forceUpper ? text?.ToUpperInvariant() : text;
            uiText.fontSize = fontSize;
            // Recording controls happens only here. UnboundLib's MenuHandler builds laid-out UI
            // from its own prefabs rather than bare objects holding text.
            ModMenu.Of(parent)?.Controls.Add(new MenuControl { Kind = kind, Text = uiText, OnClick = click });
            return go;
        }
    }
}
