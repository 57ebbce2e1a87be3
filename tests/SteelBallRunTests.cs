/*
 * Checks each STEEL BALL RUN card in its own round, picked with the cards of its gate through
 * Start, which leaves the foe where the round put it. Fire aims at the other player, shoots and
 * waits; FireAtFloor uses up a trigger pull without hitting anyone, so the cards that count shots
 * reach their third or fourth shot with the earlier ones spent. Count and All find scene objects
 * by name or by component type, and RunUntil polls frame by frame up to a time limit. Health is
 * checked against a full 100 and against Plain, so a shot dealing more or less than a plain one
 * shows the card at work.
 */
using System.Linq;
using Example;
using StandverseCards.Sections.SteelBallRun;
using UnityEngine;
using Xunit;

namespace StandverseCards.Tests
{
    /// <summary>STEEL BALL RUN: one test a card (picked with its gate's cards), plus the needle-kind decoding.</summary>
    public class SteelBallRunTests : RoundTest
    {
        /// <summary>
        /// Used as the baseline: a plain hit leaves 100 - 55 = 45, which Mandom asserts exactly.
        /// </summary>
        const float Plain = 55f;   // a plain shot's damage

        void Fire(Player p, float wait = 0.5f)
        {
            // The aim is renewed before each shot since either player may have moved; a wait of 0
            // leaves the timing to the RunUntil that follows.
            Host.Aim(p, p == me ? foe : me);
            Host.Shoot(p);
            Frames.Run(wait);
        }

        /// <summary>Shoots into the floor just ahead: a trigger pull (and a landed bullet) that hits no one.</summary>
        void FireAtFloor()
        {
            // Points mostly down and a little right, so the bullet lands in the floor just ahead
            // of me.
            me.data.input.holdAim = new Vector3(0.3f, -1f, 0f);
            Host.Shoot(me);
            Frames.Run(0.5f);
        }

        /// <summary>
        /// Object here is UnityEngine.Object, so the search is over Unity objects of that type.
        /// </summary>
        static T[] All<T>() where T : Object => Object.FindObjectsOfType<T>();
        /// <summary>
        /// Counts by exact object name, so only the mod's named objects match.
        /// </summary>
        static int Count(string name) => Host.Objects().Count(g => g.name == name);

        // ---- Tusk and the Spin ----

        [Fact]
        public void TuskAct1NailKeepsDrillingAfterTheHit()
        {
            Start("Tusk Act 1");
            Fire(me, 0.2f);
            float hit = foe.data.health;
            // The health at 0.2 s is taken as the nail's hit; another 2 s must take it lower
            // still.
            Assert.True(hit < 100f);
            Frames.Run(2f);
            Assert.True(foe.data.health < hit, $"drill: {hit} -> {foe.data.health}");
        }

        [Fact]
        public void TuskAct2NailInTheFloorOpensAHoleThatCrawlsToTheFoe()
        {
            Start("Tusk Act 1", "Tusk Act 2");
            // A map's ground under the floor line, for the hole to crawl along.
            var ground = new GameObject("Ground");
            // A 40 by 1 box centred at y -0.5 has its top at y 0 and spans x -20 to 20, so the
            // floor shot lands on it.
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.AddComponent<BoxCollider2D>().size = new Vector2(40f, 1f);
            FireAtFloor();
            Assert.True(RunUntil(() => foe.data.health < 100f, 4f), "the spin hole reached the foe");
        }

        [Fact]
        public void TuskAct3BlockEntersTheSpinVoidAndBurstsOut()
        {
            Start("Tusk Act 1", "Tusk Act 2", "Tusk Act 3");
            Host.Block(me);
            // Exactly one void has to appear within 0.5 s and be gone within 4 s, before the
            // damage check.
            Assert.True(RunUntil(() => Count("SV_SbVoid") == 1, 0.5f), "spin void");
            Assert.True(RunUntil(() => Count("SV_SbVoid") == 0, 4f), "burst out");
            Assert.True(RunUntil(() => foe.data.health < 100f, 4f), "burst nails / spin hole reach the foe");
        }

