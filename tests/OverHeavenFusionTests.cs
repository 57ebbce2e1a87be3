/*
 * Checks the Over Heaven and Stand Fusion cards in live rounds. Each test picks cards for me,
 * starts the battle, then drives aiming, shooting, blocking and jumping through Host and advances
 * time with Frames. Start and Shot hide the base class helpers of the same names. Start adds a
 * one-second wait after battle start, and Shot measures one shot as the target's drop in health
 * after a wait. Expected numbers are built from the sections' config values (OhCfg, SfCfg, DiCfg),
 * so they follow changes to those settings.
 */
using Example;
using StandverseCards.Core;
using StandverseCards.Sections.Diamond;
using StandverseCards.Sections.OverHeaven;
using StandverseCards.Sections.StandFusion;
using UnityEngine;
using Xunit;

namespace StandverseCards.Tests
{
    public class OverHeavenFusionTests : RoundTest
    {
        new void Start(params string[] cards)
        {
            // The card name is the assertion message, so a failed pick names the card.
            foreach (var c in cards) Assert.True(Host.Pick(me, c), c);
            Host.BattleStart();
            Frames.Run(1f);
        }

        // Damage one shot from a player deals to the other.
        new static float Shot(Player from, Player to, float wait = 0.5f)
        {
            // Health is read before aiming, so anything that happens during the wait counts toward
            // the result.
            float h = to.data.health;
            Host.Aim(from, to);
            Host.Shoot(from);
            Frames.Run(wait);
            // A cancelled or reflected hit gives 0, and a heal during the wait would give a
            // negative value.
            return h - to.data.health;
        }

        static void Near(Player p, float x) => p.transform.position = new Vector3(x, 0.5f, 0f);

        [Fact]
        public void StandArrowArmsAGoldenArrowThatHitsHarder()
        {
            Start("Stand Arrow");
            Tough(foe);
            Assert.True(StandGun.IsArmed(me, OhShots.ArrowKind));
            // This first shot is the armed golden arrow, and it is no longer armed afterwards.
            float arrow = Shot(me, foe);
            Assert.False(StandGun.IsArmed(me, OhShots.ArrowKind));
            // Restores full health so the plain shot starts from the same point.
            foe.data.health = foe.data.maxHealth;
            float plain = Shot(me, foe);
            // The arrow must beat the plain shot by more than 30%; for example, a plain shot of 20
            // needs an arrow above 26.
            Assert.True(plain > 0f && arrow > plain * 1.3f, $"arrow {arrow}, plain {plain}");
        }

        [Fact]
        public void GoldExperienceRequiemReturnsAHitToZero()
        {
            Start("Gold Experience", "Stand Arrow", "Gold Experience Requiem");
            Frames.Run(2.5f);
            // The foe's spot before being moved next to me; the check below expects the hit to
            // send the foe back near it.
            Vector2 was = foe.transform.position;
            Near(foe, 2f);
            Frames.Run(0.3f);
            // The foe's shot deals no damage, and the foe ends within one unit of its earlier
            // spot.
            Assert.Equal(0f, Shot(foe, me));
            Assert.True(Vector2.Distance(foe.transform.position, was) < 1f, foe.transform.position.ToString());
        }

        [Fact]
        public void SilverChariotRequiemSwapsPlacesOnBlock()
        {
            Start("Silver Chariot", "Stand Arrow", "Silver Chariot Requiem");
            float mine = me.transform.position.x, theirs = foe.transform.position.x;
            Host.Block(me);
            Frames.Run(0.2f);
            // Each player must end within 0.5 units on x of where the other started.
            Assert.True(Mathf.Abs(me.transform.position.x - theirs) < 0.5f && Mathf.Abs(foe.transform.position.x - mine) < 0.5f);
        }

        [Fact]
        public void BitesTheDustCancelsAKillingBlowAndBombsTheKiller()
        {
            Start("Killer Queen", "Stand Arrow", "Bites the Dust");
            Frames.Run(2f);
            // At 10 health the foe's next shot would be lethal.
            me.data.health = 10f;
            Shot(foe, me);
            Assert.False(me.data.dead);
            // The lethal hit is cancelled, and health ends at least half of max.
            Assert.True(me.data.health >= me.data.maxHealth * 0.5f);
            float h = foe.data.health;
            Frames.Run(2f);
            // Two seconds later the killer has lost more than 40 health.
            Assert.True(foe.data.health < h - 40f, $"{h} -> {foe.data.health}");
        }

