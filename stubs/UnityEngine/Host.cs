// Stand-in for the engine's player loop, which no engine API names: the example and the tests
// drive frames, build scene objects and reset the scene through it. Frames are simulated with a
// fixed step, so every run is repeatable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		public const float Step = 0.02f;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Routine> endOfFrame = new List<Routine>();
		static int deferAwake;

		internal sealed class Routine
		{
			readonly MonoBehaviour owner;
			readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
			internal readonly string method;
			internal readonly Coroutine handle = new Coroutine();
			object waitingOn;
			float resumeAt;

			internal Routine(MonoBehaviour owner, IEnumerator body, string method)
			{
				this.owner = owner;
				this.method = method;
				stack.Push(body);
			}

			internal void Stop()
			{
				handle.done = true;
				owner.routines.Remove(this);
				endOfFrame.Remove(this);
			}

			internal bool Ready
			{
				get
				{
					if (waitingOn is WaitForSeconds)
						return Time.time >= resumeAt;
					if (waitingOn is Coroutine)
						return ((Coroutine)waitingOn).done;
					return !(waitingOn is WaitForEndOfFrame);
				}
			}

			internal void Step()
			{
				while (stack.Count > 0)
				{
					IEnumerator top = stack.Peek();
					if (!top.MoveNext())
					{
						stack.Pop();
						continue;
					}
					if (handle.done)
						return;
					waitingOn = top.Current;
					if (waitingOn is IEnumerator)
					{
						stack.Push((IEnumerator)waitingOn);
						continue;
					}
					if (waitingOn is WaitForSeconds)
						resumeAt = Time.time + ((WaitForSeconds)waitingOn).seconds;
					else if (waitingOn is WaitForEndOfFrame)
						endOfFrame.Add(this);
					return;
				}
				Stop();
			}
		}

		/// <summary>Creates a GameObject holding T, as a scene or prefab does: each null public field
		/// of a Component type gets a child GameObject named after the field holding that component,
		/// recursively; then every Awake of the tree runs.</summary>
		public static T Create<T>(string name) where T : Component, new()
		{
			deferAwake++;
			T root;
			try
			{
				root = Build<T>(name);
			}
			finally
			{
				deferAwake--;
			}
			AwakePending(root.gameObject);
			return root;
		}

		static T Build<T>(string name) where T : Component, new()
		{
			GameObject g = new GameObject(name);
			T c = g.AddComponent<T>();
			Fill(c);
			return c;
		}

		static readonly MethodInfo buildMethod = typeof(Host).GetMethod("Build", BindingFlags.NonPublic | BindingFlags.Static);

		static void Fill(Component c)
		{
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!typeof(Component).IsAssignableFrom(f.FieldType) || f.FieldType.IsAbstract || f.GetValue(c) != null)
					continue;
				if (f.FieldType == typeof(Transform))
				{
					GameObject child = new GameObject(f.Name);
					child.transform.parent = c.transform;
					f.SetValue(c, child.transform);
					continue;
				}
				Component part = (Component)buildMethod.MakeGenericMethod(f.FieldType).Invoke(null, new object[] { f.Name });
				part.transform.parent = c.transform;
				f.SetValue(c, part);
			}
		}

		/// <summary>Runs one frame: Start, FixedUpdate, Update, coroutines, LateUpdate, end of frame.</summary>
		public static void Frame()
		{
			Time.Advance(Step);
			Input.NextFrame();
			foreach (MonoBehaviour b in Live())
				if (!b.started)
				{
					b.started = true;
					Call(b, "Start");
				}
			foreach (MonoBehaviour b in Live())
				Call(b, "FixedUpdate");
			foreach (MonoBehaviour b in Live())
				Call(b, "Update");
			foreach (MonoBehaviour b in Live())
				foreach (Routine r in b.routines.ToArray())
					if (!r.handle.done && !endOfFrame.Contains(r) && r.Ready && Alive(b))
						r.Step();
			foreach (MonoBehaviour b in Live())
				Call(b, "LateUpdate");
			foreach (Routine r in endOfFrame.ToArray())
			{
				endOfFrame.Remove(r);
				if (!r.handle.done)
					r.Step();
			}
		}

		/// <summary>Runs frames for the given game seconds (at least one frame).</summary>
		public static void Run(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / Step));
			for (int i = 0; i < frames; i++)
				Frame();
		}

		/// <summary>A key pressed on the device: Input.GetKeyDown sees it during the next frame.</summary>
		public static void PressKey(KeyCode key)
		{
			Input.pressed.Add(key);
		}

		/// <summary>What the host sends every behaviour when the app is paused or resumed.</summary>
		public static void ApplicationPause(bool paused)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (Alive(b))
					Call(b, "OnApplicationPause", paused);
		}

		/// <summary>A new scene: destroys every object and clears PlayerPrefs and time.</summary>
		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray())
				if (g.transform.parent == null)
					Object.Destroy(g);
			objects.Clear();
			behaviours.Clear();
			endOfFrame.Clear();
			PlayerPrefs.DeleteAll();
			Input.pressed.Clear();
			Input.down.Clear();
			Time.Reset();
		}

		internal static void Added(MonoBehaviour b)
		{
			behaviours.Add(b);
			if (deferAwake == 0 && b.gameObject.activeInHierarchy)
				Awake(b);
		}

		internal static void Removed(MonoBehaviour b)
		{
			b.StopAllCoroutines();
			if (b.awoken)
				Call(b, "OnDestroy");
			behaviours.Remove(b);
		}

		internal static void AwakePending(GameObject root)
		{
			foreach (MonoBehaviour b in BehavioursUnder(root))
				if (!b.awoken && b.gameObject.activeInHierarchy && Alive(b))
					Awake(b);
		}

		internal static List<MonoBehaviour> BehavioursUnder(GameObject root)
		{
			List<MonoBehaviour> found = new List<MonoBehaviour>();
			foreach (MonoBehaviour b in behaviours)
				for (Transform t = b.transform; t != null; t = t.parent)
					if (t.gameObject == root)
					{
						found.Add(b);
						break;
					}
			return found;
		}

		static void Awake(MonoBehaviour b)
		{
			b.awoken = true;
			Call(b, "Awake");
		}

		static bool Alive(MonoBehaviour b)
		{
			return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
		}

		static IEnumerable<MonoBehaviour> Live()
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (Alive(b) && b.awoken)
					yield return b;
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (m != null)
					return m;
			}
			return null;
		}

		static void Call(MonoBehaviour b, string method, params object[] args)
		{
			MethodInfo m = FindMethod(b.GetType(), method);
			if (m == null)
				return;
			try
			{
				m.Invoke(b, m.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				// The engine logs an exception of a script and goes on with the frame.
				Console.Error.WriteLine(e.InnerException);
			}
		}
	}
}
