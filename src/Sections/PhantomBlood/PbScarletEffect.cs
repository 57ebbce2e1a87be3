using UnityEngine;
using StandverseCards.Cutscene;
using StandverseCards.Sections.BattleTendency;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.PhantomBlood
{
    // Scarlet Overdrive: a marker — Ripple shots set targets ablaze and Hamon Breathing recharges faster.
    public class PbScarletEffect : MonoBehaviour { }
}
