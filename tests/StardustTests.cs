/*
 * Exercises the STARDUST CRUSADERS, Stardust foes and BATTLE TENDENCY cards with one round test
 * each: Start picks the card together with any cards it needs, usually after placing the foe at a
 * given x, then input goes through Host (Block, Shoot, Jump) and Frames advances simulated time.
 * Results are read as health lost via Lost, positions, or status queries such as TimeStop.IsFrozen
 * and ScMove.IsBound. StardustRound adds AimAbove so a shot can leave the straight line to the
 * foe, which lets the bending and off-aim cards prove their effect. Config values a test changes
 * are put back in finally blocks, because the plug-in is loaded once for the whole run and later
 * tests would see the change.
 */
using System.Linq;
using Example;
using StandverseCards.Core;
using StandverseCards.Sections.BattleTendency;
using StandverseCards.Sections.PhantomBlood;
using StandverseCards.Sections.Stardust;
using StandverseCards.Sections.StardustFoes;
using UnityEngine;
using Xunit;

namespace StandverseCards.Tests
{
    /// <summary>Shared round set-up for the STARDUST CRUSADERS, Stardust foes and BATTLE TENDENCY cards.</summary>
    public abstract class StardustRound : RoundTest
    {
        /// <summary>Aims a player off the line to the target by the given height at the target's distance.</summary>
        protected void AimAbove(Player p, Player at, float rise) =>
            p.data.input.holdAim = ((at.transform.position + Vector3.up * rise) - p.transform.position).normalized;
    }

