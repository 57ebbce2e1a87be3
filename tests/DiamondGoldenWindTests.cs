/*
 * Each test starts a round with the card and any prerequisite cards, sets up the foe's distance or
 * toughness if needed, presses block or shoot, and then asserts. The checks are thresholds rather
 * than exact damage: health below its starting 100, a position past a line, a status present, or a
 * loss measured against a value read earlier in the same test. RunUntil polls a condition up to a
 * time limit for effects whose timing varies, while fixed Frames.Run spans are used where the
 * effect lands within a known time.
 */
using System;
using System.Linq;
using Example;
using StandverseCards.Sections.Diamond;
using StandverseCards.Util;
using UnityEngine;
using Xunit;

namespace StandverseCards.Tests
{
    /// <summary>DIAMOND IS UNBREAKABLE and GOLDEN WIND: one test a card, plus the Sheer Heart Attack back-off.</summary>
    public class DiamondGoldenWindTests : RoundTest
    {
        // ---- DIAMOND IS UNBREAKABLE ----

        [Fact]
        public void CrazyDiamondBlockStrikesAFoeInReach()
        {
            Start("Crazy Diamond");
            Near(3f);
            Host.Block(me);
            Frames.Run(0.2f);
            // The foe starts at 100, so any strike that lands takes it below.
            Assert.True(foe.data.health < 100f);
        }

        [Fact]
        public void KillerQueenBlockDetonatesTheBombAShotPlanted()
        {
            Start("Killer Queen");
            Host.Shoot(me); Frames.Run(0.5f);
            // Health after the shot is the baseline, so the block's detonation alone must account
            // for at least 20.
            float shot = foe.data.health;
            Host.Block(me); Frames.Run(0.5f);
            Assert.True(foe.data.health <= shot - 20f, $"{shot} -> {foe.data.health}");
        }

        [Fact]
        public void TheHandBlockPullsTheUserAlongTheAim()
        {
            Start("The Hand");
            Host.Block(me); Frames.Run(0.3f);
            // Passing x = -2 within 0.3 s is read as the pull; the position text is the failure
            // message.
            Assert.True(me.transform.position.x > -2f, me.transform.position.ToString());
        }

        [Fact]
        public void EchoesAct1HitSticksASoundThatBooms()
        {
            Start("Echoes Act 1");
            Host.Shoot(me); Frames.Run(0.5f);
            // The baseline is taken once the shot has landed, so the loss in the next 1.5 s comes
            // from the boom and not the shot.
            float shot = foe.data.health;
            Frames.Run(1.5f);
            Assert.True(foe.data.health < shot, $"{shot} -> {foe.data.health}");
        }

        [Fact]
        public void HeavensDoorBlockOpensAndSilencesAFoeInRange()
        {
            Start("Heaven's Door");
            Near(6f);
            // Checked before the block, so the silence can only come from it.
            Assert.False(foe.data.isSilenced);
            Host.Block(me); Frames.Run(0.1f);
            Assert.True(foe.data.isSilenced);
        }

        [Fact]
        public void RedHotChiliPepperBlockZipsAlongTheAim()
        {
            Start("Red Hot Chili Pepper");
            Host.Block(me); Frames.Run(0.3f);
            Assert.True(me.transform.position.x > -2f, me.transform.position.ToString());
        }

        [Fact]
        public void BadCompanyEveryThirdShotFiresAVolley()
        {
            Start("Bad Company");
            Tough(foe);
            // Two shots 0.4 s apart create no rifle missiles; the third must create them at once,
            // with no frames run between.
            for (int i = 0; i < 2; i++) { Host.Shoot(me); Frames.Run(0.4f); }
            Assert.Equal(0, DiMissile.Count(me, DiMissileKind.Rifle));
            Host.Shoot(me);
            Assert.True(DiMissile.Count(me, DiMissileKind.Rifle) > 0);
        }

