/*
 * Exercises page actions of the running app through text commands: favourites on the top face, a
 * link's menu and the per-site option, sharing and pinning, tab-group tiles, private mode, and the
 * search and mobilizer providers. Pages come from a local AppTests.TestSite whose pages link to
 * /held, and Open navigates and waits until that exact address has loaded. Printed collects
 * PhoneOutput lines only while its action runs, so launched tasks can be matched. OutsideHosts
 * answers requests meant for outside hosts by becoming the proxy that the default HttpClient proxy
 * forwards to, and it records each requested URL with its User-Agent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone;
using Microsoft.Phone.Shell;
using My3DBrowser.Core;
using My3DBrowser.CubeLogic;
using My3DBrowser.Messages;
using My3DBrowser.ViewModels;
using SuperBrowser.Data;
using WindowsPhone;
using Xunit;

// Favourites, the link and page menus, pinned tiles and the browsing modes, driven through the
// phone's commands on the started app (the one AppTests starts).
[Collection("UI thread")]
public class PageActionTests
{
    static MainPageViewModel VM => MainPageViewModel.Instance;
    static BrowserController Controller => BrowserController.Default;
    readonly Phone.Commands phone = new Phone.Commands();

    /// <summary>
    /// Pumps the UI loop for up to twenty seconds until the condition holds, and returns false on
    /// timeout.
    /// </summary>
    static bool Until(Func<bool> condition) => Host.RunUntil(condition, TimeSpan.FromSeconds(20));

    /// <summary>
    /// Every path returns a page titled with that path, holding a link to /held and an image.
    /// </summary>
    static AppTests.TestSite Site() => new AppTests.TestSite(path => "<html><head><title>" + path + "</title></head><body>"
        + "<a href='/held'>held</a> <img src='/picture.jpg'></body></html>");

    void Do(params string[] commands)
    {
        foreach (var command in commands)
            Assert.Equal("ok", phone.Execute(command));
    }

    void Open(string url)
    {
        Controller.Navigate(url, true);
        // Waits for the load to finish and for CurrentUri's string to equal url exactly.
        Assert.True(Until(() => Controller.ActiveTab.IsPageLoadCompleted && Controller.CurrentUri?.ToString() == url));
    }

    /// <summary>
    /// Keeps only the lines printed while act runs. The handler is removed even when act throws,
    /// because Printed is static and would otherwise keep feeding this list.
    /// </summary>
    List<string> Printed(Action act)
    {
        var lines = new List<string>();
        PhoneOutput.Printed += lines.Add;
        try { act(); }
        finally { PhoneOutput.Printed -= lines.Add; }
        return lines;
    }

    [Fact]
    public void AFavouriteIsAddedOpenedInANewTabEditedAndDeleted()
    {
        // The page's value is discarded; reading it makes the shared page exist before the view
        // model and controller are used.
        _ = AppTests.Page;
        Assert.Contains(VM.FavouritesList, f => f.Target == "http://www.community.example/"); // the first start's examples
        using var site = Site();
        Open(site.Root + "page");
        // Favourites are edited on the top face.
        Messenger.Default.Send(new CubeRotationMessage { RotateTo = CubeFace.Top });
        Assert.True(Until(() => VM.CurrentFace == CubeFace.Top));
        try
        {
            // button4 opens the add form with the current page's address already in it, so only
            // the name is typed.
            Do("tap button4", "type SiteNameTextBox Held favourite", "tap SaveButton");
            var held = VM.FavouritesList.Single(f => f.Name == "Held favourite");
            Assert.Equal(site.Root + "page", held.Target);

            var opener = Controller.ActiveTab;
            // The held item is found by its index in the list. Menu index 0 opens it in a new tab,
            // 1 edits it and 2 deletes it.
            Do("hold favoritesList " + VM.FavouritesList.IndexOf(held), "tap FavouriteMenu 0");
            // A new tab becomes active on the favourite's address.
            Assert.True(Until(() => Controller.ActiveTab != opener && Controller.CurrentUri?.ToString() == site.Root + "page"));

            Do("hold favoritesList " + VM.FavouritesList.IndexOf(held), "tap FavouriteMenu 1", "type SiteUrlTextBox " + site.Root + "edited", "tap SaveButton");
            SurfCubeSettings.Instance.Favorites_LoadAll(); // as stored
            held = VM.FavouritesList.Single(f => f.Name == "Held favourite");
            Assert.Equal(site.Root + "edited", held.Target);

            Do("hold favoritesList " + VM.FavouritesList.IndexOf(held), "tap FavouriteMenu 2");
            SurfCubeSettings.Instance.Favorites_LoadAll();
            Assert.DoesNotContain(VM.FavouritesList, f => f.Name == "Held favourite");
        }
        finally
        {
            // Back brings the cube from the top face to the front even when an assertion failed.
            Assert.True(Host.Back());
            Assert.True(Until(() => VM.CurrentFace == CubeFace.Front));
        }
    }

    [Fact]
    public void ALinksMenuOpensItAsTheSitesOptionSaysOrWhereChosen()
    {
        _ = AppTests.Page;
        using var site = Site();
        Open(site.Root);
        var opener = Controller.ActiveTab;
        var tabs = Controller.Tabs.Count;
        // Index 3 of the option picker sets this site's links to open in background tabs; tapping
        // the menu's container closes it.
        Do("hold link held", "tap ContextMenu 0", "tap TabManagementListPicker", "tap TabManagementListPicker 3", "tap ContextMenuContainerGrid");
        Assert.True(phone.Execute("tap link held") == "ok"); // this site's links now open in background tabs
        // The tap opens one more tab, last in the list and titled /held, while the opener stays
        // active.
        Assert.True(Until(() => Controller.Tabs.Count == tabs + 1 && Controller.Tabs.Last().PageTitle == "/held"));
        Assert.Same(opener, Controller.ActiveTab);

        // Both menu items print the task they launch, and each line carries the link's address.
        var lines = Printed(() => Do("hold link held", "tap LinkInIEContextMenuItem", "hold link held", "tap EmailLinkContextMenuItem"));
        Assert.Contains("WebBrowserTask: " + site.Root + "held", lines);
        Assert.Contains(lines, l => l.StartsWith("EmailComposeTask") && l.Contains(site.Root + "held"));
        // Opening a link in the current tab ignores the site's background option: the opener
        // navigates and the tab count stays the same.
        Do("hold link held", "tap CurrentTabContextMenuItem");
        Assert.True(Until(() => Controller.CurrentUri?.AbsolutePath == "/held"));
        Assert.Same(opener, Controller.ActiveTab);
        Assert.Equal(tabs + 1, Controller.Tabs.Count);
    }

    [Fact]
    public void ThePageIsSharedMailedOpenedInInternetExplorerAndPinnedToStart()
    {
        _ = AppTests.Page;
        using var site = Site();
        Open(site.Root + "shared");
        var lines = Printed(() =>
        {
            // Each button is tapped directly. If that fails, the app bar is expanded and the tap
            // is tried again, and the two answers together must read "okok".
            foreach (var button in new[] { "OpenInIeButton", "SocialShareButton", "EmailShareButton" })
                Assert.True(phone.Execute("tap " + button) == "ok" || phone.Execute("tap AppbarPanel.PART_ExpandCollapseButton") + phone.Execute("tap " + button) == "okok");
            // The page is pinned through item 0 of a link's context menu, which leads to the pin
            // item.
            Do("hold link held", "tap ContextMenu 0", "tap PinPageContextMenuItem");
        });
        var url = site.Root + "shared";
        Assert.Contains("WebBrowserTask: " + url, lines);
        Assert.Contains(lines, l => l.StartsWith("ShareLinkTask: " + url) && l.Contains("title=/shared"));
        Assert.Contains(lines, l => l.StartsWith("EmailComposeTask") && l.Contains("subject=/shared") && l.Contains(url));
        // The pinned tile's link carries the page address, URL-encoded, in NavigateTo.
        Assert.Contains(ShellTile.ActiveTiles, t => t.NavigationUri.ToString() == "/MainPage.xaml?NavigateTo=" + WebUtility.UrlEncode(url));
    }

    [Fact]
    public void PinnedTabsAreATileThatStartsTheAppWithThoseTabs()
    {
        _ = AppTests.Page;
        using var site = Site();
        Open(site.Root + "first");
        // Two tabs, /first and /second, with /second active.
        Controller.OpenInNewTab(site.Root + "second", true);
        Assert.True(Until(() => Controller.ActiveTab.IsPageLoadCompleted && Controller.CurrentUri?.AbsolutePath == "/second"));
        var lines = Printed(() => Do("tap PinTabsButton"));
        var tile = ShellTile.ActiveTiles.Last().NavigationUri.ToString();
        Assert.StartsWith("/MainPage.xaml?GroupID=", tile);
        // The group ID is the text after ?GroupID=; a thumbnail named after it is saved under
        // Shared/ShellContent.
        var group = tile.Substring("/MainPage.xaml?GroupID=".Length);
        Assert.Contains(lines, l => l.StartsWith("ShellTile.Create " + tile));
        Assert.True(IsolatedStorageFile.GetUserStoreForApplication().FileExists("Shared/ShellContent/" + group + ".jpg"));
        var urls = SurfCubeSettings.Instance.TileGroup_GetGroupURLs(group);
        // Only the last two URLs are compared, since tabs left open by earlier tests may also be
        // in the group.
        Assert.Equal(new[] { site.Root + "first", site.Root + "second" }, urls.TakeLast(2));

        // The app moves on to another page first, so that restoring the group can be seen.
        Open(site.Root + "later");
        // The tile starts the app (a launch) with ?GroupID=: the main page hands it to the view model.
        VM.SecondaryTileNavigationGroupID = group;
        try { VM.HandleDataLoaded(); }
        finally { VM.SecondaryTileNavigationGroupID = null; }
        // The group's tabs come back as the last tabs in order, and the active tab is /second, the
        // one that was active when the tabs were pinned.
        Assert.True(Until(() => Controller.Tabs.TakeLast(urls.Count).Select(t => t.CurrentUri?.ToString() ?? "").SequenceEqual(urls)));
        Assert.Equal(site.Root + "second", Controller.CurrentUri.ToString());
        // What is saved, and comes back on the next start, is the group's tabs with the active one.
        Assert.Equal(urls, SurfCubeSettings.Instance.LastOpenTabs.Select(e => e.Target));
        Assert.Contains(SurfCubeSettings.Instance.LastActiveTab, SurfCubeSettings.Instance.LastOpenTabs);
        Assert.Equal(site.Root + "second", SurfCubeSettings.Instance.LastActiveTab.Target);
    }

    [Fact]
    public void PrivateModeKeepsNoHistoryAndStartsOnItsOwnPage()
    {
        _ = AppTests.Page;
        using var site = Site();
        // The switch toggles, so the finally block taps it again and closes the background tabs.
        Do("tap PrivateModeSwitch");
        try
        {
            Assert.True(VM.IsInPrivateMode);
            Open(site.Root + "private");
            // The private page is not added to history.
            Assert.DoesNotContain(SurfCubeSettings.Instance.HistoryEntries, h => h.Url.Contains("/private"));
            VM.HandleDataLoaded(); // the next start, as the view model begins it
            // Started in private mode, the view model opens the mode's own page, titled "Private
            // mode".
            Assert.True(Until(() => Controller.ActiveTab.PageTitle == "Private mode"));
        }
        finally
        {
            Do("tap PrivateModeSwitch", "tap CloseBGTabsButton");
        }
    }

    [Fact]
    public void SearchesAndTheMobilizerGoToTheirProvidersAsTheModesSay()
    {
        _ = AppTests.Page;
        using var outside = new OutsideHosts();
        // The chosen provider is kept so that the finally block can restore it along with the
        // desktop and mobilizer modes.
        var provider = VM.SelectedSearchProvider;
        try
        {
            Do("tap SearchProviderListPicker", "tap SearchProviderListPicker 0"); // Google
            // Text that is not an address is searched; "c# tips" is sent URL-encoded as c%23+tips.
            Controller.Navigate("c# tips", true);
            // In the default mode the user agent lacks "Windows NT", the mark checked for desktop
            // mode below.
            Assert.DoesNotContain("Windows NT", outside.Asked("http://www.google.com/m?q=c%23+tips"));

            Do("tap SearchProviderListPicker", "tap SearchProviderListPicker 1", "tap DesktopModeSwitch"); // Bing, as a desktop
            Controller.Navigate("c# tips", true);
            Assert.Contains("Windows NT", outside.Asked("http://www.bing.com/search?q=c%23+tips"));
            Do("tap DesktopModeSwitch");

            Do("tap MobilizerListPicker", "tap MobilizerListPicker 2"); // on, without images
            Controller.Navigate("c# tips", true);
            // With the mobilizer on, the request goes to the mobilizer's address wrapping the
            // search address, with noimg=1 for no images, and the loaded page is titled with the
            // mobilizer's host.
            Assert.NotNull(outside.Asked("http://www.google.com/gwt/x?u=http://m.bing.com/search/search.aspx?q=c%23+tips&go=&d=&dl=&a=results&MID=1&noimg=1"));
            Assert.True(Until(() => Controller.ActiveTab.PageTitle == "www.google.com"));
        }
        finally
        {
            VM.SelectedSearchProvider = provider;
            VM.IsDesktopModeWebEnabled = false;
            VM.MobilizerMode = Common.MobilizerTypes.Off;
        }
    }

    /// <summary>
    /// The hosts outside (search engines, the mobilizer) as the app's http_proxy: each request's
    /// URL and user agent is kept, and the answer is a page titled with the host.
    /// </summary>
    internal sealed class OutsideHosts : IDisposable
    {
        /// <summary>
        /// The running listener's address, or null when none runs; Forward reads it on every
        /// request.
        /// </summary>
        static Uri proxy;
        /// <summary>
        /// Port 0 lets the system pick a free port, which is read back after Start.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Each requested URL mapped to its User-Agent header line, or to an empty string when
        /// there is none. It is written on the listener thread and read on the test thread.
        /// </summary>
        readonly ConcurrentDictionary<string, string> requests = new ConcurrentDictionary<string, string>();

        // The browser's client takes the process's proxy at its first request; this one is the
        // test's while it runs, else the environment's (http_proxy).
        [ModuleInitializer]
        internal static void FollowTheTestsProxy() => HttpClient.DefaultProxy = new Forward(HttpClient.DefaultProxy);

        /// <summary>
        /// While proxy is set, every request goes to the test listener except loopback hosts, which
        /// go direct so the local TestSite is reached without it. Otherwise the environment's proxy
        /// decides.
        /// </summary>
        sealed class Forward(IWebProxy environment) : IWebProxy
        {
            public ICredentials Credentials { get; set; }
            public Uri GetProxy(Uri destination) => proxy ?? environment.GetProxy(destination);
            public bool IsBypassed(Uri host) => proxy == null ? environment.IsBypassed(host) : host.IsLoopback;
        }

        public OutsideHosts()
        {
            listener.Start();
            proxy = new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            // A background thread serves one connection at a time. Stop makes AcceptTcpClient
            // throw, and the catch clauses below end the loop quietly.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using var client = listener.AcceptTcpClient();
                        var stream = client.GetStream();
                        var head = new StreamReader(stream, Encoding.ASCII);
                        var lines = new List<string>();
                        // Reads header lines up to the blank line that ends them; any request body
                        // is left unread.
                        for (string line; !string.IsNullOrEmpty(line = head.ReadLine());) lines.Add(line);
                        var url = lines[0].Split(' ')[1];
                        var page = Encoding.UTF8.GetBytes("<html><head><title>" + new Uri(url).Host + "</title></head><body></body></html>");
                        stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nConnection: close\r\nContent-Length: " + page.Length + "\r\n\r\n"));
                        stream.Write(page);
                        // The request is recorded only after the answer has been written, so Asked
                        // returns once the response is on its way.
                        requests[url] = lines.FirstOrDefault(l => l.StartsWith("User-Agent:")) ?? "";
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>The user agent that asked for the URL, once asked (the UI thread runs meanwhile).</summary>
        public string Asked(string url)
        {
            // Pumps the UI thread while waiting, so the browser can send the request; the URL
            // serves as the failure message.
            Assert.True(Until(() => requests.ContainsKey(url)), url);
            return requests[url];
        }

        public void Dispose()
        {
            // Clearing proxy first returns later requests to the environment's proxy, and stopping
            // the listener then ends the serving thread.
            proxy = null;
            listener.Stop();
        }
    }
}
