// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform). The engine is not here; Host.cs runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string _name;
		internal bool destroyed;

		public virtual string name { get { return _name; } set { _name = value; } }

		/// <summary>
		/// Destroys at once, so the object already compares equal to null on the next line; Unity
		/// delays Destroy until after the current frame's update loop.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj != null)
				obj.DestroyNow();
		}

		/// <summary>
		/// Has an empty body, so Host.Reset destroys such an object along with the rest; Unity
		/// keeps it alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		internal virtual void DestroyNow() { destroyed = true; }

		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b))
				return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		bool _active = true;

		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return _active; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
					if (!t.gameObject._active)
						return false;
				return true;
			}
		}

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.Attach(this);
			components.Add(transform);
			Host.objects.Add(this);
		}

		/// <summary>
		/// Sends no OnEnable or OnDisable to the behaviours below, unlike Unity, which does when a
		/// GameObject's active state changes; here only coroutines are stopped, or pending Awakes
		/// run.
		/// </summary>
		public void SetActive(bool value)
		{
			if (_active == value)
				return;
			_active = value;
			if (!value)
				foreach (MonoBehaviour b in Host.BehavioursUnder(this))
					b.StopAllCoroutines();
			else
				Host.AwakePending(this);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			c.Attach(this);
			components.Add(c);
			if (c is MonoBehaviour)
				Host.Added((MonoBehaviour)(object)c);
			return c;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in components)
				if (!c.destroyed && c is T)
					return c as T;
			return null;
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject g in Host.objects.ToArray())
				if (g.name == name && !g.destroyed && g.activeInHierarchy)
					return g;
			return null;
		}

		internal override void DestroyNow()
		{
			if (destroyed)
				return;
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.DestroyNow();
			// The transform goes with its GameObject: its own DestroyNow would destroy the GameObject again.
			foreach (Component c in components.ToArray())
				if (!(c is Transform))
					c.DestroyNow();
			destroyed = true;
			transform.destroyed = true;
			if (transform.parent != null)
				transform.parent.children.Remove(transform);
			Host.objects.Remove(this);
		}
	}

	public class Component : Object
	{
		GameObject _gameObject;

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject.transform; } }
		public override string name { get { return _gameObject.name; } set { _gameObject.name = value; } }

		internal void Attach(GameObject g) { _gameObject = g; }

		public T GetComponent<T>() where T : class { return _gameObject.GetComponent<T>(); }

		internal override void DestroyNow()
		{
			if (destroyed)
				return;
			if (this is Transform && !_gameObject.destroyed)
			{
				_gameObject.DestroyNow();
				return;
			}
			MonoBehaviour b = this as MonoBehaviour;
			if (b != null)
				Host.Removed(b);
			destroyed = true;
			_gameObject.components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal readonly List<Host.Routine> routines = new List<Host.Routine>();

		public Coroutine StartCoroutine(IEnumerator routine) { return StartRoutine(routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Host.FindMethod(GetType(), methodName);
			if (m == null)
				throw new ArgumentException("Coroutine '" + methodName + "' couldn't be started");
			object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
			return StartRoutine((IEnumerator)m.Invoke(this, args), methodName);
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Host.Routine r in routines.ToArray())
				if (r.method == methodName)
					r.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (Host.Routine r in routines.ToArray())
				r.Stop();
		}

		Coroutine StartRoutine(IEnumerator routine, string methodName)
		{
			Host.Routine r = new Host.Routine(this, routine, methodName);
			routines.Add(r);
			r.Step();
			return r.handle;
		}
	}

	public sealed class Coroutine
	{
		internal bool done;
	}

	public class Transform : Component, IEnumerable
	{
		Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localScale = new Vector3(1, 1, 1);
		public Vector3 localPosition;

		public Transform parent
		{
			get { return _parent; }
			set
			{
				if (_parent != null)
					_parent.children.Remove(this);
				_parent = value;
				if (value != null)
					value.children.Add(this);
			}
		}

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}
}
