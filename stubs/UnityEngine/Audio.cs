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
        public float length => frequency > 0 ? samples / (float)frequency : 0;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        public bool SetData(float[] d, int offset) { Array.Copy(d, 0, data, offset * channels, Math.Min(d.Length, data.Length - offset * channels)); return true; }
        public bool GetData(float[] d, int offset) { Array.Copy(data, offset * channels, d, 0, Math.Min(d.Length, data.Length - offset * channels)); return true; }
    }

    public sealed class AudioSource : Behaviour
    {
        public struct Played { public AudioClip clip; public float volume, pitch, time; }
        public readonly List<Played> played = new();
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool mute { get; set; }
        public bool isPlaying => clip != null && playing && (loop || Time.time - started < clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));
        bool playing; float started;
        public void Play() { playing = true; started = Time.time; played.Add(new() { clip = clip, volume = volume, pitch = pitch, time = Time.time }); }
        public void PlayDelayed(float delay) { Play(); started += delay; var p = played[played.Count - 1]; p.time = started; played[played.Count - 1] = p; }
        public void PlayOneShot(AudioClip c, float volumeScale = 1) => played.Add(new() { clip = c, volume = volume * volumeScale, pitch = pitch, time = Time.time });
        public void Stop() => playing = false;
        public void Pause() => playing = false;
    }
}