        [Fact]
        public void HarvestSwarmStingsAndMakesTheFoeDrunkOnReload()
        {
            Start("Harvest");
            Near(6f);
            // Ammo is set to 1, so this single shot empties the gun and brings on the reload.
            me.data.weaponHandler.gun.GetComponentInChildren<GunAmmo>().currentAmmo = 1;
            Host.Shoot(me); Frames.Run(0.3f);
            Assert.True(DiStatus.Has(foe, DiStatus.Kind.Drunk));
        }

        [Fact]
        public void DorararaDoubleTapBlockThrowsABarrage()
        {
            Start("Crazy Diamond", "Dorarara");
            Near(2.5f);
            Host.Block(foe);
            Host.Block(me); Frames.Run(0.1f);
            // The first of the two blocks alone must deal nothing; only the second, 0.1 s later,
            // starts the barrage.
            Assert.Equal(100f, foe.data.health);
            Host.Block(me); Frames.Run(1.5f);
            Assert.True(foe.data.health < 100f);
        }

        [Fact]
        public void SheerHeartAttackTankHuntsAndBlowsUpTheFoe()
        {
            Start("Killer Queen", "Sheer Heart Attack");
            Assert.True(RunUntil(() => foe.data.health < 100f, 4f));
        }

        [Fact]
        public void SheerHeartAttackBlockedBacksOffThenComesAgain()
        {
            Start("Killer Queen", "Sheer Heart Attack");
            // Tank returns null when no tank exists, so Gap would throw; the first wait checks
            // Tank() != null before calling Gap.
            DiMissile Tank() => DiMissile.Of(me, DiMissileKind.Tank).FirstOrDefault();
            float Gap() => Vector2.Distance(Tank().Pos, foe.transform.position);
            Assert.True(RunUntil(() => Tank() != null && Gap() < 3f, 4f));
            Host.Block(foe);
            // Dir.x turning negative within 0.3 s of the foe's block is the back-off, and it must
            // come with no damage dealt.
            Assert.True(RunUntil(() => Tank().Dir.x < 0f, 0.3f));
            Assert.Equal(100f, foe.data.health);
            // The tank must sit more than half a unit past the foe's radius, and then still hurt
            // the foe within 3 s.
            Assert.True(Gap() > Players.Radius(foe) + 0.5f, "backed off: " + Gap());
            Assert.True(RunUntil(() => foe.data.health < 100f, 3f));
        }

        [Fact]
        public void EchoesAct2BlockStampsABoingPadThatLaunchesTheUser()
        {
            Start("Echoes Act 1", "Echoes Act 2");
            Host.Block(me); Frames.Run(0.4f);
            // Rising above y = 3 within 0.4 s is read as the launch from the pad.
            Assert.True(me.transform.position.y > 3f, me.transform.position.ToString());
        }

        [Fact]
        public void EchoesAct3BlockFreezesAFoeHeavy()
        {
            Start("Echoes Act 1", "Echoes Act 2", "Echoes Act 3");
            Near(5f);
            Host.Block(me); Frames.Run(0.1f);
            Assert.True(DiHeavy.IsHeavy(foe));
        }

        [Fact]
        public void ShiningDiamondBlockBarrageFusesTheFoe()
        {
            Start("Crazy Diamond", "Dorarara", "Shining Diamond");
            Near(1f);
            Host.Block(me);
            // The fuse follows the barrage at no fixed time, so RunUntil waits up to 2 s for it.
            Assert.True(RunUntil(() => DiHeavy.IsHeavy(foe), 2f));
            Assert.True(foe.data.health < 100f);
        }

        [Fact]
        public void StrayCatShotsReleaseBubblesThatBlockPops()
        {
            Start("Killer Queen", "Sheer Heart Attack", "Stray Cat");
            Tough(foe);
            Host.Shoot(me); Frames.Run(0.1f);
            Assert.True(DiMissile.Count(me, DiMissileKind.Bubble) > 0);
            Host.Block(me); Frames.Run(0.1f);
            // One block must pop every bubble, bringing the count back to zero.
            Assert.Equal(0, DiMissile.Count(me, DiMissileKind.Bubble));
        }

