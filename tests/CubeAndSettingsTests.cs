/*
 * Drives the shared main page with text commands sent to Phone.Commands, then checks the view
 * model, element visibility, stored settings and the lines the app printed. Do fails on the first
 * command that does not answer "ok". TurnedTo pumps the UI loop through Host.RunUntil until the
 * cube reports a face. The constructor hooks PhoneOutput.Printed into lines, so message boxes and
 * launched tasks can be matched, and Dispose unhooks it. The page and MainPageViewModel.Instance
 * are single shared objects, so whatever a test changes is put back in a finally block or in
 * Dispose before the next test in the collection runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using My3DBrowser.ViewModels;
using SlideOutPanel;
using SuperBrowser.Data;
using SuperBrowser.Data.Entities;
using SuperBrowser.UI.TipsPage;
using WindowsPhone;
using Xunit;

// The cube's ways of turning, the settings face and what it leads to, through the phone's commands
// on the started app (the one AppTests starts). Each test ends on the front with those ways off.
[Collection("UI thread")]
public sealed class CubeAndSettingsTests : IDisposable
{
    /// <summary>
    /// Turns command strings such as "tap X", "drag X dx dy" or "answer ok" into input on the app.
    /// Execute returns "ok" on success and another string otherwise, such as "not reachable" in the
    /// last test.
    /// </summary>
    readonly Phone.Commands phone = new Phone.Commands();
    /// <summary>
    /// Every line the app prints while this test instance lives, filled by the handler added in the
    /// constructor.
    /// </summary>
    readonly List<string> lines = new List<string>();
    /// <summary>
    /// The single MainPage that AppTests holds; every test here works on that same instance, so
    /// anything left on it carries over to later tests.
    /// </summary>
    readonly MainPage page = AppTests.Page;

    public CubeAndSettingsTests()
    {
        PhoneOutput.Printed += lines.Add;
        // The app bar opens by itself on the first start.
        ((SlideoutPanel)page.FindName("AppbarPanel")).CurrentState = PanelState.Collapsed;
    }

    public void Dispose()
    {
        // Printed is a static event, so without this removal later test instances would keep
        // appending to this list. The three switches are then turned off because the view model is
        // one instance shared by all tests.
        PhoneOutput.Printed -= lines.Add;
        (VM.IsFlickDetectionEnabled, VM.IsJoystickAllowed, VM.IsEdgeGrabEnabled) = (false, false, false);
        // TurnTo waits until the front is reported, so Dispose does not return while the cube is
        // still turning.
        TurnTo(CubeFace.Front);
    }

    /// <summary>
    /// Read afresh on each access from the singleton, so static helpers and tests see the same
    /// instance.
    /// </summary>
    static MainPageViewModel VM => MainPageViewModel.Instance;

    void Do(params string[] commands)
    {
        // Stops at the first command whose answer is not "ok", so the rest of that call's commands
        // are not run.
        foreach (var command in commands) Assert.Equal("ok", phone.Execute(command));
    }

    /// <summary>
    /// Tries the page's FindName first, then falls back to searching descendants for a
    /// FrameworkElement with that Name. Returns null when neither finds an element of type T.
    /// </summary>
    T Element<T>(string name) where T : class => page.FindName(name) as T ?? page.FindFirstDescendant(e => (e as FrameworkElement)?.Name == name) as T;

    /// <summary>
    /// Pumps the UI loop for up to twenty seconds until CurrentFace equals face. On failure the
    /// message names the face that was actually reached.
    /// </summary>
    static void TurnedTo(CubeFace face) =>
        Assert.True(Host.RunUntil(() => VM.CurrentFace == face, TimeSpan.FromSeconds(20)), $"on {VM.CurrentFace}, not {face}");

    static void TurnTo(CubeFace face)
    {
        // Turns the cube by message, not by gesture, so it works whichever input switches are on.
        Messenger.Default.Send(new CubeRotationMessage { RotateTo = face });
        TurnedTo(face);
    }

    /// <summary>
    /// All three tutorials are marked finished before the features are enabled, so no tutorial is
    /// involved when the gestures below are made.
    /// </summary>
    [Fact]
    public void TheCubeTurnsByItsEdgesTheJoystickAndAFlickOfThePhone()
    {
        (VM.IsEdgeGrabTutorialFinished, VM.IsJoystickTutorialFinished, VM.IsFlickTutorialFinished) = (true, true, true);
        (VM.IsEdgeGrabEnabled, VM.IsJoystickAllowed, VM.IsFlickDetectionEnabled) = (true, true, true);
        // Dragging the top edge strip 500 down brings the top face; the opposite drag on the
        // bottom strip returns to the front.
        Do("drag topManipulationBarrier 0 500");
        TurnedTo(CubeFace.Top);
        Do("drag bottomManipulationBarrier 0 -500");
        TurnedTo(CubeFace.Front);
        Do("flick Joystick left"); // the joystick is flicked away from the face it brings
        TurnedTo(CubeFace.Right);
        // A tap on the joystick brings back the front, here from the right face and below from the
        // top face.
        Do("tap Joystick");
        TurnedTo(CubeFace.Front);
        // A 150 drag downwards brings the top face, the same rule as the flick: the joystick moves
        // away from the face it brings.
        Do("drag Joystick 0 150");
        TurnedTo(CubeFace.Top);
        // The phone rests for 1.1 s, a reading that changes only the second axis lasts 100 ms,
        // then the phone rests again; the test expects this sequence to turn the cube to the
        // bottom face.
        Do("tap Joystick", "tilt 0 0 -1", "wait 1100", "tilt 0 1.2 -1", "wait 100", "tilt 0 0 -1"); // the phone flicked downwards
        TurnedTo(CubeFace.Bottom);
    }

    [Fact]
    public void HeldTheJoystickIsMovedAndResizedUntilATapKeepsItOrBackDropsItAndResetPutsItBack()
    {
        var joystick = Element<CompositeTransform>("JoystickTransform");
        (VM.IsJoystickTutorialFinished, VM.IsJoystickAllowed) = (true, true);
        // The joystick's transform values before editing; every later expectation is built from
        // them.
        var (x, y, scale) = (joystick.TranslateX, joystick.TranslateY, joystick.ScaleX);
        // Holding the joystick enters edit mode, which shows the edit instructions.
        Do("hold Joystick");
        Assert.Equal(Visibility.Visible, Element<UIElement>("joystickEditInstructions").Visibility);
        // In edit mode a drag moves the joystick and a pinch on the instructions scales it; a tap
        // ends editing and stores the result.
        Do("drag Joystick -100 -200", "pinch joystickEditInstructions 1.5", "tap Joystick");
        Assert.Equal(Visibility.Collapsed, Element<UIElement>("joystickEditInstructions").Visibility);
        // The stored JoystickSettings hold the moved offset and the scaled size. For example, from
        // (0, 0, 1) they become (-100, -200, 1.5).
        var saved = ApplicationSettingHelper.TryGetValueWithDefault<JoystickSettings>("joystickSettings", null);
        Assert.Equal((x - 100, y - 200, scale * 1.5), (saved.JoystickPositionX, saved.JoystickPositionY, saved.JoystickScale));

        // This edit ends with back instead of a tap, so the 50,50 drag is dropped and the
        // transform returns to the values saved before.
        Do("hold Joystick", "drag Joystick 50 50", "back");
        Assert.Equal((x - 100, y - 200, scale * 1.5), (joystick.TranslateX, joystick.TranslateY, joystick.ScaleX));
        // The reset button is on the right face, the settings face.
        TurnTo(CubeFace.Right);
        Do("tap ResetJoystickButton");
        // Reset gives the identity transform: no offset and a scale of 1.
        Assert.Equal((0.0, 0.0, 1.0), (joystick.TranslateX, joystick.TranslateY, joystick.ScaleX));
    }

    [Fact]
    public void ASwitchStartsItsTutorialWhoseEndLeavesTheFeatureWorkingAndWhoseQuitTurnsItOff()
    {
        // The four edge strips in the order left, right, top, bottom; the visibility array below
        // follows that order.
        var edges = new[] { "left", "right", "top", "bottom" }.Select(side => Element<UIElement>(side + "ManipulationBarrier")).ToList();
        // With its tutorial unfinished, switching edge grab on starts the tutorial instead of
        // enabling the feature at once.
        VM.IsEdgeGrabTutorialFinished = false;
        TurnTo(CubeFace.Right);
        Do("tap EdgeGrabSwitch");
        TurnedTo(CubeFace.Front); // where the tutorial shows the top edge, the only one it leaves
        // Only the top strip is shown during the tutorial.
        Assert.Equal(new[] { false, false, true, false }, edges.Select(e => e.Visibility == Visibility.Visible));
        Do("drag topManipulationBarrier 0 500");
        TurnedTo(CubeFace.Top);
        Do("back");
        TurnedTo(CubeFace.Front);
        Do("tap frontSide.button"); // "Don't show again"
        TurnedTo(CubeFace.Right);
        // Finishing the tutorial both enables edge grab and marks the tutorial done, and all four
        // strips show.
        Assert.True(VM.IsEdgeGrabEnabled && VM.IsEdgeGrabTutorialFinished);
        Assert.All(edges, e => Assert.Equal(Visibility.Visible, e.Visibility));

        // Edge grab is still on from the first round. The first tap turns it off, and the second
        // turns it on again, which starts the tutorial that has just been marked unfinished.
        VM.IsEdgeGrabTutorialFinished = false;
        Do("tap EdgeGrabSwitch", "tap EdgeGrabSwitch");
        TurnedTo(CubeFace.Front);
        // "answer ok" is queued before back, so the quit confirmation that back raises is
        // accepted.
        Do("answer ok", "back");
        Assert.Contains(lines, l => l.StartsWith("MessageBox: Do you really want to quit the tutorial?"));
        // Quitting leaves the feature off and the tutorial unfinished, and it hides every strip.
        Assert.False(VM.IsEdgeGrabEnabled || VM.IsEdgeGrabTutorialFinished);
        Assert.All(edges, e => Assert.Equal(Visibility.Collapsed, e.Visibility));
    }

    [Fact]
    public void TheOrientationLockHoldsThePageAsItIsAndTheQuickTabBarFollowsTheOrientation()
    {
        // One quick tab bar per orientation; which of the two is visible shows the orientation the
        // page laid out for.
        var (portraitBar, landscapeBar) = (Element<UIElement>("PortraitQuickTabBar"), Element<UIElement>("LandscapeQuickTabBar"));
        // The bar is switched on so its visibility follows orientation; the finally block turns it
        // off again.
        VM.IsQuickTabBarShown = true;
        try
        {
            Do("orient landscape");
            Assert.Equal(PageOrientation.LandscapeLeft, page.Orientation);
            Assert.Equal((Visibility.Collapsed, Visibility.Visible), (portraitBar.Visibility, landscapeBar.Visibility));
            // The lock is set from the expanded app bar while the phone is in portrait, and only
            // then is the phone turned.
            Do("orient portrait", "tap AppbarPanel.PART_ExpandCollapseButton", "tap LockIconButton", "orient landscape");
            // The lock is stored under screenOrientationLockSettings and read with false as the
            // default.
            Assert.True(ApplicationSettingHelper.TryGetValueWithDefault("screenOrientationLockSettings", false));
            Assert.Equal(PageOrientation.PortraitUp, page.Orientation);
            Assert.Equal((Visibility.Visible, Visibility.Collapsed), (portraitBar.Visibility, landscapeBar.Visibility));
        }
        finally
        {
            // The page is unlocked before it is turned back to portrait, so later tests start
            // unlocked and upright.
            VM.IsScreenOrientationLocked = false;
            Do("orient portrait");
            VM.IsQuickTabBarShown = false;
        }
    }

    [Fact]
    public void WithTheirSettingOnLinksOpenEachInOneBackgroundTabAndThePageStays()
    {
        // Every path answers a page titled with that path and linking to /next, so the title tells
        // which address loaded.
        using var site = new AppTests.TestSite(path => "<html><head><title>" + path + "</title></head><body><a href='/next'>next</a></body></html>");
        var controller = BrowserController.Default;
        controller.Navigate(site.Root, true);
        var tab = controller.ActiveTab;
        // Waits for the root page, titled "/", to finish loading in the tab that was active.
        Assert.True(Host.RunUntil(() => tab.IsPageLoadCompleted && tab.PageTitle == "/", TimeSpan.FromSeconds(20)));
        // The tab count before the click; exactly one tab is expected to be added.
        var count = controller.Tabs.Count;
        VM.OpenInBackgroundTabs = true;
        try
        {
            controller.ActiveTab = tab; // each choice of a tab readies it for the setting
            Do("tap link next", "wait 500");
            // One tab more exists, yet the original tab stays active on the root address and
            // nothing loads in the foreground.
            Assert.Equal(count + 1, controller.Tabs.Count);
            Assert.Same(tab, controller.ActiveTab);
            Assert.Equal(site.Root, tab.CurrentUri.ToString());
            Assert.False(VM.IsLoading);
        }
        finally
        {
            VM.OpenInBackgroundTabs = false;
            // Closes the background tabs, including the one this test opened, so the tab count
            // does not grow across tests.
            VM.CloseBGTabs();
        }
    }

    [Fact]
    public void UnderTheUnpaidLicenceTheAdsBuyPromptLeadsToTheMarketplace()
    {
        // Waits up to twenty seconds, since the fallback ad box may not be shown yet when the test
        // starts.
        Assert.True(Host.RunUntil(() => Element<UIElement>("FallbackAdBox")?.Visibility == Visibility.Visible, TimeSpan.FromSeconds(20)));
        // Two answers are queued. ok accepts the buy prompt raised by tapping the ad, which then
        // launches the marketplace task. cancel declines the prompt raised by the hide-ads button,
        // which launches nothing.
        Do("answer ok", "tap FallbackControl", "answer cancel", "tap HideAdsButton");
        // Only message boxes and task lines are kept, each cut at " |" so that only the part
        // before the details is compared. Their order shows the marketplace task followed only the
        // first prompt.
        Assert.Equal(new[] { "MessageBox: Buy SurfCube?", "MarketplaceDetailTask: YOUR-MARKETPLACE-APP-ID", "MessageBox: Buy SurfCube?" },
            lines.Where(l => l.StartsWith("MessageBox") || l.Contains("Task:")).Select(l => l.Split(" |")[0]));
    }

    [Fact]
    public void AnUnhandledExceptionShowsTheErrorOverlayWhoseReportIsMailedOrWhoseExitEndsTheApp()
    {
        var overlay = Element<UIElement>("ErrorOverlay");
        var crash = new InvalidOperationException("crash test");
        // Throwing inside a dispatcher callback leaves the exception unhandled on the UI thread,
        // which brings up the overlay. The 30 ms run lets the callback execute.
        Deployment.Current.Dispatcher.BeginInvoke(() => throw crash);
        Host.Run(TimeSpan.FromMilliseconds(30));
        try
        {
            Assert.Equal(Visibility.Visible, overlay.Visibility);
            Do("tap SendErrorReportButton");
            // The report mail is addressed to the reports address and carries both the trial
            // version and the exception's message.
            Assert.Contains(lines, l => l.StartsWith("EmailComposeTask: to=reports@browser.example") && l.Contains("Version: 4.0 TRIAL") && l.Contains("crash test"));
            // Exit ends the app by throwing ApplicationTerminatedException out of Execute instead
            // of returning an answer.
            Assert.Throws<ApplicationTerminatedException>(() => phone.Execute("tap ExitSurfCubeButton"));
        }
        finally
        {
            // Removes both the staged crash and the termination from the exceptions AppTests
            // records, so neither is left among them. The overlay is then hidden by hand for later
            // tests.
            AppTests.unhandled.RemoveAll(e => e == crash || e is ApplicationTerminatedException);
            overlay.Visibility = Visibility.Collapsed;
        }
    }

    [Fact]
    public void TheTipsFaceAndOnTheSettingsFaceTheAboutTextItsLinksAndTheTiltSurprise()
    {
        // The tips button is inside the expanded app bar. It turns the cube to the bottom face,
        // which must hold exactly one TipsPageControl.
        Do("tap AppbarPanel.PART_ExpandCollapseButton", "tap TipsIconButton");
        TurnedTo(CubeFace.Bottom);
        Assert.Single(Element<Grid>("bottomSide").Children.OfType<TipsPageControl>());

        TurnTo(CubeFace.Right);
        // The settings face shows the trial version string.
        Assert.Equal("4.0 TRIAL", Element<TextBlock>("VersionText").Text);
        Do("tap ReviewButton", "tap FeedbackButton");
        // Review and feedback launch their tasks, seen only through the printed lines.
        Assert.Contains("MarketplaceReviewTask: this app", lines);
        Assert.Contains(lines, l => l.StartsWith("EmailComposeTask: to=feedback@browser.example"));

        // ok is queued for the prompt raised by the hidden tap; accepting it turns the cube to the
        // front in the tilt mode.
        Do("answer ok", "tap SecretCatchRectangle"); // a hidden corner of the settings face
        TurnedTo(CubeFace.Front);
        var cube = Element<UIElement>("ContentPanel");
        // Tilting on the first axis must rotate the cube's projection about Y by more than 5
        // degrees within two seconds, and the app bar is hidden meanwhile.
        Do("tilt 0.5 0 -1");
        Assert.True(Host.RunUntil(() => (cube.Projection as PlaneProjection)?.RotationY > 5, TimeSpan.FromSeconds(2)));
        Assert.Equal(Visibility.Collapsed, Element<UIElement>("AppbarPanel").Visibility);
        // Back leaves the mode: the projection is removed, the mode's instructions are hidden, and
        // the hidden corner can no longer be tapped from the front.
        Do("back", "tilt 0 0 -1");
        Assert.Null(cube.Projection);
        Assert.Equal(Visibility.Collapsed, Element<UIElement>("SPPModeInstructions").Visibility);
        Assert.Equal("not reachable", phone.Execute("tap SecretCatchRectangle"));
    }
}
