// Stand-in for the Windows Phone Toolkit's controls (Microsoft.Phone.Controls): ListPicker, ToggleSwitch, ContextMenu with MenuItem and ContextMenuService, WrapPanel.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Microsoft.Phone.Controls
{
    public enum ListPickerMode { Normal, Expanded, Full }

    /// <summary>
    /// Always shows one selected item while it has items (the first, unless a binding sets the
    /// selection). A tap (or Open) opens its list, inline for up to ItemCountThreshold items, else
    /// full screen; a tap on an item there selects it and closes the list.
    /// </summary>
    public class ListPicker : Selector
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ListPicker), null);
        public static readonly DependencyProperty ItemCountThresholdProperty = DependencyProperty.Register("ItemCountThreshold", typeof(int), typeof(ListPicker), new PropertyMetadata(5));

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public int ItemCountThreshold { get => (int)GetValue(ItemCountThresholdProperty); set => SetValue(ItemCountThresholdProperty, value); }
        public ListPickerMode ListPickerMode { get; private set; }

        internal override bool SelectsFirstItem => true;

        public bool Open()
        {
            if (ListPickerMode != ListPickerMode.Normal) return false;
            ListPickerMode = Items.Count > ItemCountThreshold ? ListPickerMode.Full : ListPickerMode.Expanded;
            return true;
        }

        internal override bool OnHostTap()
        {
            if (IsEnabled) Open();
            return true;
        }

        internal override void TapItem(int index)
        {
            SelectedIndex = index;
            ListPickerMode = ListPickerMode.Normal;
        }
    }

    /// <summary>A tap toggles IsChecked and raises Click. Checked/Unchecked follow each change of
    /// IsChecked once the switch has been loaded (its template applied), as with the toolkit's.</summary>
    public class ToggleSwitch : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ToggleSwitch), null);
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleSwitch),
            new PropertyMetadata(false, (d, e) =>
            {
                var toggle = (ToggleSwitch)d;
                var now = (bool?)e.NewValue;
                if (toggle.loaded) RaiseEvent(toggle, now == true ? "Checked" : now == false ? "Unchecked" : "Indeterminate", new RoutedEventArgs());
            }));

        bool loaded;

        public ToggleSwitch() { Loaded += (s, e) => loaded = true; }

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;
        public event EventHandler<RoutedEventArgs> Indeterminate;
        public event EventHandler<RoutedEventArgs> Click;

        internal override bool OnHostTap()
        {
            if (!IsEnabled) return true;
            IsChecked = IsChecked != true;
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            return true;
        }
    }

    /// <summary>
    /// Opens on a hold of its owner (the element it is set on with ContextMenuService), over the
    /// page: a tap outside it or the Back key closes it, a tap on one of its MenuItems clicks that
    /// item and closes it. Its DataContext is its owner's.
    /// </summary>
    public class ContextMenu : ItemsControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(ContextMenu),
            new PropertyMetadata(false, (d, e) =>
            {
                var menu = (ContextMenu)d;
                if ((bool)e.NewValue) Current = menu;
                else if (Current == menu) Current = null;
                RaiseEvent(menu, (bool)e.NewValue ? "Opened" : "Closed", new RoutedEventArgs());
            }));

        DependencyObject owner;

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        public event RoutedEventHandler Opened;
        public event RoutedEventHandler Closed;

        /// <summary>The menu open now, if any.</summary>
        internal static ContextMenu Current { get; private set; }

        internal DependencyObject Owner
        {
            get => owner;
            set
            {
                owner = value;
                owner.ValueChanged += (o, dp) =>
                {
                    if (dp == DataContextProperty && !HasLocalOrAnimatedValue(dp)) RaiseChanged(dp, null, GetValue(dp));
                };
                if (!HasLocalOrAnimatedValue(DataContextProperty)) RaiseChanged(DataContextProperty, null, GetValue(DataContextProperty));
            }
        }

        internal override DependencyObject InheritanceParent => VisualParent ?? owner;

        protected override bool IsItemItsOwnContainerOverride(object item) => item is MenuItem;
        protected override DependencyObject GetContainerForItemOverride() => new MenuItem();

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((MenuItem)element).Menu = this;
            if (element != item) ((MenuItem)element).Header = item;
        }
    }

    /// <summary>A tap closes its menu, raises Click and runs Command with CommandParameter.</summary>
    public class MenuItem : Control
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(MenuItem), null);
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(MenuItem), null);
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(MenuItem), null);

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public event RoutedEventHandler Click;

        internal ContextMenu Menu { get; set; }

        internal override bool OnHostTap()
        {
            if (!IsEnabled) return true;
            if (Menu != null) Menu.IsOpen = false;
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
            return true;
        }
    }

    public static class ContextMenuService
    {
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService),
            new PropertyMetadata(null, (d, e) =>
            {
                if (e.NewValue is ContextMenu menu) menu.Owner = d;
            }));

        public static ContextMenu GetContextMenu(DependencyObject element) => (ContextMenu)element.GetValue(ContextMenuProperty);
        public static void SetContextMenu(DependencyObject element, ContextMenu value) => element.SetValue(ContextMenuProperty, value);
    }

    /// <summary>Kept as its children and properties (nothing is laid out).</summary>
    public class WrapPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(WrapPanel), new PropertyMetadata(Orientation.Horizontal));

        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
    }
}
