// Stand-in for the Unity engine (Behaviour, MonoBehaviour, coroutines and yield instructions, AsyncOperation).
using System;
using System.Collections;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool enabledField = true;
		internal bool awoken, hasStarted, live;

		public Behaviour()
		{
			Engine.behaviours.Add(this);
		}

		// Changing it on an active object runs OnEnable/OnDisable; coroutines keep running.
		public bool enabled
		{
			get { return enabledField; }
			set
			{
				if (enabledField == value) return;
				enabledField = value;
				if (!awoken || destroyed) return;
				if (value && !live && gameObject.activeInHierarchy)
				{
					live = true;
					Engine.Call(this, Engine.HooksOf(this).onEnable);
				}
				else if (!value && live)
				{
					live = false;
					Engine.Call(this, Engine.HooksOf(this).onDisable);
				}
			}
		}

		public bool isActiveAndEnabled { get { return enabledField && !destroyed && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		// Runs to the first yield at once. Unity refuses (and logs) on an inactive object.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartRoutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) routine.done = true;
		}

		public void StopAllCoroutines() { Engine.StopRoutines(this); }

		// Invokes run on game time by method name; they end with CancelInvoke or the behaviour's destruction.
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Engine.CancelInvokes(this, null); }
		public void CancelInvoke(string methodName) { Engine.CancelInvokes(this, methodName); }
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal int frame;
		internal bool done, endOfFrame;

		internal Coroutine() { }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	// Waits on the simulated real time, so it ignores Time.timeScale.
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float until;

		public WaitForSecondsRealtime(float time)
		{
			until = Time.realtimeSinceStartup + time;
		}

		public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;

		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; protected internal set; }
		public float progress { get; protected internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}
}
