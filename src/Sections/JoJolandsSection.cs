using BepInEx.Configuration;
using StandverseCards.Core;
using StandverseCards.Sections.JoJolands;
using UnboundLib.Cards;

/* The JoJolands section — card data from the source pool
 * standverse-jojolands.html (JL01..JL05). Five Stand cards.
 * No Requires edges — the build adds none. */
namespace StandverseCards.Sections
{
    /// <summary>
    /// The five Stand cards have no Requires edges, so every one of them can be drawn on its own.
    /// </summary>
    internal static class JoJolandsSection
    {
        internal const string Name = "THE JOJOLANDS";

        internal static void BindConfig(ConfigFile cfg)
        {
            JoJolands.JdCfg.Bind(cfg);
        }

        internal static void Build()
        {
            // Per-section colors (JL source palettes).
            StandRules.Base("November Rain", JoJolands.JdColors.Rain);       // JL01 rain
            StandRules.Base("Smooth Operators", JoJolands.JdColors.Robot);   // JL02 robot
            StandRules.Base("The Hustle", JoJolands.JdColors.Muscle);        // JL03 muscle
            StandRules.Base("THE MATTEKUDASAI", JoJolands.JdColors.Lime);    // JL04 lime
            StandRules.Base("Big Mouth Strikes", JoJolands.JdColors.Sand);   // JL05 sand

            CustomCard.BuildCard<JoJolands.JdNovRainCard>();
            CustomCard.BuildCard<JoJolands.JdSmoothOpsCard>();
            CustomCard.BuildCard<JoJolands.JdHustleCard>();
            CustomCard.BuildCard<JoJolands.JdMattekudasaiCard>();
            CustomCard.BuildCard<JoJolands.JdBigMouthCard>();

            Plugin.Log?.LogInfo($"[{Name}] Section built: 5 cards (5 Stands).");
        }

        // On Battle: round state reset + card effects re-armed.
        internal static void OnBattleStart() => Clear(battleStart: true);

        // On PointEnd: point-scoped reset.
        internal static void OnPointEnd() => Clear(battleStart: false);

        private static void Clear(bool battleStart)
        {
            // ORDER: the world reset runs BEFORE the effect refreshes.
            Try(JoJolands.JdOrb.ClearAll);
            Try(JoJolands.JdRainCloud.ClearAll);
            Try(JoJolands.JdRainBarrier.ClearAll);
            Try(JoJolands.JdFakeWall.ClearAll);
            // These two effects are re-armed at both battle start and point end, while the three
            // below are re-armed only at battle start.
            Try(JoJolands.JdMattekudasaiEffect.RearmAll);
            Try(JoJolands.JdBigMouthEffect.RearmAll);
            if (battleStart)
            {
                Try(JoJolands.JdNovRainEffect.RearmAll);
                Try(JoJolands.JdSmoothOpsEffect.RearmAll);
                Try(JoJolands.JdHustleEffect.RearmAll);
            }
        }

        private static void Try(System.Action a)
        {
            try { a(); }
            catch (System.Exception ex)
            {
                // Only ex.Message is logged here, so stack traces are not kept, unlike the Golden
                // Wind foes and Over Heaven sections.
                JoJolands.JdLog.Warn("reset_" + a.Method.Name, "Round reset: " + ex.Message);
            }
        }
    }
}
