/*
 * Message carrying an array of stream strings, which stays null unless assigned.
 */
namespace My3DBrowser.Messages
{
    public class VideoPlayRequestedMessage
    {
        public string[] Streams { get; set; }
    }
}
