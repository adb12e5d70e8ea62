// Stands in for the Unity engine, written for this game: audio clips measured from their WAV or Ogg
// Vorbis headers, and sources that keep what they play on the engine's unscaled clock. No sound is sent
// to a device.
using System;
using System.Text;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>A clip from WAV or Ogg Vorbis bytes; null when neither.</summary>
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
                        clip.channels = BitConverter.ToUInt16(b, body + 2); clip.frequency = BitConverter.ToInt32(b, body + 4);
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
            if (b.Length >= 58 && Tag(b, 0) == "OggS")
            {
                // The identification packet follows the first page's segment table; the last page's
                // granule position is the number of sample frames.
                int packet = 27 + b[26];
                if (packet + 16 > b.Length || b[packet] != 1 || Encoding.ASCII.GetString(b, packet + 1, 6) != "vorbis") return null;
                var clip = new AudioClip { channels = b[packet + 11], frequency = BitConverter.ToInt32(b, packet + 12) };
                for (int p = b.Length - 27; p >= 0; p--)
                    if (b[p] == 'O' && Tag(b, p) == "OggS") { clip.samples = (int)Math.Max(0, BitConverter.ToInt64(b, p + 6)); break; }
                return clip.frequency > 0 && clip.channels > 0 ? clip : null;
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

    /// <summary>Plays nothing aloud, but keeps play state: isPlaying holds from Play until Stop, Pause, or
    /// the end of a non-looping clip (pitch-scaled, unscaled time); a one-shot counts for its length.</summary>
    public sealed class AudioSource : Behaviour
    {
        float volumeValue = 1f, pitchValue = 1f, blend, pan;
        float position, since, oneShotUntil;
        bool playing, paused;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float pitch { get => pitchValue; set => pitchValue = Mathf.Clamp(value, -3f, 3f); }
        public float spatialBlend { get => blend; set => blend = Mathf.Clamp01(value); }
        public float panStereo { get => pan; set => pan = Mathf.Clamp(value, -1f, 1f); }

        static float Now => Time.unscaledTime;
        float Position => playing && !paused ? position + (Now - since) * Math.Abs(pitchValue) : position;

        public bool isPlaying
        {
            get
            {
                if (Now < oneShotUntil) return true;
                if (!playing || paused || !clip) return false;
                if (!loop && Position >= clip.length) { playing = false; position = 0f; return false; }
                return true;
            }
        }
        /// <summary>Seconds into the clip; a stopped source starts Play from here.</summary>
        public float time
        {
            get
            {
                if (!clip || clip.length <= 0f) return 0f;
                float p = Position;
                return loop ? p % clip.length : p >= clip.length ? 0f : p;
            }
            set { position = clip ? Mathf.Clamp(value, 0f, clip.length) : 0f; since = Now; }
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
            // A playing or paused source starts over; a stopped one starts where time was set.
            if (playing || paused || position >= clip.length) position = 0f;
            playing = true; paused = false; since = Now;
        }
        public void Stop() { playing = paused = false; position = 0f; oneShotUntil = 0f; }
        public void Pause()
        {
            if (!playing || paused) return;
            position = Position; paused = true;
        }
        public void UnPause()
        {
            if (!paused) return;
            paused = false; since = Now;
        }
        public void PlayOneShot(AudioClip oneShot) => PlayOneShot(oneShot, 1f);
        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            if (!oneShot) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            if (!CanPlay()) return;
            float rate = Math.Abs(pitchValue);
            if (rate > 0f) oneShotUntil = Math.Max(oneShotUntil, Now + oneShot.length / rate);
        }
    }
}
