// Stand-in for the Unity engine (the player loop): frames, life cycle, coroutines, invokes, scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static partial class Engine
	{
		internal static readonly LinkedList<Object> objects = new LinkedList<Object>();
		internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
		internal static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		internal static GameObject constructing;

		static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
		static readonly List<SceneLoad> sceneLoads = new List<SceneLoad>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static bool inEndOfFrame;
		static int building;
		static RenderTexture screenSource, screenTarget;

		// Raised at the very start of Step(dt), before time advances.
		internal static event Action<float> BeforeFrame;

		public static bool QuitRequested { get; internal set; }

		// How long an asynchronous scene load takes in simulated time (0: loaded by the next frame).
		public static float SceneLoadSeconds;

		// Script exceptions are logged and the frame goes on, as in Unity; they are also kept here.
		public static readonly List<Exception> Exceptions = new List<Exception>();

		class Invocation
		{
			public MonoBehaviour target;
			public string name;
			public float at, repeat;
			public bool done;
		}

		internal sealed class SceneLoad : AsyncOperation
		{
			internal int index;
		}

		// Destroys every object at once (no callbacks) and forgets pending work; scenes stay registered.
		public static void Reset(string playerPrefsPath = null)
		{
			foreach (Object o in objects)
			{
				o.destroyed = true;
				o.node = null;
			}
			objects.Clear();
			behaviours.Clear();
			pendingDestroys.Clear();
			sceneLoads.Clear();
			routines.Clear();
			invokes.Clear();
			Exceptions.Clear();
			SceneLoadSeconds = 0f;
			constructing = null;
			building = 0;
			inEndOfFrame = false;
			QuitRequested = false;
			Time.Reset();
			Screen.SetResolution(450, 800, false);
			Input.Clear();
			PlayerPrefs.Open(playerPrefsPath);
		}

		public static void RegisterScene(int buildIndex, Action build) { scenes[buildIndex] = build; }

		// Single load: destroys the roots not kept by DontDestroyOnLoad, then builds the scene.
		// Awake/OnEnable of the new objects run after the build action returns, so it can wire fields first.
		public static void LoadScene(int buildIndex)
		{
			Action build = scenes[buildIndex];
			foreach (GameObject go in RootObjects())
				if (!go.keep) go.DestroyNow();
			building++;
			try { build(); }
			finally { building--; }
			foreach (GameObject go in RootObjects())
				if (go.active) Propagate(go, true);
		}

		public static List<GameObject> RootObjects()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (Object o in objects)
			{
				GameObject g = o as GameObject;
				if (g != null && (object)g.rect.parentT == null) list.Add(g);
			}
			return list;
		}

		public static void Run(float seconds, float deltaTime = 1f / 60f)
		{
			int frames = (int)Math.Ceiling(seconds / deltaTime - 1e-4);
			for (int i = 0; i < frames; i++) Step(deltaTime);
		}

		public static void Step(float deltaTime = 1f / 60f)
		{
			if (BeforeFrame != null) BeforeFrame(deltaTime);
			Time.Advance(deltaTime);
			Input.NewFrame();
			RunSceneLoads();

			behaviours.RemoveAll(b => b.destroyed);
			Behaviour[] list = behaviours.ToArray();
			foreach (Behaviour b in list)
			{
				if (b.hasStarted || !b.live || b.destroyed) continue;
				b.hasStarted = true;
				IEnumerator e = Call(b, HooksOf(b).start) as IEnumerator;
				if (e != null && b is MonoBehaviour) ((MonoBehaviour)b).StartCoroutine(e);
			}
			foreach (Behaviour b in list)
				if (b.hasStarted && b.live && !b.destroyed) Call(b, HooksOf(b).update);
			RunRoutines(false);
			RunInvokes();
			foreach (Behaviour b in list)
				if (b.hasStarted && b.live && !b.destroyed) Call(b, HooksOf(b).lateUpdate);
			Render();
			RunRoutines(true);
			RunDestroys();
		}

		static void RunSceneLoads()
		{
			foreach (SceneLoad op in sceneLoads.ToArray())
			{
				if (op.progress < 0.9f)
					op.progress = SceneLoadSeconds > 0f ? Mathf.Min(0.9f, op.progress + 0.9f * Time.unscaledDeltaTime / SceneLoadSeconds) : 0.9f;
				if (!op.allowSceneActivation || op.progress < 0.9f)
					continue;
				sceneLoads.Remove(op);
				LoadScene(op.index);
				op.progress = 1f;
				op.isDone = true;
			}
		}

		internal static AsyncOperation QueueScene(int index)
		{
			if (!scenes.ContainsKey(index)) throw new ArgumentException("Scene " + index + " is not registered.");
			SceneLoad op = new SceneLoad { index = index };
			sceneLoads.Add(op);
			return op;
		}

		static void Render()
		{
			foreach (Camera cam in Camera.allCameras)
			{
				foreach (Component c in cam.gameObject.components.ToArray())
				{
					MonoBehaviour m = c as MonoBehaviour;
					if (m == null || !m.live || HooksOf(m).onRenderImage == null) continue;
					if (!screenSource) screenSource = new RenderTexture(0, 0, 0);
					if (!screenTarget) screenTarget = new RenderTexture(0, 0, 0);
					screenSource.width = screenTarget.width = (int)cam.pixelWidth;
					screenSource.height = screenTarget.height = (int)cam.pixelHeight;
					// Only the sizes of the two textures are set before the call; no camera image
					// is drawn into the source, whereas Unity renders the camera's view into it
					// first.
					Call(m, HooksOf(m).onRenderImage, new object[] { screenSource, screenTarget });
				}
			}
		}

		static void RunDestroys()
		{
			float now = Time.time;
			List<KeyValuePair<Object, float>> due = pendingDestroys.FindAll(p => p.Value <= now);
			pendingDestroys.RemoveAll(p => p.Value <= now);
			foreach (KeyValuePair<Object, float> p in due)
				if (!p.Key.destroyed) p.Key.DestroyNow();
		}

		// ---- life cycle ----

		internal sealed class Hooks
		{
			public MethodInfo awake, onEnable, start, update, lateUpdate, onDisable, onDestroy, onRenderImage;
		}

		static readonly Dictionary<Type, Hooks> hooks = new Dictionary<Type, Hooks>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> messages = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Hooks HooksOf(Behaviour b)
		{
			Type type = b.GetType();
			Hooks h;
			if (hooks.TryGetValue(type, out h)) return h;
			h = new Hooks
			{
				awake = Hook(type, "Awake"),
				onEnable = Hook(type, "OnEnable"),
				start = Hook(type, "Start"),
				update = Hook(type, "Update"),
				lateUpdate = Hook(type, "LateUpdate"),
				onDisable = Hook(type, "OnDisable"),
				onDestroy = Hook(type, "OnDestroy"),
				onRenderImage = Hook(type, "OnRenderImage", typeof(RenderTexture), typeof(RenderTexture))
			};
			hooks[type] = h;
			return h;
		}

		static MethodInfo Hook(Type type, string name, params Type[] args)
		{
			for (Type t = type; t != typeof(Behaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, Declared, null, args, null);
				if (m != null) return m;
			}
			return null;
		}

		// The method a message or invoke reaches: one parameter accepting the value, else none.
		internal static MethodInfo FindMessage(Type type, string name, object value)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!messages.TryGetValue(type, out byName)) messages[type] = byName = new Dictionary<string, MethodInfo[]>();
			MethodInfo[] found;
			if (!byName.TryGetValue(name, out found))
			{
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = type; t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(Declared))
						if (m.Name == name && m.GetParameters().Length <= 1) list.Add(m);
				byName[name] = found = list.ToArray();
			}
			MethodInfo none = null, one = null;
			foreach (MethodInfo m in found)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) none = none ?? m;
				else if (one == null && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) one = m;
			}
			return value == null ? none ?? one : one ?? none;
		}

		internal static object Call(object target, MethodInfo m, object[] args = null)
		{
			if (m == null) return null;
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException);
				return null;
			}
		}

		internal static void LogException(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogException(e);
		}

		// Awake once, then OnEnable when enabled. New objects of a scene build wait until the build ends.
		internal static void Activate(Behaviour b)
		{
			if (b.destroyed || (building > 0 && !b.awoken) || !b.gameObject.activeInHierarchy) return;
			if (!b.awoken)
			{
				b.awoken = true;
				Call(b, HooksOf(b).awake);
			}
			if (b.enabledField && !b.live && !b.destroyed && b.gameObject.activeInHierarchy)
			{
				b.live = true;
				Call(b, HooksOf(b).onEnable);
			}
		}

		static void Deactivate(Behaviour b)
		{
			if (b.live)
			{
				b.live = false;
				Call(b, HooksOf(b).onDisable);
			}
			if (b is MonoBehaviour) StopRoutines((MonoBehaviour)b);
		}

		// Runs the activation change through go and its children that are active themselves.
		internal static void Propagate(GameObject go, bool on)
		{
			foreach (Component c in go.components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b == null || b.destroyed) continue;
				if (on) Activate(b);
				else Deactivate(b);
			}
			foreach (Transform child in go.rect.children.ToArray())
				if (child.gameObject.active && !child.destroyed) Propagate(child.gameObject, on);
		}

		// ---- coroutines ----

		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator e)
		{
			Coroutine c = new Coroutine { owner = owner, routine = e };
			routines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopRoutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in routines)
				if (ReferenceEquals(c.owner, owner)) c.done = true;
		}

		static void Advance(Coroutine c)
		{
			bool more;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				LogException(e);
				more = false;
			}
			if (!more && !c.done)
			{
				// Coroutines waiting on this one resume at once, as in Unity.
				c.done = true;
				foreach (Coroutine o in routines.ToArray())
					if (o.wait == c && !o.done) Advance(o);
			}
			if (c.done) return;
			object w = c.routine.Current;
			c.frame = Time.frameCount;
			c.endOfFrame = w is WaitForEndOfFrame;
			if (c.endOfFrame && inEndOfFrame) c.frame++;
			if (w is IEnumerator && !(w is CustomYieldInstruction)) w = StartRoutine(c.owner, (IEnumerator)w);
			c.wait = w;
		}

		static bool Ready(Coroutine c)
		{
			if (c.frame >= Time.frameCount) return false;
			object w = c.wait;
			if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			if (w is Coroutine) return ((Coroutine)w).done;
			return true;
		}

		// Ones that yield WaitForEndOfFrame while ends of frames run resume at the next frame's end.
		static void RunRoutines(bool endOfFrame)
		{
			inEndOfFrame = endOfFrame;
			int n = routines.Count;
			for (int i = 0; i < n; i++)
			{
				Coroutine c = routines[i];
				if (c.done || c.endOfFrame != endOfFrame) continue;
				if (!c.owner)
				{
					c.done = true;
					continue;
				}
				bool ready;
				try
				{
					ready = endOfFrame ? c.frame <= Time.frameCount : Ready(c);
				}
				catch (Exception e)
				{
					LogException(e);
					c.done = true;
					continue;
				}
				if (ready) Advance(c);
			}
			inEndOfFrame = false;
			routines.RemoveAll(c => c.done);
		}

		// ---- invokes ----

		internal static void AddInvoke(MonoBehaviour target, string name, float time, float repeat)
		{
			invokes.Add(new Invocation { target = target, name = name, at = Time.time + time, repeat = repeat });
		}

		internal static void CancelInvokes(MonoBehaviour target, string name)
		{
			foreach (Invocation i in invokes)
				if (ReferenceEquals(i.target, target) && (name == null || i.name == name)) i.done = true;
		}

		static void RunInvokes()
		{
			int n = invokes.Count;
			for (int k = 0; k < n; k++)
			{
				Invocation i = invokes[k];
				if (i.done) continue;
				if (!i.target)
				{
					i.done = true;
					continue;
				}
				if (Time.time < i.at) continue;
				if (i.repeat > 0f) i.at += i.repeat;
				else i.done = true;
				// Unity's Invoke reaches only methods without parameters, but here a method with
				// one reference-type parameter is also found and is called with null.
				MethodInfo m = FindMessage(i.target.GetType(), i.name, null);
				if (m == null) Debug.LogError("Trying to Invoke method: " + i.target.GetType().Name + "." + i.name + " couldn't be called.");
				else Call(i.target, m, m.GetParameters().Length == 0 ? null : new object[] { null });
			}
			invokes.RemoveAll(i => i.done);
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		// Progress stops at exactly 0.9 while allowSceneActivation is false; once it is true the
		// scene loads at the start of the next frame.
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
		{
			// The mode argument is ignored here, so an Additive request still runs the Single load
			// that destroys every root object not kept by DontDestroyOnLoad; Unity's Additive mode
			// keeps the scenes already loaded.
			return Engine.QueueScene(sceneBuildIndex);
		}
	}
}
