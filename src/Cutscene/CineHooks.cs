using System;
using HarmonyLib;

namespace StandverseCards.Cutscene {

    /// <summary>
    /// How one cinematic plays for THIS caster. The kit owns every frame and every pixel; a card owns only its meaning.
    /// The defaults are the common path. Override what your cinematic means. Every method may run on a guest, so none of
    /// them may decide anything about the game by itself: resolve is the only thing that applies a result.
    /// </summary>
    internal class CineHooks {

        /// <summary>Any event you placed yourself with <c>fire</c> and a name of your own (ev: sub, pop, hit...).</summary>
        internal virtual void OnEvent(CineRun run, string name, float arg, string sarg) { }

        /// <summary>Once per frame, after the script and the mash window.</summary>
        internal virtual void OnTick(CineRun run) { }

        /// <summary>
        /// Who wins, from the two raw counts. The default: the target wins (the second outcome, if the cinematic has one)
        /// only when it out-mashes the caster; a tie or a caster lead goes to the caster.
        /// </summary>
        internal virtual int Decide(CineRun run, int casterCount, int targetCount) => casterCount < targetCount ? Math.Min(1, run.Doc.Outcomes.Length - 1) : 0;

        /// <summary>Who wins when nobody could count at all (missing state, no mash phase): outcome 0 by default.</summary>
        internal virtual int Fallback(CineRun run) => 0;

        /// <summary>Who ends up with the script when it's over: the caster, unless your result is about someone else.</summary>
        internal virtual int Arbiter(CineRun run) => run.CasterID;

        /// <summary>Runs once just before the run leaves play, with why it ended.</summary>
        internal virtual void OnEnd(CineRun run, bool aborted, string reason) { }

        /// <summary>Which cinematic of the same group takes over the screen: the higher one, kept while it plays.</summary>
        internal virtual int Priority(CineDoc doc) {
            // Unlisted classes fall to 2, so they rank above "stop" and "sub" and below "domain"
            // and "clash".
            switch (doc.Cls) {
                case "clash":  return 4;
                case "domain": return 3;
                case "stop":   return 1;
                case "sub":    return 0;
            }
            return 2;
        }

        /// <summary>Cinematics in the same non-empty group never overlap: a higher <see cref="Priority"/> takes over, only equal-or-higher starts.</summary>
        internal virtual string Group(CineDoc doc) => (doc.Cls == "domain" || doc.Cls == "clash") ? doc.Mod + ".domain" : "";

        /// <summary>
        /// True freezes the game around the cinematic. Off by default; a card opts in per cinematic by overriding this.
        /// </summary>
        internal virtual bool Freeze(CineDoc doc) => false;
    }
}
