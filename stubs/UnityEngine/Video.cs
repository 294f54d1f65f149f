// Stand-in for the Unity engine (UnityEngine.Video): fetches the url over HTTP and plays a fixed-length video whose sound only moves a target AudioSource's time on, draws nothing.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }

    public enum VideoSource { VideoClip, Url }

    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    public class VideoClip : Object
    {
        public double length { get { return VideoPlayer.Length; } }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        // Every video of the stand-in lasts 10 s at 30 frames per second.
        internal const double Length = 10.0;

        static readonly List<VideoPlayer> players = new List<VideoPlayer>();

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public VideoRenderMode renderMode = VideoRenderMode.CameraFarPlane;
        public bool playOnAwake = true;
        public bool isLooping;
        public VideoAspectRatio aspectRatio = VideoAspectRatio.FitVertically;
        public VideoSource source;
        public string url;
        public VideoClip clip;
        public RenderTexture targetTexture;
        public ushort controlledAudioTrackCount;
        public VideoAudioOutputMode audioOutputMode = VideoAudioOutputMode.Direct;
        readonly Dictionary<ushort, AudioSource> audioTargets = new Dictionary<ushort, AudioSource>();
        readonly Dictionary<ushort, bool> audioTracks = new Dictionary<ushort, bool>();
        bool preparing;
        bool answered;
        string answerError;
        bool wantPlay;
        bool startPending;
        int generation;

        static VideoPlayer()
        {
            Engine.BeforeFrame += Advance;
        }

        public VideoPlayer()
        {
            players.Add(this);
        }

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double time { get; set; }
        /// <summary>
        /// A fixed 30 frames per second, so frameCount is always 10 × 30 = 300; in Unity both come
        /// from the video being played.
        /// </summary>
        public float frameRate { get { return 30f; } }
        public ulong frameCount { get { return (ulong)(Length * frameRate); } }
        public Texture texture { get { return targetTexture; } }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            audioTargets[trackIndex] = source;
        }

        public void EnableAudioTrack(ushort trackIndex, bool enabled)
        {
            audioTracks[trackIndex] = enabled;
        }

        // The answer is taken on a later frame: prepareCompleted, or errorReceived with the reason.
        public void Prepare()
        {
            if (isPrepared || preparing) return;
            preparing = true;
            int gen = generation;
            if (source == VideoSource.Url)
            {
                HttpFetch.Get(url, 0, f =>
                {
                    if (gen != generation) return;
                    answered = true;
                    answerError = f.error;
                });
            }
            else
            {
                answered = true;
                answerError = clip != null ? null : "No video clip to prepare";
            }
        }

        public void Play()
        {
            if (!isPrepared)
            {
                wantPlay = true;
                Prepare();
                return;
            }
            if (isPlaying) return;
            isPlaying = true;
            startPending = true;
        }

        public void Stop()
        {
            generation++;
            isPlaying = false;
            isPrepared = false;
            preparing = false;
            answered = false;
            wantPlay = false;
            startPending = false;
            time = 0;
        }

        static void Advance(float dt)
        {
            players.RemoveAll(p => p == null);
            foreach (VideoPlayer p in players.ToArray())
            {
                if (p != null && p.isActiveAndEnabled) p.Tick(dt);
            }
        }

        void Tick(float dt)
        {
            if (startPending)
            {
                startPending = false;
                if (started != null) started(this);
            }
            else if (isPlaying)
            {
                time += dt;
                bool on;
                foreach (KeyValuePair<ushort, AudioSource> target in audioTargets)
                    if (audioOutputMode == VideoAudioOutputMode.AudioSource && target.Value != null && audioTracks.TryGetValue(target.Key, out on) && on)
                        target.Value.Feed(dt);
                if (time >= Length)
                {
                    if (isLooping) time -= Length;
                    else
                    {
                        time = Length;
                        isPlaying = false;
                    }
                    if (loopPointReached != null) loopPointReached(this);
                }
            }

            if (!answered) return;
            answered = false;
            preparing = false;
            if (answerError != null)
            {
                wantPlay = false;
                if (errorReceived != null) errorReceived(this, answerError);
                return;
            }
            isPrepared = true;
            if (prepareCompleted != null) prepareCompleted(this);
            if (wantPlay && this != null)
            {
                wantPlay = false;
                Play();
            }
        }
    }
}
