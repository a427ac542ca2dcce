// Stand-in for the Unity engine's video (UnityEngine.Video), not the engine: nothing is decoded or shown.
// A player "plays" for its clip's length in game time (0 for a URL or a clip without one: it ends on the
// next frame), then raises loopPointReached and stops unless it loops.
namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode { None, AudioSource, Direct }

    public sealed class VideoClip : Object
    {
        public double length { get; set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private readonly System.Collections.Generic.Dictionary<ushort, AudioSource> audioTargets = new System.Collections.Generic.Dictionary<ushort, AudioSource>();
        private bool playing;

        public event EventHandler loopPointReached;

        public VideoClip clip { get; set; }
        public string url { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool isPaused { get; private set; }
        public bool isPlaying => playing && !isPaused;
        public double time { get; set; }
        public RenderTexture targetTexture { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public ushort controlledAudioTrackCount { get; set; }

        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => audioTargets[trackIndex] = source;

        public AudioSource GetTargetAudioSource(ushort trackIndex) => audioTargets.TryGetValue(trackIndex, out var s) ? s : null;

        public void Play()
        {
            playing = true;
            isPaused = false;
        }

        public void Pause() => isPaused = playing;

        public void Stop()
        {
            playing = isPaused = false;
            time = 0;
        }

        internal override void EngineEnable()
        {
            if (playOnAwake) Play();
        }

        internal override void EngineFrame()
        {
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (time < (clip?.length ?? 0)) return;
            time = 0;
            playing = isLooping;
            loopPointReached?.Invoke(this);
        }
    }
}
