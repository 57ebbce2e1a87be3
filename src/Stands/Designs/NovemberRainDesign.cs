using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    // ================================================================== //
    //  NOVEMBER RAIN Cards - a DOWNPOUR stand: the idle is rain itself -
    //  each drop part slides down on its own phase and fades out at the
    //  bottom of its loop, while the body stays still - and Barrier
    //  answers with a catch-and-turn-back guard.
    // ================================================================== //
    [StandDesign]
    internal sealed class NovemberRainDesign : StandDesign
    {
        public NovemberRainDesign()
        {
            Key = "november_rain"; JojoPart = "Part 9: The JOJOLands";
            Titles = new[] { "November Rain" };
            Atlas = "stand_november_rain";
            // The second argument of Part is the zero-based position of another part in this
            // array, or -1 for none. The drops take positions 0-6, the cone 7 and the torso 8,
            // which is why the body parts refer to 8. Inserting or reordering entries shifts every
            // later reference, and Adjust finds the drops by name.
            Parts = new[]
            {
                // 1-7  rain - each drop slides down on its own phase
                //      (drop_i, applied per frame in Adjust) and fades out
                //      by the bottom - the rain falls while the body stays still
                Part("drop_0", -1, -0.62f, 1.35f, 0, 0, false, 1, true, NoMotion, 4, 4, 20, 37, .49200f, .44865f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("drop_1", -1, -0.42f, 1.48f, 0, 0, false, 2, true, NoMotion, 87, 50, 23, 41, .49739f, .44488f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("drop_2", -1, 0.50f, 1.42f, 0, 0, false, 1, true, NoMotion, 32, 6, 20, 35, .51000f, .44457f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("drop_3", -1, 0.66f, 1.30f, 0, 0, false, 2, true, NoMotion, 203, 115, 23, 43, .50783f, .44651f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("drop_4", -1, -0.72f, 1.12f, 0, 0, false, 1, true, NoMotion, 232, 53, 20, 38, .50200f, .45158f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("drop_5", -1, 0.78f, 1.18f, 0, 0, false, 2, true, NoMotion, 60, 6, 20, 35, .50200f, .45257f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("drop_6", -1, 0.36f, 1.56f, 0, 0, false, 1, true, NoMotion, 118, 51, 22, 40, .51273f, .43700f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                // 8  chest cone
                Part("cone", -1, 0f, .38f, 0, 0, false, 6, true, new[] { 0f, 3, .30f, 0, 0,
                    2, -4, 0, 8, 0, 8, 2.4f, .45f, .6f, 10f }, 4, 355, 71, 153, .49577f, .94405f, 128f, 183, 418, 53, 90, .49245f, .85800f, 64f),
                // 9  body mass - shifting, not steps
                Part("torso", -1, 0f, .40f, 0, 0, false, 10, true, new[] { 7, 1f, .30f, 0, 0 }, 96, 263, 113, 84, .49735f, .13095f, 128f, 157, 190, 74, 59, .49459f, .23729f, 64f),
                // 10-11  legs
                Part("leg_b1", 8, -0.20f, .86f, 0, 0, false, 3, true, new[] { 0, 3, .32f, .20f, 0,
                    2, -4, 1, 10, 0, 8, 2.2f, .40f, .7f, 18f }, 131, 368, 44, 140, .78636f, .93486f, 128f, 49, 260, 39, 87, .66154f, .84989f, 64f),
                Part("leg_b2", 8,  0.18f, .86f, 0, 0, false, 4, true, new[] { 0, 3, .34f, .60f, 0,
                    2, -4, 1, 10, 0, 8, 2.1f, .40f, .7f, 18f }, 83, 363, 40, 145, .23100f, .93710f, 128f, 4, 257, 37, 90, .35459f, .85489f, 64f),
                // 12  back feather - constant sway plus a late slap
                Part("feath_b", 8, -0.12f, .20f, 0, 0, false, 5, true, new[] { 0, 5, .50f, .30f, 0,
                    2, -5, 2, 14, 0, 8, 2, .30f, .8f, 25f }, 4, 49, 34, 42, .14235f, .10476f, 128f, 148, 53, 34, 38, .32118f, .28158f, 64f),
                // 13-15  back arm (hinged trio)
                Part("arm_b_upper", 8, -0.32f, .79f, -0.32f, .31f, true, 11, true, NoMotion, 217, 264, 23, 83, .48870f, .86651f, 128f, 4, 99, 29, 59, .48690f, .76203f, 64f),
                Part("arm_b_lower", 12, -0.32f, .31f, -0.32f, -0.19f, true, 12, true, NoMotion, 35, 166, 21, 83, .48762f, .87325f, 128f, 78, 99, 28, 59, .48643f, .76678f, 64f),
                Part("fist_b", 13, -0.32f, -0.19f, -0.32f, -0.33f, true, 13, true, NoMotion, 181, 9, 18, 32, .51333f, .73375f, 128f, 122, 8, 26, 33, .50462f, .61333f, 64f),
                // 16  head - still, watching
                Part("head", 8, 0.02f, .88f, 0, 0, false, 15, true, NoMotion, 93, 182, 56, 67, .40643f, .17075f, 128f, 150, 107, 45, 51, .44178f, .28863f, 64f),
                // 17  front feather - the counterweight to the back one
                Part("feath_f", 8, 0.12f, .20f, 0, 0, false, 16, true, new[] { 0, 5, .50f, 0, 0,
                    2, -5, 2, 14, 0, 8, 2, .30f, .8f, 25f }, 46, 49, 33, 42, .13818f, .89048f, 128f, 190, 53, 34, 38, .31706f, .71579f, 64f),
                // 18-20  front arm
                Part("arm_f_upper", 8, 0.30f, .80f, 0.30f, .32f, true, 17, true, NoMotion, 4, 166, 23, 83, .50435f, .85783f, 128f, 41, 99, 29, 59, .49310f, .75593f, 64f),
                Part("arm_f_lower", 17, 0.30f, .32f, 0.30f, -0.18f, true, 18, true, NoMotion, 64, 166, 21, 83, .50476f, .87663f, 128f, 114, 99, 28, 59, .49286f, .76915f, 64f),
                Part("fist_f", 18, 0.30f, -0.18f, 0.30f, -0.32f, true, 19, true, NoMotion, 156, 8, 17, 33, .50588f, .72000f, 128f, 88, 7, 26, 34, .49231f, .61412f, 64f),
            };

            // The idle pose doubles as the rain move, because the only animation is what Adjust
            // adds to the drops.
            Idle = MakePose(true, -70f, -20f, true, -110f, -150f, -2f, 0f);     // rain, no strike
            Gesture = MakePose(true, 10f, 30f, true, 170f, 140f, 4f, 8f);       // Barrier (catch -> back)
            // The Barrier block uses these angles, separate from the Gesture pose above.
            SetStrikeBack(-130f, -150f);                                        // Barrier / block
            SetChamber(-140f, 70f);
            Style = new StandStyleDef
            {
                Size = 1.00f, IdleOffsetX = -0.95f, IdleOffsetY = 0.85f,
                Bob = 0.07f, BobHz = .30f, Drift = 0.05f, DriftHz = .207f,
                Breathe = .015f, Follow = 10f, FollowPose = 22f,
                ChestX = 0f, ChestY = .6f, Alpha = 0.9f, AlphaPose = 0.97f,
                Glow = .38f, GlowPose = .5f, HeadLook = .3f, HeadMax = 18f,
                LeanStrike = 12f, LeanRush = 8f,
                RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 7.5f, RushSpread = 0.32f, RushReach = 1f,
                GhostLife = 0.26f, GhostAlpha = 0.55f, GestureTime = 1.0f, Reach = 0f, Ghosts = 4
            };
            // The signature move is the resting pose itself: the drops (the
            // `drop_N` parts, animated per frame in the <b>Adjust</b> hook)
            // slide down and fade at the bottom, while the body stays still.
            Clips = new[]
            {
                new StandClipDef("downpour", false, 0f, 0, false, false, new[] { "feath_f", "feath_b" },
                    new[] { 0f, 3, 0, 0, 0, 0, 0, 0, 0,
                    0f, -2, 0, 0, 0, 0, 1, 1, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, .30f, 2, 1f, 0f,
                    110f, 40f, 1f, 0f, 80f, 30f, 8f, 10f, 0f, .25f, 0f, 1f, 1f, 0f, 0f, 20f, 1.2f, 1f,
                    0f, 0f, 0f, -20f, 1.2f, 1f, 0f, .55f, 1f, 1f, 1f, -40f, -10f, 1f, 1f, -60f, -20f, -10f, -4f, .08f, .1f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f,
                    0f, 0f, 0f, 0f, 1f, 1f, 0f, .85f, 3f, 1f, 1f, -50f, -14f, 1f, 1f, -66f, -22f, -8f, -2f, .06f, .08f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f,
                    0f, 1f, 3f, 0f, 0f, 0f, 0f, 0, 0, 0, 0, -2, 0, 0, 0, 0, 1f, 1f, 0f, 0f, 0f, 1f, 1f,
                    0f, 0f, 0f, 0f, 1f, 1f, 0f }),
                new StandClipDef("barrier", true, 1.2f, 2, false, false, new[] { "feath_f", "feath_b" },
                    new[] { 0f, 3, 1, 0, -20f, -40f, 1f, 0f, -160f, -140f, 0f, 6f, 0f, .9f, 0f, 1f, 1f, 0f, 0f,
                    15f, 1.25f, 1f, 0f, 0f, 0f, -15f, 1.25f, 1f, 0f, .5f, 3f, 1f, 0f, -24f, -44f, 1f, 0f, -156f, -136f, 1f, 7f, 0f, .95f, 0f,
                    1f, 1f, 0f, 0f, 10f, 1.2f, 1f, 0f, 0f, 0f, -10f, 1.2f, 1f, 0f,
                    1f, 3f, 1f, 0f, -20f, -40f, 1f, 0f, -160f, -140f, 0f, 6f, 0f, .9f, 0f, 1f, 1f, 0f, 0f, 15f, 1.25f, 1f, 0f, 0f, 0f, -15f, 1.25f, 1f, 0f}),
            };
        }

        /// <summary>
        /// Per-drop phase offsets, in cycles, indexed the same as the drop_N suffix.
        /// </summary>
        private static readonly float[] Off = { 0.00f, 0.43f, 0.71f, 0.14f, 0.57f, 0.29f, 0.86f };

        /// <summary>
        /// Raising this shortens each cycle. The fade widths in Adjust are fractions of a cycle, so
        /// they shrink in seconds along with it.
        /// </summary>
        private const float Rate = 1.1f;   // fall cycles per second
        private const float Fall = 0.95f;  // distance a drop travels per cycle

        private int[] drops;

        /// <summary>
        /// Runs every frame after the pose is built and only changes the drop parts' Y and Alpha.
        /// The body parts are left as posed, so the rain moves while the figure stays still.
        /// </summary>
        internal override void Adjust(StandPoser p)
        {
            // per-frame: each drop slides down on its own phase (Off),
            // fading in at the top and out at the bottom. The wrap back to
            // the top happens where the alpha is zero, so the one-frame
            // position jump is invisible.
            if (drops == null)
            {
                // Drop indices are looked up by name once and then reused on every later call. Any
                // poser passed in later is expected to list its parts in the same order as this
                // one.
                var drp = new int[Off.Length];
                // IndexOf gives -1 for a missing name. The loop below skips that slot, so a
                // renamed or removed drop part stops animating instead of throwing.
                for (int i = 0; i < Off.Length; i++) drp[i] = p.D.IndexOf("drop_" + i);
                drops = drp;
            }
            // Off has seven entries, one per part named drop_0 to drop_6. Adding a drop part means
            // adding a phase here too, or it is never looked up.
            for (int i = 0; i < drops.Length; i++)
            {
                int dr = drops[i];
                if (dr < 0) continue;
                // Phase of this drop in fall cycles. At Rate 1.1 one cycle lasts about 0.91 s. The
                // Off values step by about 1/7, so the seven drops are spread evenly through the
                // cycle and never all reset at once.
                float u = p.T * Rate + Off[i];
                // Keeps only the fractional part, so u is always in [0, 1). Floor rounds down
                // rather than toward zero, so u stays in range even when p.T is negative.
                u -= Mathf.Floor(u);
                // The drop moves down from its posed height. The offset is 0 at u=0, 0.95*0.5*0.8
                // = 0.38 at u=0.5 and close to Fall (0.95) at u=1. The step grows from 0.6 to 1.4
                // over the cycle, so the drop speeds up as it falls.
                p.Y[dr] -= Fall * u * (0.6f + 0.4f * u);
                // Fade in over the first 15% of the cycle and fade out over the last 25%, with
                // full alpha from u=0.15 to u=0.75. Both ends give alpha 0, which hides the jump
                // from the bottom back to the top when u wraps. The factor multiplies whatever
                // alpha the pose already set rather than replacing it.
                p.Alpha[dr] *= Mathf.Clamp01(u / 0.15f) * Mathf.Clamp01((1f - u) / 0.25f);
            }
        }
    }
}
