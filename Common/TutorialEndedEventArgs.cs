using System;

namespace Common
{
    /// <summary>
    /// Event Args indicating that a tutorial has ended
    /// </summary>
    public class TutorialEndedEventArgs : EventArgs
    {
        /// <summary>
        /// whether the tutorial was aborted or not
        /// </summary>
        public bool IsAborted{ get; private set; }

        /// <summary>
        /// type of tutorial
        /// </summary>
        public TutorialType Type { get; private set; }

        /// <summary>
        /// The last shown tutorial step
        /// </summary>
        public int LastStep { get; private set; }

        /// <summary>
        /// EventArgs constructor
        /// </summary>
        /// <param name="type">the tutorial type</param>
        /// <param name="isAborted">whether the tutorial was aborted</param>
        /// <param name="lastStep">The step that was displayed as tutorial ended</param>
        public TutorialEndedEventArgs(TutorialType type, bool isAborted, int lastStep)
        {
            // All three values are read-only after construction, so every subscriber sees the same
            // ending state.
            Type = type;
            // IsAborted and LastStep together tell a handler whether the user stopped early and at
            // which step.
            IsAborted = isAborted;
            LastStep = lastStep;
        }
    }
}