        [Fact]
        public void TheWorldOverHeavenStopsTimeAndPunches()
        {
            Start("The World", "Stand Arrow", "The World Over Heaven");
            Near(foe, 2f);
            Host.Block(me);
            // The freeze holds straight after the block, before any frame runs.
            Assert.True(TimeStop.IsFrozen(foe));
            Frames.Run(3.5f);
            // After 3.5 s the foe has lost at least the configured punch damage.
            Assert.True(foe.data.health <= foe.data.maxHealth - OhCfg.TwPunch.Value, foe.data.health.ToString());
        }

        [Fact]
        public void MadeInHeavenAcceleratesOnBlockThenRestores()
        {
            Start("Whitesnake", "Stand Arrow", "Made in Heaven");
            var gun = me.data.weaponHandler.gun;
            float rate = gun.attackSpeed, move = me.data.stats.movementSpeed;
            Host.Block(me);
            // Blocking halves attackSpeed and multiplies movement speed by 1.8; after 4 s the
            // gun's attackSpeed is back to its old value.
            Assert.Equal(rate * 0.5f, gun.attackSpeed, 3);
            Assert.Equal(move * 1.8f, me.data.stats.movementSpeed, 3);
            Frames.Run(4f);
            Assert.Equal(rate, gun.attackSpeed, 3);
        }

        [Fact]
        public void TuskAct4FireAndBlockCastsTheInfiniteRotation()
        {
            Start("Tusk Act 1", "Stand Arrow", "Golden Spin", "Tusk Act 4");
            Near(foe, 0f);
            Frames.Run(3.5f);
            Host.Aim(me, foe);
            Tough(foe);
            // Fire and block held in the same press cast the rotation.
            Host.Press(me, i => { i.holdShoot = true; i.holdShield = true; });
            Frames.Run(2.5f);
            Assert.True(OhRotations.IsTrapped(foe));
            float h = foe.data.health;
            Frames.Run(1f);
            // A trapped foe keeps losing health over the next second.
            Assert.True(foe.data.health < h, $"{h} -> {foe.data.health}");
        }

        [Fact]
        public void LoveTrainSendsAHitBackAtItsDealer()
        {
            Start("D4C", "Stand Arrow", "Saint's Corpse", "D4C Love Train");
            Host.Block(me);
            Assert.True(OhLoveTrainEffect.IsActive(me));
            Frames.Run(0.5f);
            float h = foe.data.health;
            // While the train is active, the foe's shot deals nothing to me and the foe itself
            // loses more than 40.
            Assert.Equal(0f, Shot(foe, me));
            Assert.True(foe.data.health < h - 40f, $"{h} -> {foe.data.health}");
        }

        [Fact]
        public void SaintsCorpseSharesAHitBetweenTrainsAndNoTrainStartsRightAfterAPoint()
        {
            Start("D4C", "Stand Arrow", "Saint's Corpse", "D4C Love Train");
            float h = foe.data.health;
            // Without an active train a hit is split, and sent / (taken + sent) must equal
            // LtPassive to two decimals; with a share of 0.5 and 10 taken, 10 is sent.
            float taken = Shot(foe, me), sent = h - foe.data.health;
            Assert.True(taken > 0f && sent > 0f);
            Assert.Equal(OhCfg.LtPassive.Value, sent / (taken + sent), 2);
            // Right after a point ends, blocking must not start the train.
            Host.PointEnd();
            Host.Block(me);
            Assert.False(OhLoveTrainEffect.IsActive(me));
        }

        [Fact]
        public void ZaWarudoStopwatchStopsTimeAndTurnsEnemyBulletsIntoKnives()
        {
            Start("The World", "Za Warudo Stopwatch");
            Near(foe, 4f);
            Tough(foe);
            Host.Aim(foe, me);
            Host.Shoot(foe);
            // The foe fires first, and 0.05 s later my block stops time with the bullet in flight.
            Frames.Run(0.05f);
            Host.Block(me);
            Assert.True(TimeStop.IsFrozen(foe));
            Frames.Run(6f);
            Assert.Equal(me.data.maxHealth, me.data.health);
            // The foe loses at least one knife's damage from 1000.
            Assert.True(foe.data.health <= 1000f - SfCfg.ZwKnifeDamage.Value, foe.data.health.ToString());
        }

        [Fact]
        public void OraKamehamehaBarrageChargesKiShots()
        {
            Start("Star Platinum", "Ora Kamehameha");
            Near(foe, -4f);
            Tough(foe);
            Host.Aim(me, foe);
            Host.Block(me);
            Frames.Run(1.5f);
            // Over 1.5 s the barrage must do more than ten hits of the configured damage, and ki
            // shots are armed afterwards.
            Assert.True(foe.data.health < 1000f - 10 * SfCfg.OkDamagePerHit.Value, foe.data.health.ToString());
            Assert.True(StandGun.IsArmed(me, SfOraKameEffect.KiKind));
        }

