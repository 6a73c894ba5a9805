// Stand-in for Silverlight for Windows Phone: the plain controls (TextBlock, TextBox, buttons, toggles, Slider, ProgressBar, Image, Viewbox, ScrollViewer, Thumb).
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    [ContentProperty("Text")]
    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(""));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(20.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextBlock), null);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextBlock), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBlock), new PropertyMetadata(TextAlignment.Left));
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(TextBlock), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontFamily FontFamily { get => (FontFamily)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontWeight FontWeight { get => (FontWeight)GetValue(FontWeightProperty); set => SetValue(FontWeightProperty, value); }
        public TextAlignment TextAlignment { get => (TextAlignment)GetValue(TextAlignmentProperty); set => SetValue(TextAlignmentProperty, value); }
        public TextWrapping TextWrapping { get => (TextWrapping)GetValue(TextWrappingProperty); set => SetValue(TextWrappingProperty, value); }
        public TextTrimming TextTrimming { get => (TextTrimming)GetValue(TextTrimmingProperty); set => SetValue(TextTrimmingProperty, value); }
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs { }

    /// <summary>A text box without a keyboard: the host sets Text; a change raises TextChanged.</summary>
    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox),
            new PropertyMetadata("", (d, e) => RaiseEvent((TextBox)d, "TextChanged", new TextChangedEventArgs())));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty InputScopeProperty = DependencyProperty.Register("InputScope", typeof(InputScope), typeof(TextBox), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value ?? ""); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public InputScope InputScope { get => (InputScope)GetValue(InputScopeProperty); set => SetValue(InputScopeProperty, value); }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }

        public event TextChangedEventHandler TextChanged;

        /// <summary>
        /// Selection values are stored here exactly as given, with no range check. Silverlight's
        /// TextBox throws on a negative start or length and keeps the selection within the text.
        /// </summary>
        public void Select(int start, int length)
        {
            SelectionStart = start;
            SelectionLength = length;
        }

        public void SelectAll() => Select(0, Text.Length);

        /// <summary>A tap puts the focus (and the keyboard) here.</summary>
        internal override bool OnHostTap()
        {
            Focus();
            return true;
        }
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase { }

    public class Slider : RangeBase { }

    public class CheckBox : ToggleButton { }

    /// <summary>Checking one unchecks the others of its GroupName (or, without one, under the same parent).</summary>
    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        internal override void OnToggle()
        {
            if (IsChecked == true) return;
            IsChecked = true;
            UIElement root = this;
            while (root.VisualParent != null) root = root.VisualParent;
            var scope = GroupName == null ? VisualParent?.TreeChildren ?? Enumerable.Empty<UIElement>() : root.SelfAndDescendants();
            foreach (var other in scope.OfType<RadioButton>().Where(r => r != this && r.GroupName == GroupName))
                other.IsChecked = false;
        }
    }

    public class ProgressBar : RangeBase
    {
        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressBar), null);
        public bool IsIndeterminate { get => (bool)GetValue(IsIndeterminateProperty); set => SetValue(IsIndeterminateProperty, value); }
    }

    /// <summary>An image by its source; missing images are not drawn (nothing is).</summary>
    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), null);
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Image), new PropertyMetadata(Stretch.Uniform));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Stretch Stretch { get => (Stretch)GetValue(StretchProperty); set => SetValue(StretchProperty, value); }
    }

    [ContentProperty("Child")]
    public sealed class Viewbox : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Viewbox),
            new PropertyMetadata(null, (d, e) =>
            {
                if (e.OldValue is UIElement old && old.VisualParent == d) old.SetParent(null);
                (e.NewValue as UIElement)?.SetParent((UIElement)d);
            }));
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Viewbox), new PropertyMetadata(Stretch.Uniform));
        public static readonly DependencyProperty StretchDirectionProperty = DependencyProperty.Register("StretchDirection", typeof(StretchDirection), typeof(Viewbox), new PropertyMetadata(StretchDirection.Both));

        public UIElement Child { get => (UIElement)GetValue(ChildProperty); set => SetValue(ChildProperty, value); }
        public Stretch Stretch { get => (Stretch)GetValue(StretchProperty); set => SetValue(StretchProperty, value); }
        public StretchDirection StretchDirection { get => (StretchDirection)GetValue(StretchDirectionProperty); set => SetValue(StretchDirectionProperty, value); }

        internal override IEnumerable<UIElement> TreeChildren => Child != null ? new[] { Child } : Enumerable.Empty<UIElement>();
    }

    /// <summary>Its content is all there (no layout).</summary>
    public sealed class ScrollViewer : ContentControl { }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>A tap on the button (WindowsPhone.Host.Tap) runs its Click handlers while it is enabled.</summary>
    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        protected virtual void OnClick() => Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });

        internal override bool OnHostTap()
        {
            if (IsEnabled) OnClick();
            return true;
        }
    }

    /// <summary>A click toggles IsChecked (Checked/Unchecked on each change), then raises Click.</summary>
    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton),
            new PropertyMetadata(false, (d, e) => RaiseEvent((ToggleButton)d, (bool?)e.NewValue == true ? "Checked" : (bool?)e.NewValue == false ? "Unchecked" : "Indeterminate", new RoutedEventArgs())));

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public bool IsThreeState { get; set; }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        public event RoutedEventHandler Indeterminate;

        internal virtual void OnToggle() => IsChecked = IsChecked == true ? (IsThreeState ? null : (bool?)false) : IsChecked == null ? false : true;

        protected override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }
    }

    /// <summary>The grip the user drags (its Manipulation events; WindowsPhone.Host.Drag).</summary>
    public class Thumb : Control { }

    public abstract class RangeBase : Control
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBase), null);
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));
        /// <summary>
        /// Value is stored here as given, with no ValueChanged event. Silverlight's RangeBase keeps
        /// Value between Minimum and Maximum and raises ValueChanged on each change.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), null);

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    }
}
