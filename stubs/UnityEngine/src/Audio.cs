// Stand-in for the Unity engine (UnityEngine.CoreModule), not the engine: no sound is played. A source
// "plays" its clip for the clip's length in game time (a WAV file's length from its header, an MP3's
// from its first frame's bit rate), then stops, as a player would.
namespace UnityEngine
{
    public enum AudioType { UNKNOWN, WAV, MPEG, OGGVORBIS }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        internal static AudioClip FromFile(byte[] d)
        {
            var clip = new AudioClip();
            if (d.Length > 44 && d[0] == 'R' && d[1] == 'I' && d[2] == 'F' && d[3] == 'F')
            {
                // WAV: bytes per second in the fmt chunk, the sound in the data chunk.
                int byteRate = System.BitConverter.ToInt32(d, 28);
                for (int i = 12; i + 8 <= d.Length; i += 8 + System.BitConverter.ToInt32(d, i + 4))
                    if (d[i] == 'd' && d[i + 1] == 'a' && d[i + 2] == 't' && d[i + 3] == 'a' && byteRate > 0)
                    {
                        clip.length = (float)System.BitConverter.ToInt32(d, i + 4) / byteRate;
                        break;
                    }
                return clip;
            }
            int start = d.Length > 10 && d[0] == 'I' && d[1] == 'D' && d[2] == '3' ? 10 + ((d[6] << 21) | (d[7] << 14) | (d[8] << 7) | d[9]) : 0;
            int[] kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
            for (int i = start; i + 2 < d.Length; i++)
                if (d[i] == 0xFF && (d[i + 1] & 0xE0) == 0xE0 && (d[i + 2] >> 4) > 0 && (d[i + 2] >> 4) < 15)
                {
                    clip.length = (d.Length - i) * 8f / (kbps[d[i + 2] >> 4] * 1000f);
                    break;
                }
            return clip;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public bool isPlaying => playing && !paused;

        public void Play()
        {
            playing = clip != null;
            paused = false;
            time = 0f;
        }

        public void Pause() => paused = playing;

        public void UnPause() => paused = false;

        public void Stop()
        {
            playing = paused = false;
            time = 0f;
        }

        internal override void EngineEnable()
        {
            if (playOnAwake && clip != null) Play();
        }

        internal override void EngineFrame()
        {
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (time < clip.length) return;
            time = 0f;
            playing = loop;
        }
    }
}