        [Fact]
        public void WreckingBallBlockHurlsABallThatHitsTheFoe()
        {
            Start("Golden Spin", "Wrecking Ball");
            Host.Block(me);
            Assert.True(RunUntil(() => foe.data.health < 100f, 2f));
        }

        [Fact]
        public void GoldenSpinThirdShotIsASteelBallThatLocksTheFoe()
        {
            Start("Golden Spin");
            Tough(foe);
            // Tough keeps the foe alive; the two floor shots use up the count so the third, at the
            // foe, is the special one, and it has to stun within 1 s.
            FireAtFloor(); FireAtFloor();
            Fire(me, 0f);
            Assert.True(RunUntil(() => foe.data.isStunned, 1f), "spin lock");
        }

        [Fact]
        public void GoldenRotationThirdShotIsAGoldenNailThatBoresThroughWalls()
        {
            Start("Tusk Act 1", "Golden Spin", "Golden Rotation");
            Tough(foe);
            FireAtFloor(); FireAtFloor();
            Fire(me, 0f);
            // Single throws unless exactly one of my bullets is left, so both floor shots' bullets
            // must be gone after their 0.5 s waits.
            var nail = All<ProjectileHit>().Single(h => h.ownPlayer == me);
            Assert.Equal(SbSpin.GoldenRotationKind, Core.StandGun.KindOf(nail.gameObject));
            var ray = nail.GetComponent<RayCastTrail>();
            // The trail's mask must equal its ignoreWallsMask, so its raycast uses the mask that
            // skips walls.
            Assert.Equal(ray.ignoreWallsMask, ray.mask);
            Assert.True(RunUntil(() => foe.data.isStunned, 1f), "spin lock");
        }

        [Fact]
        public void BallBreakerThirdShotSilencesAndLocksTheBlock()
        {
            Start("Golden Spin", "Ball Breaker");
            Tough(foe);
            FireAtFloor(); FireAtFloor();
            Fire(me, 0f);
            Assert.True(RunUntil(() => foe.data.isSilenced, 1f), "silenced");
            // Besides the silence, the foe's block has to be left on cooldown.
            Assert.True(foe.data.block.IsOnCD());
        }

        [Fact]
        public void TubularBellsThirdShotIsABalloonThatPopsIntoNeedles()
        {
            Start("Tubular Bells");
            FireAtFloor(); FireAtFloor();
            Fire(me, 0f);
            // Needle orbs have to appear within 2 s of the third shot.
            Assert.True(RunUntil(() => All<SbNeedleOrb>().Length > 0, 2f), "needles");
        }

        // ---- D4C and its cards ----

        [Fact]
        public void D4CBlockPlantsAFlagAndTheNextBlockHopsToIt()
        {
            Start("D4C");
            Host.Block(me);
            // The flag has to exist right after the block, with no frame run; my position then is
            // kept as the flag's spot.
            Assert.Equal(1, Count("SV_SbD4CFlag"));
            Vector3 flag = me.transform.position;
            me.transform.position = new Vector3(-1f, 0.5f, 0f);
            Frames.Run(4.1f);
            Host.Block(me);
            Frames.Run(0.2f);
            Assert.True(Vector2.Distance(me.transform.position, flag) < 1.5f, "hopped to " + me.transform.position);
        }

        [Fact]
        public void AnotherWorldsYouHitDragsOutTheFoesParallelSelf()
        {
            Start("D4C", "Another World's You");
            Fire(me, 0.2f);
            // One clone exists 0.2 s after the hit, and the foe has to be pulled below x 5 within
            // 1.5 s.
            Assert.Equal(1, Count("SV_SbPwClone"));
            Assert.True(RunUntil(() => foe.transform.position.x < 5f, 1.5f), "pulled to " + foe.transform.position);
        }

