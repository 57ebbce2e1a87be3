/*
 * Checks that picking a Stand card raises a sprite figure built from its design, and that the
 * figure moves on its own, follows its owner, plays clips from card actions, draws the deepest
 * Stand of a chain and goes away with its card. Each test picks cards for me, starts the battle,
 * runs frames, then finds the figure by object name through Figure and looks at its child sprite
 * renderers with Named and PartOf. The last test calls ByKey once before reading the private
 * static design table by reflection, so the table is in place first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Example;
using StandverseCards.Core;
using StandverseCards.Stands;
using UnityEngine;
using Xunit;

namespace StandverseCards.Tests
{
    public class StandsTests : RoundTest
    {
        /// <summary>
        /// Returns null when no figure object exists, which the removal checks depend on; if there
        /// were several, only the first would be taken.
        /// </summary>
        static GameObject Figure() => Host.Objects().FirstOrDefault(g => g.name == "SV_StandSpirit");

        /// <summary>
        /// Matches on both the object name and the sprite name and skips parts with no sprite;
        /// First throws if no part carries that sprite, which fails the test.
        /// </summary>
        static Transform PartOf(GameObject root, string sprite) =>
            root.GetComponentsInChildren<SpriteRenderer>().First(r => r.name == "SV_StandPart" && r.sprite != null && r.sprite.name == sprite).transform;

        /// <summary>
        /// Passing true counts inactive renderers as well, so a hidden part still counts toward the
        /// design totals.
        /// </summary>
        static int Named(GameObject root, string name) => root.GetComponentsInChildren<SpriteRenderer>(true).Count(r => r.name == name);

        [Fact]
        public void PickedStandShowsItsDesignedFigureThatFollowsAndIsPosedAndGoesWithTheCard()
        {
            Host.Pick(me, "Star Platinum");
            Host.BattleStart();
            Frames.Run(1f);
            var d = StandDesigns.ByKey("star_platinum");
            var root = Figure();
            Assert.NotNull(StandSpirit.Of(me));
            Assert.NotNull(root);
            // Part counts come straight from the design: one part per entry, one glow per part
            // with a positive GlowPpu, and ghosts as slots times both ghost arrays, e.g. 3 slots
            // with arrays of 4 and 2 give 18.
            Assert.Equal(d.Count, Named(root, "SV_StandPart"));
            Assert.Equal(d.Parts.Count(p => p.GlowPpu > 0), Named(root, "SV_StandGlow"));
            Assert.Equal(d.GhostSlots * (d.GhostParts[0].Length + d.GhostParts[1].Length), Named(root, "SV_StandGhost"));

            var fist = PartOf(root, "SV_star_platinum_fist_f");
            var was = fist.localPosition;
            var turn = fist.localRotation;
            // A single frame must move or turn the fist, so the idle pose is animated rather than
            // fixed.
            Frames.Step();
            Assert.True(was != fist.localPosition || turn != fist.localRotation);

            float from = root.transform.position.x;
            me.transform.position += new Vector3(5f, 0f, 0f);
            Frames.Run(1f);
            // Precision 0 rounds both sides to whole numbers, so a drift of 4.6 still passes while
            // the figure must stay within 2 units of me.
            Assert.Equal(5f, root.transform.position.x - from, 0);
            Assert.True(Vector2.Distance(root.transform.position, me.transform.position) < 2f);

            // The card is taken out of the list directly, not through Host, and 0.3 s must be
            // enough for both the spirit and its figure to go.
            me.data.currentCards.RemoveAll(c => c.cardName == "Star Platinum");
            Frames.Run(0.3f);
            Assert.Null(StandSpirit.Of(me));
            Assert.Null(Figure());
        }

        [Fact]
        public void CardClipPosesTheFigureAndAMissingClipLeavesItIdle()
        {
            Host.Pick(me, "Silver Chariot");
            Host.BattleStart();
            Frames.Run(1f);
            var fist = PartOf(Figure(), "SV_silver_chariot_fist_f");
            var idle = fist.localPosition;
            // Play reports false for a clip the design does not have, and the fist must stay
            // within 0.05 of its idle spot.
            Assert.False(StandSpirit.Play(me, "love_train", 1f));
            Frames.Step();
            Assert.False(StandSpirit.IsPlaying(me, "love_train"));
            Assert.True(Vector2.Distance(idle, fist.localPosition) < 0.05f);

            Host.Aim(me, foe);
            // A block while aimed starts the parry clip, moving the fist more than 0.2 from idle,
            // and the clip has to end within 2 s.
            Host.Block(me);
            Frames.Run(0.2f);
            Assert.True(StandSpirit.IsPlaying(me, "parry"));
            Assert.True(Vector2.Distance(idle, fist.localPosition) > 0.2f);
            Frames.Run(2f);
            Assert.False(StandSpirit.IsPlaying(me, "parry"));
        }

        [Fact]
        public void TheDeepestStandIsDrawnAndLosingItFallsBackToTheBase()
        {
            Host.Pick(me, "Silver Chariot");
            Host.Pick(me, "Stand Arrow");
            Host.Pick(me, "Silver Chariot Requiem");
            Host.BattleStart();
            Frames.Run(1f);
            // The base card, Stand Arrow and the Requiem card are all held; only sprites of the
            // Requiem design prove the deepest one is drawn.
            Assert.Contains(Figure().GetComponentsInChildren<SpriteRenderer>(), r => r.sprite != null && r.sprite.name.StartsWith("SV_silver_chariot_requiem_"));
            me.data.currentCards.RemoveAll(c => c.cardName == "Silver Chariot Requiem");
            Frames.Run(0.3f);
            var parts = Figure().GetComponentsInChildren<SpriteRenderer>().Where(r => r.name == "SV_StandPart").ToList();
            Assert.Equal(StandDesigns.ByKey("silver_chariot").Count, parts.Count);
            Assert.All(parts, r => Assert.StartsWith("SV_silver_chariot_", r.sprite.name));
            Assert.DoesNotContain(parts, r => r.sprite.name.StartsWith("SV_silver_chariot_requiem_"));
        }

        // The poser reads clip keys at a fixed stride (time at field 0, sorted): a key array that
        // is not a whole number of keys shifts every later field.
        [Fact]
        public void EveryDesignClipIsWholeKeysInTimeOrder()
        {
            StandDesigns.ByKey("star_platinum");
            // The field name byKey must match the private static field; a rename makes GetField
            // return null and the test throw.
            var all = (Dictionary<string, StandDesign>)typeof(StandDesigns).GetField("byKey", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(57, all.Count);
            foreach (var d in all.Values)
            {
                d.Prepare();
                foreach (var c in d.ClipList)
                {
                    // With a stride of 4, a 12-value array holds 3 keys while 13 values fail; an
                    // empty clip fails on KeyCount.
                    Assert.True(c.Keys.Length % c.Stride == 0 && c.KeyCount > 0, d.Key + " " + c.Name);
                    // Starts at key 1, so each later time is checked against the one before it and
                    // capped at 1; key 0 itself is never checked against the cap.
                    for (int k = 1; k < c.KeyCount; k++)
                        Assert.True(c.Keys[k * c.Stride] >= c.Keys[(k - 1) * c.Stride] && c.Keys[k * c.Stride] <= 1f, d.Key + " " + c.Name + " key " + k);
                }
            }
        }
    }
}
