// Stand-in for Silverlight for Windows Phone: input event arguments (manipulations, mouse, keys, tap), raised through WindowsPhone.Host, and the text box's input scope.
using System.Collections.Generic;
using System.Windows.Markup;

namespace System.Windows.Input
{
    /// <summary>
    /// These event argument types only carry what their creator passes in. Key has just Enter and
    /// InputScopeNameValue just Url, where Silverlight defines many values.
    /// </summary>
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        public MouseEventArgs() { }
        public MouseEventArgs(Point position) { Position = position; }

        /// <summary>Relative to the screen; the stand-in has no layout, so to any element alike.</summary>
        internal Point Position { get; }

        public Point GetPosition(UIElement relativeTo) => Position;
    }

    public sealed class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButtonEventArgs(Point position) : base(position) { }
        public bool Handled { get; set; }
    }

    public enum Key { Enter }

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; }
        public bool Handled { get; set; }
    }

    public sealed class ManipulationDelta
    {
        public Point Translation { get; set; }
        public Point Scale { get; set; }
    }

    public sealed class ManipulationVelocities
    {
        public Point LinearVelocity { get; set; }
    }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public Point ManipulationOrigin { get; set; }
        public UIElement ManipulationContainer { get; set; }
        public bool Handled { get; set; }
    }

    public sealed class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDelta DeltaManipulation { get; set; } = new ManipulationDelta();
        public ManipulationDelta CumulativeManipulation { get; set; } = new ManipulationDelta();
        public Point ManipulationOrigin { get; set; }
        public UIElement ManipulationContainer { get; set; }
        public bool Handled { get; set; }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public ManipulationDelta TotalManipulation { get; set; } = new ManipulationDelta();
        public ManipulationVelocities FinalVelocities { get; set; } = new ManipulationVelocities();
        public bool IsInertial { get; set; }
        public Point ManipulationOrigin { get; set; }
        public UIElement ManipulationContainer { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>A tap, double tap or hold on an element (Windows Phone 7.1's UIElement.Tap, Hold).</summary>
    public class GestureEventArgs : RoutedEventArgs
    {
        public GestureEventArgs(Point position) { Position = position; }
        /// <summary>
        /// Silverlight's GestureEventArgs gives the point through a public GetPosition method; here
        /// it is only internal.
        /// </summary>
        internal Point Position { get; }
        public bool Handled { get; set; }
    }

    public enum InputScopeNameValue { Url }

    public sealed class InputScopeName
    {
        public InputScopeName(InputScopeNameValue nameValue) { NameValue = nameValue; }
        public InputScopeNameValue NameValue { get; set; }
    }

    /// <summary>The keyboard a text box asks for (XAML InputScope="Url").</summary>
    [ContentProperty("Names")]
    public sealed class InputScope
    {
        public IList<InputScopeName> Names { get; } = new List<InputScopeName>();
    }
}
