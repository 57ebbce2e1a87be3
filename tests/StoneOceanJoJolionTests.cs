/*
 * Exercises the STONE OCEAN, JOJOLION and THE JOJOLANDS cards, one test each, then calls the SoNet
 * damage and launch helpers and the battle-start rearm directly. Each card test calls Start with
 * one or more card names and may add Tough, Near, Ground or held input. It then drives play
 * through Host.Block, Shot, Frames.Run or RunUntil and asserts on position, health or stats. The
 * bounds, such as 56, 100 and 1000, are checked against the value Shot returns or against health,
 * so changing a card's numbers may mean moving these bounds.
 */
using System;
using System.Linq;
using Example;
using StandverseCards.Sections.StoneOcean;
using UnityEngine;
using Xunit;

namespace StandverseCards.Tests
{
    /// <summary>STONE OCEAN, JOJOLION and THE JOJOLANDS: one test a card, then the rules SoNet rests on.</summary>
    public class StoneOceanJoJolionTests : RoundTest
    {
        /// <summary>Solid ground under the floor line, for cards that look for terrain below.</summary>
        static void Ground()
        {
            var g = new GameObject("Ground");
            // A 60 by 1 box centred half a unit down spans x from -30 to 30 with its top face at y
            // = 0, so the floor line has a collider directly under it.
            g.AddComponent<BoxCollider2D>().size = new Vector2(60f, 1f);
            g.transform.position = new Vector3(0f, -0.5f, 0f);
        }

        // ---- STONE OCEAN ----

        [Fact]
        public void StoneFreeBlockYanksAFarFoe()
        {
            Start("Stone Free");
            // Only the block and half a second of frames run, so the foe being below x = 4 with
            // less than 100 health must come from the block itself.
            Host.Block(me); Frames.Run(0.5f);
            Assert.True(foe.transform.position.x < 4f, foe.transform.position.ToString());
            Assert.True(foe.data.health < 100f);
        }

        [Fact]
        public void WeatherReportBlockGalePushesTheFoeAway()
        {
            Start("Weather Report");
            // Near(4f) is called before the block; the gale must then carry the foe more than 5
            // units to the right of the user within 0.3 s.
            Near(4f);
            Host.Block(me); Frames.Run(0.3f);
            Assert.True(foe.transform.position.x > me.transform.position.x + 5f, foe.transform.position.ToString());
        }

        [Fact]
        public void WhitesnakeDiscShotRipsADiscAndHeals()
        {
            Start("Whitesnake");
            // Starting at 50 leaves room for a heal to show as health rising above 50 after the
            // shot.
            me.data.health = 50f;
            Assert.True(Shot(me, foe) > 56f, foe.data.health.ToString());
            Assert.True(me.data.health > 50f, me.data.health.ToString());
        }

        [Fact]
        public void FooFightersPlanktonHealsAtLowHealth()
        {
            Start("Foo Fighters");
            // After 0.2 s at 20 health, the check needs a gain of at least 25, to 45 or more.
            me.data.health = 20f;
            Frames.Run(0.2f);
            Assert.True(me.data.health >= 45f, me.data.health.ToString());
        }

        [Fact]
        public void DiverDownStoresAHitAsATrapThatSpringsOnTheFoe()
        {
            Start("Diver Down");
            // Ground gives the stored trap terrain beneath it before any hit lands.
            Ground();
            Tough(me);
            // The foe's shot is taken first so there is a hit to store; the foe is then moved 1
            // unit to the right and must be hurt within 1 s.
            Shot(foe, me);
            foe.transform.position = me.transform.position + new Vector3(1f, 0f, 0f);
            Assert.True(RunUntil(() => foe.data.health < 100f, 1f), foe.data.health.ToString());
        }

        [Fact]
        public void StandDiscFourthShotFlingsADisc()
        {
            Start("Stand Disc");
            Tough(foe);
            Near(5f);
            float plain = 0f;
            // Three plain shots are summed so their average can be set against the fourth; for
            // example, a sum of 150 averages 50, and the fourth must then exceed 51.
            for (int i = 0; i < 3; i++) plain += Shot(me, foe);
            float fourth = Shot(me, foe, 1f);
            Assert.True(fourth > plain / 3f + 1f, $"{plain / 3f} vs {fourth}");
        }

        [Fact]
        public void GreenDolphinStreetBlockCagesAndSlamsTheFoe()
        {
            Start("Green Dolphin Street");
            Host.Block(me); Frames.Run(0.3f);
            Assert.True(foe.data.health < 100f);
        }

