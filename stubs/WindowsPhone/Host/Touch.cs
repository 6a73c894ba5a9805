// The host's touch screen and keys (no platform API): taps, holds, drags, flicks and pinches on an element, raised as the phone raises them (manipulations, mouse, Tap/Hold, the toolkit's gestures).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using ContextMenu = Microsoft.Phone.Controls.ContextMenu;
using PhoneGestureEventArgs = Microsoft.Phone.Controls.GestureEventArgs;

namespace WindowsPhone
{
    public static partial class Host
    {
        /// <summary>The context menu open over the page, if any: a touch outside it only closes it;
        /// its items are tapped with TapItem.</summary>
        public static ItemsControl OpenContextMenu => ContextMenu.Current;

        /// <summary>
        /// A tap: ManipulationStarted, MouseLeftButtonDown/Up, ManipulationCompleted, then what the
        /// nearest control from the element up does with a tap (a button's Click, a toggle, a
        /// selection, focus), then Tap and the toolkit's Tap gesture. Position is relative to the
        /// element (its centre by default). False when the touch can't reach the element
        /// (collapsed or not hit-testable, or under an open context menu).
        /// </summary>
        public static bool Tap(UIElement element, Point? position = null)
        {
            if (!Reach(element)) return false;
            var at = position ?? Centre(element);
            Raise(element, "ManipulationStarted", new ManipulationStartedEventArgs { ManipulationOrigin = at, ManipulationContainer = element });
            Raise(element, "MouseLeftButtonDown", new MouseButtonEventArgs(at));
            Raise(element, "MouseLeftButtonUp", new MouseButtonEventArgs(at));
            Raise(element, "ManipulationCompleted", new ManipulationCompletedEventArgs { ManipulationOrigin = at, ManipulationContainer = element });
            for (var e = element; e != null && !e.OnHostTap(); e = e.VisualParent) { }
            Raise(element, "Tap", new System.Windows.Input.GestureEventArgs(at));
            GestureService.Raise(element, "Tap", new PhoneGestureEventArgs(at));
            return true;
        }

        /// <summary>A tap on item <paramref name="index"/> of a list, menu, pivot (its header) or list picker (opened).</summary>
        public static bool TapItem(UIElement element, int index)
        {
            if (!(element is ItemsControl items) || index < 0 || index >= items.Items.Count || !Reach(element)) return false;
            items.TapItem(index);
            return true;
        }

        /// <summary>A long press on item <paramref name="index"/> of a list, where the finger meets
        /// its innermost element.</summary>
        public static bool HoldItem(UIElement element, int index)
        {
            if (!(element is ItemsControl items) || index < 0 || index >= items.Items.Count) return false;
            DependencyObject at = items.ContainerAt(index);
            while (VisualTreeHelper.GetChildrenCount(at) > 0) at = VisualTreeHelper.GetChild(at, 0);
            return Hold((UIElement)at);
        }

        /// <summary>A long press: the element's Hold and the toolkit's Hold gesture; the context
        /// menu of the element or of its nearest ancestor with one opens.</summary>
        public static bool Hold(UIElement element, Point? position = null)
        {
            if (!Reach(element)) return false;
            var at = position ?? Centre(element);
            Raise(element, "ManipulationStarted", new ManipulationStartedEventArgs { ManipulationOrigin = at, ManipulationContainer = element });
            Raise(element, "MouseLeftButtonDown", new MouseButtonEventArgs(at));
            Raise(element, "Hold", new System.Windows.Input.GestureEventArgs(at));
            GestureService.Raise(element, "Hold", new PhoneGestureEventArgs(at));
            for (var e = element; e != null; e = e.VisualParent)
                if (ContextMenuService.GetContextMenu(e) is ContextMenu menu)
                {
                    menu.IsOpen = true;
                    break;
                }
            Raise(element, "MouseLeftButtonUp", new MouseButtonEventArgs(at));
            Raise(element, "ManipulationCompleted", new ManipulationCompletedEventArgs { ManipulationOrigin = at, ManipulationContainer = element });
            return true;
        }

        /// <summary>A finger moved by (dx, dy) over <paramref name="duration"/> (half a second by
        /// default), the UI thread running meanwhile: ManipulationStarted/Delta/Completed, mouse
        /// moves, and the toolkit's DragStarted/DragDelta/DragCompleted.</summary>
        public static bool Drag(UIElement element, double dx, double dy, TimeSpan? duration = null, Point? position = null) =>
            Swipe(element, dx, dy, duration ?? TimeSpan.FromMilliseconds(500), position, false);

        /// <summary>A quick swipe by (dx, dy) that ends in a flick: as Drag, at once, with the
        /// toolkit's Flick (velocity ten times the distance a second) before DragCompleted.</summary>
        public static bool Flick(UIElement element, double dx, double dy, Point? position = null) =>
            Swipe(element, dx, dy, TimeSpan.Zero, position, true);

