/*
 * Drives a generic finite state machine whose owner is a shared string log, so each test compares
 * the exact order of enter, run and exit calls. Machine builds a machine over four Step states
 * that starts in Idle, with an optional global state, and records the states in steps. Move sets
 * what a state's Transition reports on later Execute calls, and Take drains the log between
 * phases. The tests cover normal changes, interrupts that push and pop, the global layer, unknown
 * keys, Exit followed by Enter, and a machine nested as another machine's state.
 */
using System.Collections.Generic;
using Welderix.Util;
using Xunit;

public class WelderixFsmTests
{
	public enum S { None, Idle, Walk, Alarm, Watch, Nowhere }
	public enum Mode { None, Run }

	// Logs to its owner and asks for the move set in Next (None: stay).
	class Step : FSMState<List<string>, S>
	{
		/// <summary>
		/// Both fields are read on every Transition call and keep their values after a move, so a
		/// state that is returned to asks for the same move again unless a test changes it.
		/// </summary>
		public S Next;
		public TransitionType Type;
		public override void Enter() { Owner.Add("enter " + State); }
		public override void Execute() { Owner.Add("run " + State); }
		public override void Exit() { Owner.Add("exit " + State); }
		public override S Transition(out TransitionType type)
		{
			if (Next == S.None)
				return base.Transition(out type);
			type = Type;
			return Next;
		}
	}

	readonly List<string> log = new List<string>();
	/// <summary>
	/// Filled by Machine or by the nested test, so Move reaches the state objects of the machine
	/// under test.
	/// </summary>
	readonly Dictionary<S, Step> steps = new Dictionary<S, Step>();

	FiniteStateMachine<List<string>, S> Machine(S global)
	{
		FiniteStateMachine<List<string>, S> fsm = new FiniteStateMachine<List<string>, S>(log);
		foreach (S s in new[] { S.Idle, S.Walk, S.Alarm, S.Watch })
			fsm.AddState(s, steps[s] = new Step());
		// S.None as the global key means no global layer: the second theory row enters only Idle.
		fsm.Configure(S.Idle, global);
		return fsm;
	}

	void Move(S from, S to, TransitionType type)
	{
		steps[from].Next = to;
		steps[from].Type = type;
	}

	string[] Take()
	{
		string[] taken = log.ToArray();
		log.Clear();
		return taken;
	}

	/// <summary>
	/// Trace for the first row: Execute runs the global Watch, then asks Idle for its transition,
	/// exits Idle, enters Walk and runs Walk, all in the same call; Idle itself is not run.
	/// </summary>
	[Theory]
	[InlineData(S.Watch, new[] { "enter Watch", "enter Idle" }, new[] { "run Watch", "exit Idle", "enter Walk", "run Walk" })]
	[InlineData(S.None, new[] { "enter Idle" }, new[] { "exit Idle", "enter Walk", "run Walk" })]
	public void Enter_StartsInitialAndGlobal_ExecuteFollowsANormalChange(S global, string[] entered, string[] executed)
	{
		FiniteStateMachine<List<string>, S> fsm = Machine(global);
		fsm.Enter();
		Assert.Equal(entered, Take());
		Move(S.Idle, S.Walk, TransitionType.TRANS_NORMAL);
		fsm.Execute();
		Assert.Equal(executed, Take());
		Assert.Equal(S.Walk, fsm.State);
	}

	[Fact]
	public void Interrupt_PushesAndItsCompletionPopsBack()
	{
		FiniteStateMachine<List<string>, S> fsm = Machine(S.None);
		fsm.Enter();
		Move(S.Idle, S.Alarm, TransitionType.TRANS_INTERRUPT);
		fsm.Execute();
		Assert.Equal(S.Alarm, fsm.State);
		// On completion the requested Walk is not used; the log shows the machine returning to the
		// pushed Idle instead.
		Move(S.Alarm, S.Walk, TransitionType.TRANS_INTERRUPT_COMPLETE);
		Take();
		fsm.Execute();
		Assert.Equal(new[] { "exit Alarm", "enter Idle", "run Idle" }, Take());

		// A normal change keeps no history: completing then has nothing to pop and stays.
		Move(S.Idle, S.Alarm, TransitionType.TRANS_NORMAL);
		// The first call moves Idle to Alarm. On the second, Alarm still asks to complete from
		// above, finds no history and stays.
		fsm.Execute();
		fsm.Execute();
		Assert.Equal(S.Alarm, fsm.State);
	}

