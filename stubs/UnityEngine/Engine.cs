// Stand-in for the engine's services: Time (simulated by Host), Input (keys pressed by Host),
// PlayerPrefs (in memory), Resources (text files beside the program), Application, Debug, Mesh,
// MeshFilter, TextAsset, Texture2D, yield instructions and ExecuteInEditMode.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale = 1;

		internal static void Advance(float step)
		{
			frameCount++;
			deltaTime = step * timeScale;
			time += deltaTime;
			// Unlike Unity, where realtimeSinceStartup follows the wall clock, this stub advances
			// it by the simulated step. So a real-time fade such as TweenAlpha moves with the
			// host's frames, and timeScale does not slow it.
			realtimeSinceStartup += step;
		}

		internal static void Reset()
		{
			time = deltaTime = realtimeSinceStartup = 0;
			frameCount = 0;
			timeScale = 1;
		}
	}

	public enum KeyCode
	{
		Escape
	}

	public static class Input
	{
		internal static readonly List<KeyCode> pressed = new List<KeyCode>();
		internal static readonly List<KeyCode> down = new List<KeyCode>();

		/// <summary>True during the frame after the host pressed the key.</summary>
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

		internal static void NextFrame()
		{
			down.Clear();
			down.AddRange(pressed);
			pressed.Clear();
		}
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { object v; return values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static void SetString(string key, string value) { values[key] = value; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static void DeleteAll() { values.Clear(); }
		/// <summary>
		/// This Save has an empty body and writes nothing; Unity writes the preferences to disk,
		/// while here they live only as long as the process.
		/// </summary>
		public static void Save() { }
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			// Any type other than TextAsset gives null in this stub, whereas Unity also loads
			// other asset types from Resources.
			if (systemTypeInstance != typeof(TextAsset) || !File.Exists(file))
				return null;
			return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
		}
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>The host would open a browser; this one prints the address.</summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Console.WriteLine(message); }
	}

	public class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public Vector3[] normals = new Vector3[0];

		/// <summary>As in the engine, an array with fewer vertices than the triangles reference is refused with an error, and the old vertices stay.</summary>
		public Vector3[] vertices
		{
			get { return _vertices; }
			set
			{
				foreach (int i in triangles)
					if (i >= value.Length)
					{
						Debug.Log("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
						return;
					}
				_vertices = value;
			}
		}

		public void Clear()
		{
			_vertices = new Vector3[0];
			uv = new Vector2[0];
			triangles = new int[0];
			normals = new Vector3[0];
		}

		/// <summary>Each vertex's normal is the normalized sum of its triangles' area-weighted normals.</summary>
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[vertices.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
				Vector3 face = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
				n[a] += face;
				n[b] += face;
				n[c] += face;
			}
			for (int i = 0; i < n.Length; i++)
				n[i] = Vector3.Normalize(n[i]);
			normals = n;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class Texture2D : Object
	{
		public int width, height;

		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
}
