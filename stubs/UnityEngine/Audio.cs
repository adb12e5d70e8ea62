// Stands in for the Unity engine, written for this game: audio clips measured from their WAV
// headers, and sources that keep what they play on the engine's unscaled clock. No sound is sent
// to a device.
using System;
using System.Text;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        int samples, frequency;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>A clip from WAV bytes; null for anything else.</summary>
        internal static AudioClip Decode(byte[] b)
        {
            if (b.Length >= 12 && Tag(b, 0) == "RIFF" && Tag(b, 8) == "WAVE")
            {
                int blockAlign = 0;
                var clip = new AudioClip();
                for (int p = 12; p + 8 <= b.Length;)
                {
                    string id = Tag(b, p); int size = BitConverter.ToInt32(b, p + 4), body = p + 8;
                    if (id == "fmt " && size >= 16)
                    {
                        clip.frequency = BitConverter.ToInt32(b, body + 4);
                        blockAlign = BitConverter.ToUInt16(b, body + 12);
                    }
                    else if (id == "data" && blockAlign > 0 && clip.frequency > 0)
                    {
                        clip.samples = Math.Min(size, b.Length - body) / blockAlign;
                        return clip;
                    }
                    p = body + size + (size & 1);
                }
                return null;
            }
            return null;
        }
        static string Tag(byte[] b, int at) => at + 4 <= b.Length ? Encoding.ASCII.GetString(b, at, 4) : "";
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    /// <summary>Plays nothing aloud, but keeps play state: isPlaying holds from Play until Stop or the
    /// end of a non-looping clip (unscaled time).</summary>
    public sealed class AudioSource : Behaviour
    {
        float volumeValue = 1f, pan;
        float since;
        bool playing;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float panStereo { get => pan; set => pan = Mathf.Clamp(value, -1f, 1f); }

        static float Now => Time.unscaledTime;

        public bool isPlaying
        {
            get
            {
                if (!playing || !clip) return false;
                if (!loop && Now - since >= clip.length) { playing = false; return false; }
                return true;
            }
        }

        bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }
        public void Play()
        {
            if (!CanPlay() || !clip) return;
            // A playing source starts over.
            playing = true; since = Now;
        }
        public void Stop() => playing = false;
    }
}
