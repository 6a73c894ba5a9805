using System;

namespace Common
{
    /// <summary>
    /// Identifies a requested tutorial step for activating the tutorial
    /// </summary>
    public class TutorialStepEventArgs : EventArgs
    {
        /// <summary>
        /// type of tutorial
        /// </summary>
        public TutorialType Type { get; private set; }

        /// <summary>
        /// step within the tutorial
        /// </summary>
        public int Step { get; private set; }

        /// <summary>
        /// EventArgs constructor
        /// </summary>
        /// <param name="type">type of tutorial</param>
        /// <param name="step">requested tutorial step</param>
        public TutorialStepEventArgs(TutorialType type, int step)
        {
            // Step is stored as given; no range check against the tutorial's step count is made
            // here.
            Type = type;
            Step = step;
        }
    }
}
