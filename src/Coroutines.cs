using System;
using System.Collections;
using UnityEngine;

namespace Extensions
{
	public static class Coroutines
	{
		// Runs the coroutines that have no owner. It survives scene loads, and is made again when
		// something destroyed it.
		public class Runner : MonoBehaviour { }

		static Runner runner;

		// Sums of frame times fall a little short (1.4999999 for 1.5 s); this keeps them from
		// costing an extra frame.
		const float Allowance = 0.0001f;

		static MonoBehaviour Host(MonoBehaviour _owner)
		{
			if (_owner != null)
				return _owner;
			if (runner == null)
			{
				GameObject go = new GameObject("_COROUTINES");
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<Runner>();
			}
			return runner;
		}

		/// <summary>
		/// A delay of 0 or less calls back on the next frame. With an owner the wait ends with the
		/// owner's coroutines.
		/// </summary>
		public static void CallTimeDelay(float delay, Action callBack, bool unscaled = false, MonoBehaviour owner = null)
		{
			Host(owner).StartCoroutine(TimeDelay(delay, callBack, unscaled));
		}

		static IEnumerator TimeDelay(float _delay, Action _callBack, bool _unscaled)
		{
			float _time = 0f;
			do
			{
				yield return null;
				_time += _unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
			}
			while (_time + Allowance < _delay);
			_callBack();
		}

		public static void CallFrameDelay(int frames, Action callBack)
		{
			Host(null).StartCoroutine(FrameDelay(frames, callBack));
		}

		static IEnumerator FrameDelay(int _frames, Action _callBack)
		{
			for (int i = 0; i < _frames; i++)
				yield return null;
			_callBack();
		}

		// 12345 -> "12 345" for (" ", 3).
		public static string Separate(this string text, string separator, int group)
		{
			for (int i = text.Length - group; i > 0; i -= group)
				text = text.Insert(i, separator);
			return text;
		}

		public static bool ContainsLayer(this Camera camera, GameObject obj)
		{
			return (camera.cullingMask & (1 << obj.layer)) != 0;
		}

		// Takes listeners both as AddEventListener(handler) and as += handler.
		public class InterpolationEvent
		{
			Action<Interpolation> handlers;

			public void AddEventListener(Action<Interpolation> _handler)
			{
				handlers += _handler;
			}

			public static InterpolationEvent operator +(InterpolationEvent _event, Action<Interpolation> _handler)
			{
				_event.AddEventListener(_handler);
				return _event;
			}

			public void Invoke(Interpolation _sender)
			{
				if (handlers != null)
					handlers(_sender);
			}
		}

		/// <summary>
		/// Runs from 'from' to 'to' in 'duration' seconds, one step a frame. onProgress comes each
		/// frame and once with the final value; a loop then starts over and counts 'frame', a single
		/// run raises onElapsed and onStop. Stop raises only onStop.
		/// </summary>
		public class Interpolation
		{
			public InterpolationEvent onProgress = new InterpolationEvent();
			public InterpolationEvent onElapsed = new InterpolationEvent();
			public InterpolationEvent onStop = new InterpolationEvent();

			public float duration;
			public int frame { get; private set; }

			float from, to, time;
			bool loop, unscaled;
			MonoBehaviour owner, host;
			Coroutine routine;
			int run;

			public Interpolation(float duration, float from, float to, bool loop = false, MonoBehaviour owner = null, bool unscaled = false)
			{
				this.duration = duration;
				this.from = from;
				this.to = to;
				this.loop = loop;
				this.owner = owner;
				this.unscaled = unscaled;
			}

			bool Ended
			{
				get { return time + Allowance >= duration; }
			}

			float Progress
			{
				get { return Ended ? 1f : time / duration; }
			}

			// The end gives exactly 'to'.
			float Map(float _t)
			{
				return _t >= 1f ? to : from + (to - from) * _t;
			}

			public float Linear { get { return Map(Progress); } }

			public float Faster
			{
				get { float p = Progress; return Map(p * p); }
			}

			public float FastSlow
			{
				get { float p = Progress; return Map(p * p * (3f - 2f * p)); }
			}

			// Eased out: fast at first, slow at the end. Strength 0 leaves the value as it is.
			public static float MakeSlower(float value, float strength)
			{
				return 1f - Mathf.Pow(1f - value, 1f + strength);
			}

			public void Start()
			{
				Halt();
				time = 0f;
				frame = 0;
				host = Host(owner);
				routine = host.StartCoroutine(Run(run));
			}

			public void Stop()
			{
				if (Halt())
					onStop.Invoke(this);
			}

			// The run counter lets a coroutine notice that a listener stopped or restarted it.
			bool Halt()
			{
				bool _running = routine != null && host != null;
				if (_running)
					host.StopCoroutine(routine);
				routine = null;
				run++;
				return _running;
			}

			IEnumerator Run(int _run)
			{
				while (true)
				{
					yield return null;
					time += unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
					bool _end = Ended;
					onProgress.Invoke(this);
					if (_run != run)
						yield break;
					if (!_end)
						continue;
					if (loop)
					{
						frame++;
						time = 0f;
						continue;
					}
					routine = null;
					run++;
					onElapsed.Invoke(this);
					onStop.Invoke(this);
					yield break;
				}
			}
		}
	}
}
