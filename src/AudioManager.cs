/*
 * Plays audio clips by adding one AudioSource per sound to a GameObject and routing it through a
 * group of one AudioMixer. Play calls Init so a static instance exists before a Sound is built.
 * The Sound constructor configures its source, starts it and registers itself in
 * instance.currentSounds. Update walks that list every frame, reapplying pitch so time-scale
 * changes take effect and deleting sounds that have stopped; KillAllSounds only stops sounds and
 * leaves removal to Update. MixDown and MixUp are coroutines that fade a Sound's volume over
 * unscaled time, and each Sound starts them on a MonoBehaviour through its wrappers.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;


[ExecuteInEditMode]
public class AudioManager : MonoBehaviour {

	public static float defaultMinDist = 1f;
	public static float defaultMaxDist = 4f;
	public static float defaultDopler = 1;
    public static AudioRolloffMode defaultRollOffMode = AudioRolloffMode.Linear;

	public AudioMixer	mixer;
	public static AudioManager instance;
	public int defaultGroupIndex = 1;

	public List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
	public List<Sound> currentSounds   = new List<Sound>();

    bool isFocus = true;
    public AudioManager()
    {
        // The constructor sets the static instance when none is alive, which also runs when Unity
        // creates the component; a later manager then destroys itself in OnEnable.
        if (instance == null)
            instance = this;
    }
    private void OnValidate()
    {
    }

    /// <summary>
    /// Creates a GameObject with a manager only when no instance exists; the constructor sets
    /// instance as the component is added.
    /// </summary>
    public static void Init()
    {
        if (instance != null)
            return;

        GameObject go = new GameObject("AudioManager");
        instance = go.AddComponent<AudioManager>();
    }
		
	/// <summary>
	/// Linear search by group name that returns the first match, or null when no group has that
	/// name, which includes any call made before Awake fills the list.
	/// </summary>
	public AudioMixerGroup GetGroup(string name)
	{
		for(int i = 0; i < groups.Count; i++)
		{
			if(groups[i].name == name)
			{
				return groups[i];
			}
		}
		return null;
	}

	
    #region Lifetime
	void OnEnable()
	{
		// Destroy(this) removes only this component and leaves its GameObject in place.
		if (instance != null && instance != this)
		{//if there is a AudioManager and it is not this one
			Destroy(this);	
			return;
		}
	}
	
	void Awake()
	{
		// Without an assigned mixer, the first AudioMixer that Resources.FindObjectsOfTypeAll
		// returns from loaded objects is used.
		if(mixer == null)
		{
            AudioMixer[] mixers = Resources.FindObjectsOfTypeAll<AudioMixer>();

            if (mixers.Length > 0)
                mixer = mixers[0];
            else
                Debug.LogError("There is no AudioMixer");
		}

        if (mixer != null)
        {
			// An empty path matches every group, so the list ends up holding all groups of the
			// mixer.
			AudioMixerGroup[] _groups = mixer.FindMatchingGroups( string.Empty );
			groups = new List<AudioMixerGroup>();
			for (int i = 0; i < _groups.Length; i++)
				groups.Add(_groups[i]);

			// Keeps the index usable by Play: with 3 groups an index of 5 becomes 2, and with no
			// groups it becomes 0.
			defaultGroupIndex = Mathf.Clamp(defaultGroupIndex, 0, Mathf.Max(0, groups.Count - 1));
		}

		// Sounds registered before Awake are dropped from the list here.
		currentSounds = new List<Sound>();
	}

	void Update()
	{
        // While the listener is paused or the application lacks focus, no sound is checked or
        // deleted.
        if (AudioListener.pause)
            return;

        if (!isFocus)
            return;

		for(int i = 0; i < currentSounds.Count; i++)
		{
			Sound s = currentSounds[i];

            // Reassigning Pitch recomputes the source pitch and volume from the current
            // Time.timeScale, so pitch 1 at timeScale 0.5 plays at 0.5 and timeScale 0 silences
            // the source.
            s.Pitch = s.Pitch;

			// Sound's == operator treats a Sound whose AudioSource is missing or destroyed as
			// null, so such entries take the else branch and are removed. Sources that are not
			// active and enabled are kept even when stopped.
			if(s != null && s.audioSource != null)
			{
				if (s.audioSource.isActiveAndEnabled)
				{
					// A paused sound reports not playing, so the pause flag is checked to keep it
					// from being deleted. Delete removes the entry from currentSounds, so the index
					// is stepped back.
					if(!s.IsPlaying && !s.IsPaused)
					{
						s.Delete();
						i--;
					}
				}
			}
			else
			{
				currentSounds.Remove(s);
				i--;
			}
		}
	}

    #endregion

    /// <summary>
    /// Returns null for a null clip. Otherwise the Sound is tracked by the manager and plays at
    /// once if its GameObject is active. Without a player the sound lives on the manager's
    /// GameObject, and without a group it uses the default group when any group exists.
    /// </summary>
    public static Sound Play(AudioClip clip, GameObject player = null, float volume = 1f, float pitch = 1f, AudioMixerGroup group = null, bool loop = false, bool is2D = false, bool ignoreEffect = false, bool ignoreTimeScale = true)
	{
		Init();

        if (clip == null)
            return null;

        if (player == null)
			player = instance.gameObject;

		if(group == null && instance.groups.Count > 0)
		{
			group = instance.groups[instance.defaultGroupIndex];
		}

		Sound sound = new Sound( group, player, clip, volume, pitch, is2D, ignoreEffect, loop, ignoreTimeScale);

		return sound;
	}
		
	public static void KillAllSounds()
	{
		KillAllSounds(null);
	}


	/// <summary>
	/// A null group matches every sound. Matching sources are muted and stopped but stay in the
	/// list; Update deletes them once they report not playing.
	/// </summary>
	public static void KillAllSounds(AudioMixerGroup _group)
	{
		Init();

		foreach(Sound s in instance.currentSounds)
		{
			if(_group == null || s.group == _group)
			{
				s.audioSource.mute = true;
				s.audioSource.Stop();
			}
		}
	}

	/// <summary>
	/// Fades from the current volume to 0 over _time seconds of unscaled time, so it also runs
	/// while Time.timeScale is 0. With _time 0.5 and a start volume of 0.8, the volume is 0.4 after
	/// 0.25 s. The end sets exactly 0 and stops the source when _stop is set.
	/// </summary>
	public static IEnumerator MixDown(Sound _sound, float _time = 0.5f, bool _stop = false)
	{
		float t = 0f;
		float p = 0f;
		float v = 0f;
		float vol = _sound.Volume;

		while(t < _time)
		{
            t += Time.unscaledDeltaTime;

            p = Mathf.Clamp( t / _time, 0, 1);

			v = Mathf.Lerp(vol, 0f, p);

			_sound.Volume = v;
            
			yield return new WaitForEndOfFrame();
		}

		_sound.Volume = 0;
		if (_stop && _sound.audioSource != null)
            _sound.audioSource.Stop();
    }

	/// <summary>
	/// Fades from the current volume to _volume, first rewinding the source to 0 when _restart is
	/// set, and sets _volume exactly at the end. Does nothing for a null Sound or one without a
	/// source.
	/// </summary>
	public static IEnumerator MixUp(Sound _sound, float _volume = 1f, float _time = 0.5f, bool _restart = true)
	{
		if (_sound != null && _sound.audioSource != null)
		{
			float t = 0f;
			float vol = _sound.Volume;

			if (_restart)
				_sound.audioSource.time = 0f;

			while (t < _time)
			{
				t += Time.unscaledDeltaTime;

				_sound.Volume = Mathf.Lerp(vol, _volume, t / _time);

				yield return new WaitForEndOfFrame();
			}

			_sound.Volume = _volume;
		}
	}

	/// <param name="value">Value between 0 < value <= 1</param>
	public static float FloatToDecibel(float value)
	{
		// Zero maps to -80 dB, the floor that DecibelToFloat maps back to 0.
		if( value == 0f ) return -80f;

		// 40 times log10: 0.5 gives about -12.04, 0.1 gives -40 and 0.01 gives -80.
		return 40f * Mathf.Log10( value );
	}

	/// <param name="value">Value between -80 < value <= 0</param>
	public static float DecibelToFloat(float value)
	{
		if( value <= -80f ) return 0f;

		// Inverse of FloatToDecibel, so -12.04 gives about 0.5.
		return Mathf.Pow( 10f, value / 40f );
	}
	
	public void OnApplicationFocus(bool focus)
	{
		// Update skips all work while focus is false.
		isFocus = focus;
	}


	/// <summary>
	/// Wraps one AudioSource on a GameObject and keeps the requested volume and pitch apart from
	/// the values written to the source, so time scaling can be reapplied later.
	/// </summary>
	[System.Serializable]
	public class Sound 
	{
		public readonly AudioMixerGroup	 group;
        public readonly GameObject       gameObject;
        public readonly AudioSource      audioSource;

        bool _isPaused = false;
        float _volume = 0;
        float _pitch = 0;
        bool  _is2D = false;
        bool  _ignoreTimeScale = false;

        public Sound(AudioMixerGroup _group, GameObject _player, AudioClip _clip, float _vol, float _pitch, bool _is2D, bool _ignoreEffect, bool _loop, bool _ignoreTimeScale)
		{
			// With no player or clip, the fields stay null, nothing plays and the Sound is not
			// registered; such a Sound then compares equal to null.
			if (	_player == null
				||  _clip   == null)
				return;
			
			gameObject  = _player;
			group       = _group;
			audioSource = _player.AddComponent<AudioSource>();
			
			audioSource.clip      = _clip;
	
            // Is2D applies the group and spatial defaults. Pitch must be set before Volume because
            // the Volume setter reads Pitch. AudioManager.instance must exist for the registration
            // below, which Play ensures through Init.
            this.Loop             = _loop;
			this.Is2D             = _is2D;
			this.IgnoreEffect     = _ignoreEffect;
            this.IgnoreTimeScale  = _ignoreTimeScale;          
            this.Pitch            = _pitch;
			this.Volume           = _vol;
	       
            if( audioSource.gameObject.activeInHierarchy )
                audioSource.Play();


            AudioManager.instance.currentSounds.Add(this);

		}
		
        public string Name
        {
            get
            {
                if (Clip != null)
                    return Clip.name;

                return null;
            }
        }

        public bool IsPaused
        {
            get { return _isPaused; }
        }

        public AudioClip Clip
        {
            get
            {
                if (audioSource != null)
                    return audioSource.clip;

                return null;
            }
        }

		public float Volume
		{
			get
			{
				return _volume;
			}
			
			set
			{
				// _volume keeps the requested value even while the source is silenced, so a later
				// timeScale change restores it.
				_volume = value;

				if( audioSource != null )
				{
					if(!IgnoreTimeScale)
					{
						// When the scaled pitch is zero, as at timeScale 0, the source volume is
						// forced to 0.
						if((Pitch * Time.timeScale).Equals(0f))
							audioSource.volume = 0f;
						else
							audioSource.volume = value;				
					}
					else
					{
						audioSource.volume = _volume;
					}
				}
			}
		}

		public float Pitch
		{
			get
			{
				return _pitch;
			}
			
			set
			{
				_pitch = value;

				if( audioSource != null )
				{
					if(!IgnoreTimeScale)
					{
						// Pitch 1.2 at timeScale 0.5 gives a source pitch of 0.6. Volume is
						// reapplied afterwards so that a zero product silences the source.
						audioSource.pitch = value * Time.timeScale;
						Volume = _volume;
					}
					else
					{
						audioSource.pitch = value;
					}
				}
			}
		}

		public void SetClip(AudioClip _clip)
		{
			if (_clip != null)
			{
				// Swaps the clip and restarts it from time 0; a null clip is ignored.
				audioSource.clip = _clip;
				audioSource.Play();
				audioSource.time = 0f;
			}
		}
		
		public bool IgnoreEffect
		{
			get
			{
				if (audioSource != null)
					return audioSource.bypassEffects;
				
				return false;
			}
			set
			{ 
				audioSource.bypassEffects = value;
			}
		}

		public bool Loop
		{
			get
			{
				if (audioSource != null)
					return audioSource.loop;

				return false;
			}
			set
			{
				audioSource.loop = value;
			}
		}

		public bool IsPlaying
		{
			get
			{
				if (audioSource != null)
					return audioSource.isPlaying;

				return false;
			}
		}

        public bool Is2D
        {
            get
            {
                return _is2D;
            }
            set
            {
                _is2D = value;
                SetSource();
            }
        }

        public bool IgnoreTimeScale
        {
            get
            {
                return _ignoreTimeScale;
            }
            set
            {
                // Reapplies pitch, and through it volume, under the new mode.
                _ignoreTimeScale = value;
                Pitch = _pitch;
            }
        }

        void SetSource()
		{
			audioSource.outputAudioMixerGroup = group;
			
			// A value of 0 is fully 2D and 1 is fully 3D; the static rolloff, doppler and distance
			// defaults follow.
			if ( Is2D ) audioSource.spatialBlend = 0f;
			else audioSource.spatialBlend = 1f;
			
			audioSource.rolloffMode	= AudioManager.defaultRollOffMode;
			audioSource.dopplerLevel			= AudioManager.defaultDopler;
			audioSource.minDistance				= AudioManager.defaultMinDist;
			audioSource.maxDistance				= AudioManager.defaultMaxDist;
		}
		
		/// <summary>
		/// Only the AudioSource component is destroyed, not its GameObject. A Sound without a
		/// source is left untouched.
		/// </summary>
		public void Delete()
		{
			if( audioSource != null )
			{
				AudioManager.instance.currentSounds.Remove(this);

				audioSource.Stop();
                GameObject.Destroy(audioSource);
                System.GC.SuppressFinalize(this);

            }
		}

		public Coroutine MixDown(MonoBehaviour owner, float _time = 0.5f, bool _stop = false)
		{
			// Returns null without fading when owner is destroyed or inactive. The fade ends early
			// if owner's coroutines stop.
			if (owner && owner.isActiveAndEnabled)
			{
				return owner.StartCoroutine(AudioManager.MixDown(this, _time, _stop));
			}

            return null;
		}
		
		public Coroutine MixUp(MonoBehaviour owner, float _volume = 1f, float _time = 0.5f, bool _restart = true)
		{
			if (owner && owner.isActiveAndEnabled)
			{
				return owner.StartCoroutine(AudioManager.MixUp(this, _volume, _time, _restart));
			}

            return null;
		}

		public void Pause()
		{
			if (audioSource != null)
			{
				// The flag lets Update keep a paused sound and lets Play resume it instead of
				// restarting it.
				_isPaused = true;
				audioSource.Pause();
			}
		}

        public void Play()
        {
            if (audioSource != null)
            {
                if (_isPaused)
                {
                    audioSource.UnPause();
                    _isPaused = false;
                }
                else
                {
                    audioSource.Play();
                }
            }
        }

        public override string ToString()
        {
            return "(AudioManager.Sound) " + this.Name;
        }

        public override int GetHashCode()
        {
            if( audioSource != null )
                return base.GetHashCode() + audioSource.GetHashCode();

            return base.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            // A Sound without a live AudioSource equals null, and Update relies on this through
            // the == operator.
            if (audioSource == null && obj == null)
                return true;

            if (obj == null)
                return false;

            if (obj is Sound)
            {
                Sound compareTo = (Sound)obj;

                // Two Sounds are equal when they share the same AudioSource; when the other Sound
                // has none, only the same instance matches.
                if (compareTo.audioSource != null)
                {
                    if (compareTo.audioSource == this.audioSource)
                        return true;
                }
                else
                {
                    return object.ReferenceEquals(this, compareTo);
                }
            }

            return false;
        }

        public static bool operator ==(Sound a, Sound b)
        {
            // The static object.Equals does the null checks without recursing into this operator.
            if (object.Equals(a, null) && object.Equals(b, null))
                return true;

            if (object.Equals(a, null))
                return false;

            return a.Equals(b);
        }

        public static bool operator !=(Sound a, Sound b)
        {
            return !(a == b);
        }
    }
}