        [Fact]
        public void ThermalFirstBombDetonatesItsChargesOnBlock()
        {
            Start("Killer Queen", "Thermal First Bomb");
            Tough(foe);
            // The first shot plants a charge on the foe.
            Shot(me, foe);
            float h = foe.data.health;
            Host.Block(me);
            Frames.Run(0.3f);
            // Detonation deals at least Killer Queen's damage plus one charge, with 1 of slack.
            Assert.True(h - foe.data.health >= DiCfg.KqDamage.Value + SfCfg.TbDamagePerCharge.Value - 1f, $"{h} -> {foe.data.health}");
        }

        [Fact]
        public void SerratedNailSpinRipsAtAFullStack()
        {
            Start("Tusk Act 1", "Serrated Nail Spin");
            Tough(foe);
            float first = Shot(me, foe, 0.6f);
            // Shots two to four build the stack, so the fifth shot is the rip.
            for (int i = 0; i < 3; i++) Shot(me, foe, 0.6f);
            float fifth = Shot(me, foe, 0.6f);
            Assert.True(fifth > first + SfCfg.SnRipDamage.Value - 1f, $"{first} {fifth}");
        }

        [Fact]
        public void BlackFlameAnkhBurnsMaxHealth()
        {
            Start("Magician's Red", "Black Flame Ankh");
            Tough(foe);
            Assert.True(StandGun.IsArmed(me, SfBlackAnkhEffect.AnkhKind));
            Shot(me, foe, 0.3f);
            float h = foe.data.health;
            Frames.Run(3f);
            // Over 3 s after the shot, the burn removes at least 120 more health.
            Assert.True(h - foe.data.health >= 120f, $"{h} -> {foe.data.health}");
        }

        [Fact]
        public void LifeTransfigurationBloomsOnTheLastSeed()
        {
            Start("Gold Experience", "Life Transfiguration");
            Tough(foe);
            // Health below max leaves room to see the bloom heal.
            me.data.health = 50f;
            float first = Shot(me, foe);
            Shot(me, foe);
            float third = Shot(me, foe);
            // The third shot is the bloom: it adds its damage to the first shot's and heals me by
            // its configured amount, each with 1 of slack.
            Assert.True(third > first + SfCfg.LtBloomDamage.Value - 1f, $"{first} {third}");
            Assert.True(me.data.health >= 50f + SfCfg.LtBloomHeal.Value - 1f, me.data.health.ToString());
        }

        [Fact]
        public void FourfoldJackpotLuckyHitRefillsTheGun()
        {
            Start("Tetraphobia", "Fourfold Jackpot");
            Tough(foe);
            var ammo = me.data.weaponHandler.gun.GetComponentInChildren<GunAmmo>();
            for (int i = 0; i < 3; i++) Shot(me, foe);
            // After three shots and a reload, the lucky shot must be armed one frame later.
            ammo.ReloadAmmo();
            Frames.Step();
            Assert.True(StandGun.IsArmed(me, Sections.GoldenWind.GwTetraphobia.LuckyKind));
            Shot(me, foe);
            // Firing the lucky shot leaves the magazine full.
            Assert.Equal(ammo.maxAmmo, ammo.currentAmmo);
        }

        [Fact]
        public void KyberRapierAirJumpLungesThroughTheFoe()
        {
            Start("Silver Chariot", "Kyber Rapier");
            Near(foe, 0f);
            Tough(foe);
            Host.Jump(me);
            Frames.Run(0.2f);
            Host.Aim(me, foe);
            // A second jump in the air, aimed at the foe standing at x 0, lunges past it and hits
            // at least twice.
            Host.Jump(me);
            Frames.Run(1f);
            Assert.True(me.transform.position.x > 0f && foe.data.health <= 1000f - 2 * SfCfg.KrDamagePerHit.Value, foe.data.health.ToString());
        }

        [Fact]
        public void RivenDiscStealsAGunStat()
        {
            Start("Whitesnake", "Riven Disc");
            Assert.True(StandGun.IsArmed(me, SfRivenEffect.DiscKind));
            Shot(me, foe);
            // The shot gives me the riven buff and marks the foe as stolen from.
            Assert.True(SfGunBuff.Has(me, "riven") && SfGunBuff.Has(foe, "riven_stolen"));
        }

        [Fact]
        public void LifeFiberStringStitchesAFoeInLine()
        {
            Start("Stone Free", "Life Fiber String");
            Near(foe, 2f);
            me.data.health = 50f;
            Host.Aim(me, foe);
            Host.Block(me);
            Frames.Run(0.2f);
            Assert.True(foe.data.health <= foe.data.maxHealth - SfCfg.LfDamage.Value, foe.data.health.ToString());
            Assert.True(me.data.health >= 50f + SfCfg.LfDamage.Value * 0.5f - 1f, me.data.health.ToString());
        }
    }
}
