/*
 * Declares vehicle kinds and walking states, where Idle is zero and so is the default WalkState.
 */
namespace Solrelix {
	public enum Vehicle {
		STRETCHER,
		WHEELCHAIR
	}
	public enum WalkState {
		Idle, DestinationSet, LookingForPath, LookingForPathFallback, LookingForPathFallback2,
		NoPath, StandingUp, Walking, SittingDown, ChangingFloor, LeavingElevator
	}
}
