using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;
 
namespace SlideOutPanel
{
 
    public enum PanelOrientation
    {
        Top,
        Left,
        Bottom,
        Right,
 
    }
    public enum PanelState
    {
        Expanded,
        Collapsed,
    }

    [TemplateVisualState(Name = SlideoutPanel.STATE_EXPANDSTATE_EXPANDED, GroupName = SlideoutPanel.STATEGROUP_EXPANDSTATE)]
    [TemplateVisualState(Name = SlideoutPanel.STATE_EXPANDSTATE_COLLAPSED, GroupName = SlideoutPanel.STATEGROUP_EXPANDSTATE)]
    [TemplateVisualState(Name = SlideoutPanel.STATE_PANELORIENTATION_LEFT, GroupName = SlideoutPanel.STATEGROUP_PANELORIENTATION)]
    [TemplateVisualState(Name = SlideoutPanel.STATE_PANELORIENTATION_TOP, GroupName = SlideoutPanel.STATEGROUP_PANELORIENTATION)]
    [TemplateVisualState(Name = SlideoutPanel.STATE_PANELORIENTATION_BOTTOM, GroupName = SlideoutPanel.STATEGROUP_PANELORIENTATION)]
    [TemplateVisualState(Name = SlideoutPanel.STATE_PANELORIENTATION_RIGHT, GroupName = SlideoutPanel.STATEGROUP_PANELORIENTATION)]
    [TemplatePart(Name = SlideoutPanel.PART_CLIPPINGCONTAINER, Type = typeof(Panel))]
    [TemplatePart(Name = SlideoutPanel.PART_ANIMATIONROOT, Type = typeof(Panel))]
    [TemplatePart(Name = SlideoutPanel.PART_EXPANDCOLLAPSEBUTTON, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = SlideoutPanel.PART_CONTENTCONTAINER, Type = typeof(Panel))] 
    [TemplatePart(Name = SlideoutPanel.PART_CLOSEONOUTSIDETAPBUTTON, Type = typeof(Button))] 
    public class SlideoutPanel : ContentControl
    {
        #region attribute template constants
 
        // These need to be kept in sync with the class attribute constants.  Wish they could be propagated via a base class
        // to avoid having to do this.
        public const string PART_CLIPPINGCONTAINER = "PART_ClippingContainer"; 
        public const string PART_ANIMATIONROOT = "PART_AnimationRoot";
        public const string PART_EXPANDCOLLAPSEBUTTON = "PART_ExpandCollapseButton";
        public const string PART_CONTENTCONTAINER = "PART_ContentContainer";
        public const string PART_CLOSEONOUTSIDETAPBUTTON = "PART_CloseOnOutsideTapButton";
 
        public const string STATEGROUP_EXPANDSTATE = "ExpandState";
        public const string STATEGROUP_PANELORIENTATION = "PanelOrientation";
 
        public const string STATE_EXPANDSTATE_BASE = "ExpandState_";
        public const string STATE_EXPANDSTATE_EXPANDED = "ExpandState_Expanded";
        public const string STATE_EXPANDSTATE_COLLAPSED = "ExpandState_Collapsed";
 
        public const string STATE_PANELORIENTATION_BASE = "PanelOrientation_";
        public const string STATE_PANELORIENTATION_LEFT = "PanelOrientation_Left";
        public const string STATE_PANELORIENTATION_RIGHT = "PanelOrientation_Right";
        public const string STATE_PANELORIENTATION_TOP = "PanelOrientation_Top";
        public const string STATE_PANELORIENTATION_BOTTOM = "PanelOrientation_Bottom";
 
 
        #endregion
 
        #region private class constants
 
        // Control parts
        private Panel _clippingContainer = null;
        private Panel _animationRoot = null;
        private FrameworkElement _expandCollapseButton = null;
        private Panel _contentContainer = null;
        private Button _closeOnOutsideTapButton = null;
 
        // Animation stuff
        private double _targetHOffset;
        private double _targetVOffset;
        private TranslateTransform _transform;
 