        [Fact]
        public void HeavyWeatherBlockRainbowSlowsTheFoe()
        {
            // Heavy Weather is started together with Weather Report, and its block effect is
            // measured as a slow stat above zero.
            Start("Weather Report", "Heavy Weather");
            Host.Block(me); Frames.Run(0.3f);
            Assert.True(foe.data.stats.slow > 0f, foe.data.stats.slow.ToString());
        }

        [Fact]
        public void CMoonHitFlipsTheFoesGravity()
        {
            Start("Whitesnake", "C-Moon");
            Tough(foe);
            // The shot is followed by half a second of frames; only a foe lifted above y = 1.5
            // passes.
            Shot(me, foe, 0.3f);
            Frames.Run(0.5f);
            Assert.True(foe.transform.position.y > 1.5f, foe.transform.position.ToString());
        }

        [Fact]
        public void StringBarrierCatchesAnEnemyBullet()
        {
            Start("Stone Free", "String Barrier");
            // Exactly zero is required, so any damage from the foe's bullet getting through fails
            // the test.
            Assert.Equal(0f, Shot(foe, me));
        }

        [Fact]
        public void FrogRainHurtsTheNearestFoe()
        {
            Start("Weather Report", "Frog Rain");
            // Frog Rain needs no input at all; it has up to 8 s to lower the foe's health.
            Assert.True(RunUntil(() => foe.data.health < 100f, 8f), foe.data.health.ToString());
        }

        [Fact]
        public void StoneOceanCagedFoeTakesMoreFromAShot()
        {
            Start("Stone Free", "Green Dolphin Street", "Stone Ocean");
            Tough(foe);
            Host.Block(me);
            // RunUntil waits up to 1.5 s for the foe's health to fall below 1000 from the caged
            // block. Only after that is the shot checked for more than 56.
            Assert.True(RunUntil(() => foe.data.health < 1000f, 1.5f), "no lash");
            Assert.True(Shot(me, foe) > 56f, foe.data.health.ToString());
        }

        [Fact]
        public void MemoryDiscThirdShotHurlsADiscThatSeeksTheFoe()
        {
            Start("Whitesnake", "Stand Disc", "Memory Disc");
            // The aim is held up and to the left rather than at the foe, so a hit within 1.5 s
            // after the third shot depends on the disc seeking.
            me.data.input.holdAim = new Vector3(-1f, 1f, 0f);
            for (int i = 0; i < 3; i++) Shot(me, foe, 0.3f);
            Assert.True(RunUntil(() => foe.data.health < 100f, 1.5f), foe.data.health.ToString());
        }

        [Fact]
        public void JumpinJackFlashHitFloatsTheFoe()
        {
            Start("Jumpin' Jack Flash");
            Tough(foe);
            // The aim points straight from the user to the foe so the hit lands before the 0.5 s
            // float is checked.
            me.data.input.holdAim = (foe.transform.position - me.transform.position).normalized;
            Shot(me, foe, 0.3f);
            Frames.Run(0.5f);
            Assert.True(foe.transform.position.y > 1f, foe.transform.position.ToString());
        }

        [Fact]
        public void KissStickerSnapsBackForMoreDamage()
        {
            Start("Kiss");
            Tough(foe);
            float shot = Shot(me, foe, 0.3f);
            // Health is read after the shot, so any loss in the next 1.5 s can only come from the
            // sticker snapping back.
            float before = foe.data.health;
            Frames.Run(1.5f);
            Assert.True(foe.data.health < before, $"{shot} then {before - foe.data.health}");
        }

        [Fact]
        public void ManhattanTransferThirdShotRefiresFromTheDrone()
        {
            Start("Manhattan Transfer");
            Tough(foe);
            float plain = Shot(me, foe);
            Shot(me, foe);
            // The first shot is the baseline; the third must beat it by more than 1, while the
            // second is only counted toward the third.
            float third = Shot(me, foe);
            Assert.True(third > plain + 1f, $"{plain} vs {third}");
        }

        [Fact]
        public void JailHouseLockMakesTheFoeForgetAShot()
        {
            Start("Jail House Lock");
            Tough(foe); Tough(me);
            Shot(me, foe);
            int hits = 0;
            // Both sides are Tough; after one hit on the foe, it fires four times 0.5 s apart, and
            // at least one shot must return 0 for hits to stay under 4.
            for (int i = 0; i < 4; i++) if (Shot(foe, me, 0.5f) > 0f) hits++;
            Assert.True(hits < 4, hits.ToString());
        }

        // ---- JOJOLION ----

        [Fact]
        public void SoftAndWetBubblesHuntTheFoe()
        {
            Start("Soft & Wet");
            // The bubbles get up to 3 s to lower the foe's health with no input.
            Assert.True(RunUntil(() => foe.data.health < 100f, 3f), foe.data.health.ToString());
        }