    public class StardustTests : StardustRound
    {
        [Fact]
        public void StarPlatinum_BlockRushesANearFoe()
        {
            // The foe is placed at x -3, close to me, and 1.5 s is left for the rush to reach it.
            Start(-3f, "Star Platinum");
            Host.Block(me);
            Frames.Run(1.5f);
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void TheWorld_BlockStopsTimeThenKnivesLand()
        {
            Start(-1f, "The World");
            // The volume is lowered before the block so the recorded play can be told apart from
            // the default of 1.
            Plugin.SoundVolume.Value = 0.5f;
            try
            {
                Host.Block(me);
                Frames.Run(0.3f);
                // The stop's sound plays on the mod's own sources at the configured volume.
                var stop = GameObject.Find("SV_Sfx").GetComponents<AudioSource>().SelectMany(a => a.played).Where(p => p.clip.name == "Cine_sc_stop").OrderBy(p => p.time).Last();
                // Takes the latest play of the stop clip because the sources keep earlier plays
                // too; the volume must match to 3 decimals.
                Assert.Equal(0.5f, stop.volume, 3);
            }
            finally { Plugin.SoundVolume.Value = 1f; }
            Assert.True(TimeStop.IsFrozen(foe));
            // The result of RunUntil is ignored here: the extra second and the assert below decide
            // whether the freeze ended and the knives hit.
            RunUntil(() => !TimeStop.IsFrozen(foe), 6f);
            Frames.Run(1f);
            Assert.False(TimeStop.IsFrozen(foe));
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void HierophantGreen_ShotAddsEmeraldSplash()
        {
            Start(6f, "Hierophant Green");
            Host.Shoot(me);
            Frames.Run(1f);
            // The threshold sits above the 55 a plain shot deals (Plain in the Steel Ball Run
            // tests), so it is only met with the splash added.
            Assert.True(Lost(foe) > 60f, "lost " + Lost(foe));
        }

        [Fact]
        public void SilverChariot_AirJumpLunges()
        {
            Start(-2f, "Silver Chariot");
            Host.Jump(me);
            Frames.Run(0.2f);
            Host.Aim(me, foe);
            Host.Jump(me);
            Frames.Run(1f);
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void HermitPurple_BlockYanksTheFoe()
        {
            Start(6f, "Hermit Purple");
            Host.Block(me);
            Frames.Run(1f);
            // The foe starts at x 6 and has to end below 5, pulled at least one unit toward me.
            Assert.True(foe.transform.position.x < 5f, "foe at " + foe.transform.position);
        }

        [Fact]
        public void Emperor_BulletsBendToTheFoe()
        {
            Start(6f, "Emperor");
            // Aiming 3 units over the foe means a straight bullet would miss, so any damage shows
            // the bend.
            AimAbove(me, foe, 3f);
            Host.Shoot(me);
            Frames.Run(1.5f);
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void TheFool_SandWallEatsBullets()
        {
            Start(6f, "The Fool");
            Host.Block(me);
            Frames.Run(0.4f);
            Host.Shoot(foe);
            Frames.Run(0.8f);
            Assert.Equal(0f, Lost(me));
        }

        [Fact]
        public void StarFinger_ShotAlsoStabs()
        {
            Start(3f, "Star Platinum", "Star Finger");
            Frames.Run(1f);
            // The aim is taken from the spirit's origin, not my centre, and no frame runs after
            // Shoot, so the stab has to land inside the same call.
            me.data.input.holdAim = (foe.transform.position - (Vector3)ScAim.SpiritOrigin(me, true)).normalized;
            Host.Shoot(me);
            Assert.True(Lost(foe) > 0f, "the stab lands before the bullet");
        }

        [Fact]
        public void PlatinumTheWorld_BlockStopsTimeClosesInAndRushes()
        {
            Start(6f, "Star Platinum", "Platinum: The World");
            Host.Block(me);
            Frames.Run(0.3f);
            Assert.True(TimeStop.IsFrozen(foe));
            Frames.Run(3f);
            Assert.True(me.transform.position.x > -3f, "me at " + me.transform.position);
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void PlatinumTheWorld_RushOpensAlongTheAimHeldWhenTimeStopped()
        {
            // No foe within close-in or rush reach: the rush takes the stop's aim, then follows the live aim.
            Start(8f, "Star Platinum", "Platinum: The World");
            Host.Block(me);
            // The aim is flipped to the left after the block; a spirit facing right shows the rush
            // opened along the aim held at the stop, which pointed at the foe on the right.
            me.data.input.holdAim = new Vector3(-1f, 0f, 0f);
            RunUntil(() => StandRush.IsRushing(me), 6f);
            var spirit = StandSpirit.Of(me);
            Assert.True(StandRush.IsRushing(me));
            Assert.True(spirit.Front.x > spirit.Position.x);
        }

        [Fact]
        public void RoadRoller_AirJumpDropsARoller()
        {
            Start(6f, "The World", "Road Roller");
            Host.Jump(me);
            Frames.Run(0.2f);
            Host.Jump(me);
            Frames.Run(2f);
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void ArmorOff_BelowHalfHealthFiresFaster()
        {
            Start(6f, "Silver Chariot", "Armor Off");
            var gun = me.data.weaponHandler.gun;
            float before = gun.usedCooldown;
            // A plain hit of 55 leaves 45 of 100, below half, which should switch on the faster
            // fire; the cooldown is compared with the one read beforehand.
            Host.Shoot(foe);
            Frames.Run(0.8f);
            Assert.True(me.data.health < me.data.maxHealth / 2f);
            Assert.True(gun.usedCooldown < before, $"{gun.usedCooldown} vs {before}");
        }

        [Fact]
        public void RedBind_BlockBindsAndBurnsTheFoe()
        {
            Start(-2f, "Magician's Red", "Red Bind");
            Host.Block(me);
            Frames.Run(0.3f);
            // The bind has to hold after 0.3 s, and the burn needs another second to show as lost
            // health.
            Assert.True(ScMove.IsBound(foe));
            Frames.Run(1f);
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void CrossfireSpecial_AnkhShotLoosesBindingAnkhs()
        {
            Start(6f, "Magician's Red", "Red Bind", "Crossfire Special");
            // Tough keeps the foe alive, and the orbs must exist straight after Shoot with no
            // frame run.
            Tough(foe);
            Host.Shoot(me);
            Assert.NotEmpty(Object.FindObjectsOfType<ScOrb>());
            Frames.Run(0.5f);
            Assert.True(ScMove.IsBound(foe));
        }

        [Fact]
        public void Burn_ShortBurnDealsItsWholeTotal()
        {
            Start(6f, "Magician's Red");
            Tough(foe);
            // With health set to 1000, the whole 80 over 0.4 s must be gone within one second, to
            // one decimal.
            ScBurn.Apply(me, foe, 80f, 0.4f);
            Frames.Run(1f);
            Assert.Equal(80f, Lost(foe), 1);
        }

        [Fact]
        public void CrossfireFlames_PatchDealsItsWholeDamage()
        {
            Start(6f, "Magician's Red");
            Tough(foe);
            ScFire.FromBullet(me, new GameObject("Ankh"), foe.transform.position);
            Frames.Run(3f);
            // The expected loss is the configured damage times the owner's scale, e.g. 40 × 1.5 =
            // 60, and the 3 s must cover the whole patch.
            Assert.Equal(ScCfg.MrFireDamage.Value * ScNet.Scale(me), Lost(foe), 1);
        }

        [Fact]
        public void RoadRollerDa_TimeStopDropsARollerOnTheFoe()
        {
            Start(6f, "The World", "Road Roller", "Road Roller Da");
            Host.Block(me);
            // After the block the aim points straight up and the test waits 5 s; the loss has to
            // reach at least 55.
            me.data.input.holdAim = Vector3.up;
            Frames.Run(5f);
            Assert.True(Lost(foe) >= 55f, "lost " + Lost(foe));
        }
    }

    public class StardustFoesTests : StardustRound
    {
        [Fact]
        public void Cream_BlockRollsTheVoidThroughTheFoe()
        {
            Start(2f, "Cream");
            var wall = new GameObject("Wall").AddComponent<BoxCollider2D>();
            wall.size = new Vector2(0.5f, 4f);
            wall.transform.position = new Vector3(-3f, 1f, 0f);
            Host.Block(me);
            Frames.Run(1.5f);
            Assert.True(Lost(foe) > 0f);
            Assert.True(me.transform.position.x > -6f);
            // The void carves the wall in its path.
            Assert.False(wall.gameObject.activeSelf);
        }

        [Fact]
        public void Bastet_HitMagnetizesAndLaterShotsCurve()
        {
            Start(6f, "Bastet");
            Host.Shoot(me);
            Frames.Run(1f);
            // The first hit's loss is kept so the second shot, aimed 3 units high, only passes if
            // it adds more.
            float first = Lost(foe);
            Assert.True(first > 0f);
            AimAbove(me, foe, 3f);
            Host.Shoot(me);
            Frames.Run(1.5f);
            Assert.True(Lost(foe) > first);
        }

        [Fact]
        public void Geb_FoeFiringNearbyTakesAWaterClaw()
        {
            Start(6f, "Geb");
            // Only the foe fires here, so any damage it takes comes from the claw.
            Host.Shoot(foe);
            Frames.Run(2f);
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void HangedMan_BlockLeapsAndSlashes()
        {
            Start(2f, "Hanged Man");
            Host.Block(me);
            Frames.Run(1f);
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void Justice_WoundedFoeIsYanked()
        {
            Start(0f, "Justice");
            Host.Shoot(me);
            Frames.Run(0.5f);
            Assert.True(Lost(foe) > 0f);
            Host.Block(me);
            Frames.Run(0.8f);
            // The foe starts at x 0 and has to be dragged left of -1 after my block.
            Assert.True(foe.transform.position.x < -1f, "foe at " + foe.transform.position);
        }

        [Fact]
        public void YellowTemperance_SoaksPartOfAHit()
        {
            Start(6f, "Yellow Temperance");
            Host.Shoot(foe);
            Frames.Run(1f);
            // Some damage must get through, but less than the 55 of a plain shot.
            Assert.InRange(Lost(me), 1f, 54f);
        }

        [Fact]
        public void Anubis_SlashArcCutsANearFoeOffTheAim()
        {
            Start(-2f, "Anubis");
            // Aiming 4 units above the foe at x -2 still has to hurt it through the arc.
            AimAbove(me, foe, 4f);
            Host.Shoot(me);
            Frames.Run(1f);
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void TheSun_ScorchesTheFoeWithoutAShot()
        {
            Start(6f, "The Sun");
            // Nobody shoots; 4 s of the card alone must cost the foe health.
            Frames.Run(4f);
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void TheSun_OwnerDeathEndsTheVampireBurn()
        {
            // The foe picks Stone Mask before Start so it is already holding it when the battle
            // begins; Tough keeps it alive through 2 s of burning.
            Assert.True(Host.Pick(foe, "Stone Mask"));
            Start(6f, "The Sun");
            Tough(foe);
            Frames.Run(2f);
            Assert.True(SxSun.Burning(foe));
            // My death alone must end the foe's burn within 0.5 s.
            me.data.healthHandler.RPCA_Die(Vector2.down);
            Frames.Run(0.5f);
            Assert.False(SxSun.Burning(foe));
        }
    }

    public class BattleTendencyTests : StardustRound
    {
        [Fact]
        public void ClackerVolley_BlockThrowsClackers()
        {
            // Blocking, with no shot, has to cost the foe health within 1.5 s.
            Start(6f, "Clacker Volley");
            Host.Block(me);
            Frames.Run(1.5f);
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void BubbleCutter_ShotReleasesBubbles()
        {
            Start(6f, "Bubble Cutter");
            Host.Shoot(me);
            Frames.Run(1.5f);
            // As with Hierophant Green, the loss has to pass 60, more than the 55 a plain shot
            // gives.
            Assert.True(Lost(foe) > 60f, "lost " + Lost(foe));
        }

        [Fact]
        public void YourNextLineIs_ShotAfterAFoeBlockPiercesIt()
        {
            Start(0f, "Your Next Line Is");
            // The foe blocks first and my shot follows in the same frame, with 0.6 s for it to
            // pierce.
            Host.Block(foe);
            Host.Shoot(me);
            Frames.Run(0.6f);
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void RedStoneOfAja_RippleShotFiresASolarBeam()
        {
            Start(6f, "Hamon Breathing", "Red Stone of Aja");
            Host.Shoot(me);
            // The beam must hurt the foe during the Shoot call itself, with no frame run.
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void DivineSandstorm_DoubleBlockTornadoShreds()
        {
            Start(6f, "Stone Mask", "Divine Sandstorm");
            // Two blocks 0.1 s apart make the double block; the tornado has 2 s to hit.
            Host.Block(me);
            Frames.Run(0.1f);
            Host.Block(me);
            Frames.Run(2f);
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void BoilingBloodVeins_HurtLashesTheAttacker()
        {
            Start(2f, "Stone Mask", "Boiling Blood Veins");
            // The foe's shot hurts me, and the lash must hurt the foe back within 0.6 s.
            Host.Shoot(foe);
            Frames.Run(0.6f);
            Assert.True(Lost(me) > 0f);
            Assert.True(Lost(foe) > 0f);
        }

        [Fact]
        public void ShiningArmBlades_ThirdHitBlinds()
        {
            Start(6f, "Stone Mask", "Shining Arm Blades");
            Tough(foe);
            // Tough lets the foe take three hits; two, 0.6 s apart, must leave it unsilenced and
            // the third silences it within 0.4 s.
            for (int i = 0; i < 2; i++) { Host.Shoot(me); Frames.Run(0.6f); }
            Assert.False(foe.data.isSilenced);
            Host.Shoot(me);
            Frames.Run(0.4f);
            Assert.True(foe.data.isSilenced);
        }

        [Fact]
        public void ClackerBoomerang_CatchRefillsTheBreath()
        {
            Start(6f, "Clacker Volley", "Hamon Breathing", "Clacker Boomerang");
            var breath = me.GetComponent<PbHamonEffect>();
            Host.Shoot(me);
            Frames.Step();
            // One frame after the shot the breath is spent; the block's catch must make it ready
            // again within 1.5 s.
            Assert.False(breath.Ready);
            Host.Block(me);
            Frames.Run(1.5f);
            Assert.True(breath.Ready);
        }

        [Fact]
        public void BubbleLauncher_RippleShotLaunchesABarrage()
        {
            Start(6f, "Bubble Cutter", "Hamon Breathing", "Bubble Launcher");
            Host.Shoot(me);
            // Counted straight after the shot with no frame run; each test starts from a clean
            // scene, so every bubble comes from this barrage.
            Assert.Equal(BtCfg.BlBubbles.Value, Object.FindObjectsOfType<BtBubble>().Length);
        }
    }
}
