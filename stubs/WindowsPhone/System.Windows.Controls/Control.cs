// Stand-in for Silverlight for Windows Phone: Control and templates (DefaultStyleKey, Themes/generic.xaml), ContentControl, ContentPresenter, UserControl.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;
using WindowsPhone.Xaml;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), null);
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty IsTabStopProperty = DependencyProperty.Register("IsTabStop", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(20.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(Control), null);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Control), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Control), null);

        static Control focused;
        NameScope templateScope;

        public ControlTemplate Template { get => (ControlTemplate)GetValue(TemplateProperty); set => SetValue(TemplateProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public bool IsTabStop { get => (bool)GetValue(IsTabStopProperty); set => SetValue(IsTabStopProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontFamily FontFamily { get => (FontFamily)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontWeight FontWeight { get => (FontWeight)GetValue(FontWeightProperty); set => SetValue(FontWeightProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }

        /// <summary>A Type whose implicit Style (with its Template) is looked up in Themes/generic.xaml.</summary>
        protected object DefaultStyleKey { get; set; }

        internal FrameworkElement TemplateRoot { get; private set; }

        /// <summary>Where VisualStateManager looks for the state groups.</summary>
        internal virtual FrameworkElement StateRoot => TemplateRoot;

        internal override IEnumerable<UIElement> TreeChildren => TemplateRoot != null ? new[] { TemplateRoot } : Enumerable.Empty<UIElement>();

        /// <summary>Builds the template once (applied by the layout pass when the control goes live);
        /// true when it was built by this call.</summary>
        public bool ApplyTemplate()
        {
            if (TemplateRoot != null) return false;
            if (Template == null && DefaultStyleKey is Type key) Themes.DefaultStyle(key)?.ApplyTo(this);
            if (Template == null) return false;
            TemplateRoot = Template.LoadContent(this, out templateScope) as FrameworkElement;
            if (TemplateRoot == null) return false;
            if (this is ContentControl contentControl)
            {
                foreach (var presenter in TemplateRoot.SelfAndDescendants().OfType<ContentPresenter>())
                    if (presenter.ReadLocalValue(ContentPresenter.ContentProperty) == DependencyProperty.UnsetValue)
                    {
                        presenter.SetBinding(ContentPresenter.ContentTemplateProperty, new Binding("ContentTemplate") { Source = this });
                        presenter.SetBinding(ContentPresenter.ContentProperty, new Binding("Content") { Source = this });
                    }
                contentControl.Show();
            }
            TemplateRoot.SetParent(this);
            OnApplyTemplate();
            return true;
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            return templateScope != null && templateScope.TryGetValue(childName, out var child) ? child as DependencyObject : null;
        }

        /// <summary>Moves the focus here: LostFocus on the element that had it, then GotFocus here.</summary>
        public bool Focus()
        {
            if (!IsEnabled || !IsTabStop || Visibility != Visibility.Visible) return false;
            if (focused == this) return true;
            var old = focused;
            focused = this;
            if (old != null) RaiseEvent(old, "LostFocus", new RoutedEventArgs());
            RaiseEvent(this, "GotFocus", new RoutedEventArgs());
            return true;
        }
    }

    /// <summary>Without a control template, shows its Content when that is an element, else what
    /// its ContentTemplate makes of it (the content is the made element's DataContext).</summary>
    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl),
            new PropertyMetadata(null, (d, e) => ((ContentControl)d).OnContentChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl),
            new PropertyMetadata(null, (d, e) => ((ContentControl)d).Show()));

        UIElement shown;

        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }

        internal override FrameworkElement StateRoot => TemplateRoot ?? Content as FrameworkElement;

        internal override IEnumerable<UIElement> TreeChildren =>
            TemplateRoot != null ? new[] { TemplateRoot } : shown != null ? new[] { shown } : Enumerable.Empty<UIElement>();

        protected virtual void OnContentChanged(object oldContent, object newContent) => Show();

        internal void Show()
        {
            if (shown != null && shown.VisualParent == this) shown.SetParent(null);
            shown = TemplateRoot != null ? null : ContentTemplateFor(Content, ContentTemplate);
            shown?.SetParent(this);
        }

        /// <summary>The element that shows <paramref name="content"/>: itself, or the template's.</summary>
        internal static UIElement ContentTemplateFor(object content, DataTemplate template)
        {
            // Content that is neither an element nor paired with a template gives null here. So a
            // ContentControl with string content and no control template shows nothing. In
            // Silverlight, the default template's ContentPresenter shows the string in a
            // TextBlock.
            if (content is UIElement element || template == null || content == null) return content as UIElement;
            var made = template.LoadContent() as FrameworkElement;
            if (made != null) made.DataContext = content;
            return made;
        }
    }

    /// <summary>Shows the Content of the templated ContentControl (bound automatically): a UIElement
    /// as its child, else what its ContentTemplate makes of it, else a TextBlock of its text.</summary>
    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter),
            new PropertyMetadata(null, (d, e) => ((ContentPresenter)d).Show()));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter),
            new PropertyMetadata(null, (d, e) => ((ContentPresenter)d).Show()));

        UIElement child;

        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }

        internal override IEnumerable<UIElement> TreeChildren => child != null ? new[] { child } : Enumerable.Empty<UIElement>();

        void Show()
        {
            var content = Content;
            if (child != null && child.VisualParent == this) child.SetParent(null);
            child = ContentControl.ContentTemplateFor(content, ContentTemplate) ?? (content != null ? new TextBlock { Text = content.ToString() } : null);
            child?.SetParent(this);
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl),
            new PropertyMetadata(null, (d, e) =>
            {
                if (e.OldValue is UIElement old && old.VisualParent == d) old.SetParent(null);
                (e.NewValue as UIElement)?.SetParent((UIElement)d);
            }));

        public UIElement Content { get => (UIElement)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        internal override FrameworkElement StateRoot => Content as FrameworkElement;

        internal override IEnumerable<UIElement> TreeChildren => Content != null ? new[] { Content } : Enumerable.Empty<UIElement>();
    }

    /// <summary>A template keeps its XAML and builds a fresh tree, with its own name scope, per use.</summary>
    public abstract class FrameworkTemplate : DependencyObject
    {
        internal XElement Xaml { get; set; }
        internal XamlContext DefinedIn { get; set; }

        internal DependencyObject LoadContent(Control templatedParent, out NameScope scope)
        {
            scope = new NameScope();
            return Xaml == null ? null : XamlLoader.LoadTemplate(this, templatedParent, scope);
        }
    }

    public sealed class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }
}

namespace System.Windows
{
    public sealed class DataTemplate : Controls.FrameworkTemplate
    {
        public DependencyObject LoadContent() => LoadContent(null, out _);
    }
}
