/*
 * Round-level checks of machinery shared by many cards: a time stop that freezes a foe and its
 * bullet and then lets both move again, a stand shot whose kind travels from the armed gun to the
 * projectile and its hit, weapon cards that claim the gun and add a hud child, and repeat picks of
 * one card counted as copies. Each test drives the round through Host input calls, advances time
 * with Frames, and only then asserts.
 */
using System.Linq;
using Example;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Sections.GoldenWind;
using StandverseCards.Sections.Stardust;
using StandverseCards.Weapons;
using UnityEngine;
using Xunit;

namespace StandverseCards.Tests
{
    /// <summary>The core's shared machinery as the cards use it.</summary>
    public class CoreTests : RoundTest
    {
        [Fact]
        public void TimeStopFreezesTheFoeAndItsBulletsThenResumes()
        {
            Host.Pick(me, "The World");
            Host.BattleStart();
            Host.Aim(foe, me);
            Host.Shoot(foe);
            Host.Jump(foe);
            Host.Block(me);
            // The short run lets the foe's shot spawn, so exactly one ProjectileHit exists before
            // positions are recorded; Single throws on zero or several.
            Frames.Run(0.1f);
            var bullet = Object.FindObjectsOfType<ProjectileHit>().Single().transform;
            Vector3 foeAt = foe.transform.position, bulletAt = bullet.position;
            Frames.Run(2f);     // past the opening cinematic's hold, inside the stop
            Assert.True(TimeStop.IsFrozen(foe));
            Assert.Equal(foeAt, foe.transform.position);
            Assert.Equal(bulletAt, bullet.position);
            Frames.Run(3f);
            Assert.False(TimeStop.IsFrozen(foe));
            Assert.NotEqual(foeAt, foe.transform.position);
            // The bullet may be destroyed once time resumes; Unity's overloaded == makes a
            // destroyed transform equal null, so either outcome passes.
            Assert.True(bullet == null || bullet.position != bulletAt);
        }

        [Fact]
        public void ArmedStandShotCarriesItsKindToItsHit()
        {
            Start("Magician's Red");
            Frames.Run(0.1f);
            Assert.True(StandGun.IsArmed(me, ScMagiciansRed.CrossfireKind));
            Host.Shoot(me);
            Assert.Equal(ScMagiciansRed.CrossfireKind, StandGun.KindOf(Object.FindObjectsOfType<ProjectileHit>().Single().gameObject));
            Frames.Run(0.6f);
            Assert.True(Lost(foe) > 0f);
            Assert.NotNull(foe.GetComponent<ScFlameFx>());      // the kind's hit set the foe ablaze
        }

        [Fact]
        public void WeaponKitClaimsTheGunAndDrawsItsHud()
        {
            foreach (var card in new[] { "Emperor", "Anubis", "Foo Fighters", "Tusk Act 1", "Tusk Act 4", "Cream Starter", "Beach Boy" })
            {
                var p = Host.NewRound()[0];
                Host.Pick(p, card);
                Host.BattleStart();
                Frames.Run(0.2f);
                // The card name is the assertion message, so a failure names the card that did not
                // claim the gun.
                Assert.True(WeaponKit.IsClaimed(p), card);
                Assert.Contains(p.data.weaponHandler.gun.GetComponentsInChildren<Transform>(), t => t.name == "DalvovikWeaponHud");
            }
        }

        [Fact]
        public void CardCopiesAreCounted()
        {
            Host.Pick(me, "Ladybug Brooch");
            Host.Pick(me, "Ladybug Brooch");
            // Two picks give a count of two while the player still carries a single GwLadybug
            // component.
            Assert.Equal(2, Copies.Of<GwLadybug>(me));
            Assert.Single(me.GetComponents<GwLadybug>());
        }
    }
}
