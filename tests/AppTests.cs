/*
 * xUnit tests that drive the phone app through its own UI and view model, with one started app
 * shared by every test. The Page getter starts the app on first use: it empties isolated storage,
 * builds App, launches the host, pumps until the main page reports it has loaded, and caches the
 * page. Later tests get the same page, so any tabs, settings and cube face one test leaves behind
 * are what the next one starts from. Named, Click and Until find an element by name, raise its
 * Click event and pump the UI until a condition holds. TestSite serves generated HTML from a free
 * loopback port. Tests that subscribe to Messenger or PhoneOutput remove their handlers in
 * finally, so later tests in the shared collection do not feed them.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using My3DBrowser;
using My3DBrowser.Core;
using My3DBrowser.CubeLogic;
using My3DBrowser.Messages;
using My3DBrowser.Sides;
using My3DBrowser.ViewModels;
using SuperBrowser.Data;
using WindowsPhone;
using Xunit;

// The app as the phone starts it: one App, its frame navigated to the main page, whose view model
// is the one instance the app allows; the tests share them.
[Collection("UI thread")]
public class AppTests
{
    /// <summary>
    /// Static and set once by Page, so every test in every class that goes through Page works on
    /// this one app.
    /// </summary>
    static App app;
    static MainPage page;
    /// <summary>
    /// Collects every exception the app reports from its first start on;
    /// TheMainPageLoadsWithoutErrors asserts it is empty, so an exception raised during any earlier
    /// test fails that test too.
    /// </summary>
    internal static readonly List<Exception> unhandled = new List<Exception>();

    internal static MainPage Page
    {
        get
        {
            // Only the first access starts the app. If the load assert below fails, page stays
            // null and the next access starts the app again from scratch.
            if (page == null)
            {
                // Deleting every stored file makes the start behave as a first run, with no saved
                // settings, tabs or favourites from an earlier test run.
                var store = IsolatedStorageFile.GetUserStoreForApplication(); // a first start
                foreach (var file in store.GetFileNames("*"))
                    store.DeleteFile(file);
                IsolatedStorageSettings.Reload();
                app = new App();
                // Subscribed before Launch so exceptions thrown while the app starts are recorded
                // too.
                app.UnhandledException += (s, e) => unhandled.Add(e.ExceptionObject);
                Host.Launch();
                // RunUntil pumps the UI until the app's diagnostic text holds the marker, and
                // returns false once 30 seconds pass.
                Assert.True(Host.RunUntil(() => App.AppDiag.Contains("MainPage Loaded"), TimeSpan.FromSeconds(30)));
                page = (MainPage)app.RootFrame.Content;
            }
            Application.Current.RootVisual = app.RootFrame; // other UI tests show their own
            // Runs on every access, so queued UI work finishes before the caller inspects the
            // page.
            Host.Run(TimeSpan.FromMilliseconds(30));
            return page;
        }
    }

    /// <summary>
    /// Read from the static instance on each use rather than cached, so asserts always see the view
    /// model the app is using.
    /// </summary>
    static MainPageViewModel VM => MainPageViewModel.Instance;

    /// <summary>
    /// Looks the name up in root's own name scope first; if that finds nothing, or an object that
    /// is not a T, it walks the descendants and compares Name, which also reaches elements outside
    /// that name scope. It gives null when neither search finds a T.
    /// </summary>
    internal static T Named<T>(DependencyObject root, string name) where T : class =>
        (root as FrameworkElement)?.FindName(name) as T ?? root.FindFirstDescendant(e => (e as FrameworkElement)?.Name == name) as T;

    internal static void Click(DependencyObject root, string button) => Host.Raise(Named<UIElement>(root, button), "Click", new RoutedEventArgs());

    /// <summary>
    /// Returns false on timeout instead of throwing, so callers wrap it in Assert.True.
    /// </summary>
    internal static bool Until(Func<bool> condition) => Host.RunUntil(condition, TimeSpan.FromSeconds(20));

    [Fact]
    public void TheMainPageLoadsWithoutErrors()
    {
        var main = Page;
        Assert.Same(main, ((PhoneApplicationFrame)Application.Current.RootVisual).Content);
        Assert.Same(VM, main.DataContext);
        Assert.Empty(unhandled);
        Assert.Equal(Visibility.Collapsed, Named<UIElement>(main, "ErrorOverlay").Visibility);
    }

    [Fact]
    public void TheCubeTurnsToTheAskedFaceAndReportsItWhenTheTurnEnds()
    {
        var main = Page;
        var front = Named<PlaneProjection>(main, "frontProjection");
        var left = Named<PlaneProjection>(main, "leftProjection");
        // Relies on the previous test having left the cube on its front face.
        Assert.Equal(CubeFace.Front, VM.CurrentFace);

        Click(main, "TabsIconButton");
        Assert.Equal(CubeFace.Front, VM.CurrentFace); // reported when the animation completes
        Assert.True(Until(() => VM.CurrentFace == CubeFace.Left));
        Assert.Equal(45, left.RotationY, 3); // the tabs face turns half way in
        Assert.Equal(-45, front.RotationY, 3);

        // Host.Back returns true when the app handles Back itself; false would mean the app
        // closed.
        Assert.True(Host.Back()); // back to the front, and the app stays
        Assert.True(Until(() => VM.CurrentFace == CubeFace.Front));
        // Once back on the front, the front lies flat at 0 and the tabs face stands turned away at
        // 90 degrees.
        Assert.Equal(0, front.RotationY, 3);
        Assert.Equal(90, left.RotationY, 3);
    }

    [Fact]
    public void TheTabsFaceOpensSwitchesAndClosesTabs()
    {
        // Found by type rather than by name.
        var tabsPage = (TabsPage)Page.FindFirstDescendant(e => e is TabsPage);
        // The controller's live collection, so the asserts below see each add and close.
        var tabs = BrowserController.Default.Tabs;
        var first = VM.ActiveTab;

        Click(tabsPage, "NewTabButton");
        var added = VM.ActiveTab;
        Assert.NotSame(first, added);
        Assert.Contains(added, tabs);
        Assert.Equal(Visibility.Collapsed, first.Control.Visibility);
        Assert.True(Until(() => VM.CurrentFace == CubeFace.Top)); // where its address is typed

        // The tab's index in Tabs is used as its row in the list, which assumes both keep the same
        // order.
        Assert.True(Host.TapItem(Named<ListBox>(tabsPage, "TabsList"), tabs.IndexOf(first)));
        Assert.Same(first, VM.ActiveTab);
        Assert.Equal(Visibility.Visible, first.Control.Visibility);
        Assert.Equal(Visibility.Collapsed, added.Control.Visibility);
        Assert.True(Until(() => VM.CurrentFace == CubeFace.Front)); // and the cube turns to it

        Click(tabsPage, "CloseBGTabsButton");
        // Closing the background tabs leaves only the active tab, first.
        Assert.Equal(new[] { first }, tabs);
        Click(tabsPage, "CloseTabButton"); // the last tab closed gives way to a new one
        Assert.Single(tabs);
        Assert.NotSame(first, tabs[0]);
        Assert.Same(tabs[0], VM.ActiveTab);
    }

    [Fact]
    public void ThePagesScriptNotificationsLeadToTheirActions()
    {
        _ = Page;
        // The root page carries the three links tapped below; every other path gives a page whose
        // title is its path, which shows which page loaded.
        using var site = new TestSite(path => path == "/"
            ? "<html><head><title>Links</title></head><body><a href='/held'>held</a> <a href='/popup' target='_blank'>popup</a> <a href='vnd.youtube:abc123?feature=x'>video</a></body></html>"
            : "<html><head><title>" + path + "</title></head><body>" + path + "</body></html>");
        var controller = BrowserController.Default;
        var opener = controller.ActiveTab;
        string video = null;
        // Registered with this as the recipient so the finally block can remove exactly this
        // handler.
        Messenger.Default.Register<YouTubePlayRequestedMessage>(this, m => video = m.VideoID);
        try
        {
            controller.Navigate(site.Root, true);
            // Waiting for the title "Links", not just for any completed load, keeps an earlier
            // page still showing in the tab from passing the check.
            Assert.True(Until(() => opener.IsPageLoadCompleted && opener.PageTitle == "Links"));
            var browser = (WebBrowser)opener.Control.FindName("BrowserControl");

            Assert.True(browser.HoldLink("held")); // #CTX#LNK#: the link's menu, then "open in new tab"
            Assert.True(Until(() => opener.IsContextMenuOpen));
            Click(opener.Control, "NewTabContextMenuItem");
            Assert.False(opener.IsContextMenuOpen);
            Assert.NotSame(opener, controller.ActiveTab);
            Assert.True(Until(() => controller.CurrentUri?.AbsolutePath == "/held"));

            // Each link opens a new tab and makes it active, so the opener is made active again
            // before the next tap.
            controller.ActiveTab = opener;
            Assert.True(browser.TapLink("popup")); // #OPN#TAB#: a link with a target opens in a new tab
            Assert.True(Until(() => controller.CurrentUri?.AbsolutePath == "/popup"));
            // Root is passed as a string and compared with the opener's address as text, so the
            // opener must still show the root page.
            Assert.Equal(site.Root, opener.CurrentUri.ToString()); // and the opener stays

            controller.ActiveTab = opener;
            Assert.True(browser.TapLink("video")); // #YOUTUBE#: the video is asked for
            Assert.True(Until(() => video != null));
            Assert.Equal("abc123", video);
            Assert.Equal(VideoPlayerState.Working, VM.VideoPlayerVSG);
        }
        finally
        {
            Messenger.Default.Unregister<YouTubePlayRequestedMessage>(this);
        }
    }

    [Fact]
    public void AFavouriteOrAHistoryEntryChosenOnTheTopFaceOpensInTheTab()
    {
        var favourites = Named<FavouritesPage>(Page, "favouritesPage");
        using var site = new TestSite(path => "<html><head><title>" + path + "</title></head><body>" + path + "</body></html>");
        var controller = BrowserController.Default;
        // The favourite's address lies on the test site, so choosing it can be checked by path.
        Assert.True(VM.AddToFavourites("Favourite", site.Root + "favourite"));
        controller.Navigate(site.Root + "visited", true);
        Assert.True(Until(() => controller.CurrentUri?.AbsolutePath == "/visited"));

        // Turns the cube by sending the message directly instead of using a button.
        Messenger.Default.Send(new CubeRotationMessage { RotateTo = CubeFace.Top });
        Assert.True(Until(() => VM.CurrentFace == CubeFace.Top));
        var favourite = VM.FavouritesList.Single(f => f.Name == "Favourite");
        Assert.True(Host.TapItem(Named<ListBox>(favourites, "favoritesList"), VM.FavouritesList.IndexOf(favourite)));
        Assert.True(Until(() => controller.CurrentUri?.AbsolutePath == "/favourite"));
        // Choosing a favourite also turns the cube back to the front.
        Assert.Equal(CubeFace.Front, VM.CurrentFace);

        Messenger.Default.Send(new CubeRotationMessage { RotateTo = CubeFace.Top });
        Assert.True(Until(() => VM.CurrentFace == CubeFace.Top));
        Assert.True(Host.TapItem(Named<Pivot>(favourites, "topPivot"), 1)); // the history is loaded when its item shows
        var history = Named<ListBox>(favourites, "historyList");
        // History entries are matched by the end of their path.
        Assert.True(Until(() => history.Items.Cast<SuperBrowser.Data.Entities.HistoryEntry>().Any(h => h.SitePath.EndsWith("/visited"))));
        var visited = history.Items.Cast<SuperBrowser.Data.Entities.HistoryEntry>().First(h => h.SitePath.EndsWith("/visited"));
        Assert.True(Host.TapItem(history, history.Items.IndexOf(visited)));
        Assert.True(Until(() => controller.CurrentUri?.AbsolutePath == "/visited"));
    }

    [Fact]
    public void SettingsAreStoredAndAnnouncedAndOneWayToTurnTheCubeStays()
    {
        var settings = (ControlPanelPage)Page.FindFirstDescendant(e => e is ControlPanelPage);
        var announced = new List<bool>();
        Messenger.Default.Register<LoadingAnimationEnabledChangedMessage>(this, m => announced.Add(m.IsEnabled));
        var lines = new List<string>();
        PhoneOutput.Printed += lines.Add;
        try
        {
            var animation = Named<ToggleSwitch>(settings, "LoadingAnimationSwitch");
            // The opposite of the switch's current value, so the setting really changes whatever
            // state an earlier test or run left.
            var wanted = animation.IsChecked != true;
            animation.IsChecked = wanted;
            Assert.Equal(wanted, VM.IsLoadingAnimationEnabled);
            // The default passed is !wanted, so a setting that was never stored fails the assert
            // rather than passing.
            Assert.Equal(wanted, ApplicationSettingHelper.TryGetValueWithDefault("loadingAnimationEnabledSettings", !wanted));
            // Exactly one announcement, carrying the new value.
            Assert.Equal(new[] { wanted }, announced);

            // With no flick detection, edge grab or joystick, the app bar is the last way left.
            Assert.False(VM.IsFlickDetectionEnabled || VM.IsEdgeGrabEnabled || VM.IsJoystickAllowed);
            // With every other way of turning the cube off, switching the app bar off is refused:
            // the view model keeps it on, true stays stored and a message box is shown.
            Named<ToggleSwitch>(settings, "AppBarSwitch").IsChecked = false;
            Assert.True(VM.IsAppBarEnabled);
            // The default false again makes a missing key fail.
            Assert.True(ApplicationSettingHelper.TryGetValueWithDefault("appBarEnabledSettings", false));
            // The message box shows up as a line printed through PhoneOutput.
            Assert.Contains(lines, l => l.StartsWith("MessageBox") && l.Contains("At least one navigation method"));
        }
        finally
        {
            PhoneOutput.Printed -= lines.Add;
            Messenger.Default.Unregister<LoadingAnimationEnabledChangedMessage>(this);
        }
    }

    /// <summary>Serves the page that <c>html</c> gives for each path on 127.0.0.1.</summary>
    internal sealed class TestSite : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Root;

        public TestSite(Func<string, string> html)
        {
            // Port 0 lets the system choose a free port; the probe is stopped so HttpListener can
            // take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // The trailing slash is required for an HttpListener prefix and makes Root + "path"
            // form a full address.
            Root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Root);
            listener.Start();
            // A background thread does not keep the test process alive. Dispose closes the
            // listener, and GetContext then throws one of the two exceptions caught below, which
            // ends the loop.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        // Requests are answered one at a time on this thread, so an html function
                        // that waits holds up every later request.
                        var body = Encoding.UTF8.GetBytes(html(context.Request.Url.AbsolutePath));
                        context.Response.ContentType = "text/html; charset=utf-8";
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Also ends the serving thread, through the exception its pending GetContext then throws.
        /// </summary>
        public void Dispose() => listener.Close();
    }
}