        [Fact]
        public void NextValentineTheNextYouTakesOverAKillingBlow()
        {
            Start("D4C", "Next Valentine");
            me.data.health = 20f;
            Fire(foe);
            Assert.False(me.data.dead);
            Assert.Equal(me.data.maxHealth, me.data.health);
        }

        [Fact]
        public void ParallelCrossfireFourthShotTheDoubleFiresFromBehindTheFoe()
        {
            Start("D4C", "Parallel Crossfire");
            // Three floor shots, a 1.5 s pause and a fourth: the foe is never aimed at, so any
            // damage comes from the Double.
            FireAtFloor(); FireAtFloor(); FireAtFloor();
            Frames.Run(1.5f);
            FireAtFloor();
            Assert.True(RunUntil(() => foe.data.health < 100f, 2f), "the Double's shot");
        }

        // ---- Part 7 Stands ----

        [Fact]
        public void ScaryMonstersBlockPouncesAlongTheAim()
        {
            Start("Scary Monsters");
            Host.Block(me);
            Frames.Run(0.5f);
            // The block alone has to carry me right of x 0 within 0.5 s.
            Assert.True(me.transform.position.x > 0f, "pounced to " + me.transform.position);
        }

        [Fact]
        public void MandomDoubleTapRewindsEveryoneAndHealth()
        {
            Start("Mandom");
            Frames.Run(0.3f);
            Fire(foe);
            // After the foe's hit, exactly 45 is left; a double tap 0.1 s apart must restore 100
            // and leave the foe's x at 6 to one decimal.
            Assert.Equal(100f - Plain, me.data.health);
            Host.Block(me); Frames.Run(0.1f); Host.Block(me);
            Frames.Run(0.1f);
            Assert.Equal(100f, me.data.health);
            Assert.Equal(6f, foe.transform.position.x, 1);
        }

        [Fact]
        public void CreamStarterSprayCutsTheFoeAndMendsYouAndBlockSealsWounds()
        {
            Start("Cream Starter");
            // The foe hits me first so there is health to mend; holdShoot is held for 0.6 s to
            // spray the foe moved to x -1.
            Fire(foe);
            float hurt = me.data.health;
            foe.transform.position = new Vector3(-1f, 0.5f, 0f);   // in the spray's reach
            Host.Aim(me, foe);
            me.data.input.holdShoot = true;
            Frames.Run(0.6f);
            me.data.input.holdShoot = false;
            Assert.True(foe.data.health < 100f, "sprayed: " + foe.data.health);
            Assert.True(me.data.health > hurt, $"mended: {hurt} -> {me.data.health}");
            hurt = me.data.health;
            // A block after the spray must raise my health again within 0.5 s.
            Host.Block(me);
            Frames.Run(0.5f);
            Assert.True(me.data.health > hurt, $"sealed: {hurt} -> {me.data.health}");
        }

        [Fact]
        public void TwentiethCenturyBoyArmourTakesNoDamage()
        {
            Start("20th Century Boy");
            Host.Block(me);
            // The armour gets 0.35 s before the foe's shot, and my health must stay exactly 100.
            Frames.Run(0.35f);
            Fire(foe);
            Assert.Equal(100f, me.data.health);
        }

        [Fact]
        public void CatchTheRainbowAirJumpBecomesRainThatCutsNearFoes()
        {
            Start("Catch the Rainbow");
            foe.transform.position = new Vector3(-2f, 0.5f, 0f);
            // Two jumps 0.2 s apart; the rain object must exist straight after the second, and the
            // foe at x -2 is hurt within 1 s.
            Host.Jump(me); Frames.Run(0.2f); Host.Jump(me);
            Assert.Equal(1, Count("SV_SbRain"));
            Frames.Run(1f);
            Assert.True(foe.data.health < 100f);
        }

