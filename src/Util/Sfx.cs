using System;
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using UnityEngine;

namespace StandverseCards.Util
{
    // The mod's named sounds: embedded 16-bit PCM WAVs (StandverseCards.Sfx.<key>.wav) played on a
    // small pool of 2D sources at the game's master and SFX volume times Plugin.SoundVolume. A key
    // with no sound plays nothing.
    internal static class Sfx
    {
        private static readonly Dictionary<string, AudioClip> Clips = new Dictionary<string, AudioClip>();
        private static AudioSource[] pool;
        private static int next;

        internal static void Play(string key, float vol = 1f, float pitch = 1f, float delay = 0f)
        {
            try
            {
                AudioClip clip = Clip(key);
                if (clip == null) return;
                // Rebuilt when its object is gone (a scene change).
                if (pool == null || pool[0] == null)
                {
                    var go = new GameObject("SV_Sfx");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    pool = new AudioSource[12];
                    for (int i = 0; i < pool.Length; i++)
                    {
                        pool[i] = go.AddComponent<AudioSource>();
                        pool[i].playOnAwake = false;
                        pool[i].spatialBlend = 0f;
                    }
                }
                // The oldest source is taken next.
                AudioSource s = pool[next];
                next = (next + 1) % pool.Length;
                s.Stop();
                s.clip = clip;
                s.pitch = Mathf.Clamp(pitch, 0.25f, 3f);
                float mod = Plugin.SoundVolume != null ? Mathf.Max(0f, Plugin.SoundVolume.Value) : 1f;
                s.volume = Mathf.Clamp01(vol * mod * Mathf.Clamp01(Optionshandler.vol_Master) * Mathf.Clamp01(Optionshandler.vol_Sfx));
                if (delay > 0f) s.PlayDelayed(delay);
                else s.Play();
            }
            catch (Exception e) { StandLog.Warn("sfx_" + key, "Sound '" + key + "' failed: " + e.Message); }
        }

        // Loaded once; a miss is kept as null.
        private static AudioClip Clip(string key)
        {
            if (key == null) return null;
            if (Clips.TryGetValue(key, out AudioClip c)) return c;
            string res = "StandverseCards.Sfx." + key + ".wav";
            // A RIFF WAVE with 16-bit samples, read as the cutscenes read theirs.
            c = CineAudio.Load(res, key);
            if (c == null) StandLog.Once("sfx_missing_" + key, "No sound '" + res + "': it stays silent.");
            return Clips[key] = c;
        }
    }
}
