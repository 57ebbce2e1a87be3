using System;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.Stardust
{
    // ---- A technique that fires on a jump press the game itself turned down -
    // The press counts only when it happens in the air. Every ordinary jump
    // must already be spent, the player must be away from a wall, and a jump
    // must not have just happened. A jump the game did perform on the same
    // frame is left to the game.
    public abstract class ScAirJumpTechnique : global::StandverseCards.Core.Technique
    {
        /// <summary>
        /// -1 never equals a real frame count, so a press in the first frames is not mistaken for
        /// one the game handled.
        /// </summary>
        int lastJumpFrame = -1;
        global::PlayerJump boundJump;

        protected abstract void OnAirJump();

        protected virtual void Start() { BindJump(); }

        protected virtual void OnDestroy()
        {
            // Unhooking keeps a destroyed component from being called by a jump event that
            // outlives it.
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            boundJump = null;
        }

        // the bodies may be rebuilt after this component starts, so the
        // event is picked up again later as well
        void BindJump()
        {
            var jump = data != null ? data.jump : null;
            // Rebinding the same jump would add the handler twice, so a repeat call with no change
            // does nothing.
            if (jump == boundJump) return;
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            boundJump = jump;
            if (boundJump != null) boundJump.JumpAction += OnJump;
        }

        /// <summary>
        /// Records the frame the game itself performed a jump, so the same press is not also taken
        /// as an air jump.
        /// </summary>
        void OnJump() { lastJumpFrame = Time.frameCount; }

        protected virtual void Update()
        {
            // Rebinding once every 60 frames catches a rebuilt body within about a second at 60
            // fps without resubscribing every frame.
            if (Time.frameCount % 60 == 0) BindJump();
        }

        void LateUpdate()
        {
            if (!IsLocal || data == null || data.input == null) return;
            var input = data.input;
            // only while the key is being pressed now: a jump remembered from
            // earlier must not fire later
            if (!input.jumpWasPressed || lastJumpFrame == Time.frameCount) return;
            // no extra leap while stunned or frozen in a timestop
            if (!Alive || data.isStunned || input.stunnedInput
                || Core.TimeStop.IsFrozen(player)) return;
            // only in the air, with every ordinary jump spent, away from a
            // wall and not right after a jump
            if (data.isGrounded || data.currentJumps > 0
                || data.sinceWallGrab <= 0.1f || data.sinceJump < 0.1f) return;
            // A fault in one technique is logged under its own type name and does not stop the
            // rest of this frame's work.
            try { OnAirJump(); }
            catch (Exception e) { ScLog.Warn("airjump_" + GetType().Name, GetType().Name + " air jump: " + e); }
        }
    }
}
