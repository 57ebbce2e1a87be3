/*
 * Reports a double press of block: each shield press compares its time with the previous one, and
 * a match resets the stored time.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Photon.Pun;
using Sonigon;
using Sonigon.Internal;
using UnboundLib;
using UnboundLib.Networking;
using UnboundLib.Extensions;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.Diamond
{
    // Detects two block presses within a given time window.
    internal struct DiDoubleTap
    {
        private float lastPress;

        internal bool Pressed(CharacterData data, float window)
        {
            if (data == null || data.input == null || !data.input.shieldWasPressed) return false;
            float now = Cine.Now;
            if (now - lastPress > Mathf.Max(0.1f, window)) { lastPress = now; return false; }
            // Pushing the stored time far back makes a third quick press start a new pair; e.g.
            // window 0.3, presses at 5.0 and 5.2 return true.
            lastPress = -10f;
            return true;
        }
    }
}
