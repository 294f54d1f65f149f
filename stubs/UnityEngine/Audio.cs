// Stand-in for the Unity engine (UnityEngine.Audio, AudioSource, AudioClip, AudioListener): keeps playback state, plays no sound.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        // Stand-in only: Unity loads mixers from assets; the start builds one here.
        public static AudioMixer Create(string name, string[] groupNames, string[] exposedFloats)
        {
            AudioMixer mixer = new AudioMixer();
            mixer.name = name;
            foreach (string g in groupNames)
                mixer.groups.Add(new AudioMixerGroup(g, mixer));
            foreach (string f in exposedFloats)
                mixer.floats[f] = 0f;
            return mixer;
        }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return groups.FindAll(g => g.name.Contains(subPath ?? string.Empty)).ToArray();
        }

        // Only exposed parameters can be set or read, as in Unity.
        public bool SetFloat(string name, float value)
        {
            if (!floats.ContainsKey(name)) return false;
            floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return floats.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(string name, AudioMixer mixer)
        {
            this.name = name;
            audioMixer = mixer;
        }

        public AudioMixer audioMixer { get; private set; }
    }
}

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        // A silent clip of that many samples per channel.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            return clip;
        }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause;
    }

    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> sources = new List<AudioSource>();

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool mute;
        public bool ignoreListenerPause;
        public bool loop;
        public bool bypassEffects;
        public float spatialBlend;
        public AudioRolloffMode rolloffMode;
        public float dopplerLevel = 1f;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioMixerGroup outputAudioMixerGroup;
        bool playing;
        bool paused;
        bool oneShot;
        float position;

        static AudioSource()
        {
            Engine.BeforeFrame += Advance;
        }

        public AudioSource()
        {
            sources.Add(this);
        }

        public bool isPlaying { get { return playing && !paused; } }

        public float time
        {
            get { return position; }
            set { position = clip != null ? Mathf.Clamp(value, 0f, clip.length) : 0f; }
        }

        public void Play()
        {
            // An inactive or disabled source just does nothing here, without the warning Unity
            // logs when asked to play one.
            if (clip == null || !isActiveAndEnabled) return;
            playing = true;
            paused = false;
            position = 0f;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0f;
        }

        public void Pause()
        {
            if (playing) paused = true;
        }

        public void UnPause()
        {
            paused = false;
        }

        // The sound a VideoPlayer sends here moves the time on, unless the listener pause holds it.
        internal void Feed(float dt)
        {
            if (!AudioListener.pause || ignoreListenerPause) position += dt;
        }

        // A temporary object plays the clip and is destroyed once it ends.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip == null) return;
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.spatialBlend = 1f;
            source.oneShot = true;
            source.Play();
        }

        // Playback runs on real (unscaled) time, faster or slower with the pitch.
        static void Advance(float dt)
        {
            sources.RemoveAll(s => s == null);
            foreach (AudioSource s in sources.ToArray())
            {
                if (!s.isPlaying || !s.isActiveAndEnabled || AudioListener.pause && !s.ignoreListenerPause) continue;
                float length = s.clip != null ? s.clip.length : 0f;
                // A negative pitch still moves the time forward here, whereas Unity plays the clip
                // backwards.
                s.position += dt * Math.Abs(s.pitch);
                if (s.position < length) continue;
                if (s.loop && length > 0f)
                {
                    s.position %= length;
                    continue;
                }
                s.Stop();
                if (s.oneShot) Object.Destroy(s.gameObject);
            }
        }
    }
}
