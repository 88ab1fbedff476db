using System;
using System.Collections.Generic;
using System.IO;
using PrimitiveEngine;
using UnityEngine;
using Welderix.Util;

/// <summary>
/// A short example of the Welderix library, run by `dotnet run --project example library`: a mesh
/// primitive on a GameObject, a small state machine and a GameFormatter round trip.
/// </summary>
public static class LibraryExample
{
	enum Light { None, Red, Green, Yellow }

	// A lamp stays lit for two steps, then hands over to the next one.
	class Lamp : FSMState<string, Light>
	{
		readonly Light next;
		int steps;
		public Lamp(Light next) { this.next = next; }
		public override void Enter() { steps = 0; Console.WriteLine("  " + Owner + ": enter " + State); }
		public override void Execute() { steps++; }
		public override void Exit() { Console.WriteLine("  " + Owner + ": exit " + State); }
		public override Light Transition(out TransitionType type)
		{
			type = TransitionType.TRANS_NORMAL;
			return steps < 2 ? State : next;
		}
	}

	[Serializable]
	class Profile
	{
		public string player;
		public int coins;
		public List<int> scores;
		public Dictionary<int, string> arrows;

		public override string ToString()
		{
			List<string> pairs = new List<string>();
			foreach (KeyValuePair<int, string> a in arrows)
				pairs.Add(a.Key + "=" + a.Value);
			return string.Format("{0}, {1} coins, scores [{2}], arrows [{3}]", player, coins, string.Join(" ", scores), string.Join(" ", pairs));
		}
	}

	public static void Run()
	{
		// A torus on a GameObject: the next frame's Update builds its mesh.
		GameObject ring = new GameObject("Ring");
		MeshFilter filter = ring.AddComponent<MeshFilter>();
		filter.sharedMesh = new Mesh();
		Torus torus = ring.AddComponent<Torus>();
		torus.NumSegments = 16;
		torus.NumRings = 8;
		Host.Frame();
		Mesh mesh = filter.sharedMesh;
		Console.WriteLine("Torus 16 x 8 after one frame: {0} vertices, {1} triangles, {2} uvs",
			mesh.vertices.Length, mesh.triangles.Length / 3, mesh.uv.Length);

		// A traffic light stepped six times.
		Console.WriteLine("State machine:");
		FiniteStateMachine<string, Light> light = new FiniteStateMachine<string, Light>("crossing");
		light.AddState(Light.Red, new Lamp(Light.Green));
		light.AddState(Light.Green, new Lamp(Light.Yellow));
		light.AddState(Light.Yellow, new Lamp(Light.Red));
		light.Configure(Light.Red, Light.None);
		light.Enter();
		for (int i = 1; i <= 6; i++)
		{
			light.Execute();
			Console.WriteLine("  step {0}: {1}", i, light.State);
		}

		// An object through GameFormatter and back; its type is registered, so it may be read.
		GameFormatter.Register<Profile>();
		Profile profile = new Profile
		{
			player = "Kat", coins = 1250, scores = new List<int> { 3, 1, 4 },
			arrows = new Dictionary<int, string> { { 1, "Rue" }, { 2, "Primrose" } }
		};
		MemoryStream stream = new MemoryStream();
		new GameFormatter().Serialize(stream, profile);
		stream.Position = 0;
		Profile back = (Profile)new GameFormatter().Deserialize(stream);
		Console.WriteLine("GameFormatter: ({0}) -> {1} bytes -> ({2})", profile, stream.Length, back);
	}
}