	[Fact]
	public void GlobalLayer_ChangesOnNormalAndIgnoresInterrupts()
	{
		FiniteStateMachine<List<string>, S> fsm = Machine(S.Watch);
		fsm.Enter();
		Move(S.Watch, S.Alarm, TransitionType.TRANS_INTERRUPT);
		fsm.Execute();
		Assert.Equal(S.Watch, fsm.GlobalState);
		// Only the type changes and Next is still Alarm, so this Execute moves the global layer
		// while the current layer stays in Idle.
		steps[S.Watch].Type = TransitionType.TRANS_NORMAL;
		fsm.Execute();
		Assert.Equal(S.Alarm, fsm.GlobalState);
		Assert.Equal(S.Idle, fsm.State);
	}

	[Fact]
	public void KeyThatNoStateHas_LeavesNoCurrentState()
	{
		FiniteStateMachine<List<string>, S> fsm = Machine(S.None);
		fsm.Enter();
		Move(S.Idle, S.Nowhere, TransitionType.TRANS_NORMAL);
		Take();
		fsm.Execute();
		fsm.Execute();
		// Idle is exited once and nothing is entered, and the second Execute logs nothing.
		Assert.Equal(new[] { "exit Idle" }, Take());
		Assert.Null(fsm.Current);
	}

	[Fact]
	public void Exit_LeavesBothLayers_AndEnterStartsAgain()
	{
		FiniteStateMachine<List<string>, S> fsm = Machine(S.Watch);
		fsm.Enter();
		Take();
		fsm.Exit();
		// Exit leaves the global layer first, then the current one.
		Assert.Equal(new[] { "exit Watch", "exit Idle" }, Take());
		Assert.Null(fsm.Current);
		fsm.Enter();
		Assert.Equal(new[] { "enter Watch", "enter Idle" }, Take());
	}

	[Fact]
	public void NestedMachine_StepsItsSubStatesInsideTheOuterOne()
	{
		FiniteStateMachine<List<string>, Mode> outer = new FiniteStateMachine<List<string>, Mode>(log);
		FiniteStateMachine<List<string>, Mode, S> inner = new FiniteStateMachine<List<string>, Mode, S>(log);
		foreach (S s in new[] { S.Idle, S.Walk, S.Alarm, S.Watch })
			inner.AddState(s, steps[s] = new Step());
		inner.Configure(S.Idle, S.Watch);
		// The inner machine is added as a state of outer, so entering, running and exiting outer
		// steps the inner machine's two layers.
		outer.AddState(Mode.Run, inner);
		outer.Configure(Mode.Run, Mode.None);

		outer.Enter();
		Assert.Equal(new[] { "enter Watch", "enter Idle" }, Take());
		Move(S.Idle, S.Walk, TransitionType.TRANS_NORMAL);
		outer.Execute();
		Assert.Equal(new[] { "run Watch", "exit Idle", "enter Walk", "run Walk" }, Take());
		Assert.Equal(S.Walk, inner.SubState);
		Move(S.Walk, S.Alarm, TransitionType.TRANS_INTERRUPT);
		outer.Execute();
		Assert.Equal(S.Alarm, inner.SubState);
		Move(S.Alarm, S.Idle, TransitionType.TRANS_INTERRUPT_COMPLETE);
		outer.Execute();
		// Completing the interrupt pops back to the interrupted Walk, not to the requested Idle.
		Assert.Equal(S.Walk, inner.SubState);
		Take();
		outer.Exit();
		Assert.Equal(new[] { "exit Watch", "exit Walk" }, Take());
		Assert.Null(inner.Current);
	}
}
