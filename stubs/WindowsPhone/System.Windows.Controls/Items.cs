// Stand-in for Silverlight for Windows Phone: items controls (ItemsControl, Selector, ListBox), their item containers, item templates and panels.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    public sealed class ItemCollection : ObservableCollection<object> { }

    public sealed class ItemsPanelTemplate : FrameworkTemplate { }

    /// <summary>
    /// Items (or a mirror of ItemsSource, following its collection changes) are shown each in a
    /// container: the item itself when it is one (an element here), else a new container
    /// (ContentPresenter here) whose DataContext and Content are the item and whose ContentTemplate
    /// is ItemTemplate. The containers are the children of the items panel (ItemsPanel, else a
    /// StackPanel), the control's child.
    /// </summary>
    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl),
            new PropertyMetadata(null, (d, e) => ((ItemsControl)d).OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl),
            new PropertyMetadata(null, (d, e) => ((ItemsControl)d).Reset()));
        public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl),
            new PropertyMetadata(null, (d, e) => ((ItemsControl)d).NewHost()));

        readonly List<UIElement> containers = new List<UIElement>();
        Panel host;

        public ItemsControl()
        {
            Items = new ItemCollection();
            Items.CollectionChanged += (s, e) => OnItemsCollectionChanged(e);
            NewHost();
        }

        public ItemCollection Items { get; }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public ItemsPanelTemplate ItemsPanel { get => (ItemsPanelTemplate)GetValue(ItemsPanelProperty); set => SetValue(ItemsPanelProperty, value); }

        internal override IEnumerable<UIElement> TreeChildren => host != null ? new UIElement[] { host } : containers.ToArray();

        /// <summary>The panel when none is given; null: the containers are the control's own children.</summary>
        internal virtual Panel DefaultPanel() => new StackPanel();

        protected virtual bool IsItemItsOwnContainerOverride(object item) => item is UIElement;
        protected virtual DependencyObject GetContainerForItemOverride() => new ContentPresenter();

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element == item) return;
            if (element is FrameworkElement fe) fe.DataContext = item;
            if (element is ContentPresenter presenter)
            {
                presenter.ContentTemplate = ItemTemplate;
                presenter.Content = item;
            }
            else if (element is ContentControl control)
            {
                control.ContentTemplate = ItemTemplate;
                control.Content = item;
            }
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e) { }

        /// <summary>The container that shows the item at <paramref name="index"/>.</summary>
        internal UIElement ContainerAt(int index) => containers[index];

        internal int IndexOfContainer(UIElement container) => containers.IndexOf(container);

        /// <summary>A tap on the item at <paramref name="index"/> (WindowsPhone.Host.TapItem).</summary>
        internal virtual void TapItem(int index) => WindowsPhone.Host.Tap(ContainerAt(index));

        void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldNotify) oldNotify.CollectionChanged -= OnSourceChanged;
            if (newSource is INotifyCollectionChanged newNotify) newNotify.CollectionChanged += OnSourceChanged;
            Mirror();
        }

        void Mirror()
        {
            // Items stays an ordinary writable collection that is cleared and refilled from
            // ItemsSource, so items added to Items beforehand are dropped without error.
            // Silverlight throws InvalidOperationException when ItemsSource is set over a
            // non-empty Items, or when Items is changed while ItemsSource is in use.
            Items.Clear();
            foreach (var item in ItemsSource ?? Enumerable.Empty<object>()) Items.Add(item);
        }

        void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0:
                    for (int i = 0; i < e.NewItems.Count; i++) Items.Insert(e.NewStartingIndex + i, e.NewItems[i]);
                    break;
                case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0:
                    for (int i = 0; i < e.OldItems.Count; i++) Items.RemoveAt(e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace when e.NewStartingIndex >= 0:
                    Items[e.NewStartingIndex] = e.NewItems[0];
                    break;
                case NotifyCollectionChangedAction.Move when e.OldStartingIndex >= 0:
                    Items.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                default:
                    Mirror();
                    break;
            }
        }

        void OnItemsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++) Insert(e.NewStartingIndex + i, e.NewItems[i]);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++) RemoveAt(e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    RemoveAt(e.NewStartingIndex);
                    Insert(e.NewStartingIndex, e.NewItems[0]);
                    break;
                case NotifyCollectionChangedAction.Move:
                    RemoveAt(e.OldStartingIndex);
                    Insert(e.NewStartingIndex, e.NewItems[0]);
                    break;
                default:
                    Reset();
                    return;
            }
            OnItemsChanged(e);
        }

        void Insert(int index, object item)
        {
            var container = (UIElement)(IsItemItsOwnContainerOverride(item) ? item : GetContainerForItemOverride());
            PrepareContainerForItemOverride(container, item);
            containers.Insert(index, container);
            if (host != null) host.Children.Insert(index, container);
            else container.SetParent(this);
        }

        void RemoveAt(int index)
        {
            var container = containers[index];
            containers.RemoveAt(index);
            if (host != null) host.Children.RemoveAt(index);
            else if (container.VisualParent == this) container.SetParent(null);
        }

        /// <summary>Every container made again (a new template, panel or a reset of the items).</summary>
        void Reset()
        {
            while (containers.Count > 0) RemoveAt(containers.Count - 1);
            for (int i = 0; i < Items.Count; i++) Insert(i, Items[i]);
            OnItemsChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        void NewHost()
        {
            while (containers.Count > 0) RemoveAt(containers.Count - 1);
            if (host != null && host.VisualParent == this) host.SetParent(null);
            host = (ItemsPanel?.LoadContent(null, out _) as Panel) ?? DefaultPanel();
            host?.SetParent(this);
            if (Items != null) Reset();
        }
    }

    /// <summary>
    /// This behaves exactly as StackPanel does here, so every item gets a container. Silverlight's
    /// VirtualizingStackPanel makes containers only for the items in view.
    /// </summary>
    public sealed class VirtualizingStackPanel : StackPanel { }

    public class ListBoxItem : ContentControl
    {
        /// <summary>
        /// Setting IsSelected here only changes this flag and leaves the owner's SelectedIndex and
        /// SelectedItem as they were. In Silverlight, setting a ListBoxItem's IsSelected changes
        /// the ListBox's selection.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ListBoxItem), null);
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

        internal Selector Owner { get; set; }

        /// <summary>A tap selects the item in its list.</summary>
        internal override bool OnHostTap()
        {
            var index = Owner?.IndexOfContainer(this) ?? -1;
            if (index < 0) return false;
            Owner.SelectedIndex = index;
            return true;
        }
    }

    /// <summary>Its containers are ListBoxItems, in a VirtualizingStackPanel.</summary>
    public class ListBox : Selector
    {
        internal override Panel DefaultPanel() => new VirtualizingStackPanel();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is ListBoxItem;
        protected override DependencyObject GetContainerForItemOverride() => new ListBoxItem();

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var container = (ListBoxItem)element;
            container.Owner = this;
            container.IsSelected = Equals(item, SelectedItem);
        }

        internal override void OnSelected(object removed, object added)
        {
            for (int i = 0; i < Items.Count; i++)
                if (ContainerAt(i) is ListBoxItem container) container.IsSelected = i == SelectedIndex;
        }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>
    /// SelectedIndex and SelectedItem follow each other; a change of the selected item raises
    /// SelectionChanged. An index or item set before the items are there (a binding) waits for
    /// them. When the items change, the selected item stays selected while it is there; a control
    /// that must always show one (SelectsFirstItem) selects the first item.
    /// </summary>
    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector),
            new PropertyMetadata(-1, (d, e) => ((Selector)d).Request((int)e.NewValue, null)));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector),
            new PropertyMetadata(null, (d, e) => ((Selector)d).Request(((Selector)d).Items.IndexOf(e.NewValue), e.NewValue)));

        bool selecting;
        object selected;
        int pendingIndex = -1;
        object pendingItem;

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>Whether an empty selection is filled with the first item (unless a binding sets it).</summary>
        internal virtual bool SelectsFirstItem => false;

        internal virtual void OnSelected(object removed, object added) { }

        /// <summary>Selects now, or once the items are there.</summary>
        void Request(int index, object item)
        {
            if (selecting) return;
            (pendingIndex, pendingItem) = (-1, null);
            if (item != null && index < 0) pendingItem = item;
            else if (index >= Items.Count) pendingIndex = index;
            else Select(index);
        }

        void Select(int index)
        {
            if (selecting) return;
            if (index < 0 || index >= Items.Count) index = -1;
            var item = index < 0 ? null : Items[index];
            selecting = true;
            try
            {
                SetLocal(SelectedIndexProperty, index);
                SetLocal(SelectedItemProperty, item);
            }
            finally { selecting = false; }
            var old = selected;
            selected = item;
            if (Equals(old, item)) return;
            OnSelected(old, item);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, item == null ? new object[0] : new[] { item })
            {
                OriginalSource = this,
            });
            AfterSelectionChanged(item);
        }

        internal virtual void AfterSelectionChanged(object added) { }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            int index;
            if (pendingIndex >= 0 || pendingItem != null)
            {
                index = pendingItem != null ? Items.IndexOf(pendingItem) : pendingIndex < Items.Count ? pendingIndex : -1;
                if (index < 0) return;
                (pendingIndex, pendingItem) = (-1, null);
                Select(index);
                return;
            }
            else index = selected == null ? -1 : Items.IndexOf(selected);
            if (index < 0 && SelectsFirstItem && Items.Count > 0 && !HasBinding(SelectedIndexProperty) && !HasBinding(SelectedItemProperty)) index = 0;
            if (index != SelectedIndex || !Equals(selected, SelectedItem)) Select(index);
        }
    }
}
