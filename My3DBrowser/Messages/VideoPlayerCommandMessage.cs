/*
 * Message carrying one VideoPlayerCommands value in its Command property.
 */
namespace My3DBrowser.Messages
{
    public class VideoPlayerCommandMessage
    {
        public VideoPlayerCommands Command { get; set; }
    }
}
