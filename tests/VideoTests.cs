/*
 * Drives the started app's in-app video player end to end. The constructor writes three small
 * files, each holding its own name as text, into a fresh temp folder, serves them through a local
 * VideoInfoServer and makes that server the default WebRequest proxy; Dispose undoes all three
 * steps. One theory plays a YouTube link or an HTML5 video, then checks the ad gate, the SD and HD
 * sources, pause across deactivation, and closing with Back. The other sends a play request that
 * cannot be looked up and follows the player into its error state and then Hidden.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common;
using GalaSoft.MvvmLight.Messaging;
using My3DBrowser.Core;
using My3DBrowser.Messages;
using My3DBrowser.ViewModels;
using WindowsPhone;
using Xunit;
using YouTubeStandIn;

// The in-app video player on the started app (the one AppTests starts): YouTube's video info comes
// from VideoInfoServer, reached as the app's proxy; the videos are a few bytes that nothing decodes.
[Collection("UI thread")]
public class VideoTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temp folder, which Dispose deletes recursively.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory().FullName;
    readonly VideoInfoServer youtube;
    /// <summary>
    /// Saved at construction so Dispose can put back whatever proxy was set before the test.
    /// </summary>
    readonly IWebProxy proxy = WebRequest.DefaultWebProxy;
    readonly Phone.Commands phone = new Phone.Commands();

    public VideoTests()
    {
        foreach (var file in new[] { "abc123.mp4", "abc123.hd.mp4", "clip.mp4" })
            File.WriteAllText(Path.Combine(folder, file), file);
        // Started with 0 as the port; the port actually used is read back from youtube.Port for
        // the proxy and the video URLs.
        youtube = VideoInfoServer.Start(0, folder);
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + youtube.Port);
    }

    public void Dispose()
    {
        // The proxy is restored before the server stops, so no later request is routed to a closed
        // port.
        WebRequest.DefaultWebProxy = proxy;
        youtube.Dispose();
        Directory.Delete(folder, true);
    }

    static MainPageViewModel VM => MainPageViewModel.Instance;

    /// <summary>
    /// Each wait is capped at 20 s, and callers assert on the returned bool.
    /// </summary>
    static bool Until(Func<bool> condition) => Host.RunUntil(condition, TimeSpan.FromSeconds(20));

    [Theory]
    [InlineData("youtube", "/videos/abc123.mp4?itag=18", "/videos/abc123.hd.mp4?itag=22")]
    [InlineData("html5", "/videos/clip.mp4", "/videos/clip.mp4")] // no HD for it
    public void ATappedVideoPlaysInThePlayerOnceTheAdIsEngagedAndBackClosesIt(string link, string sd, string hd)
    {
        var media = (MediaElement)((DependencyObject)AppTests.Page.FindName("videoPlayer")).FindFirstDescendant(e => e is MediaElement);
        var videos = "http://127.0.0.1:" + youtube.Port + "/videos/";
        // The html5 row expects clip.mp4, although the webm source is listed first.
        using var site = new AppTests.TestSite(path => "<html><body><a href='vnd.youtube:abc123?feature=x'>youtube</a>"
            + $"<video id='v' controls><source src='{videos}clip.webm' type='video/webm'><source src='{videos}clip.mp4' type='video/mp4'></video>"
            + "<a href=\"javascript:document.getElementById('v').play()\">html5</a></body></html>");
        ((SlideOutPanel.SlideoutPanel)AppTests.Page.FindName("AppbarPanel")).CurrentState = SlideOutPanel.PanelState.Collapsed; // as after typing an address
        BrowserController.Default.Navigate(site.Root, true);
        // The tap is retried inside the wait until the page has loaded and the tap reports ok.
        Assert.True(Until(() => BrowserController.Default.ActiveTab.IsPageLoadCompleted && phone.Execute("tap link " + link) == "ok"));

        // The unpaid licence holds the opened video until an ad is engaged: the house ad's buy prompt.
        Assert.True(Until(() => media.CurrentState == MediaElementState.Paused));
        Assert.Equal(ClickRequestStates.Visible, VM.ClickRequestState);
        // Cancel is queued for the message box expected from the FallbackControl tap.
        Host.AnswerNextMessageBox(MessageBoxResult.Cancel);
        Assert.Equal("ok", phone.Execute("tap FallbackControl"));
        Assert.True(Until(() => media.CurrentState == MediaElementState.Playing));
        Assert.Contains(sd, media.Source.ToString());
        Assert.Equal(VideoPlayerState.Playing, VM.VideoPlayerVSG);

        Assert.Equal("ok", phone.Execute("tap chkHD"));
        // In the html5 row sd and hd are the same path, so this only checks that playback
        // continues.
        Assert.True(Until(() => media.Source.ToString().Contains(hd) && media.CurrentState == MediaElementState.Playing));
        Assert.Equal("ok", phone.Execute("tap btnPlayPause"));
        Assert.Equal(MediaElementState.Paused, media.CurrentState);
        ApplicationHelper.RaiseApplicationDeactivated(false); // as the app raises them: a paused video stays paused when it comes back
        ApplicationHelper.RaiseApplicationActivated(false);
        // A short fixed run gives any resume handling time to act before the state is checked.
        Host.Run(TimeSpan.FromMilliseconds(300));
        Assert.Equal(MediaElementState.Paused, media.CurrentState);

        Assert.Equal("ok", phone.Execute("back"));
        Assert.Equal(VideoPlayerState.Hidden, VM.VideoPlayerVSG);
        Assert.Null(media.Source);
    }

    [Theory]
    [InlineData("nosuch", true, "YouTube restricted playback of this video")]
    [InlineData("abc123", false, "Connection timeout!")] // with no network the lookup is aborted at once
    public void AVideoThatCannotBeLookedUpEndsInThePlayersErrorState(string id, bool network, string status)
    {
        // Touching Page makes sure the app is started before the message is sent.
        _ = AppTests.Page;
        Host.Network(network);
        try
        {
            Messenger.Default.Send(new YouTubePlayRequestedMessage { VideoID = id });
            // Working is already set when Send returns, before any lookup finishes.
            Assert.Equal(VideoPlayerState.Working, VM.VideoPlayerVSG);
            Assert.True(Until(() => VM.VideoStatus == status));
            Assert.Equal(VideoPlayerState.Working, VM.VideoPlayerVSG); // the error shows for 2 s
            Assert.Null(VM.VideoURI);
            Assert.True(Until(() => VM.VideoPlayerVSG == VideoPlayerState.Hidden));
        }
        finally
        {
            // Network is switched back on even when an assertion fails, so later tests don't run
            // offline.
            Host.Network(true);
        }
    }
}