        // Visual State Management   
        private VisualStateGroup _expandStateGroup;
        private VisualStateGroup _orientationStateGroup;
 
        #endregion
 
        #region private static members
 
        // This is used to store panels in the visual tree that are open.  Panels register upon open and unregister
        // upon close.  This allows for esaier operations that sweep them - like the global back button event.
        private static List<SlideoutPanel> _openPanels = new List<SlideoutPanel>();
 
        #endregion
 
        #region Depedency Properties
 
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(PanelOrientation), typeof(SlideoutPanel),
                                         new PropertyMetadata(PanelOrientation.Bottom, DependencyPropertyChanged));
 
        [Category("Layout")]
        public PanelOrientation Orientation
        {
            get { return (PanelOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
 
        public static readonly DependencyProperty CurrentStateProperty =
            DependencyProperty.Register("CurrentState", typeof(PanelState), typeof(SlideoutPanel),
                                         new PropertyMetadata(PanelState.Collapsed, DependencyPropertyChanged));
 
        [Category("Appearance")]
        public PanelState CurrentState
        {
            get { return (PanelState)GetValue(CurrentStateProperty); }
            set { SetValue(CurrentStateProperty, value); }
        }
 
        public static readonly DependencyProperty ExpandEasingTimeProperty =
            DependencyProperty.Register("ExpandEasingTime", typeof(TimeSpan), typeof(SlideoutPanel),
                                        new PropertyMetadata(new TimeSpan(0)));
 
        [Category("Appearance")]
        public TimeSpan ExpandEasingTime
        {
            get { return (TimeSpan)GetValue(ExpandEasingTimeProperty); }
            set { SetValue(ExpandEasingTimeProperty, value); }
        }
 
        public static readonly DependencyProperty CollapseEasingTimeProperty =
            DependencyProperty.Register("CollapseEasingTime", typeof(TimeSpan), typeof(SlideoutPanel),
                                        new PropertyMetadata(new TimeSpan(0)));
 
        [Category("Appearance")]
        public TimeSpan CollapseEasingTime
        {
            get { return (TimeSpan)GetValue(CollapseEasingTimeProperty); }
            set { SetValue(CollapseEasingTimeProperty, value); }
        }
 
        public static readonly DependencyProperty ExpandEasingProperty =
            DependencyProperty.Register("ExpandEasing", typeof(IEasingFunction), typeof(SlideoutPanel),
                                         new PropertyMetadata(null));
 
        [Category("Appearance")]
        public IEasingFunction ExpandEasing
        {
            get { return (IEasingFunction)GetValue(ExpandEasingProperty); }
            set { SetValue(ExpandEasingProperty, value); }
        }
 
        public static readonly DependencyProperty CollapseEasingProperty =
            DependencyProperty.Register("CollapseEasing", typeof(IEasingFunction), typeof(SlideoutPanel),
                                         new PropertyMetadata(null));
 
        [Category("Appearance")]
        public IEasingFunction CollapseEasing
        {
            get { return (IEasingFunction)GetValue(CollapseEasingProperty); }
            set { SetValue(CollapseEasingProperty, value); }
        }
 
        public static readonly DependencyProperty CloseOnBackButtonProperty =
            DependencyProperty.Register("CloseOnBackButton", typeof(bool), typeof(SlideoutPanel),
                                         new PropertyMetadata(true));
 
        [Category("Operation")]
        public bool CloseOnBackButton
        {
            get { return (bool)GetValue(CloseOnBackButtonProperty); }
            set { SetValue(CloseOnBackButtonProperty, value); }
        }
 
        public static readonly DependencyProperty CloseOnOutsideTapProperty =
            DependencyProperty.Register("CloseOnOutsideTap", typeof(bool), typeof(SlideoutPanel),
                                         new PropertyMetadata(true));
 
        [Category("Operation")]
        public bool CloseOnOutsideTap
        {
            get { return (bool)GetValue(CloseOnOutsideTapProperty); }
            set { SetValue(CloseOnOutsideTapProperty, value); }
        }
 
        #endregion
 
        #region Dependency Property Change Handlers
 
        public static void DependencyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((SlideoutPanel)sender).HandleDepPropChange(args);
        }
 
        internal void HandleDepPropChange(DependencyPropertyChangedEventArgs args)
        {
            // Returns at once, since one change concerns only one property.
            if (args.Property == SlideoutPanel.OrientationProperty)
            {
                HandleOrientationChange((PanelOrientation)args.NewValue);
                return;
            }
 
 
            if (args.Property == SlideoutPanel.CurrentStateProperty)
            {
                HandleCurrentStateChange((PanelState)args.NewValue);
            }
 
        }
 
        #endregion
 
        #region static methods
 
        // This method is used to scan all open panels and send the back to the most toppest panel that is willing and
        // able to handle it.  Returns true if a panel was closed in return.  This method is intended to be called by an
        // application global back button handler.
        public static bool SendBackButton()
        {
            SlideoutPanel panelToClose = null;
 
            // The following code is responsible for making back messages be sent to the most recently registered panel first.  It
            // will only send then to one panel at a time.  So that clicking back N times (when N panels are open)
            // will result in closing N panels.
            for (int i = _openPanels.Count - 1; i >= 0; i--)
            {
                // Only panels that are expanded and opted in are chosen.
                if (_openPanels[i].CloseOnBackButton && _openPanels[i].CurrentState == PanelState.Expanded)
                {
                    panelToClose = _openPanels[i];
                    break;
                }
            }
 
            // Returns false when nothing was closed, so the caller can let the back press go on to
            // its default handling.
            if (panelToClose != null)
            {
                panelToClose.HandleBackButton();
                return true;
            }
 
            return false;
        }
 
        private static void RegisterPanel(SlideoutPanel panel)
        {
            // Guards against duplicates, so one panel never takes two back presses.
            if (!_openPanels.Contains(panel))
            {
                _openPanels.Add(panel);
            }
        }
 
        private static void UnregisterPanel(SlideoutPanel panel)
        {
            if (_openPanels.Contains(panel))
            {
                _openPanels.Remove(panel);
            }
 
        }
 
        #endregion
 
        #region constructor
 
        public SlideoutPanel()
        {
            // The default style supplies the template whose part and state names are listed above.
            DefaultStyleKey = typeof(SlideoutPanel);
 
            // An open panel is listed while it is in the live tree: it leaves the list with its page
            // and comes back with it, so the list keeps no panel of a page that is gone.
            Loaded += (s, e) => { if (CurrentState == PanelState.Expanded) RegisterPanel(this); };
            Unloaded += (s, e) => UnregisterPanel(this);
        }
 
        ~SlideoutPanel()
        {
            UnregisterPanel(this);
        }
 
        #endregion
 
        #region Control overrides
 
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
 
            // Find control template parts
            _clippingContainer = GetTemplateChild(PART_CLIPPINGCONTAINER) as Panel;
            _animationRoot = GetTemplateChild(PART_ANIMATIONROOT) as Panel;
            _expandCollapseButton = GetTemplateChild(PART_EXPANDCOLLAPSEBUTTON) as FrameworkElement;
            _contentContainer = GetTemplateChild(PART_CONTENTCONTAINER) as Panel;
            _closeOnOutsideTapButton = GetTemplateChild(PART_CLOSEONOUTSIDETAPBUTTON) as Button;
            _expandStateGroup = GetTemplateChild(STATEGROUP_EXPANDSTATE) as VisualStateGroup;
            _orientationStateGroup = GetTemplateChild(STATEGROUP_PANELORIENTATION) as VisualStateGroup;
            _transform = new TranslateTransform();
 
            // Hook the clip container to track size changes, and do a initial clipping
            if (_clippingContainer != null)
            {
                _clippingContainer.SizeChanged += new SizeChangedEventHandler(_clippingContainer_SizeChanged);
                AdjustClipping();
            }
 
            // Set the animation target to the render tranform of the animation root.
            if (_animationRoot != null)
            {
                // All slide animations target this transform, so it must be the animation root's
                // RenderTransform.
                _animationRoot.RenderTransform = _transform;
            }
 
            // Grab the width and height of the content container (but these may be 0 and get updated later)
            if (_contentContainer != null)
            {
                _contentContainer.SizeChanged += new SizeChangedEventHandler(_contentContainer_SizeChanged);
                // The collapsed offset equals the content size. For example, a Left panel 300 wide
                // collapses to X = -300, and a Bottom panel 200 high to Y = 200.
                _targetHOffset = _contentContainer.ActualWidth;
                _targetVOffset = _contentContainer.ActualHeight;
            }
 
            // Hook the tap event of the expand/collapse button
            if (_expandCollapseButton != null)
                _expandCollapseButton.ManipulationStarted += new EventHandler<ManipulationStartedEventArgs>(_expandCollapseButton_Tap);
 
            // Hook state group changes
            if (_expandStateGroup != null && !System.ComponentModel.DesignerProperties.IsInDesignTool)
            {
                _expandStateGroup.CurrentStateChanged += new EventHandler<VisualStateChangedEventArgs>(_expandStateGroup_CurrentStateChanged);
            }
 
            // Hook the tap event of the close on outside tap button.
            if (_closeOnOutsideTapButton != null && CloseOnOutsideTap)
                _closeOnOutsideTapButton.Click += new RoutedEventHandler(_closeOnOutsideTapButton_Click);
 
            // Initialize visual state based around the panel properties.
            VisualStateManager.GoToState(this, STATE_PANELORIENTATION_BASE + this.Orientation.ToString(), false);
            VisualStateManager.GoToState(this, STATE_EXPANDSTATE_BASE + this.CurrentState.ToString(), false);
 
            // Places the transform for the initial CurrentState, since no property change fires
            // for default values.
            AdjustPositions();
        }
 
        #endregion
 
        #region Template Event Handlers
        void _clippingContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustClipping();
        }
 