        [Fact]
        public void HeyYaHitOnlyGrazesAndArmsALuckyShot()
        {
            Start("Hey Ya!");
            var chance = SbP7Cfg.HyChance.Value;
            // The chance is forced to 1 for the foe's shot only and put back in finally, even if
            // the shot throws.
            SbP7Cfg.HyChance.Value = 1f;
            try { Fire(foe); } finally { SbP7Cfg.HyChance.Value = chance; }
            // A graze leaves more than 45; my lucky shot then has to take the foe below 45.
            Assert.True(me.data.health > 100f - Plain, "grazed: " + me.data.health);
            Fire(me);
            Assert.True(foe.data.health < 100f - Plain, "lucky: " + foe.data.health);
        }

        [Fact]
        public void TheWorldDiegoStopsTimeAndItsKnivesCutTheFrozenFoe()
        {
            Start("The World (Diego)");
            foe.transform.position = new Vector3(-1f, 0.5f, 0f);   // in reach of the middle knives
            Host.Block(me);
            Frames.Run(0.2f);
            // The foe's position 0.2 s into the stop must not change at all despite its jump.
            Vector3 at = foe.transform.position;
            Host.Jump(foe);
            Frames.Run(0.5f);
            Assert.Equal(at, foe.transform.position);
            Assert.True(RunUntil(() => foe.data.health < 100f, 4f), "knives");
        }

        [Fact]
        public void ChocolateDiscoBlockWarpsEnemyBulletsAboveTheirShooter()
        {
            Start("Chocolate Disco");
            // The foe's bullet is in flight for 0.1 s before my block; my health must be 100 both
            // right away and after the drops fall.
            Host.Shoot(foe);
            Frames.Run(0.1f);
            Host.Block(me);
            Assert.Equal(100f, me.data.health);
            Assert.True(RunUntil(() => foe.data.health < 100f, 2f), "drops fell on the shooter");
            Assert.Equal(100f, me.data.health);
        }

        // ---- the other Steel Ball Run Stands ----

        [Fact]
        public void OhLonesomeMeBlockLassosTheFoeAndReelsItIn()
        {
            Start("Oh! Lonesome Me");
            Host.Block(me);
            Frames.Run(1f);
            Assert.True(foe.data.health < 100f);
            // The lasso has to hurt the foe and reel it left of x 0 within one second.
            Assert.True(foe.transform.position.x < 0f, "reeled to " + foe.transform.position);
        }

        [Fact]
        public void InASilentWaySoundsGoOffWhenTheFoeTouchesThem()
        {
            Start("In a Silent Way");
            foe.transform.position = new Vector3(-2f, 0.5f, 0f);
            Host.Aim(me, foe);
            Host.Block(me);
            // Three sound objects must be laid right after the block, with no frame run.
            Assert.Equal(3, Count("SV_SbSound"));
            Assert.True(RunUntil(() => foe.data.health < 100f, 2f));
        }

        [Fact]
        public void WiredBlockDropsHooksThatHaulTheFoeUp()
        {
            Start("Wired");
            Host.Block(me);
            // Hooks must lift the foe above y 2 within one second and hurt it.
            Assert.True(RunUntil(() => foe.transform.position.y > 2f, 1f), "hauled to " + foe.transform.position);
            Assert.True(foe.data.health < 100f);
        }

        [Fact]
        public void TombOfTheBoomHitMagnetisesAndBlockSendsIronShards()
        {
            Start("Tomb of the Boom");
            Fire(me);
            // The health after the magnetising hit is kept, so the shards must lower it further
            // within one second.
            float hit = foe.data.health;
            Host.Block(me);
            Assert.True(RunUntil(() => foe.data.health < hit, 1f), "shards");
        }

        [Fact]
        public void ListenToMyRhythmThirdBulletSticksAPinThatBlowsWhenTheFoeMoves()
        {
            Start("Listen to My Rhythm");
            // Two floor shots, then the third hits the foe; its jump is the movement that has to
            // set the pin off within one second.
            FireAtFloor(); FireAtFloor();
            Fire(me);
            float hit = foe.data.health;
            Assert.True(hit < 100f);
            Host.Jump(foe);
            Assert.True(RunUntil(() => foe.data.health < hit, 1f), "boom");
        }