        [Fact]
        public void HighwayStarFootprintsLatchAndDrainTheFoe()
        {
            Start("Highway Star");
            // Health is lowered to 50 so the drain has room to show as a gain.
            me.data.health = 50f;
            Frames.Run(4f);
            Assert.True(foe.data.health < 100f);
            Assert.True(me.data.health > 50f);
        }

        [Fact]
        public void RattBlockPlantsATurretThatMeltsTheFoe()
        {
            Start("Ratt");
            Host.Block(me);
            Assert.True(RunUntil(() => DiStatus.Has(foe, DiStatus.Kind.Melt), 2f));
            Assert.True(foe.data.health < 100f);
        }

        [Fact]
        public void EnigmaFoldsAFoeWhoBlocksTheShot()
        {
            Start("Enigma");
            // The foe blocks 0.05 s after the shot is fired, while it is still in flight.
            Host.Shoot(me); Frames.Run(0.05f);
            Host.Block(foe);
            Assert.True(RunUntil(() => DiStatus.Has(foe, DiStatus.Kind.Fold), 0.5f));
            // The fold takes the place of damage: health stays at 100.
            Assert.Equal(100f, foe.data.health);
        }
        // ---- GOLDEN WIND ----

        [Fact]
        public void GoldExperienceBlockFrogReturnsTheFoesShot()
        {
            Start("Gold Experience");
            // The frog has 0.35 s to form before the foe shoots; the user must stay at 100 while
            // the foe is hurt.
            Host.Block(me); Frames.Run(0.35f);
            Host.Shoot(foe); Frames.Run(0.6f);
            Assert.Equal(100f, me.data.health);
            Assert.True(foe.data.health < 100f);
        }

        [Fact]
        public void StickyFingersBlockZipsTheUserAlongTheAim()
        {
            Start("Sticky Fingers");
            Host.Block(me); Frames.Run(0.6f);
            // The threshold here is x > -1, further than the other pulls, over a longer 0.6 s.
            Assert.True(me.transform.position.x > -1f, me.transform.position.ToString());
        }

        [Fact]
        public void SexPistolsKickAShotForMoreDamage()
        {
            Start("Sex Pistols");
            Tough(foe);
            // One kicked shot must exceed 60, above the 55 a plain bullet deals in the Golden Wind
            // foes tests.
            Assert.True(Shot(me, foe) > 60f);
        }

        [Fact]
        public void PurpleHazeCapsuleLeavesAVirusCloudThatKeepsHurting()
        {
            Start("Purple Haze");
            Host.Shoot(me); Frames.Run(0.6f);
            float hit = foe.data.health;
            Frames.Run(1f);
            // After the capsule lands, the cloud must take more than 5 more in the next second.
            Assert.True(foe.data.health < hit - 5f, $"{hit} -> {foe.data.health}");
        }

        [Fact]
        public void MoodyBluesBlockReplaysTheLastShots()
        {
            Start("Moody Blues");
            Tough(foe);
            Near(5f);
            Host.Shoot(me); Frames.Run(0.6f);
            float hit = foe.data.health;
            // Health after the shot is the baseline, so only the replay can take it lower.
            Host.Block(me); Frames.Run(1.5f);
            Assert.True(foe.data.health < hit, $"{hit} -> {foe.data.health}");
        }

        [Fact]
        public void AerosmithStrafesTheFoe()
        {
            Start("Aerosmith");
            Assert.True(RunUntil(() => foe.data.health < 100f, 3f));
        }

