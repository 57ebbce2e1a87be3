/*
 * Each test picks cards through Start, then measures damage with Lost and compares it with Plain,
 * so most thresholds are multiples of a plain bullet's 55. ShotsOf lists the live bullets a player
 * owns, and several tests assert on those entries' damage, kind or absence rather than on health.
 * Tests that change a config value save it first and restore it in finally, so later tests see the
 * defaults. The last two tests pin shared rules: a shot kind's multiplier on its hit, and how the
 * eyes pick a lock-on target.
 */
using System.Linq;
using Example;
using StandverseCards.Core;
using StandverseCards.Sections.GoldenWindFoes;
using StandverseCards.Sections.PhantomBlood;
using UnityEngine;
using Xunit;

namespace StandverseCards.Tests
{
    /// <summary>Golden Wind foes (17 cards) and PHANTOM BLOOD (6 cards): one test a card, then the rules they rest on.</summary>
    public class GoldenWindFoesPhantomBloodTests : RoundTest
    {
        const float Plain = 55f; // a plain bullet's damage

        /// <summary>
        /// Entries whose Go is null are dropped, so a destroyed bullet leaves the list and Empty
        /// means no shot of that owner is still alive.
        /// </summary>
        static Bullets.Entry[] ShotsOf(Player p) => Bullets.All().Where(e => e.Go != null && e.Owner == p).ToArray();

        // ---- Golden Wind foes ----

        [Fact]
        public void KraftWork_BlockFixesTheShotThenReleasesItHarder()
        {
            Start(6f, "Kraft Work");
            Host.Shoot(me);
            Host.Block(me);
            Frames.Run(0.6f);
            // No loss after 0.6 s shows the shot is held; the next 3 s must release it for more
            // than 1.3 × 55 = 71.5.
            Assert.Equal(0f, Lost(foe));
            Frames.Run(3f);
            Assert.True(Lost(foe) > Plain * 1.3f, "lost " + Lost(foe));
        }

        [Fact]
        public void Metallica_HitBleedsAndBlockBurstsRazors()
        {
            Start(6f, "Metallica");
            Tough(foe);
            Host.Shoot(me);
            Frames.Run(2.5f);
            float bled = Lost(foe);
            // More than 55 + 10 = 65 after 2.5 s means the bleed added at least 10 on top of the
            // shot.
            Assert.True(bled > Plain + 10f, "lost " + bled);
            Host.Block(me);
            Frames.Run(0.2f);
            Assert.True(Lost(foe) > bled + 10f, "burst " + (Lost(foe) - bled));
        }

        [Fact]
        public void Bleed_ShortBleedDealsItsWholeTotal()
        {
            Start(6f, "Metallica");
            Tough(foe);
            GfBleed.Apply(me, foe, 80f, 0.4f);
            Frames.Run(1f);
            // A bleed of 80 over 0.4 s must deliver its full 80 within the 1 s run, checked to one
            // decimal.
            Assert.Equal(80f, Lost(foe), 1);
        }

        [Fact]
        public void WhiteAlbum_ThreeChillsFreezeTheFoe()
        {
            Start(6f, "White Album");
            Tough(foe);
            // The aim is renewed before each shot so all three chills reach the foe, 0.6 s apart.
            for (int i = 0; i < 3; i++) { Host.Aim(me, foe); Host.Shoot(me); Frames.Run(0.6f); }
            Assert.True(GfMove.Has(foe, GfMove.KindFreeze));
            float x = foe.transform.position.x;
            foe.data.input.holdDirection = new Vector3(-1f, 0f, 0f);
            Frames.Run(0.3f);
            // With left held, x must stay put to two decimals over 0.3 s.
            Assert.Equal(x, foe.transform.position.x, 2);
        }

        [Fact]
        public void NotoriousBig_LowHealthWakesABlobThatBites()
        {
            Start(-1f, "Notorious B.I.G");
            // The user's health is lowered to 80 before the foe's shot, giving the low-health
            // wake-up.
            me.data.health = 80f;
            Host.Shoot(foe);
            Frames.Run(0.5f);
            Assert.NotNull(Object.FindObjectOfType<GfBlob>());
            float before = Lost(foe);
            Frames.Run(2f);
            Assert.True(Lost(foe) > before, "foe lost " + Lost(foe));
        }

