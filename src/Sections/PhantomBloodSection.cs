using BepInEx.Configuration;
using StandverseCards.Core;
using StandverseCards.Sections.PhantomBlood;
using UnboundLib.Cards;

/* PHANTOM BLOOD section — cards from standverse-phantom-blood.html:
 * Hamon Breathing, Stone Mask, Scarlet Overdrive, Sunlight Overdrive,
 * Zoom Punch and Space Ripper Eyes. The techniques need Hamon Breathing;
 * Space Ripper Eyes needs Stone Mask. */
namespace StandverseCards.Sections
{
    internal static class PhantomBloodSection
    {
        internal const string Name = "PHANTOM BLOOD";

        /// <summary>
        /// Phantom Blood has no StandRules tints; only projectile kinds, gates and cards are
        /// registered.
        /// </summary>
        internal static void BindConfig(ConfigFile cfg) => PbCfg.Bind(cfg);

        internal static void Build()
        {
            PbShots.Register();

            // The three techniques are gated on Hamon Breathing alone, and Space Ripper Eyes is
            // gated on Stone Mask.
            CardGate.RequireAny("Scarlet Overdrive", "Hamon Breathing");
            CardGate.RequireAny("Sunlight Overdrive", "Hamon Breathing");
            CardGate.RequireAny("Zoom Punch", "Hamon Breathing");
            CardGate.RequireAny("Space Ripper Eyes", "Stone Mask");

            CustomCard.BuildCard<PbHamonCard>();
            CustomCard.BuildCard<PbStoneMaskCard>();
            CustomCard.BuildCard<PbScarletCard>();
            CustomCard.BuildCard<PbSunlightCard>();
            CustomCard.BuildCard<PbZoomPunchCard>();
            CustomCard.BuildCard<PbSpaceRipperCard>();

            Plugin.Log?.LogInfo($"[{Name}] Section built: 6 cards.");
        }

        // On Battle: fresh round state, then the card effects re-armed.
        internal static void OnBattleStart()
        {
            // Clear runs before the resync so the effects are armed against emptied claims and
            // registries.
            Clear();
            Try(PbHamonEffect.RearmAll);
            Try(PbStoneMaskEffect.ResyncAll);
        }

        // On PointEnd
        internal static void OnPointEnd() => Clear();

        // Clears live claims and resettable registries.
        private static void Clear()
        {
            Try(PbSunlightEffect.StopAll);
            Try(PbBurning.ClearAll);
            Try(PbShots.ClearAll);
            Try(PbSpaceRipperEffect.ResetAll);
            Try(PbZoomPunchEffect.ResetAll);
        }

        // Per-claim isolation, matching the sibling sections' reset shape.
        private static void Try(System.Action a)
        {
            try { a(); }
            catch (System.Exception ex)
            {
                // Warnings here go to the plugin log tagged with the section name, not the step
                // name, so a failing step is known only from its stack trace.
                Plugin.Log?.LogWarning(
                    $"[{Name}] round reset: {ex}");
            }
        }
    }
}
