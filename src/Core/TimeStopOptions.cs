/*
 * Holds time-stop settings as plain mutable fields with defaults: both sound names start null and
 * every flag starts true.
 */
using UnityEngine;

namespace StandverseCards.Core
{
    internal sealed class TimeStopOptions
    {
        public string BeginSound;
        public string EndSound;
        public bool HangOwnShots = true;
        public float HangAfter = 0.12f;
        public bool FreezeBullets = true;
        public bool DeferKnockback = true;
        public bool ScreenTint = true;
        /// <summary>
        /// Defaults to a grey-blue with alpha 1.
        /// </summary>
        public Color Tint = new Color(0.55f, 0.58f, 0.66f, 1f);
    }
}
