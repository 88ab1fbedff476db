namespace Welderix.Util {

/// <summary>
/// How FSMState.Transition asks the machine to move: a plain change, an interrupt that keeps the
/// current state to come back to, or the end of that interrupt.
/// </summary>
public enum TransitionType {
	TRANS_NORMAL,
	TRANS_INTERRUPT,
	TRANS_INTERRUPT_COMPLETE
}

}