        [Fact]
        public void SpiceGirlBlockSoftensTheUserAndShotsBounceBack()
        {
            Start("Spice Girl");
            Host.Block(me); Frames.Run(0.35f);
            Host.Shoot(foe); Frames.Run(0.6f);
            // Same outcome as the Gold Experience block: the user is untouched and the foe's own
            // shot hurts it.
            Assert.Equal(100f, me.data.health);
            Assert.True(foe.data.health < 100f);
        }

        [Fact]
        public void TetraphobiaEveryFourthShotHitsHarder()
        {
            Start("Tetraphobia");
            Tough(foe);
            Shot(me, foe); Shot(me, foe);
            // Three shots run the count up; the fourth must deal more than 1.5 times the third,
            // e.g. over 82.5 if the third dealt 55.
            float third = Shot(me, foe);
            Assert.True(Shot(me, foe) > third * 1.5f);
        }

        [Fact]
        public void LadybugBroochHitsHealTheUser()
        {
            Start("Ladybug Brooch");
            me.data.health = 50f;
            Host.Shoot(me);
            Assert.True(RunUntil(() => me.data.health > 50f, 1.5f));
        }

        [Fact]
        public void MudaMudaMudaBlockBarrageHurtsAndSlowsTheFoe()
        {
            Start("Gold Experience", "Muda Muda Muda");
            Near(2f);
            Host.Block(me); Frames.Run(0.3f);
            Assert.True(foe.data.health < 100f);
            // The slow is checked through the foe's stats, beside the damage.
            Assert.True(foe.data.stats.slow > 0f);
        }

        [Fact]
        public void ArrivederciEnoughZipsBurstTheFoe()
        {
            Start("Sticky Fingers", "Arrivederci");
            Tough(foe);
            float dealt = Shot(me, foe) + Shot(me, foe) + Shot(me, foe);
            // Three shots must total more than 180, above the 165 that three plain 55 bullets
            // would give.
            Assert.True(dealt > 180f, dealt.ToString());
        }

        [Fact]
        public void BulletRelayKickedShotIsKickedAgainHarder()
        {
            Start("Sex Pistols", "Bullet Relay");
            Tough(foe);
            Near(30f);
            // Near(30f) gives the shot a long flight, and the result must beat the single kick's
            // 60 threshold with more than 70.
            Assert.True(Shot(me, foe) > 70f);
        }

        [Fact]
        public void PurpleHazeFeedbackCloudSparesTheUser()
        {
            Start("Purple Haze", "Purple Haze Feedback");
            Near(2.5f);
            Host.Shoot(me); Frames.Run(1.5f);
            Assert.Equal(100f, me.data.health);
            // The foe must lose more than 55 in 1.5 s while the user, 2.5 away, loses nothing.
            Assert.True(foe.data.health < 100f - 55f);
        }

        [Fact]
        public void VolareViaBlockDiveBombsTheFoe()
        {
            Start("Aerosmith", "Volare Via");
            Host.Block(me);
            Assert.True(RunUntil(() => foe.data.health < 100f, 1f));
            // At most 70 left means the dive dealt at least 30 within a second.
            Assert.True(foe.data.health <= 70f, foe.data.health.ToString());
        }

        [Fact]
        public void AriAriAriBlockZipsIntoABarrage()
        {
            Start("Sticky Fingers", "Arrivederci", "Ari Ari Ari");
            Near(9f);
            Host.Block(me); Frames.Run(1.2f);
            // Below 80 means at least 20 lost after closing from 9 units away in 1.2 s.
            Assert.True(foe.data.health < 80f, foe.data.health.ToString());
        }

        [Fact]
        public void PistolsFormationFourthShotGetsAllSixPistols()
        {
            Start("Sex Pistols", "Tetraphobia", "Pistols Formation");
            Tough(foe);
            Shot(me, foe); Shot(me, foe); Shot(me, foe);
            // The fourth shot must exceed 150, nearly three times a plain bullet's 55.
            Assert.True(Shot(me, foe) > 150f);
        }
    }
}
