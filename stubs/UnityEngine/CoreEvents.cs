// Stand-in for the Unity engine (UnityEngine.Events): runtime listeners only.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase
	{
		readonly List<Delegate> calls = new List<Delegate>();

		protected void Add(Delegate call) { calls.Add(call); }

		public void RemoveAllListeners() { calls.Clear(); }

		// A copy, so listeners may add or remove listeners while the event runs.
		protected Delegate[] Calls() { return calls.ToArray(); }
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }

		public void Invoke()
		{
			foreach (Delegate d in Calls()) ((UnityAction)d)();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }

		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in Calls()) ((UnityAction<T0>)d)(arg0);
		}
	}

	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { Add(call); }

		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (Delegate d in Calls()) ((UnityAction<T0, T1>)d)(arg0, arg1);
		}
	}
}
