// Stand-in for Sonigon (the game's sound system): sound events, and a manager that records what it was asked to play.
using System.Collections.Generic;
using UnityEngine;

namespace Sonigon.Internal
{
    public abstract class SoundParameterBase { }
}

namespace Sonigon
{
    public class SoundEvent : Object { }

    public class SoundManager : MonoBehaviour
    {
        private static SoundManager instance;
        public static SoundManager Instance => instance != null ? instance : instance = new GameObject("SoundManager").AddComponent<SoundManager>();

        /// <summary>Each sound played, with the transform it played at (null for none).</summary>
        public List<(SoundEvent sound, Transform at)> Played { get; } = new List<(SoundEvent, Transform)>();

        public void Play(SoundEvent soundEvent, Transform owner) => Played.Add((soundEvent, owner));
        public void PlayAtPosition(SoundEvent soundEvent, Transform owner, Vector3 position) => Played.Add((soundEvent, owner));
    }
}
