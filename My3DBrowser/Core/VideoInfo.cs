/*
 * Pairs a stream URI with a display label derived from its format code: "18" gives "360p", "22"
 * gives "720p", and any other code gives "N/A".
 */
using System;

namespace My3DBrowser.Core
{
    public class VideoInfo
    {
        public string FriendlyName { get; private set; }

        public Uri URI { get; private set; }

        internal VideoInfo(string fmt, Uri uri)
        {
            this.FriendlyName = GetVideoResolutionFromFMTValue(fmt);
            this.URI = uri;
        }

        public static string GetVideoResolutionFromFMTValue(string fmt)
        {
            switch (fmt)
            {
                case "18":
                    return "360p";
                case "22":
                    return "720p";
                default:
                    return "N/A";
            }
        }
    }
}
