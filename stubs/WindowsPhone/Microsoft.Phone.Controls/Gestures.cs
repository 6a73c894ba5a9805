// Stand-in for the Windows Phone Toolkit's gestures (Microsoft.Phone.Controls.GestureService, GestureListener and their event data), fed by WindowsPhone.Host's touch gestures.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public static class GestureService
    {
        public static readonly DependencyProperty GestureListenerProperty = DependencyProperty.RegisterAttached("GestureListener", typeof(GestureListener), typeof(GestureService), null);

        /// <summary>The element's listener, made on first use.</summary>
        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            var listener = (GestureListener)obj.GetValue(GestureListenerProperty);
            if (listener == null) obj.SetValue(GestureListenerProperty, listener = new GestureListener());
            return listener;
        }

        public static void SetGestureListener(DependencyObject obj, GestureListener value) => obj.SetValue(GestureListenerProperty, value);

        /// <summary>Raises the gesture on the listeners of the touched element and of its
        /// ancestors, nearest first, until one sets Handled; the sender is the listener's element.</summary>
        internal static void Raise(UIElement source, string gesture, GestureEventArgs args)
        {
            args.OriginalSource = source;
            for (var element = source; element != null && !args.Handled; element = element.VisualParent)
                if (element.GetValue(GestureListenerProperty) is GestureListener listener)
                    UIElement.InvokeEvent(listener, gesture, element, args);
        }
    }

    /// <summary>
    /// The toolkit's listener also has DoubleTap, GestureBegin and GestureCompleted events, and
    /// this stub has none of them.
    /// </summary>
    public class GestureListener : DependencyObject
    {
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> Hold;
        public event EventHandler<DragStartedGestureEventArgs> DragStarted;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<DragCompletedGestureEventArgs> DragCompleted;
        public event EventHandler<FlickGestureEventArgs> Flick;
        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted;
        public event EventHandler<PinchGestureEventArgs> PinchDelta;
        public event EventHandler<PinchGestureEventArgs> PinchCompleted;
    }

    public class GestureEventArgs : EventArgs
    {
        internal GestureEventArgs(Point position) { Position = position; }
        /// <summary>
        /// This is internal here, so callers cannot read the touch point, while the toolkit's class
        /// gives it through a public GetPosition(UIElement) method that this stub lacks.
        /// </summary>
        internal Point Position { get; }
        public object OriginalSource { get; internal set; }
        public bool Handled { get; set; }
    }

    public class DragStartedGestureEventArgs : GestureEventArgs
    {
        internal DragStartedGestureEventArgs(Point position, Orientation direction) : base(position) { Direction = direction; }
        public Orientation Direction { get; }
    }

    public class DragDeltaGestureEventArgs : GestureEventArgs
    {
        internal DragDeltaGestureEventArgs(Point position, double horizontalChange, double verticalChange, Orientation direction) : base(position)
        {
            HorizontalChange = horizontalChange;
            VerticalChange = verticalChange;
            Direction = direction;
        }

        public double HorizontalChange { get; }
        public double VerticalChange { get; }
        public Orientation Direction { get; }
    }

    public class DragCompletedGestureEventArgs : GestureEventArgs
    {
        internal DragCompletedGestureEventArgs(Point position, double horizontalChange, double verticalChange, Orientation direction, double horizontalVelocity, double verticalVelocity)
            : base(position)
        {
            HorizontalChange = horizontalChange;
            VerticalChange = verticalChange;
            Direction = direction;
            HorizontalVelocity = horizontalVelocity;
            VerticalVelocity = verticalVelocity;
        }

        public double HorizontalChange { get; }
        public double VerticalChange { get; }
        public Orientation Direction { get; }
        public double HorizontalVelocity { get; }
        public double VerticalVelocity { get; }
    }

    public class FlickGestureEventArgs : GestureEventArgs
    {
        internal FlickGestureEventArgs(Point position, double horizontalVelocity, double verticalVelocity) : base(position)
        {
            HorizontalVelocity = horizontalVelocity;
            VerticalVelocity = verticalVelocity;
        }

        public double HorizontalVelocity { get; }
        public double VerticalVelocity { get; }
        public Orientation Direction => Math.Abs(HorizontalVelocity) >= Math.Abs(VerticalVelocity) ? Orientation.Horizontal : Orientation.Vertical;
    }

    /// <summary>Two fingers: the second one is the first mirrored through the element's centre.</summary>
    public class MultiTouchGestureEventArgs : GestureEventArgs
    {
        internal MultiTouchGestureEventArgs(Point position, Point position2) : base(position) { Position2 = position2; }
        internal Point Position2 { get; }
    }

    public class PinchStartedGestureEventArgs : MultiTouchGestureEventArgs
    {
        internal PinchStartedGestureEventArgs(Point position, Point position2) : base(position, position2) { }
    }

    public class PinchGestureEventArgs : MultiTouchGestureEventArgs
    {
        /// <summary>
        /// The toolkit's pinch data also carries TotalAngleDelta, the change in the fingers' angle,
        /// while this stub reports only DistanceRatio.
        /// </summary>
        internal PinchGestureEventArgs(Point position, Point position2, double distanceRatio) : base(position, position2) { DistanceRatio = distanceRatio; }
        public double DistanceRatio { get; }
    }
}
