// Stand-in for UnityEngine (host engine): AudioClip keeps its samples, AudioSource records what it played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        public bool SetData(float[] d, int offset) { Array.Copy(d, 0, data, offset * channels, Math.Min(d.Length, data.Length - offset * channels)); return true; }
    }

    public sealed class AudioSource : Behaviour
    {
        public struct Played { public AudioClip clip; public float volume, pitch, time; }
        public readonly List<Played> played = new();
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public void Play() => PlayDelayed(0);
        /// <summary>
        /// Nothing is heard: each call just appends clip, volume, pitch and start time to played.
        /// Stop does nothing, while Unity halts playback.
        /// </summary>
        public void PlayDelayed(float delay) => played.Add(new() { clip = clip, volume = volume, pitch = pitch, time = Time.time + delay });
        public void Stop() { }
    }
}