        [Fact]
        public void GoBeyondBubblePassesTheFoesBlock()
        {
            Start("Soft & Wet", "Go Beyond");
            // A zero cooldown lets the foe block on each of the 12 rounds, 0.2 s apart or 2.4 s in
            // total, yet health must still drop.
            foe.data.block.cooldown = 0f;
            for (int i = 0; i < 12; i++) { Host.Block(foe); Frames.Run(0.2f); }
            Assert.True(foe.data.health < 100f, foe.data.health.ToString());
        }

        [Fact]
        public void PaisleyParkGuidesAFloorBounceToTheFoe()
        {
            Start("Paisley Park");
            // Normalised, (0.3, -1) is about (0.29, -0.96), mostly downward, so the shot meets the
            // floor before it can reach the foe.
            me.data.input.holdAim = new Vector3(0.3f, -1f, 0f).normalized;
            Assert.True(Shot(me, foe, 1f) > 56f, foe.data.health.ToString());
        }

        [Fact]
        public void WonderOfUHitInTheAuraCallsACalamity()
        {
            Start("Wonder of U");
            Tough(foe);
            // Near(5f) places the foe before the shot, which must exceed 56 for the test to pass.
            Near(5f);
            Assert.True(Shot(me, foe) > 56f, foe.data.health.ToString());
        }

        [Fact]
        public void NutKingCallBlockUnscrewsForDamage()
        {
            Start("Nut King Call");
            Tough(foe);
            // The shot comes first, and health is read again before the block, so the later drop
            // belongs to the block alone.
            Shot(me, foe);
            float before = foe.data.health;
            Host.Block(me); Frames.Run(0.5f);
            Assert.True(foe.data.health < before, foe.data.health.ToString());
        }

        [Fact]
        public void FunFunFunThreeMarksMakeTheFoeCopyYourWalk()
        {
            Start("Fun Fun Fun");
            Tough(foe);
            // Three shots 0.3 s apart set three marks; holding left for 0.8 s must then move the
            // foe more than 0.5 units left.
            for (int i = 0; i < 3; i++) Shot(me, foe, 0.3f);
            float x = foe.transform.position.x;
            me.data.input.holdDirection = new Vector3(-1f, 0f, 0f);
            Frames.Run(0.8f);
            Assert.True(foe.transform.position.x < x - 0.5f, $"{x} -> {foe.transform.position.x}");
        }

        [Fact]
        public void FunFunFunPuppetCannotJumpOnItsOwn()
        {
            Start("Fun Fun Fun");
            Tough(foe);
            for (int i = 0; i < 3; i++) Shot(me, foe, 0.3f);
            float y = foe.transform.position.y;
            // The foe holds jump for 0.3 s, and a rise of 0.5 or more fails, so the puppet must
            // not lift itself.
            foe.data.input.holdJump = true;
            Frames.Run(0.3f);
            Assert.True(foe.transform.position.y < y + 0.5f, $"{y} -> {foe.transform.position.y}");
        }

        [Fact]
        public void SpeedKingBlockBurstsHeatInAHitFoe()
        {
            Start("Speed King");
            Tough(foe);
            // Same order as Nut King Call: hit, read health, block, then expect a lower reading.
            Shot(me, foe);
            float before = foe.data.health;
            Host.Block(me); Frames.Run(0.5f);
            Assert.True(foe.data.health < before, foe.data.health.ToString());
        }

        [Fact]
        public void DoobieWahDustDevilHuntsTheFoe()
        {
            Start("Doobie Wah!");
            // The dust devil gets up to 6 s to reach and hurt the foe with no input.
            Assert.True(RunUntil(() => foe.data.health < 100f, 6f), foe.data.health.ToString());
        }

        [Fact]
        public void VitaminCBlockSoftensTheFoe()
        {
            Start("Vitamin C");
            Tough(foe);
            Near(3f);
            float plain = Shot(me, foe);
            Host.Block(me); Frames.Run(0.3f);
            // The shot after the block must beat the plain one by more than 1.
            Assert.True(Shot(me, foe) > plain + 1f, foe.data.health.ToString());
        }

        // ---- THE JOJOLANDS ----

        [Fact]
        public void NovemberRainDownpourFallsOnTheAttacker()
        {
            Start("November Rain");
            Tough(me);
            // Tough keeps the user standing through the foe's hit; the attacker then has up to 3 s
            // to take damage.
            Shot(foe, me);
            Assert.True(RunUntil(() => foe.data.health < 100f, 3f), foe.data.health.ToString());
        }

