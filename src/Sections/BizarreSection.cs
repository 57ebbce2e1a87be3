/*
 * Registers the BIZARRE ADVENTURE section and resets its per-round state. Build declares thirteen
 * base Stands with their colours and gates the technique and combo cards on the cards they need.
 * It then registers the balloon orb kind and the shared driver, and finally builds all nineteen
 * cards. OnBattleStart clears leftover state and then re-arms each Stand's timers, while
 * OnPointEnd only clears. Every reset call goes through Try, so one failing Stand is logged and
 * the others still run.
 */
using System;
using StandverseCards.Core;
using StandverseCards.Sections.Bizarre;
using UnboundLib.Cards;

namespace StandverseCards.Sections;

internal static class BizarreSection
{
    internal const string Name = "BIZARRE ADVENTURE";

    internal static void BindConfig(BepInEx.Configuration.ConfigFile cfg)
    {
        BzCfg.Bind(cfg);
    }

    internal static void Build()
    {
        // Every Stand gets a base rule plus a colour from BzColors; the techniques and combos
        // below are not declared as bases.
        StandRules.Base("Cream", BzColors.Void);
        StandRules.Base("Kraft Work", BzColors.Kraft);
        StandRules.Base("Dragon's Dream", BzColors.Jade);
        StandRules.Base("Bastet", BzColors.Magnet);
        StandRules.Base("Ebony Devil", BzColors.Grudge);

        StandRules.Base("Metallica", BzColors.Iron);
        StandRules.Base("Jumpin' Jack Flash", BzColors.Space);
        StandRules.Base("Kiss", BzColors.Kiss);
        StandRules.Base("Tubular Bells", BzColors.Balloon);
        StandRules.Base("Geb", BzColors.Water);
        StandRules.Base("White Album", BzColors.Ice);
        StandRules.Base("Notorious B.I.G", BzColors.Flesh);
        StandRules.Base("Paisley Park", BzColors.Route);

        // Each technique names one required Stand; each combo below names two groups, its Stand
        // and the technique built on that Stand.
        CardGate.RequireAny("Gently Weeps", "White Album");
        CardGate.RequireAny("Iron Camouflage", "Metallica");
        CardGate.RequireAny("Fixed Footing", "Kraft Work");
        CardGate.RequireEach("Absolute Zero", new[] { "White Album" }, new[] { "Gently Weeps" });
        CardGate.RequireEach("Razor Ambush", new[] { "Metallica" }, new[] { "Iron Camouflage" });
        CardGate.RequireEach("Fixed Bullet Hail", new[] { "Kraft Work" }, new[] { "Fixed Footing" });

        // OrbKind registration and the shared driver before any gun shoots.
        BzTubularBells.RegisterKind();
        BzDriver.Ensure();

        // Cards are built only after the gates, the orb kind and the driver above are in place.
        CustomCard.BuildCard<BzCreamCard>();
        CustomCard.BuildCard<BzKraftWorkCard>();
        CustomCard.BuildCard<BzDragonsDreamCard>();
        CustomCard.BuildCard<BzBastetCard>();
        CustomCard.BuildCard<BzEbonyDevilCard>();
        CustomCard.BuildCard<BzMetallicaCard>();
        CustomCard.BuildCard<BzJumpinJackFlashCard>();
        CustomCard.BuildCard<BzKissCard>();
        CustomCard.BuildCard<BzTubularBellsCard>();
        CustomCard.BuildCard<BzGebCard>();
        CustomCard.BuildCard<BzWhiteAlbumCard>();
        CustomCard.BuildCard<BzNotoriousBigCard>();
        CustomCard.BuildCard<BzPaisleyParkCard>();
        CustomCard.BuildCard<BzGentlyWeepsCard>();
        CustomCard.BuildCard<BzIronCamouflageCard>();
        CustomCard.BuildCard<BzFixedFootingCard>();
        CustomCard.BuildCard<BzAbsoluteZeroCard>();
        CustomCard.BuildCard<BzRazorAmbushCard>();
        CustomCard.BuildCard<BzFixedBulletHailCard>();

        // The count in this message is written by hand and matches the nineteen BuildCard calls
        // above, so both must change together.
        Plugin.Log?.LogInfo($"[{Name}] Section built: 19 cards (13 Stands, 3 techniques, 3 combos; gun kind {BzTubularBells.BalloonKind}).");
    }

    internal static void OnBattleStart()
    {
        // Clear runs first, so last battle's holds, orbs, bleeds and flags are gone before any
        // timer is re-armed. Each RearmAll gets its own Try, so a throw in one does not skip the
        // rest.
        try { Clear(); Try(BzCream.RearmAll); Try(BzKraftWork.RearmAll); Try(BzFixedFooting.RearmAll); Try(BzDragonsDream.RearmAll); Try(BzTubularBells.RearmAll); Try(BzGeb.RearmAll); Try(BzGentlyWeeps.RearmAll); Try(BzAbsoluteZero.RearmAll); Try(BzNotoriousBig.RearmAll); }
        catch (Exception e) { Plugin.Log?.LogWarning($"[{Name}] battle start: {e}"); }
    }

    internal static void OnPointEnd()
    {
        // At a point's end state is only cleared; timers are re-armed when the next battle starts.
        try { Clear(); }
        catch (Exception e) { Plugin.Log?.LogWarning($"[{Name}] point end: {e}"); }
    }

    private static void Clear()
    {
        Try(BzKraftHold.ClearAll);
        Try(BzMove.ClearAll);
        Try(BzBleed.ClearAll);
        Try(BzOrb.ClearAll);
        Try(BzBlob.ClearAll);
        Try(BzKiss.ResetAll);
        Try(BzBastet.ResetAll);
        Try(BzJumpinJackFlash.ResetAll);
        Try(BzWhiteAlbum.ResetAll);
        Try(BzIronCamouflage.ResetAll);
        Try(BzEbonyDevil.ResetAll);
    }

    /// <summary>
    /// The log key comes from the delegate's method name, so BzMove.ClearAll and BzOrb.ClearAll
    /// both log under "reset_ClearAll".
    /// </summary>
    private static void Try(Action a)
    {
        try { a(); }
        catch (Exception e) { BzLog.Warn($"reset_{a.Method.Name}", $"Round reset: {e}"); }
    }
}
