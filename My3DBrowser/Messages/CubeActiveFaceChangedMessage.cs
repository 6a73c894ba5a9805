/*
 * Messenger message carrying the cube face that became active.
 */
using GalaSoft.MvvmLight.Messaging;

namespace My3DBrowser.Messages
{
    public class CubeActiveFaceChangedMessage
    {
        public CubeLogic.CubeFace NewFace { get; set; }
    }
}
