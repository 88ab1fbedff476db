/*
 * Round-trips object graphs through two IFormatter implementations, GameFormatter and
 * Welderix.Util.BinaryFormatter, chosen by Make from a flag. The nested types cover what they
 * carry: primitives, an enum, a struct, one object referenced twice, arrays with null items,
 * generic collections, a derived object in a base-typed field, a nullable, an ISerializable type
 * with its own constructor, a deserialization callback and a surrogate. Each formatter gets a
 * binder that resolves names only in this assembly; without a binder, or on an empty stream,
 * reading must throw SerializationException.
 */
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

	[Serializable] public sealed class Gem { public int carats; }

	[Serializable] public class Tool { public string name; }

	[Serializable] public class Arrow : Tool { public int tips; }

	[Serializable] public class Box<T> { public T item; }

	[Serializable]
	public class Quiver : IDeserializationCallback
	{
		public Tool first;
		public Arrow spare;
		public Box<string> box;
		public int? count;
		[NonSerialized] public int callbacks;
		public void OnDeserialization(object sender) { callbacks++; }
	}

	class ArrowSurrogate : ISerializationSurrogate
	{
		public void GetObjectData(object obj, SerializationInfo info, StreamingContext context) { info.AddValue("tips", ((Arrow)obj).tips); }
		public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector) { ((Arrow)obj).tips = info.GetInt32("tips"); return obj; }
	}

	// The test's own types, allowed by name.
	class TestBinder : SerializationBinder
	{
		/// <summary>
		/// Uses only the type name and ignores assemblyName; a name not found in this assembly
		/// gives null.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName) { return typeof(TestBinder).Assembly.GetType(typeName); }
	}

	[Serializable]
	public class Stamp : ISerializable
	{
		public long ticks;
		public string label;
		public Stamp() { }
		protected Stamp(SerializationInfo info, StreamingContext context) { ticks = info.GetInt64("ticks"); label = info.GetString("label"); }
		/// <summary>
		/// Label is added with an explicit type, so a null label comes back as null.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context) { info.AddValue("ticks", ticks); info.AddValue("label", label, typeof(string)); }
	}

	[Serializable]
	public class Save
	{
		public int coins;
		public double ratio;
		public string player, nickname;
		public bool sound;
		public byte level;
		public Part missing, first, second;
		public int[] scores;
		public Gem[] kit;
		public List<string> names;
		public Dictionary<int, string> slots;
		public Suit suit;
		public Point at;
		public Stamp stamp;
	}

	static IFormatter Make(bool game, bool binder = true)
	{
		IFormatter formatter = game ? new GameFormatter() : (IFormatter)new Welderix.Util.BinaryFormatter();
		// Without a binder the formatter is given null, which the refusal test relies on.
		formatter.Binder = binder ? new TestBinder() : null;
		return formatter;
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void Serialize_ThenDeserialize_GivesTheGraphBack(bool game)
	{
		// Called for both formatters; it gives Part an id, so GameFormatter writes that id instead
		// of Part's full name.
		GameFormatter.Register<Part>();
		Part shared = new Part { name = "bow" };
		Save save = new Save
		{
			coins = 1250, ratio = 0.75, player = "Kät", sound = true, level = 7, first = shared, second = shared,
			scores = new[] { 3, 1, 4 }, kit = new[] { new Gem { carats = 2 }, null }, names = new List<string> { "Rue", "Primrose" },
			slots = new Dictionary<int, string> { { 1, "arrow" }, { 2, "rope" } },
			suit = Suit.Spades, at = new Point { x = -2, y = 1.5f }, stamp = new Stamp { ticks = 1234567890123L }
		};
		MemoryStream stream = new MemoryStream();
		Make(game).Serialize(stream, save);
		byte[] bytes = stream.ToArray();
		// A second formatter reads, so nothing kept from the write is reused.
		Save back = (Save)Make(game).Deserialize(new MemoryStream(bytes));

		Assert.Equal(new object[] { 1250, 0.75, "Kät", true, (byte)7, Suit.Spades, -2, 1.5f, 1234567890123L },
			new object[] { back.coins, back.ratio, back.player, back.sound, back.level, back.suit, back.at.x, back.at.y, back.stamp.ticks });
		Assert.Null(back.missing);
		Assert.Null(back.nickname);
		Assert.Null(back.stamp.label);
		Assert.Equal(2, back.kit[0].carats);
		Assert.Null(back.kit[1]);
		Assert.Equal("bow", back.first.name);
		Assert.Equal("bow", back.second.name);
		Assert.Equal(save.scores, back.scores);
		Assert.Equal(save.names, back.names);
		Assert.Equal(save.slots, back.slots);
		if (game)
		{
			// One object referenced twice comes back once; a registered type is written as its id.
			Assert.Same(back.first, back.second);
			// Reading the bytes as ASCII is enough to search them for type names.
			string text = Encoding.ASCII.GetString(bytes);
			Assert.Contains(typeof(Save).FullName, text);
			Assert.DoesNotContain(typeof(Part).FullName, text);

			// An array with an empty dimension.
			stream = new MemoryStream();
			// Zero rows of three: both lengths must survive even though the array holds no items.
			Make(game).Serialize(stream, new int[0, 3]);
			int[,] grid = (int[,])Make(game).Deserialize(new MemoryStream(stream.ToArray()));
			Assert.Equal(new[] { 0, 3 }, new[] { grid.GetLength(0), grid.GetLength(1) });
		}
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void Deserialize_TypeThatNoBinderAllows_IsRefused(bool game)
	{
		MemoryStream stream = new MemoryStream();
		Make(game).Serialize(stream, new Save());
		// The write uses a binder; the read has none and must throw.
		Assert.Throws<SerializationException>(() => Make(game, false).Deserialize(new MemoryStream(stream.ToArray())));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void BinaryFormatter_DerivedGenericAndNullFields_RoundTrip(bool surrogate)
	{
		Welderix.Util.BinaryFormatter formatter = (Welderix.Util.BinaryFormatter)Make(false);
		if (surrogate)
		{
			// A surrogate for the runtime type of one field and the declared type of another, which is null.
			SurrogateSelector selector = new SurrogateSelector();
			// Registered with the formatter's own Context, so the selector matches the context
			// used while serializing.
			selector.AddSurrogate(typeof(Arrow), formatter.Context, new ArrowSurrogate());
			formatter.SurrogateSelector = selector;
		}
		MemoryStream stream = new MemoryStream();
		formatter.Serialize(stream, new Quiver { first = new Arrow { name = "bow", tips = 3 }, box = new Box<string> { item = "rope" }, count = 5 });
		Quiver back = (Quiver)formatter.Deserialize(new MemoryStream(stream.ToArray()));
		// The second result is dropped; back.callbacks staying at 1 shows that a later read
		// doesn't call back on objects from an earlier one.
		formatter.Deserialize(new MemoryStream(stream.ToArray()));

		Assert.Equal(new object[] { "bow", 3, null, "rope", 5, 1 },
			new object[] { back.first.name, ((Arrow)back.first).tips, back.spare, back.box.item, back.count, back.callbacks });
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void Deserialize_EmptyStream_IsRefused(bool game)
	{
		// An empty stream throws instead of returning null.
		Assert.Throws<SerializationException>(() => Make(game).Deserialize(new MemoryStream()));
	}
}
