/*
 * Checks when and to whom a MonoBehaviour message router delivers messages, with a test Host
 * stepping frames. Each test creates one router and a Probe whose frame callbacks append markers
 * to a static log, so a message's place among the markers shows the stage it arrived in. Messages
 * are Ping or its subclass Pong, and each carries a Header that may set a stage, a delay, a sender
 * and a receiver. Handler objects subscribe callbacks by type and optional sender and receiver.
 * The tests also cover base-type dispatch, RestrictToType, removal during and between sends, and
 * refusal of messages without a header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Welderix.Util;
using Xunit;

public class WelderixMessageRouterTests
{
	public class Ping : Message { public Ping(Header h) : base(h) { } }
	public class Pong : Ping { public Pong(Header h) : base(h) { } }

	// Added after the router, so each of its calls shows where in the frame a message landed.
	public class Probe : MonoBehaviour
	{
		void FixedUpdate() { log.Add("fixed"); }
		void Update() { log.Add("update"); }
		void LateUpdate() { log.Add("late"); }
	}

	/// <summary>
	/// Static so that Probe, which is created by AddComponent with no arguments, can write to it;
	/// the constructor clears it for each test.
	/// </summary>
	static readonly List<string> log = new List<string>();
	readonly MessageRouter router;
	readonly MessageRouter.Handler handler = new MessageRouter.Handler();

	public WelderixMessageRouterTests()
	{
		// Each test gets a fresh Host, log, router and probe, because xUnit builds a new instance
		// of the class for every test.
		Host.Reset();
		log.Clear();
		router = new GameObject("Router").AddComponent<MessageRouter>();
		new GameObject("Probe").AddComponent<Probe>();
	}

	[Fact]
	public void Awake_FirstRouterIsTheInstance_ASecondDestroysItself()
	{
		Assert.Same(router, MessageRouter.Instance);
		GameObject second = new GameObject("Second");
		second.AddComponent<MessageRouter>();
		// Unity's == reports a destroyed object as null, so the whole second GameObject is
		// expected to be destroyed, not only its component.
		Assert.True(second == null);
		Assert.Same(router, MessageRouter.Instance);
	}

	/// <summary>
	/// An Immediate message is handled inside SendMessage, before the "|" marker. Every other stage
	/// lands after "|", just ahead of the Probe marker of the matching callback, and EndOfFrame
	/// lands after "late".
	/// </summary>
	[Theory]
	[InlineData(Message.DeliveryStage.Immediate, "ping | fixed update late")]
	[InlineData(Message.DeliveryStage.FixedUpdate, "| ping fixed update late")]
	[InlineData(Message.DeliveryStage.Update, "| fixed ping update late")]
	[InlineData(Message.DeliveryStage.LateUpdate, "| fixed update ping late")]
	[InlineData(Message.DeliveryStage.EndOfFrame, "| fixed update late ping")]
	public void SendMessage_DeliversAtItsStage(Message.DeliveryStage stage, string order)
	{
		handler.AddHandler<Ping>(m => log.Add("ping"));
		router.SendMessage(new Ping(new Message.Header(stage)));
		log.Add("|");
		Host.Frame();
		Assert.Equal(order, string.Join(" ", log));
	}

	[Fact]
	public void SendMessage_DelayedInTimeOrFrames_ArrivesWhenDue()
	{
		List<int> frames = new List<int>();
		handler.AddHandler<Ping>(m => frames.Add(Time.frameCount));
		// The int argument delays by frames and the float by seconds; the expected [3, 5] also
		// shows the time-delayed ping arriving first even though it was sent second.
		router.SendMessage(new Ping(new Message.Header(Message.DeliveryStage.Update, 5)));
		router.SendMessage(new Ping(new Message.Header(Message.DeliveryStage.Update, 0.05f)));
		Host.Run(0.2f);
		// Time 0.05 is passed in frame 3 (0.02 a frame); frame 5 is five frames after frame 0.
		Assert.Equal(new[] { 3, 5 }, frames);
	}

	[Fact]
	public void Handlers_FilterByTypeBySenderAndBySenderAndReceiver()
	{
		object a = new object(), b = new object(), c = new object();
		int all = 0, fromA = 0, aToB = 0;
		// These handlers are kept in no variable, yet the counts below show that each one still
		// receives messages.
		new MessageRouter.Handler().AddHandler<Ping>(m => all++);
		new MessageRouter.Handler().AddHandler<Ping>(m => fromA++, a);
		new MessageRouter.Handler().AddHandler<Ping>(m => aToB++, a, b);
		// Trace: a sends in three of the four headers, and only the first goes from a to b, giving
		// 4, 3 and 1.
		foreach (Message.Header h in new[] { new Message.Header(a, b), new Message.Header(a), new Message.Header(c, b), new Message.Header(a, c) })
			router.SendMessage(new Ping(h));
		Assert.Equal(new[] { 4, 3, 1 }, new[] { all, fromA, aToB });
	}

	[Theory]
	[InlineData(false, false, "ping")]
	[InlineData(false, true, "pong ping")]
	[InlineData(true, true, "pong")]
	public void DerivedMessage_ReachesTheBaseTypeHandler_UnlessRestricted(bool restrict, bool pongHandler, string got)
	{
		// Trace: with no Pong handler, a Pong reaches the Ping handler. With both handlers, each
		// one runs, Pong first. With RestrictToType set, only the exact-type handler runs.
		handler.RestrictToType = restrict;
		handler.AddHandler<Ping>(m => log.Add("ping"));
		if (pongHandler)
			handler.AddHandler<Pong>(m => log.Add("pong"));
		router.SendMessage(new Pong(new Message.Header()));
		Assert.Equal(got, string.Join(" ", log));
	}

	[Fact]
	public void AddHandler_AfterANarrowerFilter_AddsTheWiderSubscription()
	{
		object a = new object(), b = new object(), c = new object();
		MessageRouter.Handler fromA = new MessageRouter.Handler(), all = new MessageRouter.Handler();
		fromA.AddHandler<Ping>(m => log.Add("aToB"), a, b);
		fromA.AddHandler<Ping>(m => log.Add("fromA"), a);
		all.AddHandler<Ping>(m => log.Add("fromB"), b);
		all.AddHandler<Ping>(m => log.Add("all"));
		router.SendMessage(new Ping(new Message.Header(a, c)));
		// The header from a to c fails the a-to-b and from-b filters, so only the two wider
		// subscriptions fire, in this order.
		Assert.Equal("fromA all", string.Join(" ", log));
	}

	[Fact]
	public void RemoveAll_InAHandler_LetsTheOtherHandlersRun()
	{
		MessageRouter.Handler first = new MessageRouter.Handler();
		// Removing itself inside the callback does not stop second from getting the same message,
		// and the second send reaches only second.
		first.AddHandler<Ping>(m => { log.Add("first"); first.RemoveAll(); });
		handler.AddHandler<Ping>(m => log.Add("second"));
		router.SendMessage(new Ping(new Message.Header()));
		router.SendMessage(new Ping(new Message.Header()));
		Assert.Equal("first second second", string.Join(" ", log));
	}

	[Fact]
	public void RemoveAll_StopsDelivery()
	{
		handler.AddHandler<Ping>(m => log.Add("ping"));
		router.SendMessage(new Ping(new Message.Header()));
		handler.RemoveAll();
		router.SendMessage(new Ping(new Message.Header()));
		Assert.Equal(new[] { "ping" }, log);
	}

	[Fact]
	public void SendMessage_WithoutHeader_IsRefused()
	{
		handler.AddHandler<Message>(m => log.Add("got"));
		TextWriter console = Console.Out;
		// Console.Out and the Debug channels are process-wide, so both are saved here and restored
		// in finally.
		int channels = Welderix.Util.Debug.ActiveChannels;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try
		{
			Welderix.Util.Debug.EnableChannel(Welderix.Util.Debug.Channel.Messages);
			router.SendMessage(new Ping(null));
			// A frame is stepped so that a delivery deferred to a later stage would also have been
			// caught.
			Host.Frame();
		}
		finally
		{
			Console.SetOut(console);
			Welderix.Util.Debug.ActiveChannels = channels;
		}
		// Only "got" is checked, because the Probe markers also land in the log.
		Assert.Empty(log.FindAll(s => s == "got"));
		Assert.Contains("requires a message header", output.ToString());
	}
}
