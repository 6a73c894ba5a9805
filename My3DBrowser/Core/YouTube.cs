/*
 * Fetches a YouTube video's info page asynchronously and reports its title and playable stream
 * URIs through GetResolutionsForVideoCompleted, raised on the UI dispatcher. GetVideoDataAsync
 * starts the request, then either starts a thread that aborts it after MillisecondsTimeout or
 * aborts it at once when no network is available. An abort ends up in the response callback as a
 * WebException. The callback splits the first response line into &-separated key=value pairs,
 * takes the stream map, keeps entries ending in itag=18 or itag=22 and turns each into a
 * VideoInfo. Every outcome sets exactly one of resolutions or error, plus a title when the key is
 * present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;

namespace My3DBrowser.Core
{
    public class YouTube
    {
        public event System.EventHandler<VideoEventArgs> GetResolutionsForVideoCompleted;

        private int MillisecondsTimeout = 5000;

        public void GetVideoDataAsync(string VideoID, Uri referrer)
        {
            // The referrer is appended as eurl only when it is absolute, URL-encoded so its own ?
            // and & characters do not split the query.
            string requestUrl = "http://www.youtube.com/get_video_info?video_id=" + VideoID;
            if ((referrer != null) && referrer.IsAbsoluteUri)
            {
                requestUrl = requestUrl + "&eurl=" + HttpUtility.UrlEncode(referrer.ToString());
            }
            System.Net.HttpWebRequest request = HttpWebRequest.CreateHttp(requestUrl);
            request.BeginGetResponse(delegate(System.IAsyncResult iar)
            {
                string title = null;
                List<VideoInfo> resolutions = null;
                Exception error = null;
                try
                {
                    string[] keyValuePairs;
                    using (System.IO.StreamReader reader = new StreamReader(request.EndGetResponse(iar).GetResponseStream()))
                    {
                        // Only the first line of the body is parsed; an empty body yields a null
                        // line, which throws here and is reported through the catch.
                        keyValuePairs = reader.ReadLine().Split(new char[] { '&' });
                    }
                    // SingleOrDefault throws if the key appears twice, and the catch below then
                    // reports that error.
                    var url_encoded_fmt_stream_map = (from value in keyValuePairs
                                                      where value.StartsWith("url_encoded_fmt_stream_map=")
                                                      select HttpUtility.UrlDecode(value.Replace("url_encoded_fmt_stream_map=", ""))).SingleOrDefault();
                    // A response without the stream map is reported as a KeyNotFoundException, not
                    // as an empty list.
                    if (url_encoded_fmt_stream_map != null)
                    {
                        // Title stays null when the key is absent; a duplicate title key throws
                        // into the catch like the map does.
                        title = (from value in keyValuePairs where value.StartsWith("title=") select HttpUtility.UrlDecode(value.Replace("title=", ""))).SingleOrDefault();
                        string[] streamEntries = url_encoded_fmt_stream_map.Split(new char[] { ',' });
                        IEnumerable<VideoInfo> formats = from format in streamEntries
                                      where format.EndsWith("itag=18") || format.EndsWith("itag=22")
                                      select new { 
                                          format,
                                          decoded = HttpUtility.UrlDecode(format.Substring(4))
                                      } into d
                                      select new { 
                                          uri = new Uri(d.decoded.Substring(0, d.decoded.LastIndexOf(';')), UriKind.Absolute),
                                          itag = d.decoded.Substring(d.decoded.LastIndexOf('=') + 1)
                                      } into d
                                      select new VideoInfo(d.itag, d.uri);
                        // The query is lazy: Count runs it and ToList runs it again. A parse
                        // failure, such as an entry without ';' that makes Substring throw,
                        // surfaces here and goes to the catch.
                        if (formats.Count<VideoInfo>() > 0)
                        {
                            resolutions = formats.ToList<VideoInfo>();
                        }
                        else
                        {
                            error = new FormatException("Video is not available in a playable format (yet)");
                        }
                    }
                    else
                    {
                        error = new KeyNotFoundException("YouTube restricted playback of this video");
                    }
                }
                catch (System.Exception exception)
                {
                    // A failed request is reported as a connection timeout, aborts by the timer
                    // included; a response that cannot be read is reported with its own error.
                    error = exception is WebException ? new WebException("Connection timeout!") : exception;
                }
                // The handler is copied to a local before the null check, so an unsubscribe in
                // between cannot null it; it is invoked on the UI thread with a null sender.
                var completed = this.GetResolutionsForVideoCompleted;
                if (completed != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        completed.Invoke(null, new VideoEventArgs(title, resolutions, error));
                    });
                }
            }, null);
            // With no network the request is aborted immediately, so the callback reports the
            // timeout error without waiting.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                // The watchdog thread sleeps 5000 ms and then aborts the request whether or not
                // the response has already arrived.
                new Thread(delegate()
                {
                    Thread.Sleep(MillisecondsTimeout);
                    request.Abort();
                }).Start();
            }
            else
            {
                request.Abort();
            }
        }
    }
}
