using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Welderix.Util;
using Xunit;

public class WelderixFormatterTests
{
	public enum Suit { None, Hearts, Spades }

	[Serializable] public struct Point { public int x; public float y; }

	[Serializable] public class Part { public string name; }

	[Serializable]
	public class Stamp : ISerializable
	{
		public long ticks;
		public Stamp() { }
		protected Stamp(SerializationInfo info, StreamingContext context) { ticks = info.GetInt64("ticks"); }
		public void GetObjectData(SerializationInfo info, StreamingContext context) { info.AddValue("ticks", ticks); }
	}

	[Serializable]
	public class Save
	{
		public int coins;
		public double ratio;
		public string player;
		public bool sound;
		public byte level;
		public Part missing, first, second;
		public int[] scores;
		public List<string> names;
		public Dictionary<int, string> slots;
		public Suit suit;
		public Point at;
		public Stamp stamp;
	}

	static IFormatter Make(bool game) { return game ? new GameFormatter() : (IFormatter)new Welderix.Util.BinaryFormatter(); }

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void Serialize_ThenDeserialize_GivesTheGraphBack(bool game)
	{
		GameFormatter.Register<Part>();
		Part shared = new Part { name = "bow" };
		Save save = new Save
		{
			coins = 1250, ratio = 0.75, player = "Kat", sound = true, level = 7, first = shared, second = shared,
			scores = new[] { 3, 1, 4 }, names = new List<string> { "Rue", "Primrose" },
			slots = new Dictionary<int, string> { { 1, "arrow" }, { 2, "rope" } },
			suit = Suit.Spades, at = new Point { x = -2, y = 1.5f }, stamp = new Stamp { ticks = 1234567890123L }
		};
		MemoryStream stream = new MemoryStream();
		Make(game).Serialize(stream, save);
		byte[] bytes = stream.ToArray();
		Save back = (Save)Make(game).Deserialize(new MemoryStream(bytes));

		Assert.Equal(new object[] { 1250, 0.75, "Kat", true, (byte)7, Suit.Spades, -2, 1.5f, 1234567890123L },
			new object[] { back.coins, back.ratio, back.player, back.sound, back.level, back.suit, back.at.x, back.at.y, back.stamp.ticks });
		Assert.Null(back.missing);
		Assert.Equal("bow", back.first.name);
		Assert.Equal("bow", back.second.name);
		Assert.Equal(save.scores, back.scores);
		Assert.Equal(save.names, back.names);
		Assert.Equal(save.slots, back.slots);
		if (game)
		{
			// One object referenced twice comes back once; a registered type is written as its id.
			Assert.Same(back.first, back.second);
			string text = Encoding.ASCII.GetString(bytes);
			Assert.Contains(typeof(Save).FullName, text);
			Assert.DoesNotContain(typeof(Part).FullName, text);
		}
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void Deserialize_EmptyStream_IsRefused(bool game)
	{
		Assert.Throws<SerializationException>(() => Make(game).Deserialize(new MemoryStream()));
	}
}
