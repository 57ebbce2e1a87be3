using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.SteelBallRun
{
    /// <summary>
    /// Base for techniques that add extra midair jumps. The game's own jump only fires while
    /// `currentJumps > 0`; a jump press in the air that the game did not handle goes to OnAirJump.
    /// The jump component is re-resolved periodically and the JumpAction subscription moved when it changes.
    /// </summary>
    public abstract class SbAirJumpTechnique : StandverseCards.Core.Technique
    {
        private int lastJumpFrame = -1;
        private PlayerJump boundJump;

        /// <summary>Called for each valid midair jump request the game's own jump did not handle.</summary>
        protected abstract void OnAirJump();
        protected virtual void Start() { BindJump(); }
        protected virtual void OnDestroy()
        {
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            boundJump = null;
        }

        private void BindJump()
        {
            PlayerJump now = data != null ? data.jump : null;
            // Rebinding only on change, with the old handler removed first, prevents double
            // subscriptions.
            if (now == boundJump) return;
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            boundJump = now;
            if (boundJump != null) boundJump.JumpAction += OnJump;
        }

        private void OnJump() { lastJumpFrame = Time.frameCount; Jumped(); }
        /// <summary>Called whenever the game's own jump fires.</summary>
        protected virtual void Jumped() { }

        protected virtual void Update()
        {
            // Rechecks about once every 60 frames in case the jump component was replaced.
            if (Time.frameCount % 60 == 0) BindJump();
        }

        // LateUpdate, so a jump the game handled this frame is already recorded.
        private void LateUpdate()
        {
            if (!IsLocal || data == null || data.input == null) return;
            GeneralInput inp = data.input;
            // A press the game already turned into a jump this frame is skipped.
            if (!inp.jumpWasPressed || lastJumpFrame == Time.frameCount) return;
            if (!Alive || data.isStunned || inp.stunnedInput || TimeStop.IsFrozen(player)) return;
            // Only when the game's own jumps are used up and the player is airborne.
            if (data.isGrounded || data.currentJumps > 0) return;
            // Skips jumps made just after a wall grab or a normal jump, so a single press is not
            // counted twice.
            if (data.sinceWallGrab <= 0.1f || data.sinceJump < 0.1f) return;
            try { OnAirJump(); }
            catch (System.Exception e) { SbLog.Warn("airjump_"+GetType().Name, GetType().Name + " air jump: " + e); }
        }
    }
}
