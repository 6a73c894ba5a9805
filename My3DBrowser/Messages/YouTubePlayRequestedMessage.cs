/*
 * Message pairing a VideoID string with a Referrer Uri, both set by the sender.
 */
using System;

namespace My3DBrowser.Messages
{
    public class YouTubePlayRequestedMessage
    {
        public string VideoID { get; set; }

        public Uri Referrer { get; set; }
    }
}