        static bool Swipe(UIElement element, double dx, double dy, TimeSpan duration, Point? position, bool flick)
        {
            if (!Reach(element)) return false;
            const int steps = 10;
            var start = position ?? Centre(element);
            var direction = Math.Abs(dx) >= Math.Abs(dy) ? Orientation.Horizontal : Orientation.Vertical;
            var end = new Point(start.X + dx, start.Y + dy);
            var (vx, vy) = flick ? (dx * 10, dy * 10) : (0.0, 0.0);
            Raise(element, "ManipulationStarted", new ManipulationStartedEventArgs { ManipulationOrigin = start, ManipulationContainer = element });
            Raise(element, "MouseEnter", new MouseEventArgs(start));
            Raise(element, "MouseLeftButtonDown", new MouseButtonEventArgs(start));
            GestureService.Raise(element, "DragStarted", new DragStartedGestureEventArgs(start, direction));
            for (int i = 1; i <= steps; i++)
            {
                var step = new Point(dx / steps, dy / steps);
                var at = new Point(start.X + dx * i / steps, start.Y + dy * i / steps);
                Raise(element, "MouseMove", new MouseEventArgs(at));
                Raise(element, "ManipulationDelta", new ManipulationDeltaEventArgs
                {
                    DeltaManipulation = { Translation = step },
                    CumulativeManipulation = { Translation = new Point(at.X - start.X, at.Y - start.Y) },
                    ManipulationOrigin = start,
                    ManipulationContainer = element,
                });
                GestureService.Raise(element, "DragDelta", new DragDeltaGestureEventArgs(at, step.X, step.Y, direction));
                if (duration > TimeSpan.Zero) Run(duration / steps);
            }
            Raise(element, "MouseLeftButtonUp", new MouseButtonEventArgs(end));
            Raise(element, "MouseLeave", new MouseEventArgs(end));
            Raise(element, "ManipulationCompleted", new ManipulationCompletedEventArgs
            {
                TotalManipulation = { Translation = new Point(dx, dy) },
                FinalVelocities = { LinearVelocity = new Point(vx, vy) },
                IsInertial = flick,
                ManipulationOrigin = start,
                ManipulationContainer = element,
            });
            if (flick) GestureService.Raise(element, "Flick", new FlickGestureEventArgs(end, vx, vy));
            GestureService.Raise(element, "DragCompleted", new DragCompletedGestureEventArgs(end, dx, dy, direction, vx, vy));
            return true;
        }

        /// <summary>Two fingers, 100 apart around the element's centre, spread to
        /// <paramref name="ratio"/> times that distance: Manipulation events (Scale) and the
        /// toolkit's PinchStarted, PinchDelta, PinchCompleted.</summary>
        public static bool Pinch(UIElement element, double ratio, TimeSpan? duration = null)
        {
            if (!Reach(element)) return false;
            const int steps = 10;
            var centre = Centre(element);
            (Point, Point) Fingers(double r) => (new Point(centre.X - 50 * r, centre.Y), new Point(centre.X + 50 * r, centre.Y));
            var (first, second) = Fingers(1);
            Raise(element, "ManipulationStarted", new ManipulationStartedEventArgs { ManipulationOrigin = centre, ManipulationContainer = element });
            GestureService.Raise(element, "PinchStarted", new PinchStartedGestureEventArgs(first, second));
            var previous = 1.0;
            for (int i = 1; i <= steps; i++)
            {
                var r = 1 + (ratio - 1) * i / steps;
                (first, second) = Fingers(r);
                Raise(element, "ManipulationDelta", new ManipulationDeltaEventArgs
                {
                    DeltaManipulation = { Scale = new Point(r / previous, r / previous) },
                    CumulativeManipulation = { Scale = new Point(r, r) },
                    ManipulationOrigin = centre,
                    ManipulationContainer = element,
                });
                GestureService.Raise(element, "PinchDelta", new PinchGestureEventArgs(first, second, r));
                previous = r;
                Run((duration ?? TimeSpan.FromMilliseconds(300)) / steps);
            }
            Raise(element, "ManipulationCompleted", new ManipulationCompletedEventArgs { TotalManipulation = { Scale = new Point(ratio, ratio) }, ManipulationOrigin = centre, ManipulationContainer = element });
            GestureService.Raise(element, "PinchCompleted", new PinchGestureEventArgs(first, second, ratio));
            return true;
        }

        /// <summary>A key of the on-screen keyboard (Key.Enter, ...): KeyDown and KeyUp on the element.</summary>
        public static void PressKey(UIElement element, Key key)
        {
            Raise(element, "KeyDown", new KeyEventArgs(key));
            Raise(element, "KeyUp", new KeyEventArgs(key));
        }

        /// <summary>Whether a touch gets to the element: it and its ancestors are visible and
        /// hit-testable. An open context menu takes a touch outside it and closes.</summary>
        static bool Reach(UIElement element)
        {
            var menu = ContextMenu.Current;
            var inMenu = false;
            for (var e = element; e != null; e = e.VisualParent)
            {
                if (e.Visibility != Visibility.Visible || !e.IsHitTestVisible) return false;
                inMenu |= e == menu;
            }
            if (menu == null || inMenu) return true;
            menu.IsOpen = false;
            return false;
        }

        static Point Centre(UIElement element) =>
            element is FrameworkElement fe ? new Point(fe.ActualWidth / 2, fe.ActualHeight / 2) : new Point();
    }
}
