/*
 * Event payloads for cube face notifications: one carries the previous and new face, the other a
 * face and its new angle.
 */
using System;

namespace My3DBrowser.CubeLogic
{
    public class CubeFaceChangeEventArgs : EventArgs
    {
        public CubeFace NewFace { get; set; }
        public CubeFace OldFace { get; set; }
    }

    public class CubeFaceAngleChangeEventArgs : EventArgs
    {
        public CubeFace Face { get; set; }
        public double NewAngle { get; set; }
    }
}
