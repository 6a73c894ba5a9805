// Stand-in for Silverlight for Windows Phone: input event arguments (touch manipulations, mouse, tap).
// The host raises the events on an element (WindowsPhone.Host.Raise).
namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        public MouseEventArgs() { }
        public MouseEventArgs(Point position) { Position = position; }

        /// <summary>Relative to the screen; the stand-in has no layout, so to any element alike.</summary>
        internal Point Position { get; }

        public Point GetPosition(UIElement relativeTo) => Position;
    }

    public sealed class ManipulationDelta
    {
        public Point Translation { get; set; }
        public Point Scale { get; set; }
    }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public Point ManipulationOrigin { get; set; }
        public bool Handled { get; set; }
    }

    public sealed class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDelta DeltaManipulation { get; set; } = new ManipulationDelta();
        public ManipulationDelta CumulativeManipulation { get; set; } = new ManipulationDelta();
        public bool Handled { get; set; }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public ManipulationDelta TotalManipulation { get; set; } = new ManipulationDelta();
        public bool Handled { get; set; }
    }

    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }
}