        [Fact]
        public void KingCrimson_ErasedTimeSkipsHitsThenStrikes()
        {
            Start(-2f, "King Crimson");
            Host.Block(me);
            Frames.Run(0.3f);
            Host.Shoot(foe);
            Frames.Run(0.5f);
            // No loss 0.5 s after the foe's shot means the hit was skipped, not just delayed into
            // the window.
            Assert.Equal(0f, Lost(me));
            Frames.Run(1.2f);
            Assert.True(Lost(foe) >= 40f, "foe lost " + Lost(foe));
            Assert.True(foe.transform.position.x > 0f, "foe at " + foe.transform.position.x); // the strike throws the foe
        }

        [Fact]
        public void GentlyWeeps_BlockShattersAShotIntoShardsAtTheFoe()
        {
            Start(6f, "White Album", "Gently Weeps");
            Host.Shoot(foe);
            // Waits up to 200 frames for a foe bullet within 5 units of me, so the block meets a
            // nearby shot.
            RunUntil(() => ShotsOf(foe).Any(b => Vector2.Distance(b.Go.transform.position, me.transform.position) < 5f), 200 * Frames.FrameTime);
            Host.Block(me);
            Frames.Run(1f);
            Assert.Empty(ShotsOf(foe));
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void IronCamouflage_StandingStillHidesAndTheFirstShotHitsHarder()
        {
            Start(6f, "Metallica", "Iron Camouflage");
            Frames.Run(1f);
            Host.Shoot(me);
            var ambush = ShotsOf(me).Single();
            // The first shot after 1 s of standing still must exceed 1.5 × 55 = 82.5 and carry
            // GfAmbushShot; the next, 0.5 s later, is back to 55 within 1.
            Assert.True(ambush.Hit.damage > Plain * 1.5f, "ambush " + ambush.Hit.damage);
            Assert.NotNull(ambush.Go.GetComponent<GfAmbushShot>());
            Frames.Run(0.5f);
            Host.Shoot(me);
            Assert.Equal(Plain, ShotsOf(me).Last().Hit.damage, 1);
        }

        [Fact]
        public void FixedFooting_JumpWithNoJumpsLeftHangsInTheAir()
        {
            Start(6f, "Kraft Work", "Fixed Footing");
            Host.Jump(me);
            Frames.Run(0.2f);
            Host.Jump(me);
            float y = me.transform.position.y;
            Frames.Run(0.8f);
            Assert.True(y > 1f);
            // After the second jump the user must be above y = 1 and hold that height to two
            // decimals for 0.8 s.
            Assert.Equal(y, me.transform.position.y, 2);
        }

        [Fact]
        public void AbsoluteZero_BlockWaveFreezesANearFoe()
        {
            Start(-2f, "White Album", "Gently Weeps", "Absolute Zero");
            Host.Block(me);
            // No frames are run, so the freeze must land within the block call itself.
            Assert.True(GfMove.Has(foe, GfMove.KindFreeze));
        }

        [Fact]
        public void RazorAmbush_AmbushHitBurstsARazorStorm()
        {
            Start(6f, "Metallica", "Iron Camouflage", "Razor Ambush");
            Tough(foe);
            Frames.Run(1f);
            Host.Shoot(me);
            RunUntil(() => Lost(foe) > 0f, 1f);
            Frames.Run(0.15f);
            // The threshold is 1.6 × 55 + 40 = 128, read 0.15 s after the first damage.
            Assert.True(Lost(foe) > Plain * 1.6f + 40f, "lost " + Lost(foe)); // the ambush shot and its razors, before the first bleed tick
        }

        [Fact]
        public void FixedBulletHail_ShotsFixedWhileHangingFireOnTheDrop()
        {
            Start(6f, "Kraft Work", "Fixed Footing", "Fixed Bullet Hail");
            Host.Jump(me);
            Frames.Run(0.2f);
            Host.Jump(me);
            Host.Aim(me, foe);
            Host.Shoot(me);
            Frames.Run(0.6f);
            // Shots fired while hanging must deal nothing yet; the third jump drops the user, and
            // the loss must then pass 1.5 × 55 = 82.5.
            Assert.Equal(0f, Lost(foe));
            Host.Jump(me);
            Frames.Run(0.8f);
            Assert.True(Lost(foe) > Plain * 1.5f, "lost " + Lost(foe));
        }

        [Fact]
        public void BeachBoy_CastHooksAndReelsTheFoeIn()
        {
            Start(6f, "Beach Boy");
            Host.Shoot(me);
            Frames.Run(1f);
            // The foe's x falling below 4 within 1 s is read as the reel, along with some damage.
            Assert.True(foe.transform.position.x < 4f, "foe at " + foe.transform.position.x);
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void GratefulDead_NearFoeAgesAndShootsWeaker()
        {
            Start(-2f, "The Grateful Dead");
            Frames.Run(2f);
            Host.Aim(foe, me);
            Host.Shoot(foe);
            Frames.Run(0.5f);
            // The foe's shot must still hit but for less than 0.9 × 55 = 49.5.
            Assert.True(Lost(me) > 0f && Lost(me) < Plain * 0.9f, "me lost " + Lost(me));
        }

        [Fact]
        public void ManInTheMirror_PulledFoeCantShoot()
        {
            Start(-2f, "Man in the Mirror");
            Host.Block(me);
            Frames.Run(0.3f);
            Host.Shoot(foe);
            Frames.Run(0.5f);
            Assert.Empty(ShotsOf(foe));
            // Both checks are needed: no foe bullet alive and no damage to me.
            Assert.Equal(0f, Lost(me));
        }

        [Fact]
        public void GreenDay_HitSeedsMold()
        {
            Start(6f, "Green Day");
            Host.Shoot(me);
            Frames.Run(1.5f);
            // More than 55 + 4 = 59 means the mold added to the shot.
            Assert.True(Lost(foe) > Plain + 4f, "lost " + Lost(foe));
        }

        [Fact]
        public void Oasis_DoubleTapSwimsThenSurfacesIntoTheFoe()
        {
            Start(-4f, "Oasis");
            Host.Block(me);
            Frames.Run(0.1f);
            Host.Block(me);
            Frames.Run(0.6f);
            Assert.True(GfStates.IsSwimming(me));
            float y = foe.transform.position.y;
            Frames.Run(1f);
            Assert.True(Lost(foe) >= 20f, "lost " + Lost(foe));
            // The surfacing must both deal at least 20 and lift the foe more than a unit above its
            // height while the user swam.
            Assert.True(foe.transform.position.y > y + 1f, "foe y " + foe.transform.position.y);
        }

        [Fact]
        public void LittleFeet_HitShrinksTheFoeAndItsShots()
        {
            Start(6f, "Little Feet");
            Host.Shoot(me);
            Frames.Run(0.6f);
            float shrunk = foe.transform.localScale.x;
            Host.Aim(foe, me);
            Host.Shoot(foe);
            Frames.Run(0.6f);
            // The shrunk foe's shot must land for less than 0.95 × 55 = 52.25.
            Assert.True(Lost(me) > 0f && Lost(me) < Plain * 0.95f, "me lost " + Lost(me));
            Frames.Run(3f);
            // Within 3 s the scale must grow back past 1.1 times the shrunk value.
            Assert.True(foe.transform.localScale.x > shrunk * 1.1f, shrunk + " -> " + foe.transform.localScale.x);
        }

        [Fact]
        public void LittleFeet_ManyStacksNeverShrinkTheFoeToNothing()
        {
            float per = GfCfg.LfShrinkPerStack.Value;
            int cap = GfCfg.LfMaxStacks.Value;
            GfCfg.LfShrinkPerStack.Value = 0.3f;
            GfCfg.LfMaxStacks.Value = 6;
            try
            {
                Start(6f, "Little Feet");
                Tough(foe);
                for (int i = 0; i < 4; i++) { Host.Aim(me, foe); Shot(me, foe, 0.3f); }
                // At 0.3 a stack, four hits would take a scale of 1 to 1 − 1.2 = −0.2 if shrinking
                // were linear, yet the scale must stay above 0.1.
                Assert.True(foe.transform.localScale.x > 0.1f, foe.transform.localScale.ToString());
            }
            finally { GfCfg.LfShrinkPerStack.Value = per; GfCfg.LfMaxStacks.Value = cap; }
        }

        // ---- PHANTOM BLOOD ----

        [Fact]
        public void HamonBreathing_BreathArmsARippleShot()
        {
            Start(6f, "Hamon Breathing");
            Frames.Run(0.1f);
            Host.Shoot(me);
            Frames.Run(0.6f);
            // The armed ripple shot must exceed 1.4 × 55 = 77.
            Assert.True(Lost(foe) > Plain * 1.4f, "lost " + Lost(foe));
        }

        [Fact]
        public void StoneMask_LifeStealAndRegenOnlyUnderARoof()
        {
            Start(6f, "Stone Mask");
            me.data.health = 50f;
            Host.Shoot(me);
            Frames.Run(1f);
            float healed = me.data.health - 50f;
            Assert.True(healed > 15f, "healed " + healed);
            Frames.Run(1f);
            // Health must hold at the post-shot value to one decimal with no roof above.
            Assert.Equal(50f + healed, me.data.health, 1); // no regen under the open sky
            var roof = new GameObject("Roof").AddComponent<BoxCollider2D>();
            roof.size = new Vector2(6f, 1f);
            // A 6 × 1 box 4 units above the user serves as the roof.
            roof.transform.position = me.transform.position + Vector3.up * 4f;
            Frames.Run(1f);
            // Under the roof, one more second must regenerate more than 3.
            Assert.True(me.data.health > 50f + healed + 3f, "regen " + (me.data.health - 50f - healed));
        }

        [Fact]
        public void ScarletOverdrive_RippleShotBurns()
        {
            Start(6f, "Hamon Breathing", "Scarlet Overdrive");
            Tough(foe);
            Frames.Run(0.1f);
            Host.Shoot(me);
            Frames.Run(0.6f);
            float hit = Lost(foe);
            Frames.Run(2.5f);
            // After the hit, the burn must add more than 15 over 2.5 s.
            Assert.True(Lost(foe) > hit + 15f, "burn " + (Lost(foe) - hit));
        }

        [Fact]
        public void SunlightOverdrive_AirJumpDivePunches()
        {
            Start(-3f, "Hamon Breathing", "Sunlight Overdrive");
            Host.Jump(me);
            Frames.Run(0.3f);
            Host.Aim(me, foe);
            // The second jump is made in the air with the aim on the foe, and the dive must deal
            // at least 50.
            Host.Jump(me);
            Frames.Run(1f);
            Assert.True(Lost(foe) >= 50f, "lost " + Lost(foe));
        }

        [Fact]
        public void ZoomPunch_BlockPunchesAlongTheAim()
        {
            Start(-2f, "Hamon Breathing", "Zoom Punch");
            Host.Block(me);
            // The punch is checked with no frames run after the block.
            Assert.True(Lost(foe) >= 20f, "lost " + Lost(foe));
        }

        [Fact]
        public void SpaceRipperEyes_ShotFiresEyeJets()
        {
            Start(6f, "Stone Mask", "Space Ripper Eyes");
            Host.Shoot(me);
            // The eye jets must deal at least 20 with no frames run after the shot.
            Assert.True(Lost(foe) >= 20f, "lost " + Lost(foe));
        }

        // ---- rules and the mended slip ----

        [Fact]
        public void HamonRippleKind_ReachesItsHit_DoubleOnAVampire()
        {
            Assert.True(Host.Pick(foe, "Stone Mask"));
            Start(6f, "Hamon Breathing");
            Tough(foe);
            Frames.Run(0.1f);
            Host.Shoot(me);
            // The kind must be on the bullet itself, read from the single live shot.
            Assert.Equal(PbShots.RippleKind, StandGun.KindOf(ShotsOf(me).Single().Go));
            Frames.Run(0.6f);
            // The expected loss is 55 × HbDamage × HbVampire, matched after rounding to whole
            // numbers.
            Assert.Equal(Plain * PbCfg.HbDamage.Value * PbCfg.HbVampire.Value, Lost(foe), 0);
        }

        // The lock-on once overwrote the aim with each accepted foe's direction, so a later, better-aligned foe lost out.
        [Fact]
        public void SpaceRipperEyes_LockOnPicksTheFoeClosestToTheAim()
        {
            Start(6f, "Stone Mask", "Space Ripper Eyes");
            // A third player is created and one frame is stepped before positioning it.
            var third = PlayerAssigner.instance.CreatePlayer(2, Vector3.zero);
            Frames.Step();
            Vector2 origin = (Vector2)me.transform.position + Vector2.up * StandverseCards.Util.Players.Radius(me) * 0.35f;
            Vector2 At(float deg) => origin + 8f * new Vector2(Mathf.Cos(deg * Mathf.Deg2Rad), Mathf.Sin(deg * Mathf.Deg2Rad));
            foe.transform.position = At(40f);   // within the lock cone, listed first
            third.transform.position = At(25f); // closer to the aim
            // The aim is 30°: third at 25° is 5° off and foe at 40° is 10° off, so third must take
            // at least SrDamage and foe nothing.
            me.data.input.holdAim = At(30f) - origin;
            Host.Shoot(me);
            Assert.True(Lost(third) >= PbCfg.SrDamage.Value, "third lost " + Lost(third));
            Assert.Equal(0f, Lost(foe));
        }
    }
}
