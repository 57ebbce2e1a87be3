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

        /// <summary>Picks the cards for me (gate cards first), starts the battle, both aim at each other.</summary>
        protected void Start(params string[] cards)
        {
            foreach (var c in cards) Assert.True(Host.Pick(me, c), c);
            Host.BattleStart();
            Host.Aim(me, foe);
            Host.Aim(foe, me);
        }

        /// <summary>The same with the foe put at x first.</summary>
        protected void Start(float foeX, params string[] cards)
        {
            foe.transform.position = new Vector3(foeX, 0.5f, 0f);
            Start(cards);
        }

        /// <summary>Puts the foe this far to my right and aims both at each other.</summary>
        protected void Near(float gap)
        {
            foe.transform.position = me.transform.position + new Vector3(gap, 0f, 0f);
            Host.Aim(me, foe);
            Host.Aim(foe, me);
        }

        protected static void Tough(Player p) => p.data.health = p.data.maxHealth = 1000f;
        protected static float Lost(Player p) => p.data.maxHealth - p.data.health;
        protected static void Reload(Player p) => p.data.weaponHandler.gun.GetComponentInChildren<GunAmmo>().ReloadAmmo();

        /// <summary>Health one shot of <paramref name="from"/> takes off <paramref name="to"/> (full ammo first).</summary>
        protected static float Shot(Player from, Player to, float wait = 0.6f)
        {
            Reload(from);
            float before = to.data.health;
            Host.Shoot(from); Frames.Run(wait);
            return before - to.data.health;
        }

        protected static bool RunUntil(System.Func<bool> done, float seconds)
        {
            for (float t = 0; t < seconds; t += Time.deltaTime) { if (done()) return true; Frames.Step(); }
            return done();
        }
    }
}
