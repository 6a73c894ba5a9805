/*
 * Message pairing a target Uri with a page title string.
 */
using System;

namespace My3DBrowser.Messages
{
    public class TwitterTweetUrlMessage
    {
        public Uri TargetUri { get; set; }

        public string PageTitle { get; set; }
    }
}
