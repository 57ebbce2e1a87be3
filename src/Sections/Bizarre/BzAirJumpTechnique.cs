using System;
using UnityEngine;
using HarmonyLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>
    /// Base for techniques that fire when jump is pressed again in mid-air.
    /// </summary>
    public abstract class BzAirJumpTechnique : Technique
    {
        /// <summary>Frame of the last regular jump, so the same press never counts as an air jump.</summary>
        private int lastJumpFrame = -1;
        /// <summary>
        /// The PlayerJump whose JumpAction we listen to; tracked so the handler can be moved if the
        /// jump component changes.
        /// </summary>
        private PlayerJump boundJump;

        /// <summary>Called once for a confirmed mid-air jump; the stand card decides what it does.</summary>
        protected abstract void OnAirJump();

        protected virtual void Start()
        {
            BindJump();
        }

        protected virtual void OnDestroy()
        {
            if (boundJump != null)
            {
                boundJump.JumpAction -= OnJump;
            }

            boundJump = null;
        }

        private void BindJump()
        {
            PlayerJump j = data != null ? data.jump : null;
            if (j == boundJump)
            {
                return;
            }

            if (boundJump != null)
            {
                boundJump.JumpAction -= OnJump;
            }

            boundJump = j;
            if (boundJump != null)
            {
                boundJump.JumpAction += OnJump;
            }
        }

        private void OnJump()
        {
            lastJumpFrame = UnityEngine.Time.frameCount;
        }

        protected virtual void Update()
        {
            // Rebinds about once a second in case data.jump was missing at Start or has been
            // replaced.
            if (UnityEngine.Time.frameCount % 60 == 0)
            {
                BindJump();
            }
        }

        private void LateUpdate()
        {
            if (!IsLocal || data == null || data.input == null)
            {
                return;
            }

            GeneralInput gi = data.input;
            // A press that already fired a regular jump this frame is not an air jump; LateUpdate
            // runs after the jump handler, so the frame stamp is already set.
            if (!gi.jumpWasPressed || lastJumpFrame == UnityEngine.Time.frameCount)
            {
                return;
            }

            if (!Alive || data.isStunned || gi.stunnedInput || TimeStop.IsFrozen(player))
            {
                return;
            }

            // Genuine mid-air press: off the ground, no jumps left, not right after a wall grab or a jump.
            if (data.isGrounded || data.currentJumps > 0 || data.sinceWallGrab <= 0.1f || data.sinceJump < 0.1f)
            {
                return;
            }

            try
            {
                OnAirJump();
            }
            catch (Exception ex)
            {
                BzLog.Warn("airjump_" + GetType().Name, GetType().Name + " air jump: " + ex);
            }
        }
    }
}
