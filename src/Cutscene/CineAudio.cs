/*
 * Plays named sound effects for cinematic runs. It decodes 16-bit WAVE resources embedded in the
 * assembly into AudioClips, caches them by name, and plays them on a ring of eight AudioSources
 * created on the driver object when first needed. Each source records the run that last started
 * it, so Stop can silence one run's sounds without touching another's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace StandverseCards.Cutscene
{
    /// <summary>Sounds: embedded RIFF WAVE clips played through a small source pool.</summary>
    internal sealed class CineAudio
    {
        /// <summary>
        /// Also holds null for names that failed to load, so a missing sound is looked up and
        /// warned about once per name rather than on every play.
        /// </summary>
        private readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
        private AudioSource[] pool;
        private CineRun[] owner;
        private int next;

        internal void Play(CineRun run, string name, float vol, float pitch)
        {
            try
            {
                AudioClip clip = Clip(name);
                if (clip == null) return;
                // The pool is built on first play. It is rebuilt with a fresh owner table when the
                // first source no longer exists, since Unity's overloaded null check reports a
                // destroyed component as null.
                if (pool == null || pool[0] == null)
                {
                    pool = new AudioSource[8];
                    owner = new CineRun[8];
                    for (int i = 0; i < pool.Length; i++)
                    {
                        AudioSource s = Cine.Driver.gameObject.AddComponent<AudioSource>();
                        s.playOnAwake = false;
                        s.spatialBlend = 0;
                        pool[i] = s;
                    }
                }
                // Sources are used in rotation, the oldest one taken next.
                int k = next; next = (next + 1) % pool.Length;
                AudioSource s2 = pool[k];
                owner[k] = run;
                // Taking a source cuts off whatever it was still playing, so a ninth overlapping
                // sound ends the oldest one.
                s2.Stop();
                s2.clip = clip;
                s2.pitch = Mathf.Clamp(pitch, 0.25f, 3.0f);
                // Each factor is clamped first, then the product: vol 1.5, master 0.8 and sfx 0.5
                // give 0.6, and louder requests stop at 1.
                s2.volume = Mathf.Clamp01(vol * Mathf.Clamp01(Optionshandler.vol_Master) * Mathf.Clamp01(Optionshandler.vol_Sfx));
                s2.Play();
            }
            catch (Exception e) { Cine.Warn("sfx:" + name, "[CINE] sound '" + name + "' failed: " + e.Message); }
        }

        /// <summary>Stops whatever one run is still playing, so its ending takes its sound with it.</summary>
        internal void Stop(CineRun run)
        {
            if (pool == null) return;
            // Matches by reference on sources still tagged with this run; a source since reused by
            // another run has been retagged and keeps playing.
            for (int i = 0; i < pool.Length; i++)
                if (ReferenceEquals(owner[i], run) && pool[i] != null) { pool[i].Stop(); owner[i] = null; }
        }

        private AudioClip Clip(string name)
        {
            AudioClip c;
            if (clips.TryGetValue(name, out c)) return c;
            // The cinematic sound folder is tried before the general one.
            c = Load(Cine.Root + ".Cine.sfx." + name + ".wav", name) ??
                Load(Cine.Root + ".Sfx." + name + ".wav", name);
            if (c == null)
                Cine.Warn("sfx-missing:" + name,
                    "[CINE] " + Cine.ModName + ": missing cinematic sound '" + name + "'.");
            clips[name] = c;
            return c;
        }

        internal static AudioClip Load(string res, string name)
        {
            using (Stream s = typeof(CineAudio).Assembly.GetManifestResourceStream(res))
            {
                if (s == null) return null;
                MemoryStream ms = new MemoryStream(); s.CopyTo(ms);
                byte[] data = ms.ToArray();
                // 44 bytes is the smallest RIFF WAVE header with fmt and data chunks; anything
                // shorter, or not starting with "RIFF", gives null.
                if (data.Length < 44 || data[0] != (byte)'R' || data[1] != (byte)'I' ||
                    data[2] != (byte)'F' || data[3] != (byte)'F') return null;
                // Walk chunks rather than assuming fixed offsets: other chunks may sit
                // between fmt and data.
                int channels = 1, sampleRate = 22050, bits = 16, dataAt = -1, dataLen = 0;
                // Chunks start after the 12-byte RIFF header: id, size and form type.
                int p = 12;
                while (p + 8 <= data.Length)
                {
                    string tag = System.Text.Encoding.ASCII.GetString(data, p, 4);
                    int cl = BitConverter.ToInt32(data, p + 4);
                    if (cl < 0) break;
                    // Offsets count from the chunk start: after its 8-byte header, channels sit at
                    // 2, sample rate at 4 and bits per sample at 14 within the fmt body.
                    if (tag == "fmt ") { channels = BitConverter.ToInt16(data, p + 10); sampleRate = BitConverter.ToInt32(data, p + 12); bits = BitConverter.ToInt16(data, p + 22); }
                    else if (tag == "data") { dataAt = p + 8; dataLen = Math.Min(cl, data.Length - dataAt); break; }
                    // Chunks are padded to even length, so a size of 17 advances 8+17+1=26 bytes.
                    // A data chunk ends the walk with its length cut to the bytes actually
                    // present.
                    p += 8 + cl + (cl & 1);
                }
                // Only 16-bit samples are decoded; with no fmt chunk before data, the defaults of
                // mono at 22050 Hz apply.
                if (dataAt < 0 || bits != 16 || channels < 1) return null;
                int samples = dataLen / 2;
                float[] f = new float[samples];
                // Dividing by 32768 puts samples in -1 to just under 1.
                for (int i = 0; i < samples; i++) f[i] = BitConverter.ToInt16(data, dataAt + i * 2) / 32768f;
                // Samples are interleaved, so the length in frames is samples over channels: 8000
                // stereo bytes give 4000 samples and 2000 frames.
                AudioClip c = AudioClip.Create("Cine_" + name, samples / channels, channels, sampleRate, false);
                c.SetData(f, 0);
                return c;
            }
        }
    }
}
