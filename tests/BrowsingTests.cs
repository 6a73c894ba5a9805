using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Controls;
using My3DBrowser;
using My3DBrowser.Core;
using My3DBrowser.CubeLogic;
using My3DBrowser.Messages;
using My3DBrowser.Sides;
using My3DBrowser.ViewModels;
using SlideOutPanel;
using SuperBrowser.Data;
using WindowsPhone;
using Xunit;

// Browsing in the tabs of the started app (the one AppTests starts): Back, a page load's feedback,
// clearing the history, the tabs face after a tab changed elsewhere.
[Collection("UI thread")]
public class BrowsingTests
{
    static MainPageViewModel VM => MainPageViewModel.Instance;
    static BrowserController Controller => BrowserController.Default;

    static string Html(string path) => "<html><head><title>" + path + "</title></head><body><a href='/second'>next</a></body></html>";

    /// <summary>The started app on its front face, no video or open app bar over it, a load shown in
    /// the 2D address bar (the default: the settings test may have turned the 3D animation on).</summary>
    static MainPage Front()
    {
        var page = AppTests.Page;
        VM.IsLoadingAnimationEnabled = false;
        AppTests.Named<SlideoutPanel>(page, "AppbarPanel").CurrentState = PanelState.Collapsed;
        Assert.True(AppTests.Until(() => VM.VideoPlayerVSG == VideoPlayerState.Hidden));
        Messenger.Default.Send(new CubeRotationMessage { RotateTo = CubeFace.Front });
        Assert.True(AppTests.Until(() => VM.CurrentFace == CubeFace.Front));
        return page;
    }

    /// <summary>The active tab has loaded the page and the front is level again (after the loading animation).</summary>
    static bool Shown(string path) => AppTests.Until(() => Controller.ActiveTab.IsPageLoadCompleted && Controller.CurrentUri?.AbsolutePath == path
        && AppTests.Named<PlaneProjection>(AppTests.Page, "frontProjection").RotationX == 0);

    [Fact]
    public void BackGoesBackInTheTabThenClosesItThenLeavesTheApp()
    {
        Front();
        using var site = new AppTests.TestSite(Html);
        Controller.OpenInNewTab(site.Root + "first", true);
        var tab = Controller.ActiveTab;
        Assert.True(Shown("/first"));
        Assert.True(((WebBrowser)tab.Control.FindName("BrowserControl")).TapLink("next"));
        Assert.True(Shown("/second"));

        Assert.True(Host.Back());
        Assert.True(Shown("/first"));
        Assert.True(Host.Back()); // no page left to go back to: the tab closes
        Assert.DoesNotContain(tab, Controller.Tabs);

        VM.CloseAllTabs(); // one new tab, without history, on the top face to type its address
        Assert.True(AppTests.Until(() => VM.CurrentFace == CubeFace.Top));
        Assert.True(Host.Back());
        Assert.True(AppTests.Until(() => VM.CurrentFace == CubeFace.Front));
        Assert.False(Host.Back()); // the app closes
    }

    [Fact]
    public void APageLoadShowsItsStopButtonStopsReloadsAndEndsWhenThePageFails()
    {
        var favourites = AppTests.Named<FavouritesPage>(Front(), "favouritesPage");
        var release = new ManualResetEventSlim();
        var loads = 0;
        using var site = new AppTests.TestSite(path =>
        {
            if (path == "/slow") release.Wait(TimeSpan.FromSeconds(5));
            if (path == "/page") loads++;
            return Html(path);
        });
        Controller.Navigate(site.Root + "page", true);
        Assert.True(Shown("/page"));

        Controller.Navigate(site.Root + "slow", true);
        Assert.True(AppTests.Until(() => VM.IsLoading));
        Assert.True(Host.Tap(AppTests.Named<UIElement>(favourites, "AbortImage"))); // shown while it loads
        Assert.False(VM.IsLoading);
        release.Set();
        Host.Run(TimeSpan.FromMilliseconds(300));
        Assert.Equal("/page", Controller.CurrentUri.AbsolutePath); // the stopped page does not open

        Messenger.Default.Send(new CubeRotationMessage { RotateTo = CubeFace.Top });
        Assert.True(AppTests.Until(() => AppTests.Named<PlaneProjection>(AppTests.Page, "topProjection").RotationX == 0));
        Assert.True(Host.Tap(AppTests.Named<UIElement>(favourites, "ReloadImage")));
        Assert.True(AppTests.Until(() => loads == 2) && Shown("/page"));

        Controller.Navigate("http://127.0.0.1:1/failed", true); // nothing answers there
        Assert.True(AppTests.Until(() => Controller.ActiveTab.LastNavigatedUri?.Port == 1 && !VM.IsLoading));
        Assert.Equal(Visibility.Collapsed, AppTests.Named<UIElement>(favourites, "AbortImage").Visibility);
    }

    [Fact]
    public void TheHistoryIsClearedOnlyWhenTheUserSaysSo()
    {
        var favourites = AppTests.Named<FavouritesPage>(Front(), "favouritesPage");
        using var site = new AppTests.TestSite(Html);
        Controller.Navigate(site.Root + "visited", true);
        Assert.True(Shown("/visited"));

        Host.AnswerNextMessageBox(MessageBoxResult.Cancel);
        AppTests.Click(favourites, "clearHistoryButton");
        Assert.Contains(SurfCubeSettings.Instance.HistoryEntries, h => h.Url == site.Root + "visited");
        Host.AnswerNextMessageBox(MessageBoxResult.OK);
        AppTests.Click(favourites, "clearHistoryButton");
        Assert.Empty(SurfCubeSettings.Instance.HistoryEntries);
        using (var db = new DBDataContext())
            Assert.Empty(db.History);
    }

    [Fact]
    public void TheTabsFaceFollowsATabOpenedElsewhereAndClosesAllTabs()
    {
        var tabsPage = (TabsPage)AppTests.Page.FindFirstDescendant(e => e is TabsPage);
        var list = AppTests.Named<ListBox>(tabsPage, "TabsList");
        var first = VM.ActiveTab;
        Assert.True(Host.TapItem(list, Controller.Tabs.IndexOf(first)));
        Controller.AddTab(); // as a link opened in a new tab does
        Assert.Same(Controller.ActiveTab, list.SelectedItem);
        Assert.True(Host.TapItem(list, Controller.Tabs.IndexOf(first))); // so the first one can be chosen again
        Assert.Same(first, VM.ActiveTab);

        AppTests.Click(tabsPage, "CloseAllTabsButton"); // a new tab takes their place
        Assert.Single(Controller.Tabs);
        Assert.NotSame(first, Controller.Tabs[0]);
        Assert.Same(Controller.Tabs[0], VM.ActiveTab);
        Assert.True(AppTests.Until(() => VM.CurrentFace == CubeFace.Top));
        Messenger.Default.Send(new CubeRotationMessage { RotateTo = CubeFace.Front });
        Assert.True(AppTests.Until(() => VM.CurrentFace == CubeFace.Front));
    }
}
