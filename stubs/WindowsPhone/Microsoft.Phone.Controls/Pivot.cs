// Stand-in for the Windows Phone Pivot control (Microsoft.Phone.Controls.Pivot, PivotItem): pages side by side, one selected.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Microsoft.Phone.Controls
{
    public class PivotItemEventArgs : EventArgs
    {
        public PivotItemEventArgs(PivotItem item) { Item = item; }
        public PivotItem Item { get; }
    }

    public class PivotItem : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(PivotItem), null);
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
    }

    /// <summary>
    /// Its PivotItems are its own children (their Parent is the pivot); data items get a PivotItem
    /// each. One item is always selected while there are items (the first by default); a newly
    /// selected item raises LoadingPivotItem, SelectionChanged, then LoadedPivotItem.
    /// </summary>
    public class Pivot : Selector
    {
        public event EventHandler<PivotItemEventArgs> LoadingPivotItem;
        public event EventHandler<PivotItemEventArgs> LoadedPivotItem;

        internal override Panel DefaultPanel() => null;
        internal override bool SelectsFirstItem => true;
        protected override bool IsItemItsOwnContainerOverride(object item) => item is PivotItem;
        protected override DependencyObject GetContainerForItemOverride() => new PivotItem();

        internal override void OnSelected(object removed, object added)
        {
            var index = Items.IndexOf(added);
            if (index >= 0 && ContainerAt(index) is PivotItem item) LoadingPivotItem?.Invoke(this, new PivotItemEventArgs(item));
        }

        /// <summary>A tap on the header of the item at <paramref name="index"/> selects it.</summary>
        internal override void TapItem(int index) => SelectedIndex = index;

        internal override void AfterSelectionChanged(object added)
        {
            var index = Items.IndexOf(added);
            if (index >= 0 && ContainerAt(index) is PivotItem item) LoadedPivotItem?.Invoke(this, new PivotItemEventArgs(item));
        }
    }
}
