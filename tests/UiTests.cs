/*
 * Exercises the project's controls, behaviours and trigger actions by making them the
 * application's root visual and pumping the UI thread through Host. Show and Part put an element
 * on screen and find its template parts by name. ShownThenLeft, OrientationBehaviorOf and
 * Collected check, through weak references and forced collections, that a control or behaviour is
 * released once its page goes away. Trigger actions are fired by raising Click through Host, and
 * their effects are read from the lines PhoneOutput prints. VSMChangerBehavior is driven by small
 * ViewModelBase models whose enum properties carry VisualStateGroup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using AdPresenterNS;
using Common;
using GalaSoft.MvvmLight;
using Microsoft.Phone;
using My3DBrowser.Controls;
using My3DBrowser.Core;
using SlideOutPanel;
using WP7MarketplaceTools;
using WindowsPhone;
using Xunit;

// The project's controls, behaviours and actions on the phone's UI stand-in. Tests that touch the UI
// thread share the "UI thread" collection, so they run one at a time.
[Collection("UI thread")]
public class UiTests
{
    /// <summary>Makes the element the live root and pumps the UI thread until it is loaded.</summary>
    static T Show<T>(T element) where T : UIElement
    {
        (Application.Current ?? new Application()).RootVisual = element;
        // Pumping for 30 ms lets the templates apply and Loaded fire before a test looks for
        // parts.
        Host.Run(TimeSpan.FromMilliseconds(30));
        return element;
    }

    /// <summary>
    /// Casts the first descendant whose Name matches. A missing part yields null, and a part of
    /// another type throws InvalidCastException.
    /// </summary>
    static T Part<T>(DependencyObject root, string name) where T : FrameworkElement =>
        (T)root.FindFirstDescendant(e => (e as FrameworkElement)?.Name == name);

    [Fact]
    public void SlideoutPanelExpandsAndCollapsesThroughItsVisualStates()
    {
        var panel = new SlideoutPanel { Content = new TextBlock { Text = "menu" } };
        Show(new Grid { Children = { panel } });
        // The visual state groups sit on the template root, the panel's first visual child, not on
        // the panel itself.
        var states = VisualStateManager.GetVisualStateGroups((FrameworkElement)VisualTreeHelper.GetChild(panel, 0)).Single(g => g.Name == "ExpandState");
        var content = Part<Grid>(panel, "PART_ContentContainer");
        Assert.Equal("ExpandState_Collapsed", states.CurrentState.Name);
        Assert.Equal(Visibility.Collapsed, content.Visibility);

        // The panel opens on ManipulationStarted of its expand button, with no Click needed.
        Host.Raise(Part<FrameworkElement>(panel, "PART_ExpandCollapseButton"), "ManipulationStarted", new System.Windows.Input.ManipulationStartedEventArgs());
        Assert.Equal(PanelState.Expanded, panel.CurrentState);
        Assert.Equal("ExpandState_Expanded", states.CurrentState.Name);
        Assert.Equal(Visibility.Visible, content.Visibility);

        // True means the open panel took the Back key. The state turns Collapsed only after the
        // slide-out animation, hence the wait of up to 2 s.
        Assert.True(SlideoutPanel.SendBackButton());
        Assert.Equal("ExpandState_Expanded", states.CurrentState.Name); // it slides out first
        Assert.True(Host.RunUntil(() => states.CurrentState.Name == "ExpandState_Collapsed", TimeSpan.FromSeconds(2)));
        Assert.Equal(Visibility.Collapsed, content.Visibility);
    }

    [Fact]
    public void SlideoutPanelOpenedAgainWhileSlidingOutSlidesBackIn()
    {
        var panel = new SlideoutPanel { Content = new TextBlock { Text = "menu" } };
        Show(new Grid { Children = { panel } });
        var states = VisualStateManager.GetVisualStateGroups((FrameworkElement)VisualTreeHelper.GetChild(panel, 0)).Single(g => g.Name == "ExpandState");
        var button = Part<FrameworkElement>(panel, "PART_ExpandCollapseButton");
        Host.Raise(button, "ManipulationStarted", new System.Windows.Input.ManipulationStartedEventArgs());
        // 300 ms lets the slide-in settle, so the next raise starts a slide-out.
        Host.Run(TimeSpan.FromMilliseconds(300));

        Host.Raise(button, "ManipulationStarted", new System.Windows.Input.ManipulationStartedEventArgs()); // closes
        Host.Raise(button, "ManipulationStarted", new System.Windows.Input.ManipulationStartedEventArgs()); // and opens before the slide-out ends
        Host.Run(TimeSpan.FromMilliseconds(500));
        Assert.Equal(PanelState.Expanded, panel.CurrentState);
        Assert.Equal("ExpandState_Expanded", states.CurrentState.Name);
        Assert.Equal(Visibility.Visible, Part<Grid>(panel, "PART_ContentContainer").Visibility);
        // A Y of 0 on the animation root shows that the slide-in came to rest and did not stop
        // part-way.
        Assert.Equal(0, ((TranslateTransform)Part<StackPanel>(panel, "PART_AnimationRoot").RenderTransform).Y);
    }

    /// <summary>Shows the element on a page, then shows another page; only a weak reference to it is kept.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static WeakReference ShownThenLeft(Func<UIElement> create)
    {
        // NoInlining keeps the strong local in this frame only, so once the method returns,
        // nothing in the caller still holds the element.
        var element = create();
        Show(new Grid { Children = { element } });
        // A new root takes the element's page out of the visual tree.
        Show(new Grid());
        return new WeakReference(element);
    }

    static bool Collected(WeakReference reference)
    {
        // Collect, run the finalizers, then collect again, so that objects released by finalizers
        // are gone too before IsAlive is read.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        return !reference.IsAlive;
    }

    [Fact]
    public void SlideoutPanelTakesTheBackKeyOnlyWhileItsPageIsShown()
    {
        var panel = new SlideoutPanel { Content = new TextBlock { Text = "menu" } };
        var page = Show(new Grid { Children = { panel } });
        // Expanded directly, without the button, so the panel is open when its page is replaced.
        panel.CurrentState = PanelState.Expanded;
        Show(new Grid());
        // With its page off screen the expanded panel does not take the Back key.
        Assert.False(SlideoutPanel.SendBackButton());
        Show(page);
        Assert.True(SlideoutPanel.SendBackButton());
        Assert.Equal(PanelState.Collapsed, panel.CurrentState);

        // A panel whose page was left must not stay reachable, for example through a static list
        // of panels for the Back key.
        Assert.True(Collected(ShownThenLeft(() => new SlideoutPanel())));
    }

    [Fact]
    public void AdPresenterIsLetGoOnceItsPageIsLeft()
    {
        // The ad presenter must be released once its page is left.
        Assert.True(Collected(ShownThenLeft(() => new AdPresenterControl())));
    }

    [Fact]
    public void WatermarkedTextBoxShowsItsWatermarkOnlyWhileEmptyAndUnfocused()
    {
        var box = new WatermarkedTextBox { Watermark = "address" };
        var other = new Button();
        Show(new StackPanel { Children = { box, other } });
        var watermark = Part<ContentControl>(box, "Watermark");
        Assert.Equal("address", watermark.Content);
        Assert.Equal(Visibility.Visible, watermark.Visibility);

        // Focus changes take effect at once, so the visibility is checked with no pumping.
        box.Focus();
        Assert.Equal(Visibility.Collapsed, watermark.Visibility);
        other.Focus();
        Assert.Equal(Visibility.Visible, watermark.Visibility);
        // Non-empty text hides the watermark even without focus.
        box.Text = "example.com";
        Assert.Equal(Visibility.Collapsed, watermark.Visibility);
        box.Text = "";
        Assert.Equal(Visibility.Visible, watermark.Visibility);
    }

    [Fact]
    public void EachMarketplaceAndEmailActionShowsItsTaskOnce()
    {
        var button = new Button();
        var trigger = new System.Windows.Interactivity.EventTrigger { EventName = "Click" };
        trigger.Actions.Add(new MarketPlaceDetailsAction());
        trigger.Actions.Add(new MarketPlaceReviewAction());
        trigger.Actions.Add(new MarketPlaceSearchAction { SearchTerm = "browser" });
        trigger.Actions.Add(new SendEmailAction { To = "support@example.com", Subject = "Hi" });
        Interaction.GetTriggers(button).Add(trigger);
        var lines = new List<string>();
        PhoneOutput.Printed += lines.Add;
        // Two clicks must still print each of the four task lines once, in the order the actions
        // were added.
        Host.Raise(button, "Click", new RoutedEventArgs());
        Host.Raise(button, "Click", new RoutedEventArgs());
        PhoneOutput.Printed -= lines.Add;

        // Keeps the text before the first colon of each line holding "Task:", so a line like
        // "EmailComposeTask: to=…" gives "EmailComposeTask".
        var tasks = lines.Where(l => l.Contains("Task:")).Select(l => l.Substring(0, l.IndexOf(':'))).ToList();
        Assert.Equal(new[] { "MarketplaceDetailTask", "MarketplaceReviewTask", "MarketplaceSearchTask", "EmailComposeTask" }, tasks);
        Assert.Contains(lines, l => l.Contains("to=support@example.com"));
    }

    /// <summary>
    /// A public type with a public Open method, which the action finds by name on a DataContext.
    /// </summary>
    public class Favourites
    {
        public object Opened;
        public void Open(object item) => Opened = item;
    }

    [Fact]
    public void CallDatacontextMethodActionCallsTheDataContextsMethod()
    {
        var favourites = new Favourites();
        // The button's DataContext is the string, and the page's is the Favourites. The assertion
        // shows that Open is called on the page's object with the button's DataContext as its
        // argument.
        var item = new Button { DataContext = "example.com" };
        var page = new Grid { DataContext = favourites, Children = { item } };
        var trigger = new System.Windows.Interactivity.EventTrigger { EventName = "Click" };
        trigger.Actions.Add(new CallDatacontextMethodAction { MethodName = "Open" });
        Interaction.GetTriggers(item).Add(trigger);

        Host.Raise(item, "Click", new RoutedEventArgs());
        Assert.Equal("example.com", favourites.Opened);
    }

    /// <summary>
    /// The state names follow the group name plus "_" plus the enum value, such as
    /// "AdBoxStates_MS".
    /// </summary>
    public enum AdBoxStates { MS, Fallback }

    public class AdModel : ViewModelBase
    {
        AdBoxStates state = AdBoxStates.Fallback;
        public int Transitions;

        /// <summary>
        /// The attribute marks the property whose value picks the state in the group of the same
        /// name; the setter raises PropertyChanged so the behaviour sees each change.
        /// </summary>
        [VisualStateGroup]
        public AdBoxStates AdBoxStates { get => state; set { state = value; RaisePropertyChanged("AdBoxStates"); } }

        /// <summary>
        /// Called once per finished transition; its name is the property's name followed by
        /// TransitionComplete.
        /// </summary>
        public void AdBoxStatesTransitionComplete() => Transitions++;
    }

    [Fact]
    public void VSMChangerBehaviorMovesTheControlToTheStateOfAnEnumProperty()
    {
        var presenter = Show(new AdPresenterControl());
        var group = (VisualStateGroup)presenter.FindName("AdBoxStates");
        var model = new AdModel();
        presenter.DataContext = model;
        // The behaviour is attached after the DataContext is set, and it still picks up the model.
        Interaction.GetBehaviors(presenter).Add(new VSMChangerBehavior());

        model.AdBoxStates = AdBoxStates.MS;
        Assert.Equal("AdBoxStates_MS", group.CurrentState.Name);
        // The single change of state gives exactly one completed transition.
        Assert.Equal(1, model.Transitions);
    }

    /// <summary>The licence is the unpaid trial, so the app shows ads; the ad control serves none.</summary>
    [Fact]
    public void AdPresenterUnderTheUnpaidLicenceFallsBackToItsOwnRectangle()
    {
        var lines = new List<string>();
        PhoneOutput.Printed += lines.Add;
        var presenter = Show(new AdPresenterControl());
        var group = (VisualStateGroup)presenter.FindName("AdBoxStates");
        // Waits up to 2 s for the ad control's first printed line, then 30 ms more so that the
        // fallback state can be applied.
        Assert.True(Host.RunUntil(() => lines.Any(l => l.StartsWith("AdControl")), TimeSpan.FromSeconds(2)));
        Host.Run(TimeSpan.FromMilliseconds(30));
        PhoneOutput.Printed -= lines.Add;

        Assert.Equal("AdBoxStates_Fallback", group.CurrentState.Name);
        Assert.Equal(Visibility.Visible, ((UIElement)presenter.FindName("FallbackAdBox")).Visibility);
        Assert.Equal(Visibility.Collapsed, ((UIElement)presenter.FindName("MsAdBox")).Visibility);
    }

    public enum Steps { Step1, Step2 }

    /// <summary>
    /// TutorialStep raises nothing when set, so a change reaches the behaviour only through
    /// RaiseAllChanged.
    /// </summary>
    public class StepModel : ViewModelBase
    {
        [VisualStateGroup]
        public Steps TutorialStep { get; set; }

        /// <summary>Says that every property changed, as a null property name does.</summary>
        public void RaiseAllChanged() => RaisePropertyChanged((string)null);
    }

    [Fact]
    public void VSMChangerBehaviorWithoutVerboseInitializationFollowsEachDataContext()
    {
        var front = new TutorialLogic.General.Front();
        // VerboseInitialization is off, and a model is set and cleared before the control is
        // shown; the behaviour must still follow the later model.
        Interaction.GetBehaviors(front).Add(new VSMChangerBehavior { VerboseInitialization = false });
        front.DataContext = new StepModel { TutorialStep = Steps.Step2 };
        front.DataContext = null;
        Show(front);
        var group = (VisualStateGroup)front.FindName("TutorialStep");

        var model = new StepModel();
        front.DataContext = model;
        // A new model's default value, Step1, is applied as soon as the model becomes the
        // DataContext.
        Assert.Equal("TutorialStep_Step1", group.CurrentState.Name);
        model.TutorialStep = Steps.Step2;
        // The state moves only once the null-name notification says that every property changed.
        model.RaiseAllChanged();
        Assert.Equal("TutorialStep_Step2", group.CurrentState.Name);
    }

    [Fact]
    public void OrientationToStateBehaviorIsLetGoOfByTheFrameOnceItsPageIsLeftOrItIsDetached()
    {
        // The app's own page is used so that the control sits under the frame, whose orientation
        // the behaviour follows.
        var page = (Panel)AppTests.Page.Content; // the app's frame is the root visual
        // First way out: the control joins the live page, is loaded, then is removed.
        Assert.True(Collected(OrientationBehaviorOf(control =>
        {
            page.Children.Add(control);
            Host.Run(TimeSpan.FromMilliseconds(30));
            page.Children.Remove(control);
        })));
        // Second way out: the behaviour is detached from a control that was never shown.
        Assert.True(Collected(OrientationBehaviorOf(control => Interaction.GetBehaviors(control).RemoveAt(0))));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static WeakReference OrientationBehaviorOf(Action<UserControl> leave)
    {
        var control = new UserControl();
        var behavior = new OrientationToStateBehavior();
        // The control is added to no tree here; the leave action decides how it goes away, and
        // only the behaviour's weak reference leaves the method.
        Interaction.GetBehaviors(control).Add(behavior);
        Host.Run(TimeSpan.FromMilliseconds(30));
        leave(control);
        return new WeakReference(behavior);
    }
}
