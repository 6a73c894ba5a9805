// Stand-in for Silverlight for Windows Phone: UIElement and FrameworkElement (element tree, DataContext, name scopes, Loaded, Unloaded; no drawing, no layout).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    /// <summary>
    /// UIElement and FrameworkElement here keep only the element tree, the inherited DataContext,
    /// name scopes and events, with no drawing, layout or hit testing. Input events are raised by
    /// reflection on the event's backing field, from outside or from the layout pass. Making an
    /// element part of Application.RootVisual's tree queues one pass on the dispatcher that applies
    /// templates and then raises Loaded, SizeChanged and LayoutUpdated.
    /// </summary>
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public sealed class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        internal ExceptionRoutedEventArgs(Exception errorException) { ErrorException = errorException; }
        public Exception ErrorException { get; }
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs(Size previousSize, Size newSize) { PreviousSize = previousSize; NewSize = newSize; }
        public Size NewSize { get; }
        public Size PreviousSize { get; }
    }

    /// <summary>x:Name → object, one per loaded XAML component and per applied template.</summary>
    internal sealed class NameScope : Dictionary<string, object> { }

    /// <summary>
    /// Tree convention: each element has one parent (VisualParent) set by the container that holds it
    /// (Panel.Children, ContentControl/UserControl.Content, Border.Child, a template, a ContentPresenter);
    /// TreeChildren lists what an element holds. An element is live while its root is
    /// Application.RootVisual; joining the live tree queues Loaded (see LayoutManager).
    /// </summary>
    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), null);
        public static readonly DependencyProperty ProjectionProperty = DependencyProperty.Register("Projection", typeof(Projection), typeof(UIElement), null);
        public static readonly DependencyProperty ClipProperty = DependencyProperty.Register("Clip", typeof(Geometry), typeof(UIElement), null);
        public static readonly DependencyProperty RenderTransformOriginProperty = DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), null);
        public static readonly DependencyProperty CacheModeProperty = DependencyProperty.Register("CacheMode", typeof(CacheMode), typeof(UIElement), null);
        public static readonly DependencyProperty OpacityMaskProperty = DependencyProperty.Register("OpacityMask", typeof(Brush), typeof(UIElement), null);

        public Visibility Visibility { get => (Visibility)GetValue(VisibilityProperty); set => SetValue(VisibilityProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public bool IsHitTestVisible { get => (bool)GetValue(IsHitTestVisibleProperty); set => SetValue(IsHitTestVisibleProperty, value); }
        public Transform RenderTransform { get => (Transform)GetValue(RenderTransformProperty); set => SetValue(RenderTransformProperty, value); }
        public Projection Projection { get => (Projection)GetValue(ProjectionProperty); set => SetValue(ProjectionProperty, value); }
        public Geometry Clip { get => (Geometry)GetValue(ClipProperty); set => SetValue(ClipProperty, value); }
        public Point RenderTransformOrigin { get => (Point)GetValue(RenderTransformOriginProperty); set => SetValue(RenderTransformOriginProperty, value); }
        public CacheMode CacheMode { get => (CacheMode)GetValue(CacheModeProperty); set => SetValue(CacheModeProperty, value); }
        public Brush OpacityMask { get => (Brush)GetValue(OpacityMaskProperty); set => SetValue(OpacityMaskProperty, value); }

        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseEventHandler MouseMove;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> Hold;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        /// <summary>Touch input goes to the element anyway (no hit testing here).</summary>
        public bool CaptureMouse() => true;

        /// <summary>No layout: the element's size is what ActualWidth/ActualHeight say.</summary>
        public void Measure(Size availableSize) { }
        public void Arrange(Rect finalRect) { }

        /// <summary>What a tap does to the element itself (a click, a toggle, a selection); false
        /// when nothing, and the tap goes on to its parent.</summary>
        internal virtual bool OnHostTap() => false;

        internal UIElement VisualParent { get; private set; }
        internal bool IsLive { get; set; }
        internal override DependencyObject InheritanceParent => VisualParent;
        internal virtual IEnumerable<UIElement> TreeChildren => Enumerable.Empty<UIElement>();

        internal void SetParent(UIElement parent)
        {
            if (VisualParent == parent) return;
            var dp = FrameworkElement.DataContextProperty;
            var inherits = !HasLocalOrAnimatedValue(dp);
            var old = inherits ? GetValue(dp) : null;
            VisualParent = parent;
            if (inherits)
            {
                var now = GetValue(dp);
                if (!Equals(old, now)) RaiseChanged(dp, old, now);
            }
            var live = parent != null && parent.IsLive;
            if (live != IsLive) LayoutManager.SetLive(this, live);
        }

        internal override void OnValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            if (!dp.Inherits) return;
            foreach (var child in TreeChildren.ToList())
                if (!child.HasLocalOrAnimatedValue(dp)) child.RaiseChanged(dp, oldValue, newValue);
        }

        internal IEnumerable<UIElement> SelfAndDescendants()
        {
            yield return this;
            foreach (var child in TreeChildren.ToList())
                foreach (var e in child.SelfAndDescendants()) yield return e;
        }

        /// <summary>
        /// Raises the named event (a field-like event of the element's class or a base) with the
        /// element as sender; for arguments with a Handled flag it bubbles to the ancestors until one
        /// sets Handled.
        /// </summary>
        internal static void RaiseEvent(UIElement source, string eventName, EventArgs args)
        {
            if (args is RoutedEventArgs routed && routed.OriginalSource == null) routed.OriginalSource = source;
            var handled = args.GetType().GetProperty("Handled");
            // Only arguments that have a Handled property bubble here. GotFocus and LostFocus,
            // whose RoutedEventArgs has none, therefore reach only the source element, while in
            // Silverlight they bubble to the ancestors.
            for (var element = source; element != null; element = handled == null ? null : element.VisualParent)
            {
                InvokeEvent(element, eventName, args);
                if (handled != null && (bool)handled.GetValue(args)) break;
            }
        }

        internal static bool InvokeEvent(object sender, string eventName, EventArgs args) => InvokeEvent(sender, eventName, sender, args);

        /// <summary>Raises the event of <paramref name="owner"/> with <paramref name="sender"/>.</summary>
        internal static bool InvokeEvent(object owner, string eventName, object sender, EventArgs args)
        {
            for (var t = owner.GetType(); t != null; t = t.BaseType)
            {
                var field = t.GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field == null || !typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
                var handler = field.GetValue(owner) as Delegate;
                try { handler?.DynamicInvoke(sender, args); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                return true;
            }
            return false;
        }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        /// <summary>
        /// The callback copies a style's setters in as local values. A later Style therefore leaves
        /// those values in place. In Silverlight, style values rank below local values, and a new
        /// Style replaces the old one's values.
        /// </summary>
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata(null, (d, e) => ((Style)e.NewValue)?.ApplyTo((FrameworkElement)d)));

        static FrameworkElement() { DataContextProperty.Inherits = true; }

        /// <summary>The screen's size: what ActualWidth/ActualHeight fall back to at the root.</summary>
        internal static readonly Size Screen = new Size(480, 800);

        ResourceDictionary resources;
        bool sizeNotified;

        public object DataContext { get => GetValue(DataContextProperty); set => SetValue(DataContextProperty, value); }
        public string Name { get => (string)GetValue(NameProperty); set => SetValue(NameProperty, value); }
        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public double Height { get => (double)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public HorizontalAlignment HorizontalAlignment { get => (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); set => SetValue(HorizontalAlignmentProperty, value); }
        public VerticalAlignment VerticalAlignment { get => (VerticalAlignment)GetValue(VerticalAlignmentProperty); set => SetValue(VerticalAlignmentProperty, value); }
        public object Tag { get => GetValue(TagProperty); set => SetValue(TagProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public double MaxWidth { get => (double)GetValue(MaxWidthProperty); set => SetValue(MaxWidthProperty, value); }
        public ResourceDictionary Resources { get => resources ??= new ResourceDictionary(); set => resources = value; }

        /// <summary>No layout: Width/Height if set, else the parent's size, else the screen's.</summary>
        public double ActualWidth => !double.IsNaN(Width) ? Width : (VisualParent as FrameworkElement)?.ActualWidth ?? Screen.Width;
        public double ActualHeight => !double.IsNaN(Height) ? Height : (VisualParent as FrameworkElement)?.ActualHeight ?? Screen.Height;

        public DependencyObject Parent => VisualParent;

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;

        /// <summary>Set on the root of a loaded XAML component and of an applied template.</summary>
        internal NameScope OwnNameScope { get; set; }

        public virtual void OnApplyTemplate() { }

        /// <summary>
        /// Looks the name up in the nearest name scope above (the XAML component or template the
        /// element belongs to); an element built in code without one is searched by Name from its root.
        /// </summary>
        public object FindName(string name)
        {
            UIElement top = this;
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                if (e is FrameworkElement fe && fe.OwnNameScope != null)
                    return fe.OwnNameScope.TryGetValue(name, out var found) ? found : null;
                top = e;
            }
            // Without a name scope, the whole tree is searched by Name, and visual state groups
            // and states are found as well. In Silverlight, elements named only in code are not
            // registered in a name scope, and FindName does not find them.
            foreach (var e in top.SelfAndDescendants())
            {
                if (e is FrameworkElement fe && fe.Name == name) return fe;
                foreach (var group in VisualStateManager.GroupsOf(e as FrameworkElement))
                {
                    if (group.Name == name) return group;
                    var state = group.States.FirstOrDefault(s => s.Name == name);
                    if (state != null) return state;
                }
            }
            return null;
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            return SetBindingCore(dp, binding);
        }

        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        internal void RaiseUnloaded() => Unloaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });

        /// <summary>
        /// This is raised at most once per element, always from 0 by 0 to ActualWidth by
        /// ActualHeight. Silverlight raises SizeChanged again each time the laid-out size changes,
        /// whereas here a later change to Width or Height raises nothing.
        /// </summary>
        internal void RaiseSizeChangedOnce()
        {
            if (sizeNotified) return;
            sizeNotified = true;
            SizeChanged?.Invoke(this, new SizeChangedEventArgs(new Size(0, 0), new Size(ActualWidth, ActualHeight)) { OriginalSource = this });
        }

        internal void RaiseLayoutUpdated() => LayoutUpdated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Joining the live tree (under Application.RootVisual) queues one layout pass on the dispatcher:
    /// templates are applied (their parts join too), then Loaded, SizeChanged (once per element) and
    /// LayoutUpdated are raised, parents before children. Leaving it raises Unloaded at once.
    /// </summary>
    internal static class LayoutManager
    {
        static List<UIElement> pending = new List<UIElement>();
        static bool queued;

        internal static void SetLive(UIElement root, bool live)
        {
            foreach (var e in root.SelfAndDescendants().ToList())
            {
                e.IsLive = live;
                if (live) pending.Add(e);
                else (e as FrameworkElement)?.RaiseUnloaded();
            }
            if (live && !queued)
            {
                queued = true;
                Dispatcher.Main.BeginInvoke(Pass);
            }
        }

        static void Pass()
        {
            queued = false;
            var joined = new List<UIElement>();
            var seen = new HashSet<UIElement>();
            while (pending.Count > 0)
            {
                var batch = pending;
                pending = new List<UIElement>();
                foreach (var e in batch.Where(e => e.IsLive && seen.Add(e)))
                {
                    joined.Add(e);
                    (e as Control)?.ApplyTemplate();
                }
            }
            var elements = joined.OfType<FrameworkElement>().ToList();
            foreach (var e in elements) if (e.IsLive) e.RaiseLoaded();
            foreach (var e in elements) if (e.IsLive) e.RaiseSizeChangedOnce();
            foreach (var e in elements) if (e.IsLive) e.RaiseLayoutUpdated();
        }
    }
}
