// Stand-in for the Unity engine (Object, GameObject, Component): object life, components, cloning, messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		static int nextId;
		internal bool destroyed;
		internal LinkedListNode<Object> node;
		readonly int id = ++nextId;
		string objectName = string.Empty;

		public Object()
		{
			node = Engine.objects.AddLast(this);
		}

		internal virtual Object NameOwner { get { return this; } }

		public string name
		{
			get { return NameOwner.objectName; }
			set { NameOwner.objectName = value; }
		}

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b)
		{
			if ((object)a == null || (object)b == null) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object other)
		{
			Object o = other as Object;
			return (other == null || (object)o != null) && this == o;
		}

		public override int GetHashCode() { return id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		internal void Unregister()
		{
			destroyed = true;
			if (node != null && node.List != null) node.List.Remove(node);
			node = null;
		}

		internal virtual void DestroyNow() { Unregister(); }

		// Takes effect at the end of the frame, or t seconds of game time later.
		public static void Destroy(Object obj, float t = 0f)
		{
			if (!IsNull(obj)) Engine.pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!IsNull(obj)) obj.DestroyNow();
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
			if (go) go.keep = true;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		// Deep copy of a GameObject hierarchy; references into the copied hierarchy point at the copies.
		public static Object Instantiate(Object original)
		{
			// Only a GameObject or a Component can be copied here; any other Object fails this
			// cast with an InvalidCastException, while Unity's Instantiate copies any Object,
			// assets included.
			GameObject src = original is Component ? ((Component)original).gameObject : (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Component> pairs = new List<Component>();
			GameObject copy = CloneTree(src, map, pairs);
			copy.active = false;
			copy.name = src.name + "(Clone)";
			copy.rect.localPosition = src.transform.position;
			copy.rect.localRotation = src.transform.rotation;
			for (int i = 0; i < pairs.Count; i += 2) CopyFields(pairs[i], pairs[i + 1], map);
			copy.SetActive(src.activeSelf);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<Component> pairs)
		{
			GameObject g = new GameObject(src.name);
			g.active = false;
			g.layer = src.layer;
			g.tag = src.tag;
			RectTransform s = src.rect, d = g.rect;
			map[src] = g;
			map[s] = d;
			d.localPosition = s.localPosition;
			d.localRotation = s.localRotation;
			d.localScale = s.localScale;
			d.anchorMin = s.anchorMin;
			d.anchorMax = s.anchorMax;
			d.pivot = s.pivot;
			d.sizeDelta = s.sizeDelta;
			foreach (Component c in src.components)
			{
				if (c is Transform) continue;
				Component n = g.AddInternal(c.GetType());
				if (c is Behaviour) ((Behaviour)n).enabledField = ((Behaviour)c).enabledField;
				map[c] = n;
				pairs.Add(c);
				pairs.Add(n);
			}
			foreach (Transform child in s.children) CloneTree(child.gameObject, map, pairs).rect.SetParent(d, false);
			g.active = src.activeSelf;
			return g;
		}

		// The fields declared below Component/Behaviour/MonoBehaviour, private ones included.
		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			// Every instance field is copied, private and non-serialized ones included, while
			// Unity's Instantiate copies only serialized fields and leaves the rest at the values
			// the new component's constructor and initializers give.
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Runtime listeners are not serialized in Unity, so the copy keeps its own events.
					if (typeof(Delegate).IsAssignableFrom(f.FieldType) || typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
					f.SetValue(dst, Remap(f.GetValue(src), map));
				}
			}
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			Object o = v as Object, c;
			if ((object)o != null) return map.TryGetValue(o, out c) ? c : o;
			if (v is Array)
			{
				Array n = (Array)((Array)v).Clone();
				for (int i = 0; i < n.Length; i++) n.SetValue(Remap(n.GetValue(i), map), i);
				return n;
			}
			if (v != null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in (IList)v) n.Add(Remap(e, map));
				return n;
			}
			// Any other reference value, such as an instance of a plain serializable class, ends
			// up shared by original and copy, whereas Unity's serializer gives the copy its own
			// instance.
			return v;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal readonly RectTransform rect;
		internal bool active = true;
		internal bool keep;

		public int layer;
		/// <summary>
		/// Any string is accepted as a tag here, while Unity throws for a tag that is not defined
		/// in the project's tag list.
		/// </summary>
		public string tag = "Untagged";

		public GameObject(string name)
		{
			this.name = name;
			// Every GameObject gets a RectTransform here, where Unity gives a new GameObject a
			// plain Transform.
			rect = (RectTransform)AddInternal(typeof(RectTransform));
		}

		public Transform transform { get { return rect; } }
		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = rect; (object)t != null; t = t.parentT)
					if (!t.gameObject.active) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (active == value || destroyed) return;
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy) Engine.Propagate(this, !was);
		}

		internal Component AddInternal(Type type)
		{
			GameObject prev = Engine.constructing;
			Engine.constructing = this;
			try
			{
				Component c = (Component)Activator.CreateInstance(type, true);
				components.Add(c);
				return c;
			}
			finally
			{
				Engine.constructing = prev;
			}
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		// The constructor runs first; Awake and OnEnable follow at once on an active object.
		public Component AddComponent(Type type)
		{
			Component c = AddInternal(type);
			if (c is Behaviour && activeInHierarchy) Engine.Activate((Behaviour)c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type) { return components.Find(c => type.IsInstanceOfType(c)); }

		public Component GetComponent(string type) { return components.Find(c => c.GetType().Name == type); }

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			Collect(list, false, false);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		// Depth first, this object first; inactive objects only when asked.
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> list = new List<T>();
			if (includeInactive || activeInHierarchy) Collect(list, includeInactive, true);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool includeInactive, bool deep)
		{
			foreach (Component c in components)
				if (c is T) list.Add((T)(object)c);
			if (!deep) return;
			foreach (Transform child in rect.children)
				if (includeInactive || child.gameObject.active) child.gameObject.Collect(list, includeInactive, true);
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Deliver(methodName, value, false) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Deliver(methodName, value, true) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		// Messages reach every MonoBehaviour of active objects, private methods included.
		bool Deliver(string methodName, object value, bool deep)
		{
			if (destroyed || !activeInHierarchy) return false;
			bool found = false;
			foreach (Component c in components.ToArray())
			{
				MethodInfo m = c is MonoBehaviour && !c.destroyed ? Engine.FindMessage(c.GetType(), methodName, value) : null;
				if (m == null) continue;
				found = true;
				Engine.Call(c, m, m.GetParameters().Length == 0 ? null : new object[] { value });
			}
			if (deep)
				foreach (Transform child in rect.children.ToArray())
					found |= child.gameObject.Deliver(methodName, value, true);
			return found;
		}

		internal override void DestroyNow()
		{
			if (destroyed) return;
			foreach (Transform child in rect.children.ToArray()) child.gameObject.DestroyNow();
			foreach (Component c in components.ToArray())
				if (!(c is Transform)) c.DestroyNow();
			rect.SetParent(null, false);
			rect.Unregister();
			Unregister();
		}
	}

	public class MissingReferenceException : SystemException
	{
		public MissingReferenceException(string message) : base(message) { }
	}

	public class Component : Object
	{
		public Component()
		{
			gameObject = Engine.constructing;
		}

		public GameObject gameObject { get; private set; }
		public Transform transform { get { return gameObject.rect; } }

		internal override Object NameOwner { get { return gameObject ?? (Object)this; } }

		// A destroyed component can't be asked, as in Unity.
		public T GetComponent<T>()
		{
			if (destroyed) throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
			return gameObject.GetComponent<T>();
		}

		/// <summary>
		/// This method and the next have no destroyed check, so a destroyed component still answers
		/// through its GameObject, whereas Unity throws a MissingReferenceException.
		/// </summary>
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }

		// OnDisable (if enabled) and OnDestroy (if awoken) first; the Transform goes only with its object.
		internal override void DestroyNow()
		{
			if (destroyed || this is Transform) return;
			Behaviour b = this as Behaviour;
			if (b != null)
			{
				if (b.live)
				{
					b.live = false;
					Engine.Call(b, Engine.HooksOf(b).onDisable);
				}
				if (b.awoken) Engine.Call(b, Engine.HooksOf(b).onDestroy);
			}
			if (this is MonoBehaviour) Engine.StopRoutines((MonoBehaviour)this);
			gameObject.components.Remove(this);
			Unregister();
		}
	}
}
