/*
 * Carries one YouTube lookup result to subscribers: title, playable resolutions and error, all set
 * once in the constructor; YouTube leaves Resolutions null whenever Error is set.
 */
using System;
using System.Collections.Generic;

namespace My3DBrowser.Core
{
    public class VideoEventArgs : System.EventArgs
    {
        public List<VideoInfo> Resolutions { get; private set; }

        public Exception Error { get; private set; }

        public string Title { get; private set; }

        public VideoEventArgs(string title, List<VideoInfo> resolutions, Exception error)
        {
            this.Title = title;
            this.Resolutions = resolutions;
            this.Error = error;
        }
    }
}
