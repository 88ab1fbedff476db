/*
 * Builds a nestable state machine in which FSMState is a state with Enter, Execute and Exit plus a
 * Transition query, and FiniteStateMachine is itself such a state. States are registered by enum
 * key with AddState, and Configure records the initial keys. Enter switches into those initial
 * keys. Each Execute call first asks the global state, then the current state, for a transition
 * key, applies it, and then runs that state's Execute. A state that returns its own key stays put.
 * The three-parameter variant keys its children with a second enum V while its parent keys it with
 * U.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Welderix.Util {

/// <summary>
/// Base for every state: T is the owner type shared by a machine and its states, and U is the key,
/// limited to structs that are IConvertible, IComparable and IFormattable, which enums satisfy.
/// </summary>
public abstract class FSMState<T, U> where U : struct, IConvertible, IComparable, IFormattable {
	protected T _owner;

    protected GenericEnum<U> _state = new GenericEnum<U>();
    /// <summary>
    /// The setter is empty, so assigning State on a plain state does nothing; FiniteStateMachine
    /// overrides it to switch states.
    /// </summary>
    public virtual U State { get { return _state.Value; } set { } }
	
	public abstract void Enter();
	public abstract void Execute();
	public abstract void Exit();
	
	/// <summary>
	/// AddState stamps the registration key here, and the default State and Transition report it.
	/// </summary>
	internal U Key { set { _state.Value = value; } }
	public T Owner { 
		get {
			return _owner;
		} 
		internal set {
			_owner = value;
		} 
	}
	
	/// <summary>
	/// By default the state stays: it returns its own key with TRANS_NORMAL, and Execute treats an
	/// unchanged key as no transition.
	/// </summary>
	public virtual U Transition(out TransitionType type) {
		type = TransitionType.TRANS_NORMAL;
		return _state.Value;
	}
}

//FSM that uses FSMState as the type of state
//Uses U as the state key (an enum) and T as the "owner" of the state machine
public class FiniteStateMachine<T, U> : FSMState<T, U> where U : struct, IConvertible, IComparable, IFormattable {	
	protected FSMState<T,U> CurrentState;
	/// <summary>
	/// Keys saved by PushState and restored by PopState.
	/// </summary>
	protected Stack<U> PreviousStateList;
	protected FSMState<T,U> CurrentGlobalState;
	
	protected GenericEnum<U> InitialState = new GenericEnum<U>();
	protected GenericEnum<U> InitialGlobalState = new GenericEnum<U>();
	
	/// <summary>
	/// The current and the global slots both look up their states in this one dictionary.
	/// </summary>
	protected Dictionary<U, FSMState<T,U>> States;
	
	/// <summary>
	/// The key last requested, kept even when no state is registered under it; Execute compares
	/// transition keys against this, not against CurrentState.
	/// </summary>
	protected GenericEnum<U> currentState = new GenericEnum<U>();
	protected GenericEnum<U> currentGlobalState = new GenericEnum<U>();

    /// <summary>
    /// The getter reads CurrentState and throws NullReferenceException when no state is active; the
    /// setter calls ChangeState only when currentState != value.
    /// </summary>
    public override U State { get { return CurrentState.State; } set { if (currentState != value) { ChangeState(value); } } }
	public U GlobalState { get { return CurrentGlobalState.State; } set { if (currentGlobalState != value) { ChangeGlobalState(value); } } }
	public FSMState<T, U> Current { get { return CurrentState; } }
	
	public FiniteStateMachine(T owner) {
		Owner = owner;
		States = new Dictionary<U, FSMState<T, U>>();
		PreviousStateList = new Stack<U>();
		// Both keys start at None(), which is how Enter tells that the machine has not started
		// yet.
		currentState = GenericEnum<U>.None();
		currentGlobalState = GenericEnum<U>.None();
	}
	
	public void AddState(U key, FSMState<T, U> state) {
		// A duplicate key is only logged and the first state stays; Owner and Key are set before
		// the state is stored.
		if (!States.ContainsKey(key)) {
			state.Owner = Owner;
			state.Key = key;
			States.Add(key, state);
		}
		else {
			Debug.Log("Attempting to replace state: " + key);
		}
	}
	
	/// <summary>
	/// Removing the active state does not exit it; it stays current until the next ChangeState.
	/// </summary>
	public void RemoveState(U key) {
		if (States.ContainsKey(key)) {
			States.Remove(key);
		}
	}

	public void Configure(U initState, U initGlobalState) {
		InitialState = initState;
		InitialGlobalState = initGlobalState;

        // Only logs; the value is still stored.
        if (InitialState == GenericEnum<U>.None()) {
            Debug.Log("Invalid initial state: " + initState.ToString());
        }
	}
	
	/// <summary>
	/// Exit runs on the old state before the key changes, and Enter runs on the new one after it.
	/// An unregistered key still becomes currentState but leaves CurrentState null, so Execute
	/// skips the current slot until another change.
	/// </summary>
	public void ChangeState(U NewState) {
		if (CurrentState != null) {
			CurrentState.Exit();
		}
		
		currentState.Value = NewState;
		
		CurrentState = null;
		States.TryGetValue(NewState, out CurrentState);
		
		if (CurrentState != null) {
			CurrentState.Enter();	
		} else {
            Debug.Log("Couldn't find state: " + NewState.ToString());
		}
	}
	
	public void ChangeGlobalState(U NewState) {
		if (CurrentGlobalState != null) {
			CurrentGlobalState.Exit();
		}
		
		currentGlobalState.Value = NewState;

		CurrentGlobalState = null;
		States.TryGetValue(NewState, out CurrentGlobalState);
		
		if (CurrentGlobalState != null) {
			CurrentGlobalState.Enter();	
		} else {
            Debug.Log("Couldn't find state: " + NewState.ToString());
		}
	}
	
	public void PushState(U NewState) {
		// Pushes the key last requested, even one that has no registered state.
		PreviousStateList.Push(currentState.Value);
		ChangeState(NewState);
	}
	
	/// <summary>
	/// With an empty stack this does nothing.
	/// </summary>
	public void PopState() {
		if (PreviousStateList.Count > 0) {
			U PreviousState = PreviousStateList.Pop();
			ChangeState(PreviousState);
		}
	}
	
	public override void Enter() {
		// The global slot is entered first, and only when a non-None() initial global key was
		// configured; a slot whose key is already set is not re-entered.
		if (currentGlobalState == GenericEnum<U>.None() && InitialGlobalState != GenericEnum<U>.None()) {
			ChangeGlobalState(InitialGlobalState.Value);
		}
		
		if (currentState == GenericEnum<U>.None()) {			
			ChangeState(InitialState.Value);
		}
	}
	
	/// <summary>
	/// Example: current state A returns (B, TRANS_INTERRUPT), so A is pushed, A exits, B enters,
	/// and B.Execute runs in this same call. Later B returns any other key with
	/// TRANS_INTERRUPT_COMPLETE; that key is ignored, and A is popped and re-entered.
	/// </summary>
	public override void Execute() {
		TransitionType type;
		U transitionKey;
		
		if (CurrentGlobalState != null) {
			transitionKey = CurrentGlobalState.Transition(out type);
			if (!transitionKey.Equals(currentGlobalState.Value)) {
				switch (type) { 
					case TransitionType.TRANS_NORMAL:
							GlobalState = transitionKey;
							break;
					// The global slot has no stack, so both interrupt kinds leave the global state
					// unchanged.
					case TransitionType.TRANS_INTERRUPT:
						break;
					case TransitionType.TRANS_INTERRUPT_COMPLETE:
                        break;
				}
			}

			// Checked again because a transition to an unregistered key leaves the slot null.
			if (CurrentGlobalState != null) {
				CurrentGlobalState.Execute();
			}
		}
		
		if (CurrentState != null) {
			transitionKey = CurrentState.Transition(out type);
			if (!transitionKey.Equals(currentState.Value)) {
				switch (type) { 
					case TransitionType.TRANS_NORMAL:
							State = transitionKey;
							break;
					case TransitionType.TRANS_INTERRUPT:
                            PushState(transitionKey);
						break;
					case TransitionType.TRANS_INTERRUPT_COMPLETE:
							PopState();
						break;
				}
			}

			if (CurrentState != null) {
				CurrentState.Execute();
			}
		}
	}
	
	/// <summary>
	/// Each slot changes to None(), which logs "Couldn't find state" unless a state is registered
	/// under that key; the keys then equal None(), so the next Enter starts from the initial states
	/// again.
	/// </summary>
	public override void Exit() {
		ChangeGlobalState(GenericEnum<U>.None());
		ChangeState(GenericEnum<U>.None());
	}
}

//FSM that uses FSMState as the type of state
//but allows nested FSMStates. The parent FSM uses U as the enum key and the child uses V
public class FiniteStateMachine<T, U, V> : FSMState<T, U> where U : struct, IConvertible, IComparable, IFormattable where V : struct, IConvertible, IComparable, IFormattable {
	/// <summary>
	/// Child states are keyed by V; this machine's own key in its parent stays U.
	/// </summary>
	protected FSMState<T, V> CurrentState;
	protected Stack<V> PreviousStateList;
	protected FSMState<T, V> CurrentGlobalState;
	
	protected GenericEnum<V> InitialState = new GenericEnum<V>();
	protected GenericEnum<V> InitialGlobalState = new GenericEnum<V>();
	
	protected Dictionary<V, FSMState<T, V>> States;

	protected GenericEnum<V> currentState = new GenericEnum<V>();
	protected GenericEnum<V> currentGlobalState = new GenericEnum<V>();
	
	public V SubState { get { return CurrentState.State; } set { if (currentState != value) { ChangeState(value); } } }
	/// <summary>
	/// This getter reads the stored key, so unlike the two-key machine it works with no global
	/// state active.
	/// </summary>
	public V GlobalState { get { return currentGlobalState.Value; } set { if (currentGlobalState != value) { ChangeGlobalState(value); } } }
	public FSMState<T, V> Current { get { return CurrentState; } }
	
	/// <summary>
	/// Unlike the two-key machine, the current keys are not set to None() here, while Enter
	/// compares them against None().
	/// </summary>
	public FiniteStateMachine(T owner) {
		Owner = owner;
		States = new Dictionary<V, FSMState<T, V>>();
		PreviousStateList = new Stack<V>();
	}
	
	public void AddState(V key, FSMState<T, V> state) {
		if (!States.ContainsKey(key)) {
			state.Owner = Owner;
			state.Key = key;
			States.Add(key, state);
		}
		else {
			Debug.Log("Attempting to replace state: " + key);
		}
	}
	
	public void RemoveState(V key) {
		if (States.ContainsKey(key)) {
			States.Remove(key);
		}
	}
	
	public void Configure(V InitialState, V InitialGlobalState) {
		this.InitialState.Value = InitialState;
		this.InitialGlobalState.Value = InitialGlobalState;
	}
	
	/// <summary>
	/// Same steps as the two-key ChangeState, but an unregistered key is not logged.
	/// </summary>
	public void ChangeState(V NewState) {
		if (CurrentState != null) {
			CurrentState.Exit();
		}
		
		currentState.Value = NewState;

		CurrentState = null;
		States.TryGetValue(NewState, out CurrentState);
		
		if (CurrentState != null) {
			CurrentState.Enter();	
		}
	}
	
	public void ChangeGlobalState(V NewState) {
		if (CurrentGlobalState != null) {
			CurrentGlobalState.Exit();
		}
		
		currentGlobalState.Value = NewState;

		CurrentGlobalState = null;
		States.TryGetValue(NewState, out CurrentGlobalState);
		
		if (CurrentGlobalState != null) {
			CurrentGlobalState.Enter();	
		}
	}
	
	public void PushState(V NewState) {
		PreviousStateList.Push(currentState.Value);
		ChangeState(NewState);
	}
	
	public void PopState() {
		if (PreviousStateList.Count > 0) {
			V PreviousState = PreviousStateList.Pop();
			ChangeState(PreviousState);
		}
	}
	
	public override void Enter() {
		// Enters the initial global key even when it is None().
		if (currentGlobalState == GenericEnum<V>.None()) {
			ChangeGlobalState(InitialGlobalState.Value);
		}
		
		if (currentState == GenericEnum<V>.None()) {			
			ChangeState(InitialState.Value);
		}
	}
	
	/// <summary>
	/// Same order and transition rules as the two-key Execute, using V keys and SubState.
	/// </summary>
	public override void Execute() {
		TransitionType type;
		V transitionKey;
		
		if (CurrentGlobalState != null) {
			transitionKey = CurrentGlobalState.Transition(out type);
			if (!transitionKey.Equals(currentGlobalState.Value)) {
				switch (type) { 
					case TransitionType.TRANS_NORMAL:
							GlobalState = transitionKey;
							break;
					case TransitionType.TRANS_INTERRUPT:
						break;
					case TransitionType.TRANS_INTERRUPT_COMPLETE:
						break;
				}
			}

			if (CurrentGlobalState != null) {
				CurrentGlobalState.Execute();
			}
		}
		
		if (CurrentState != null) {
			transitionKey = CurrentState.Transition(out type);
			if (!transitionKey.Equals(currentState.Value)) {
				switch (type) { 
					case TransitionType.TRANS_NORMAL:
							SubState = transitionKey;
							break;
					case TransitionType.TRANS_INTERRUPT:
						PushState(transitionKey);
						break;
					case TransitionType.TRANS_INTERRUPT_COMPLETE:
						PopState();
						break;
				}
			}

			if (CurrentState != null) {
				CurrentState.Execute();
			}
		}
	}
	
	public override void Exit() {
        ChangeGlobalState(GenericEnum<V>.None());
        ChangeState(GenericEnum<V>.None());
	}
}

}
