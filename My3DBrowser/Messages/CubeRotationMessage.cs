/*
 * Message carrying the target CubeFace in RotateTo and nothing else.
 */
using My3DBrowser.CubeLogic;

namespace My3DBrowser.Messages
{
    public class CubeRotationMessage
    {
        public CubeFace RotateTo { get; set; }
    }
}
