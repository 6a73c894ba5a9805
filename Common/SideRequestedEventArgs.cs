using System;

namespace Common
{
    /// <summary>
    /// Identifies a requested cube side for activating the tutorial
    /// </summary>
    public class SideRequestedEventArgs : EventArgs
    {
        /// <summary>
        /// type of tutorial
        /// </summary>
        public TutorialType Type { get; private set; }

        /// <summary>
        /// side of the cube where tutorial is displayed
        /// </summary>
        public CubeSide Side { get; private set; }

        /// <summary>
        /// EventArgs constructor
        /// </summary>
        /// <param name="type">type of tutorial</param>
        /// <param name="side">requested tutorial spin side</param>
        public SideRequestedEventArgs(TutorialType type, CubeSide side)
        {
            // Values are fixed at construction; the private setters keep a raised request from
            // being changed by any handler.
            Type = type;
            Side = side;
        }
    }
}
