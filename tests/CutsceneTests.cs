/*
 * Cinematic runs started by card actions are checked for their id, variant and cut, how they hold
 * the game and the time stop's clock, which layers they draw and how long they last. PlayOut steps
 * a run to its end while collecting drawn layer ids, and Done then requires a normal end at an
 * expected clock, so most tests start a run and chain the two. The menu-bound mode, default hooks,
 * the CineJson parser and the full freeze's damage window are covered too. Settings and hooks a
 * test changes are put back in finally blocks, so a failed assertion does not leak them into later
 * tests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using Example;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using UnboundLib;
using UnityEngine;
using Xunit;

namespace StandverseCards.Tests
{
    public class CutsceneTests : RoundTest
    {
        /// <summary>Steps until the run ends (at most 4 s) and returns the ids of the layers it drew.</summary>
        static HashSet<string> PlayOut(CineRun run)
        {
            var drawn = new HashSet<string>();
            // Drawn flags are read before each step, so a layer counts if it is drawn on any read
            // frame, the first included; the loop stops as soon as Ended is set.
            for (int i = 0; i < 240 && !run.Ended; i++)
            {
                for (int l = 0; l < run.Doc.Layers.Length; l++)
                    if (run.Play.Drawn[l]) drawn.Add(run.Doc.Layers[l].Id);
                Frames.Step();
            }
            return drawn;
        }

        static void Done(CineRun run, double dur)
        {
            // EndReason is the failure message, so an aborted or unfinished run says why. The
            // clock only has to agree with dur once both are rounded to three decimals.
            Assert.True(run.Ended && !run.Aborted, run.EndReason);
            Assert.Equal(dur, run.Clock, 3);
        }

        [Fact]
        public void TheWorldsBlockPlaysZaWarudoHoldsTheGameThenTheStopRuns()
        {
            Host.Pick(me, "The World");
            Host.BattleStart();
            Host.Block(me);
            var run = Cine.RunOf(me.playerID);
            // The World alone gives variant 0; with The World Over Heaven picked, the same id
            // comes as variant 2, and the end of the stop plays variant 3.
            Assert.Equal(("sv_za_warudo", 0, Cine.Full), (run.Id, run.Variant, run.Cut));
            Assert.True(TimeStop.IsStopping(me) && CineHostLink.Held && TimeStop.IsFrozen(foe));
            float left = TimeStop.Remaining(me), y = me.transform.position.y;
            // The hold: the caster is held too and the stop's clock stands still.
            Host.Jump(me);
            Frames.Run(0.2f);
            Assert.Equal(y, me.transform.position.y, 3);
            Frames.Run(0.8f);
            Assert.Equal(left, TimeStop.Remaining(me), 3);
            var drawn = PlayOut(run);
            Done(run, 1.6);
            // Both sides are sorted, so the run must draw exactly these six layers, no more and no
            // fewer.
            Assert.Equal(new[] { "grade", "cam", "dome", "stand", "bust_tw", "title" }.OrderBy(s => s), drawn.OrderBy(s => s));
            Assert.DoesNotContain(Host.Log, l => l.Contains("failed and is off"));
            Assert.False(CineHostLink.Held || Cine.Frozen);
            // The stop resumes: its clock runs, the foe stays stopped, and its end plays the resume act.
            Assert.True(TimeStop.IsStopping(me) && TimeStop.IsFrozen(foe) && TimeStop.Remaining(me) < left);
            Host.Jump(me);
            Frames.Run(0.2f);
            Assert.True(me.transform.position.y > y + 0.5f);
            // Remaining was already below left, and a further 0.2 s has passed, so running for
            // left seconds is enough to carry the stop past its end.
            Frames.Run(left);
            Assert.False(TimeStop.IsStopping(me));
            var resume = Cine.RunOf(me.playerID);
            // If no run was started, resume?.Variant is null and the comparison with 3 fails.
            Assert.Equal(3, resume?.Variant);
        }

        [Fact]
        public void RoadRollerDasOpenerPlaysTheRollerWhoseHooksStopTimeAndDealTheCappedDamage()
        {
            foreach (var t in new[] { "The World", "Road Roller", "Road Roller Da" }) Assert.True(Host.Pick(me, t), t);
            Host.BattleStart();
            // The foe is put at x = -2 with 80 health, so the cap and the landed damage give an
            // exact 20 left.
            foe.transform.position = new Vector3(-2f, 0.5f, 0f);
            foe.data.maxHealth = foe.data.health = 80f;
            Host.Aim(me, foe);
            Host.Block(me);
            Frames.Run(0.25f);
            var run = Cine.RunOf(me.playerID);
            Assert.Equal(("sv_road_roller", foe), (run?.Id, run.Target));
            Frames.Step();
            Assert.True(TimeStop.IsStopping(me) && Cine.Frozen);
            PlayOut(run);
            Done(run, 2.0);
            // (55 + 20) * 1 is capped at 75% of the foe's 80: 60, landed inside the full freeze.
            Assert.Equal(20f, foe.data.health, 2);
            Assert.Contains(Host.Log, l => l.Contains("Road Roller Da cinematic: 60 unblockable damage"));
            Assert.False(TimeStop.IsStopping(me));
        }

        [Fact]
        public void OverHeavensCutscenesPlayFromTuskAct4sInfiniteRotationAndTheWorldOverHeavensBlock()
        {
            foreach (var t in new[] { "The World", "Stand Arrow", "The World Over Heaven" }) Assert.True(Host.Pick(me, t), t);
            foreach (var t in new[] { "Tusk Act 1", "Stand Arrow", "Golden Spin", "Tusk Act 4" }) Assert.True(Host.Pick(foe, t), t);
            Tough(me);
            Host.BattleStart();
            Frames.Run(3.2f);
            Host.Aim(foe, me);
            // Holding shoot and shield together is the input that starts the Golden Spin run,
            // which must target me with the Full cut.
            Host.Press(foe, i => i.holdShoot = i.holdShield = true);
            var spin = Cine.RunOf(foe.playerID);
            Assert.Equal(("sv_golden_spin", Cine.Full, me), (spin?.Id, spin.Cut, spin.Target));
            Assert.True(Cine.Frozen);
            Assert.Equal(new[] { "bust", "cam", "grade", "nail", "ring", "spin", "stand" }, PlayOut(spin).OrderBy(s => s));
            Done(spin, 1.8);

            Host.Block(me);
            var stop = Cine.RunOf(me.playerID);
            Assert.Equal(("sv_za_warudo", 2), (stop?.Id, stop.Variant));
            Assert.Contains("bust_twh", PlayOut(stop));
            Done(stop, 1.6);
            Assert.True(TimeStop.IsStopping(me));
            Assert.DoesNotContain(Host.Log, l => l.Contains("failed and is off"));
        }

        [Fact]
        public void TheCinematicsMenuSetsTheBoundConfigAndTheModeChangesWhatPlays()
        {
            // Each click is checked twice, in the menu's NOW label and in the config file's text,
            // so menu and bound config must agree.
            string cfg = Path.Combine(Paths.ConfigPath, "com.dalvovik.cinematics.cfg");
            Assert.True(File.Exists(cfg));
            var menu = Unbound.FindMenu("DALVOVIK CINEMATICS");
            menu.Open();
            MenuControl Button(string label) => menu.Controls.Single(c => c.Kind == "Button" && c.Label == label);
            try
            {
                Button("SHORT").Click();
                Assert.Contains(menu.Controls, c => c.Label == "NOW: SHORT");
                Assert.Contains("Ultimate cinematics = Short", File.ReadAllText(cfg));
                Host.Pick(me, "The World");
                Host.BattleStart();
                Host.Block(me);
                var run = Cine.RunOf(me.playerID);
                // The Short mode yields the Quick cut: four layers and 0.6 s, against the Full
                // cut's six layers and 1.6 s in the first test.
                Assert.Equal(("sv_za_warudo", Cine.Quick), (run?.Id, run.Cut));
                Assert.Equal(new[] { "cam", "dome", "grade", "stand" }, PlayOut(run).OrderBy(s => s));
                Done(run, 0.6);
            }
            finally { Button("FULL").Click(); }
            Assert.Contains("Ultimate cinematics = Full", File.ReadAllText(cfg));
            Assert.Equal(Cine.ModeFull, Cine.Mode);
        }

        /// <summary>
        /// Counts OnEnd calls, whether the run ended normally or was aborted.
        /// </summary>
        sealed class CountEnds : CineHooks
        {
            internal int Ends;
            internal override void OnEnd(CineRun run, bool aborted, string reason) => Ends++;
        }

        [Fact]
        public void HooksSetWithANullIdAreTheDefaultForACinematicWithoutItsOwn()
        {
            var hooks = new CountEnds();
            // Hooks registered under a null id must be used by the run started next, which names
            // no hooks of its own, giving exactly one end; finally clears the default again.
            Cine.SetHooks(null, hooks);
            try
            {
                var run = Cine.Start(me, null, "sv_ult_king_crimson");
                PlayOut(run);
                Done(run, 1.5);
                Assert.Equal(1, hooks.Ends);
            }
            finally { Cine.SetHooks(null, null); }
        }

        [Fact]
        public void CineJsonReadsTheDocumentsShapesAndRejectsBrokenText()
        {
            var j = CineJson.Parse(" {\"ch\":[[0,[0.5,-1.2e1,0,1]],[0.2,1,\"out\"]],\"follow\":true,\"p\":{\"src\":\"a\\\"b\\u0041\"},\"n\":null,\"w\":420} ");
            Assert.Equal(new[] { "ch", "follow", "p", "n", "w" }, j.Keys);
            var key = j["ch"].At(0).At(1);
            // -1.2e1 must parse to -12.0, the second of the key's four entries.
            Assert.Equal((CineJson.JArr, 4, -12.0), (key.Kind, key.Count, key.At(1).N));
            Assert.Equal("out", CineJson.StrOf(j["ch"].At(1).At(2), null));
            Assert.True(CineJson.BoolOf(j["follow"], false) && j["n"].IsNull);
            Assert.Equal("a\"bA", j["p"]["src"].S);
            // NumOf on a string node returns the given fallback of 7.0 rather than throwing.
            Assert.Equal(7.0, CineJson.NumOf(j["p"]["src"], 7.0));
            Assert.Null(j["missing"]);
            Assert.All(CineData.Ids, id => Assert.True(Cine.Has(id), id));
            Assert.False(Cine.Has("sv_none"));
            // A trailing comma, a missing comma, an unterminated string, trailing text and empty
            // input must each throw FormatException.
            foreach (var bad in new[] { "{\"a\":1,}", "[1 2]", "{\"a\":\"x", "{} x", "" })
                Assert.Throws<System.FormatException>(() => CineJson.Parse(bad));
        }

        [Fact]
        public void AFullFreezeDropsDamageOutsideTheEventWindowAndStandsCineTimeStill()
        {
            float h = foe.data.health;
            void Hit() => foe.data.healthHandler.TakeDamage(Vector2.up * 10f, foe.transform.position);
            // Freeze 9999 lasts 0.5 s and has ended by the second 0.3 s run; End in finally still
            // releases it if an assertion fails first.
            CineFreeze.Begin(9999, 0.5f);
            try
            {
                float now = Cine.Now;
                Frames.Run(0.3f);
                Assert.Equal(now, Cine.Now, 3);
                Hit();
                // Outside the event window the hit of 10 is dropped; the same hit inside
                // Window(true)/Window(false) lands.
                Assert.Equal(h, foe.data.health);
                CineFreeze.Window(true);
                Hit();
                CineFreeze.Window(false);
                Assert.Equal(h - 10f, foe.data.health);
                Frames.Run(0.3f);
                Assert.False(Cine.Frozen);
                Assert.True(Cine.Now > now);
                Hit();
                // Once the freeze is over, hits land with no window: two hits of 10 leave h − 20.
                Assert.Equal(h - 20f, foe.data.health);
            }
            finally { CineFreeze.End(9999); }
        }
    }
}
