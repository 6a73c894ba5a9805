/*
 * State bag for one cube rotation: the two faces and their plane projections, the direction, a
 * completion callback, and flags suppressing finish handling or the complete event.
 */
using System.Windows.Media;

namespace My3DBrowser.CubeLogic
{
    public class StoryboardRotationData
    {
        public CubeFace AnimatingFace { get; set; }
        public CubeFace OtherFace { get; set; }
        public PlaneProjection AnimatingProjection { get; set; }
        public PlaneProjection OtherProjection { get; set; }
        public RotationFinishedCallbackDelegate Callback { get; set; }
        public bool IsFinishSupressed { get; set; }
        public bool IsCompleteEventSupressed { get; set; }
        public RotateDirection RotateDirection { get; set; }
    }
}
