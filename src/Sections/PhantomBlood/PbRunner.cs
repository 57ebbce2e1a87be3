using System.Collections;
using UnityEngine;
using StandverseCards.Util;

namespace StandverseCards.Sections.PhantomBlood
{
    /// <summary>Coroutine host (every unit lives on its own, so nothing of the caster's has to stay alive).</summary>
    public class PbRunner : MonoBehaviour
    {
        private static PbRunner instance;
        /// <summary>
        /// Created lazily and kept across scene loads, so a running sequence outlives whatever
        /// object started it.
        /// </summary>
        internal static PbRunner I
        {
            get
            {
                if (instance != null) return instance;
                GameObject host = new("SV_PbRunner");
                DontDestroyOnLoad(host);
                instance = host.AddComponent<PbRunner>();
                return instance;
            }
        }

        internal static Coroutine Run(IEnumerator routine) => I.StartCoroutine(Guard(routine));

        /// <summary>
        /// Also cancels sequences that are still running, which matters for round resets.
        /// </summary>
        internal static void StopAll()
        {
            if (instance != null) instance.StopAllCoroutines();
        }

        // A sequence must never die with an exception inside it - the failure is logged once and the
        // sequence ends quietly.
        private static IEnumerator Guard(IEnumerator inner)
        {
            while (true)
            {
                object current;
                try
                {
                    if (!inner.MoveNext()) yield break;
                    current = inner.Current;
                }
                catch (System.Exception e) { PbLog.WarnOnce("co:" + inner.GetType().Name, "Sequence failed: " + e); yield break; }
                yield return current;
            }
        }
    }
}