        [Fact]
        public void SaintsCorpsePartPickedUpRaisesShotDamage()
        {
            Start("Mandom", "Saint's Corpse");
            // A part must appear within 5 s; moving me onto it has to pick it up within 0.5 s.
            Assert.True(RunUntil(() => Count("SV_SbRelic") == 1, 5f), "a part appears");
            me.transform.position = GameObject.Find("SV_SbRelic").transform.position;
            try
            {
                Assert.True(RunUntil(() => Count("SV_SbRelic") == 0, 0.5f), "picked up");
                Fire(me);
                // The game-end hook runs in finally whether or not the asserts pass.
                Assert.True(foe.data.health < 100f - Plain, "stronger shot: " + foe.data.health);
            }
            finally { Host.Hook(UnboundLib.GameModes.GameModeHooks.HookGameEnd); }
        }

        // ---- Gyro Zeppeli ----

        [Fact]
        public void GyroZeppeliBlockThrowsASteelBallThatSpinsTheFoe()
        {
            Start("Gyro Zeppeli");
            Host.Block(me);
            Assert.True(RunUntil(() => foe.data.health < 100f, 1f));
            // The ball has to hurt the foe within one second and leave it stunned.
            Assert.True(foe.data.isStunned);
        }

        [Fact]
        public void ZeppeliHealingCaughtBallHeals()
        {
            Start("Gyro Zeppeli", "Zeppeli Healing");
            // The foe's shot hurts me first, so the caught ball has room to heal within 3 s.
            Fire(foe);
            float hurt = me.data.health;
            Host.Block(me);
            Assert.True(RunUntil(() => me.data.health > hurt, 3f), "healed");
        }

        [Fact]
        public void SpinRicochetBallBouncesOnToTheNextFoe()
        {
            Start("Gyro Zeppeli", "Spin Ricochet");
            // A third player at x 10 gets one frame to settle; only the ricochet can reach it.
            var third = PlayerAssigner.instance.CreatePlayer(2, new Vector3(10f, 0.5f, 0f));
            Frames.Step();
            Host.Block(me);
            Assert.True(RunUntil(() => third.data.health < 100f, 2f), "ricochet");
        }

        /// <summary>Motes.cs decoded the volley kinds swapped (1 as drops, 2 as knives): Diego's knives
        /// flew as disco drops and Chocolate Disco's drops as knives.</summary>
        [Fact]
        public void NeedleVolleysFlyAsTheirKind()
        {
            // The foe picks Chocolate Disco before Start, so both cards are in play from the first
            // frame.
            Assert.True(Host.Pick(foe, "Chocolate Disco"));
            Start("The World (Diego)");
            Host.Block(me);
            var knives = All<SbNeedleOrb>();
            Assert.NotEmpty(knives);
            // Every orb from my block must have a body of x scale 1.05.
            Assert.All(knives, o => Assert.Equal(1.05f, Body(o).transform.localScale.x));
            Frames.Run(4f);
            // After 4 s my shot goes out and the foe blocks 0.1 s later; every orb found then must
            // have scale 0.7 and a disabled body, so no orb from the first volley may be left.
            Host.Shoot(me);
            Frames.Run(0.1f);
            Host.Block(foe);
            Frames.Step();
            var drops = All<SbNeedleOrb>();
            Assert.NotEmpty(drops);
            Assert.All(drops, o => Assert.Equal(0.7f, Body(o).transform.localScale.x));
            Assert.All(drops, o => Assert.False(Body(o).enabled));
        }

        /// <summary>
        /// Takes the first child renderer whose name ends in OrbBody; First throws if an orb has
        /// none.
        /// </summary>
        static SpriteRenderer Body(SbNeedleOrb o) => o.GetComponentsInChildren<SpriteRenderer>().First(r => r.name.EndsWith("OrbBody"));
    }
}