        void _contentContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _targetHOffset = _contentContainer.ActualWidth;
            _targetVOffset = _contentContainer.ActualHeight;
            AdjustPositions();
        }
 
        void _contentContainer_LayoutUpdated(object sender, EventArgs e)
        {
            // Always uses the collapsed offset, not CurrentState (already Expanded here). This
            // holds the panel outside its visible area until the expand animation takes over.
            AdjustPositions(PanelState.Collapsed);
        }
 
        void _expandStateGroup_CurrentStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            if (e.NewState.Name == SlideoutPanel.STATE_EXPANDSTATE_EXPANDED)
            {
                // Stops re-pinning the collapsed offset before animating, or the next layout pass
                // would yank the panel back out. The new delegate has the same target and method,
                // so it matches the one added and removes it.
                _contentContainer.LayoutUpdated -= new EventHandler(_contentContainer_LayoutUpdated);
                AnimateToState(PanelState.Expanded);
            }
        }
 
        #endregion
 
        #region state change
 
        // This method adjust positions based on current state - which is used by control layout.
        private void AdjustPositions()
        {
            AdjustPositions(this.CurrentState);
        }
 
        // This method adjust positions based on a given state - which is used during animated transitioning.
        private void AdjustPositions(PanelState panelState)
        {
 
            // Without an applied template there is nothing to move.
            if (_transform == null)
                return;
 
            _transform.X = 0;
            _transform.Y = 0;
 
            // Expanded
            if (panelState == PanelState.Expanded)
            {
                _transform.X = 0;
                _transform.Y = 0;
                return;
            }
 
            // Visible by layout (Collapsed)
            if (_contentContainer.Visibility == System.Windows.Visibility.Visible)
            {
                switch (Orientation)
                {
                    case PanelOrientation.Bottom:
                        _transform.Y = _targetVOffset;
                        break;
                    case PanelOrientation.Top:
                        _transform.Y = -_targetVOffset;
                        break;
                    case PanelOrientation.Left:
                        _transform.X = -_targetHOffset;
                        break;
                    case PanelOrientation.Right:
                        _transform.X = _targetHOffset;
                        break;
                }
            }
            else
            // visually collapsed (Collapsed)
            {
                _transform.X = 0;
                _transform.Y = 0;
            }
 
        }
 
        // This method handles animated transitioning between states.
        private void AnimateToState(PanelState panelState)
        {
 
            // Without an applied template there is nothing to animate.
            if (_transform == null)
                return;
 
            DoubleAnimation animation = new DoubleAnimation();
            Storyboard storyboard = new Storyboard();
            // Every slide waits 0.1 s before moving.
            animation.BeginTime = TimeSpan.FromSeconds(0.1);
 
            switch (Orientation)
            {
                case PanelOrientation.Top:
                case PanelOrientation.Bottom:
                    // Starts from the transform's current value, so a reversal in mid-slide
                    // continues from where the panel is rather than jumping.
                    animation.From = _transform.Y;
 
                    if (panelState == PanelState.Expanded)
                    {
                        animation.To = 0;
                    }
                    else
                    {
                        if (Orientation == PanelOrientation.Top)
                        {
                            animation.To = -_targetVOffset;
                        }
                        else
                        {
                            animation.To = _targetVOffset;
                        }
                    }
 
                    Storyboard.SetTargetProperty(animation, new PropertyPath("Y"));
                    break;
 
                case PanelOrientation.Left:
                case PanelOrientation.Right:
                    animation.From = _transform.X;
 
                    if (panelState == PanelState.Expanded)
                    {
                        animation.To = 0;
                    }
                    else
                    {
                        if (Orientation == PanelOrientation.Left)
                        {
                            animation.To = -_targetHOffset;
                        }
                        else
                        {
                            animation.To = _targetHOffset;
                        }
                    }
 
                    Storyboard.SetTargetProperty(animation, new PropertyPath("X"));
                    break;
            }
 
 
            if (panelState == PanelState.Expanded)
            {
                animation.EasingFunction = ExpandEasing;
                // A zero duration (the default) makes the slide finish at once, after the 0.1 s
                // delay.
                animation.Duration = new Duration(ExpandEasingTime);
            }
            else
            {
                animation.EasingFunction = CollapseEasing;
                animation.Duration = new Duration(CollapseEasingTime);
                // Only a collapse needs the completion hook, to switch the visual state once the
                // panel is off-screen. An expand ends already in its final state.
                storyboard.Completed += new EventHandler(sb_Completed);
            }
 
            Storyboard.SetTarget(animation, _transform);
 
            storyboard.Children.Add(animation);
            storyboard.Begin();
        }
 
        void sb_Completed(object sender, EventArgs e)
        {
            ((Storyboard)sender).Completed -= new EventHandler(sb_Completed);
            // A panel opened again while it slid out stays shown.
            if (CurrentState == PanelState.Expanded)
                return;
            // Jumps to the collapsed visual state without transitions only after the slide-out has
            // finished, so the panel stays drawn while it moves off. AdjustPositions then re-reads
            // CurrentState and snaps the transform to its final resting place.
            VisualStateManager.GoToState(this, STATE_EXPANDSTATE_COLLAPSED, false); // Hide panel forcefully
            AdjustPositions();
        }
 
        #endregion
 
        #region Clipping Adjustment
 
        // This method sets a cliping rect for the display panel - which lies behind the tranforming panel.  Clipping is
        // required because the tranforming panel is not reside within th esame panel (since transforming could move
        // it skewed out of the layout).  But that means it needs to be clipped back into the layout.
        private void AdjustClipping()
        {
            RectangleGeometry mask = new RectangleGeometry();
            // The clip covers exactly the container's current bounds, for example 0,0 to 480x800.
            // Whatever the transform pushes outside that rectangle is not drawn.
            Rect r1 = new Rect(0, 0, _clippingContainer.ActualWidth, _clippingContainer.ActualHeight);
            mask.Rect = r1;
            _clippingContainer.Clip = mask;        }
 
        #endregion
 
        #region deppendency property change handlers
 
        private void HandleOrientationChange(PanelOrientation orientation)
        {
            VisualStateManager.GoToState(this, STATE_PANELORIENTATION_BASE + orientation.ToString(), true);
 
            if (System.ComponentModel.DesignerProperties.IsInDesignTool)
                AdjustPositions();
        }
 
        private void HandleCurrentStateChange(PanelState panelState)
        {
 
            // Before the template is applied there is no transform. A state change then is neither
            // animated nor registered or unregistered, and OnApplyTemplate later shows the state
            // without animation.
            if (_transform == null)
                return;
 
            // In the designer, the state is shown immediately without animation.
            if (System.ComponentModel.DesignerProperties.IsInDesignTool)
            {
                VisualStateManager.GoToState(this, STATE_EXPANDSTATE_BASE + panelState.ToString(), true);
                AdjustPositions();
                return;
            }
 
            // Expanding only switches the visual state here. The slide itself starts from
            // _expandStateGroup_CurrentStateChanged once the state is reached. While a collapse
            // still slides out, the visual state is still Expanded and going to it raises no
            // change, so the slide back in starts at once, from where the panel is.
            if (panelState == PanelState.Expanded && (_expandStateGroup == null || _expandStateGroup.CurrentState == null ||
                                                      _expandStateGroup.CurrentState.Name != STATE_EXPANDSTATE_EXPANDED))
            {
                // While the expanded state's transition makes the content visible and layout
                // settles, this handler keeps pinning the transform at the collapsed offset, so
                // the slide-in starts off-screen. It is removed once the ExpandState group reports
                // the Expanded state.
                _contentContainer.LayoutUpdated += new EventHandler(_contentContainer_LayoutUpdated); // Adjust positions again as needed
                VisualStateManager.GoToState(this, STATE_EXPANDSTATE_BASE + panelState.ToString(), true); // Leave visible by layout
            }
            else
            {
                AnimateToState(panelState);
            }
 
            // Registration follows the requested state, not the end of the animation, so a panel
            // that is collapsing is already out of the back button list.
            if (panelState == PanelState.Expanded)
            {
                RegisterPanel(this);
            }
            else
            {
                UnregisterPanel(this);
            }
 
        }
 
        #endregion
 
        #region private event handlers
 
        // This method will toggle the expanded/collapsed state.
        private void _expandCollapseButton_Tap(object sender, ManipulationStartedEventArgs manipulationStartedEventArgs)
        {
            // The toggle fires on ManipulationStarted, which is at touch down, not at release.
            // Each touch flips the state once.
            this.CurrentState = CurrentState == PanelState.Expanded ? PanelState.Collapsed : 
                                                                      PanelState.Expanded;
        }
 
        // This method allows the panel to handle a back-gesture message.  Bottom-up ordering of panels and panel search is done via static SendBackButton.  This simply handles the message if it can/is configured.
        public bool HandleBackButton()
        {
            // Returns false when the panel is already collapsed or opted out, so a caller can tell
            // whether the press was used.
            if (this.CloseOnBackButton && this.CurrentState != PanelState.Collapsed)
            {
                this.CurrentState = PanelState.Collapsed;
                return true;
            }
 
            return false;
        }
 
        // This method will handle the taop event of the CloseOnOutsideTap button when configured.
        private void _closeOnOutsideTapButton_Click(object sender, RoutedEventArgs e)
        {
            // Rechecked at click time because the property may have changed since the hook was
            // added.
            if (CloseOnOutsideTap && CurrentState != PanelState.Collapsed)
            {
                this.CurrentState = PanelState.Collapsed;
            }
        }
        #endregion
    }
}
