// Stand-in for the LazyListBox control (namespace LazyListBox): a ListBox that tells when it starts and stops scrolling.
using System;
using System.Windows.Controls;

namespace LazyListBox
{
    public class ScrollingStateChangedEventArgs : EventArgs
    {
        public ScrollingStateChangedEventArgs(bool oldValue, bool newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public bool OldValue { get; }
        public bool NewValue { get; }
    }

    /// <summary>A finger dragging over the list scrolls it: ScrollingStateChanged (true) at its
    /// first move, (false) when it lifts.</summary>
    public class LazyListBox : ListBox
    {
        public LazyListBox()
        {
            ManipulationDelta += (s, e) => SetScrolling(true);
            ManipulationCompleted += (s, e) => SetScrolling(false);
        }

        public bool IsScrolling { get; private set; }

        public event EventHandler<ScrollingStateChangedEventArgs> ScrollingStateChanged;

        void SetScrolling(bool scrolling)
        {
            if (IsScrolling == scrolling) return;
            IsScrolling = scrolling;
            ScrollingStateChanged?.Invoke(this, new ScrollingStateChangedEventArgs(!scrolling, scrolling));
        }
    }
}
