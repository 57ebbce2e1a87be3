using Example;
using StandverseCards.Core;
using StandverseCards.Sections.OverHeaven;
using UnityEngine;
using Xunit;

namespace StandverseCards.Tests
{
    public class OverHeavenFusionTests : RoundTest
    {
        void Start(params string[] cards)
        {
            foreach (var c in cards) Assert.True(Host.Pick(me, c), c);
            Host.BattleStart();
            Frames.Run(1f);
        }

        // Damage one shot from a player deals to the other.
        static float Shot(Player from, Player to, float wait = 0.5f)
        {
            float h = to.data.health;
            Host.Aim(from, to);
            Host.Shoot(from);
            Frames.Run(wait);
            return h - to.data.health;
        }

        static void Near(Player p, float x) => p.transform.position = new Vector3(x, 0.5f, 0f);

        [Fact]
        public void StandArrowArmsAGoldenArrowThatHitsHarder()
        {
            Start("Stand Arrow");
            Assert.True(StandGun.IsArmed(me, OhShots.ArrowKind));
            float arrow = Shot(me, foe);
            Assert.False(StandGun.IsArmed(me, OhShots.ArrowKind));
            foe.data.health = foe.data.maxHealth;
            float plain = Shot(me, foe);
            Assert.True(plain > 0f && arrow > plain * 1.3f, $"arrow {arrow}, plain {plain}");
        }

        [Fact]
        public void GoldExperienceRequiemReturnsAHitToZero()
        {
            Start("Gold Experience", "Stand Arrow", "Gold Experience Requiem");
            Frames.Run(2.5f);
            Vector2 was = foe.transform.position;
            Near(foe, 2f);
            Frames.Run(0.3f);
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
            Assert.True(Mathf.Abs(me.transform.position.x - theirs) < 0.5f && Mathf.Abs(foe.transform.position.x - mine) < 0.5f);
        }

        [Fact]
        public void BitesTheDustCancelsAKillingBlowAndBombsTheKiller()
        {
            Start("Killer Queen", "Stand Arrow", "Bites the Dust");
            Frames.Run(2f);
            me.data.health = 10f;
            Shot(foe, me);
            Assert.False(me.data.dead);
            Assert.True(me.data.health >= me.data.maxHealth * 0.5f);
            float h = foe.data.health;
            Frames.Run(2f);
            Assert.True(foe.data.health < h - 40f, $"{h} -> {foe.data.health}");
        }

        [Fact]
        public void TheWorldOverHeavenStopsTimeAndPunches()
        {
            Start("The World", "Stand Arrow", "The World Over Heaven");
            Near(foe, 2f);
            Host.Block(me);
            Assert.True(TimeStop.IsFrozen(foe));
            Frames.Run(3.5f);
            Assert.True(foe.data.health <= foe.data.maxHealth - 50f, foe.data.health.ToString());
        }

        [Fact]
        public void MadeInHeavenAcceleratesOnBlockThenRestores()
        {
            Start("Whitesnake", "Stand Arrow", "Made in Heaven");
            var gun = me.data.weaponHandler.gun;
            float rate = gun.attackSpeed, move = me.data.stats.movementSpeed;
            Host.Block(me);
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
            foe.data.maxHealth = foe.data.health = 1000f;
            Host.Press(me, i => { i.holdShoot = true; i.holdShield = true; });
            Frames.Run(2.5f);
            Assert.True(OhRotations.IsTrapped(foe));
            float h = foe.data.health;
            Frames.Run(1f);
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
            Assert.Equal(0f, Shot(foe, me));
            Assert.True(foe.data.health < h - 40f, $"{h} -> {foe.data.health}");
        }
    }
}
