/*
 * Extends the platform TextBox with a placeholder shown while the box is empty and unfocused, and
 * drives three visual-state groups from its template: common (normal, mouse over, disabled), focus
 * and watermark. Mouse, focus, text and property-change handlers update two private flags or a
 * property and then call ChangeVisualState, which recomputes all three groups from the current
 * values, so no handler needs to know the previous state. On load and on template application the
 * states are set without transitions; later changes animate. The control keeps its own IsEnabled
 * dependency property, which also toggles hit testing, tab stop and read-only.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace My3DBrowser.Controls
{

    /// <summary>
    /// Declares the template part and states a style for this control is expected to supply; the
    /// names come from the constants below.
    /// </summary>
    [TemplatePart(Name = WatermarkedTextBox._ELEMENT_CONTENT_NAME, Type = typeof(ContentControl))]
    [TemplateVisualState(Name = WatermarkedTextBox._STATE_NORMAL, GroupName = WatermarkedTextBox._GROUP_COMMON)]
    [TemplateVisualState(Name = WatermarkedTextBox._STATE_MOUSE_OVER, GroupName = WatermarkedTextBox._GROUP_COMMON)]
    [TemplateVisualState(Name = WatermarkedTextBox._STATE_DISABLED, GroupName = WatermarkedTextBox._GROUP_COMMON)]
    [TemplateVisualState(Name = WatermarkedTextBox._STATE_FOCUSED, GroupName = WatermarkedTextBox._GROUP_FOCUS)]
    [TemplateVisualState(Name = WatermarkedTextBox._STATE_UNFOCUSED, GroupName = WatermarkedTextBox._GROUP_FOCUS)]
    [TemplateVisualState(Name = WatermarkedTextBox._STATE_WATERMARKED, GroupName = WatermarkedTextBox._GROUP_WATERMARK)]
    [TemplateVisualState(Name = WatermarkedTextBox._STATE_UNWATERMARKED, GroupName = WatermarkedTextBox._GROUP_WATERMARK)]
    public class WatermarkedTextBox : TextBox
    {

        /// <summary>
        /// Name of the template part that hosts the watermark content; looked up in
        /// OnApplyTemplate.
        /// </summary>
        private const string _ELEMENT_CONTENT_NAME = "Watermark";

        const string _GROUP_COMMON = "CommonStates";
        const string _GROUP_FOCUS = "FocusStates";
        const string _GROUP_WATERMARK = "WatermarkStates";
        const string _STATE_DISABLED = "Disabled";
        const string _STATE_FOCUSED = "Focused";
        const string _STATE_MOUSE_OVER = "MouseOver";
        const string _STATE_NORMAL = "Normal";
        const string _STATE_UNFOCUSED = "Unfocused";
        const string _STATE_UNWATERMARKED = "Unwatermarked";
        const string _STATE_WATERMARKED = "Watermarked";

        #region Fields

        /// <summary>
        /// Set by OnApplyTemplate; null until a template is applied, or if the template has no
        /// ContentControl with that name.
        /// </summary>
        private ContentControl _contentControl;
        /// <summary>
        /// Set by the mouse enter and leave handlers; makes ChangeVisualState pick MouseOver over
        /// Normal while enabled.
        /// </summary>
        private bool _isMouseOver;
        /// <summary>
        /// Set on got focus (only while enabled) and cleared on lost focus; selects Focused and
        /// keeps the watermark hidden.
        /// </summary>
        private bool _isInFocus;

        #endregion Fields

        #region Constructor

        public WatermarkedTextBox()
        {
            // Makes the platform look up the default style keyed on this type, which supplies the
            // template with the parts and states above.
            DefaultStyleKey = typeof(WatermarkedTextBox);
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
            Loaded += OnLoaded;
            LostFocus += OnLostFocus;
            GotFocus += OnGotFocus;
            TextChanged += OnTextChanged;
        }

        #endregion Constructor

        #region EventHandlers

        /// <summary>
        /// Forces the template in before the first state update, so the initial states apply at
        /// once without animation.
        /// </summary>
        internal virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            ApplyTemplate();
            ChangeVisualState(false);
        }

        #endregion EventHandlers

        #region Methods

        internal void ChangeVisualState()
        {
            ChangeVisualState(true);
        }

        /// <summary>
        /// Recomputes one state per group from the current flags, in the order common, focus,
        /// watermark. Example: enabled, not hovered, unfocused, Text empty and Watermark at its
        /// default gives Normal, Unfocused, Watermarked; typing one character then changes only the
        /// last group, to Unwatermarked.
        /// </summary>
        internal void ChangeVisualState(bool useTransitions)
        {
            if (!IsEnabled)
            {
                GoToState(useTransitions, _STATE_DISABLED, _STATE_NORMAL);
            }
            else if (_isMouseOver)
            {
                GoToState(useTransitions, _STATE_MOUSE_OVER, _STATE_NORMAL);
            }
            else
            {
                GoToState(useTransitions, _STATE_NORMAL);
            }

            // Update to indicate whether or not the control is focused.
            // Scenario: Rendering inside a designer.
            if (_isInFocus && IsEnabled)
            {
                GoToState(useTransitions, _STATE_FOCUSED, _STATE_UNFOCUSED);
            }
            else
            {
                GoToState(useTransitions, _STATE_UNFOCUSED);
            }

            // Update to indicate whether or not the watermark is hidden or
            // displayed. Scenario: In a designer and/or Property is being set to an empty string.
            if (!_isInFocus && Watermark != null && string.IsNullOrEmpty(Text))
            {
                GoToState(useTransitions, _STATE_WATERMARKED, _STATE_UNWATERMARKED);
            }
            else
            {
                GoToState(useTransitions, _STATE_UNWATERMARKED);
            }
        }

        /// <summary>
        /// Tries the names in order and stops at the first one VisualStateManager.GoToState reports
        /// as entered, because Any short-circuits on the first true result; a name missing from the
        /// template returns false and the next one is tried. So Disabled falls back to Normal,
        /// Focused to Unfocused. If none succeed, that group keeps its current state.
        /// </summary>
        private void GoToState(bool useTransitions, params string[] stateNames)
        {
            if (stateNames != null)
            {
                stateNames.Any(state => VisualStateManager.GoToState(this, state, useTransitions));
            }
        }

        /// <summary>
        /// Rebinds the watermark part each time a template is applied, reapplies the watermark's
        /// input settings, and snaps the states without transitions.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _contentControl = ExtractTemplatePart<ContentControl>(_ELEMENT_CONTENT_NAME);
            OnWatermarkChanged();
            ChangeVisualState(false);
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Own dependency property with this name, default true; its change callback also flips hit
        /// testing, tab stop and read-only, and ChangeVisualState reads this property rather than
        /// the base one.
        /// </summary>
        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        /// <summary>
        /// Content shown in the watermark part; any object, with the string default from the
        /// registration below. A null value keeps the box out of the Watermarked state even when
        /// empty.
        /// </summary>
        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        #endregion Properties

        #region PrivateMethods

        /// <summary>
        /// Returns null both when the part is missing and when it is not of type T.
        /// </summary>
        private T ExtractTemplatePart<T>(string partName) where T : DependencyObject
        {
            return GetTemplateChild(partName) as T;
        }

        /// <summary>
        /// Ignored while disabled, so a disabled box never enters Focused through this handler.
        /// Existing text is fully selected, so typing replaces it.
        /// </summary>
        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (IsEnabled)
            {
                _isInFocus = true;
                if (!string.IsNullOrEmpty(Text))
                {
                    Select(0, Text.Length);
                }
                ChangeVisualState();
            }
        }

        /// <summary>
        /// The box stops taking pointer input and tab focus and becomes read-only but stays
        /// rendered; the visual state then moves to Disabled, or Normal if the template lacks it.
        /// </summary>
        private static void OnIsEnabledPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            WatermarkedTextBox watermarkedTextBox = sender as WatermarkedTextBox;
            bool isEnabled = (bool)args.NewValue;

            if (watermarkedTextBox != null)
            {
                watermarkedTextBox.IsHitTestVisible = isEnabled;
                watermarkedTextBox.IsTabStop = isEnabled;
                watermarkedTextBox.IsReadOnly = !isEnabled;
                watermarkedTextBox.ChangeVisualState();
            }
        }

        /// <summary>
        /// Cleared unconditionally, so the watermark can return once focus leaves an empty box.
        /// </summary>
        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            _isInFocus = false;
            ChangeVisualState();
        }

        /// <summary>
        /// While focused the state refresh is skipped; the flag is still recorded and takes effect
        /// on the next refresh, such as on lost focus.
        /// </summary>
        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            _isMouseOver = true;
            if (!_isInFocus)
            {
                ChangeVisualState();
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            _isMouseOver = false;
            ChangeVisualState();
        }

        /// <summary>
        /// Each edit re-evaluates the watermark group, for example when code clears Text while the
        /// box is unfocused.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ChangeVisualState();
        }

        /// <summary>
        /// Acts only once the template part exists; a Control used as the watermark is made unable
        /// to take focus or pointer input itself. Non-Control content such as the default string
        /// needs nothing here.
        /// </summary>
        private void OnWatermarkChanged()
        {
            if (_contentControl != null)
            {
                Control control = Watermark as Control;

                if (control != null)
                {
                    control.IsTabStop = false;
                    control.IsHitTestVisible = false;
                }
            }
        }

        /// <summary>
        /// Static callback registered with WatermarkProperty; reruns the part setup and the state
        /// update on the instance.
        /// </summary>
        private static void OnWatermarkPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            WatermarkedTextBox watermarkedTextBox = sender as WatermarkedTextBox;
            if (watermarkedTextBox != null)
            {
                watermarkedTextBox.OnWatermarkChanged();
                watermarkedTextBox.ChangeVisualState();
            }
        }

        #endregion PrivateMethods

        #region PublicFields

        /// <summary>
        /// The platform calls the change callbacks registered here after each value change on an
        /// instance.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(WatermarkedTextBox), new PropertyMetadata(true, OnIsEnabledPropertyChanged));
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkedTextBox), new PropertyMetadata("Enter text here", OnWatermarkPropertyChanged));

        #endregion PublicFields
    }
}
