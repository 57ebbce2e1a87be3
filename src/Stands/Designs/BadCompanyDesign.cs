/*
 * Defines Bad Company as data: twelve parts, two poses, a style and a single volley clip, all set
 * in the constructor. The second Part argument groups the parts. Heli passes -1, and rotor, tail
 * rotor and heli flash pass 0, its index. The soldiers, troop flashes and torso also pass -1. The
 * head passes 9, the torso's index, and gun_flash passes 10, the head's. The volley clip names the
 * three flash parts, so one attack lights the heli, the troopers and the gunner together.
 */
namespace StandverseCards.Stands.Designs
{
    // ================================================================== //
    //  BAD COMPANY Cards - a gunship: airframe with main and tail rotor
    //  on top, four troopers below, plus a torso and head. Attack = a
    //  volley (flash on the heli, on the troopers' guns and on the
    //  gun flash).
    // ================================================================== //
    [StandDesign]
    internal sealed class BadCompanyDesign : StandDesign
    {
        public BadCompanyDesign()
        {
            // Key uses an underscore, and Atlas repeats it after "stand_".
            Key = "bad_company"; JojoPart = "Part 4: Diamond is Unbreakable";
            Titles = new[] { "Bad Company" };
            Atlas = "stand_bad_company";
            // The four soldiers share the motion array {1, 0, .022, .55, x}, with x stepping by
            // .27: 0, .27, .54, .81. Their x positions run -0.86, -0.6, -0.34, -0.12. The torso
            // reuses the same shape with .012, .60 and .10. All three flash parts use {9, 0, 0, 0,
            // 0} and leave their second atlas group zero.
            Parts = new[]
            {
                // 1-2  airframe + main rotor
                Part("heli", -1, -0.10f, .42f, 0, 0, false, 6, true, new[] { 5, .07f, .05f, .18f, 0, 1, 0f, .03f, .5f, .30f }, 74, 360, 161, 58, 0.63602f, 0.35448f, 128f, 138, 219, 98, 46, 0.60918f, 0.40826f, 64f),
                Part("rotor", 0, -0.04f, .65f, 0, 0, false, 7, true, new[] { 6, .20f, .90f, 0, 0 }, 4, 78, 148, 14, 0.50054f, 0.50000f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                // 3  tail rotor
                Part("tail_rotor", 0, -0.82f, .52f, 0, 0, false, 7, true, new float[] { 3, -540, 0, 0, 0 }, 127, 128, 33, 33, 0.49212f, 0.49576f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                // 4  the heli's gun flash
                Part("heli_flash", 0, 0.2f, .32f, 0, 0, false, 8, true, new float[] { 9, 0, 0, 0, 0 }, 127, 102, 54, 18, 0.36667f, 0.59778f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                // 5-8  four troopers
                Part("soldier_0", -1, -0.86f, -0.6f, 0, 0, false, 9, true, new[] { 1, 0f, 0.022f, .55f, 0 }, 74, 427, 62, 81, 0.35677f, 0.06173f, 128f, 4, 273, 48, 58, 0.40750f, 0.19828f, 64f),
                Part("soldier_1", -1, -0.6f, -0.64f, 0, 0, false, 10, true, new[] { 1, 0f, 0.022f, .55f, .27f }, 4, 339, 62, 79, 0.36129f, 0.06177f, 128f, 172, 274, 48, 57, 0.41042f, 0.20070f, 64f),
                Part("soldier_2", -1, -0.34f, -0.6f, 0, 0, false, 11, true, new[] { 1, 0f, 0.022f, .55f, .54f }, 144, 427, 62, 81, 0.34968f, 0.06173f, 128f, 60, 273, 48, 58, 0.40292f, 0.19828f, 64f),
                Part("soldier_3", -1, -0.12f, -0.66f, 0, 0, false, 12, true, new[] { 1, 0f, 0.022f, .55f, .81f }, 4, 426, 62, 82, 0.35226f, 0.06488f, 128f, 116, 273, 48, 58, 0.40458f, 0.19241f, 64f),
                // 9  the troopers' gun flashes
                Part("flashes", -1, -0.40f, -0.27f, 0, 0, false, 13, true, new float[] { 9, 0, 0, 0, 0 }, 4, 100, 115, 20, 0.23478f, 0.612f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                // 10  torso
                Part("torso", -1, 0.36f, -0.62f, 0, 0, false, 14, true, new[] { 1, 0f, 0.012f, .60f, 0.10f }, 4, 218, 126, 47, 0.50222f, 0.28596f, 128f, 4, 169, 80, 41, 0.50175f, 0.38341f, 64f),
                // 11  head
                Part("head", 9, 0.36f, -0.35f, 0, 0, false, 15, true, NoMotion, 4, 128, 115, 33, 0.31548f, 0.36364f, 128f, 92, 176, 75, 34, 0.35520f, 0.44118f, 64f),
                // 12  muzzle flash
                Part("gun_flash", 10, 0.94f, -0.33f, 0, 0, false, 16, true, new float[] { 9, 0, 0, 0, 0 }, 189, 103, 29, 17, 0.15586f, 0.50353f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
            };
            // Idle is all zero, and Gesture sets only the last two arguments, to 7 and 12.
            Idle = MakePose(false, 0f, 0f, false, 0f, 0f, 0f, 0f);
            Gesture = MakePose(false, 0f, 0f, false, 0f, 0f, 7f, 12f);
            // Size 1.1 is the largest of the three designs. IdleOffsetX -1.3 sits further out than
            // Aerosmith's -0.95 or Anubis's 0.
            Style = new StandStyleDef
            {
                Size = 1.1f, IdleOffsetX = -1.3f, IdleOffsetY = 1.05f,
                Bob = .05f, BobHz = .382f, Drift = .08f, DriftHz = .207f,
                Breathe = .015f, Follow = 10f, FollowPose = 22f,
                ChestX = 0f, ChestY = -.3f, Alpha = 0.9f, AlphaPose = 0.97f,
                Glow = .38f, GlowPose = .5f, HeadLook = .6f, HeadMax = 22f,
                LeanStrike = 6f, LeanRush = 4f,
                RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 8f, RushSpread = 0.32f, RushReach = 1f,
                GhostLife = 0.24f, GhostAlpha = 0.55f, GestureTime = 0.7f, Reach = 1f, Ghosts = 4
            };
            // Unlike Aerosmith and Anubis, this design has no summon clip. Volley's name list
            // matches the parts "flashes", "gun_flash" and "heli_flash" exactly, and its fourth
            // argument is 0, as in Anubis's slash.
            Clips = new[]
            {
                new StandClipDef("volley", false, 0f, 0, true, false, new[] { "flashes", "gun_flash", "heli_flash" },
                    new[] { 0f, 3, 0, 0, 0, 0, 0, 0, 0,
                    0f, 0, 0, 0, 0, 0, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, .12f, 2, 0, 0, 0, 0,
                    0f, 0, 0, 0, 3, 10, -.05f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, .30f, 3, 0, 0, 0, 0,
                    0f, 0, 0, 0, 0, 4, 0, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 1f, .45f, 2, 0, 0, 0, 0,
                    0f, 0, 0, 0, 3, 10, -.04f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 1f, 3, 0, 0, 0, 0,
                    0f, 0, 0, 0, 0, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f }),
            };
        }
    }
}
