namespace Solrelix
{
    public enum AnimatedObjectAnimationMode
    {
        IDLE,
        FORWARDS,
        BACKWARDS,
        LOOPING_FORWARDS,
        /// <summary>
        /// FINISHED says nothing about direction; the mode that ran has to be tracked elsewhere.
        /// </summary>
        FINISHED,           // Animation has finished, whichever way it ran.
        FORCED_FRAME
    }
}