        [Fact]
        public void SmoothOperatorsSendPartOfAHitIntoTheFloor()
        {
            Start("Smooth Operators");
            float taken = Shot(foe, me);
            // The value must be above 0 and below 50, so the hit lands but part of it is diverted.
            Assert.True(taken > 0f && taken < 50f, taken.ToString());
        }

        [Fact]
        public void TheHustleSoaksABullet()
        {
            Start("The Hustle");
            float taken = Shot(foe, me);
            // Any value below 54 passes, including zero.
            Assert.True(taken < 54f, taken.ToString());
        }

        [Fact]
        public void TheMattekudasaiBlockWireYanksTheUserToTheFoe()
        {
            Start("THE MATTEKUDASAI");
            Host.Block(me); Frames.Run(0.4f);
            // After 0.4 s the user must have moved past x = -3.
            Assert.True(me.transform.position.x > -3f, me.transform.position.ToString());
        }

        [Fact]
        public void BigMouthStrikesSandSkinHalvesABigHit()
        {
            Start("Big Mouth Strikes");
            float taken = Shot(foe, me);
            // The value must be above 0 and below 40, so the hit still lands but is reduced.
            Assert.True(taken > 0f && taken < 40f, taken.ToString());
        }

        // ---- the rules the Stone Ocean cards rest on ----

        /// <summary>Frog Rain and the fog hurt through SoNet.Damage (a block stops it); Kiss and C-Moon through TrueDamage (it doesn't).</summary>
        [Fact]
        public void SoNetDamageRespectsABlockButTrueDamageDoesNot()
        {
            // BattleStart is called without Start, so no card is active and only SoNet's own
            // checks decide the outcome.
            Host.BattleStart();
            Host.Block(foe);
            SoNet.Damage(me, foe, Vector2.right, 20f);
            // Health stays at 100 because the foe is blocking when Damage is called.
            Assert.Equal(100f, foe.data.health);
            SoNet.TrueDamage(foe, me, Vector2.right, 20f);
            // The same 20 lowers health from 100 to 80 during the block.
            Assert.Equal(80f, foe.data.health);
        }

        /// <summary>Launches spare a blocker unless told (the gale is), add when not replacing (the gale), and the
        /// three-argument form replaces the motion (Diver Down, Stone Free's yank, C-Moon's wave lift even a falling foe).</summary>
        [Fact]
        public void SoNetLaunchSparesABlockerAddsOrReplaces()
        {
            Host.BattleStart();
            var vel = foe.data.playerVel;
            // V reads the velocity through SoNet.VelocityField by reflection, so each assert sees
            // the exact vector after a call.
            Vector2 V() => (Vector2)SoNet.VelocityField.GetValue(vel);
            Host.Block(foe);
            SoNet.VelocityField.SetValue(vel, new Vector2(0f, 4f));
            // While blocking, the default launch leaves (0, 4) untouched.
            SoNet.Launch(foe, new Vector2(10f, 0f), 0.2f);
            Assert.Equal(new Vector2(0f, 4f), V());
            // Extra arguments false and true make the launch apply to the blocker and add to the
            // motion: (0, 4) + (10, 0) = (10, 4).
            SoNet.Launch(foe, new Vector2(10f, 0f), 0.2f, false, true);
            Assert.Equal(new Vector2(10f, 4f), V());
            // 0.4 s pass first, so the final launch is checked on a foe no longer spared by that
            // block.
            Frames.Run(0.4f);
            SoNet.VelocityField.SetValue(vel, new Vector2(0f, -30f));
            // Starting from a fall of (0, -30), the three-argument form replaces the velocity with
            // exactly (0, 4) and sets flyingFor to at least 0.5.
            SoNet.Launch(foe, new Vector2(0f, 4f), 0.5f);
            Assert.Equal(new Vector2(0f, 4f), V());
            Assert.True(foe.data.healthHandler.flyingFor >= 0.5f);
        }

        /// <summary>Battle start rearms each copy through SoRegistry: the rainbow, on its 6 s cooldown, is ready again.</summary>
        [Fact]
        public void BattleStartRearmsHeavyWeatherThroughTheRegistry()
        {
            Start("Weather Report", "Heavy Weather");
            // The rainbow is detected by a scene object named SV_SoRainbow.
            bool Rainbow() => Host.Objects().Any(g => g.name == "SV_SoRainbow");
            Host.Block(me);
            Assert.True(Rainbow());
            // Only 4.1 s pass, so the rainbow is gone while its 6 s cooldown is still running.
            Frames.Run(4.1f);
            Assert.False(Rainbow());
            // A second BattleStart rearms the card, so the next block brings the rainbow back
            // before the cooldown would have ended.
            Host.BattleStart();
            Host.Block(me);
            Assert.True(Rainbow());
        }
    }
}
