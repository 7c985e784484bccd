/*
 * Declares the state and mode enums for use, stretcher and slide components, and the options for
 * what happens to a stretcher.
 */
namespace Solrelix {
    public enum UseComponentState {
        /// <summary>
        /// IDLE is zero, so an unset state reads as IDLE.
        /// </summary>
        IDLE, STARTING, USING, FINISHING
    }
    public enum StretcherComponentState {
        Idle, MovingCharacterWalkingToStretcher, MovingCharacterBringingStretcher, MovingToStretcher, WaitingOnStretcherToBeCovered, WaitingOnStretcher, MovingCharacterWalkingToPatient, MovingCharacterWalkingWithPatient, WaitingOnStretcherToBeUncovered, MovingToBed, CoveringPatient, ReleasingMovingCharacter
    }
    public enum SlideComponentState {
        Idle, SlidingIn, IdleIn, SlidingOut
    }
    public enum UseComponentMode {
        /// <summary>
        /// SINGLE_USE is zero, so it is the default mode when none is set.
        /// </summary>
        SINGLE_USE, UNTIL_INTERRUPTED
    }
    public enum StretcherUse {
        RETURN_STRETCHER, WAIT_WITH_PATIENT_RETURN_STRETCHER, LEAVE_STRETCHER, DESTROY_STRETCHER
    }
}
