/*
 * Message carrying one VideoPlayerState value in its NewState property.
 */
using My3DBrowser.ViewModels;

namespace My3DBrowser.Messages
{
    public class VideoPlayerStateChangeMessage
    {
        public VideoPlayerState NewState { get; set; }
    }
}
