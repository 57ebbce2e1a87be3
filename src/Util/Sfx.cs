using System;
using System.Collections.Generic;
using System.IO;
using StandverseCards.Core;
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
            using (Stream s = typeof(Sfx).Assembly.GetManifestResourceStream(res))
                c = s != null ? Wav(key, s) : null;
            if (c == null) StandLog.Once("sfx_missing_" + key, "No sound '" + res + "': it stays silent.");
            return Clips[key] = c;
        }

        // A RIFF WAVE with 16-bit samples; chunks are walked, not assumed at fixed offsets.
        private static AudioClip Wav(string key, Stream s)
        {
            var ms = new MemoryStream();
            s.CopyTo(ms);
            byte[] d = ms.ToArray();
            if (d.Length < 44 || d[0] != 'R' || d[1] != 'I' || d[2] != 'F' || d[3] != 'F') return null;
            int channels = 1, rate = 22050, bits = 16, at = -1, len = 0;
            for (int p = 12; p + 8 <= d.Length;)
            {
                string tag = System.Text.Encoding.ASCII.GetString(d, p, 4);
                int cl = BitConverter.ToInt32(d, p + 4);
                if (cl < 0) break;
                if (tag == "fmt ") { channels = BitConverter.ToInt16(d, p + 10); rate = BitConverter.ToInt32(d, p + 12); bits = BitConverter.ToInt16(d, p + 22); }
                else if (tag == "data") { at = p + 8; len = Math.Min(cl, d.Length - at); break; }
                p += 8 + cl + (cl & 1);
            }
            if (at < 0 || bits != 16 || channels < 1) return null;
            var f = new float[len / 2];
            for (int i = 0; i < f.Length; i++) f[i] = BitConverter.ToInt16(d, at + i * 2) / 32768f;
            AudioClip c = AudioClip.Create("SV_" + key, Math.Max(1, f.Length / channels), channels, rate, false);
            c.SetData(f, 0);
            return c;
        }
    }
}
