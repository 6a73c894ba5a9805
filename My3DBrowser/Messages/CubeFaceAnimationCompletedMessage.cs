/*
 * Message carrying one CubeFace value in NewFace, set by the sender.
 */
using My3DBrowser.CubeLogic;

namespace My3DBrowser.Messages
{
    public class CubeFaceAnimationCompletedMessage
    {
        public CubeFace NewFace { get; set; }
    }
}
