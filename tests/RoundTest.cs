using System.IO;
using Example;
using UnityEngine;
using Xunit;

// The stand-in's scene is global: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StandverseCards.Tests
{
    /// <summary>One plug-in start per test run (loaded as the example loads it); each test begins
    /// from a clean scene with two players, 0 on the left and 1 on the right.</summary>
    public abstract class RoundTest
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "standverse-tests-" + System.Environment.ProcessId);
        protected readonly Player me, foe;

        static RoundTest() =>
            System.AppDomain.CurrentDomain.ProcessExit += (_, _) => { Directory.SetCurrentDirectory(Path.GetTempPath()); Directory.Delete(Root, true); };

        protected RoundTest()
        {
            Host.Load(Root);
            Time.timeScale = 1f;
            var players = Host.NewRound();
            me = players[0];
            foe = players[1];
        }
    }
}
