/*
 * Covers small helpers: an enum wrapper, a lazy singleton, command-line flag parsing, a
 * channel-filtered logger and two plane functions on vectors. Tests that touch process-wide state,
 * such as the runtime's command-line field, Console.Out and Debug.ActiveChannels, save it first
 * and restore it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Welderix.Util;
using Xunit;
using WDebug = Welderix.Util.Debug;

public class WelderixUtilTests
{
	public enum Suit { None, Hearts, Spades }

	public class Counter
	{
		/// <summary>
		/// Static and never reset, so the expected count of 1 holds only if no other code in the
		/// run builds a Counter.
		/// </summary>
		public static int made;
		public Counter() { made++; }
	}

	[Fact]
	public void GenericEnum_WrapsComparesAndStartsAtNone()
	{
		GenericEnum<Suit> none = new GenericEnum<Suit>();
		GenericEnum<Suit> hearts = Suit.Hearts;
		Assert.Equal(Suit.None, none.Value);
		Assert.Equal(Suit.None, GenericEnum<Suit>.None());
		// Equality is checked in both directions, against the raw enum and against another
		// wrapper.
		Assert.True(hearts == Suit.Hearts && Suit.Hearts == hearts && hearts == new GenericEnum<Suit>(Suit.Hearts));
		Assert.True(hearts != none && hearts != Suit.Spades && Suit.Spades != hearts);
		Assert.True(hearts.Equals(new GenericEnum<Suit>(Suit.Hearts)));
		Assert.Equal(new GenericEnum<Suit>(Suit.Hearts).GetHashCode(), hearts.GetHashCode());
		Assert.Equal("Hearts", hearts.ToString());
		hearts.Value = Suit.Spades;
		Assert.True(hearts == Suit.Spades);
	}

	[Fact]
	public void Singleton_MakesOneInstanceOnFirstUse()
	{
		Assert.Same(Singleton<Counter>.Instance, Singleton<Counter>.Instance);
		Assert.Equal(1, Counter.made);
	}

	[Fact]
	public void CommandLineHelper_ReadsFlagsWithAndWithoutValues()
	{
		// The process's command line, as the runtime reports it, is set for this test.
		FieldInfo line = typeof(Environment).GetField("s_commandLineArgs", BindingFlags.NonPublic | BindingFlags.Static);
		object saved = line.GetValue(null);
		CommandLineHelper args;
		try
		{
			line.SetValue(null, new[] { "game.exe", "-level", "7", "-name", "Kat", "-fast", "-sound", "false", "-windowed" });
			// The arguments are read when the helper is constructed, so the field can be restored
			// before the asserts run.
			args = new CommandLineHelper();
		}
		finally
		{
			line.SetValue(null, saved);
		}
		// A flag followed by a value reads that value. A flag followed by another flag, or
		// standing last, reads as true. The program name and any missing flag give the default.
		Assert.Equal(7, args.GetInt("-level", 0));
		Assert.Equal("Kat", args.GetString("-name", "none"));
		Assert.False(args.GetBool("-sound", true));
		Assert.True(args.GetBool("-fast", false));
		Assert.True(args.GetBool("-windowed", false));
		Assert.Equal("none", args.GetString("game.exe", "none"));
		Assert.Equal(3, args.GetInt("-missing", 3));
		Assert.True(args.GetBool("-missing", true));
	}

	[Fact]
	public void Debug_LogsOnlyOnEnabledChannels()
	{
		TextWriter console = Console.Out;
		int channels = WDebug.ActiveChannels;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try
		{
			WDebug.ActiveChannels = 0;
			WDebug.Log("a", WDebug.Channel.UI);
			WDebug.Log("b");
			WDebug.EnableChannel(WDebug.Channel.UI);
			WDebug.Log("c", WDebug.Channel.UI);
			WDebug.Log("d", WDebug.Channel.Server);
			WDebug.Log("e", WDebug.Channel.All);
			WDebug.DisableChannel(WDebug.Channel.UI);
			WDebug.Log("f", WDebug.Channel.UI);
			WDebug.EnableChannel(WDebug.Channel.Error);
			WDebug.Log("g");
		}
		finally
		{
			Console.SetOut(console);
			WDebug.ActiveChannels = channels;
		}
		List<string> logged = new List<string>();
		foreach (string l in output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries))
			logged.Add(l.Substring(l.IndexOf(") ") + 2).Trim());
		// Trace: a and b are dropped with every channel off, c passes on UI, d is dropped on
		// Server, e passes on All, f is dropped after UI is disabled, and g passes once Error is
		// enabled.
		Assert.Equal(new[] { "c", "e", "g" }, logged);
	}

	[Fact]
	public void MathUtil_ProjectsAndRotatesOntoAPlane()
	{
		Vector3 v = new Vector3(3, 4, 5);
		Assert.Equal(new Vector3(3, 4, 0), MathUtil.ProjectToPlane(v, new Vector3(0, 0, 2)));
		Vector3 r = MathUtil.RotateToPlane(v, new Vector3(0, 0, 1));
		// |v| = √50, and its projection (3, 4, 0) has length 5, so the result is that projection
		// scaled by √50 / 5 to keep the original length.
		Assert.Equal(new Vector3(3, 4, 0) * (v.magnitude / 5), r);
		// Along the normal the projection collapses; the fallback still keeps the length.
		Assert.Equal(2, MathUtil.RotateToPlane(new Vector3(0, 0, 2), new Vector3(0, 0, 1)).magnitude, 4);
	}

	[Fact]
	public void MathUtil_RotateToPlane_AlongAnAxisNormal_FallsBackIntoThePlane()
	{
		// Each vector is twice its own normal, so its projection is zero; the result must still
		// lie in the plane.
		foreach (Vector3 n in new[] { new Vector3(0, 1, 0), new Vector3(0, 0, 3), new Vector3(-1, 0, 0) })
			Assert.Equal(0, Vector3.Dot(MathUtil.RotateToPlane(n * 2, n), n), 4);
	}
}
